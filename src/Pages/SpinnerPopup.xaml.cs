/*
 * Defines a popup that shows a spinner from its XAML layout.
 */
using CommunityToolkit.Maui.Views;

namespace DordeNex.Pages;

public partial class SpinnerPopup : Popup
{
	public SpinnerPopup()
	{
		InitializeComponent();
	}
}
