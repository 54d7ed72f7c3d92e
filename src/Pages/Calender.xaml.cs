/*
 * Shows the logged-in user's leave days on a calendar page. Each time the page appears it fetches
 * the user's leave records, marks each day whose date parses as dd-MM-yyyy with an "L" event, and
 * shows how many records parsed in a header label. Failed responses and exceptions set the count
 * to (0).
 */
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using DordeNex.Class;
using DordeNex.Service;
using Plugin.Maui.Calendar.Models;

namespace DordeNex.Pages
{
    public partial class Calender : ContentPage
    {
        public Calender()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // Leave data loads on every appearance, so returning to the page fetches it again.
            await LoadLeaveDatesToCalendar();
            base.OnAppearing();
        }

        private async Task LoadLeaveDatesToCalendar()
        {
            try
            {
                using var leavesClient = new HttpClient();
                var totalLeavesService = new TotalLeavesService(leavesClient);
                var leavesResponse = await totalLeavesService.totalLeaves(Common.LoggedInUserInfo.DPMUId);

                if (leavesResponse != null && leavesResponse.Status && leavesResponse.ListData != null)
                {
                    EventCollection events = new EventCollection();
                    int leaveCount = 0;

                    foreach (var item in leavesResponse.ListData)
                    {
                        // Dates not in exact dd-MM-yyyy form, such as 5-3-2024, are skipped and
                        // not counted.
                        if (DateTime.TryParseExact(item.Date, "dd-MM-yyyy",
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime leaveDate))
                        {
                            // Records on the same date share one list, so two records for
                            // 05-03-2024 give that day two events and a count of 2.
                            if (!events.ContainsKey(leaveDate))
                            {
                              events[leaveDate] = new List<CalendarEvent>();
                            }

                            ((List<CalendarEvent>)events[leaveDate]).Add(new CalendarEvent
                            {
                                Date = leaveDate,
                                EventText = "L"
                            });

                            leaveCount++;
                        }
                    }

                    UserCalendar.Events = events;

                    // Update leave count in header
                    LeaveCountLabel.Text = $"({leaveCount})";
                }
                else
                {
                    LeaveCountLabel.Text = "(0)";
                }
            }
            catch (Exception ex)
            {
                // Events shown before the exception stay on the calendar; only the count is reset.
                await DisplayAlert("Error", "Failed to load leave data: " + ex.Message, "OK");
                LeaveCountLabel.Text = "(0)";
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true cancels the default back navigation and pushes Dashboard instead.
            Navigation.PushAsync(new Dashboard());
            return true;
        }
    }
}
