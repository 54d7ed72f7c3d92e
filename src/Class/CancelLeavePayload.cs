/*
 * An integer id with a from and a to date, carried as DateTime values.
 */
namespace DordeNex.Class
{
    public class CancelLeavePayload
    {
        public int DPMUId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
    }
}
