/*
 * A Xamarin.Forms page shown with no navigation bar that consumes hardware back-button presses, so
 * back navigation cannot close it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ConfigR.ViewModels;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogUpdateFirmware : ContentPage
    {
        public DialogUpdateFirmware()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page stays open.
            return true;
        }
    }
}
