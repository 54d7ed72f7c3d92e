// Stand-in for the Plugin.Maui.Calendar package (not served here): a calendar view that holds the
// days to mark and how to mark them. Nothing draws here; the host reads Events to show them.
using System.Collections;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Plugin.Maui.Calendar
{
    public enum EventIndicatorType
    {
        BackgroundFull
    }
}

namespace Plugin.Maui.Calendar.Models
{
    public class EventCollection : Dictionary<DateTime, ICollection>
    {
    }
}

namespace Plugin.Maui.Calendar.Controls
{
    public class Calendar : ContentView
    {
        public Models.EventCollection Events { get; set; } = new();
        public EventIndicatorType EventIndicatorType { get; set; }
        public Color? EventIndicatorColor { get; set; }
        public Color? EventIndicatorTextColor { get; set; }
    }
}
