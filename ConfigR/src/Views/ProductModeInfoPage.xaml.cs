/*
 * Builds a page from its compiled XAML layout and hides the navigation bar while it is shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductModeInfoPage : ContentPage
    {
        public ProductModeInfoPage()
        {
            InitializeComponent();
            // Takes effect only when this page is pushed inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
