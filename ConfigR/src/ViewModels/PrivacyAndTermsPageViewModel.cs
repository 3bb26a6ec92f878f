/*
 * Backs the privacy and terms settings page. It opens three policy web pages in the browser,
 * navigates back or to logging preferences, and runs account deletion. Deletion takes two steps:
 * the delete command opens DialogDeleteAccount only when internet access is available, and the API
 * call runs later when navigation returns here with the message "Button2". A full or partial
 * delete signs the user out on the main thread. Each command is guarded by CanNavigate, which is
 * set false while it runs and restored in a finally.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using ConfigR.Common;
using ConfigR.Common.Constants;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Resx;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Utils;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Logger = MobileControls.Common.Utils.Logger;
using System;

namespace ConfigR.ViewModels
{
    public class PrivacyAndTermsPageViewModel : BaseViewModel
    {
        #region constructor

        /// <summary>
        /// The injected services are kept for the deletion path; the commands bind page buttons to
        /// the private handlers below.
        /// </summary>
        public PrivacyAndTermsPageViewModel(
            IAPIService apiService,
            DialogMessages dialogMessages,
            INavigationService navigationService) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            DeleteAccountCommand = new Command(ExecuteDeleteAccountCommand);
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            PrivacyPolicyCommand = new Command(ExecutePrivacyPolicyCommand);
            TermsAndConditionsCommand = new Command(ExecuteTermsAndConditionsCommand);
            CookiePolicyCommand = new Command(ExecuteCookiePolicyCommand);
            LoggingPreferenceCommand = new Command(ExecuteLoggingPreferenceCommand);
        }
        #endregion
        #region properties
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Read once from App.UserIsService when the view model is created, so service users start
        /// with deletion disabled. It is exposed for binding through CanDeleteAccount.
        /// </summary>
        private bool _canDeleteAccount = !App.UserIsService;


        public ICommand DeleteAccountCommand { get; set; }

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand PrivacyPolicyCommand { get; set; }
        public ICommand TermsAndConditionsCommand { get; set; }
        public ICommand CookiePolicyCommand { get; set; }
        public ICommand LoggingPreferenceCommand { get; set; }

        public bool CanDeleteAccount
        {
            get => _canDeleteAccount;
            set => SetProperty(ref _canDeleteAccount, value);
        }

        /// <summary>
        /// A missing message, or any message other than "Button2", does nothing. Failures,
        /// including those thrown by DeleteAccount, are logged.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("message"))
                {
                    var dialogMessage = parameters.GetValue<string>("message");

                    // The value must match "Button2" exactly, including case.
                    if (dialogMessage == "Button2")
                    {
                        // run our web api delete account method
                        await DeleteAccount();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(PrivacyAndTermsPageViewModel).ToString());
            }
        }


        #endregion
        #region private methods
        /// <summary>
        /// Shows a loading dialog while the API call runs and maps the integer result to an action.
        /// </summary>
        public async Task DeleteAccount()
        {
            try
            {
                using (_dialogs.Loading(LanguageResources.Deleting))
                {
                    Logger.LogEvent("Calling API delete account for user", nameof(DeleteAccount), typeof(PrivacyAndTermsPageViewModel).ToString());
                    int result = await _apiService.DeleteAccount();
                    Logger.LogEvent("Delete account API result: " + result, nameof(DeleteAccount), typeof(PrivacyAndTermsPageViewModel).ToString());

                    // Result codes other than the three listed fall through with no action and no
                    // error shown.
                    switch (result)
                    {
                        case (int)EDeleteAccountResult.Successfull:
                        // This is treated like success, so the user is signed out even though the
                        // database delete failed.
                        case (int)EDeleteAccountResult.DeleteFromDBFailedButB2CRemoved:
                            SignOut();
                            break;
                        case (int)EDeleteAccountResult.DeleteFromB2CFailed:
                            // Thrown inside the try, so the user sees DeleteAccount_Error through
                            // HandleError.
                            throw new Exception("Could not delete B2C record");
                    }

                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(DeleteAccount), typeof(PrivacyAndTermsPageViewModel).ToString(), _dialogMessages.DeleteAccount_Error);
            }
        }

        /// <summary>
        /// BeginInvokeOnMainThread only queues the sign-out and returns, so this try/catch covers
        /// the queuing alone. Errors from SignOutUser surface inside the lambda.
        /// </summary>
        public void SignOut()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    using (_dialogs.Loading(LanguageResources.SigningOut))
                    {
                        await ((App)Application.Current).SignOutUser();
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SignOut), typeof(PrivacyAndTermsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Without internet access the command does nothing and shows no message.
        /// </summary>
        private async void ExecuteDeleteAccountCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await NavigationService.NavigateAsync("DialogDeleteAccount");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteDeleteAccountCommand), typeof(PrivacyAndTermsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Goes back one page; CanNavigate blocks repeated taps while the navigation is in
        /// progress.
        /// </summary>
        private async void BackToSettingsPage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(BackToSettingsPage), typeof(PrivacyAndTermsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// OpenAsync is not awaited, so CanNavigate is reset as soon as the browser call starts,
        /// and the inner catch only sees exceptions thrown before the task is returned.
        /// </summary>
        private void ExecutePrivacyPolicyCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        Browser.OpenAsync(new System.Uri("https://www.vendor.example/iot/privacy-policy"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, nameof(ExecutePrivacyPolicyCommand), typeof(PrivacyAndTermsPageViewModel).ToString());
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the privacy policy command, with the same un-awaited
        /// OpenAsync.
        /// </summary>
        private void ExecuteTermsAndConditionsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        Browser.OpenAsync(new System.Uri("https://www.vendor.example/iot/controls-tsandcs"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, nameof(ExecuteTermsAndConditionsCommand), typeof(PrivacyAndTermsPageViewModel).ToString());
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the other two policy commands.
        /// </summary>
        private void ExecuteCookiePolicyCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        Browser.OpenAsync(new System.Uri("https://www.vendor.example/iot/cookie-policy"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, nameof(ExecuteCookiePolicyCommand), typeof(PrivacyAndTermsPageViewModel).ToString());
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Logs the button press before navigating, so the event is recorded even if navigation
        /// fails.
        /// </summary>
        private async void ExecuteLoggingPreferenceCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User has pressed the Logging Prefs button - opening page.", nameof(ExecuteLoggingPreferenceCommand), typeof(PrivacyAndTermsPageViewModel).ToString());
                    var page = await NavigationService.NavigateAsync("LoggingPreferencePage");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteLoggingPreferenceCommand), typeof(PrivacyAndTermsPageViewModel).ToString());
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
