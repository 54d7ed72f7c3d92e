/*
 * A status flag and optional message, the result type of a leave cancellation.
 */
namespace DordeNex.Class
{
    public class CancelLeaveInfo
    {
        public bool Status { get; set; }
        public string? Message { get; set; }
    }
}
