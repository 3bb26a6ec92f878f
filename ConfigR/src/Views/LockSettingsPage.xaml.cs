/*
 * Forwards the switch toggles on a Xamarin.Forms lock settings page to commands on its
 * LockSettingsPageViewModel. Toggle handlers are attached in OnAppearing when the binding context
 * is that view model, and removed in OnDisappearing. Each handler runs its command only when the
 * new value differs from the view model's current state. The three lock switches send the inverse
 * of the switch value, while the security switch sends it unchanged.
 */
using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LockSettingsPage : ContentPage
    {
        public LockSettingsPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as LockSettingsPageViewModel)?.CloseCommand.Execute(null);
            // Returning true stops the default back navigation, so only CloseCommand closes the
            // page; with another binding context, back does nothing.
            return true;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is LockSettingsPageViewModel viewModel)
            {
                toggle_LockBoostTemperature.Toggled += LockBoostTemperature_Toggled;
                toggle_LockBoostDuration.Toggled += LockBoostDuration_Toggled;
                toggle_LockAdvance.Toggled += LockAdvanceButton_Toggled;
                toggle_Security.Toggled += SecurityButton_Toggled;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Removing the handlers keeps a later OnAppearing from adding them twice and running
            // each command twice per toggle.
            toggle_LockBoostTemperature.Toggled -= LockBoostTemperature_Toggled;
            toggle_LockBoostDuration.Toggled -= LockBoostDuration_Toggled;
            toggle_LockAdvance.Toggled -= LockAdvanceButton_Toggled;
            toggle_Security.Toggled -= SecurityButton_Toggled;
        }


        #region LockBoostTemperature      
        private void LockBoostTemperature_Toggled(object sender, ToggledEventArgs e)
        {
            // Switch on means locked, so the value sent is "adjustable". Example: switching on
            // gives false, and the command runs only if BoostTemperatureAdjustable is true. A null
            // FunctionRuleParameter never compares equal, so the command runs.
            var changedValue = !e.Value;
            if (
                BindingContext is LockSettingsPageViewModel viewModel &&
                changedValue != viewModel.FunctionRuleParameter?.BoostTemperatureAdjustable)
            {
                viewModel.ToggleLockBoostTemperatureCommand?.Execute(changedValue);
            }
        }
        #endregion
        #region LockBoostDuration           
        private void LockBoostDuration_Toggled(object sender, ToggledEventArgs e)
        {
            var changedValue = !e.Value;
            if (
                BindingContext is LockSettingsPageViewModel viewModel &&
                changedValue != viewModel.FunctionRuleParameter?.BoostDurationAdjustable)
            {
                viewModel.ToggleLockBoostDurationCommand?.Execute(changedValue);
            }
        }
        #endregion
        #region LockAdvanceButton
        private void LockAdvanceButton_Toggled(object sender, ToggledEventArgs e)
        {
            var changedValue = !e.Value;
            if (
                BindingContext is LockSettingsPageViewModel viewModel &&
                changedValue != viewModel.FunctionRuleParameter?.AdvanceAdjustable)
            {
                viewModel.ToggleLockAdvanceButtonCommand?.Execute(changedValue);
            }
        }
        #endregion
        #region SecurityButton              
        private void SecurityButton_Toggled(object sender, ToggledEventArgs e)
        {
            // The security switch is not inverted and is compared with GetToggleStatus().
            var changedValue = e.Value;
            if (
                BindingContext is LockSettingsPageViewModel viewModel &&
                changedValue != viewModel.SecurityParameter?.GetToggleStatus())
            {
                viewModel.ToggleSecurityButtonCommand?.Execute(changedValue);
            }
        }
        #endregion
    }
}
