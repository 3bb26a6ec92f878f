/*
 * Backs a page that shows one toolkit profile, lets the user open its settings sub-pages and, for
 * editable server profiles, save changed parameters. Initialize reads the profile and its flags
 * from the navigation parameters and keeps a copy of the original parameters. OnNavigatedTo picks
 * up a profile edited on a sub-page and, for appliance profiles, can read the live values from the
 * appliance over Bluetooth. HasChanges compares the current parameters with that copy, and closing
 * the page uses the result to decide whether to ask about unsaved changes. Saving sends the
 * parameters to the API, then rewrites the cached "Profiles" list. Every command is guarded by
 * CanNavigate, which is set to false while it runs and reset in a finally block.
 */
using Acr.UserDialogs;
using Akavache;
using ConfigR.Common.Constants;
using ConfigR.Common.Util;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Common;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// Bluetooth reconnection is used only when the profile is not a server profile; server
    /// profiles skip the BLE callbacks below.
    /// </summary>
    public class ProductConfigurationPageViewModel : BaseViewModelWithBLE
    {
        private readonly IAPIService _apiService;
        private readonly ContextMessages _dialogContext;

        private bool _allowSave;
        private bool _isDefaultProfile;
        private bool _isServerProfile;
        /// <summary>
        /// Snapshot taken once in Initialize; it is never replaced afterwards, so HasChanges always
        /// measures edits against the values the page opened with.
        /// </summary>
        private List<BluetoothParameter> _originalToolkitProfileParams;
        private int _retryCount = 0;
        private ToolkitProfile _selectedToolkitProfile;
        private bool _showLockSettings;
        private ToolkitAppliance _toolkitAppliance;
        /// <summary>
        /// Starts with the localized default and is replaced only when a "title" parameter is
        /// supplied.
        /// </summary>
        private string _title = LanguageResources.ProductConfiguration;

        public ProductConfigurationPageViewModel(INavigationService navigationService, ContextMessages dialogContext, DialogMessages dialogMessages, IAPIService apiService, BLEService bleService)
            : base(navigationService, dialogMessages, bleService)
        {
            _dialogContext = dialogContext;
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            OpenContextPageCommand = new Command(ExecuteOpenContextPageCommand);
            SaveProfileCommand = new Command(ExecuteSaveProfileCommand);
            ProductConfigurationTappedCommand = new Command(ExecuteProductConfigurationTappedCommand);
        }

        #region Commads

        public ICommand CloseCommand { get; set; }

        public ICommand OpenContextPageCommand { get; set; }

        public ICommand SaveProfileCommand { get; set; }
        public ICommand ProductConfigurationTappedCommand { get; set; }

        #endregion Commads

        #region Properties

        /// <summary>
        /// Holds the profile being viewed; OnNavigatedTo can replace it with the edited instance
        /// returned from a sub-page.
        /// </summary>
        public ToolkitProfile SelectedToolkitProfile
        {
            get => _selectedToolkitProfile;
            set => SetProperty(ref _selectedToolkitProfile, value);
        }

        public List<BluetoothParameter> OriginalToolkitProfileParams
        {
            get => _originalToolkitProfileParams;
            set => SetProperty(ref _originalToolkitProfileParams, value);
        }

        public bool IsServerProfile
        {
            get => _isServerProfile;
            set => SetProperty(ref _isServerProfile, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool IsDefaultProfile
        {
            get => _isDefaultProfile;
            set => SetProperty(ref _isDefaultProfile, value);
        }

        /// <summary>
        /// Set once in Initialize: true only for a server profile that is not the default profile.
        /// </summary>
        public bool AllowSave
        {
            get => _allowSave;
            set => SetProperty(ref _allowSave, value);
        }

        /// <summary>
        /// False only when the product type, or the appliance type for a new profile, is exactly
        /// "Storage Heater"; true in every other case, including when neither is known.
        /// </summary>
        public bool ShowLockSettings
        {
            get => _showLockSettings;
            set => SetProperty(ref _showLockSettings, value);
        }

        public ToolkitAppliance ToolkitAppliance
        {
            get => _toolkitAppliance;
            set => SetProperty(ref _toolkitAppliance, value);
        }

        #endregion Properties

        #region Navigation

        /// <summary>
        /// All reading happens inside one try block, so an exception while reading the profile
        /// skips the later flag, title and toolkit appliance parameters, leaving their defaults.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                //Determine if Lock Settings option should be available or not based on ProductType
                if (parameters.ContainsKey("selectedProfile"))
                {
                    SelectedToolkitProfile = parameters.GetValue<ToolkitProfile>("selectedProfile");
                    //Save a copy of the original Toolkit Profile Params in order to determine if changes have been made in ProductConfigurationPage
                    OriginalToolkitProfileParams = (List<BluetoothParameter>)SelectedToolkitProfile.ToolkitProfileParams.CloneFullObject();

                    var tempUnitParam = SelectedToolkitProfile.ToolkitProfileParams.OfType<TemperatureUnitParameter>().FirstOrDefault();
                    // A profile without a TemperatureUnitParameter falls back to Celsius; the
                    // chosen unit is stored on App, where it is shared beyond this page.
                    App.TemperatureUnit = tempUnitParam != null ? tempUnitParam.TemperatureUnit : ETemperatureUnit.Celsius;
                    TempUnit = App.TemperatureUnit == ETemperatureUnit.Fahrenheit ? "°F" : "°C";

                    //Base Show Lock Settings on if this ProfiloLe is associated with Appliance of type Storage Heater
                    var showLockSettings = true;
                    // An empty or null product type marks a profile just created for an appliance,
                    // so the appliance passed alongside it decides the lock setting instead.
                    if (String.IsNullOrEmpty(SelectedToolkitProfile.ProductTypeName))
                    { //This case occurs for a Profile freshly created for an Appliance
                        var appliance = parameters.GetValue<Appliance>("appliance");
                        if (appliance != null)
                        {
                            // If no appliance is supplied, showLockSettings stays true.
                            showLockSettings = appliance.ApplianceType != "Storage Heater";
                        }
                    }
                    else
                    { //Server Profile
                        showLockSettings = SelectedToolkitProfile.ProductTypeName != "Storage Heater";
                    }

                    ShowLockSettings = showLockSettings;
                }

                if (parameters.ContainsKey("isServerProfile"))
                {
                    IsServerProfile = parameters.GetValue<bool>("isServerProfile");
                }
                if (parameters.ContainsKey("isDefaultProfile"))
                {
                    IsDefaultProfile = parameters.GetValue<bool>("isDefaultProfile");
                }

                // Example: isServerProfile true and isDefaultProfile false gives true; a missing
                // "isServerProfile" key leaves the flag false, so save is not allowed.
                AllowSave = IsServerProfile && !IsDefaultProfile;

                if (parameters.ContainsKey("title"))
                {
                    Title = parameters.GetValue<string>("title");
                }
                if (parameters.ContainsKey("toolkitAppliance"))
                {
                    ToolkitAppliance = parameters.GetValue<ToolkitAppliance>("toolkitAppliance");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Async void, so every exception must be caught here; nothing can observe the returned
        /// work.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                if (parameters.ContainsKey("editedProfile"))
                {
                    // Replaces the profile with the one edited on a sub-page;
                    // OriginalToolkitProfileParams is left alone so those edits count as changes.
                    SelectedToolkitProfile = parameters.GetValue<ToolkitProfile>("editedProfile");
                }

                // The live read only happens for appliance profiles and only when the caller
                // explicitly passes true.
                if (!IsServerProfile && parameters.ContainsKey("readProfileFromAppliance") && parameters.GetValue<bool>("readProfileFromAppliance"))
                {
                    await ReadProfileFromAppliance();
                }

                // The server-profile check uses the backing field, which holds the same value as
                // IsServerProfile.
                if (!_isServerProfile && _checkIfDeviceIsConnected)
                {
                    await CheckIfDeviceStillConnectedAndReconnectIfNeeded();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion Navigation

        #region BLE

        /// <summary>
        /// Nothing to do on connect; returns an already completed task.
        /// </summary>
        public override Task DeviceConnected()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Only appliance profiles try to reconnect.
        /// </summary>
        public override async Task DeviceConnectionLost()
        {
            if (!IsServerProfile)
            {
                await InitiateConnectionOverBLE(EConnectToApplianceMode.Reconnect, false);
            }
        }

        /// <summary>
        /// When the link cannot be restored, appliance profiles leave the page through GoBack.
        /// </summary>
        public override async Task DeviceConnectionLostAndNotRepairable()
        {
            if (!IsServerProfile)
            {
                await GoBack();
            }
        }

        /// <summary>
        /// Skipped entirely if another action holds CanNavigate; on failure the error is logged and
        /// the profile keeps its previous parameters.
        /// </summary>
        private async Task ReadProfileFromAppliance()
        {
            if (CanNavigate)
            {
                try
                {
                    CanNavigate = false;
                    using (var dialog = _dialogs.Loading(LanguageResources.ReadingPleaseWait, null, null, true, MaskType.Gradient))
                    {
                        // Select(x => x).ToList() passes a new list holding the same parameter
                        // objects, not the profile's own list.
                        var readBluetoothParamsResult = await _bleService.ReadBluetoothParameters(SelectedToolkitProfile.ToolkitProfileParams.Select(x => x).ToList());
                        // The parameter list returned by the read replaces the profile's list
                        // wholesale.
                        SelectedToolkitProfile.ToolkitProfileParams = readBluetoothParamsResult.BluetoothParameters;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion BLE

        #region Methods

        /// <summary>
        /// Stops at the first difference it finds.
        /// </summary>
        private bool HasChanges()
        {
            var result = false;
            foreach (var item in SelectedToolkitProfile.ToolkitProfileParams)
            {
                // Parameters are matched by BluetoothParamId; a current parameter with no original
                // counterpart is skipped and never counts as a change.
                var originalItem = OriginalToolkitProfileParams.FirstOrDefault(x => x.BluetoothParamId == item.BluetoothParamId);
                if (originalItem != null)
                {
                    // Values are compared element by element; for example an original value of {1,
                    // 2} against a current {1, 3} returns true.
                    if (!item.Value.SequenceEqual(originalItem.Value))
                    {
                        result = true;
                        break;
                    }
                }
            }

            // Also false when the current parameter list is empty.
            return result;
        }

        /// <summary>
        /// Only editable server profiles reach the API; for appliance or default profiles the
        /// method just navigates back.
        /// </summary>
        private async Task SaveProfileSettings()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    //Server Profile only
                    if (IsServerProfile && !IsDefaultProfile)
                    {
                        // Without internet access the method returns without saving or navigating;
                        // the finally block still clears the CanNavigate lock.
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            return;
                        }

                        // Catch turns a missing cache entry or a failed read into an empty list,
                        // so the cache update below always has a list to work with.
                        var profiles = await BlobCache.LocalMachine.GetObject<List<ToolkitProfile>>("Profiles").Catch(Observable.Return(new List<ToolkitProfile>()));

                        using (var dialog = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.None))
                        {
                            //Call API to update params
                            var updateToolkitProfileParamsRequest = new UpdateToolkitProfileParamsRequest()
                            {
                                ProfileId = SelectedToolkitProfile.ProfileId,
                                ToolkitProfileParams = SelectedToolkitProfile.ToolkitProfileParams
                            };
                            Logger.LogEvent($"Calling API to update toolkit profile params. ProfileId: {SelectedToolkitProfile.ProfileId}.  From Appliance {Appliance?.ApplianceId}");
                            // The API call comes before the cache write, so if it throws the
                            // cached profiles are left untouched and the catch below handles the
                            // error.
                            await _apiService.UpdateToolkitProfileParams(updateToolkitProfileParamsRequest);
                            Logger.LogEvent($"Profile added ok. ProfileId: {SelectedToolkitProfile.ProfileId}.  From Appliance {Appliance?.ApplianceId}");

                            //Save updated server profile in Local Cache
                            profiles.Remove(profiles.FirstOrDefault(p => p.ProfileId == SelectedToolkitProfile.ProfileId));
                            // With the previous entry for this ProfileId removed above, adding the
                            // profile replaces it; if none matched, nothing was removed and the
                            // profile is simply appended.
                            profiles.Add(SelectedToolkitProfile);
                            // Written under the same "Profiles" key that was read above, so the
                            // list persists back to the same cache entry.
                            await BlobCache.LocalMachine.InsertObject($"Profiles", profiles);
                        }
                    }

                    // Reached only after a successful save, or straight away when no save is
                    // needed.
                    await GoBack();
                }
                catch (Exception ex)
                {
                    _retryCount++;
                    Logger.LogEvent($"Error adding Profile. ProfileId: {SelectedToolkitProfile.ProfileId}. Ex {ex.Message}");
                    // The error is reported under the save command's name, whichever caller
                    // reached this method.
                    HandleError(ex, nameof(ExecuteSaveProfileCommand), typeof(ProductConfigurationPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the unsaved-changes dialog only when a save is actually possible and something
        /// changed; otherwise it goes straight back.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The order matters: HasChanges is evaluated only for editable server
                    // profiles.
                    if (_isServerProfile && !IsDefaultProfile && HasChanges())
                    {
                        var commonDialogConfig = new CommonDialogConfig(LanguageResources.UnsavedChanges, LanguageResources.UnsavedChangesDetail, "", nameof(ExecuteCloseCommand));

                        List<DialogButton> buttons = new List<DialogButton>();
                        // Discard leaves the page without saving, waiting briefly before going
                        // back.
                        buttons.Add(new DialogButton() { ButtonText = LanguageResources.DiscardChanges, ButtonAction = async () =>
                        {
                            CanNavigate = false;
                            try
                            {
                                await Task.Delay(100);
                                await GoBack();
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                        }});
                        // Save runs the normal save path, which navigates back itself once the
                        // save succeeds.
                        buttons.Add(new DialogButton() { ButtonText = LanguageResources.SaveChanges, IsBold = true, TextColor = Color.FromHex("#0098D6"), ButtonAction = async () =>
                        {
                            await SaveProfileSettings();
                        }});

                        commonDialogConfig.Buttons = buttons;

                        var commonDialogParam = new NavigationParameters()
                        {
                            { "commonDialogConfig", commonDialogConfig }
                        };

                        // The dialog page receives the whole configuration, including the button
                        // actions, through the "commonDialogConfig" parameter.
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                    }
                    else
                    {
                        await GoBack();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Every exit from this page goes through here, so the previous page always receives
        /// "updateDisplay" and "loadFromCache" set to true.
        /// </summary>
        private async Task GoBack()
        {
            var param = new NavigationParameters()
            {
                { "updateDisplay", true },
                { "loadFromCache", true }
            };

            await NavigationService.GoBackAsync(param);
        }

        /// <summary>
        /// The command parameter selects the sub-page by its string form.
        /// </summary>
        private async void ExecuteProductConfigurationTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Sub-pages receive the same profile instance, and "refreshParams" is true
                    // only for appliance profiles.
                    var param = new NavigationParameters()
                    {
                        { "selectedProfile", SelectedToolkitProfile },
                        { "isServerProfile", IsServerProfile },
                        { "isDefaultProfile", IsDefaultProfile },
                        { "appliance", Appliance },
                        { "toolkitAppliance", ToolkitAppliance },
                        { "refreshParams", !IsServerProfile }
                    };

                    // Values other than "0" to "4" match no case and navigate nowhere; a null
                    // parameter throws here and is logged by the catch.
                    switch (obj.ToString())
                    {
                        case "0":
                            await NavigationService.NavigateAsync("LockSettingsPage", param);
                            break;

                        case "1":
                            await NavigationService.NavigateAsync("GeneralSettingsPage", param);

                            break;

                        case "2":
                            await NavigationService.NavigateAsync("ProductModePage", param);
                            break;

                        case "3":
                            await NavigationService.NavigateAsync("BoostSettingsPage", param);
                            break;

                        case "4":
                            await NavigationService.NavigateAsync("AdvancedSettingsPage", param);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The CanNavigate guard lives inside SaveProfileSettings, so it is not repeated here.
        /// </summary>
        private async void ExecuteSaveProfileCommand(object obj)
        {
            await SaveProfileSettings();
        }

        /// <summary>
        /// Builds a two-item context menu and shows it as a dialog page; each item runs its own
        /// action with its own CanNavigate guard.
        /// </summary>
        private async void ExecuteOpenContextPageCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var config = new ContextDialogConfig();
                    config.ShowLines = false;
                    var items = new System.Collections.ObjectModel.ObservableCollection<ContextDialogItem>();

                    items.Add(new ContextDialogItem() { Text = LanguageResources.SaveConfigurationAsProfile, Action = async () =>
                    {
                        CanNavigate = false;

                        try
                        {
                            // The name, id and default flag below are cleared on the object
                            // CloneFullObject returns, not on SelectedToolkitProfile.
                            var profileToCopy = (ToolkitProfile)SelectedToolkitProfile.CloneFullObject();
                            profileToCopy.Name = String.Empty;
                            profileToCopy.ProfileId = Guid.Empty;
                            profileToCopy.IsDefault = false;

                            // The model comes from the profile for server profiles and from the
                            // connected appliance otherwise.
                            var param = new NavigationParameters()
                            {
                                { "mode", eMode.AddProfile },
                                { "toolkitProfile", profileToCopy },
                                { "model", IsServerProfile ? SelectedToolkitProfile?.ProductModelName : Appliance?.ApplianceModel }
                            };

                            // Both menu actions wait briefly before navigating to the next page.
                            await Task.Delay(100);
                            await NavigationService.NavigateAsync("AddProfileNamePage", param);
                        }
                        finally
                        {
                            CanNavigate = true;
                        }
                    }, Icon = "ic_profilelist" });

                    // Opens profile selection for the current appliance and asks that page to
                    // refresh its profile list.
                    items.Add(new ContextDialogItem() { Text = LanguageResources.OverrideConfigurationWithProfile, Action = async () =>
                    {
                        CanNavigate = false;

                        try
                        {
                            var param = new NavigationParameters()
                            {
                                { "mode", eMode.SelectProfileToApply },
                                { "appliance", Appliance },
                                { "refreshProfiles", true }
                            };

                            await Task.Delay(100);

                            await NavigationService.NavigateAsync("SelectProfilePage", param);
                        }
                        finally
                        {
                            CanNavigate = true;
                        }
                    }, Icon = "ic_over" });

                    // The menu items, each carrying its action, travel to the dialog inside config
                    // under the "config" key.
                    config.ContextItems = items;

                    var contextParam = new NavigationParameters()
                    {
                        { "config", config }
                    };

                    await NavigationService.NavigateAsync("CommonContextDialog", contextParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion Methods
    }
}
