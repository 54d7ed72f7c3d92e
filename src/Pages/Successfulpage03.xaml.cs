/*
 * Success screen whose button handler and hardware back button both push a new Dashboard onto the
 * navigation stack. The back override returns true, so the platform never performs its own back
 * navigation from this page.
 */
using Microsoft.Maui.Controls;

namespace DordeNex.Pages
{
    public partial class Successfulpage03 : ContentPage
    {
        public Successfulpage03()
        {
            InitializeComponent();
        }
        private void back_btn(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Dashboard());
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // LastOrDefault gives null on an empty stack, which also counts as not Dashboard
                // and leads to a push.
                if (Navigation.NavigationStack.LastOrDefault() is not Dashboard)
                {

                    Navigation.PushAsync(new Dashboard());
                }
                else
                {
                    // A Dashboard already on top ends the whole process instead of navigating.
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                return true; // Return true to prevent the default back button behavior
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return true; // Return true to prevent further error propagation
            }
        }

    }

}
