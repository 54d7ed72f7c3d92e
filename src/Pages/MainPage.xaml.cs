using CommunityToolkit.Maui.Views;

namespace DordeNex.Pages
{
    public partial class MainPage : ContentPage
    {
        private int count;

        public MainPage()
        {
            InitializeComponent();
        }

        private async void OnCounterClicked(object sender, EventArgs e)
        {
            var popup = new SpinnerPopup();
            // Returns at once; the delay below runs while the popup shows.
            this.ShowPopup(popup);           // Show popup on this page

            try
            {
                await Task.Delay(3000); // Simulate work, wait 3 seconds
            }
            finally
            {
                // Runs even if the work throws, so the spinner never stays over the page.
                popup.Close(); // Close popup after work is done
            }
        }
    }
}
