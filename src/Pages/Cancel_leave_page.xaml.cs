namespace DordeNex.Pages
{
    public partial class Cancel_leave_page : ContentPage
    {
        public Cancel_leave_page()
        {
            InitializeComponent();
            SetDatePickerRules();

            // attach event manually instead of XAML
            FromDatePicker.DateSelected += FromDatePicker_DateSelected;
        }

        private void SetDatePickerRules()
        {
            DateTime today = DateTime.Now;
            // Truncating to Date after adding a day makes the earliest choice tomorrow at
            // midnight, overriding the XAML minimum of today, so same-day leave cannot be
            // cancelled here.
            DateTime tomorrow = today.AddDays(1).Date;

            // From Date: no past dates
            FromDatePicker.MinimumDate = tomorrow;
            FromDatePicker.Date = tomorrow;

            // To Date: same as From Date
            ToDatePicker.MinimumDate = tomorrow;
            ToDatePicker.Date = tomorrow;
        }

        // ✅ Auto-update To Date when From Date changes
        private void FromDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // If previously selected To Date is earlier than new From Date → update it
            if (ToDatePicker.Date < FromDatePicker.Date)
            {
                // Raising To Date before moving its minimum keeps the picker from ever holding a
                // date below its own minimum.
                ToDatePicker.Date = FromDatePicker.Date;
            }

            // Always enforce minimum
            ToDatePicker.MinimumDate = FromDatePicker.Date;
        }

        /// <summary>
        /// Disables the sender button for the whole request so repeated taps cannot send duplicate
        /// cancellations; the finally block re-enables it on success, failure or exception.
        /// </summary>
        private async void cancelleave_btn(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            btn.IsEnabled = false;

            try
            {
                int dpmuId = Class.Common.LoggedInUserInfo.DPMUId;
                // Dates go to the service as yyyy-MM-dd strings; the time part is dropped.
                string fromDate = FromDatePicker.Date?.ToString("yyyy-MM-dd");
                string toDate = ToDatePicker.Date?.ToString("yyyy-MM-dd");

                var service = new Service.CancelleaveService();
                var apiResponse = await service.cancelleave(dpmuId, fromDate, toDate);

                // ✅ Alerts yaha handle honge
                if (apiResponse != null)
                {
                    // SUCCESS
                    if (apiResponse.Status == true)
                    {
                        await DisplayAlert("Success", apiResponse.Message, "OK");
                        // yaha navigate karo
                        await this.Navigation.PushAsync(new Pages.Dashboard());
                    }
                    // DUPLICATE REQUEST
                    else if (apiResponse.Message.Contains("Leave cancelled successfully"))
                    {
                        // Reached only when Status is not true but the message still reports a
                        // cancellation, which is shown as an already-applied request.
                        await DisplayAlert("Cancel Leave Request Already Applied", apiResponse.Message, "OK");
                    }
                    // OTHER FAILURES
                    else
                    {
                        await DisplayAlert("Failed", apiResponse.Message, "OK");
                    }
                }
                else
                {
                    // no response from the service
                    await DisplayAlert("Info", "It looks like there’s no leave during the selected dates to cancel.", "OK");
                }
            }
            finally
            {
                btn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returning true suppresses the default back navigation, so back always pushes a new
        /// Dashboard onto the stack.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Navigate to Dashboard instead of default back
            this.Navigation.PushAsync(new Pages.Dashboard());
            return true; // signal that we've handled back button
        }
    }
}
