/*
 * Builds a compiled-XAML page and hides the navigation bar when a NavigationPage shows it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvanceInfoPage : ContentPage
    {
        public AdvanceInfoPage()
        {
            InitializeComponent();
            // The setting only matters while a NavigationPage hosts this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }


    }
}
