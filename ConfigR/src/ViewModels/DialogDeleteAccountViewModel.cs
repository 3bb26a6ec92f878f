/*
 * Backs a two-button confirmation dialog. A tap on either button logs the choice and goes back to
 * the previous page, passing the button's command parameter under "message". Three link commands
 * open policy pages in the system browser. Every handler uses the CanNavigate flag from the base
 * view model in the same way: it checks the flag, clears it while working and restores it in a
 * finally block, so repeated taps during a pending action are ignored.
 */
using System;
using System.Windows.Input;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace ConfigR.ViewModels
{
    /// <summary>
    /// ViewModel used in DialogDeleteAccount
    /// </summary>
    public class DialogDeleteAccountViewModel : BaseViewModel
    {


        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="navigationService"></param>
        public DialogDeleteAccountViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Each command is created once here and bound by the view, which passes its command
            // parameter through to the matching handler.
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
            PrivacyPolicyCommand = new Command(ExecutePrivacyPolicyCommand);
            CookiePolicyCommand = new Command(ExecuteCookiePolicyCommand);
            TermsAndConditionsCommand = new Command(ExecuteTermsAndConditionsCommand);
        }

#region Commands
        /// <summary>
        /// Event handler to handle what happens when a button is pressed
        /// </summary>
        public ICommand ButtonTappedCommand { get; set; }

        /// <summary>
        /// Event handler to handle what happens when the privacy policy button is pressed
        /// </summary>
        public ICommand PrivacyPolicyCommand { get; set; }

        /// <summary>
        /// Event handler to handle what happens when the cookie policy button is pressed
        /// </summary>
        public ICommand CookiePolicyCommand { get; set; }

        /// <summary>
        /// Event handler to handle what happens when the terms and conditions button is pressed
        /// </summary>
        public ICommand TermsAndConditionsCommand { get; set; }
#endregion
#region EventHandlers
        /// <summary>
        /// The parameter supplied by the view decides both the text that is logged and the value
        /// the previous page receives.
        /// </summary>
        private async void ExecuteButtonTappedCommand(object obj)
        {
            // A tap that arrives while an earlier navigation is still pending is dropped, not
            // queued.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var result = obj.ToString();

                    // Any parameter other than "Button1" or "Button2" leaves this empty, so the
                    // log reads "User has pressed ." but navigation still goes ahead.
                    var buttonTextForLogging = string.Empty;
                    if (result == "Button1")
                    {
                        buttonTextForLogging = LanguageResources.Cancel;
                    }

                    if (result == "Button2")
                    {
                        buttonTextForLogging = LanguageResources.YesDeleteUppercase;
                    }

                    Logger.LogEvent("User has pressed " + buttonTextForLogging + ".");

                    // The raw parameter string is returned rather than a bool, so the page being
                    // returned to gets "Button1" for cancel and "Button2" for the delete choice.
                    var param = new NavigationParameters
                    {
                        {
                            "message", result
                        }
                    };

                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    // Running in finally means the flag is restored even if GoBackAsync throws, so
                    // the dialog's buttons do not stay disabled.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The press is logged before the CanNavigate check, so taps that are then ignored still
        /// appear in the log.
        /// </summary>
        private void ExecutePrivacyPolicyCommand(object obj)
        {
            Logger.LogEvent("User has pressed the privacy policy button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        Logger.LogEvent("Launching PrivacyUrl in browser.");
                        // The task is discarded, not awaited. The surrounding catch therefore sees
                        // only exceptions thrown before the call returns, and the finally
                        // re-enables navigation as soon as the open has been started.
                        _ = Browser.OpenAsync(new Uri("https://www.heating.example/iot/privacy-policy"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the privacy policy handler, but opens the cookie policy
        /// page.
        /// </summary>
        private void ExecuteCookiePolicyCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cookie policy button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        Logger.LogEvent("Launching CookieUrl in browser.");
                        _ = Browser.OpenAsync(new Uri("https://www.heating.example/iot/cookie-policy"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the privacy policy handler, but opens the terms and
        /// conditions page.
        /// </summary>
        private void ExecuteTermsAndConditionsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the terms and conditions button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        Logger.LogEvent("Launching TermsAndConditionsLink in browser.");
                        _ = Browser.OpenAsync(new Uri("https://www.heating.example/iot/controls-tsandcs"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
#endregion
    }
}
