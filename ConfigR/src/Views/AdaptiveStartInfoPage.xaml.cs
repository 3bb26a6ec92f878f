/*
 * Code-behind for a XAML page that builds its compiled markup when constructed.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdaptiveStartInfoPage : ContentPage
    {
        public AdaptiveStartInfoPage()
        {
            InitializeComponent();
            // The attached property only takes effect when this page is shown inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
