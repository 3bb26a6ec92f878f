/*
 * Code-behind for a settings page with five switches, each mapped to a view-model parameter and a
 * toggle command. Switch handlers are attached in OnAppearing and detached in OnDisappearing, so
 * events fire only while the page is visible. A handler calls its command only when the switch
 * value differs from the parameter's IsActive state. The hardware back button is routed to the
 * view model's CloseCommand.
 */
using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralSettingsPage : ContentPage
    {
        public GeneralSettingsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is GeneralSettingsPageViewModel viewModel)
            {
                viewModel.CloseCommand.Execute(null);
            }

            // Returning true always consumes the back press, so default navigation never pops the
            // page; CloseCommand must do any navigation itself.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is GeneralSettingsPageViewModel viewModel)
            {
                // Handlers are attached only when the view model is already bound. Each appearance
                // pairs with a detach on disappearing, so handlers are not stacked.
                toggle_Setback.Toggled += Setback_Toggled;
                toggle_OpenWindow.Toggled += OpenWindow_Toggled;
                toggle_AdaptiveStart.Toggled += AdaptiveStart_Toggled;
                toggle_RfComms.Toggled += RfComms_Toggled;
                toggle_Sound.Toggled += Sound_Toggled;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Detaching runs whatever the binding context is, because removing a handler that was
            // never added does nothing.
            toggle_Setback.Toggled -= Setback_Toggled;
            toggle_OpenWindow.Toggled -= OpenWindow_Toggled;
            toggle_AdaptiveStart.Toggled -= AdaptiveStart_Toggled;
            toggle_RfComms.Toggled -= RfComms_Toggled;
            toggle_Sound.Toggled -= Sound_Toggled;
        }

        private void Setback_Toggled(object sender, ToggledEventArgs e)
        {
            bool enabled = e.Value;
            // This skips updates that already match the model. If IsActive is true and the switch
            // turns false, the check is false, so the command runs with false. If the parameter is
            // null, the lifted comparison gives false, so the command still runs.
            if (BindingContext is GeneralSettingsPageViewModel viewModel && (viewModel.SetbackParameter?.IsActive == enabled) == false)
            {
                viewModel.ToggleSetbackCommand?.Execute(enabled);
            }
        }

        private void OpenWindow_Toggled(object sender, ToggledEventArgs e)
        {
            bool enabled = e.Value;
            // The same equality guard applies to the open-window parameter.
            if (BindingContext is GeneralSettingsPageViewModel viewModel && (viewModel.OpenWindowDetectionParameter?.IsActive == enabled) == false)
            {
                viewModel.ToggleOpenWindowCommand?.Execute(enabled);
            }
        }

        private void AdaptiveStart_Toggled(object sender, ToggledEventArgs e)
        {
            bool enabled = e.Value;
            if (BindingContext is GeneralSettingsPageViewModel viewModel && (viewModel.AdaptiveStartParameter?.IsActive == enabled) == false)
            {
                viewModel.ToggleAdaptiveStartCommand?.Execute(enabled);
            }
        }

        private void RfComms_Toggled(object sender, ToggledEventArgs e)
        {
            bool enabled = e.Value;
            if (BindingContext is GeneralSettingsPageViewModel viewModel && (viewModel.RfCommsParameter?.IsActive == enabled) == false)
            {
                viewModel.ToggleRfCommsCommand?.Execute(enabled);
            }
        }

        private void Sound_Toggled(object sender, ToggledEventArgs e)
        {
            bool enabled = e.Value;
            // The same guard applies to sound.
            if (BindingContext is GeneralSettingsPageViewModel viewModel && (viewModel.SoundParameter?.IsActive == enabled) == false)
            {
                viewModel.ToggleSoundCommand?.Execute(enabled);
            }
        }
    }
}
