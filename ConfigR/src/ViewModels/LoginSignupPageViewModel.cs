/*
 * Drives the sign-in and sign-up screen. A command checks connectivity and a cached country, runs
 * interactive sign-in through the authentication service and syncs the user with the API. It then
 * routes by the user's status to the terms dialog, the main tabs, or a blocked-account dialog
 * followed by sign-out. Navigation parameters arriving back on this page resume that flow: a
 * chosen country restarts sign-in, and a terms result continues or signs out. A help command
 * builds a context menu of country, reset and support actions. The inherited CanNavigate flag is
 * cleared while each command runs, so repeated taps during that time are ignored.
 */
using System ;
using System.Collections.Generic ;
using System.Collections.ObjectModel ;
using ConfigR.Common ;
using ConfigR.Common.Constants ;
using ConfigR.Common.Util ;
using ConfigR.Interfaces ;
using ConfigR.Model ;
using ConfigR.Resx ;
using ConfigR.Views ;
using Microsoft.Identity.B2C.RestAPI ;
using Microsoft.Identity.Client ;
using Prism.Commands ;
using Prism.Navigation ;
using System.Linq ;
using Akavache ;
using System.Reactive.Linq ;
using Xamarin.Essentials ;
using System.Threading.Tasks ;
using System.Windows.Input ;
using Xamarin.Forms ;
using MobileControls.Common ;
using MobileControls ;
using MobileControls.Models.Interfaces ;
using MobileControls.Common.Utils ;
using MobileControls.Helpers ;
using MobileControls.Model.ControlModels ;
using MobileControls.Models ;
using MobileControls.Models.ContentModels ;
using ConfigR.Common.DependancyService ;

namespace ConfigR.ViewModels
{
    public class LoginSignupPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Injected services. The API service syncs the user and supplies the minimum version, and
        /// the authentication service runs the sign-in, sign-out and reset web flows.
        /// </summary>
        private readonly IAPIService _apiService;
        private readonly IAuthenticationService _authenticationService;
        private readonly DialogMessages _dialogMessages;
        private readonly ContextMessages _contextMessages;
        /// <summary>
        /// Backing field for IsBusy, which is raised before sign-in work and cleared by SignOut,
        /// the reset helpers and the error paths.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Set only by UpdateUserInfo and read by DoNavigation. It stays null if the version
        /// request or parse fails, and then the version check is skipped.
        /// </summary>
        Version _minAppVersion;
        /// <summary>
        /// Stores the services, wires both commands and reads the environment overlay text. The
        /// overlay is visible unless the ShowEnvironmentOverlay preference has been stored as
        /// false, since the preference defaults to true.
        /// </summary>
        public LoginSignupPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages, Configuration.IConfiguration configuration, IAuthenticationService authenticationService, ContextMessages contextMessages) : base(navigationService)
        {
            Logger.LogEvent("Login page loaded", "LoginSignupPageViewModel", typeof(LoginSignupPageViewModel).ToString());

            _contextMessages = contextMessages;
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            _authenticationService = authenticationService;

            UserSignInSignUpCommand = new Command(ExecuteUserSignInSignUpCommand);
            NeedHelpCommand = new Command(ExecuteNeedHelpCommand);

            Environment = configuration.EnvironmentOverlay;
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        #region --------------- Properties -----------
        public ICommand UserSignInSignUpCommand { get; set; }
        public ICommand NeedHelpCommand { get; set; }
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        #endregion

        #region -------------- Overrides ----------------
        /// <summary>
        /// Handles results passed back when navigation returns here. The stored country is written
        /// to the cache before the mode is checked, so a restarted sign-in finds it. Because this
        /// is async void, any failure is only logged and the busy flag cleared.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("selectedUserCountry"))
                {
                    await Authentication.UpdateUserCountryInCache(parameters.GetValue<CountryListItem>("selectedUserCountry"));

                    // Only AutoPopup mode, which the sign-in command sets when no country is
                    // cached, restarts sign-in. A country chosen from the help menu is sent
                    // without a mode, so it is just stored.
                    if (parameters.ContainsKey("mode") && parameters.GetValue<eSelectCountryMode>("mode") == eSelectCountryMode.AutoPopup)
                    {
                        ExecuteUserSignInSignUpCommand(null);
                    }
                }

                if (parameters.ContainsKey("termsResult"))
                {
                    // The cast throws if termsResult is not a bool, and the catch below then logs
                    // it.
                    if ((bool)parameters["termsResult"] == true)
                    {
                        IsBusy = true;
                        await Task.Delay(100);
                        await DoNavigation();
                    }
                    else
                        await SignOut();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, "OnNavigatedTo", typeof(LoginSignupPageViewModel).ToString());
                IsBusy = false;
            }
        }
        #endregion

        #region ------------------ Implementations-----------------
        /// <summary>
        /// Parses the ID token, sends the authentication result to the API, caches the returned
        /// user and records its id on App. The minimum version is fetched afterwards in its own
        /// try, so a failure there is logged but does not stop the login.
        /// </summary>
        public async Task<User> UpdateUserInfo(AuthenticationResult ar)
        {
            var graphUser = TokenHelper.ParseIdToken(ar.IdToken);

            Logger.LogEvent("Calling Api to login user", "UpdateUserInfo", typeof(LoginSignupPageViewModel).ToString());
            LogonResult result = await _apiService.SyncUserDetails(ar);

            Logger.LogEvent("Login result returned", "UpdateUserInfo", typeof(LoginSignupPageViewModel).ToString());

            await Authentication.UpdateUserInCache(result.User);

            // The ?. leaves CurrentUserId null when the API returns no user. DoNavigation then
            // builds its intro-card key from an empty id.
            App.CurrentUserId = result.User?.Id;


            try
            {
                // new Version throws on null or on text not in major.minor[.build[.revision]]
                // form. For example, "2.5.1" parses and "latest" does not. Either way the catch
                // keeps the previous value.
                _minAppVersion = new Version(await _apiService.GetMinimumAppVersionByMobileAppName());
            }
            catch (Exception ex)
            {
                Logger.LogEvent($"Could not load min app version: {ex.Message}", "UpdateUserInfo", typeof(LoginSignupPageViewModel).ToString());
            }



            return result.User;
        }

        /// <summary>
        /// Main sign-in flow. With no internet access it only shows a dialog. With no cached
        /// country it opens the picker in AutoPopup mode, and OnNavigatedTo calls back in once a
        /// country is chosen. Otherwise it clears the earlier session and caches, signs in, and
        /// routes by user status.
        /// </summary>
        private async void ExecuteUserSignInSignUpCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.NoInternet, true);
                    }
                    else
                    {
                        var countryListItem = await Authentication.GetUserCountryFromCache();

                        // The ?.Name check treats a missing cache entry and a country with an
                        // empty name the same way, as no country chosen.
                        if (string.IsNullOrEmpty(countryListItem?.Name))
                        {
                            IsBusy = false;
                            countryListItem = null;

                            NavigationParameters selectedUserCountryParam = new NavigationParameters();
                            selectedUserCountryParam.Add("mode", eSelectCountryMode.AutoPopup);

                            await NavigationService.NavigateAsync("DialogCountryPicker", selectedUserCountryParam);
                        }
                        else
                        {
                            IsBusy = true;

                            // Signing out and invalidating both caches before the new sign-in
                            // means no earlier account or cached CurrentUser entry is reused for
                            // this login.
                            await _authenticationService.SignOutAsync();

                            await BlobCache.LocalMachine.InvalidateAll();
                            await BlobCache.UserAccount.Invalidate("CurrentUser");

                            // Hide the status bar so the auth dialog is 
                            DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                            UserContext userContext = await _authenticationService.SignInAsync();
                            Logger.LogEvent($"Sign in complete", "ExecuteUserSignInSignUpCommand", typeof(LoginSignupPageViewModel).ToString());

                            // The status bar is shown again here on success and again in finally,
                            // so it returns whether sign-in completes or throws.
                            DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();

                            var user = await UpdateUserInfo(userContext.AuthenticationResult);
                            // This is an exact, case-sensitive match, so any other role string, or
                            // a null role, leaves the flag false.
                            App.UserIsService = user.UserRole == "Service";


                            // IsActive is an int compared against EUserStatus values. Any other
                            // status throws into the generic catch below, which logs it, shows the
                            // login error and signs out.
                            switch (user.IsActive)
                            {
                                // Active
                                case (int)EUserStatus.Active:
                                    // An active user who has not accepted the terms goes to the
                                    // terms dialog. Its result comes back through OnNavigatedTo as
                                    // termsResult.
                                    if (user.TermsAccepted)
                                    {
                                        await DoNavigation();
                                    }
                                    else
                                    {
                                        await NavigationService.NavigateAsync("DialogMessageTerms");
                                    }

                                    break;

                                // Account not active
                                case (int)EUserStatus.Blocked:

                                    // Builds a two-paragraph dialog, an explanation and a support
                                    // link, with an alert image and a single OK button.
                                    var multiContent = CommonDialogContentTypes.GetMultiParagrah();
                                    multiContent.TextCollection.Add(new Paragraph { Text = LanguageResources.AccountBlockedDetail });
                                    multiContent.TextCollection.Add(new Paragraph { Text = LanguageResources.ContactSupport, Link = "https://www.vendor-uk.example/support" });
                                    var dialogConfig = new CommonDialogConfig(multiContent, nameof(ExecuteUserSignInSignUpCommand));
                                    dialogConfig.TitleText = LanguageResources.AccountBlocked;
                                    dialogConfig.Image = "gr_alert";

                                    var buttons = new List<DialogButton>();
                                    buttons.Add(new DialogButton { ButtonText = LanguageResources.OKUppercase });
                                    dialogConfig.Buttons = buttons;

                                    NavigationParameters param = new NavigationParameters();
                                    param.Add("commonDialogConfig", dialogConfig);

                                    await NavigationService.NavigateAsync(nameof(CommonDialog), param);
                                    // Sign-out runs after the dialog navigation is awaited, so the
                                    // blocked account's session is cleared instead of kept.
                                    await SignOut();
                                    break;

                                default:
                                    throw new Exception($"User status not valid: {user.IsActive}");
                            }
                        }


                    }
                }
                catch (SystemBrowserNotAvailableException e)
                {
                    Logger.LogEvent($"User does not have browser with custom tabs - so popup", "ExecuteUserSignInSignUpCommand", typeof(LoginSignupPageViewModel).ToString());
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingInNoSystemBrowser, true);
                    await SignOut();
                }
                catch (Exception e)
                {
                    // A message containing this error code is treated as a request to reset the
                    // password. The session is cleared first, then the reset web flow starts.
                    if (e.Message.Contains("AADB2C90118"))
                    {

                        // Sometimes it was causing the LogonScreenViewModal to be ignored due to an exception
                        await Task.Delay(500);

                        await SignOut();
                        await OnPasswordReset();
                    }
                    else
                    {
                        // MSAL's authentication_canceled and access_denied codes are treated as
                        // the user backing out, so only the busy flag is cleared, with no log,
                        // dialog or sign-out. A non-MSAL exception makes both ?. checks null,
                        // which matches neither code, so it takes the error branch.
                        if ((((e as Microsoft.Identity.Client.MsalException)?.ErrorCode != "authentication_canceled") && ((e as Microsoft.Identity.Client.MsalException)?.ErrorCode != "access_denied")))
                        {
                            Logger.LogException(e, "ExecuteUserSignInSignUpCommand", typeof(LoginSignupPageViewModel).ToString());
                            await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingIn, true);
                            await SignOut();
                        }
                        else
                        {
                            IsBusy = false;
                        }
                    }
                }
                finally
                {
                    // This runs on every path, so the status bar hidden for the auth dialog is
                    // always restored and the command can be used again.
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Builds the help menu and opens it as a context dialog. The item actions run later, when
        /// the user picks one, through the navigation service and helpers of this class.
        /// </summary>
        private async void ExecuteNeedHelpCommand(object obj)
        {

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var config = new ContextDialogConfig();
                    config.ShowLines = false;

                    var timeItems = new ObservableCollection<ContextDialogItem>();

                    timeItems.Add(
                        new ContextDialogItem
                        {
                            Text = LanguageResources.ChangeCountry,
                            Action = async () =>
                            {
                                //   Use task delay to fix super janky load
                                await Task.Delay(100);
                                // No mode parameter is sent, so OnNavigatedTo stores the chosen
                                // country without restarting sign-in.
                                await NavigationService.NavigateAsync("DialogCountryPicker");
                            }
                        });

                    // Phone number and password changes are offered only when the app is not
                    // limited to social login.
                    if (!App.SocialLoginOnly)
                    {
                        timeItems.Add(
                        new ContextDialogItem
                        {
                            Text = LanguageResources.ChangePhoneNumber,
                            Action = async () => { await ChangePhoneNumber(); }
                        });
                        timeItems.Add(
                        new ContextDialogItem
                        {
                            Text = LanguageResources.ChangePassword,
                            Action = async () => { await OnPasswordReset(); }
                        });
                    }

                    timeItems.Add(
                        new ContextDialogItem
                        {
                            Text = LanguageResources.GDUKSupport,
                            Action = async () => { await ContactUs(eDialogItems.GDUKSupport); }
                        });

                    timeItems.Add(
                        new ContextDialogItem
                        {
                            Text = LanguageResources.GDGermanySupport,
                            Action = async () => { await ContactUs(eDialogItems.GDGermanySupport); }
                        });


                    config.ContextItems = timeItems;

                    var contextParam = new NavigationParameters
                    {
                        { "config", config }
                    };

                    // CanNavigate is restored in finally once this navigation call completes.
                    await NavigationService.NavigateAsync("CommonContextDialog", contextParam);


                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNeedHelpCommand), "LoginSignupPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Clears the busy flag, app properties, the authentication session, the service-user flag
        /// and cached user data. A failure while clearing properties skips the remaining steps
        /// through the outer catch, whereas a failure in the service sign-out is ignored and the
        /// rest still runs. No exception reaches the callers.
        /// </summary>
        private async Task SignOut()
        {
            try
            {
                IsBusy = false;

                // Clear User Properties
                Application.Current.Properties.Clear();
                await Application.Current.SavePropertiesAsync();

                try
                {
                    //this is very important... it's the only thing which clears away the auth cookie
                    await _authenticationService.SignOutAsync();
                }
                catch (Exception e)
                {
                }

                App.UserIsService = false;

                BlobCache.LocalMachine.InvalidateAll();
                BlobCache.UserAccount.Invalidate("CurrentUser");

            }
            catch { }
        }

        /// <summary>
        /// The leading slash makes each target an absolute navigation that replaces the page stack,
        /// so the login page is not left behind it. For example, with app 1.4.0 and a minimum of
        /// 1.5 the update page opens. With no minimum known, the check is skipped and the main tabs
        /// open.
        /// </summary>
        private async Task DoNavigation()
        {
            //if App version less than minimum then navigate to update available

            if (_minAppVersion != null && new Version(AppInfo.VersionString) < _minAppVersion)
            {
                await NavigationService.NavigateAsync("/UpdateAppPage");
            }
            else
            {
                // Intro cards appear once per user. The key includes the user id, defaults to
                // true, and is set to false right after the cards are shown.
                if (Preferences.Get($"ShowIntroCards{App.CurrentUserId}", true))
                {
                    var param = new NavigationParameters
                    {
                        { "cardsList", InfoCardLists.IntroCards },
                        { "pageTitle", LanguageResources.WelcomeTo }
                    };

                    await NavigationService.NavigateAsync($"/{nameof(NavigationPage)}/{nameof(MainTabbedPage)}/{nameof(InfoCardPage)}", param);
                    Preferences.Set($"ShowIntroCards{App.CurrentUserId}", false);
                }
                else
                {
                    await NavigationService.NavigateAsync($"/{nameof(NavigationPage)}/{nameof(MainTabbedPage)}");
                }
            }
        }

        /// <summary>
        /// Runs the password reset web flow with the status bar hidden. Any failure is swallowed,
        /// and finally restores the status bar and clears the busy flag, so callers can continue
        /// with no exception to handle.
        /// </summary>
        private async Task OnPasswordReset()
        {
            try
            {
                DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();

                await _authenticationService.ResetPasswordAsync();
            }
            catch
            {

            }
            finally
            {
                // Show the status bar back again (its restore before the webview opens)
                DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same pattern as OnPasswordReset, but for the phone number reset flow.
        /// </summary>
        private async Task OnPhoneNumberReset()
        {
            try
            {
                DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();

                await _authenticationService.ResetPhoneNumberAsync();

            }
            catch
            {

            }
            finally
            {
                // Show the status bar back again (its restore before the webview opens)
                DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Wraps OnPasswordReset in the CanNavigate guard so a second tap while the flow is open
        /// does nothing.
        /// </summary>
        private async void ForgotPassword()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await OnPasswordReset();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ForgotPassword), "LoginSignupPageViewModel");
                }
                finally
                {
                    // Show the status bar back again (its restore before the webview opens)
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }


        }

        /// <summary>
        /// Guarded wrapper used by the help menu. Because OnPhoneNumberReset swallows its own
        /// errors, the catch here only sees failures from outside that call.
        /// </summary>
        private async Task ChangePhoneNumber()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await OnPhoneNumberReset();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ChangePhoneNumber), "LoginSignupPageViewModel");
                }
                finally
                {
                    // Show the status bar back again (its restore before the webview opens)
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the support page for the chosen menu item in the platform browser. Enum values
        /// other than the two handled fall through the switch and do nothing.
        /// </summary>
        private async Task ContactUs(eDialogItems contextItemSelected)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    switch (contextItemSelected)
                    {
                        case eDialogItems.GDUKSupport:
                            Logger.LogEvent("User selected contact us button", "ContactUs", typeof(LoginSignupPageViewModel).ToString());
                            await Browser.OpenAsync(new Uri("https://www.vendor-uk.example/support"));
                            break;
                        case eDialogItems.GDGermanySupport:
                            Logger.LogEvent("User selected contact us button", "ContactUs", typeof(LoginSignupPageViewModel).ToString());
                            await Browser.OpenAsync(new Uri("https://www.vendor-eu.example/content/kontakt-0"));
                            break;
                    }

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ContactUs), "LoginSignupPageViewModel");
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
