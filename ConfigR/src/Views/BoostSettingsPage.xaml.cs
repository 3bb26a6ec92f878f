/*
 * Code-behind for a page with its navigation bar hidden that sends the back button to the view
 * model's close command and forwards Runback switch changes to the view model only while the page
 * is shown. The handler is attached in OnAppearing and detached in OnDisappearing, so repeated
 * appearances do not stack subscriptions.
 */
using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoostSettingsPage : ContentPage
    {
        public BoostSettingsPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is BoostSettingsPageViewModel viewModel)
            {
                viewModel.CloseCommand.Execute(null);
            }

            // Returning true marks the back press as handled, so the default pop does not run.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is BoostSettingsPageViewModel viewModel)
            {
                toggle_Runback.Toggled += Runback_Toggled;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            toggle_Runback.Toggled -= Runback_Toggled;
        }

        private void Runback_Toggled(object sender, ToggledEventArgs e)
        {
            var value = e.Value;
            BoostSettingsPageViewModel viewModel = BindingContext as BoostSettingsPageViewModel;

            // Skips the command when the new switch value already equals IsActive; if
            // RunbackParameter is null, the comparison is against null and the command still runs.
            if (viewModel != null && value != viewModel.RunbackParameter?.IsActive)
            {
                viewModel.ToggleRunbackCommand?.Execute(value);
            }
        }
    }
}
