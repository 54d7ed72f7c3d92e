/*
 * Lists leave records for the logged-in user's DPMUId, reloading them each time the page appears.
 * Only entries whose ToDate parses as dd-MM-yyyy are kept, newest end date first; if Status is
 * false or ListData is null, the service message is shown instead.
 */
using static DordeNex.Class.Common;
using DordeNex.Service;

namespace DordeNex.Pages;

public partial class LeaveStatusPage : ContentPage
{
    private readonly StatusLeaveService _statusLeaveService;
    public LeaveStatusPage()
	{
		InitializeComponent();
        _statusLeaveService = new StatusLeaveService();
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        int dpmuId = LoggedInUserInfo.DPMUId; // DPMUID

        var response = await _statusLeaveService.status(dpmuId);

        if (response.Status && response.ListData != null)
        {
            // The Where filter must come first because ParseExact in the ordering throws on any
            // ToDate not in dd-MM-yyyy.
            var sortedData = response.ListData
                .Where(x => DateTime.TryParseExact(
                    x.ToDate,
                    "dd-MM-yyyy",
                    null,
                    System.Globalization.DateTimeStyles.None,
                    out _))
                .OrderByDescending(x =>
                    DateTime.ParseExact(
                        x.ToDate,
                        "dd-MM-yyyy",
                        null))
                .ToList();
            LeaveCollectionView.ItemsSource = sortedData;
        }
        else
        {
            await DisplayAlert("Error", response.Message, "OK");
        }
    }

    protected override bool OnBackButtonPressed()
    {
        Navigation.PushAsync(new Dashboard());
        // Returning true cancels the default back navigation, so Dashboard is pushed instead of
        // this page being popped.
        return true;
    }
}
