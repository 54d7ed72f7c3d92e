/*
 * Code-behind for a page whose constructor only loads its XAML-defined layout.
 */
namespace DordeNex.Pages
{
    public partial class loadingPage : ContentPage
    {
        
        public loadingPage()
        {
            InitializeComponent();
        }
    }
}
