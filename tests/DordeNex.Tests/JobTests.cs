/*
 * Drives the non-capture flows by sending text commands to the phone, and checks the results in
 * alerts, the rendered screen, the device's opened-URI log and the server's state. Several tests
 * reuse one phone data folder across StartPhone calls, so the saved login lives on from one app
 * start to the next. Others restart the server with an edited seed, or with a request filter, to
 * set up holidays, a newer version, a changed password or a dropped login call.
 */
using CommunityToolkit.Maui.Views;
using DordeNex.Pages;
using Xunit;
using Device = Phone.Device;

namespace DordeNex.Tests;

/// <summary>
/// Start, login, dashboard, leave, payslip, calendar, logout and back, each run from its start in
/// the phone as a user would run it.
/// </summary>
public class JobTests : AppRig
{
    [Fact]
    public void Start_OpensThePageThatTheNetworkVersionAndSavedLoginCallFor()
    {
        // Sharing this folder across starts keeps the preferences the app saved on login.
        var data = Directory.CreateTempSubdirectory("phone").FullName;
        Assert.IsType<LoginPage>(StartPhone(data).CurrentPage);

        LoggedIn(data);
        // With a saved login, a fresh start opens the dashboard without asking for credentials.
        Assert.IsType<Dashboard>(StartPhone(data).CurrentPage);

        // When offline, the no-internet page wins over the saved login.
        Assert.IsType<NoInternetPage>(StartPhone(data, online: false).CurrentPage);

        // A newer version in the seed makes the start open the update page.
        StartServer(seed => seed["newestVersion"] = "1.0.6");
        Assert.IsType<UpdatePage>(StartPhone(data).CurrentPage);
        StartServer();
        Assert.IsType<LoginPage>(StartPhone(data).CurrentPage);
    }

    [Fact]
    public void NoInternet_RetryWithTheNetworkBack_ReachesLogin()
    {
        var phone = StartPhone(online: false);
        Assert.IsType<NoInternetPage>(phone.CurrentPage);

        phone.Run("tap Retry");
        // Retry while still offline stays on the same page.
        Assert.IsType<NoInternetPage>(phone.CurrentPage);
        phone.Run("wifi on");
        phone.Run("tap Retry");
        Assert.IsType<LoginPage>(phone.CurrentPage);
    }

    [Fact]
    public void Update_ShowsTheNewestVersion_AndUpdateNowOpensTheDownload()
    {
        StartServer(seed => seed["newestVersion"] = "1.0.7");
        var phone = StartPhone();
        // The update page fills in the version after start, hence the wait.
        Assert.True(phone.WaitFor(p => p.Screen().Contains("New version available! (V 1.0.7)"), 5));

        phone.Run("tap Update Now");
        Assert.Contains("opened https://cdn.updates.example/api/UploadFile/download-apk", Device.Opened);
    }

    [Fact]
    public void Login_WarnsOnEmptyFields_RefusesWrongCredentials_AndOpensTheUsersDashboard()
    {
        var phone = StartPhone();
        phone.Run("tap Privacy Policy");
        // Device.Opened logs every URI the app hands to the platform, so links can be checked
        // without leaving the process.
        Assert.Contains("browser https://portal.example/AppTermsandpolicy.pdf", Device.Opened);

        phone.Run("tap Log In");
        Assert.Contains("Warning: Please enter both Phone number and Password", phone.Alerts);

        phone.Run($"type UsernameEntry {User}");
        phone.Run("type PasswordEntry wrong");
        phone.Run("wifi off");
        // Wifi is off, so the connectivity alert comes before the credentials are checked at all.
        phone.Run("tap Log In");
        Assert.Contains("No Internet: Please check your internet connection and try again.", phone.Alerts);
        phone.Run("wifi on");
        phone.Run("tap Log In");
        Assert.Contains("Error: Invalid Phone number or Password. Please try again.", phone.Alerts);
        Assert.IsType<LoginPage>(phone.CurrentPage);
        // A refused login leaves no popup open over the login page.
        Assert.Null(phone.CurrentPage.OpenPopup());

        phone.Run($"type PasswordEntry {Password}");
        var screen = phone.Run("tap Log In")!;
        Assert.IsType<Dashboard>(phone.CurrentPage);
        // The saved login in preferences.json must not contain the password in plain text.
        Assert.DoesNotContain(Password, File.ReadAllText(Path.Combine(Device.DataFolder, "preferences.json")));
        // The dashboard shows the seeded user's state, district, zone and phone number, in that
        // order.
        Assert.Contains("label \"Madhya Pradesh\"\nlabel \"Bhopal\"\nlabel \"Central Zone\"\nlabel \"9876543210\"", screen);
        Assert.Contains("label \"Total Tasks\"\nlabel \"2\"", screen);
        Assert.Contains("label \"Visit the Ward 4 health centre\"", screen);
        Assert.Contains("label \"Check the vaccine cold chain register\"", screen);

    }

    [Fact]
    public void Dashboard_HidesAttendanceOnAHolidayOrLeaveDay_AndSendsARefusedSavedLoginToLogin()
    {
        var data = Directory.CreateTempSubdirectory("phone").FullName;
        var phone = LoggedIn(data);
        Assert.Contains("button \"Check In\"", phone.Screen());

        // Adds today to the seed's holiday list, so the restarted phone's saved login lands on a
        // holiday dashboard with no attendance buttons.
        StartServer(seed => seed["holidays"]!.AsArray().Add(Today()));
        phone = StartPhone(data);
        Assert.IsType<Dashboard>(phone.CurrentPage);
        Assert.Contains("Holiday: Today is a holiday.", phone.Alerts);
        Assert.DoesNotContain("button \"Check In\"", phone.Screen());

        StartServer();
        // A leave covering only today is added directly to server state, with no call through the
        // app.
        State.ApplyLeave(State.Login(User, Password, out _)!, DateTime.Today, DateTime.Today, "Leave", "");
        phone = StartPhone(data);
        Assert.Contains("Leave: You are on leave today.", phone.Alerts);
        Assert.DoesNotContain("button \"Check Out\"", phone.Screen());

        // Changing the seeded password makes the server refuse the stored login, which the app
        // reports as an expired session.
        StartServer(seed => seed["users"]![0]!["password"] = "changed");
        phone = StartPhone(data);
        Assert.Contains("Session Expired: Your session has expired. Please login again.", phone.Alerts);
        Assert.IsType<LoginPage>(phone.CurrentPage);

        StartServer();
        LoggedIn(data);
        // Clears the cached user so the next start must re-authenticate over the network.
        Class.Common.LoggedInUserInfo = null; // as in a new app process
        // Every login request is aborted, so the saved-login check fails at the connection. The
        // app must show a generic error and not crash.
        StartServer(drop: context => context.Request.Path == "/api/Auth/Login");
        phone = StartPhone(data);
        Assert.Contains("Error: Something went wrong. Please login again.", phone.Alerts);
        Assert.IsType<LoginPage>(phone.CurrentPage);
        Assert.Empty(phone.Crashes);
    }

    [Fact]
    public void ApplyLeave_AppliesOnce_ThenSaysTheSameDatesAreAlreadyApplied()
    {
        var phone = LoggedIn();
        phone.Run("menu Apply Leave");
        phone.Run("pick LeaveTypePicker Sick Leave");
        phone.Run($"date FromDatePicker {Today(2)}");
        phone.Run($"date ToDatePicker {Today(3)}");
        phone.Run("type RemarkEditor fever");
        phone.Run("tap ✅ Submit Request");
        Assert.Contains("Success: Leave applied successfully", phone.Alerts);
        Assert.IsType<Dashboard>(phone.CurrentPage);
        var leave = Assert.Single(State.Leaves(State.Login(User, Password, out _)!));
        Assert.Equal((DateTime.Today.AddDays(2), DateTime.Today.AddDays(3)), (leave.From, leave.To));
        Assert.Equal(("Sick Leave", "fever"), (leave.Description, leave.Remarks));

        phone.Run("menu Apply Leave");
        phone.Run($"date ToDatePicker {Today(2)}");
        // Setting From past To moves To up to match, so the second request covers the +3 day and
        // overlaps the first leave.
        Assert.Contains($"date ToDatePicker: {Today(3)}", phone.Run($"date FromDatePicker {Today(3)}"));
        phone.Run("tap ✅ Submit Request");
        Assert.Contains("Leave Already Applied: Leave already exists for the selected dates", phone.Alerts);
        // A refused request keeps the user on the leave page.
        Assert.IsType<leave_page>(phone.CurrentPage);
    }

    [Fact]
    public void CancelLeave_CancelsTheLeave_ThenFindsNoLeaveOnTheSameDates()
    {
        var phone = LoggedIn();
        phone.Run("menu Apply Leave");
        // Submits with the picker defaults, and the cancel below, with To at +2, covers that
        // leave.
        phone.Run("tap ✅ Submit Request");

        phone.Run("menu Cancel Leave");
        phone.Run($"date ToDatePicker {Today(2)}");
        phone.Run("tap ✅ Submit Request");
        Assert.Contains("Success: Leave cancelled successfully", phone.Alerts);
        Assert.Empty(State.Leaves(State.Login(User, Password, out _)!));

        phone.Run("menu Cancel Leave");
        phone.Run("tap ✅ Submit Request");
        // Once nothing overlaps the chosen dates, the cancel is refused with an informational
        // alert.
        Assert.Contains("Info: It looks like there’s no leave during the selected dates to cancel.", phone.Alerts);
    }

    [Fact]
    public void LeaveStatus_ListsTheLeavesNewestToDateFirst_WithTheirStatus()
    {
        var phone = LoggedIn();
        // Applied out of order, so the list order checked below cannot come from insertion order.
        foreach (var (from, to) in new[] { (1, 1), (10, 12), (4, 5) })
        {
            phone.Run("menu Apply Leave");
            phone.Run($"date FromDatePicker {Today(from)}");
            phone.Run($"date ToDatePicker {Today(to)}");
            phone.Run("tap ✅ Submit Request");
        }
        var screen = phone.Run("menu Leave Status")!;

        string Row(int from, int to) =>
            $"row:\nlabel \"{DateTime.Today.AddDays(from):dd-MM-yyyy}\"\nlabel \"{DateTime.Today.AddDays(to):dd-MM-yyyy}\"\nlabel \"Pending\"";
        // Rows come sorted by start date, latest first, each shown as dd-MM-yyyy and still
        // Pending.
        Assert.Contains(Row(10, 12) + "\n" + Row(4, 5) + "\n" + Row(1, 1), screen);
    }

    [Fact]
    public void Payslip_ListsTheMonths_AndViewOpensThatMonthsPdf()
    {
        var phone = LoggedIn();
        var screen = phone.Run("menu Payslip")!;
        Assert.Contains("label \"October 2026\"\nlabel \"₹32,500\"\nbutton \"View\"\nrow:\nlabel \"November 2026\"", screen);

        // Opens the second payslip row's PDF.
        phone.Run("tap View 2");
        var opened = Device.Opened.Last();
        Assert.StartsWith("opened file ", opened);
        // The file path sits between the "opened file " prefix and the last " (" in the log entry.
        var pdf = File.ReadAllText(opened["opened file ".Length..opened.LastIndexOf(" (")]);
        Assert.StartsWith("%PDF", pdf);
        Assert.Contains("Period: November 2026", pdf);
        Assert.Contains("Net salary: 33,100.00", pdf);
    }

    [Fact]
    public void Calendar_MarksEachLeaveDay_AndCountsThem()
    {
        var phone = LoggedIn();
        phone.Run("menu Apply Leave");
        phone.Run($"date FromDatePicker {Today(2)}");
        phone.Run($"date ToDatePicker {Today(4)}");
        phone.Run("tap ✅ Submit Request");

        var screen = phone.Run("menu Calendar")!;
        // From +2 to +4 inclusive counts as three leave days, each marked L on the calendar.
        Assert.Contains("label \"(3)\"", screen);
        Assert.Contains($"calendar: {Today(2)} L, {Today(3)} L, {Today(4)} L", screen);
    }

    [Fact]
    public void Logout_ClearsTheSavedLogin_AndShowsLogin()
    {
        var data = Directory.CreateTempSubdirectory("phone").FullName;
        var phone = LoggedIn(data);
        // Tapping the menu image opens the flyout with five entries.
        Assert.Contains("flyout: Leave Status | Apply Leave | Cancel Leave | Payslip | Calendar", phone.Run("tap MenuImage"));

        phone.Run("tap Logout");
        Assert.IsType<LoginPage>(phone.CurrentPage);
        // Logout removes the saved login, so a restart from the same folder opens the login page.
        Assert.IsType<LoginPage>(StartPhone(data).CurrentPage);
    }

    [Fact]
    public void Back_OnAnInnerPage_ReturnsToADashboard()
    {
        var phone = LoggedIn();
        // Each flyout entry leaves the dashboard, and the hardware back returns to it.
        foreach (var menu in new[] { "Leave Status", "Apply Leave", "Cancel Leave", "Payslip", "Calendar" })
        {
            phone.Run("menu " + menu);
            Assert.IsNotType<Dashboard>(phone.CurrentPage);
            phone.Run("back");
            Assert.IsType<Dashboard>(phone.CurrentPage);
        }
    }
}
