/*
 * Second success screen, built like Successfulpage03: back_btn pushes a fresh Dashboard, and the
 * back button override replaces default back navigation.
 */
using Microsoft.Maui.Controls;

namespace DordeNex.Pages
{
    public partial class Successfulpage2 : ContentPage
    {
        public Successfulpage2()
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
                // Any top page other than a Dashboard, including null from an empty stack, leads
                // to a push; a Dashboard on top kills the process.
                if (Navigation.NavigationStack.LastOrDefault() is not Dashboard)
                {

                    Navigation.PushAsync(new Dashboard());
                }
                else
                {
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
