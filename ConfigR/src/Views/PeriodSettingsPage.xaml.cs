/*
 * Hides the navigation bar and sends the hardware back button to the bound view model's back
 * command instead of the default navigation.
 */
using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PeriodDetailsPage : ContentPage
    {
        public PeriodDetailsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override bool OnBackButtonPressed()
        {
            var vm = BindingContext as PeriodDetailsPageViewModel;
            vm?.BackCommand.Execute(null);
            // Returning true marks the press as handled, so the page is not popped here.
            return true;
        }
    }
}
