/*
 * Backs the account screen. It shows the cached user's name, email and initials, and exposes
 * commands that sign out, open the profile, info and terms pages, run the password and
 * phone-number reset flows, and open external support pages. OnNavigatedTo refills the display
 * properties from the user cache each time the page is shown. All eight commands share the base
 * CanNavigate flag: each clears it on entry and restores it in finally, so a second tap while an
 * action runs is ignored. Sign-out goes through a confirmation dialog whose button calls SignOut,
 * which runs the actual sign-out on the main thread.
 */
using Acr.UserDialogs;
using ConfigR.Common;
using ConfigR.Common.Constants;
using ConfigR.Common.DependancyService;
using ConfigR.Common.Util;
using ConfigR.Configuration;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Resx;
using Microsoft.Identity.Client;
using MobileControls.Common.Utils;
using MobileControls.Models;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class AccountPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only by OnPhoneNumberReset, to send the new phone number through UpdatePhoneNumber.
        /// </summary>
        private readonly IAPIService _apiService;
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Supplies the message shown when the password reset flow cannot find a usable system
        /// browser.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        #region Constructors
        /// <summary>
        /// The configuration is read only to set the environment overlay text and is not kept.
        /// </summary>
        public AccountPageViewModel(INavigationService navigationService, IAPIService apiService, IConfiguration configuration, IAuthenticationService authenticationService, DialogMessages dialogMessages) : base(navigationService)
        {
            _apiService = apiService;
            _authenticationService = authenticationService;
            _dialogMessages = dialogMessages;
            SignOutCommand = new Command(ExecuteSignOutCommand);
            NavigateEditProfileCommand = new Command(ExecuteNavigateEditProfileCommand);
            NavigateToInfoCommand = new Command(ExecuteNavigateToInfoCommand);
            NavigateToPrivacyAndTermsCommand = new Command(ExecuteNavigateToPrivacyAndTermsCommand);
            NavigateEditPasswordCommand = new Command(ExecuteNavigateEditPasswordCommand);
            LaunchUkSupportPageCommand = new Command(ExecuteLaunchUkSupportPageCommand);
            LaunchGermanSupportPageCommand = new Command(ExecuteLaunchGermanSupportPageCommand);
            ChangePhoneNumber = new Command(ExecuteChangePhoneNumber);

            Environment = configuration.EnvironmentOverlay;
            // When the preference key has never been saved, Get returns the default true, so the
            // overlay shows until the key is stored as false.
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
       }

        #endregion
        #region Binding Properties
    
        public ICommand SignOutCommand { get; set; }
        public ICommand ChangePhoneNumber { get; set; }
        public ICommand NavigateEditProfileCommand { get; set; }
        public ICommand NavigateToInfoCommand { get; set; }
        public ICommand NavigateToPrivacyAndTermsCommand { get; set; }
        public ICommand NavigateEditPasswordCommand { get; set; }
        public ICommand LaunchUkSupportPageCommand { get; set; }
        public ICommand LaunchGermanSupportPageCommand { get; set; }

        private string _usersName;
        public string UsersName
        {
            get => _usersName;
            set => SetProperty(ref _usersName, value);
        }

        private string _usersEmail;
        public string UsersEmail
        {
            get => _usersEmail;
            set => SetProperty(ref _usersEmail, value);
        }

        private string _usersInitials;
        public string UsersInitials
        {
            get => _usersInitials;
            set => SetProperty(ref _usersInitials, value);
        }

        private bool _isMobileUser;
        public bool IsMobileUser
        {
            get => _isMobileUser;
            set => SetProperty(ref _isMobileUser, value);
        }

        /// <summary>
        /// Set once from App.AccountIsSocialLogin when the view model is built, so a social-login
        /// account starts with this false. A later change to that flag is not picked up unless the
        /// setter is called.
        /// </summary>
        private bool _showForgotPassword = !App.AccountIsSocialLogin;
        public bool ShowForgotPassword
        {
            get => _showForgotPassword;
            set => SetProperty(ref _showForgotPassword, value);
        }

        #endregion
        #region Authentication Events

        /// <summary>
        /// Runs on every navigation to the page. As an async void override it has no caller to
        /// receive exceptions, so all of them are logged here. If the cache read throws,
        /// IsMobileUser keeps its previous value because it is assigned only after the read
        /// succeeds.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                await GetUserFromCache();
                IsMobileUser = App.IsMobileUser;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(AccountPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Called from the confirmation dialog's sign-out button. It returns as soon as the work is
        /// posted, before the sign-out has finished.
        /// </summary>
        public void SignOut()
        {
            try
            {
                // Failures inside the posted delegate happen later, on the main thread, and would
                // not reach the outer catch. That is why the delegate has its own try/catch, while
                // the outer one only covers posting it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // The using block disposes the loading overlay once SignOutUser completes
                        // or throws, so the overlay does not stay on screen after a failure.
                        using (var dialog = _dialogs.Loading(LanguageResources.SigningOut, maskType: MaskType.Black))
                        {
                            await ((App)Application.Current).SignOutUser();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, nameof(SignOut), typeof(AccountPageViewModel).ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SignOut), typeof(AccountPageViewModel).ToString());
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Exceptions from the cache read are not caught here. They propagate to OnNavigatedTo,
        /// which logs them.
        /// </summary>
        private async Task GetUserFromCache()
        {
            var user = await ConfigR.Common.Util.Authentication.GetUserFromCache();
            UsersName = user.FullName;
            UsersEmail = user.EmailAddress;
            // Initials take the first character of first and last name, so "Ada" and "Lovelace"
            // give "AL". An empty or missing first or last name contributes no character.
            UsersInitials = (string.IsNullOrEmpty(user.FirstName) ? string.Empty : user.FirstName.Substring(0, 1)) + (string.IsNullOrEmpty(user.LastName) ? string.Empty : user.LastName.Substring(0, 1));
        }

        #endregion
        #region Commands

        private async void ExecuteSignOutCommand(object obj)
        {
            // CanNavigate is the re-entry guard. A tap while it is false is dropped silently, and
            // the finally block restores it even when navigation throws, so the page never stays
            // locked.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User has pressed the sign out button", nameof(ExecuteSignOutCommand), nameof(AccountPageViewModel));
                    CommonDialogConfig commonDialogConfig = new CommonDialogConfig(
                        LanguageResources.SignOutTitle,
                        LanguageResources.SignOutMessage,
                        string.Empty,
                        nameof(ExecuteSignOutCommand)
                        );

                    // Cancel carries no ButtonAction, so choosing it runs nothing here. The
                    // sign-out button's action calls SignOut and returns an already completed
                    // task, since SignOut schedules its own work on the main thread.
                    commonDialogConfig.Buttons = new List<MobileControls.Model.ControlModels.DialogButton>()
                    {
                        new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.Cancel                            
                        },
                        new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.SignOut,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = () => { SignOut(); return Task.CompletedTask; }
                        }
                    };

                    // The dialog receives its title, message and buttons only through this
                    // parameter, under the key commonDialogConfig.
                    NavigationParameters commonDialogParam = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSignOutCommand), typeof(AccountPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteNavigateEditProfileCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User has pressed the edit profile button", nameof(ExecuteNavigateEditProfileCommand), nameof(AccountPageViewModel));
                    await NavigationService.NavigateAsync("EditProfilePage");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNavigateEditProfileCommand), typeof(AccountPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteNavigateToInfoCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User has pressed the app info button", nameof(ExecuteNavigateToInfoCommand), nameof(AccountPageViewModel));
                    await NavigationService.NavigateAsync("InfoPage");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNavigateToInfoCommand), typeof(AccountPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteNavigateToPrivacyAndTermsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User has pressed the terms and conditions button", nameof(ExecuteNavigateToPrivacyAndTermsCommand), nameof(AccountPageViewModel));
                    await NavigationService.NavigateAsync("PrivacyAndTermsPage");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNavigateToPrivacyAndTermsCommand), typeof(AccountPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Runs the password reset through the authentication service. A missing browser produces a
        /// dialog, and user cancellation is neither logged nor shown.
        /// </summary>
        private async void ExecuteNavigateEditPasswordCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The status bar is hidden while the authentication UI is up. The finally
                    // block shows it again on every path, including cancellation and a missing
                    // browser.
                    DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();

                    await _authenticationService.ResetPasswordAsync();
                }
                catch (SystemBrowserNotAvailableException systemBrowserException)
                {
                    // This handler replaces the flow with an error dialog. It must stay before the
                    // general Exception catch, because C# rejects a specific catch placed after a
                    // general one.
                    Logger.LogEvent("User does not have browser with custom tabs - so popup", nameof(ExecuteNavigateEditPasswordCommand), typeof(AccountPageViewModel).ToString());

                    await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingInNoSystemBrowser);
                }
                catch (Exception ex)
                {
                    // A cancelled or denied MSAL flow is treated as a normal user choice and
                    // skipped. For example, an MsalException with ErrorCode "access_denied" fails
                    // the second test and is not logged. For a non-MSAL exception, both ErrorCode
                    // lookups give null, null differs from both strings, and the exception is
                    // logged.
                    if ((ex as MsalException)?.ErrorCode != "authentication_canceled" && (ex as MsalException)?.ErrorCode != "access_denied")
                    {
                        Logger.LogException(ex, nameof(ExecuteNavigateEditPasswordCommand), typeof(AccountPageViewModel).ToString());
                    }
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the UK support site in the device browser.
        /// </summary>
        private void ExecuteLaunchUkSupportPageCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The returned task is discarded, so the flag is restored as soon as the open
                    // starts rather than when the browser closes. Only exceptions thrown before
                    // the task is returned reach the catch below.
                    _ = Browser.OpenAsync(new Uri("https://www.heater-vendor-uk.example/support"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteLaunchUkSupportPageCommand), typeof(AccountPageViewModel).ToString());
                }
                finally
                {                 
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteLaunchGermanSupportPageCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Discarded for the same reason as the UK page: the flag is restored as soon
                    // as the open starts.
                    _ = Browser.OpenAsync(new Uri("https://www.heater-vendor-eu.example/content/kontakt-0"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteLaunchGermanSupportPageCommand), typeof(AccountPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Runs the phone-number reset flow under the same CanNavigate guard as the other commands.
        /// </summary>
        private async void ExecuteChangePhoneNumber(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // OnPhoneNumberReset catches and logs its own exceptions, so this catch sees
                    // only failures outside it. The status bar is also shown again here, in
                    // addition to that method's own finally.
                    await OnPhoneNumberReset();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteChangePhoneNumber), nameof(AccountPageViewModel));
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The new number is obtained from the authentication reset flow, sent to the API, and then
        /// copied into the cached user. Each step runs only if the previous one succeeded, since
        /// any exception jumps to the catch.
        /// </summary>
        private async Task OnPhoneNumberReset()
        {
            try
            {
                DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                var user = await _authenticationService.ResetPhoneNumberAsync();

                Logger.LogEvent($"Calling API to update phone number", nameof(OnPhoneNumberReset), typeof(AccountPageViewModel).ToString());

                // Only the phone number from the reset result is sent. A null reply from the API
                // leaves the cached user unchanged.
                var userDB = await _apiService.UpdatePhoneNumber(user.PhoneNumber);
                if (userDB != null)
                {
                    Logger.LogEvent($"User returned from API", nameof(OnPhoneNumberReset), typeof(AccountPageViewModel).ToString());
                    // The number written to the cache is the one returned by the API, not the one
                    // from the reset flow. Other cached fields are preserved, because the cached
                    // user is read, edited and stored back.
                    User loggedInUser = await ConfigR.Common.Util.Authentication.GetUserFromCache();
                    loggedInUser.PhoneNumber = userDB.PhoneNumber;
                    await ConfigR.Common.Util.Authentication.UpdateUserInCache(loggedInUser);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnPhoneNumberReset), typeof(AccountPageViewModel).ToString());
            }
            finally
            {
                DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
            }
        }

        #endregion
    }
}
