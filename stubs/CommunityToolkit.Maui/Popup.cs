// Stand-in for the CommunityToolkit.Maui package (not served here): the popup view the app shows
// over a page while it works. Nothing draws here, so a shown popup is only remembered against its
// page until it is closed; OpenPopup lets the host find it.
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        internal static readonly ConditionalWeakTable<Page, Popup> Open = new();

        internal Page? Page { get; set; }

        public void Close()
        {
            if (Page != null)
                Open.Remove(Page);
            Page = null;
        }
    }

    public static class PopupExtensions
    {
        public static void ShowPopup(this Page page, Popup popup)
        {
            popup.Close();
            popup.Page = page;
            Popup.Open.AddOrUpdate(page, popup);
        }

        public static Popup? OpenPopup(this Page page) => Popup.Open.TryGetValue(page, out var popup) ? popup : null;
    }
}

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static Microsoft.Maui.Hosting.MauiAppBuilder UseMauiCommunityToolkit(this Microsoft.Maui.Hosting.MauiAppBuilder builder) => builder;
    }
}
