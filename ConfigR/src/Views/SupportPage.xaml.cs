using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : ContentPage
    {
        public SupportPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ViewModels.SupportPageViewModel)?.BackCommand.Execute(null);
            // Returning true stops the default back navigation, so leaving always goes through
            // BackCommand, which asks the previous page to refresh.
            return true;
        }
    }
}
