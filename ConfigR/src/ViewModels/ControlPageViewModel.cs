/*
 * Drives the screen for the product currently connected over Bluetooth, which can be a heater or
 * its wall controller. From this screen the user is sent to claim, release, link, unlink,
 * configuration, support, fault-detail and firmware pages. Each refresh takes the device the BLE
 * service reports as connected and looks it up in the product list cached in Akavache under
 * "Products". Nearly all of the results are then copied into the bindable properties in one final
 * block. Commands and helpers share the base CanNavigate flag: each one clears it while it runs
 * and restores it in finally, so a repeated tap does nothing until the first run ends. Claim,
 * release and unlink write their results back into the cached list, then open a success page whose
 * forwarded parameters ask this page to reload from that cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using ConfigR.Common.Constants;
using ConfigR.Configuration;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Models;
using Plugin.BLE;
using Plugin.BLE.Abstractions.EventArgs;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// Bound to the control page. Every display property starts as null or false until
    /// OnNavigatedTo runs UpdateDisplay for the first time.
    /// </summary>
    public class ControlPageViewModel : BaseViewModel
    {
        private readonly APIService _apiService;
        private readonly BLEService _bleService;
        private readonly ContextMessages _dialogContext;
        private readonly DialogMessages _dialogMessages;
        private readonly ProductFaults _productFaults;
        private bool _allowedToUseLinks;
        private Appliance _appliance;
        private string _bleIdentifier;
        private string _claimImage;
        private string _claimSubtitle;
        private string _claimTitle;
        private string _gdid;
        private bool _isProductConnected;
        private bool _isWallControllerLinked;
        private bool _isWallControllerView;
        private string _linkedProductSubtitle;
        private string _linkedProductTitle;
        private string _model;
        private string _productConfigurationSubTitle;
        private ProductFault _productFault;
        private bool _productHasError;
        private string _productImage;
        private string _productName;
        private bool _showNewFirmware;
        private bool _showWallControllerSection;
        /// <summary>
        /// Backing field of the bindable ToolkitAppliance property. UnlinkProduct and
        /// ExecuteConnectCommand read this field directly instead of the property.
        /// </summary>
        private ToolkitAppliance _toolkitAppliance;
        /// <summary>
        /// Working copy that SetAppliance fills during UpdateDisplay. It is published to
        /// ToolkitAppliance only at the end of that refresh, and no other method reads or writes
        /// it.
        /// </summary>
        private ToolkitAppliance toolkitAppliance;

        /// <summary>
        /// Stores the injected services and wires each ICommand to its handler. None of the
        /// commands has a CanExecute, so the CanNavigate check inside each handler is the only
        /// thing that blocks overlapping runs.
        /// </summary>
        public ControlPageViewModel(INavigationService navigationService,
            IConfiguration configuration, ContextMessages dialogContext, DialogMessages dialogMessages,
            ProductFaults productFaults, BLEService bleService, APIService apiService) :
            base(navigationService)
        {
            _dialogContext = dialogContext;
            _dialogMessages = dialogMessages;
            _bleService = bleService;
            _apiService = apiService;
            _productFaults = productFaults;

            SeeAllProductsCommand = new Command(ExecuteSeeAllProductsCommand);
            AddProductCommand = new Command(ExecuteAddProductCommand);
            Environment = configuration.EnvironmentOverlay;
            // The environment overlay is shown unless the stored preference has been set to false,
            // because a missing key defaults to true.
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
            UnlinkProductCommand = new Command(ExecuteUnlinkProductCommand);
            LinkProductCommand = new Command(ExecuteLinkProductCommand);
            ToolkitApplianceSelectedCommand = new Command(ExecuteToolkitApplianceSelectedCommand);
            ProductConfigurationCommand = new Command(ExecuteProductConfigurationCommand);
            ClaimOwnershipCommand = new Command(ExecuteClaimOwnershipCommand);
            OpenProductInfoPopupCommand = new Command(ExecuteOpenProductInfoPopupCommand);
            SupportCommand = new Command(ExecuteSupportCommand);
            ErrorDetailsCommand = new Command(ExecuteErrorDetailsCommand);
            NewFirmwareCommand = new Command(ExecuteNewFirmwareCommand);
            ConnectCommand = new Command(ExecuteConnectCommand);
        }

        #region overrides

        /// <summary>
        /// Runs each time the page is shown. In order, it handles a forced unlink, a resumed unlink
        /// confirmation, a cache reload, the display refresh, a claim or release request and a
        /// firmware request. As an async void override it catches and logs every exception itself,
        /// so a step that throws skips all the steps after it.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Removing the handlers before adding them keeps exactly one subscription per
                // event when the page is shown repeatedly. Removing a handler that was never added
                // has no effect.
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceConnectedDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= Adapter_DeviceConnectedDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected += Adapter_DeviceConnectedDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost += Adapter_DeviceConnectedDisconnected;

                // When the wall controller connection is reported as unavailable, the unlink runs
                // with blnNeedConnection false. That skips the internet and Bluetooth checks and
                // goes straight to the API call.
                if (parameters.ContainsKey("wallcontrollerconnectionnotavailable"))
                {
                    var value = parameters.GetValue<bool>("wallcontrollerconnectionnotavailable");
                    if (value)
                    {
                       await UnlinkProduct(false);
                    }
                }

                // A selectedContextItem nested inside paramsToPassOn wins over a top-level one,
                // because it is read second and overwrites it.
                eDialogItems? selectedContextItem = null;

                if (parameters.ContainsKey("selectedContextItem"))
                    selectedContextItem = parameters.GetValue<eDialogItems>("selectedContextItem");

                if (parameters.ContainsKey("paramsToPassOn"))
                {
                    var paramsToPassOn = (INavigationParameters)parameters["paramsToPassOn"];
                    if (paramsToPassOn != null)
                    {
                        if (paramsToPassOn.ContainsKey("selectedContextItem"))
                            selectedContextItem = paramsToPassOn.GetValue<eDialogItems>("selectedContextItem");
                    }
                }

                // Resumes the unlink that was chosen from the context dialog. If the wall
                // controller is connected the unlink runs now. Otherwise the connect page is
                // opened again with the same item, so a later return carrying it can try again. A
                // null ToolkitAppliance or WallController throws here, and the outer catch logs
                // it.
                if (selectedContextItem != null &&
                    selectedContextItem == eDialogItems.UnlinkFromWallControllerConfirmation)
                {
                    if (_bleService.IsDeviceConnected(ToolkitAppliance?.WallController.ApplianceId))
                    {
                        await UnlinkProduct(true);
                    }
                    else
                    {
                        var wc = ToolkitAppliance.WallController;
                        await ExecuteConnect(wc, selectedContextItem);
                    }
                }

                // Replaces ToolkitAppliance with the cached entry that has the same HeaterId, as
                // the success pages request. It only runs when an appliance is already held,
                // because that appliance's HeaterId is the lookup key. A missing cache key becomes
                // an empty list through Catch, and FirstOrDefault then yields null.
                if (parameters.ContainsKey("loadFromCache") &&
                    parameters.GetValue<bool>("loadFromCache") == true && ToolkitAppliance != null)
                {
                    var appliances = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products")
                        .Catch(Observable.Return(new List<ToolkitAppliance>()));
                    ToolkitAppliance = appliances?
                        .FirstOrDefault(a => a.HeaterId == ToolkitAppliance.HeaterId);
                }

                // Refreshes all display properties from the connected device. The claim and
                // release steps below then act on the ToolkitAppliance this refresh has just
                // published.
                await UpdateDisplay();

                if (parameters.ContainsKey("selectedProducts"))
                {
                    var selectedProducts = parameters.GetValue<List<ToolkitAppliance>>("selectedProducts");

                    // The first product's Claimed flag decides the action for the whole list. An
                    // unclaimed first item claims every product, and a claimed one releases every
                    // product. An empty list throws on the index, and the outer catch logs it.
                    if (selectedProducts[0].Claimed == false)
                    {
                        await ClaimProduct(selectedProducts);
                    }
                    else
                    {
                        await ReleaseProduct(selectedProducts);
                    }
                }

                // The firmware dialog is only opened when no other action holds CanNavigate. The
                // finally restores the flag even when reading the parameter throws.
                if (parameters.ContainsKey("firmwareUpdate") && CanNavigate)
                {
                    try
                    {
                        var firmwareUpdateRequested = parameters.GetValue<bool>("firmwareUpdate");

                        if (firmwareUpdateRequested)
                            ExecuteNewFirmwareCommand(null);
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(ControlPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Removes the adapter handlers added in OnNavigatedTo, so Bluetooth disconnects no longer
        /// refresh this view model while its page is not shown.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceConnectedDisconnected;
            CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= Adapter_DeviceConnectedDisconnected;
        }

        /// <summary>
        /// Shared handler for DeviceDisconnected and DeviceConnectionLost. It re-runs UpdateDisplay
        /// so the view matches whatever device the BLE service now reports. As an async void event
        /// handler it has to catch its own exceptions.
        /// </summary>
        private async void Adapter_DeviceConnectedDisconnected(object sender, DeviceEventArgs e)
        {
            try
            {
                await UpdateDisplay();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Adapter_DeviceConnectedDisconnected),
                    typeof(ControlPageViewModel).ToString());
            }
        }

        #endregion

        #region commands

        #region public commands

        /// <summary>
        /// Each command is created once in the constructor and wraps one of the Execute handlers
        /// below.
        /// </summary>
        public ICommand AddProductCommand { get; set; }
        public ICommand SeeAllProductsCommand { get; set; }
        public ICommand ToolkitApplianceSelectedCommand { get; set; }
        public ICommand UnlinkProductCommand { get; set; }
        public ICommand LinkProductCommand { get; set; }
        public ICommand ProductConfigurationCommand { get; set; }
        public ICommand ClaimOwnershipCommand { get; set; }
        public ICommand OpenProductInfoPopupCommand { get; set; }
        public ICommand SupportCommand { get; set; }
        public ICommand ErrorDetailsCommand { get; set; }
        public ICommand NewFirmwareCommand { get; set; }
        public ICommand ConnectCommand { get; set; }

        #endregion

        #region public properties

        /// <summary>
        /// The heater and wall controller pairing the page works on. It is set by UpdateDisplay and
        /// by the cache reload in OnNavigatedTo. The claim, unlink, link, configuration, fault and
        /// info commands read it.
        /// </summary>
        public ToolkitAppliance ToolkitAppliance
        {
            get => _toolkitAppliance;
            set => SetProperty(ref _toolkitAppliance, value);
        }

        /// <summary>
        /// The side of the pairing that is actually connected: the Heater or the WallController of
        /// the matched ToolkitAppliance. SetAppliance sets it to null when the connected device
        /// matches no cached product.
        /// </summary>
        public Appliance Appliance
        {
            get => _appliance;
            set => SetProperty(ref _appliance, value);
        }

        public string ClaimTitle
        {
            get => _claimTitle;
            set => SetProperty(ref _claimTitle, value);
        }

        public string ClaimSubtitle
        {
            get => _claimSubtitle;
            set => SetProperty(ref _claimSubtitle, value);
        }

        public string ClaimImage
        {
            get => _claimImage;
            set => SetProperty(ref _claimImage, value);
        }

        public string Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public string Gdid
        {
            get => _gdid;
            set => SetProperty(ref _gdid, value);
        }

        public string BleIdentifier
        {
            get => _bleIdentifier;
            set => SetProperty(ref _bleIdentifier, value);
        }

        /// <summary>
        /// True when the connected device is the wall controller. Commands use it to choose between
        /// WallController and Heater, and UnlinkProduct uses it to word the success texts.
        /// </summary>
        public bool IsWallControllerView
        {
            get => _isWallControllerView;
            set => SetProperty(ref _isWallControllerView, value);
        }

        public bool AllowedToUseLinks
        {
            get => _allowedToUseLinks;
            set => SetProperty(ref _allowedToUseLinks, value);
        }

        public string LinkedProductSubtitle
        {
            get => _linkedProductSubtitle;
            set => SetProperty(ref _linkedProductSubtitle, value);
        }

        public string LinkedProductTitle
        {
            get => _linkedProductTitle;
            set => SetProperty(ref _linkedProductTitle, value);
        }

        /// <summary>
        /// Copied from LinkedToWallController during UpdateDisplay, whichever side is connected.
        /// ExecuteToolkitApplianceSelectedCommand does nothing while it is false.
        /// </summary>
        public bool IsWallControllerLinked
        {
            get => _isWallControllerLinked;
            set => SetProperty(ref _isWallControllerLinked, value);
        }

        public string ProductImage
        {
            get => _productImage;
            set => SetProperty(ref _productImage, value);
        }

        public string ProductName
        {
            get => _productName;
            set => SetProperty(ref _productName, value);
        }

        public bool IsProductConnected
        {
            get => _isProductConnected;
            set => SetProperty(ref _isProductConnected, value);
        }

        public bool ProductHasError
        {
            get => _productHasError;
            set => SetProperty(ref _productHasError, value);
        }

        /// <summary>
        /// Null when no known fault was found. ExecuteErrorDetailsCommand does nothing in that
        /// case.
        /// </summary>
        public ProductFault ProductFault
        {
            get => _productFault;
            set => SetProperty(ref _productFault, value);
        }

        /// <summary>
        /// Unlike most display properties, this one and ProductConfigurationSubTitle are set
        /// directly inside UpdateDisplay and only when an appliance was matched. Otherwise they
        /// keep their last values.
        /// </summary>
        public bool ShowWallControllerSection
        {
            get => _showWallControllerSection;
            set => SetProperty(ref _showWallControllerSection, value);
        }

        public string ProductConfigurationSubTitle
        {
            get => _productConfigurationSubTitle;
            set => SetProperty(ref _productConfigurationSubTitle, value);
        }

        public bool ShowNewFirmware
        {
            get => _showNewFirmware;
            set => SetProperty(ref _showNewFirmware, value);
        }

        #endregion

        #region public functions

        /// <summary>
        /// Switches to the products tab of the tabbed host instead of pushing a new page.
        /// </summary>
        private async void ExecuteSeeAllProductsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.SelectTabAsync("ProductsPage");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSeeAllProductsCommand),
                        typeof(ControlPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Starts the add-product flow. When the BLE service reports a connected device, the user
        /// first gets a disconnect confirmation instead of direct navigation.
        /// </summary>
        private async void ExecuteAddProductCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent($"User has pressed the add product button", "ExecuteAddProductCommand",
                        "ControlPageViewModel");

                    if (_bleService.GetConnectedDevice() != null)
                    {
                        var commonDialogConfig = new CommonDialogConfig(
                            LanguageResources.AddingAProductDisconnectTitle,
                            LanguageResources.AddingAProductDisconnectDetail,
                            "", nameof(ExecuteAddProductCommand));

                        var buttons = new List<MobileControls.Model.ControlModels.DialogButton>();
                        buttons.Add(new MobileControls.Model.ControlModels.DialogButton()
                            {ButtonText = LanguageResources.Cancel});
                        // The dialog is set not to close on its own. So the Disconnect action
                        // first disconnects, then closes the dialog with GoBackAsync, and only
                        // after that starts the add flow.
                        buttons.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.Disconnect,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                await _bleService.DisconnectFromDevice();
                                await NavigationService.GoBackAsync();
                                await NavigateToAddProduct();
                            }
                        });

                        commonDialogConfig.CloseAutomaticallyWhenPressingButtons = false;
                        commonDialogConfig.Buttons = buttons;

                        var commonDialogParam = new NavigationParameters();
                        commonDialogParam.Add("commonDialogConfig", commonDialogConfig);

                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                    }
                    else
                    {
                        await NavigateToAddProduct();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteAddProductCommand), typeof(ControlPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Shows the before-starting info cards only the first time for each user, using a
        /// preference key that includes the current user ID. That key is set to false once the
        /// navigation call returns, and later calls go straight to the scan page. If NavigateAsync
        /// throws, Preferences.Set is skipped and the cards are offered again next time.
        /// </summary>
        private async Task NavigateToAddProduct()
        {
            try
            {
                if (Preferences.Get($"ShowApplianceInfoCards{App.CurrentUserId}", true))
                {
                    var param = new NavigationParameters
                    {
                        {"cardsList", InfoCardLists.AddProductCards},
                        {"pageTitle", LanguageResources.BeforeStarting}
                    };
                    // The two-segment URI pushes the scan page and then the info cards on top of
                    // it in one call, so the scan page sits beneath the cards.
                    await NavigationService.NavigateAsync("AddProductScanPage/InfoCardPage", param);
                    Preferences.Set($"ShowApplianceInfoCards{App.CurrentUserId}", false);
                }
                else
                {
                    await NavigationService.NavigateAsync("AddProductScanPage");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(NavigateToAddProduct), typeof(ControlPageViewModel).ToString());
            }
        }

        /// <summary>
        /// A claimed product gets a context dialog with release and transfer options. An unclaimed
        /// product goes straight to the claim verification dialog. OnNavigatedTo later handles a
        /// selectedProducts parameter by calling ClaimProduct or ReleaseProduct. A null
        /// ToolkitAppliance throws, and the catch logs it.
        /// </summary>
        private async void ExecuteClaimOwnershipCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var items = new ObservableCollection<MobileControls.Model.ControlModels.ContextDialogItem>();
                    var config = new MobileControls.Model.ControlModels.ContextDialogConfig();
                    config.ShowLines = false;

                    if (ToolkitAppliance.Claimed)
                    {
                        Logger.LogEvent($"User selected the release ownership button.  ApplianceId: {Appliance?.ApplianceId}", nameof(ExecuteClaimOwnershipCommand), typeof(ControlPageViewModel).ToString());
                        
                        // Both context items share this parameter set, so release and transfer
                        // receive the same single-item list, the ReleaseProduct mode and the
                        // source page name.
                        var param = new NavigationParameters
                        {
                            {"selectedProducts", new List<ToolkitAppliance> {ToolkitAppliance}},
                            {"mode", eMode.ReleaseProduct},
                            {"heaterId", ToolkitAppliance.HeaterId},
                            {"toolkitAppliance", ToolkitAppliance},
                            {"fromPage", "ControlPageViewModel" }
                        };

                        items.Add(new MobileControls.Model.ControlModels.ContextDialogItem()
                        {
                            Text = LanguageResources.ReleaseProduct,
                            Action = async () => { await NavigationService.NavigateAsync("DialogContextVerify", param); },
                            Icon = "ic_release"
                        });
                        items.Add(new MobileControls.Model.ControlModels.ContextDialogItem()
                        {
                            Text = LanguageResources.TransferOwnership,
                            Action = async () =>
                            {
                                await NavigationService.NavigateAsync("TransferOwnershipPage", param);
                            },
                            Icon = "ic_transfer"
                        });

                        config.ContextItems = items;

                        var contextParam = new NavigationParameters();
                        contextParam.Add("config", config);
                        await NavigationService.NavigateAsync("CommonContextDialog", contextParam);
                    }
                    else
                    {
                        Logger.LogEvent($"User selected the claim ownership button.  ApplianceId: {Appliance?.ApplianceId}", nameof(ExecuteClaimOwnershipCommand), typeof(ControlPageViewModel).ToString());
                        
                        var param = new NavigationParameters
                        {
                            {"selectedProducts", new List<ToolkitAppliance> {ToolkitAppliance}},
                            {"mode", eMode.ClaimProduct},
                        };

                        await NavigationService.NavigateAsync("DialogContextVerify", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteClaimOwnershipCommand), typeof(ControlPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Claims every listed product through the API, copies the change into the cached product
        /// list and the current ToolkitAppliance, then shows a success page. Without internet it
        /// shows a message and returns. An empty list or a false API result throws into
        /// HandleError. The loading overlay is removed when the using block exits, on every path.
        /// </summary>
        private async Task ClaimProduct(List<ToolkitAppliance> selectedProducts)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.NoInternet, true);
                        return;
                    }

                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true,
                        Acr.UserDialogs.MaskType.Black))
                    {
                        if (!selectedProducts.Any())
                            throw new Exception($"selectedProducts does not contain any appliances");

                        var heaterIds = selectedProducts.Select(x => x.HeaterId).ToList();

                        Logger.LogEvent($"Calling API to claim ownership. Appliance IDs {string.Join(",", heaterIds)}", nameof(ExecuteClaimOwnershipCommand), "ControlPageViewModel");

                        var apiResult = await _apiService.ClaimProduct(heaterIds);

                        if (apiResult == false)
                            throw new Exception($"apiResult came back from api as false");

                        Logger.LogEvent($"API returned successfully. Appliance IDs claimed {string.Join(",", heaterIds)}", nameof(ExecuteClaimOwnershipCommand), "ControlPageViewModel");

                        // The cache is read after the API call succeeds. If the key is missing,
                        // Catch gives an empty list, nothing gets marked, and an empty list is
                        // stored back under "Products".
                        var productsInCache = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products")
                            .Catch(Observable.Return(new List<ToolkitAppliance>()));

                        // Only IDs already present in the cache are updated. IDs with no cached
                        // entry are ignored, not added.
                        foreach (var heaterId in heaterIds)
                        {
                            var tap = productsInCache.FirstOrDefault(a => a.HeaterId == heaterId);
                            if (tap != null)
                            {
                                tap.Claimed = true;
                            }
                        }

                        await BlobCache.LocalMachine.InsertObject($"Products", productsInCache);

                        // The cached entries are freshly deserialized objects, so the instance
                        // held in ToolkitAppliance has to be updated separately.
                        ToolkitAppliance.Claimed = true;
                        // The nested paramsToPassOn carries loadFromCache. When OnNavigatedTo
                        // receives it, it reloads ToolkitAppliance from the cache just written.
                        var param = new NavigationParameters
                        {
                            {"pageTitle", LanguageResources.ProductClaimed},
                            {"subtitle", selectedProducts[0].HeaterFriendlyName},
                            {"body", LanguageResources.WasClaimedSuccessfully},
                            {"buttonText", LanguageResources.OKUppercase},
                            {"image", "gr_productname"},
                            {"paramsToPassOn", new NavigationParameters
                                {
                                    {"loadFromCache", true}
                                }
                            }
                        };

                        await NavigationService.NavigateAsync("SuccessPage", param);
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(ClaimProduct), typeof(ProductDetailsPageViewModel).ToString(),
                        _dialogMessages.ClaimProduct_ErrorOccurredClaimingProduct);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Mirror of ClaimProduct that releases the products through the API and sets Claimed to
        /// false in the cache and on ToolkitAppliance. The internet, empty-list, API-result and
        /// overlay rules are the same.
        /// </summary>
        private async Task ReleaseProduct(List<ToolkitAppliance> selectedProducts)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.NoInternet, true);
                        return;
                    }

                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true,
                        Acr.UserDialogs.MaskType.Black))
                    {
                        if (!selectedProducts.Any())
                            throw new Exception($"selectedProducts does not contain any appliances");

                        // The ID list is built here with a loop; ClaimProduct builds the same list
                        // with Select.
                        var heaterIds = new List<string>();
                        foreach (var selectedProduct in selectedProducts)
                        {
                            heaterIds.Add(selectedProduct.HeaterId);
                        }

                        Logger.LogEvent($"Calling API to release ownership. Appliance IDs {string.Join(",", heaterIds)}", nameof(ReleaseProduct), "ControlPageViewModel");

                        var apiResult = await _apiService.ReleaseProduct(heaterIds);

                        if (apiResult == false)
                            throw new Exception($"apiResult came back from api as false");

                        Logger.LogEvent($"API returned successfully. Appliance IDs released {string.Join(",", heaterIds)}", nameof(ReleaseProduct), "ControlPageViewModel");

                        var productsInCache = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products")
                            .Catch(Observable.Return(new List<ToolkitAppliance>()));

                        foreach (var heaterId in heaterIds)
                        {
                            var tap = productsInCache.FirstOrDefault(a => a.HeaterId == heaterId);
                            if (tap != null)
                            {
                                tap.Claimed = false;
                            }
                        }

                        await BlobCache.LocalMachine.InsertObject($"Products", productsInCache);

                        ToolkitAppliance.Claimed = false;
                        var param = new NavigationParameters
                        {
                            {"pageTitle", LanguageResources.ProductReleased},
                            {"subtitle", selectedProducts[0].HeaterFriendlyName},
                            {"body", LanguageResources.WasReleasedSuccessfully},
                            {"image", "gr_productname"},
                            {"buttonText", LanguageResources.OKUppercase},
                            {"paramsToPassOn", new NavigationParameters
                                {
                                    {"loadFromCache", true}
                                }
                            }
                        };

                        await NavigationService.NavigateAsync("SuccessPage", param);
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(ReleaseProduct), typeof(ProductDetailsPageViewModel).ToString(),
                        _dialogMessages.ReleaseProduct_ErrorOccurredReleasingProduct);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Offers a single unlink item. Its action unlinks at once when the wall controller is
        /// already connected. Otherwise it opens the connect page carrying
        /// UnlinkFromWallControllerConfirmation, which OnNavigatedTo uses to resume the unlink when
        /// that item comes back in paramsToPassOn.
        /// </summary>
        private async void ExecuteUnlinkProductCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent(
                        $"User has pressed the unlink product button - showing product context.  Appliance Id (heaterId): {ToolkitAppliance?.HeaterId}",
                        nameof(ExecuteUnlinkProductCommand), "ControlPageViewModel");

                    var config = new MobileControls.Model.ControlModels.ContextDialogConfig();
                    config.ShowLines = false;
                    config.Title = LanguageResources.DoYouWantToUnlinkThisProduct;
                    config.TitleColor = Color.FromHex("#D62945");

                    var items = new ObservableCollection<MobileControls.Model.ControlModels.ContextDialogItem>();
                    items.Add(new MobileControls.Model.ControlModels.ContextDialogItem()
                    {
                        Text = LanguageResources.UnlinkFromWallController,
                        Action = async () =>
                        {
                            if (_bleService.IsDeviceConnected(ToolkitAppliance?.WallController?.ApplianceId))
                            {
                                await UnlinkProduct(true);
                            }
                            else
                            {
                                var wc = ToolkitAppliance.WallController;
                                await ExecuteConnect(wc, eDialogItems.UnlinkFromWallControllerConfirmation);
                            }
                        },
                        Icon = "ic_link_off"
                    });

                    config.ContextItems = items;

                    var contextParam = new NavigationParameters();
                    contextParam.Add("config", config);
                    await NavigationService.NavigateAsync("CommonContextDialog", contextParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteUnlinkProductCommand), typeof(ControlPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Unlinks the heater from its wall controller through the API, then replaces the cached
        /// entry with the appliance the API returns. When blnNeedConnection is true it needs
        /// internet, disconnects a connected heater, and opens the connect page and returns without
        /// calling the API if the wall controller is not connected. When it is false, all of those
        /// checks are skipped.
        /// </summary>
        private async Task UnlinkProduct(bool blnNeedConnection)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (blnNeedConnection)
                    {
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            await ShowSimpleDialogMessage(_dialogMessages.NoInternet, true);
                            return;
                        }

                        if (_bleService.IsDeviceConnected(_toolkitAppliance.HeaterId))
                        {
                            await _bleService.DisconnectFromDevice();
                        }

                        if (!_bleService.IsDeviceConnected(_toolkitAppliance.WallControllerId))
                        {
                            var wc = ToolkitAppliance.WallController;
                            // Unlike the context-dialog path, no dialog item is forwarded to the
                            // connect page here.
                            await ExecuteConnect(wc);
                            return;
                        }
                    }

                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true,
                        Acr.UserDialogs.MaskType.Black))
                    {
                        Logger.LogEvent($"Calling API to unlink products.  Appliance Id (heaterId): {ToolkitAppliance?.HeaterId}", "UnlinkProduct", "ControlPageViewModel");

                        var appliance = await _apiService.UnlinkProduct(ToolkitAppliance.HeaterId);

                        var productsInCache = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products")
                            .Catch(Observable.Return(new List<ToolkitAppliance>()));

                        // If no cached entry has this HeaterId, FirstOrDefault gives null, Remove
                        // removes nothing and the API result is simply added. An existing entry is
                        // swapped for the new one, which moves it to the end of the list.
                        productsInCache.Remove(productsInCache.FirstOrDefault(a => a.HeaterId == ToolkitAppliance.HeaterId));
                        productsInCache.Add(appliance);

                        await BlobCache.LocalMachine.InsertObject($"Products", productsInCache);

                        // The texts depend on the side being viewed. From the wall controller, the
                        // subtitle names the heater and the body names the wall controller. From
                        // the heater it is the other way round.
                        var param = new NavigationParameters
                        {
                            {"pageTitle", LanguageResources.ProductsUnlinked},
                            {"subtitle", IsWallControllerView? ToolkitAppliance.HeaterFriendlyName: ToolkitAppliance.WallControllerFriendlyName},
                            {
                                "body",
                                string.Format(LanguageResources.WasSuccessfullyUnlinkedFrom,
                                    IsWallControllerView
                                        ? ToolkitAppliance.WallControllerFriendlyName
                                        : ToolkitAppliance.HeaterFriendlyName)
                            },
                            {"buttonText", LanguageResources.OKUppercase},
                            {"paramsToPassOn", new NavigationParameters
                                {
                                    {"loadFromCache", true}
                                }
                            }
                        };

                        // After an unlink that needed a connection, a wall controller connection
                        // made in the wall controller view is closed before the success page
                        // opens.
                        if (blnNeedConnection)
                        {
                            if (IsWallControllerView && _bleService.IsDeviceConnected(ToolkitAppliance.WallController
                                    .ApplianceId))
                            {
                                await _bleService.DisconnectFromDevice();
                            }
                        }

                        await NavigationService.NavigateAsync("SuccessPage", param);
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(UnlinkProduct), typeof(ControlPageViewModel).ToString(),
                        _dialogMessages.UnlinkProduct_ErrorOccurredUnlinkingProduct);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Always shows the disconnect confirmation before linking, whether or not a device is
        /// connected. Only its Disconnect button continues to NavigateToLinkProduct.
        /// </summary>
        private async void ExecuteLinkProductCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var commonDialogConfig = new CommonDialogConfig(LanguageResources.LinkingAWallControllerDisconnectTitle,
                        LanguageResources.LinkingAWallControllerDisconnectDetail,
                        "", nameof(ExecuteLinkProductCommand));

                    var buttons = new List<MobileControls.Model.ControlModels.DialogButton>();
                    buttons.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {ButtonText = LanguageResources.Cancel});
                    buttons.Add(new MobileControls.Model.ControlModels.DialogButton()
                    {
                        ButtonText = LanguageResources.Disconnect,
                        IsBold = true,
                        TextColor = Color.FromHex("#0098D6"),
                        ButtonAction = async () =>
                        {
                            if (CanNavigate)
                            {
                                try
                                {
                                    // Keeping CanNavigate false here blocks other commands while
                                    // the device disconnects and the dialog closes.
                                    CanNavigate = false;
                                    await _bleService.DisconnectFromDevice();
                                    await NavigationService.GoBackAsync();
                                    // NavigateToLinkProduct checks CanNavigate itself.
                                    CanNavigate = true;
                                    await NavigateToLinkProduct();
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }
                        }
                    });

                    commonDialogConfig.CloseAutomaticallyWhenPressingButtons = false;
                    commonDialogConfig.Buttons = buttons;

                    var commonDialogParam = new NavigationParameters();
                    commonDialogParam.Add("commonDialogConfig", commonDialogConfig);

                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteLinkProductCommand), typeof(ControlPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Reuses the scan page in its AddWallControllerToProduct mode and passes the current
        /// ToolkitAppliance as applianceDetails.
        /// </summary>
        private async Task NavigateToLinkProduct()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        {"productVerifyPageMode", EProductVerifyPageMode.AddWallControllerToProduct},
                        {"applianceDetails", ToolkitAppliance}
                    };
            
                    await NavigationService.NavigateAsync("AddProductScanPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(NavigateToLinkProduct), typeof(ControlPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the details page for the other half of a linked pair. Because isWallControllerView
        /// is inverted, a heater view opens the wall controller's details and the reverse. Links
        /// are turned off on that page.
        /// </summary>
        private async void ExecuteToolkitApplianceSelectedCommand(object obj)
        {
            if (CanNavigate && IsWallControllerLinked)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        {"selectedToolkitAppliance", ToolkitAppliance},
                        {"isWallControllerView", !IsWallControllerView},
                        {"allowedToUseLinks", false}
                    };

                    await NavigationService.NavigateAsync("ProductDetailsPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteToolkitApplianceSelectedCommand),
                        typeof(ControlPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Reads the heater's current settings over Bluetooth and opens the configuration page with
        /// them wrapped in a temporary profile. It always uses the Heater side, even when the wall
        /// controller view is shown.
        /// </summary>
        private async void ExecuteProductConfigurationCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent(
                        $"User has pressed the product configuration button - reading params.  Appliance Id (heaterId): {ToolkitAppliance?.HeaterId}",
                        nameof(ExecuteProductConfigurationCommand), "ControlPageViewModel");
                    
                    using (_dialogs.Loading(LanguageResources.ReadingPleaseWait, null, null, true,
                        Acr.UserDialogs.MaskType.None))
                    {
                        // Only the profile parameters, plus the one parameter whose ID equals this
                        // fixed identifier, are read from the device.
                        var readParams = ToolkitAppliance.Heater.ProductModelBluetoothParams
                            .Where(x => x.IsProfileParam == true || x.BluetoothParamId == "0000000A-0000-1000-8000-00805F9B34FB")
                            .ToList();

                        ReadWriteBluetoothParamsResult
                            readBluetoothParamsResult = await _bleService.ReadBluetoothParameters(readParams);

                        // The profile is built locally from the values just read and is passed
                        // with isServerProfile false.
                        var tempProfile = new ToolkitProfile
                        {
                            ProductModelId = ToolkitAppliance.Heater.ApplianceModelId,
                            ProductTypeName = ToolkitAppliance.Heater.ApplianceType,
                            ToolkitProfileParams = readBluetoothParamsResult.BluetoothParameters
                        };

                        var param = new NavigationParameters
                        {
                            {"selectedProfile", tempProfile},
                            {"isServerProfile", false},
                            {"appliance", ToolkitAppliance.Heater}, 
                            { "toolkitAppliance", ToolkitAppliance }
                        };

                        await NavigationService.NavigateAsync("ProductConfigurationPage", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteProductConfigurationCommand),
                        typeof(ControlPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the fault details for whichever side is shown. With no ProductFault it navigates
        /// nowhere but still clears and restores CanNavigate.
        /// </summary>
        private async void ExecuteErrorDetailsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (ProductFault != null)
                    {
                        var appliance = IsWallControllerView ? ToolkitAppliance.WallController : ToolkitAppliance.Heater;

                        Logger.LogEvent(
                            $"User has pressed the product fault link.  Showing details of error.  Appliance Id: {appliance.ApplianceId}.  Fault: {ProductFault?.Id}",
                            nameof(ExecuteErrorDetailsCommand), "ControlPageViewModel");
                        
                        var param = new NavigationParameters
                        {
                            {"appliance", appliance },
                            {"productFault", ProductFault}
                        };

                        await NavigationService.NavigateAsync("ErrorDetailsPage", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteErrorDetailsCommand),
                        typeof(ControlPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Tries to read the software version over Bluetooth before opening the info popup. Thanks
        /// to the inner try, a read failure is only logged and the popup still opens with an empty
        /// version. A result without a SwVersionParameter gives null.
        /// </summary>
        private async void ExecuteOpenProductInfoPopupCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var appliance = IsWallControllerView ? ToolkitAppliance.WallController : ToolkitAppliance.Heater;

                    string swVersion = string.Empty;

                    try
                    {
                        Logger.LogEvent("User has pressed the product info link.  Appliance Id: " +
                                        appliance.ApplianceId + ".",
                            nameof(ExecuteToolkitApplianceSelectedCommand), "ControlPageViewModel");

                        using (_dialogs.Loading(LanguageResources.ReadingPleaseWait, null, null, true,
                            Acr.UserDialogs.MaskType.None))
                        {
                            var swVersionResult =
                                await _bleService.ReadBluetoothParameters(new List<BluetoothParameter>
                                    {new SwVersionParameter()});

                            var swVersionParameter =
                                swVersionResult.BluetoothParameters.OfType<SwVersionParameter>().FirstOrDefault();
                            swVersion = swVersionParameter?.SwSummary;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogEvent("Could not load sw version from device. Appliance Id: " +
                                        appliance.ApplianceId + ". Ex: " + ex.Message,
                            nameof(ExecuteToolkitApplianceSelectedCommand),
                            typeof(ControlPageViewModel).ToString());
                    }

                    var param = new NavigationParameters
                    {
                        {"appliance", IsWallControllerView? ToolkitAppliance.WallController: ToolkitAppliance.Heater},
                        {"heaterId", ToolkitAppliance.HeaterId},
                        {"swVersion", swVersion}
                    };

                    await NavigationService.NavigateAsync("DialogProductInfo", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteToolkitApplianceSelectedCommand),
                        typeof(ControlPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Passes Appliance, the connected side. If Appliance is null, building the log text throws
        /// and the catch logs it, so nothing is navigated to.
        /// </summary>
        private async void ExecuteSupportCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        {"appliance", Appliance}
                    };

                    Logger.LogEvent("User has pressed the product support link. Appliance Id: " + Appliance.ApplianceId,
                        nameof(ExecuteSupportCommand), "ControlPageViewModel");

                    await NavigationService.NavigateAsync("SupportPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSupportCommand), typeof(ControlPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Looks up the connected device's ApplianceId in the cached product list, first as a
        /// HeaterId and then as a WallControllerId. A heater match sets Appliance to the Heater and
        /// a wall controller match sets it to the WallController. With no match, toolkitAppliance
        /// stays null and Appliance becomes null. connectedDevice must not be null.
        /// </summary>
        private async Task SetAppliance(BleDevice connectedDevice)
        {
            var appliances = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products")
                .Catch(Observable.Return(new List<ToolkitAppliance>()));
            toolkitAppliance = appliances?
                .FirstOrDefault(x => x.HeaterId == connectedDevice.ApplianceId);

            if (toolkitAppliance == null)
            {
                toolkitAppliance = appliances?
                    .FirstOrDefault(x => x.WallControllerId == connectedDevice.ApplianceId);
                if (toolkitAppliance != null)
                {
                    Appliance = toolkitAppliance.WallController;
                }
                else
                {
                    Appliance = null;
                }
            }
            else
            {
                Appliance = toolkitAppliance.Heater;
            }
        }

        /// <summary>
        /// Builds every display value in locals, starting from empty strings, false and null, and
        /// assigns the bindable properties together at the end. Without a connected device,
        /// SetAppliance is not called, so toolkitAppliance and Appliance keep their previous values
        /// and are published again unchanged. The other values go back to their defaults.
        /// </summary>
        private async Task UpdateDisplay()
        {
            var isProductConnected = false;
            var isWallControllerLinked = false;
            var claimTitle = string.Empty;
            var claimSubtitle = string.Empty;
            var claimImage = string.Empty;
            var productName = string.Empty;
            var model = string.Empty;
            var gdid = string.Empty;
            var bleIdentifier = string.Empty;
            var linkedProductTitle = string.Empty;
            var linkedProductSubtitle = string.Empty;
            var productImage = string.Empty;
            var productHasError = false;
            ProductFault productFault = null;
            var isStorageHeater = false;
            var showNewFirmware = false;

            var connectedDevice = _bleService.GetConnectedDevice();
            if (connectedDevice != null)
            {
                await SetAppliance(connectedDevice);

                if (Appliance != null)
                {
                    isProductConnected = true;
                    // Taken from the pairing, not from the connected side, so the value is the
                    // same whichever device of the pair is connected.
                    isWallControllerLinked = toolkitAppliance.LinkedToWallController;
                    isStorageHeater = Appliance.IsStorageHeater;

                    claimTitle = toolkitAppliance.Claimed ? LanguageResources.ReleaseOwnership :LanguageResources.ClaimOwnership;
                    claimSubtitle = toolkitAppliance.Claimed ? LanguageResources.ReleaseYourselfAsProductOwner :LanguageResources.SetYourselfAsProductOwner;
                    claimImage = toolkitAppliance.Claimed ? "ic_release" :"ic_claim";
                    productName = Appliance.FriendlyName?.Trim();
                    model = Appliance.ApplianceModel;
                    gdid = Appliance.ApplianceId;
                    bleIdentifier = Appliance.BleIdentifier;

                    productImage = Appliance.ConnectedToProductImage;
                    linkedProductTitle = Appliance.IsWallController
                        ? toolkitAppliance.HeaterFriendlyName
                        : LanguageResources.WallController;
                    // From a wall controller the subtitle describes the heater: for example,
                    // heater model M1 with HeaterId 42 gives "M1 - GDID 42", using the localized
                    // GDID label. From a linked heater it describes the wall controller in the
                    // same form. From an unlinked heater it is the no-wall-controller text.
                    linkedProductSubtitle =
                        Appliance.IsWallController
                            ? $"{toolkitAppliance.Heater.ApplianceModel} - {LanguageResources.GDID} {toolkitAppliance.HeaterId}"
                            : isWallControllerLinked
                                ? $"{toolkitAppliance.WallControllerFriendlyName} - {LanguageResources.GDID} {toolkitAppliance.WallControllerId}"
                                : LinkedProductSubtitle = LanguageResources.NoWallControllerLinked;

                    ShowWallControllerSection = !isStorageHeater;
                    ProductConfigurationSubTitle = isStorageHeater
                        ? LanguageResources.ModesAndTemperature
                        : LanguageResources.ModesTemperatureAndLockSystem;
                    // Firmware availability comes from the cached appliance details, not from a
                    // read of the device.
                    showNewFirmware = Appliance.FirmwareDetails.HasNewFirmware;

                    try
                    {
                        // A fault code other than FAULT_CODE_NO_ERROR counts as an error only if
                        // it appears in the known fault list. An unlisted code leaves
                        // productHasError false and productFault null. A status check that throws
                        // is treated as an error and shown as Fault_Unknown.
                        var errorStatus = await _bleService.CheckErrorStatus(Appliance);
                        if (errorStatus != null && errorStatus.FaultCode != EFaultCodeIds.FAULT_CODE_NO_ERROR)
                        {
                            productFault = _productFaults.AllProductFaults.FirstOrDefault(x => x.Id == errorStatus.FaultCode);
                            productHasError = productFault != null;
                        }
                        else
                        {
                            productHasError = false;
                        }
                    }
                    catch(Exception ex)
                    {
                        Logger.LogEvent("Could not determine if product has error. Appliance Id: " + connectedDevice.ApplianceId + " Ex: " + ex.Message, nameof(UpdateDisplay), typeof(ControlPageViewModel).ToString());
                        productFault = _productFaults.Fault_Unknown;
                        productHasError = true;
                    }
                }
            }

            // Most properties are assigned only here, after every await has finished, so an
            // exception earlier in the method leaves them as they were.
            ToolkitAppliance = toolkitAppliance;
            // Appliance is not reset when no device is connected, so without a connection this
            // value reflects the last side that was matched.
            IsWallControllerView = Appliance?.IsWallController ?? false;
            IsProductConnected = isProductConnected;
            IsWallControllerLinked = isWallControllerLinked;
            ClaimTitle = claimTitle;
            ClaimSubtitle = claimSubtitle;
            ClaimImage = claimImage;
            ProductName = productName;
            Model = model;
            Gdid = gdid;
            ProductImage = productImage;
            BleIdentifier = bleIdentifier;
            LinkedProductTitle = linkedProductTitle;
            LinkedProductSubtitle = linkedProductSubtitle;
            ProductHasError = productHasError;
            ProductFault = productFault;
            ShowNewFirmware = showNewFirmware;
        }

        /// <summary>
        /// Opens the firmware update dialog for the connected side. OnNavigatedTo also calls this
        /// handler directly when a firmwareUpdate flag arrives. CanNavigate is cleared inside the
        /// try here, unlike in the other handlers, but with the same effect.
        /// </summary>
        private async void ExecuteNewFirmwareCommand(object obj)
        {
            if (CanNavigate)
            {
                try
                {
                    CanNavigate = false;
                    var param = new NavigationParameters()
                    {
                        {"appliance", Appliance}
                    };

                    Logger.LogEvent("User has pressed the new firmware button. Appliance Id: " + Appliance?.ApplianceId,
                        nameof(ExecuteNewFirmwareCommand), typeof(ControlPageViewModel).ToString());
                    
                    await NavigationService.NavigateAsync("DialogUpdateFirmware", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNewFirmwareCommand), $"{this.GetType().Name}");

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #region private functions

        /// <summary>
        /// Opens the Bluetooth connect page for the given appliance. The optional dialog item
        /// travels inside paramsToPassOn, which is where OnNavigatedTo looks for it, and null means
        /// no follow-up action. Exceptions are logged and not rethrown, so callers continue after a
        /// failed navigation.
        /// </summary>
        private async Task ExecuteConnect(Appliance appliance, eDialogItems? dialogItem = null)
        {
            try
            {
                var param = new NavigationParameters
                {
                    {"appliance", appliance},
                    {
                        "paramsToPassOn",
                        new NavigationParameters
                        {
                            {"selectedContextItem", dialogItem}
                        }
                    }
                };

                await NavigationService.NavigateAsync("AddProductBLEPage", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteConnectCommand),
                    typeof(ProductDetailsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// With no connected device it connects straight to the side being viewed, using
        /// _toolkitAppliance. Otherwise it shows a confirmation built the same way as in
        /// ExecuteAddProductCommand, whose Disconnect button disconnects, closes the dialog and
        /// then calls NavigateToAddProduct.
        /// </summary>
        private async void ExecuteConnectCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (_bleService.GetConnectedDevice() == null)
                    {
                        await ExecuteConnect(IsWallControllerView
                            ? _toolkitAppliance.WallController
                            : _toolkitAppliance.Heater);
                    }
                    else
                    {
                        var commonDialogConfig = new CommonDialogConfig(
                            LanguageResources.ConnectToProductDisconnectTitle,
                            LanguageResources.ConnectToProductDisconnectDetail,
                            "", nameof(ExecuteConnectCommand));

                        var buttons = new List<MobileControls.Model.ControlModels.DialogButton>();
                        buttons.Add(new MobileControls.Model.ControlModels.DialogButton()
                            {ButtonText = LanguageResources.Cancel});
                        buttons.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.Disconnect,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                await _bleService.DisconnectFromDevice();
                                await NavigationService.GoBackAsync();
                                await NavigateToAddProduct();
                            }
                        });

                        commonDialogConfig.CloseAutomaticallyWhenPressingButtons = false;
                        commonDialogConfig.Buttons = buttons;

                        var commonDialogParam = new NavigationParameters();
                        commonDialogParam.Add("commonDialogConfig", commonDialogConfig);

                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteConnectCommand),
                        typeof(ProductDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion

        #endregion

    }
}
