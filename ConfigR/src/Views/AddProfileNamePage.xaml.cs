/*
 * Page code-behind that hides the navigation bar and routes the hardware back button to its view
 * model's close command.
 */
using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProfileNamePage : ContentPage
    {
        public AddProfileNamePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            var viewModel = this.BindingContext as AddProfileNamePageViewModel;
            if (viewModel is object)
            {
                viewModel.CloseCommand.Execute(null);
            }

            // True marks the press handled, so it is swallowed even when no view model is bound.
            return true;
        }
    }
}
