/*
 * Shows a grouped list of toolkit profiles, keeps a copy of them in the Akavache local cache under
 * "Profiles", and lets the user manage profiles or send one to the connected appliance. Loading
 * puts the cached list on screen first and then replaces it with the server result. Refreshing,
 * deleting and returning with loadFromCache all rebuild the list through UpdateDisplay. Tapping a
 * profile opens a context menu whose entries depend on whether the profile is a default one and
 * whether the BLE-connected appliance, looked up in the cached "Products" list, has the same
 * model. The menu actions read SelectedProfile when they run, and CanNavigate lets only one
 * command or write run at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using ConfigR.Common.Constants;
using ConfigR.Common.Util;
using ConfigR.Configuration;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class ProfilesPageViewModel : BaseViewModel
    {
        #region -- Public and private variables --
        private readonly IAPIService _apiService;
        private readonly BLEService _bleService;
        private readonly ContextMessages _dialogContext;
        private readonly DialogMessages _dialogMessages;
        private ToolkitProfile _selectedProfile;
        private bool _showContextButton;
        private ObservableCollection<Grouping<string, ToolkitProfile>> _toolkitProfiles;

        /// <summary>
        /// Holds the model check from the latest options menu. It is reset to false at the start of
        /// every ExecuteProfileOptionsCommand, so a result from an earlier profile or appliance
        /// never carries over.
        /// </summary>
        private bool _connectedApplianceIsSameModelAsSelectedProfile = false;

        #endregion

        #region -- Constructor --
        public ProfilesPageViewModel(INavigationService navigationService, IConfiguration configuration,
                                     IAPIService apiService, DialogMessages dialogMessages, ContextMessages dialogContext,
                                     BLEService bleService)
            : base(navigationService)
        {
            _dialogContext = dialogContext;
            _apiService = apiService;
            _dialogMessages = dialogMessages;
            _bleService = bleService;

            OpenContextCommand = new Command(ExecuteOpenContextCommand);
            ProfileOptionsCommand = new Command(ExecuteProfileOptionsCommand);

            // Environment and EnvironmentVisible come from the base class. The overlay shows by
            // default when no "ShowEnvironmentOverlay" preference has been stored.
            Environment = configuration.EnvironmentOverlay;
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }
        #endregion

        #region -- Public properties --
        public ICommand OpenContextCommand { get; set; }

        public ICommand ProfileOptionsCommand { get; set; }

        public ObservableCollection<Grouping<string, ToolkitProfile>> ToolkitProfiles
        {
            get => _toolkitProfiles;
            set => SetProperty(ref _toolkitProfiles, value);
        }

        public ToolkitProfile SelectedProfile
        {
            get => _selectedProfile;
            set => SetProperty(ref _selectedProfile, value);
        }
        /// <summary>
        /// True only when at least one non-default profile is listed (see UpdateDisplay), so the
        /// menu for deleting profiles is offered only when there is something it can delete.
        /// </summary>
        public bool ShowContextButton
        {
            get => _showContextButton;
            set => SetProperty(ref _showContextButton, value);
        }
        #endregion

        #region -- Overrides --
        /// <summary>
        /// Two flags can act on the same navigation. Mode New starts a full cache-then-server load,
        /// and loadFromCache rebuilds the list from the cache alone. Resetting CanNavigate in
        /// finally reopens the page's commands whether or not loading failed.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("navigationMode") &&
                    parameters.GetValue<NavigationMode>("navigationMode") == NavigationMode.New)
                {
                    GetToolkitProfiles();
                }

                if (parameters.ContainsKey("loadFromCache") && parameters.GetValue<bool>("loadFromCache"))
                {
                    // If the cache key is missing or cannot be read, Catch turns the failure into
                    // an empty list, so UpdateDisplay shows an empty screen instead of throwing.
                    var cachedProfiles = await BlobCache.LocalMachine.GetObject<List<ToolkitProfile>>("Profiles")
                        .Catch(Observable.Return(new List<ToolkitProfile>()));

                    UpdateDisplay(cachedProfiles);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), GetType().ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }
        #endregion

        #region -- Private helpers --
        /// <summary>
        /// Builds the per-profile menu and opens it as a CommonContextDialog. The CanNavigate guard
        /// makes a second tap while this runs do nothing, and finally sets CanNavigate back even
        /// when the lookup or navigation throws.
        /// </summary>
        public async void ExecuteProfileOptionsCommand(object obj)
        {
            if (CanNavigate)
            {
                try
                {
                    CanNavigate = false;

                    _connectedApplianceIsSameModelAsSelectedProfile = false;

                    // Every later menu action reads this property when it runs. A value that is
                    // not a ToolkitProfile ends up here as null.
                    SelectedProfile = obj as ToolkitProfile;

                    //Check if a device is connected
                    var connectedDevice = _bleService.GetConnectedDevice();

                    ToolkitAppliance appliance = null;

                    // With no connected device the appliance lookup is skipped, and the model flag
                    // stays false.
                    if (connectedDevice != null)
                    {
                        //Get matching appliance details
                        var applianceData = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products")
                            .Catch(Observable.Return(new List<ToolkitAppliance>()));

                        // Matches the device's ApplianceId against HeaterId in the cached product
                        // list. When nothing matches, appliance stays null and the apply entry
                        // stays disabled.
                        appliance = applianceData.FirstOrDefault(x => x.HeaterId == connectedDevice.ApplianceId);
                    }

                    if (appliance != null)
                    {
                        // Compares the appliance's model with the profile's model. For example, a
                        // heater with model id 4 and a profile with ProductModelId 4 give true,
                        // which enables the apply entry and later offers all three write options.
                        _connectedApplianceIsSameModelAsSelectedProfile = appliance.Heater.ApplianceModelId == SelectedProfile.ProductModelId;
                    }

                    var config = new ContextDialogConfig();
                    config.ShowLines = false;

                    var items = new ObservableCollection<ContextDialogItem>();

                    items.Add(
                        new ContextDialogItem
                        {
                            Text = LanguageResources.ApplyProfileToConnectedProduct,
                            Action = async () =>
                            {
                                // The lambda reads the field when the item is tapped. IsEnabled
                                // below copies its value when the item is built.
                                await ShowApplyProfileDialog(_connectedApplianceIsSameModelAsSelectedProfile);
                            },
                            Icon = "ic_over",
                            IsEnabled = _connectedApplianceIsSameModelAsSelectedProfile
                        }
                    );

                    // Default profiles get a read-only view entry. Other profiles get rename and
                    // edit entries instead, and only they get a delete entry below. Copying is
                    // offered for both kinds.
                    if (SelectedProfile.IsDefault)
                    {
                        items.Add(
                            new ContextDialogItem
                            {
                                Text = LanguageResources.ViewProfile,
                                Action = DescribeDefaultProfile,
                                Icon = "ic_password"
                            }
                        );
                    }
                    else
                    {
                        items.Add(
                            new ContextDialogItem
                            {
                                Text = LanguageResources.RenameProfile,
                                Action = RenameProfile,
                                Icon = "ic_edit"
                            }
                        );

                        items.Add(
                            new ContextDialogItem
                            {
                                Text = LanguageResources.EditProfile,
                                Action = EditProfile,
                                Icon = "ic_edit"
                            }
                        );
                    }
                    
                    items.Add(
                        new ContextDialogItem
                        {
                            Text = LanguageResources.MakeACopy,
                            Action = CopyProfile,
                            Icon = "ic_file_copy"
                        }
                    );

                    if (!SelectedProfile.IsDefault)
                    {
                        items.Add(
                            new ContextDialogItem
                            {
                                Text = LanguageResources.DeleteProfile,
                                Action = ShowDeleteProfileDialog,
                                Icon = "ic_delete"
                            }
                        );
                    }

                    config.ContextItems = items;

                    var overrideContextParam = new NavigationParameters
                    {
                        { "config", config },
                    };

                    await NavigationService.NavigateAsync(nameof(CommonContextDialog), overrideContextParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteProfileOptionsCommand),
                                        GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Throws NoInternetException unless Xamarin.Essentials reports full Internet access.
        /// Constrained or local-only access counts as offline. Callers catch this and pass it to
        /// HandleError.
        /// </summary>
        public async Task<List<ToolkitProfile>> GetToolkitProfilesFromServer()
        {
            Logger.LogEvent("Calling API to get toolkit profiles from server", nameof(GetToolkitProfilesFromServer),
                                        GetType().ToString());

            //Check for internet integrity
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet connection - cant get toolkit profiles from server");

            var profileResult = await _apiService.GetToolkitProfiles();

            return profileResult;
        }

        /// <summary>
        /// Deletes SelectedProfile on the server. On success it removes the same id from the cached
        /// list and redraws from that list, with no new server fetch. The loading dialog is
        /// disposed when the using block ends, including when an exception leaves it.
        /// </summary>
        public async Task DeleteProfile()
        {
            try
            {
                //Show progress dialog
                using (var progressDialog = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.None))
                {
                    Logger.LogEvent($"Calling API to delete toolkit profile from server Prifile ID: {SelectedProfile.ProfileId}", nameof(DeleteProfile),
                                    GetType().ToString());

                    //Check for internet integrity
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        throw new NoInternetException("No internet connection - cant delete toolkit profile from server");

                    // The API takes a list of ids, and this call always sends exactly one.
                    var guids = new List<Guid>
                    {
                        SelectedProfile.ProfileId
                    };

                    var success = await _apiService.RemoveToolkitProfiles(guids);

                    if (success)
                    {
                        Logger.LogEvent($"Profile deleted OK Prifile ID: {SelectedProfile.ProfileId}", nameof(DeleteProfile),
                                        GetType().ToString());

                        //Delete cached profile
                        var profilesCached = await BlobCache.LocalMachine.GetObject<List<ToolkitProfile>>("Profiles")
                            .Catch(Observable.Return(new List<ToolkitProfile>()));

                        // Filters by ProfileId, so any cached entries sharing the id are dropped
                        // and all other profiles keep their order before UpdateDisplay sorts them
                        // again.
                        var updatedProfilesCached = profilesCached.Where(x => x.ProfileId != SelectedProfile.ProfileId).ToList();

                        await BlobCache.LocalMachine.InsertObject("Profiles", updatedProfilesCached);

                        UpdateDisplay(updatedProfilesCached);
                    }
                    else
                    {
                        // A false result from the API is handled here with the same message
                        // HandleError shows for exceptions. In that case the cache and the display
                        // stay unchanged.
                        Logger.LogEvent($"Profile could not be deleted. Prifile ID: {SelectedProfile.ProfileId}", nameof(DeleteProfile),
                                        GetType().ToString());

                        //Show message
                        await ShowSimpleDialogMessage(_dialogMessages.CouldNotDeleteProfile);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(DeleteProfile), typeof(ProfilesPageViewModel).ToString(), _dialogMessages.CouldNotDeleteProfile);
            }
        }

        /// <summary>
        /// Fetches from the server and overwrites the cache before redrawing. If the fetch fails,
        /// HandleError runs, the cache and the current list stay as they were, and finally clears
        /// IsRefreshing.
        /// </summary>
        public async Task RefreshProfiles()
        {
            try
            {
                IsRefreshing = true;

                var profileResult = await GetToolkitProfilesFromServer();

                //Successfully got profiles from server

                //Cache server profiles
                await BlobCache.LocalMachine.InsertObject("Profiles", profileResult);

                //Update display
                UpdateDisplay(profileResult);
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(RefreshProfiles), typeof(ProfilesPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Opens a one-entry menu that leads to SelectProfilePage in DeleteProfiles mode, where
        /// several profiles can be chosen. It uses the same CanNavigate guard as the per-profile
        /// menu.
        /// </summary>
        private async void ExecuteOpenContextCommand(object obj)
        {
            if (CanNavigate)
            {
                try
                {
                    CanNavigate = false;

                    Logger.LogEvent("Opening delete profiles context", "DeleteProfile", typeof(ProfilesPageViewModel).ToString());

                    var config = new ContextDialogConfig();
                    config.ShowLines = false;

                    var timeItems = new ObservableCollection<ContextDialogItem>();

                    timeItems.Add(
                        new ContextDialogItem
                        {
                            Text = LanguageResources.DeleteProfiles,
                            Action = async () =>
                            {
                                var deleteParams = new NavigationParameters
                                {
                                    {"mode", eMode.DeleteProfiles }
                                };

                                await NavigationService.NavigateAsync(nameof(Views.SelectProfilePage), deleteParams);
                            },
                            Icon = "ic_delete"
                        }
                    );

                    config.ContextItems = timeItems;

                    var contextParam = new NavigationParameters
                    {
                        { "config", config },
                    };

                    await NavigationService.NavigateAsync(nameof(CommonContextDialog), contextParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenContextCommand), GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        #endregion

        #region -- Private helpers --
        /// <summary>
        /// Runs the load as cache first, then server. The cached list is shown only when it has at
        /// least one profile, so an empty cache does not replace a list already on screen.
        /// </summary>
        private async Task GetToolkitProfiles()
        {
            try
            {
                //Get cached profiles first
                var profilesCached = await BlobCache.LocalMachine.GetObject<List<ToolkitProfile>>("Profiles")
                        .Catch(Observable.Return(new List<ToolkitProfile>()));

                if (profilesCached != null && profilesCached.Count > 0)
                {
                    UpdateDisplay(profilesCached);
                }

                //Show full screen spinner if no profiles loaded
                IsRefreshing = ToolkitProfiles == null || ToolkitProfiles.Count < 1;

                // If this throws, for example because the device is offline, the cached list stays
                // on screen, nothing is written back, and finally clears the spinner.
                var profileResult = await GetToolkitProfilesFromServer();

                //Successfully got profiles from server

                //Update display
                UpdateDisplay(profileResult);

                //Cache server profiles
                await BlobCache.LocalMachine.InsertObject("Profiles", profileResult);
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(GetToolkitProfiles), typeof(ProfilesPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Sorts by the PadNumbers form of the name, then by newest DateAdded, then splits by
        /// IsDefault. GroupBy keeps that sort order inside each group. Ordering by the key in
        /// descending order puts true (default profiles) ahead of false. For example, two defaults
        /// and three saved profiles give two sections, with the default header first. An all-saved
        /// list gives one section, and an empty list gives no sections.
        /// </summary>
        private void UpdateDisplay(List<ToolkitProfile> toolkitProfiles)
        {
            var toolkitProfilesGroup = toolkitProfiles
                                            .OrderBy(profile => profile.Name.PadNumbers()) //Sort all by name
                                            .ThenByDescending(profile => profile.DateAdded) //Also sort using newest date added first
                                            .GroupBy(profile => profile.IsDefault)
                                            .OrderByDescending(toolkitProfileGroup => toolkitProfileGroup.Key)
                                            .Select(toolkitProfileGroup => new Grouping<string, ToolkitProfile>(toolkitProfileGroup.Key ? LanguageResources.DefaultProfilesCaps :
                                                                                                                                          LanguageResources.RecentlySaveDProfilesCaps,
                                                                                                                            toolkitProfileGroup));

            ToolkitProfiles = new ObservableCollection<Grouping<string, ToolkitProfile>>(toolkitProfilesGroup);

            // Reads the input list rather than the grouped result, so this stays in step with the
            // list just built.
            ShowContextButton = toolkitProfiles.Any(x => !x.IsDefault);
        }

        /// <summary>
        /// Writes SelectedProfile to the connected appliance over BLE. writeSchedules and
        /// writeConfiguration choose which parts are sent. A missing device, a failed read or a
        /// failed write all end in HandleError with CouldNotApplyConfiguration, and the loading
        /// dialog is disposed on every path.
        /// </summary>
        private async Task WriteProfileToConnectedAppliance(bool writeSchedules, bool writeConfiguration)
        {
            if (CanNavigate)
            {
                try
                {
                    CanNavigate = false;

                    using (var progressDialog = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Gradient))
                    {
                        //Check if a device is connected
                        var connectedDevice = _bleService.GetConnectedDevice();

                        // This exception goes to the catch below, so the user sees the
                        // apply-failed message rather than a separate prompt.
                        if (connectedDevice == null)
                            throw new DeviceNotConnectedException("No device is connected");

                        //Get matching appliance details
                        var applianceData = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products")
                            .Catch(Observable.Return(new List<ToolkitAppliance>()));

                        // Used only for the friendly name on the success page. With no match, the
                        // body text ends with an empty name, because of the null-conditional
                        // access.
                        var appliance = applianceData.FirstOrDefault(x => x.HeaterId == connectedDevice.ApplianceId);

                        Logger.LogEvent($"Calling appliance to write profile. WriteSchedules: {writeSchedules}. WriteProfile: {writeConfiguration}. Appliance Id: {connectedDevice?.ApplianceId}",
                                        "WriteProfileToConnectedAppliance", nameof(ProfilesPageViewModel));

                        var writeResult = await _bleService.WriteProfile(SelectedProfile, writeSchedules, writeConfiguration);

                        // Any failed parameter counts as a failed apply, even if others were
                        // written. For example, failed keys 3 and 7 are logged as
                        // "ParamId:3,ParamId:7", and the list [3, 7] is passed to
                        // DialogFailedWriteParameters.
                        if (writeResult.FailedParams.Count > 0)
                        {
                            var failedParams = string.Join(",", writeResult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                            Logger.LogEvent($"{writeResult.FailedParams.Count} parameters failed to write.  {failedParams}. Appliance Id: {connectedDevice?.ApplianceId}",
                                        "WriteProfileToConnectedAppliance", nameof(ProfilesPageViewModel));

                            var failedParameters = new NavigationParameters
                            {
                                { "failedParamIds", writeResult.FailedParams.Select(x => x.Key).ToList() },
                            };

                            await NavigationService.NavigateAsync("DialogFailedWriteParameters", failedParameters);
                        }
                        else
                        {
                            Logger.LogEvent($"Write result returned ok - assume appliance updated with profile. Profile {SelectedProfile.ProfileId}. Appliance Id: {connectedDevice?.ApplianceId}",
                                        "WriteProfileToConnectedAppliance", nameof(ProfilesPageViewModel));

                            var navParameters = new NavigationParameters
                            {
                                { "pageTitle", LanguageResources.ProfileApplied },
                                { "subtitle", SelectedProfile.Name },
                                { "body", $"{LanguageResources.WasAppliedTo} {appliance?.HeaterFriendlyName}" },
                                { "buttonText", LanguageResources.OKUppercase },
                                { "paramsToPassOn", new NavigationParameters { { "loadFromCache", true } } },
                            };

                            await NavigationService.NavigateAsync(nameof(Views.SuccessPage), navParameters);
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(WriteProfileToConnectedAppliance), nameof(ProfilesPageViewModel), _dialogMessages.CouldNotApplyConfiguration);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        #endregion

        #region -- Dialog methods --
        /// <summary>
        /// When the model matches, the user can send configuration only, schedules only, or both.
        /// Otherwise only schedules are offered. Each entry calls WriteProfileToConnectedAppliance
        /// with the matching pair of flags.
        /// </summary>
        private async Task ShowApplyProfileDialog(bool connectedApplianceIsSameModelAsSelectedProfile)
        {
            if (connectedApplianceIsSameModelAsSelectedProfile)
            {
                var overrideConfig = new ContextDialogConfig();
                overrideConfig.ShowLines = false;
                overrideConfig.Title = LanguageResources.WhatDoYouWantToOverride;
                overrideConfig.TitleColor = Color.FromHex("#D62945");

                var overrideTimeItems = new ObservableCollection<ContextDialogItem>();

                overrideTimeItems.Add(
                    new ContextDialogItem
                    {
                        Text = LanguageResources.OnlyProductConfiguration,
                        Action = async () =>
                        {
                            // The flag order is (writeSchedules, writeConfiguration), so (false,
                            // true) sends configuration only.
                            await WriteProfileToConnectedAppliance(false, true);
                        },
                        Icon = "ic_over"
                    }
                );

                overrideTimeItems.Add(
                    new ContextDialogItem
                    {
                        Text = LanguageResources.OnlyProductSchedules,
                        Action = async () =>
                        {
                            await WriteProfileToConnectedAppliance(true, false);
                        },
                        Icon = "ic_over"
                    }
                );

                overrideTimeItems.Add(
                    new ContextDialogItem
                    {
                        Text = LanguageResources.ProductConfigurationAndSchedules,
                        Action = async () =>
                        {
                            await WriteProfileToConnectedAppliance(true, true);
                        },
                        Icon = "ic_over"
                    }
                );

                overrideConfig.ContextItems = overrideTimeItems;

                var overrideContextParams = new NavigationParameters
                {
                    { "config", overrideConfig },
                };

                await NavigationService.NavigateAsync(nameof(CommonContextDialog), overrideContextParams);
            }
            else
            {
                var overrideConfig = new ContextDialogConfig();
                overrideConfig.ShowLines = false;
                overrideConfig.Title = LanguageResources.WhatDoYouWantToOverride;
                overrideConfig.TitleColor = Color.FromHex("#D62945");

                var overrideTimeItems = new ObservableCollection<ContextDialogItem>();

                overrideTimeItems.Add(
                    new ContextDialogItem
                    {
                        Text = LanguageResources.OnlyProductSchedules,
                        Action = async () =>
                        {
                            await WriteProfileToConnectedAppliance(true, false);
                        },
                        Icon = "ic_over"
                    }
                );

                overrideConfig.ContextItems = overrideTimeItems;

                var overrideContextParams = new NavigationParameters
                {
                    { "config", overrideConfig },
                };

                await NavigationService.NavigateAsync(nameof(CommonContextDialog), overrideContextParams);
            }
        }

        /// <summary>
        /// Opens the profile on ProductConfigurationPage with isServerProfile set to true. For the
        /// default profiles that reach this entry, isDefaultProfile is true.
        /// </summary>
        private async Task DescribeDefaultProfile()
        {
            var navParameters = new NavigationParameters
            {
                { "selectedProfile", SelectedProfile },
                { "isServerProfile", true },
                { "title", SelectedProfile.Name },
                { "isDefaultProfile", SelectedProfile.IsDefault },
            };

            await NavigationService.NavigateAsync(nameof(Views.ProductConfigurationPage), navParameters);
        }

        /// <summary>
        /// Opens AddProfileNamePage in RenameProfile mode with the selected profile itself, plus
        /// its model name.
        /// </summary>
        private async Task RenameProfile()
        {
            var navParameters = new NavigationParameters
            {
                { "mode", eMode.RenameProfile },
                { "toolkitProfile", SelectedProfile },
                { "model", SelectedProfile.ProductModelName },
            };

            await NavigationService.NavigateAsync(nameof(Views.AddProfileNamePage), navParameters);
        }

        /// <summary>
        /// Passes the same set of parameters as DescribeDefaultProfile. Because this entry is shown
        /// only for non-default profiles, isDefaultProfile is false here.
        /// </summary>
        private async Task EditProfile()
        {
            var navParameters = new NavigationParameters
            {
                { "selectedProfile", SelectedProfile },
                { "isServerProfile", true },
                { "title", SelectedProfile.Name },
                { "isDefaultProfile", SelectedProfile.IsDefault },
            };

            await NavigationService.NavigateAsync(nameof(Views.ProductConfigurationPage), navParameters);
        }

        /// <summary>
        /// Makes a full clone so that editing the copy on AddProfileNamePage leaves the listed
        /// profile untouched.
        /// </summary>
        private async Task CopyProfile()
        {
            //Take a copy of the profile
            var profileToCopy = (ToolkitProfile)SelectedProfile.CloneFullObject();

            //Amend copy values
            profileToCopy.Name = string.Empty;
            // Replaces the id taken from the source profile, and along with the empty name and
            // IsDefault false, makes the copy go through the AddProfile flow as a new, non-default
            // profile.
            profileToCopy.ProfileId = new Guid();
            profileToCopy.IsDefault = false;

            var copyParams = new NavigationParameters
            {
                { "toolkitProfile", profileToCopy },
                { "mode", eMode.AddProfile },
                { "model", profileToCopy.ProductModelName }
            };

            await NavigationService.NavigateAsync(nameof(Views.AddProfileNamePage), copyParams);
        }

        /// <summary>
        /// Asks for confirmation in a CommonDialog. Cancel has no action. The delete button calls
        /// DeleteProfile, which acts on whatever SelectedProfile holds when the button is tapped.
        /// </summary>
        private async Task ShowDeleteProfileDialog()
        {
            var commonDialogConfig = new CommonDialogConfig(LanguageResources.DeleteProfile,
                                                                LanguageResources.DeleteProfileDetail,
                                                                string.Empty,
                                                                nameof(ExecuteProfileOptionsCommand));

            var buttons = new List<DialogButton>();

            buttons.Add(new DialogButton
            {
                ButtonText = LanguageResources.Cancel
            });

            buttons.Add(new DialogButton
            {
                ButtonText = LanguageResources.DeleteProfile,
                IsBold = true,
                TextColor = Color.FromHex("#0098D6"),
                ButtonAction = async () =>
                {
                    await DeleteProfile();
                }
            });

            commonDialogConfig.Buttons = buttons;

            var param = new NavigationParameters
            {
                { "commonDialogConfig", commonDialogConfig }
            };

            await NavigationService.NavigateAsync(nameof(CommonDialog), param);
        }
        #endregion
    }
}
