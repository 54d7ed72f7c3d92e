/*
 * Only a status flag and an optional message, as in CancelLeaveInfo.
 */
namespace DordeNex.Class
{
    public class Leaveinfo
    {
        public bool Status { get; set; }
        public string? Message { get; set; }
    }
}
