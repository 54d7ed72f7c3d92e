using System.Diagnostics;
using System.Text.Json;
using CommunityToolkit.Maui.Views;
using DordeNex.Class;

namespace DordeNex.Pages
{
    public partial class LoginPage : ContentPage
    {
        private bool isLoggingIn = false;

        public LoginPage()
        {
            InitializeComponent();
            // When no version info is loaded, the label keeps its XAML text.
            if (Common.version != null)
            {
                VersionLabel.Text = "Version " + Common.version.Data.Version;
            }
        }

        // Handle the login operation
        private async void loginButton_Clicked(object sender, EventArgs e)
        {
            if (isLoggingIn)
            {
                // Don't continue with navigation if it's still logging in
                await DisplayAlert("Warning", "Work in progress. Please wait.", "OK");
                return;
            }

            // Check for internet connection
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("No Internet", "Please check your internet connection and try again.", "OK");
                return;
            }

            // The flag is set only after the early checks, so their returns leave it false. It
            // must be set before the first await, because this async void handler can run again on
            // a second tap while the request is pending.
            isLoggingIn = true; // Set the flag to true when login starts

            // Show the spinner popup
            var spinnerPopup = new SpinnerPopup();
            this.ShowPopup(spinnerPopup);

            try
            {
                // Perform login request
                using HttpClient httpClient = new HttpClient();
                LoginService loginService = new LoginService(httpClient);

                string username = UsernameEntry.Text?.Trim();
                // Null Text becomes null and fails the empty check below. The password is trimmed
                // too, and the trimmed value is what gets sent and stored.
                string password = PasswordEntry.Text?.Trim();

                // Check if username or password are empty
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                {
                    await DisplayAlert("Warning", "Please enter both Phone number and Password", "OK");
                    // This return is inside the try, so the finally block still resets the flag
                    // and closes the spinner. The spinner is still visible while this alert shows.
                    return;
                }

                // Save username & password in a common class
                Common.Username = username;
                // The credentials are kept here before the request, whatever its outcome. They are
                // persisted to storage only after a token is received.
                Common.Password = password;

                InfoLogin loginResponse = await loginService.Login(username, password);

                // Save this information globally
               Common.LoggedInUserInfo = loginResponse;

                // Check if login was successful and the token is not null or empty
                if (loginResponse != null && !string.IsNullOrEmpty(loginResponse.Token))
                {
                    // Save the username to preferences and the password to secure storage
                    Preferences.Set("Username", username);
                    await SecureStorage.Default.SetAsync("Password", password);

                    // Convert InfoLogin object to JSON string
                    string loggedInUserInfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(loginResponse);

                    // Save the InfoLogin object as a JSON string in preferences
                    Preferences.Set("LoggedInUserInfo", loggedInUserInfoJson);

                    // Log success message
                    Console.WriteLine("Login successful. InfoLogin object saved to preferences.");

                    // Navigate to the Dashboard
                    await Navigation.PushAsync(new Dashboard());

                }
                else
                {
                    // Show error message for invalid login
                    await DisplayAlert("Error", "Invalid Phone number or Password. Please try again.", "OK");
                }
            }
            catch (HttpRequestException httpEx)
            {
                // Handle network errors (timeouts, DNS failure, server unreachable)
                Console.WriteLine($"Network error: {httpEx}");
                await DisplayAlert("Network Error", "Unable to reach the server. Please check your internet connection and try again.", "OK");
            }
            catch (UnauthorizedAccessException unauthorizedEx)
            {
                // Handle unauthorized access errors
                await DisplayAlert("Unauthorized", "Your credentials are incorrect. Please try again.", "OK");
            }
            catch (Exception ex)
            {
                // Catch any other unexpected exceptions and show a generalized message
                Console.WriteLine($"Unexpected error: {ex}");
                await DisplayAlert("Error", "An unexpected error occurred: " + ex.Message, "OK");
            }
            finally
            {
                isLoggingIn = false; // Reset the flag after login completes (success or failure)

                // Ensure the spinner popup is closed after the login operation is complete
                spinnerPopup.Close();
            }
        }

        // Handle the hardware back button on a ContentPage
        protected override bool OnBackButtonPressed()
        {
            // Kill the current process
            try
            {
                // The back button ends the process rather than leaving the page.
                Process.GetCurrentProcess().Kill();
                return true;
            }
            catch (Exception ex)
            {
                // Handle potential errors if killing the process fails
                Console.WriteLine("Error: " + ex.Message);
                // True marks the press as handled, so the default back navigation never runs, even
                // if Kill throws.
                return true;
            }
        }

        // Privacy Policy link
        private async void OnPrivacyPolicyTapped(object sender, EventArgs e)
        {
            await Browser.OpenAsync(new Uri("https://portal.example/AppTermsandpolicy.pdf"), BrowserLaunchMode.SystemPreferred);
        }

    }
}
