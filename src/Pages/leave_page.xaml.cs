/*
 * Lets the logged-in user request leave. Both date pickers start at tomorrow, and the to-date is
 * kept no earlier than the from-date. Submitting sends the dates, leave type and remark to the
 * leave service and shows the result in an alert. A successful request and the back button both
 * push a new dashboard page.
 */
using DordeNex.Class;
using DordeNex.Service;
namespace DordeNex.Pages;
public partial class leave_page : ContentPage
{
    private readonly leaveService _leaveService = new leaveService();
    public leave_page()
    {
        InitializeComponent();
        SetDatePickerRules();
        FromDatePicker.DateSelected += FromDatePicker_DateSelected;
    }
    void SetDatePickerRules()
    {
        // Date drops the time of day, so the earliest choice is midnight of the next day and today
        // can't be picked.
        DateTime tomorrow = DateTime.Now.AddDays(1).Date;
        FromDatePicker.MinimumDate = tomorrow;
        FromDatePicker.Date = tomorrow;
        ToDatePicker.MinimumDate = tomorrow;
        ToDatePicker.Date = tomorrow;
    }
    void FromDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        // The to-date moves first and its minimum is raised after. For example, a from-date of the
        // 10th with a to-date of the 8th becomes the 10th to the 10th.
        if (ToDatePicker.Date < FromDatePicker.Date)
        {
            ToDatePicker.Date = FromDatePicker.Date;
        }
        ToDatePicker.MinimumDate = FromDatePicker.Date;
    }
    async void OnSubmitButtonClicked(object sender, EventArgs e)
    {
        Button btn = (Button)sender;
        // Disabling the button while the request runs blocks repeated taps. The finally block
        // turns it back on even if the call throws.
        btn.IsEnabled = false;
        try
        {
            int DPMUId = Common.LoggedInUserInfo.DPMUId;
            string fromDate = FromDatePicker.Date?.ToString("yyyy-MM-dd");
            string toDate = ToDatePicker.Date?.ToString("yyyy-MM-dd");
            // With no selection, the type falls back to "Leave". A null remark is sent as an empty
            // string.
            string selectedLeaveType = LeaveTypePicker.SelectedItem?.ToString() ?? "Leave";
            string remark = RemarkEditor.Text ?? "";
            // New requests are always sent unapproved.
            bool isApproved = false;
            leaveService leaveservice = new leaveService();
            var result = await leaveservice.leave(DPMUId, fromDate, toDate, selectedLeaveType, remark, isApproved);

            // Null check
            if (result != null)
            {
                if (result.Status)
                {
                    await DisplayAlert("Success", result.Message, "OK");
                    await Navigation.PushAsync(new Dashboard());
                }
                else
                {
                    // Check specific error message
                    if (result.Message.Contains("Leave already exists"))
                    {
                        await DisplayAlert("Leave Already Applied", result.Message, "OK");
                    }
                    else
                    {
                        await DisplayAlert("Failed", result.Message, "OK");
                    }
                }
            }
            else
            {
                // A null result is reported as a connection or processing failure.
                await DisplayAlert("Error", "Could not connect to the server or process the request.", "OK");
            }
        }
        finally
        {
            btn.IsEnabled = true;
        }
    }
    protected override bool OnBackButtonPressed()
    {
        Navigation.PushAsync(new Dashboard());
        // Returning true stops the default back navigation, so only the dashboard push takes
        // effect.
        return true;
    }
}
