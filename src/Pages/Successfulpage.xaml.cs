/*
 * Shows a success page where the button and the hardware back key push a new Dashboard, but a back
 * press with a Dashboard on top of the navigation stack kills the app process.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Maui.Controls;

namespace DordeNex.Pages;

public partial class Successfulpage : ContentPage
{
public Successfulpage()
{
     InitializeComponent();
}

private void back_btn(object sender, EventArgs e)
{

    Navigation.PushAsync(new Dashboard());

}

protected override bool OnBackButtonPressed()
{
    try
    {
      if( !(Navigation.NavigationStack.LastOrDefault() is Dashboard)){
              Navigation.PushAsync(new Dashboard());
            }
            else{
                      Process.GetCurrentProcess().Kill();
            }

             // Returning true tells MAUI the back press is handled, so the default pop of this
             // page does not happen.
             return true;
    }catch(Exception ex){

        Console.WriteLine("Error: " + ex.Message);
        return true;
    }
}
}
