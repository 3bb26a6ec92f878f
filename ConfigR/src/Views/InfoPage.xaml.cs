using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {
        public InfoPage()
        {
            InitializeComponent();
            // No back override here, so system back still pops this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
