/*
 * Backs a terms-acceptance dialog. Accept starts an API call that records acceptance without
 * waiting for it, then goes back with "termsResult" set to true. Cancel goes back with false.
 * Three link commands open the policy pages in the browser. All handlers share the CanNavigate
 * flag from the base view model, clearing it while they work and restoring it in finally so that
 * double taps are ignored.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ConfigR.Interfaces;
using ConfigR.Services;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// ViewModel used in DialogMessageTerms
    /// </summary>
    public class DialogMessageTermsViewModel : BaseViewModel
    {
        /// <summary>
        /// The API service is injected with the navigation service and is used only by the accept
        /// handler.
        /// </summary>
        private readonly IAPIService _apiService;

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="apiService"></param>
        public DialogMessageTermsViewModel(INavigationService navigationService, IAPIService apiService) : 
            base(navigationService)
        {
            _apiService = apiService;
            
            // The view binds to these five commands. Each handler receives the command parameter,
            // though none of them reads it.
            AcceptButtonCommand = new Command(ExecuteAcceptButtonCommand);
            CancelButtonCommand = new Command(ExecuteCancelButtonCommand);
            PrivacyPolicyCommand = new Command(ExecutePrivacyPolicyCommand);
            CookiePolicyCommand = new Command(ExecuteCookiePolicyCommand);
            TermsAndConditionsCommand = new Command(ExecuteTermsAndConditionsCommand);
        }

#region Commands
        /// <summary>
        /// Event handler to handle what happens when a button is pressed
        /// </summary>
        public ICommand AcceptButtonCommand { get; set; }

        /// <summary>
        /// Event handler to handle what happens when a button is pressed
        /// </summary>
        public ICommand CancelButtonCommand { get; set; }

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
        /// Accepting never waits for the server, so the dialog closes at once whatever the network
        /// state.
        /// </summary>
        private async void ExecuteAcceptButtonCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                
                    // StartNew with an async lambda returns a Task of Task, and the outer task
                    // completes at the lambda's first await. Discarding it means nothing here
                    // waits for the API call. Any exception is logged inside the lambda and never
                    // reaches this handler.
                    _ = Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            Logger.LogEvent("Calling API to accept terms");
                            
                            // This call can still be running, or can fail, after the dialog has
                            // closed. Its outcome has no effect on the result sent back.
                            await _apiService.AcceptTermsAndConditions();
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        } 
                    }); // Fire and forget
                
                    // True is sent whatever the API call does, so the previous page receives
                    // acceptance before the server confirms it.
                    var param = new NavigationParameters
               {
                   {
                       "termsResult", true
                   }
               };
               
                // Navigation starts right after the background task is queued, not after the API
                // call completes.
                await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    // Restored in finally so that a failed GoBackAsync does not leave the dialog's
                    // buttons disabled.
                    CanNavigate = true;
                }
            }
            }

        /// <summary>
        /// The press is logged before the CanNavigate check, so ignored repeat taps are still
        /// recorded.
        /// </summary>
        private async void ExecuteCancelButtonCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cancel button.");
            
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
               
                    // False tells the previous page that the terms were declined. No API call is
                    // made on this path.
                    var param = new NavigationParameters
               {
                   {
                       "termsResult", false
                   }
               };
               
                Logger.LogEvent("Navigating back from DialogMessageTermsViewModel. Terms Result: false");
                
                // Unlike accept, this path has no background work before navigating back.
                await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
            }

        /// <summary>
        /// The press is logged first, then CanNavigate guards the launch. Because the open is not
        /// awaited, the flag is restored as soon as the call has been started.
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
                        // The returned task is discarded, so the catch below handles only
                        // exceptions raised before OpenAsync returns.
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
