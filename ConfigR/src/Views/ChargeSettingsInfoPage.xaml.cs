/*
 * Builds a XAML-compiled page, then hides the navigation bar any hosting NavigationPage would
 * show.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChargeSettingsInfoPage : ContentPage
    {
        public ChargeSettingsInfoPage()
        {
            this.InitializeComponent();
            // Without this, a NavigationPage parent draws its title bar above this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
