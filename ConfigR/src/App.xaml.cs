/*
 * Prism application class that sets up the app. It registers services and pages in the container
 * and reads a JSON configuration from an embedded resource. On initialization it sets up the
 * control library, App Center, localization, dialog styles and the Akavache caches, then opens a
 * loading page. Each time the app starts or resumes, it reads the cached user, applies that user's
 * logging consent to App Center, compares the installed version with a minimum version from the
 * server and, on start, routes the user to login, intro cards or the main tabs. Prism runs
 * RegisterTypes, and so LoadConfiguration, before OnInitialized, which fills _configuration early.
 * IsLoggedIn and _subscribedToMessages carry state from OnStart to OnResume, OnSleep and the
 * finalizer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using MobileControls.Common.DependancyService;
using Newtonsoft.Json;
using Xamarin.Forms;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Plugin.Popups;
using ConfigR.Views;
using ConfigR.ViewModels;
using ConfigR.Services;
using Color = Xamarin.Forms.Color;
using ConfigR.Resx;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using Console = System.Console;
using ConfigR.Common.DependancyService;
using MobileControls.Common.Utils;
using System.Threading.Tasks;
using ConfigR.Configuration;
using ConfigR.Model;
using ConfigR.Interfaces;
using Xamarin.Essentials;
using System.Runtime.InteropServices.ComTypes;
using Syncfusion.Licensing;

namespace ConfigR
{
    public partial class App : Prism.Unity.PrismApplication
    {
        public static bool AccountIsSocialLogin;

        /// <summary>
        /// Resolved lazily by UpdateAppUser and GetMinimumMobileAppVersion on first use.
        /// IAPIService is registered as a singleton, so this is the same instance the pages get.
        /// </summary>
        private IAPIService _apiService;
        private IAuthenticationService _authenticationService;
        /// <summary>
        /// In this class only OnStart sets this, from whether the cached user has an Id. OnResume
        /// and OnSleep read it to decide whether to subscribe, refresh the user record or
        /// unsubscribe.
        /// </summary>
        public bool IsLoggedIn = false;
        private bool _signingOut = false;
        /// <summary>
        /// Guard flag that keeps subscribe and unsubscribe paired, so repeated resume or sleep
        /// events do not toggle it twice.
        /// </summary>
        private bool _subscribedToMessages = false;
        private BLEService _bleService;
        /// <summary>
        /// Usually filled by LoadConfiguration during RegisterTypes. OnInitialized resolves it from
        /// the container only when that did not happen.
        /// </summary>
        IConfiguration _configuration;


        /// <summary>
        /// Parameterless constructor with no platform initializer, so only the registrations made
        /// in RegisterTypes are available.
        /// </summary>
        public App() : this(null)
        {
        }

        /// <summary>
        /// Platform projects pass an initializer here so their own types are registered alongside
        /// RegisterTypes.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        /// <summary>
        /// Idempotent: the first call sets the flag and later calls return early until
        /// UnsubscribeFromMessageCenterMessages clears it. OnStart and OnResume call it for a
        /// logged-in user.
        /// </summary>
        public void SubscribeToMessageCenterMessages()
        {
            try
            {
                if (_subscribedToMessages)
                {
                    return;
                }
                _subscribedToMessages = true;
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(SubscribeToMessageCenterMessages), typeof(App).ToString());
            }
        }

        /// <summary>
        /// Sends the user record to the server in the background and returns at once, without
        /// waiting for the upload.
        /// </summary>
        public void UpdateAppUser()
        {
            try
            {
                if (_apiService == null)
                {
                    _apiService = Container.Resolve<IAPIService>();
                }

                // The async lambda is fire-and-forget, so its exceptions never reach the outer
                // catch. The inner try logs them instead. The outer catch only sees failures from
                // resolving the service or starting the task.
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        User currentUser = await Common.Util.Authentication.GetUserFromCache();
                        // The server record is only added or updated when the cached user has an
                        // Id. A null user throws here, and the inner catch logs it.
                        if (!string.IsNullOrEmpty(currentUser.Id))
                        {
                            await _apiService.AddOrUpdateMobileAppUserRecord();
                        }
                    }
                    catch (Exception ex)
                    {
                        MobileControls.Common.Utils.Logger.LogException(ex, nameof(UpdateAppUser), typeof(App).ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(UpdateAppUser), typeof(App).ToString());
            }
        }

        /// <summary>
        /// Returns the minimum version string from the API service, or null when resolving or
        /// calling the service fails.
        /// </summary>
        public async Task<string> GetMinimumMobileAppVersion()
        {
            try
            {
                if (_apiService == null)
                {
                    _apiService = Container.Resolve<IAPIService>();
                }

                return await _apiService.GetMinimumAppVersionByMobileAppName();
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(GetMinimumMobileAppVersion), typeof(App).ToString());
                // Null makes both callers skip the version check, so a network failure never
                // blocks the app.
                return null;
            }
        }


        /// <summary>
        /// async void: Prism does not await this method, so OnStart can run while the awaited
        /// navigation below is still in progress. The outer catch logs any failure, and everything
        /// after the failing step is then skipped.
        /// </summary>
        protected override async void OnInitialized()
        {
            try
            {
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");


                // Loads the XAML resources that the style lookups below read by key. A missing key
                // throws, and the outer catch then skips the cache setup and the loading page.
                InitializeComponent();

                // The control library is given the Prism navigation service here, before any
                // dialog styles are set on it.
                MobileControls.MobileControls.Init(this, NavigationService);

                // This Resolve fails when no IConfiguration was registered, and AppCenter.Start
                // below then never runs.
                if (_configuration == null)
                {
                    _configuration = Container.Resolve<IConfiguration>();
                }

                // App Center is started with only Analytics and Crashes. OnStart and OnResume
                // later switch both on or off according to the user's consent.
                AppCenter.Start(this._configuration.AppCenterConfig, typeof(Analytics), typeof(Crashes));

                Logger.LogEvent("App initalizing", "OnStart", typeof(App).ToString());

                // Sets the culture for localized resources before any page is created.
                InitalizeApp();

                //Start setting some default MobileControls values for things that can be overriden by derived apps.  
                MobileControls.MobileControls.SetCommonDialogButtonsStyle((Style)Xamarin.Forms.Application.Current.Resources["popupButtonLabel"]);
                MobileControls.MobileControls.SetCommonDialogTitleStyle((Style)Xamarin.Forms.Application.Current.Resources["errorPopupTitleLabel"]);
                MobileControls.MobileControls.SetCommonDialogContentStyle((Style)Xamarin.Forms.Application.Current.Resources["darkColorLabel"]);
                MobileControls.MobileControls.SetContextDialogButtonsStyle((Style)Xamarin.Forms.Application.Current.Resources["mediumDarkColorLabelContext"]);

                // Akavache needs its application name registered before the BlobCache stores are
                // first used. Unspecified DateTimeKind means stored dates are returned without
                // conversion to UTC or local time.
                Akavache.Registrations.Start("BrisaroToolkit");
                Akavache.BlobCache.EnsureInitialized();
                Akavache.BlobCache.ForcedDateTimeKind = System.DateTimeKind.Unspecified;

                Logger.LogEvent("App initalization finished", "OnStart", typeof(App).ToString());

                try
                {
                    // The leading slash resets the navigation stack to NavigationPage with
                    // LoadingPage on top. A failure here is logged as an event so that
                    // initialization still counts as finished.
                    await NavigationService.NavigateAsync($"/NavigationPage/LoadingPage");
                }
                catch (Exception ex)
                {
                    Logger.LogEvent("Could not load loading page: " + ex.Message, nameof(OnInitialized), typeof(App).ToString());
                }


            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(OnInitialized), typeof(App).ToString());
            }
        }

        /// <summary>
        /// Routes the user on every cold start. The update page wins over everything else. After
        /// that, a cached user Id chooses between login and the main tabs. Any exception falls back
        /// to the login page.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();
            try
            {
                // SocialLoginOnly is refreshed before any page is shown so that login screens can
                // read it.
                SocialLoginOnly = await Common.Util.Authentication.IsUserCountrySocialOnlyLogin();
                User currentUser = await Common.Util.Authentication.GetUserFromCache();

                //set whether to log to appcenter or not
                await Analytics.SetEnabledAsync(currentUser.AgreedToLogging);
                await Crashes.SetEnabledAsync(currentUser.AgreedToLogging);

                //each time we restart the app, check if user needs to update - do this before we login
                var minVersion = await this.GetMinimumMobileAppVersion();
                // System.Version compares each part as a number. For example, installed "1.4"
                // against minimum "1.10" gives 1.4 < 1.10, so the update page is shown. A string
                // that is not a valid version throws, and the catch below sends the user to login.
                if (!string.IsNullOrEmpty(minVersion))
                {
                    var currentVersion = new System.Version(AppInfo.VersionString);
                    var minimumVersion = new System.Version(minVersion);

                    if (currentVersion < minimumVersion)
                    {
                        // Returning here skips login routing, user updates and the device security
                        // check, which leaves the user on the update page.
                        await NavigationService.NavigateAsync($"/NavigationPage/UpdateAppPage");
                        return;
                    }
                }

                // No cached Id means there is no signed-in user. The user id is cleared and the
                // stack is replaced with the login page.
                if (string.IsNullOrEmpty(currentUser.Id))
                {
                    IsLoggedIn = false;
                    CurrentUserId = String.Empty;

                    await NavigationService.NavigateAsync($"/NavigationPage/LoginSignupPage");
                }
                else
                {
                    // The role check is an exact, case-sensitive match on "Service".
                    UserIsService = currentUser.UserRole == "Service";

                    IsLoggedIn = true;
                    CurrentUserId = currentUser.Id;
                    
                    //do this to show the correct navbar and menu view
                    NavigationParameters nParam = null;
                    // The preference key is per user. For user "abc" the key is
                    // "ShowIntroCardsabc" and defaults to true, so each user sees the intro cards
                    // once on the first start after signing in.
                    if (Preferences.Get($"ShowIntroCards{CurrentUserId}", true))
                    {
                        nParam = new NavigationParameters
                        {
                            { "cardsList", Common.Constants.InfoCardLists.IntroCards },
                            { "pageTitle", Resx.LanguageResources.WelcomeTo }
                        };

                        await NavigationService.NavigateAsync($"/NavigationPage/MainTabbedPage/InfoCardPage", nParam);
                        // The flag is cleared only after the navigation call returns. If
                        // navigation throws, the catch runs first and the cards are shown again on
                        // the next start.
                        Preferences.Set($"ShowIntroCards{CurrentUserId}", false);
                    }
                    else
                    {
                        // nParam is still null on this branch, so the main tabs open without
                        // parameters.
                        var navResult = await NavigationService.NavigateAsync($"/NavigationPage/MainTabbedPage", nParam);
                    }

                    if (IsLoggedIn)
                    {
                        // These run after navigation has been requested, so the first page does
                        // not wait on the server user update.
                        SubscribeToMessageCenterMessages();
                        UpdateAppUser();
                        CheckUserStatus();
                    }
                }

                // Reached on both the login and the main-tabs branch, but not after the
                // update-page return or an exception.
                var deviceSecurity = DependencyService.Get<Common.DependancyService.IDeviceSecurity>();
                deviceSecurity.HasDeviceBeenCompromised();
            }
            catch (Exception ex)
            {
                // Any failure during start, including a bad version string or a null cached user,
                // leaves the user on the login page.
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(OnStart), typeof(App).ToString());
                await NavigationService.NavigateAsync($"/NavigationPage/LoginSignupPage");
            }
        }

        /// <summary>
        /// Runs when the app goes to the background. Unsubscribing depends on IsLoggedIn, which
        /// OnStart set.
        /// </summary>
        protected override void OnSleep()
        {
            base.OnSleep();
            try
            {
                if (IsLoggedIn)
                {
                    UnsubscribeFromMessageCenterMessages();
                }

                // Each of the three Akavache stores is flushed so that pending writes are
                // persisted while the OS may still end the process.
                Akavache.BlobCache.LocalMachine.Flush();
                Akavache.BlobCache.InMemory.Flush();
                Akavache.BlobCache.UserAccount.Flush();


            }
            catch (Exception ex)
            {
                //for now, just ignoring if an error occurs when sleeping the app
            }
        }
        /// <summary>
        /// Repeats the consent, social-login and version checks of OnStart, but does no login
        /// routing. Only the update page can be opened from here. Failures are logged and the
        /// current page stays.
        /// </summary>
        protected override async void OnResume()
        {
            try
            {
                User currentUser = await Common.Util.Authentication.GetUserFromCache();

                //set whether to log to appcenter or not
                await Analytics.SetEnabledAsync(currentUser.AgreedToLogging);
                await Crashes.SetEnabledAsync(currentUser.AgreedToLogging);

                SocialLoginOnly = await Common.Util.Authentication.IsUserCountrySocialOnlyLogin();

                //each time we resume the app, check if user needs to update
                var minVersion = await this.GetMinimumMobileAppVersion();

                if (!string.IsNullOrEmpty(minVersion))
                {
                    var currentVersion = new System.Version(AppInfo.VersionString);
                    var minimumVersion = new System.Version(minVersion);

                    if (currentVersion < minimumVersion)
                    {
                        // Checks the top page of the main page's stack so that repeated resumes do
                        // not open the update page more than once.
                        var stack = ((Xamarin.Forms.Application)PrismApplicationBase.Current).MainPage.Navigation.NavigationStack;
                        bool isShowing = false;
                        if (stack.Count > 0)
                        {
                            isShowing = stack[stack.Count - 1].GetType() == typeof(UpdateAppPage);
                        }

                        if (!isShowing)
                        {
                            // This path has no leading slash, unlike OnStart, so the update page
                            // is opened relative to the current navigation rather than resetting
                            // the stack.
                            await NavigationService.NavigateAsync($"NavigationPage/UpdateAppPage");
                            return;
                        }
                    }
                }

                // This is reached when the version is acceptable, unknown, or the update page is
                // already showing.
                if (IsLoggedIn)
                {
                    SubscribeToMessageCenterMessages();
                    UpdateAppUser();
                    CheckUserStatus();
                }
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(OnResume), typeof(App).ToString());
            }
        }

        /// <summary>
        /// Log callback with the MSAL signature. Messages flagged as containing personal data are
        /// printed in red, and the console colour is reset after each line.
        /// </summary>
        private static void Log(Microsoft.Identity.Client.LogLevel level, string message, bool containsPii)
        {
            if (containsPii)
            {
                Console.ForegroundColor = ConsoleColor.Red;
            }
            Console.WriteLine($"MSAL!!!!!! - {level} {message}");
            Console.ResetColor();
        }
        /// <summary>
        /// Reads the device culture through the platform ILocalize service, then applies it both to
        /// the resource strings and to the platform locale.
        /// </summary>
        private void InitalizeApp()
        {
            CultureInfo culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            LanguageResources.Culture = culture;
            DependencyService.Get<ILocalize>().SetLocale(culture);
        }


        /// <summary>
        /// The mirror of SubscribeToMessageCenterMessages: it returns early when not subscribed and
        /// otherwise clears the flag.
        /// </summary>
        private void UnsubscribeFromMessageCenterMessages()
        {
            try
            {
                if (!_subscribedToMessages)
                {
                    return;
                }
                _subscribedToMessages = false;
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(UnsubscribeFromMessageCenterMessages), typeof(App).ToString());
            }
        }
        /// <summary>
        /// Configuration is loaded first so that _configuration is set before OnInitialized. Pages
        /// are registered under their class names, which are the segments used in the navigation
        /// URIs in this class, so renaming a page class breaks those URIs.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            LoadConfiguration(containerRegistry);

            // Services. Connection state, tokens and the built message lists are shared by all
            // pages; ProductFaults reads the user's role when built, so each page gets a new one.
            containerRegistry.RegisterSingleton<IAuthenticationService, AuthenticationService>();
            containerRegistry.RegisterSingleton<IAPIService, APIService>();
            containerRegistry.RegisterSingleton<IAESService, AESService>();
            containerRegistry.RegisterSingleton<IClient, Client>();
            containerRegistry.RegisterSingleton<IGuestClient, GuestClient>();
            containerRegistry.RegisterSingleton<BLEService>();
            containerRegistry.RegisterSingleton<Common.Constants.DialogMessages>();
            containerRegistry.RegisterSingleton<Common.Constants.ContextMessages>();
            containerRegistry.Register<Common.Constants.ProductFaults>();

            // Popup pages are opened and closed through the navigation service.
            containerRegistry.RegisterPopupNavigationService();

            // NavigationPage is registered without a view model because it is only the container
            // that the absolute URIs start from.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<LoadingPage, LoadingPageViewModel>();
            containerRegistry.RegisterForNavigation<UpdateAppPage, UpdateAppPageViewModel>();
            containerRegistry.RegisterForNavigation<LoginSignupPage, LoginSignupPageViewModel>();
            containerRegistry.RegisterForNavigation<InfoCardPage, InfoCardPageViewModel>();
            containerRegistry.RegisterForNavigation<MainTabbedPage, MainTabbedPageViewModel>();
            containerRegistry.RegisterForNavigation<ControlPage, ControlPageViewModel>();
            containerRegistry.RegisterForNavigation<ProductsPage, ProductsPageViewModel>();
            containerRegistry.RegisterForNavigation<ProfilesPage, ProfilesPageViewModel>();
            containerRegistry.RegisterForNavigation<AccountPage, AccountPageViewModel>();
            containerRegistry.RegisterForNavigation<SelectProfilePage, SelectProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<AddProfileNamePage, AddProfileNamePageViewModel>();

            // Account
            containerRegistry.RegisterForNavigation<EditProfilePage, EditProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<InfoPage, InfoPageViewModel>();
            containerRegistry.RegisterForNavigation<PrivacyAndTermsPage, PrivacyAndTermsPageViewModel>();
            containerRegistry.RegisterForNavigation<LoggingPreferencePage, LoggingPreferencePageViewModel>();
            containerRegistry.RegisterForNavigation<DialogCountryPicker, DialogCountryPickerViewModel>();
            containerRegistry.RegisterForNavigation<DialogDeleteAccount, DialogDeleteAccountViewModel>();
            containerRegistry.RegisterForNavigation<DialogMessageTerms, DialogMessageTermsViewModel>();

            // Adding, claiming and linking products
            containerRegistry.RegisterForNavigation<AddProductScanPage, AddProductVerifyPageViewModel>();
            // The scan and manual pages share one view model type. Each page still gets its own
            // instance, because the type is not registered as a singleton.
            containerRegistry.RegisterForNavigation<AddProductManualPage, AddProductVerifyPageViewModel>();
            containerRegistry.RegisterForNavigation<ScanQRCodePage, ScanQRCodePageViewModel>();
            containerRegistry.RegisterForNavigation<AddProductNamePage, AddProductNamePageViewModel>();
            containerRegistry.RegisterForNavigation<AddProductBLEPage, AddProductBLEViewModel>();
            containerRegistry.RegisterForNavigation<LinkProductBLEPage, LinkProductBLEViewModel>();
            containerRegistry.RegisterForNavigation<LinkToProductPage, LinkToProductPageViewModel>();
            containerRegistry.RegisterForNavigation<PowerRatingPage, PowerRatingViewModel>();
            containerRegistry.RegisterForNavigation<ProductAlreadyClaimedPage, ProductAlreadyClaimedPageViewModel>();
            containerRegistry.RegisterForNavigation<TransferOwnershipPage, TransferOwnershipPageViewModel>();
            containerRegistry.RegisterForNavigation<SelectProductPage, SelectProductPageViewModel>();
            containerRegistry.RegisterForNavigation<ProductDetailsPage, ProductDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<SuccessPage, SuccessPageViewModel>();
            containerRegistry.RegisterForNavigation<DialogConnectToApplianceBLE, DialogConnectToApplianceBLEViewModel>();
            containerRegistry.RegisterForNavigation<DialogContextVerify, DialogContextVerifyViewModel>();
            containerRegistry.RegisterForNavigation<DialogProductInfo, DialogProductInfoViewModel>();

            // Product configuration and settings
            containerRegistry.RegisterForNavigation<ProductConfigurationPage, ProductConfigurationPageViewModel>();
            containerRegistry.RegisterForNavigation<LockSettingsPage, LockSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<GeneralSettingsPage, GeneralSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<ProductModePage, ProductModePageViewModel>();
            containerRegistry.RegisterForNavigation<ProductModeInfoPage, ProductModeInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<BoostSettingsPage, BoostSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<BoostInfoPage, BoostInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<AdvancedSettingsPage, AdvancedSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<AdvanceInfoPage, AdvanceInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<AdaptiveStartInfoPage, AdaptiveStartInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<ChargeSettingsInfoPage, ChargeSettingsInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<SetTemperaturePage, SetTemperaturePageViewModel>();
            containerRegistry.RegisterForNavigation<DialogFailedWriteParameters, DialogFailedWriteParametersViewModel>();

            // Schedules
            containerRegistry.RegisterForNavigation<ScheduleSettingsPage, ScheduleSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<ScheduleDetailsPage, ScheduleDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<AddEditSchedulePeriodPage, AddEditSchedulePeriodPageViewModel>();
            containerRegistry.RegisterForNavigation<DialogCopyToDay, DialogCopyToDayViewModel>();
            containerRegistry.RegisterForNavigation<PeriodDetailsPage, PeriodDetailsPageViewModel>();
            // The charge-period page reuses the schedule-period view model, so changes to that
            // view model affect both pages.
            containerRegistry.RegisterForNavigation<AddEditScheduleChargePeriodPage, AddEditSchedulePeriodPageViewModel>();

            // Firmware, faults and support
            containerRegistry.RegisterForNavigation<DialogUpdateFirmware, DialogUpdateFirmwareViewModel>();
            containerRegistry.RegisterForNavigation<DialogNewFirmwarePage, DialogNewFirmwareViewModel>();
            containerRegistry.RegisterForNavigation<ErrorDetailsPage, ErrorDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<DiagnosticReportPage, DiagnosticReportPageViewModel>();
            containerRegistry.RegisterForNavigation<SupportPage, SupportPageViewModel>();
        }

        /// <summary>
        /// Reads config.json embedded in the assembly that declares IConfiguration. The resource
        /// name must match the namespace path plus the file name exactly.
        /// </summary>
        private void LoadConfiguration(IContainerRegistry containerRegistry)
        {
            var assembly = Assembly.GetAssembly(typeof(IConfiguration));
            var stream = assembly.GetManifestResourceStream("ConfigR.Configuration.config.json");
            // A missing resource leaves IConfiguration unregistered and _configuration null, and
            // the failure appears later when OnInitialized resolves it.
            if (stream == null)
            {
                return;
            }

            using (var reader = new StreamReader(stream))
            {
                var json = reader.ReadToEnd();
                var configuration = JsonConvert.DeserializeObject<Configuration.Configuration>(json);
                // A JSON "null" document also skips registration. Malformed JSON throws from
                // DeserializeObject, and nothing in RegisterTypes catches it.
                if (configuration == null) return;
                containerRegistry.RegisterInstance<IConfiguration>(configuration);

                // Caching the instance here lets OnInitialized use it without going through the
                // container.
                this._configuration = configuration;
            }
        }

        /// <summary>
        /// Finalizers run on the GC thread at an unpredictable time. An exception escaping from one
        /// ends the process, which is why every error is swallowed.
        /// </summary>
        ~App()
        {
            // Avoid error if user closes app immediately
            try
            {
                UnsubscribeFromMessageCenterMessages();
            }
            catch { }
        }
    }



}
