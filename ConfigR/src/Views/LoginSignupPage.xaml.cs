/*
 * Shows the login and signup screen with its navigation bar hidden, and each time it appears, asks
 * a platform service to show the status bar.
 */
using ConfigR.Common.DependancyService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSignupPage : ContentPage
    {
        public LoginSignupPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
            base.OnAppearing();
        }
    }
}
