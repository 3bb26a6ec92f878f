/*
 * Shows a new-firmware prompt for an appliance that arrives as a navigation parameter. A button
 * tap logs the choice together with the appliance id, then goes back with a "firmwareUpdate" bool
 * that is true only for "Button2". OnNavigatedTo re-enables CanNavigate on every arrival. The tap
 * handler clears the flag while navigating back, so repeated taps are ignored.
 */
using System;
using System.Windows.Input;
using ConfigR.Common;
using ConfigR.Model;
using ConfigR.Services;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// ViewModel used in DialogNewFirmwareViewModel
    /// </summary>
    public class DialogNewFirmwareViewModel : BaseViewModel
    {
        /// <summary>
        /// This stays null if no "appliance" parameter is passed or the value is not an Appliance.
        /// The logging below allows for that case.
        /// </summary>
        private Appliance _appliance;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationService"></param>
        public DialogNewFirmwareViewModel(INavigationService navigationService) : base(navigationService)
        { 
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        /// <summary>
        /// Event handler to handle what happens when a button is pressed
        /// </summary>
        public ICommand ButtonTappedCommand { get; set; }

        /// <summary>
        /// Appliance reference 
        /// </summary>
        public Appliance Appliance
        {
            get => _appliance;
            set => SetProperty(ref _appliance, value);
        }

        /// <summary>
        /// Check Nav Parameter
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

                // Any failure while reading the parameters is logged rather than thrown, so the
                // dialog still opens.
                try
                {
                    if (parameters.ContainsKey("appliance"))
                    {
                        // The as cast yields null for a value of another type instead of throwing.
                        Appliance = parameters["appliance"] as Appliance;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    // Setting the flag on each arrival clears any false value left from earlier,
                    // so the buttons respond once the page is shown.
                    CanNavigate = true;
                }
            }
        
        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The view passes "Button1" for maybe later and "Button2" for update now.
                    var result = obj.ToString();

                    var buttonTextForLogging = string.Empty;
                    if (result == "Button1")
                    {
                        buttonTextForLogging = Resx.LanguageResources.MaybeLater;
                    }

                    if (result == "Button2")
                    {
                        buttonTextForLogging = Resx.LanguageResources.UpdateNow;
                    }

                    // The null-conditional lets the log entry be written even when no appliance
                    // was received, leaving the id blank.
                    Logger.LogEvent("User has pressed " + buttonTextForLogging + ". " +
                                    "Appliance ID " + _appliance?.ApplianceId);

                    // The result is a bool: "Button2" gives true, while "Button1" or any other
                    // parameter gives false. The previous page therefore never sees the raw button
                    // name.
                    var param = new NavigationParameters
                    {
                        {
                            "firmwareUpdate", result == "Button2"
                        }
                    };

                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
