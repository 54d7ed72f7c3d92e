/*
 * Registers six page routes by class name, then loads the shell's markup, and wires menu click
 * handlers that navigate to those routes through the current Shell. Logout clears the stored
 * sign-in values from preferences and secure storage, then pushes a new login page.
 */
namespace DordeNex
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            // Each route key is the page's class name via nameof, so a handler below reaches a
            // page only when it passes the same nameof string; renaming a page class updates both
            // sides together.
            Routing.RegisterRoute(nameof(Pages.LeaveStatusPage), typeof(Pages.LeaveStatusPage));
            Routing.RegisterRoute(nameof(Pages.leave_page), typeof(Pages.leave_page)); // Apply Leave
            Routing.RegisterRoute(nameof(Pages.Cancel_leave_page), typeof(Pages.Cancel_leave_page)); // Cancel Leave
            Routing.RegisterRoute(nameof(Pages.PayslipPage), typeof(Pages.PayslipPage));
            Routing.RegisterRoute(nameof(Pages.Calender), typeof(Pages.Calender));
            Routing.RegisterRoute(nameof(Pages.UpdatePage), typeof(Pages.UpdatePage));
            InitializeComponent();
        }

        // Navigation methods for menu items
        async void OnLeaveStatusClicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync(nameof(Pages.LeaveStatusPage));
        }

        async void OnApplyLeaveClicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync(nameof(Pages.leave_page));
        }

        async void OnCancelLeaveClicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync(nameof(Pages.Cancel_leave_page));
        }

        async void OnPayslipClicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync(nameof(Pages.PayslipPage));
        }

        async void update_btn(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync(nameof(Pages.UpdatePage));
        }
        async void OnCalendarClicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync(nameof(Pages.Calender));
        }
        async void Logout_btn(object sender, EventArgs e)
        {
            // The username and user info sit in Preferences while the password sits in
            // SecureStorage, so each value has to be removed from its own store.
            Microsoft.Maui.Storage.Preferences.Remove("Username");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("Password");
            Microsoft.Maui.Storage.Preferences.Remove("LoggedInUserInfo");
            // The login page is pushed onto the navigation stack directly rather than reached by a
            // registered Shell route.
            await Navigation.PushAsync(new Pages.LoginPage());
        }
    }
}
