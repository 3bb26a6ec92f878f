/*
 * A page where the user views and changes their consent to logging, then saves it to the server
 * and the local cache. Initialize loads the cached User and keeps a clone as a baseline. It also
 * shows the flag as a Yes/No string. The tap command only flips the flag in memory. The save
 * command checks connectivity, then switches AppCenter analytics and crash reporting to match the
 * flag, calls the API, updates the cache and goes back. The back command compares the flag with
 * the baseline and, if it changed, opens a CommonDialog offering discard or save. The tap and back
 * handlers share the CanNavigate flag so that repeated taps are ignored while one is being
 * handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using ConfigR.Common;
using ConfigR.Common.Constants;
using ConfigR.Common.Util;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Resx;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using MobileControls.Model;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Device = Xamarin.Forms.Device;

namespace ConfigR.ViewModels
{
    public class LoggingPreferencePageViewModel : BaseViewModel
    {
        #region Attribute

        private readonly IAPIService _apiService;
        private readonly IAuthenticationService _authenticationService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Baseline copy taken in Initialize and not reassigned anywhere else here; the back
        /// command compares only its AgreedToLogging against the live UserDetails.
        /// </summary>
        private User _origionalUserDetails;
        private User _userDetails;
        /// <summary>
        /// Display text for the flag, kept in step with UserDetails.AgreedToLogging by Initialize
        /// and the tap handler: true shows LanguageResources.Yes, false shows LanguageResources.No.
        /// </summary>
        private string _agreedToLoggingStr;

        #endregion

        #region Constructor

        public LoggingPreferencePageViewModel(IAPIService apiService, DialogMessages dialogMessages, INavigationService navigationService, IAuthenticationService authenticationService)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _authenticationService = authenticationService;
            _apiService = apiService;

            NavigateBackToSettingsCommand = new Command(BackToPrivacyAndTermsPage);
            LoggingTapCommand = new Command(ExecuteLoggingTapCommand);

            // The async lambda awaits SaveLoggingPreferences, which catches its own exceptions, so
            // failures surface as a logged error and a dialog rather than escaping the command.
            SaveProfileSettingsCommand = new Command(async () => { await SaveLoggingPreferences(); });
        }

        #endregion

        #region Properties

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand SaveProfileSettingsCommand { get; set; }
        public ICommand LoggingTapCommand { get; set; }

        public User UserDetails
        {
            get => _userDetails;
            set => SetProperty(ref _userDetails, value);
        }

        public string AgreedToLoggingStr
        {
            get => _agreedToLoggingStr;
            set => SetProperty(ref _agreedToLoggingStr, value);
        }

        #endregion

        #region Abstract Implementation

        /// <summary>
        /// This is async void, so nothing awaits it and an exception here would not reach a caller;
        /// the catch below logs it instead.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);
                /* 
                 * WHY Get the User Details from users cache? 
                 * Why not get them from Shared Preferences (Authentication.UserDetails)?
                 * The reason here is: Because we are setting a property on the users model
                 * we need to get the USERS details object, alter the property and save it again.
                 * Where Authentication passes decrypted values to _UserDetails_ not _User_
                 * Which is required in DB and public class in API.
                */
                UserDetails = await Authentication.GetUserFromCache();

                AgreedToLoggingStr = UserDetails.AgreedToLogging ? LanguageResources.Yes : LanguageResources.No;

                //Store original user details for comparison
                _origionalUserDetails = UserDetails.Clone();

                SetAccessibilityBindings();
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(Initialize), "LoggingPreferencePageViewModel");
            }
        }

        #endregion

        #region Methods

        private void SetAccessibilityBindings()
        {
            try
            {
                var switcherValue = UserDetails.AgreedToLogging ? LanguageResources.Yes : LanguageResources.No;
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(SetAccessibilityBindings),
                    typeof(LoggingPreferencePageViewModel).ToString());
            }
        }

        /// <summary>
        /// Toggles consent in memory only; nothing reaches the API, AppCenter or the cache until
        /// the save command runs. For example, false becomes true and the label switches from No to
        /// Yes.
        /// </summary>
        private void ExecuteLoggingTapCommand(object obj)
        {
            // While another tap or back press is in progress, CanNavigate is false and this tap is
            // dropped; the finally block restores it even if the toggle throws.
            if (!CanNavigate) return;
            CanNavigate = false;
            try
            {
                UserDetails.AgreedToLogging = !UserDetails.AgreedToLogging;
                
                Logger.LogEvent($"User has selected logging preference: Agreed: {UserDetails.AgreedToLogging}",
                    nameof(ExecuteLoggingTapCommand), typeof(LoggingPreferencePageViewModel).ToString());
                
                AgreedToLoggingStr = UserDetails.AgreedToLogging ? LanguageResources.Yes : LanguageResources.No;
                SetAccessibilityBindings();
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(ExecuteLoggingTapCommand), $"LoggingPreferencePageViewModel");
            }
            finally
            {
                CanNavigate = true;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Flow is connectivity check, then AppCenter switches, then API call, then cache update,
        /// then navigation back; an exception at any step skips the remaining steps and lands in
        /// the catch.
        /// </summary>
        private async Task SaveLoggingPreferences()
        {
            try
            {
                // Without internet access, a long toast is shown and the method returns before
                // touching AppCenter, the API or the cache, so the in-memory toggle remains
                // unsaved.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle,
                        ToastDuration.Long, "#D7324F");
                    return;
                }
                // Disposing the loading dialog at the end of the using block hides it on every
                // exit, including when an awaited call throws.
                using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                {
                    //Collect the logging preferences request
                    var request = new UpdateLoggingPreferencesRequest
                    {
                        AgreedToLogging = UserDetails.AgreedToLogging
                    };

                    // AppCenter - We do not want to track analytics / crashes (including the errors being logged above) for users who did not consent
                    await Analytics.SetEnabledAsync(UserDetails.AgreedToLogging);
                    // Both AppCenter switches change before the API call, so if the API call then
                    // fails they already reflect the new choice while the cache still holds the
                    // old one.
                    await Crashes.SetEnabledAsync(UserDetails.AgreedToLogging);

                    Logger.LogEvent($"Calling Api to update logging preferences. Agreed to Logging: {UserDetails?.AgreedToLogging}",
                        nameof(SaveLoggingPreferences), "LoggingPreferencePageViewModel");
                    await _apiService.UpdateLoggingPreferences(request);
                    Logger.LogEvent($"Logging preferences updated from API OK",
                        nameof(SaveLoggingPreferences), "LoggingPreferencePageViewModel");

                    Logger.LogEvent("Storing logging changed to local storage", nameof(SaveLoggingPreferences), "LoggingPreferencePageViewModel");
                    // The cache is written only after the API call returns without throwing, so
                    // local storage never records a choice the server call rejected.
                    await Authentication.UpdateUserInCache(UserDetails);

                    Logger.LogEvent("Navigating back from LoggingPreferencePageViewModel", nameof(SaveLoggingPreferences), "LoggingPreferencePageViewModel");
                    await NavigationService.GoBackAsync();
                }

            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(SaveLoggingPreferences), "LoggingPreferencePageViewModel");
                // Any failure in the sequence above shows the update-failed message and leaves the
                // user on this page.
                await ShowSimpleDialogMessage((_dialogMessages.EditProfile_ErrorOccurredUpdatingLoggingPreferences));
            }
        }

        /// <summary>
        /// Leaves the page directly when the consent flag is unchanged; otherwise it asks the user
        /// to discard or save before leaving.
        /// </summary>
        private async void BackToPrivacyAndTermsPage(object obj)
        {
            // Logged before the CanNavigate check, so ignored repeat presses are logged too.
            Logger.LogEvent($"User has pressed the back to settings button.", nameof(BackToPrivacyAndTermsPage), "LoggingPreferencePageViewModel");

            if (!CanNavigate) return;
            CanNavigate = false;
            try
            {
                // Only AgreedToLogging is compared; for example, a baseline of false and a current
                // value of true opens the unsaved-changes dialog.
                if (!_origionalUserDetails.AgreedToLogging.Equals(UserDetails.AgreedToLogging))
                {
                    var config = new CommonDialogConfig(LanguageResources.UnsavedChanges,
                        LanguageResources.UnsavedChangesDetail, "",
                        nameof(BackToPrivacyAndTermsPage))
                    {
                        Buttons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.DiscardChanges,
                                ButtonAction = async () =>
                                {
                                    // The short delay lets the dialog's closing animation run
                                    // before navigating back.
                                    await Task.Delay(100); //To allow popup animation
                                    Logger.LogEvent($"User has chosen to discard changes - going back", "OnNavigatedTo", typeof(LoggingPreferencePageViewModel).ToString());
                                    await NavigationService.GoBackAsync();
                                }
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.SaveChanges,
                                IsBold = true,
                                TextColor = Color.FromHex("#72246C"),
                                ButtonAction = async () =>
                                {
                                    Logger.LogEvent($"User has chosen to save changes before leaving", "OnNavigatedTo", typeof(LoggingPreferencePageViewModel).ToString());
                                    // On this path the save also performs its own connectivity
                                    // check, error dialog and back navigation.
                                    await SaveLoggingPreferences();
                                }
                            }
                        }

                    };

                    var param = new NavigationParameters
                    {
                        { "commonDialogConfig", config }
                    };
                    // The dialog is shown by navigating to a page, with its configuration passed
                    // under the "commonDialogConfig" key.
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                else
                {
                    await NavigationService.GoBackAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(BackToPrivacyAndTermsPage), "LoggingPreferencePageViewModel");
            }
            finally
            {
                // CanNavigate is restored once the navigation call returns; the dialog's button
                // actions run later and are not guarded by this flag.
                CanNavigate = true;
            }
        }

        #endregion
    }
}
