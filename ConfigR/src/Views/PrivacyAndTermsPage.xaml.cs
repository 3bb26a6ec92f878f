/*
 * Builds the page's compiled XAML layout and hides its navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyAndTermsPage : ContentPage
    {
        public PrivacyAndTermsPage()
        {
            InitializeComponent();
            // Only honored when this page sits inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
