/*
 * Lists toolkit profiles and lets the user either delete them or apply one to the appliance
 * connected over Bluetooth, depending on the mode passed in on navigation. The list is first
 * filled from the local Akavache cache under the "Profiles" key. When navigation asks for a
 * refresh, it is replaced from the server, which also rewrites that cache. Only UpdateListItems
 * assigns the bound list; it filters or labels default profiles and sorts them, and UpdateTitle
 * keeps the heading in step with the mode and the selection count. Each command handler clears the
 * base class's CanNavigate flag on entry and restores it in a finally block, so a second tap is
 * ignored while one is running.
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
using MobileControls.Common.Utils;
using ConfigR.Common.Constants;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Models;
using MobileControls.Model.ControlModels;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Enumerations;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Logger = MobileControls.Common.Utils.Logger;
using Color = Xamarin.Forms.Color;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// View model for the profile list; its behaviour is chosen by _mode, and in apply mode also by
    /// _appliance, both read from navigation parameters in Initialize.
    /// </summary>
    public class SelectProfilePageViewModel : BaseViewModel
    {
        readonly IAPIService _apiService;
        readonly BLEService _bleService;
        readonly ContextMessages _dialogContext;
        readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Target appliance for apply mode; while it is null, tapping a profile in that mode does
        /// nothing.
        /// </summary>
        private Appliance _appliance;
        /// <summary>
        /// Holds the enum's default value when no "mode" parameter arrives. The switches in
        /// UpdateListItems, UpdateTitle and the tap handler branch on it.
        /// </summary>
        private eMode _mode;
        /// <summary>
        /// Set when a profile is tapped in apply mode; the dialog actions later read it inside
        /// WriteProfileToConnectedAppliance instead of receiving it as an argument.
        /// </summary>
        private ToolkitProfile _selectedProfile;
        private bool _showContextButton;
        private bool _showDeleteButton;
        private string _title;
        /// <summary>
        /// Stays null until UpdateListItems first assigns it, which does not happen when the cache
        /// is empty.
        /// </summary>
        private List<ToolkitProfile> _toolkitProfiles;

        public SelectProfilePageViewModel(INavigationService navigationService, IAPIService apiService,
            DialogMessages dialogMessages, ContextMessages dialogContext, BLEService bleService)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _dialogContext = dialogContext;
            _apiService = apiService;
            _bleService = bleService;


            // Handlers are async void, so each one catches its own exceptions; an exception
            // escaping one would not reach the command.
            DeleteCommand = new Command(ExecuteDeleteCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            OpenContextCommand = new Command(ExecuteOpenContextCommand);

            ToolkitProfilesSelectedCommand = new Command(ExecuteToolkitProfilesSelectedCommand);
        }


        public ICommand DeleteCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        public ICommand OpenContextCommand { get; set; }
        public ICommand ToolkitProfilesSelectedCommand { get; set; }


        /// <summary>
        /// Replaced wholesale by UpdateListItems; toggling a profile's IsSelected changes an item
        /// inside the list without assigning a new list.
        /// </summary>
        public List<ToolkitProfile> ToolkitProfiles
        {
            get => _toolkitProfiles;
            set => SetProperty(ref _toolkitProfiles, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public ToolkitProfile SelectedProfile
        {
            get => _selectedProfile;
            set => SetProperty(ref _selectedProfile, value);
        }

        /// <summary>
        /// Bound to the context button; Initialize makes it true in every mode except
        /// SelectProfileToApply.
        /// </summary>
        public bool ShowContextButton
        {
            get => _showContextButton;
            set => SetProperty(ref _showContextButton, value);
        }

        /// <summary>
        /// True only in DeleteProfiles mode.
        /// </summary>
        public bool ShowDeleteButton
        {
            get => _showDeleteButton;
            set => SetProperty(ref _showDeleteButton, value);
        }

        /// <summary>
        /// Runs once per page creation: it applies the mode and appliance parameters, sets the
        /// title, then loads profiles from the cache only, without calling the server.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("mode"))
                {
                    _mode = parameters.GetValue<eMode>("mode");
                    // The context button offers select all or deselect all, which only matters
                    // when profiles can be marked.
                    ShowContextButton = _mode != eMode.SelectProfileToApply;
                    ShowDeleteButton = _mode == eMode.DeleteProfiles;
                }

                if (parameters.ContainsKey("appliance"))
                {
                    _appliance = parameters.GetValue<Appliance>("appliance");
                }


                // Called before any list is loaded, so in delete mode ToolkitProfiles is still
                // null and the title gets an empty count.
                UpdateTitle();

                // Catch turns the error raised for a missing key into an empty list, so a first
                // run yields an empty list instead of an exception.
                var toolkitProfiles = await BlobCache.LocalMachine.GetObject<List<ToolkitProfile>>("Profiles")
                    .Catch(Observable.Return(new List<ToolkitProfile>())); //first time app run

                // An empty or null result leaves ToolkitProfiles unchanged rather than assigning
                // an empty list.
                if (toolkitProfiles != null && toolkitProfiles.Count > 0)
                    UpdateListItems(toolkitProfiles);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Fetches from the server only when the returning page passes refreshProfiles set to true;
        /// any other return keeps the list that is already shown.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("refreshProfiles") && parameters.GetValue<bool>("refreshProfiles"))
                {
                    await RefreshProfilesFromServer();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Public and awaited, so a pull-to-refresh binding or OnNavigatedTo can use it. A missing
        /// connection or API error goes to HandleError and leaves both the cache and the list
        /// untouched.
        /// </summary>
        public async Task RefreshProfilesFromServer()
        {
            try
            {
                IsRefreshing = true;
                var toolkitProfiles = await GetToolkitProfilesFromServer();

                // The cache is written before the list is updated, so the next Initialize loads
                // the same server data even if this page is left straight away.
                await BlobCache.LocalMachine.InsertObject("Profiles", toolkitProfiles);

                UpdateListItems(toolkitProfiles);
            }

            catch (Exception ex)
            {
                HandleError(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            finally
            {
                // Reset in finally so the refresh indicator stops on failure too.
                IsRefreshing = false;
            }
        }

        /// <summary>
        ///     Gets toolkit profiles from the service
        /// </summary>
        public async Task<List<ToolkitProfile>> GetToolkitProfilesFromServer()
        {
            // Any NetworkAccess value other than Internet, such as ConstrainedInternet or Local,
            // counts as offline here. The exception it throws is caught by
            // RefreshProfilesFromServer.
            Logger.LogEvent("Calling API to get toolkit profiles from server", System.Reflection.MethodInfo.GetCurrentMethod());
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet connection - cant get toolkit profiles from server");

            return await _apiService.GetToolkitProfiles();
        }

        /// <summary>
        /// Runs from the confirm button of the dialog built in ExecuteDeleteCommand. The order
        /// matters: the server deletion must succeed before the cache is changed, and the cache is
        /// changed before navigating away.
        /// </summary>
        private async Task DeleteProfiles()
        {
            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    if (!Connectivity.NetworkAccess.Equals(NetworkAccess.Internet))
                    {
                        // The early return still passes through the outer finally, so CanNavigate
                        // is restored.
                        await ShowSimpleDialogMessage(_dialogMessages.NoInternet, true);
                        return;
                    }

                    // MaskType.Black blocks and dims the page while the API call runs; the inner
                    // finally always disposes this dialog.
                    var progressDialog = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black);

                    try
                    {
                        // Failures thrown here and below reach the outer catch, which shows the
                        // CouldNotDeleteProfile message through HandleError.
                        if (!ToolkitProfiles.Any(p => p.IsSelected)) throw new Exception("selectedProfiles does not contain any profiles");

                        var selectedProfiles = ToolkitProfiles.Where(x => x.IsSelected).Select(x => x.ProfileId).ToList();

                        Logger.LogEvent($"Calling API to delete profiles.  ApplianceIds: {string.Join(",", selectedProfiles)}", System.Reflection.MethodInfo.GetCurrentMethod());

                        var apiResult = await _apiService.RemoveToolkitProfiles(selectedProfiles);
                        // A false result counts as failure, so the cache keeps the profiles and no
                        // success page is shown.
                        if (apiResult == false) throw new Exception("apiResult came back from api as false");

                        Logger.LogEvent($"API returned successfully.  Profiles deleted: {string.Join(",", selectedProfiles)}", System.Reflection.MethodInfo.GetCurrentMethod());

                        // Edits the cached list rather than ToolkitProfiles. In delete mode the
                        // bound list omits default profiles, so writing it back would drop them
                        // from the cache.
                        var profilesList = await BlobCache.LocalMachine.GetObject<List<ToolkitProfile>>("Profiles")
                            .Catch(Observable.Return(new List<ToolkitProfile>())); //first time app run

                        // Each selected id removes the first cached entry with that ProfileId.
                        foreach (var profileId in selectedProfiles)
                            profilesList.Remove(profilesList.FirstOrDefault(a => a.ProfileId == profileId));
                        await BlobCache.LocalMachine.InsertObject(string.Format("Profiles", Array.Empty<object>()), profilesList);
                        // The bound list still holds the deleted items with IsSelected true, so
                        // the count is the number just deleted. For example, three selected gives
                        // the plural page with NumProfiles formatted with 3, and one gives the
                        // singular page with that profile's name as subtitle.
                        if (ToolkitProfiles.Count(x => x.IsSelected) > 1)
                        {
                            var parameters =
                                new NavigationParameters
                                {
                                    {"pageTitle", LanguageResources.ProfilesDeleted},
                                    {"subtitle", string.Format(LanguageResources.NumProfiles, ToolkitProfiles.Count(x => x.IsSelected))},
                                    {"body", LanguageResources.WereDeletedSuccessfully},
                                    {"buttonText", LanguageResources.OKUppercase},
                                    {"paramsToPassOn", new NavigationParameters {{"loadFromCache", true}}}
                                };

                            // The "../" prefix makes Prism navigate relative to the parent, so
                            // SuccessPage replaces this page. loadFromCache is handed to
                            // SuccessPage to pass along.
                            await NavigationService.NavigateAsync("../SuccessPage", parameters);
                        }
                        else
                        {
                            var parameters =
                                new NavigationParameters
                                {
                                    {"pageTitle", LanguageResources.ProfileDeleted},
                                    {"subtitle", ToolkitProfiles.FirstOrDefault(x => x.IsSelected)?.Name},
                                    {"body", LanguageResources.WasDeletedSuccessfully},
                                    {"buttonText", LanguageResources.OKUppercase},
                                    {"paramsToPassOn", new NavigationParameters {{"loadFromCache", true}}}
                                };

                            await NavigationService.NavigateAsync("../SuccessPage", parameters);
                        }
                    }
                    finally
                    {
                        progressDialog.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, System.Reflection.MethodInfo.GetCurrentMethod(), _dialogMessages.CouldNotDeleteProfile);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// Delete mode drops default profiles so they cannot be selected for deletion. Other modes
        /// keep them and append the localized Default label to their names. Defaults then sort
        /// first, and the rest sort by their names as transformed by PadNumbers.
        /// </summary>
        private void UpdateListItems(List<ToolkitProfile> toolkitProfiles)
        {
            try
            {
                switch (_mode)
                {
                    case eMode.DeleteProfiles:
                        toolkitProfiles = toolkitProfiles.Where(p => p.IsDefault == false).ToList();
                        break;
                    default:
                        // Changes the Name of the profile objects themselves, not copies.
                        foreach (var profile in toolkitProfiles.Where(x => x.IsDefault))
                        {
                            profile.Name += " (" + LanguageResources.Default + ")";
                        }

                        break;
                }

                // OrderByDescending on a bool puts true first, so IsDefault profiles lead the
                // list.
                ToolkitProfiles = toolkitProfiles.OrderByDescending(x => x.IsDefault)
                    .ThenBy(x => x.Name.PadNumbers()).ToList();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Clears IsSelected on the existing profile objects. ToList forces the lambda to run
        /// before UpdateTitle counts the selection. UpdateListItems then assigns a new list so the
        /// bound view refreshes.
        /// </summary>
        private void DeselectAll()
        {
            try
            {
                var toolkitProfilesUpdated = ToolkitProfiles.Select(c =>
                {
                    c.IsSelected = false;
                    return c;
                }).ToList();
                // Counts already read the cleared flags, because the same objects are shared with
                // ToolkitProfiles.
                UpdateTitle();
                UpdateListItems(toolkitProfilesUpdated);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Same steps as DeselectAll, but it sets every flag to true; in delete mode the title then
        /// shows the full count.
        /// </summary>
        private void SelectAll()
        {
            try
            {
                var toolkitProfilesUpdated = ToolkitProfiles.Select(c =>
                {
                    c.IsSelected = true;
                    return c;
                }).ToList();
                UpdateTitle();
                UpdateListItems(toolkitProfilesUpdated);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
        }


        /// <summary>
        /// Tap handler for a list item. In delete mode it toggles the item's selection. In apply
        /// mode it opens a context dialog whose entries call WriteProfileToConnectedAppliance with
        /// different schedule and configuration flags. Any other mode does nothing.
        /// </summary>
        async void ExecuteToolkitProfilesSelectedCommand(object obj)
        {
            if (CanNavigate == true)
            {
                CanNavigate = false;


                try
                {
                    var toolKitProfile = obj as ToolkitProfile;

                    switch (_mode)
                    {
                        case eMode.DeleteProfiles:
                            // The item is changed in place and ToolkitProfiles is not reassigned;
                            // only the title is recomputed from the new count.
                            toolKitProfile.IsSelected = !toolKitProfile.IsSelected;
                            UpdateTitle();
                            break;
                        case eMode.SelectProfileToApply:
                            if (_appliance != null)
                            {
                                // Stored so the dialog actions, which run after this handler
                                // returns, know which profile to write.
                                SelectedProfile = toolKitProfile;

                                // A profile for the same model as the appliance may write
                                // configuration as well as schedules. Any other profile only gets
                                // the schedules-only entry in the else branch.
                                if (toolKitProfile.ProductModelId == _appliance?.ApplianceModelId)
                                {
                                    var config =
                                        new ContextDialogConfig
                                        {
                                            ShowLines = false,
                                            Title = LanguageResources.WhatDoYouWantToOverride,
                                            TitleColor = Color.FromHex("#D62945"),
                                            ContextItems =
                                                new ObservableCollection<ContextDialogItem>
                                                {
                                                    new ContextDialogItem
                                                        {
                                                            Text = LanguageResources.OnlyProductConfiguration,
                                                            Action = async () =>
                                                            {
                                                                // Arguments are (writeSchedules,
                                                                // writeConfiguration), so false, true writes
                                                                // configuration only.
                                                                await WriteProfileToConnectedAppliance(false, true);
                                                            },
                                                            Icon = "ic_over"
                                                        },
                                                    new ContextDialogItem
                                                        {
                                                            Text = LanguageResources.OnlyProductSchedules,
                                                            Action = async () =>
                                                            {
                                                                // true, false writes schedules only.
                                                                await WriteProfileToConnectedAppliance(true, false);
                                                            },
                                                            Icon = "ic_over"
                                                        },
                                                    new ContextDialogItem
                                                        {
                                                            Text = LanguageResources.ProductConfigurationAndSchedules,
                                                            Action = async () =>
                                                            {
                                                                // Writes both schedules and configuration.
                                                                await WriteProfileToConnectedAppliance(true, true);
                                                            },
                                                            Icon = "ic_over"
                                                        }
                                                }
                                        };
                                    var contextParam = new NavigationParameters { { "config", config } };
                                    await NavigationService.NavigateAsync("CommonContextDialog", contextParam);
                                }
                                else
                                {
                                    var config =
                                        new ContextDialogConfig
                                        {
                                            ShowLines = false,
                                            Title = LanguageResources.WhatDoYouWantToOverride,
                                            TitleColor = Color.FromHex("#D62945"),
                                            ContextItems =
                                                new ObservableCollection<ContextDialogItem>
                                                {
                                                    new ContextDialogItem
                                                        {
                                                            // The only choice offered when the models differ.
                                                            Text = LanguageResources.OnlyProductSchedules,
                                                            Action = async () =>
                                                            {
                                                                await WriteProfileToConnectedAppliance(true, false);
                                                            },
                                                            Icon = "ic_over"
                                                        }
                                                }
                                        };
                                    var configParameters = new NavigationParameters { { "config", config } };
                                    await NavigationService.NavigateAsync("CommonContextDialog", configParameters);
                                }
                            }

                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Builds a one-entry context dialog that toggles select all or deselect all. It relies on
        /// ToolkitProfiles having been loaded; a null list ends in the catch.
        /// </summary>
        async void ExecuteOpenContextCommand(object obj)
        {
            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    var config = new ContextDialogConfig
                    {
                        ShowLines = false,
                        ContextItems = new ObservableCollection<ContextDialogItem>()
                    };

                    // Deselect all is offered only when every profile is selected. With an empty
                    // list the counts are both 0, so Deselect all is offered.
                    if (ToolkitProfiles.Count(p => p.IsSelected) == ToolkitProfiles.Count)
                        config.ContextItems.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.DeselectAll,
                            Action = () =>
                            {
                                // The actions are synchronous, so they return a completed task to
                                // match the Func<Task> shape that the lambdas satisfy.
                                DeselectAll();
                                return Task.CompletedTask;
                            },
                            Icon = "ic_select_all"
                        });
                    else
                        config.ContextItems.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.SelectAll,
                            Action = () =>
                            {
                                SelectAll();
                                return Task.CompletedTask;
                            },
                            Icon = "ic_select_all"
                        });
                    var contextParam = new NavigationParameters {{"config", config}};
                    await NavigationService.NavigateAsync("CommonContextDialog", contextParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// In delete mode DeleteSelected is formatted with the selected count plus a trailing
        /// space, or with an empty string when nothing is selected. For example, 2 selected inserts
        /// "2 ", and 0 or a null list inserts nothing. Every other mode shows SelectProfile.
        /// </summary>
        private void UpdateTitle()
        {
            try
            {
                switch (_mode)
                {
                    case eMode.DeleteProfiles:
                        if (ToolkitProfiles == null)
                            Title = string.Format(LanguageResources.DeleteSelected, string.Empty);
                        else
                            Title = string.Format(LanguageResources.DeleteSelected,
                                ToolkitProfiles.Count(p => p.IsSelected) == 0 ? string.Empty : ToolkitProfiles.Count(p => p.IsSelected) + " ");
                        break;
                    default:
                        Title = LanguageResources.SelectProfile;
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Goes back one page; the guard ignores taps while a navigation is running.
        /// </summary>
        async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// Opens a confirmation dialog whose wording depends on how many profiles are selected:
        /// more than one uses the plural texts, exactly one the singular. With none selected
        /// nothing happens. The confirm button runs DeleteProfiles.
        /// </summary>
        async void ExecuteDeleteCommand(object obj)
        {
            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    // Each branch counts the selection again from the shared objects, so it
                    // reflects the latest toggles.
                    if (ToolkitProfiles.Count(p => p.IsSelected) > 1)
                    {
                        var commonDialogConfig = new CommonDialogConfig(LanguageResources.DeleteProfiles, LanguageResources.DeleteProfilesDetail, "",
                            "ExecuteDeleteCommand")
                        {
                            Buttons = new List<DialogButton>
                            {
                                new DialogButton {ButtonText = LanguageResources.Cancel},
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.DeleteProfiles,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#0098D6"),
                                    ButtonAction = async () => { await DeleteProfiles(); }
                                }
                            }
                        };
                        var commonDialogParam = new NavigationParameters {{"commonDialogConfig", commonDialogConfig}};

                        // The dialog only confirms; the remote and cache removal happen in
                        // DeleteProfiles once the delete button is pressed.
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam); //also removes from remote db
                    }
                    else if (ToolkitProfiles.Count(p => p.IsSelected) == 1)
                    {
                        var commonDialogConfig = new CommonDialogConfig(LanguageResources.DeleteProfile, LanguageResources.DeleteProfileDetail, "",
                            "ExecuteDeleteCommand")

                        {
                            Buttons = new List<DialogButton>
                            {
                                new DialogButton {ButtonText = LanguageResources.Cancel},
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.DeleteProfile,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#0098D6"),
                                    ButtonAction = async () => { await DeleteProfiles(); }
                                }
                            }
                        };
                        var commonDialogParam = new NavigationParameters {{"commonDialogConfig", commonDialogConfig}};
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam); //also removes from remote db
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Called from the context dialog actions with the profile held in SelectedProfile. It
        /// checks that the connected Bluetooth device is the page's appliance, then writes the
        /// chosen parts. A partial failure leads to a failed-parameters page, and full success
        /// leads to a success page that replaces this one.
        /// </summary>
        private async Task WriteProfileToConnectedAppliance(bool writeSchedules, bool writeConfiguration)
        {
            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    // MaskType.None shows progress without dimming the page; the inner finally
                    // disposes it on every path.
                    var progressDialog = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.None);

                    try
                    {
                        var connectedDevice = _bleService.GetConnectedDevice();
                        // Writing is refused when no device is connected or a different appliance
                        // is connected. The exception reaches the outer catch, which shows
                        // CouldNotApplyConfiguration.
                        if (connectedDevice == null || connectedDevice.ApplianceId != _appliance.ApplianceId)
                            throw new DeviceNotConnectedException("Device is not connected");


                        // Read only to find the appliance's friendly name for the success text; a
                        // missing cache key gives an empty list.
                        var toolkitAppliances = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products")
                            .Catch(Observable.Return(new List<ToolkitAppliance>())); //first time app run
                        // When the cached products lack this appliance, toolkitAppliance is null.
                        // The success body then holds only WasAppliedTo and a space, since
                        // concatenating null adds nothing.
                        var toolkitAppliance = toolkitAppliances.FirstOrDefault(a => a.HeaterId == connectedDevice.ApplianceId);

                        Logger.LogEvent($"Calling appliance to write profile. WriteSchedules: {writeSchedules}. WriteProfile: {writeConfiguration}. Appliance Id: {connectedDevice?.ApplianceId}",
                            "WriteProfileToConnectedAppliance", "SelectProfilePageViewModel");

                        var writeResult = await _bleService.WriteProfile(SelectedProfile, writeSchedules, writeConfiguration);

                        // Any failed parameter sends the user to the failure dialog instead of the
                        // success page. For example, failed keys 12 and 40 are logged as
                        // "ParamId:12,ParamId:40".
                        if (writeResult.FailedParams.Count > 0) //show failed write paramaters
                        {
                            var paramsString = string.Join(",",
                                writeResult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                            Logger.LogEvent($"{writeResult.FailedParams.Count} parameters failed to write.  {paramsString}. Appliance Id: {connectedDevice?.ApplianceId}", "WriteProfileToConnectedAppliance", "SelectProfilePageViewModel");


                            // Only the parameter keys are passed on, as a list, for
                            // DialogFailedWriteParameters to display.
                            var parameters =
                                new NavigationParameters
                                {
                                    {"failedParamIds", writeResult.FailedParams.Select(x => x.Key).ToList()}
                                };

                            await NavigationService.NavigateAsync("DialogFailedWriteParameters", parameters);
                        }
                        else //single profile applied
                        {
                            Logger.LogEvent($"Write result returned ok - assume appliance updated with profile. Profile {SelectedProfile.ProfileId}. Appliance Id: {connectedDevice?.ApplianceId}",
                                "WriteProfileToConnectedAppliance", "SelectProfilePageViewModel");
                            
                            var parameters =
                                new NavigationParameters
                                {
                                    {"pageTitle", LanguageResources.ProfileApplied},
                                    {"subtitle", SelectedProfile.Name},
                                    {"body", LanguageResources.WasAppliedTo + " " + toolkitAppliance?.HeaterFriendlyName},
                                    {"buttonText", LanguageResources.OKUppercase},
                                    {"paramsToPassOn", new NavigationParameters {{"loadFromCache", true}, {"readProfileFromAppliance", true}}}
                                };

                            await NavigationService.NavigateAsync("../SuccessPage", parameters);
                        }
                    }
                    finally
                    {
                        progressDialog.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, "WriteProfileToConnectedAppliance", "SelectProfilePageViewModel", _dialogMessages.CouldNotApplyConfiguration);
                }
                finally
                {
                    // Restored even when the write throws, so the list can be tapped again.
                    CanNavigate = true;
                }
            }
        }

    }
}
