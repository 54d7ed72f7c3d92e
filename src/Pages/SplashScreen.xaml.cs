/*
 * On appearing, the splash page decides where the user goes. With no internet it goes to the
 * no-internet page. If the server version check fails, stored credentials are cleared and it goes
 * to the update page. Otherwise, saved credentials choose between the dashboard and the login
 * page. The constructor creates the VersionService used by the check.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.Networking;
using DordeNex.Service;

namespace DordeNex.Pages
{
    public partial class SplashScreen : ContentPage
    {
        private readonly VersionService versionService;

        public SplashScreen()
        {
            InitializeComponent();
            versionService = new VersionService();

        }

        /// <summary>
        /// Runs each time the page appears, so coming back to it repeats the whole
        /// check-and-navigate sequence.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Check internet connection
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Navigation.PushAsync(new NoInternetPage());
                return;
            }

            // Check for updates from server
            bool isUpToDate = await CheckAppVersion();
            if (!isUpToDate)
            {
                

                // The saved login is cleared here, so once a later check passes, the user goes to
                // login instead of the dashboard.
                Preferences.Remove("Username");
                SecureStorage.Default.Remove("Password");
                Preferences.Remove("LoggedInUserInfo");

                await Navigation.PushAsync(new UpdatePage());
                return;
            }

            // Check login status
            string username = Preferences.Get("Username", string.Empty);
            string password = await SecureStorage.Default.GetAsync("Password") ?? string.Empty;

            // Both values must be non-empty; a missing password becomes empty through the
            // null-coalescing above and leads to login.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                // User already logged in, navigate to dashboard
                await Navigation.PushAsync(new Dashboard());
            }
            else
            {
                // No saved credentials, go to login page
                await Navigation.PushAsync(new LoginPage());
            }
        }

        private async Task<bool> CheckAppVersion()
        {
            try
            {
               
                // The version sent to the server is this literal, not one read from the app
                // package.
                string currentVersion = "1.0.5";

               
                var versionInfo = await versionService.Getversion(currentVersion);

              
                // A null response, null Data or false Status all count as out of date; the
                // contents of Data are never examined.
                if (versionInfo == null || versionInfo.Data == null || !versionInfo.Status)
                {
                    
                    return false;
                }
                else
                {
                    return true;
                }
             
            }
            catch (Exception ex)
            {
                // Log the exception for debugging
                Console.WriteLine("Error checking version: " + ex.Message);
                // Any exception, such as a failed request, also counts as out of date, so
                // OnAppearing clears the saved credentials.
                return false; // On exception, assume update required for safety
            }
        }
    }
}
