/*
 * Status and message around two flags: whether the user is on leave and whether the day is a
 * holiday.
 */
namespace DordeNex.Class
{
    public class ApproveLeave
    {
        public bool Status { get; set; }
        public string? Message { get; set; }
        public LeaveHolidayData? Data { get; set; }
    }

    public class LeaveHolidayData
    {
        public bool IsOnLeave { get; set; }
        public bool IsHoliday { get; set; }
    }
}
