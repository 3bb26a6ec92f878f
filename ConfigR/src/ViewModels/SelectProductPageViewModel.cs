/*
 * Lets the user pick appliances from a cached product list and then claim, release or remove them
 * through the API, according to a mode passed in on navigation. Initialize reads the mode and the
 * "Products" cache entry. UpdateDisplay filters that list by mode, keeps it flat in
 * _toolkitAppliancesUngrouped and builds Today/Older groups for binding. The selection commands
 * toggle IsSelected and rewrite the title count. Save sends the selected items and the mode to a
 * verification dialog; when navigation arrives back carrying "selectedProducts", OnNavigatedTo
 * runs the matching API operation, patches the cache and moves on to a success page.
 */
using Acr.UserDialogs;
using Akavache;
using ConfigR.Common.Constants;
using ConfigR.Configuration;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// Each command and each product operation first checks CanNavigate and clears it, then
    /// restores it in finally, so a second tap is ignored while one is still running.
    /// </summary>
    public class SelectProductPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Used for the claim, release, remove and fetch calls; each returns a bool or a list that
        /// the methods below check.
        /// </summary>
        private readonly IAPIService _apiService;
        /// <summary>
        /// Used only by RemoveProduct, which disconnects from the connected device when it belongs
        /// to a removed appliance.
        /// </summary>
        private readonly BLEService _bleService;
        private readonly ContextMessages _dialogContext;
        /// <summary>
        /// Provides the no-internet message and the error message for each operation, passed to
        /// ShowSimpleDialogMessage and HandleError.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        private bool _canSave;
        private bool _hasNoProducts;
        /// <summary>
        /// Set from the "mode" navigation parameter and left at the enum default when none is
        /// passed. It selects the list filter, the title format, the empty-state texts and which
        /// API operation OnNavigatedTo runs.
        /// </summary>
        private eMode _mode;
        /// <summary>
        /// Total count of the flat list, refreshed by GetNumberOfSelectedProducts; the context menu
        /// compares it with _noOfSelectedProducts.
        /// </summary>
        private int _noOfProducts;
        /// <summary>
        /// Count of flat-list items with IsSelected set, refreshed by GetNumberOfSelectedProducts
        /// before the title or context menu uses it.
        /// </summary>
        private int _noOfSelectedProducts;
        private string _noProductsDetail;
        private string _noProductsTitle;
        private string _title;
        /// <summary>
        /// Bound, grouped form of the list. It is replaced by a new collection on each
        /// UpdateDisplay, so SetProperty raises a change for every rebuild.
        /// </summary>
        private ObservableCollection<Grouping<string, ToolkitAppliance>> _toolkitAppliances;
        /// <summary>
        /// Flat, mode-filtered list holding the same objects as the groups, so toggling IsSelected
        /// on a grouped item shows up here. Save, selection counts and Select/Deselect All all read
        /// from it.
        /// </summary>
        private List<ToolkitAppliance> _toolkitAppliancesUngrouped;

        /// <summary>
        /// Stores the injected services, wires the four commands to their handlers, and sets the
        /// environment overlay; the configuration is used only here.
        /// </summary>
        public SelectProductPageViewModel(INavigationService navigationService, IConfiguration configuration,
            IAPIService apiService, DialogMessages dialogMessages,
            ContextMessages dialogContext, BLEService bleService) : base(navigationService)
        {
            _bleService = bleService;
            _dialogMessages = dialogMessages;
            _dialogContext = dialogContext;
            _apiService = apiService;

            SaveCommand = new Command(ExecuteSaveCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            OpenContextCommand = new Command(ExecuteOpenContextCommand);
            ToolkitApplianceSelectedCommand = new Command(ExecuteToolkitApplianceSelectedCommand);

            Environment = configuration.EnvironmentOverlay;
            // The overlay shows unless the "ShowEnvironmentOverlay" preference has been stored as
            // false, since true is the default when the key is missing.
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        public ICommand SaveCommand { get; set; }

        public ICommand CloseCommand { get; set; }
        public ICommand OpenContextCommand { get; set; }
        public ICommand ToolkitApplianceSelectedCommand { get; set; }

        public bool HasNoProducts
        {
            get => _hasNoProducts;
            set => SetProperty(ref _hasNoProducts, value);
        }

        public ObservableCollection<Grouping<string, ToolkitAppliance>> ToolkitAppliances
        {
            get => _toolkitAppliances;
            set => SetProperty(ref _toolkitAppliances, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string NoProductsDetail
        {
            get => _noProductsDetail;
            set => SetProperty(ref _noProductsDetail, value);
        }

        public string NoProductsTitle
        {
            get => _noProductsTitle;
            set => SetProperty(ref _noProductsTitle, value);
        }

        public bool CanSave
        {
            get => _canSave;
            set => SetProperty(ref _canSave, value);
        }

        /// <summary>
        /// Runs as async void, so every failure, including a bad "mode" value, is caught and logged
        /// here rather than reaching the caller.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // The mode must be read before UpdateDisplay and UpdateTitle, because both branch
                // on it.
                if (parameters.ContainsKey("mode")) _mode = parameters.GetValue<eMode>("mode");

                // Catch swaps any failed read, such as a missing "Products" key, for an empty
                // list, so a first run with no cache does not throw.
                var toolkitAppliances = await Akavache.BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>(
                    "Products").Catch(Observable.Return(new List<ToolkitAppliance>()));

                // UpdateDisplay runs only when the cache holds at least one item; an empty or
                // missing entry leaves the list and empty-state fields as they are.
                if (toolkitAppliances != null && toolkitAppliances.Count > 0) UpdateDisplay(toolkitAppliances);
                // Zero puts an empty string into the title format, so the title starts without a
                // number in front.
                UpdateTitle(0);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), typeof(SelectProductPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Handles a return to this page. A "selectedProducts" list runs the operation for the
        /// current mode, and a true "refreshAppliances" reloads the list from the server. Both can
        /// happen in one call, in that order.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("selectedProducts"))
                {
                    // A "mode" sent with the selected items overrides the stored one, so the
                    // operation matches the mode the items were chosen under.
                    if (parameters.ContainsKey("mode"))
                        _mode = parameters.GetValue<eMode>("mode");
                    var selectedProducts = parameters.GetValue<List<ToolkitAppliance>>("selectedProducts");
                    // A mode other than the three listed runs no operation, and the selected items
                    // are ignored.
                    switch (_mode)
                    {
                        case eMode.ClaimProduct:
                            await ClaimProduct(selectedProducts);
                            break;
                        case eMode.RemoveProduct:
                            await RemoveProduct(selectedProducts);
                            break;
                        case eMode.ReleaseProduct:
                            await ReleaseProduct(selectedProducts);
                            break;
                    }
                }

                // The flag must be present and true; present but false does nothing.
                if (parameters.ContainsKey("refreshAppliances"))
                    if (parameters.GetValue<bool>("refreshAppliances"))
                        await RefreshAppliances();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(SelectProductPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Throws NoInternetException without calling the API when the device has no internet
        /// access. RefreshAppliances catches it and passes it to HandleError.
        /// </summary>
        public async Task<List<ToolkitAppliance>> GetToolkitAppliancesFromServer()
        {
            Logger.LogEvent("Calling API to get toolkit appliances from server",
                nameof(GetToolkitAppliancesFromServer), typeof(SelectProductPageViewModel).ToString());

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet connection - cant get toolkit appliances from server");

            return await _apiService.GetAppliances();
        }

        /// <summary>
        /// Returns the task of a local async function so OnNavigatedTo can await the whole refresh.
        /// Any failure goes to HandleError and is not rethrown, so the awaiting caller always
        /// completes.
        /// </summary>
        public Task RefreshAppliances()
        {
            async Task FuncRefreshAppliances()
            {
                try
                {
                    // IsRefreshing stays true for the fetch, the cache write and the redraw, and
                    // finally clears it even after an error.
                    IsRefreshing = true;
                    var applianceListItems = await GetToolkitAppliancesFromServer();
                    // The server list goes into the cache before display, so later cache reads,
                    // such as in ClaimProduct, see it. A failed fetch leaves the old cache entry
                    // in place.
                    await Akavache.BlobCache.LocalMachine.InsertObject("Products", applianceListItems);
                    // UpdateDisplay applies the mode filter again, so a claim-mode refresh shows
                    // only the unclaimed items from the new list.
                    UpdateDisplay(applianceListItems);
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(RefreshAppliances), typeof(SelectProductPageViewModel).ToString());
                }
                finally
                {
                    IsRefreshing = false;
                }
            }

            return FuncRefreshAppliances();
        }

        /// <summary>
        /// Claims the selected appliances on the server, marks the matching cached entries Claimed,
        /// then replaces this page with a success page. With no internet it shows a dialog and
        /// stops before any API call.
        /// </summary>
        private async Task ClaimProduct(List<ToolkitAppliance> selectedProducts)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                IProgressDialog proDialog = null;
                try
                {
                    // The check comes before the loading dialog is created, so the early return
                    // leaves proDialog null, and finally's null-conditional dispose skips it.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.NoInternet);
                        return;
                    }

                    proDialog = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black);

                    // An empty selection is turned into an exception so it reaches HandleError
                    // with the claim error message instead of calling the API.
                    if (!selectedProducts.Any())
                        throw new Exception("selectedProducts does not contain any appliances");


                    // Heater ids identify each appliance both in the API request and when matching
                    // cached entries below.
                    var applianceIds = selectedProducts.Select(x => x.HeaterId).ToList();

                    Logger.LogEvent("Calling API to claim ownership of products.  ApplianceIds: " +
                                    string.Join(",", applianceIds), nameof(ClaimProduct), typeof(SelectProductPageViewModel).ToString());
                    var apiResult = await _apiService.ClaimProduct(applianceIds);
                    // A false result from the API is treated as a failure. The cache and
                    // navigation steps are skipped and the catch shows the claim error.
                    if (!apiResult) throw new Exception("apiResult came back from api as false");
                    Logger.LogEvent("API returned successfully.  ApplianceIds claimed: " + string.Join(",", applianceIds),
                        nameof(ClaimProduct), typeof(SelectProductPageViewModel).ToString());

                    // Cache entries are patched only after the server confirms. A missing cache
                    // gives an empty list, so nothing is marked and an empty list is written back.
                    var applianceListItems = await Akavache.BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>(
                        "Products").Catch(Observable.Return(new List<ToolkitAppliance>()));
                    foreach (var heaterId in applianceIds)
                    {
                        var toolkitAppliance = applianceListItems.FirstOrDefault(a => a.HeaterId == heaterId);
                        // An id with no cached entry is skipped, and only the first entry with
                        // that heater id is marked.
                        if (toolkitAppliance != null) toolkitAppliance.Claimed = true;
                    }

                    // Formatting "Products" with no arguments gives the same key read above, so
                    // the patched list overwrites the entry it came from.
                    await Akavache.BlobCache.LocalMachine.InsertObject(
                        $"{string.Format("Products", Array.Empty<object>())}",
                        applianceListItems);

                    // For several items the subtitle comes from the NumProducts format; for
                    // example, 3 selected formats it with 3. The "image" entry is sent only in the
                    // single-item branch.
                    if (selectedProducts.Count > 1)
                    {
                        // Passes "loadFromCache" = true in a nested parameter set for the success
                        // page to hand on.
                        var paramsToPassOn = new NavigationParameters
                        {
                            {"pageTitle", LanguageResources.ProductsClaimed},
                            {"subtitle", string.Format(LanguageResources.NumProducts, selectedProducts.Count)},
                            {"body", LanguageResources.WereClaimedSuccessfully},
                            {"buttonText", LanguageResources.OKUppercase},
                            {"paramsToPassOn", new NavigationParameters {{"loadFromCache", true}}}
                        };


                        // The leading "../" is Prism relative navigation, which removes this page
                        // before pushing SuccessPage, so going back from there does not return to
                        // this selection.
                        await NavigationService.NavigateAsync("../SuccessPage", paramsToPassOn);
                    }
                    else
                    {
                        // A single appliance with a wall controller gets the plural title and
                        // body, and a subtitle joining both friendly names with "&"; without one
                        // it gets the singular wording and just the heater name.
                        var paramsToPassOn = new NavigationParameters
                        {
                            {
                                "pageTitle",
                                selectedProducts[0].WallController != null
                                    ? LanguageResources.ProductsClaimed
                                    : LanguageResources.ProductClaimed
                            },
                            {
                                "subtitle",
                                selectedProducts[0].WallController != null
                                    ? $"{selectedProducts[0].HeaterFriendlyName} & {selectedProducts[0].WallControllerFriendlyName}"
                                    : $"{selectedProducts[0].HeaterFriendlyName}"
                            },
                            {
                                "body",
                                selectedProducts[0].WallController != null
                                    ? LanguageResources.WereClaimedSuccessfully
                                    : LanguageResources.WasClaimedSuccessfully
                            },
                            {"buttonText", LanguageResources.OKUppercase},
                            {"image", "gr_productname"},
                            {"paramsToPassOn", new NavigationParameters {{"loadFromCache", true}}}
                        };

                        await NavigationService.NavigateAsync("../SuccessPage", paramsToPassOn);
                    }
                }
                catch (Exception ex)
                {
                    // Passes the claim-specific dialog message along with the method and type
                    // names used for logging.
                    HandleError(ex, nameof(ClaimProduct), typeof(SelectProductPageViewModel).ToString(),
                        _dialogMessages.ClaimProduct_ErrorOccurredClaimingProduct);
                }
                finally
                {
                    // Runs on every path, including the no-internet return and the error path, and
                    // re-enables navigation.
                    proDialog?.Dispose();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Mirrors ClaimProduct through the release API call, but clears Claimed on the matching
        /// cached entries and uses the released-wording resources.
        /// </summary>
        private async Task ReleaseProduct(List<ToolkitAppliance> selectedProducts)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                IProgressDialog proDialog = null;
                try
                {
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.NoInternet);
                        return;
                    }

                    proDialog = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black);

                    // An empty list reaches HandleError with the release error message and never
                    // calls the API.
                    if (!selectedProducts.Any())
                        throw new Exception("selectedProducts does not contain any appliances");

                    // Builds the heater id list the same way as the claim path: one id per
                    // selected item, in selection order.
                    var applianceIds = new List<string>();
                    foreach (var selectedProduct in selectedProducts) applianceIds.Add(selectedProduct.HeaterId);

                    Logger.LogEvent("Calling API to release ownership of products.  ApplianceIds: " +
                                    string.Join(",", applianceIds), nameof(ReleaseProduct), typeof(SelectProductPageViewModel).ToString());
                    var apiResult = await _apiService.ReleaseProduct(applianceIds);
                    // A false result skips the cache update and the success page and shows the
                    // release error.
                    if (!apiResult) throw new Exception("apiResult came back from api as false");
                    Logger.LogEvent(
                        "API returned successfully.  ApplianceIds released: " + string.Join(",", applianceIds),
                        nameof(ReleaseProduct), typeof(SelectProductPageViewModel).ToString());

                    var applianceListItems = await Akavache.BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>(
                        "Products").Catch(Observable.Return(new List<ToolkitAppliance>()));
                    // Clearing Claimed keeps the entry cached, so a later claim-mode list shows it
                    // again as unclaimed.
                    foreach (var heaterId in applianceIds)
                    {
                        var toolkitAppliance = applianceListItems.FirstOrDefault(a => a.HeaterId == heaterId);
                        if (toolkitAppliance != null) toolkitAppliance.Claimed = false;
                    }

                    await Akavache.BlobCache.LocalMachine.InsertObject(
                        $"{string.Format("Products", Array.Empty<object>())}",
                        applianceListItems);

                    // Several items get the count subtitle; a single item's wording depends on
                    // whether it has a wall controller, as in the claim path.
                    if (selectedProducts.Count > 1)
                    {
                        var paramsToPassOn = new NavigationParameters
                        {
                            {"pageTitle", LanguageResources.ProductsReleased},
                            {"subtitle", string.Format(LanguageResources.NumProducts, selectedProducts.Count)},
                            {"body", LanguageResources.WereReleasedSuccessfully},
                            {"buttonText", LanguageResources.OKUppercase},
                            {"paramsToPassOn", new NavigationParameters {{"loadFromCache", true}}}
                        };


                        await NavigationService.NavigateAsync("../SuccessPage", paramsToPassOn);
                    }
                    else
                    {
                        var paramsToPassOn = new NavigationParameters
                        {
                            {
                                "pageTitle",
                                selectedProducts[0].WallController != null
                                    ? LanguageResources.ProductsReleased
                                    : LanguageResources.ProductReleased
                            },
                            {
                                "subtitle",
                                selectedProducts[0].WallController != null
                                    ? $"{selectedProducts[0].HeaterFriendlyName} & {selectedProducts[0].WallControllerFriendlyName}"
                                    : $"{selectedProducts[0].HeaterFriendlyName}"
                            },
                            {
                                "body",
                                selectedProducts[0].WallController != null
                                    ? LanguageResources.WereReleasedSuccessfully
                                    : LanguageResources.WasReleasedSuccessfully
                            },
                            {"image", "gr_productname"},
                            {"buttonText", LanguageResources.OKUppercase},
                            {"paramsToPassOn", new NavigationParameters {{"loadFromCache", true}}}
                        };

                        // Replaces this page with the success page, using the same relative
                        // navigation as the other two operations.
                        await NavigationService.NavigateAsync("../SuccessPage", paramsToPassOn);
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(ReleaseProduct), typeof(SelectProductPageViewModel).ToString(),
                        _dialogMessages.ReleaseProduct_ErrorOccurredReleasingProduct);
                }
                finally
                {
                    proDialog?.Dispose();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Deletes the selected appliances on the server, drops them from the cached list, and
        /// disconnects from the connected device when it belongs to one of them. Unlike claim and
        /// release, it removes cache entries instead of flagging them.
        /// </summary>
        private async Task RemoveProduct(List<ToolkitAppliance> selectedProducts)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                IProgressDialog proDialog = null;
                try
                {
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.NoInternet);
                        return;
                    }

                    proDialog = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black);

                    // An empty selection reaches HandleError with the remove error message before
                    // the API call.
                    if (!selectedProducts.Any())
                        throw new Exception("selectedProducts does not contain any appliances");

                    var applianceIds = new List<string>();
                    foreach (var selectedProduct in selectedProducts) applianceIds.Add(selectedProduct.HeaterId);

                    Logger.LogEvent("Calling API to delete products.  ApplianceIds: " +
                                    string.Join(",", applianceIds), nameof(RemoveProduct), typeof(SelectProductPageViewModel).ToString());
                    var apiResult = await _apiService.RemoveProduct(applianceIds);
                    // A false result leaves the cache and the device connection untouched and
                    // shows the remove error.
                    if (!apiResult) throw new Exception("apiResult came back from api as false");
                    Logger.LogEvent("API returned successfully.  ApplianceIds deleted: " + string.Join(",", applianceIds),
                        nameof(RemoveProduct), typeof(SelectProductPageViewModel).ToString());

                    // The connected device is read once before the loop. After a disconnect, later
                    // iterations still compare against the same object and may call
                    // DisconnectFromDevice again.
                    var bleDevice = _bleService.GetConnectedDevice();
                    var applianceListItems = await Akavache.BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>(
                        "Products").Catch(Observable.Return(new List<ToolkitAppliance>()));
                    foreach (var heaterId in applianceIds)
                    {
                        var toolkitAppliance = applianceListItems.FirstOrDefault(a => a.HeaterId == heaterId);
                        // Matches the device id against both the heater id and the wall controller
                        // id, so being connected to either part of a removed appliance triggers
                        // the disconnect.
                        if (bleDevice != null && toolkitAppliance != null &&
                            (bleDevice.ApplianceId == toolkitAppliance.HeaterId ||
                             bleDevice.ApplianceId == toolkitAppliance.WallControllerId))
                            await _bleService.DisconnectFromDevice();
                        // Removes the entry from the list that is written back. A heater id with
                        // no cached entry passes null to List.Remove, which removes nothing.
                        applianceListItems.Remove(toolkitAppliance);
                    }

                    await Akavache.BlobCache.LocalMachine.InsertObject(
                        $"{string.Format("Products", Array.Empty<object>())}",
                        applianceListItems);


                    // Several items get the count subtitle; a single item always uses the singular
                    // removed wording and only the heater name.
                    if (selectedProducts.Count > 1)
                    {
                        var paramsToPassOn = new NavigationParameters
                        {
                            {"pageTitle", LanguageResources.ProductsRemoved},
                            {"subtitle", string.Format(LanguageResources.NumProducts, selectedProducts.Count)},
                            {"body", LanguageResources.WereRemovedFromYourAccount},
                            {"buttonText", LanguageResources.OKUppercase},
                            {"paramsToPassOn", new NavigationParameters {{"loadFromCache", true}}}
                        };


                        await NavigationService.NavigateAsync("../SuccessPage", paramsToPassOn);
                    }
                    else
                    {
                        // There is no wall-controller variant here, unlike the claim and release
                        // paths.
                        var paramsToPassOn = new NavigationParameters
                        {
                            {"pageTitle", LanguageResources.ProductRemoved},
                            {"subtitle", selectedProducts[0].HeaterFriendlyName},
                            {"body", LanguageResources.WasRemovedFromYourAccount},
                            {"image", "gr_productname"},
                            {"buttonText", LanguageResources.OKUppercase},
                            {"paramsToPassOn", new NavigationParameters {{"loadFromCache", true}}}
                        };

                        await NavigationService.NavigateAsync("../SuccessPage", paramsToPassOn);
                    }
                }
                catch (Exception ex)
                {
                    // Passes the remove-specific dialog message for display.
                    HandleError(ex, nameof(RemoveProduct), typeof(SelectProductPageViewModel).ToString(),
                        _dialogMessages.RemoveProduct_ErrorOccurredCRemovingProduct);
                }
                finally
                {
                    proDialog?.Dispose();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Toggles selection on a tapped appliance, then recomputes the counts and title. A
        /// parameter that is not a ToolkitAppliance changes nothing, but the title is still
        /// rewritten.
        /// </summary>
        private void ExecuteToolkitApplianceSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (obj is ToolkitAppliance toolkitAppliance)
                        toolkitAppliance.IsSelected = !toolkitAppliance.IsSelected;

                    GetNumberOfSelectedProducts();
                    // The title shows the new count; for example, selecting a second item gives "2
                    // " in front of the mode's selected text.
                    UpdateTitle(_noOfSelectedProducts);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteToolkitApplianceSelectedCommand), typeof(SelectProductPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the shared context dialog with one item: Deselect All when every listed appliance
        /// is selected, otherwise Select All.
        /// </summary>
        private async void ExecuteOpenContextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The counts must be fresh before the comparison below, because selections may
                    // have changed since the last count.
                    GetNumberOfSelectedProducts();

                    var config = new ContextDialogConfig();
                    config.ShowLines = false;

                    var timeItems = new ObservableCollection<ContextDialogItem>();
                    // With an empty list both counts are 0, so they are equal and Deselect All is
                    // offered. With 4 listed and 3 selected, Select All is offered.
                    if (_noOfSelectedProducts == _noOfProducts)
                        timeItems.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.DeselectAll,
                            Action = () =>
                            {
                                DeselectAll();

                                return Task.CompletedTask;
                            },
                            Icon = "ic_select_all"
                        });
                    else
                        timeItems.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.SelectAll,
                            Action = () =>
                            {
                                SelectAll();

                                return Task.CompletedTask;
                            },
                            Icon = "ic_select_all"
                        });

                    config.ContextItems = timeItems;
                    var contextParam = new NavigationParameters {{"config", config}};

                    // The selected action runs later from the dialog, after finally has already
                    // restored CanNavigate.
                    await NavigationService.NavigateAsync("CommonContextDialog", contextParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenContextCommand), typeof(SelectProductPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Filters the list by mode, stores it flat, and rebuilds the grouped collection and the
        /// empty-state texts. Release mode keeps claimed items and claim mode keeps unclaimed ones;
        /// remove mode and any other mode keep them all.
        /// </summary>
        private void UpdateDisplay(List<ToolkitAppliance> toolkitAppliances)
        {
            try
            {
                switch (_mode)
                {
                    case eMode.ReleaseProduct:
                        toolkitAppliances = toolkitAppliances.Where(a => a.Claimed).ToList();
                        break;
                    case eMode.ClaimProduct:
                        toolkitAppliances = toolkitAppliances.Where(a => !a.Claimed).ToList();
                        break;
                }

                _toolkitAppliancesUngrouped = toolkitAppliances;

                // Saving is enabled whenever the filtered list has any items, whether or not any
                // are selected; ExecuteSaveCommand checks the selection itself.
                CanSave = _toolkitAppliancesUngrouped.Count > 0;

                // Sorts newest DisplayDate first, then by the PadNumbers form of the heater name,
                // then groups on whether the date is today. Ordering groups by their bool key
                // descending puts true, the Today group, before Older. Only groups with members
                // are created, so there are at most two; for example, items from today and from
                // last week give a Today group then an Older group, each keeping the earlier sort
                // order.
                var groupedByApplianceList = toolkitAppliances.OrderByDescending(appliance => appliance.DisplayDate)
                    .ThenBy(appliance => appliance.HeaterFriendlyName.PadNumbers())
                    .GroupBy(appliance => appliance.DisplayDate.Date == DateTime.Today.Date)
                    .OrderByDescending(toolkitApplianceGroup => toolkitApplianceGroup.Key)
                    .Select(toolkitApplianceGroup => new Grouping<string, ToolkitAppliance>(
                        toolkitApplianceGroup.Key ? LanguageResources.TodayCaps : LanguageResources.OlderCaps,
                        toolkitApplianceGroup)).ToList();

                ToolkitAppliances = new ObservableCollection<Grouping<string, ToolkitAppliance>>(groupedByApplianceList);

                // An empty filtered list gives zero groups, so the empty-state flag is set and its
                // texts come from the mode.
                HasNoProducts = ToolkitAppliances == null || ToolkitAppliances.Count < 1;
                if (HasNoProducts)
                    switch (_mode)
                    {
                        case eMode.ReleaseProduct:
                            NoProductsDetail = LanguageResources.NoProductsToReleaseDetail;
                            NoProductsTitle = LanguageResources.NoProductsToReleaseUppercase;
                            break;
                        case eMode.ClaimProduct:
                            NoProductsDetail = LanguageResources.NoProductsToClaimDetail;
                            NoProductsTitle = LanguageResources.NoProductsToClaimUppercase;
                            break;
                        case eMode.RemoveProduct:
                            NoProductsDetail = LanguageResources.NoProductsToRemoveDetail;
                            NoProductsTitle = LanguageResources.NoProductsToRemoveUppercase;
                            break;
                        // Covers any mode outside the three operations, using the generic
                        // no-products texts.
                        default:
                            NoProductsDetail = LanguageResources.NoProductsDetail;
                            NoProductsTitle = LanguageResources.NoProductsUppercase;
                            break;
                    }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UpdateDisplay), typeof(SelectProductPageViewModel).ToString());
            }
        }


        /// <summary>
        /// Clears IsSelected on every item in the flat list, resets the title to no count, and
        /// redraws. ToList forces the Select so the side effect runs before UpdateDisplay reads the
        /// list.
        /// </summary>
        private void DeselectAll()
        {
            try
            {
                var toolkitAppliances =
                    _toolkitAppliancesUngrouped.Select(c => { c.IsSelected = false; return c; }).ToList();

                UpdateTitle(0);

                // Redrawing reapplies the mode filter to the already-filtered list, so the same
                // items are shown with their new selection state.
                UpdateDisplay(toolkitAppliances);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(DeselectAll), typeof(SelectProductPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Marks every item in the flat list selected, shows the full count in the title, and
        /// redraws; ToList again forces the assignments to run.
        /// </summary>
        private void SelectAll()
        {
            try
            {
                var toolkitAppliances =
                    _toolkitAppliancesUngrouped.Select(c => { c.IsSelected = true; return c; }).ToList();

                UpdateTitle(toolkitAppliances.Count);

                UpdateDisplay(toolkitAppliances);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SelectAll), typeof(SelectProductPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Writes the mode's "selected" text with the count plus a trailing space, or an empty
        /// string for zero. For example, 3 puts "3 " into the format. A mode outside the three
        /// cases leaves Title unchanged.
        /// </summary>
        private void UpdateTitle(int numberToDisplay)
        {
            try
            {
                switch (_mode)
                {
                    case eMode.ClaimProduct:
                        Title = string.Format(LanguageResources.ClaimSelected,
                            numberToDisplay == 0 ? string.Empty : $"{numberToDisplay} ");
                        break;
                    case eMode.ReleaseProduct:
                        Title = string.Format(LanguageResources.ReleaseSelected,
                            numberToDisplay == 0 ? string.Empty : $"{numberToDisplay} ");
                        break;
                    case eMode.RemoveProduct:
                        Title = string.Format(LanguageResources.RemoveSelected,
                            numberToDisplay == 0 ? string.Empty : $"{numberToDisplay} ");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UpdateTitle), typeof(SelectProductPageViewModel).ToString());
            }
        }


        /// <summary>
        /// Counts come from the flat list, so they cover every filtered item, not only those in a
        /// given group.
        /// </summary>
        private void GetNumberOfSelectedProducts()
        {
            try
            {
                _noOfSelectedProducts =
                    _toolkitAppliancesUngrouped.Count(a => a.IsSelected);
                _noOfProducts = _toolkitAppliancesUngrouped.Count;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(GetNumberOfSelectedProducts), typeof(SelectProductPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Goes back one page under the same CanNavigate guard; navigation errors are logged only.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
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
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(SelectProductPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Sends the selected items and the current mode to the verification dialog under the same
        /// keys OnNavigatedTo reads. With nothing selected it does nothing.
        /// </summary>
        private async void ExecuteSaveCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Reads selection from the flat list, which shares its objects with the
                    // grouped display, so every toggle made through the groups is seen here.
                    var selectedProducts = _toolkitAppliancesUngrouped.Where(a => a.IsSelected).ToList();
                    if (selectedProducts != null && selectedProducts.Count > 0)
                    {
                        var param = new NavigationParameters
                        {
                            {"selectedProducts", selectedProducts},
                            {"mode", _mode}
                        };
                        await NavigationService.NavigateAsync("DialogContextVerify", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSaveCommand), typeof(SelectProductPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
