/*
 * Status and message around a list of leave requests whose dates stay strings and whose approval
 * state is an integer code.
 */
namespace DordeNex.Class
{
    public class StatusLeaveInfo
    {
        public bool Status { get; set; }
        public string? Message { get; set; }
        public List<StatusLeaveItem>? ListData { get; set; }
    }

    public class StatusLeaveItem
    {
        public string? FromDate { get; set; }
        public string? ToDate { get; set; }
        public int ApprovalStatus { get; set; }
    }
}
