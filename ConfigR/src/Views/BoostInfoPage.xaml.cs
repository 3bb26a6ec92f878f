/*
 * Builds the page from its compiled XAML and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoostInfoPage
    {
        public BoostInfoPage()
        {
            InitializeComponent();
            // Only takes effect when this page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
