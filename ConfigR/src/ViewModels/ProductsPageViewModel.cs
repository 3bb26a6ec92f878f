/*
 * Backs a page that lists the user's toolkit appliances in a today group and an older group, with
 * search, pull-to-refresh and a context menu of product actions. A load first shows the Akavache
 * "Products" cache, then fetches from the API service, rewrites the cache and redraws. Every
 * redraw goes through UpdateDisplay, which can also replace the unfiltered list that SearchCommand
 * filters. Bluetooth disconnect and connection-lost events are subscribed when the page is entered
 * and removed when it is left; each event clears the connected flags and reapplies the current
 * search. The navigation commands share the CanNavigate flag, so a second tap while a navigation
 * is pending is ignored.
 */
using System;
using MobileControls.Utils;
using ConfigR.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using ConfigR.Interfaces;
using ConfigR.Resx;
using Prism.Navigation;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Plugin.BLE;
using MobileControls.Common.Utils;
using MobileControls.Models;
using MobileControls.Common.ExceptionHelper;
using Prism.Common;
using MobileControls.Model.ControlModels;
using ConfigR.Common.Constants;
using Plugin.BLE.Abstractions.EventArgs;
using ConfigR.Services;
using ConfigR.Model;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// Search and the Bluetooth handler read _toolkitAppliancesUngrouped, which stays null until a
    /// load has called UpdateDisplay with a full list. Until then their exceptions are caught and
    /// logged.
    /// </summary>
    public class ProductsPageViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        /// <summary>
        /// Gives the currently connected BLE device. It is used to mark the connected appliance and
        /// to offer a disconnect before adding a product.
        /// </summary>
        private readonly BLEService _bleService;
        private readonly ContextMessages _dialogContext;
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Set by UpdateDisplay. When true, the clear and release items of the context menu are
        /// disabled.
        /// </summary>
        private bool _hasNoProducts;
        /// <summary>
        /// Count text such as "3 Products", built by GetNumberOfProducts after each redraw.
        /// </summary>
        private string _noOfProducts;

        /// <summary>
        /// Filter text that is reapplied on a New navigation and after Bluetooth events. Setting it
        /// does not filter by itself; SearchCommand does.
        /// </summary>
        private string _searchedText;
        private ToolkitAppliance _selectedToolkitAppliance;
        /// <summary>
        /// The list the view binds to. It holds at most two groups and is replaced by a new
        /// collection on every UpdateDisplay.
        /// </summary>
        private ObservableCollection<Grouping<string, ToolkitAppliance>> _toolkitAppliances;
        /// <summary>
        /// The last full list loaded from cache or server. Search filters from it, and a filtered
        /// display never replaces it.
        /// </summary>
        private List<ToolkitAppliance> _toolkitAppliancesUngrouped;

        /// <summary>
        /// Creates the commands and reads the environment overlay settings. The
        /// ShowEnvironmentOverlay preference defaults to true when it has never been set.
        /// </summary>
        public ProductsPageViewModel(INavigationService navigationService,
                                    IConfiguration configuration,
                                    IAPIService apiService,
                                    ContextMessages dialogContext,
                                    BLEService bleService,
                                    DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            _bleService = bleService;
            _dialogContext = dialogContext;
            _apiService = apiService;
            CancelSearch = new Command(CancelSearchCommand);
            OpenContextCommand = new Command(ExecuteOpenContextCommand);
            ToolkitApplianceSelectedCommand = new Command(ExecuteToolkitApplianceSelectedCommand);
            ToolkitWallControllerSelectedCommand = new Command(ExecuteToolkitWallControllerSelectedCommand);
            NewFirmwareCommand = new Command(ExecuteNewFirmwareCommand);

            Environment = configuration.EnvironmentOverlay;
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        public ICommand CancelSearch { get; set; }
        public ICommand OpenContextCommand { get; set; }
        public ICommand ToolkitApplianceSelectedCommand { get; set; }
        public ICommand ToolkitWallControllerSelectedCommand { get; set; }
        public ICommand NewFirmwareCommand { get; set; }

        public bool HasNoProducts
        {
            get => _hasNoProducts;
            set => SetProperty(ref _hasNoProducts, value);
        }

        public string NoOfProducts
        {
            get => _noOfProducts;
            set => SetProperty(ref _noOfProducts, value);
        }

        public ObservableCollection<Grouping<string, ToolkitAppliance>> ToolkitAppliances
        {
            get => _toolkitAppliances;
            set => SetProperty(ref _toolkitAppliances, value);
        }

        public ToolkitAppliance SelectedToolkitAppliance
        {
            get => _selectedToolkitAppliance;
            set => SetProperty(ref _selectedToolkitAppliance, value);
        }

        public string SearchedText
        {
            get => _searchedText;
            set => SetProperty(ref _searchedText, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Removing the handlers before adding them keeps exactly one subscription, even if
                // the page is entered twice without being left.
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceConnectedDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= Adapter_DeviceConnectedDisconnected;

                CrossBluetoothLE.Current.Adapter.DeviceDisconnected += Adapter_DeviceConnectedDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost += Adapter_DeviceConnectedDisconnected;

                // Each visit of the tab reloads the list, and an active search is reapplied so
                // the user comes back to the same filtered view instead of the full list.
                if (parameters.ContainsKey("navigationMode") && parameters.GetValue<NavigationMode>("navigationMode") == NavigationMode.New)
                {
                    if (string.IsNullOrEmpty(SearchedText))
                    {
                        // Started without being awaited so navigation is not held up.
                        // GetToolkitAppliances catches its own errors.
                        _ = GetToolkitAppliances();
                    }
                    else
                    {
                        SearchCommand(SearchedText);
                    }
                }

                // A loadFromCache parameter forces a reload whatever the navigation mode. If the
                // navigation is also New with an empty search, two loads start.
                if (parameters.ContainsKey("loadFromCache"))
                {
                    _ = GetToolkitAppliances();
                }
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, nameof(OnNavigatedTo), typeof(ProductsPageViewModel).ToString());
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Unsubscribing here means Bluetooth events raised while another page is shown do not
            // touch this list.
            CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceConnectedDisconnected;
            CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= Adapter_DeviceConnectedDisconnected;
        }

        /// <summary>
        /// Throws NoInternetException when there is no internet access, so callers reach their
        /// catch blocks without calling the API.
        /// </summary>
        public async Task<List<ToolkitAppliance>> GetToolkitAppliancesFromServer()
        {
            Logger.LogEvent("Calling API to get toolkit appliances from server", nameof(GetToolkitAppliancesFromServer), typeof(LinkToProductPageViewModel).ToString());
            if (Connectivity.NetworkAccess != NetworkAccess.Internet) throw new NoInternetException("No internet connection - cant get toolkit appliances from server");
            return await _apiService.GetAppliances();
        }

        /// <summary>
        /// Pull to refresh items; gets products from server and stores them in the cache.
        /// </summary>
        public async Task RefreshAppliances()
        {
            try
            {
                // Unlike GetToolkitAppliances, this skips the cache read and shows the spinner for
                // the whole fetch; finally turns it off even when the fetch fails.
                IsRefreshing = true;
                List<ToolkitAppliance> toolkitAppliances = await GetToolkitAppliancesFromServer();
                // The cache is written before the redraw, so the next visit starts from this list.
                // A failed fetch leaves both the cache and the display unchanged.
                await BlobCache.LocalMachine.InsertObject("Products", toolkitAppliances);
                UpdateDisplay(toolkitAppliances, true);
                toolkitAppliances = null;
            }
            catch (Exception exc)
            {
                HandleError(exc, nameof(RefreshAppliances), typeof(ProductsPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Matches case-insensitively on the heater friendly name, or on the wall controller
        /// friendly name when it is not empty; for example "kit" matches "Kitchen heater". Empty
        /// text shows the whole ungrouped list again. UpdateDisplay is called without the ungrouped
        /// flag, so the full list survives a filter.
        /// </summary>
        public void SearchCommand(string searchedString)
        {
            List<ToolkitAppliance> searchedToolkitAppliances;
            try
            {
                if (string.IsNullOrEmpty(searchedString)) searchedToolkitAppliances = _toolkitAppliancesUngrouped;
                else
                {
                    searchedToolkitAppliances = _toolkitAppliancesUngrouped.Where(x =>
                                                x.HeaterFriendlyName.ToUpper().Contains(searchedString.ToUpper()) ||
                                                (!string.IsNullOrEmpty(x.WallControllerFriendlyName) && x.WallControllerFriendlyName.ToUpper().Contains(searchedString.ToUpper()))).ToList();
                }
                UpdateDisplay(searchedToolkitAppliances);
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, nameof(SearchCommand), typeof(ProductsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Both selection commands set SelectedToolkitAppliance from the tapped item. They differ
        /// only in the isWallControllerView flag they pass on.
        /// </summary>
        private async void ExecuteToolkitApplianceSelectedCommand(object obj)
        {
            // The CanNavigate guard stops a double tap from starting two navigations. It is
            // restored in finally even if navigation throws.
            if (!CanNavigate) return;
            CanNavigate = false;

            try
            {
                // An argument that is not a ToolkitAppliance becomes null, and OpenProductDetails
                // then does nothing.
                SelectedToolkitAppliance = obj as ToolkitAppliance;
                await OpenProductDetails(false);
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, nameof(ExecuteToolkitApplianceSelectedCommand), typeof(ProductsPageViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async void ExecuteToolkitWallControllerSelectedCommand(object obj)
        {
            if (!CanNavigate) return;
            CanNavigate = false;

            try
            {
                SelectedToolkitAppliance = obj as ToolkitAppliance;
                await OpenProductDetails(true);
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, nameof(ExecuteToolkitWallControllerSelectedCommand), typeof(ProductsPageViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Opens the product details page for the selected appliance.
        /// </summary>
        /// <param name="isWallControllerView">If true then show wall controller details, else show product details.</param>
        /// <returns></returns>
        private async Task OpenProductDetails(bool isWallControllerView)
        {
            // Passes the appliance object and the view flag to ProductDetailsPage under the keys
            // it reads them by.
            if (SelectedToolkitAppliance != null)
            {
                NavigationParameters param = new NavigationParameters()
                {
                    {"selectedToolkitAppliance", SelectedToolkitAppliance},
                    {"isWallControllerView", isWallControllerView}
                };
                await NavigationService.NavigateAsync("ProductDetailsPage", param);
            }
        }

        /// <summary>
        /// Builds the clear, add and release menu items and opens them in CommonContextDialog,
        /// passed as config. The actions run later, when the user picks an item.
        /// </summary>
        private async void ExecuteOpenContextCommand(object obj)
        {
            if (!CanNavigate) return;
            try
            {
                CanNavigate = false;

                var config = new ContextDialogConfig()
                {
                    ShowLines = false
                };

                var items = new ObservableCollection<ContextDialogItem>();

                var clear = new ContextDialogItem
                {
                    Text = LanguageResources.ClearProductList,
                    Action = async () =>
                    {
                        // The outer finally has reset CanNavigate once the menu was opened, so
                        // each action sets it again around its own navigation.
                        CanNavigate = false;
                        try
                        {
                            NavigationParameters param = new NavigationParameters()
                            {
                                { "mode", eMode.RemoveProduct }
                            };
                            await NavigationService.NavigateAsync("SelectProductPage", param);
                        }
                        finally
                        {
                            CanNavigate = true;
                        }
                    },
                    Icon = "ic_delete",
                };
                items.Add(clear);

                // With no products, clear stays in the menu but is disabled. Release below is
                // handled the same way.
                if (HasNoProducts)
                {
                    clear.IsEnabled = false;
                }

                items.Add(new ContextDialogItem
                {
                    Text = LanguageResources.AddNewProduct,
                    Action = async () =>
                    {
                        // If a BLE device is connected, a dialog offers Cancel or Disconnect
                        // before the add flow. Only Disconnect goes on to NavigateToAddProduct.
                        if(_bleService.GetConnectedDevice() != null)
                        {
                            var commonDialogConfig = new CommonDialogConfig(LanguageResources.AddingAProductDisconnectTitle,
                                                                    LanguageResources.AddingAProductDisconnectDetail,
                                                                    "",
                                                                    nameof(ExecuteOpenContextCommand));
                            commonDialogConfig.Buttons = new List<MobileControls.Model.ControlModels.DialogButton>()
                            {
                                new MobileControls.Model.ControlModels.DialogButton()
                                {
                                    // Cancel sets no ButtonAction.
                                    ButtonText = LanguageResources.Cancel
                                },
                                new MobileControls.Model.ControlModels.DialogButton()
                                {
                                    ButtonText = LanguageResources.Disconnect,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#0098D6"),
                                    ButtonAction = async () => {
                                        // The disconnect is awaited before the add flow starts, so
                                        // the scan page opens only after it completes.
                                        await _bleService.DisconnectFromDevice();
                                        await NavigateToAddProduct();
                                    }
                                }
                            };
                            NavigationParameters commonDialogParam = new NavigationParameters
                            {
                                { "commonDialogConfig", commonDialogConfig }
                            };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                        }
                        else
                        {
                            // With no device connected, the add flow opens at once.
                            await NavigateToAddProduct();
                        }
                    },
                    Icon = "ic_add_circle"
                });

                var release = new ContextDialogItem
                {
                    Text = LanguageResources.Release,
                    Action = async () =>
                    {
                        CanNavigate = false;
                        try
                        {
                            NavigationParameters param = new NavigationParameters()
                            {
                                { "mode", eMode.ReleaseProduct }
                            };
                            await NavigationService.NavigateAsync("SelectProductPage",param);
                        }
                        finally
                        {
                            CanNavigate = true;
                        }
                    },
                    Icon = "ic_release"
                };
                items.Add(release);

                if (HasNoProducts)
                {
                    release.IsEnabled = false;
                }

                config.ContextItems = items;
                NavigationParameters contextParam = new NavigationParameters()
                {
                    { "config", config }
                };
                // This navigation opens the menu; the menu's item actions are not awaited here.
                await NavigationService.NavigateAsync("CommonContextDialog", contextParam);
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, nameof(ExecuteOpenContextCommand), typeof(ProductsPageViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Shows cached toolkit appliances first, then gets them from server and displays in grouped list (by date added)
        /// </summary>
        /// <returns></returns>
        private async Task GetToolkitAppliances()
        {
            try
            {
                // A missing or unreadable cache entry becomes an empty list through Catch instead
                // of throwing, so on a first launch the code goes straight to the server.
                List<ToolkitAppliance> cachedData = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products").Catch(Observable.Return(new List<ToolkitAppliance>()));

                // Cached items are shown without waiting for the server and also become the
                // ungrouped list that search uses.
                if (cachedData != null && cachedData.Count > 0) // Use local app data/cache until api call is done:
                {
                    UpdateDisplay(cachedData, true);
                }

                // The spinner shows only when nothing is on screen, so the fetch runs quietly when
                // cached items are already displayed. For example, five cached items from today
                // form one group, Count is 1 and IsRefreshing is false.
                IsRefreshing = ToolkitAppliances == null || ToolkitAppliances.Count < 1;

                // If this throws, for example with no internet, the cached items stay displayed
                // and HandleError receives the exception.
                List<ToolkitAppliance> toolkitAppliances = await GetToolkitAppliancesFromServer();

                await BlobCache.LocalMachine.InsertObject("Products", toolkitAppliances);
                UpdateDisplay(toolkitAppliances, true);
                cachedData = null;
                toolkitAppliances = null;

            }
            catch (Exception exc)
            {
                HandleError(exc, nameof(GetToolkitAppliances), typeof(ProductsPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Pass true for updateUngroupedApplianceList only with a full list, never with a search
        /// result. Otherwise later searches would filter an already filtered list.
        /// </summary>
        private void UpdateDisplay(List<ToolkitAppliance> toolkitAppliances, bool updateUngroupedApplianceList = false)
        {
            if (updateUngroupedApplianceList)
            {
                _toolkitAppliancesUngrouped = toolkitAppliances;
            }

            string olderText = LanguageResources.OlderCaps;
            // The non-today group is headed OLDER unless nothing is from today, when it becomes
            // RECENTLY ADDED. For example, items from yesterday only give one group with the
            // RecentlyAddedUppercase title.
            if (toolkitAppliances.Count > 0 && !toolkitAppliances.Any(x => x.DisplayDate.Date == DateTime.Today)) olderText = LanguageResources.RecentlyAddedUppercase;

            // Find and mark the product that is currently connected to this device (By BLE id)
            BleDevice device = _bleService.GetConnectedDevice();
            // Only the first appliance whose heater or wall controller id equals the device's
            // ApplianceId is flagged. Flags on other appliances are left as they are; the
            // Bluetooth handler clears them.
            if (device != null)
            {
                var connectedAppliance = toolkitAppliances.FirstOrDefault(x => x.WallControllerId == device.ApplianceId || x.HeaterId == device.ApplianceId);
                if(connectedAppliance != null)
                {
                    connectedAppliance.IsProductConnected = (connectedAppliance.HeaterId == device.ApplianceId) ;
                    connectedAppliance.IsWallControllerConnected = (connectedAppliance.WallControllerId == device.ApplianceId);
                }
            }

            // Sorts newest first, then by PadNumbers of the heater name, and groups by whether
            // DisplayDate is today. GroupBy keeps source order inside each group, and ordering the
            // groups by key descending puts the today (true) group first.
            IEnumerable<Grouping<string, ToolkitAppliance>> toolkitGroup = toolkitAppliances
                                                                .OrderByDescending(appliance => appliance.DisplayDate)
                                                                .ThenBy(appliance => appliance.HeaterFriendlyName.PadNumbers())
                                                                .GroupBy(appliance => appliance.DisplayDate.Date == DateTime.Today.Date)
                                                                .OrderByDescending(toolkitApplianceGroup => toolkitApplianceGroup.Key)
                                                                .Select(toolkitApplianceGroup => new Grouping<string, ToolkitAppliance>(toolkitApplianceGroup.Key ? LanguageResources.TodayCaps : olderText, toolkitApplianceGroup));

            ToolkitAppliances = new ObservableCollection<Grouping<string, ToolkitAppliance>>(toolkitGroup);

            // Must follow the ToolkitAppliances assignment because it counts the new groups.
            GetNumberOfProducts();

            HasNoProducts = ToolkitAppliances == null || ToolkitAppliances.Count < 1;
        }

        private void CancelSearchCommand(object obj)
        {
            // Only clears the text. The list is not filtered again here.
            SearchedText = string.Empty;
        }

        /// <summary>
        /// Sums the items across the groups. UpdateDisplay makes at most two groups, so cases 1 and
        /// 2 cover every non-empty list and zero groups gives 0. For example, groups of 2 and 3
        /// give "5 Products", and one item gives "1 Product".
        /// </summary>
        private void GetNumberOfProducts()
        {
            int count;
            switch (ToolkitAppliances.Count)
            {
                case 1:
                    count = ToolkitAppliances[0].Count;
                    break;
                case 2:
                    count = ToolkitAppliances[0].Count + ToolkitAppliances[1].Count;
                    break;
                default:
                    count = 0;
                    break;
            }

            NoOfProducts = count == 1 ? count + " " + LanguageResources.Product : count + " " + LanguageResources.Products;
        }

        /// <summary>
        /// Handles both disconnect and connection-lost events. It clears every connected flag on
        /// the full list, then SearchCommand redraws through UpdateDisplay, which marks again any
        /// device still reported as connected.
        /// </summary>
        private void Adapter_DeviceConnectedDisconnected(object sender, DeviceEventArgs e)
        {
            try
            {
                foreach (ToolkitAppliance app in _toolkitAppliancesUngrouped)
                {
                    app.IsProductConnected = false;
                    app.IsWallControllerConnected = false;
                }

                // Reapplying SearchedText rather than reloading keeps the user's current filter on
                // screen.
                SearchCommand(SearchedText);
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, nameof(Adapter_DeviceConnectedDisconnected), typeof(ProductsPageViewModel).ToString());
            }
        }

        private async Task NavigateToAddProduct()
        {
            // This has its own guard because it is reached from a menu action and from the
            // Disconnect dialog button, neither of which sets CanNavigate first.
            if (!CanNavigate) return;
            CanNavigate = false;

            try
            {
                // Show the first time use info pages the first time the user goes through the process of adding a product/toolkit
                if (Preferences.Get(string.Format("ShowApplianceInfoCards{0}", App.CurrentUserId), true))
                {
                    NavigationParameters param = new NavigationParameters()
                    {
                        { "cardsList", InfoCardLists.AddProductCards },  // Show all cards
                        { "pageTitle", LanguageResources.BeforeStarting}
                    };

                    // Navigates the two-page path so that the scan page lies beneath the info
                    // cards.
                    await NavigationService.NavigateAsync("AddProductScanPage/InfoCardPage", param);
                    // Set to false so that the user only sees it once, but it will be shown again if the app is deleted and reinstalled 
                    Preferences.Set(string.Format("ShowApplianceInfoCards{0}", App.CurrentUserId), false);  //should be tied to each account
                }
                else
                {
                    // Later runs for this account skip the cards and open the scan page directly.
                    await NavigationService.NavigateAsync("AddProductScanPage");
                }
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, nameof(NavigateToAddProduct), typeof(ProductsPageViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Opens the firmware update dialog under the same CanNavigate guard used by the other
        /// navigation commands.
        /// </summary>
        private async void ExecuteNewFirmwareCommand(object obj)
        {
            if (CanNavigate)
            {
                try
                {
                    CanNavigate = false;
                    await NavigationService.NavigateAsync("DialogUpdateFirmware");
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc, nameof(ExecuteNewFirmwareCommand), GetType().Name);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
