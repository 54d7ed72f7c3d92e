/*
 * A leave record: an integer id, from and to dates, two free texts and an approval flag.
 */
namespace DordeNex.Class
{
    public class leavePayload
    {
        public int DPMUId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string? Remarks { get; set; }
        public string? Description { get; set; }
        public bool IsApproved { get; set; }
    }
}
