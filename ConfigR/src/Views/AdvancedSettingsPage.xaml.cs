/*
 * A Xamarin.Forms page without a navigation bar that sends back presses to its view model's close
 * command and passes slave-device switch changes to the view model. The switch handler is attached
 * on appearing, only when the binding context is an AdvancedSettingsPageViewModel, and detached on
 * disappearing.
 */
using ConfigR.Interfaces;
using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedSettingsPage : ContentPage
    {
        public AdvancedSettingsPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            var bc = BindingContext as AdvancedSettingsPageViewModel;

            if (bc != null)
            {
                bc.CloseCommand.Execute(null);
            }

            // Return true to avoid propagation of back event (i.e. app closing)
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var bc = BindingContext as AdvancedSettingsPageViewModel;

            if (bc != null)
            {
                toggle_slaveDevice.Toggled += SlaveDevice_Toggled;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Removing a handler that was never attached has no effect, so this runs without
            // checking the binding context.
            toggle_slaveDevice.Toggled -= SlaveDevice_Toggled;
        }

        private void SlaveDevice_Toggled(object sender, ToggledEventArgs e)
        {
            bool isActive = e.Value;

            var bc = BindingContext as AdvancedSettingsPageViewModel;
            var currentValue = bc?.SlaveDeviceParameter?.IsActive;
            
            // The command is skipped when the model already holds the switch's value. If the
            // parameter is missing, currentValue is null, the comparison is true, and the command
            // runs.
            if (bc != null && isActive != currentValue)
            {
                bc.ToggleSlaveDeviceCommand?.Execute(isActive);
            }
        }
    }
}
