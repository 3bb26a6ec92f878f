using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        public LoadingPage()
        {
            InitializeComponent();
            // Hidden bar and no back override, so system back still pops this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
