/*
 * A date paired with an optional text.
 */
namespace DordeNex.Class
{
    public class CalendarEvent
    {
        public DateTime Date { get; set; }
        public string? EventText { get; set; }
    }
}
