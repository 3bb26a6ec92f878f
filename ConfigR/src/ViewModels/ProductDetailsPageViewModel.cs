/*
 * Drives the details screen for one heater or its linked wall controller. It keeps the selected
 * ToolkitAppliance, derives every label and flag from it in UpdateDisplay, and reruns that on
 * navigation and on each BLE connection callback. Commands open dialogs and pages for claiming,
 * releasing, linking, unlinking, profiles, configuration, support and fault details. Claim,
 * release and unlink call the API, rewrite the cached "Products" list and pass loadFromCache under
 * paramsToPassOn; OnNavigatedTo answers that key by reloading the appliance from the cache. Most
 * command handlers clear CanNavigate before working and restore it in finally, so a repeated tap
 * is ignored meanwhile.
 */
using Acr.UserDialogs;
using ConfigR.Common.Constants;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using ConfigR.Services;
using ConfigR.Views;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Common;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// The three BLE connection overrides below all rerun UpdateDisplay, so the page redraws
    /// whenever the base class reports a connection change.
    /// </summary>
    public class ProductDetailsPageViewModel : BaseViewModelWithBLE
    {
        #region constructor

        /// <summary>
        /// Each ICommand is created once and points at its handler. The handlers are async void, or
        /// a wrapped Task, and catch their own exceptions, because the command does not observe
        /// them.
        /// </summary>
        public ProductDetailsPageViewModel(INavigationService navigationService, ContextMessages dialogContext, DialogMessages dialogMessages, ProductFaults productFaults, APIService apiService, BLEService bleService) : base(navigationService, dialogMessages, bleService)
        {
            _dialogContext = dialogContext;
            _productFaults = productFaults;
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            UnlinkProductCommand = new Command(ExecuteUnlinkProductCommand);
            LinkProductCommand = new Command(ExecuteLinkProductCommand);
            OpenContextCommand = new Command(ExecuteOpenContextCommand);
            ToolkitApplianceSelectedCommand = new Command(ExecuteToolkitApplianceSelectedCommand);
            ProductConfigurationCommand = new Command(ExecuteProductConfigurationCommand);
            ClaimOwnershipCommand = new Command(ExecuteClaimOwnershipCommand);
            // Command takes a void-returning delegate, so the Task-returning ExecuteConnectCommand
            // is wrapped in an async lambda. The null argument stands for the unused command
            // parameter.
            ConnectCommand = new Command(async () => { await ExecuteConnectCommand(null); });
            DisconnectCommand = new Command(ExecuteDisconnectCommand);
            SupportCommand = new Command(ExecuteSupportCommand);
            ErrorDetailsCommand = new Command(ExecuteErrorDetailsCommand);
        }
        #endregion

        #region private members

        private readonly ContextMessages _dialogContext;
        /// <summary>
        /// Supplies AllProductFaults, which UpdateDisplay searches by fault code, and
        /// Fault_Unknown, which is shown when the BLE status check throws.
        /// </summary>
        private readonly ProductFaults _productFaults;
        /// <summary>
        /// Used for the claim, release and unlink server calls.
        /// </summary>
        private readonly APIService _apiService;

        #endregion

        #region commands

        

        /// <summary>
        /// Opens ErrorDetailsPage for the fault that UpdateDisplay last assigned. When ProductFault
        /// is null nothing is opened, but the CanNavigate guard is still taken and released.
        /// </summary>
        private async void ExecuteErrorDetailsCommand(object obj)
        {
            // CanNavigate acts as a busy flag. It is cleared before any await and restored in
            // finally, so a second tap during the navigation is dropped, and neither an exception
            // nor an early return leaves the page locked.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (ProductFault != null)
                    {
                        NavigationParameters param = new NavigationParameters();
                        param.Add("appliance", Appliance);
                        param.Add("productFault", ProductFault);
                        Logger.LogEvent($"Opening product error page. ErrorId: {ProductFault?.Id}.  ApplianceId: {Appliance?.ApplianceId}");
                        await NavigationService.NavigateAsync("ErrorDetailsPage", param);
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
        /// Opens SupportPage for the appliance currently shown. That is the wall controller in
        /// wall-controller view and the heater otherwise.
        /// </summary>
        private async void ExecuteSupportCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("appliance", Appliance);
                    Logger.LogEvent($"Opening Support page.  ApplianceId: {Appliance?.ApplianceId}");
                    await NavigationService.NavigateAsync("SupportPage", param);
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
        /// Branches on ownership. A claimed product gets a two-item context dialog with release and
        /// transfer. An unclaimed one needs a live BLE connection; without it the user is offered a
        /// connect dialog instead of the claim flow.
        /// </summary>
        private async void ExecuteClaimOwnershipCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The items list and config are only filled in the claimed branch.
                    var items = new ObservableCollection<ContextDialogItem>();
                    var config = new ContextDialogConfig { ShowLines = false };
                    // Releasing needs no BLE connection. This matches UpdateDisplay, which keeps
                    // the claim row opaque whenever the product is claimed.
                    if (ToolkitAppliance.Claimed)
                    {
                        Logger.LogEvent($"User selected the release ownership button.  ApplianceId: {Appliance?.ApplianceId}");
                        // Both context items below share this one parameter set.
                        // DialogContextVerify and TransferOwnershipPage therefore receive the same
                        // mode, heaterId and toolkitAppliance, and the mode is ReleaseProduct even
                        // for the transfer page.
                        NavigationParameters param = new NavigationParameters();
                        param.Add("selectedProducts", new List<ToolkitAppliance> { ToolkitAppliance });
                        param.Add("mode", eMode.ReleaseProduct);
                        param.Add("heaterId", ToolkitAppliance.HeaterId);
                        param.Add("toolkitAppliance", ToolkitAppliance);
                        param.Add("fromPage", "ProductDetailsPageViewModel");

                        // The actions are only stored here. They run later, when the user taps an
                        // item in CommonContextDialog.
                        items.Add(new ContextDialogItem { Text = LanguageResources.ReleaseProduct, Action = async () => await NavigationService.NavigateAsync("DialogContextVerify",param), Icon = "ic_release" });
                        items.Add(new ContextDialogItem { Text = LanguageResources.TransferOwnership, Action = async () => await NavigationService.NavigateAsync("TransferOwnershipPage", param), Icon = "ic_transfer" });

                        config.ContextItems = items;

                        // CommonContextDialog receives the whole config, including the item
                        // actions.
                        var contextParam = new NavigationParameters { { "config", config } };
                        await NavigationService.NavigateAsync("CommonContextDialog", contextParam);

                    }
                    else
                    {
                        // Claiming requires the shown product to be connected over BLE, as last
                        // recorded in IsCurrentlyConnectedOverBLE.
                        if(!IsCurrentlyConnectedOverBLE)
                        {
                            Logger.LogEvent($"User selected the claim ownership button but appliance is not connected - option unavailable.  ApplianceId: {Appliance?.ApplianceId}");

                            DialogMessage message = _dialogMessages.OptionUnavailable;
                            message.Tag = 1;

                            CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.OptionUnavailable, LanguageResources.OptionUnavailableDetail , "", nameof(ExecuteClaimOwnershipCommand));
                            List<DialogButton> buttons = new List<DialogButton>();
                            buttons.Add(new DialogButton { ButtonText = LanguageResources.Cancel });
                            // Connect goes through ExecuteConnect with eDialogItems.Claim, which
                            // travels under paramsToPassOn to AddProductBLEPage.
                            buttons.Add(new DialogButton { ButtonText = LanguageResources.Connect, IsBold = true, TextColor = Color.FromHex("#0098D6"), ButtonAction = async () => await ExecuteConnect(Appliance, eDialogItems.Claim) });
                            commonDialogConfig.Buttons = buttons;
                            var commonDialogParam = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);

                            // The return still passes through finally, so CanNavigate is restored.
                            return;
                        }

                        Logger.LogEvent($"User selected the claim ownership button.  ApplianceId: {Appliance?.ApplianceId}");
                        // DialogContextVerify opens in ClaimProduct mode for the single product.
                        // When selectedProducts later reaches OnNavigatedTo, the Claimed flag of
                        // its first entry chooses between ClaimProduct and ReleaseProduct.
                        NavigationParameters param = new NavigationParameters();
                        param.Add("selectedProducts", new List<ToolkitAppliance> { ToolkitAppliance });
                        param.Add("mode", eMode.ClaimProduct);
                        await NavigationService.NavigateAsync("DialogContextVerify", param);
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
        /// Sends the given appliance to AddProductBLEPage to connect. dialogItem rides along under
        /// paramsToPassOn as selectedContextItem, which OnNavigatedTo reads back so an interrupted
        /// action such as UnlinkFromWallControllerConfirmation can resume. A null item means there
        /// is no follow-up. Errors are logged and not rethrown, so callers continue normally.
        /// </summary>
        private async Task ExecuteConnect(Appliance appliance, eDialogItems? dialogItem = null)
        {
            try
            {
                NavigationParameters param = new NavigationParameters();
                param.Add("appliance", appliance);
                // The nested NavigationParameters keep the follow-up item separate from the target
                // page's own parameters.
                param.Add("paramsToPassOn", new NavigationParameters() { { "selectedContextItem", dialogItem } });
                // The page key is the name of the ePageAccess value.
                await NavigationService.NavigateAsync(ePageAccess.AddProductBLEPage.ToString(), param);
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteConnectCommand));
            }            
        }

        /// <summary>
        /// Connects only when no device at all is connected. Otherwise it asks the user to
        /// disconnect the current device first.
        /// </summary>
        private async Task ExecuteConnectCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A null connected device is taken to mean nothing is connected, so the
                    // connection page for the current Appliance opens straight away.
                    if (_bleService.GetConnectedDevice() == null)
                    {
                        Logger.LogEvent($"User selected the connect button, starting connection.  ApplianceId: {Appliance?.ApplianceId}");
                        await ExecuteConnect(Appliance);
                    }
                    else
                    {
                        Logger.LogEvent($"User selected the connect button, but another product is connected.  ApplianceId: {Appliance?.ApplianceId}");
                        CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.ConnectToProductDisconnectTitle, LanguageResources.ConnectToProductDisconnectDetail, "", nameof(ExecuteConnectCommand));
                        List<DialogButton> buttons = new List<DialogButton>();
                        buttons.Add(new DialogButton { ButtonText = LanguageResources.Cancel });
                        // Disconnect closes the dialog itself with GoBackAsync, because automatic
                        // closing is turned off below. It then calls this method again, which
                        // repeats the connected-device check.
                        buttons.Add(new DialogButton { ButtonText = LanguageResources.Disconnect, IsBold = true, TextColor = Color.FromHex("#0098D6"), ButtonAction = async () => { await _bleService.DisconnectFromDevice(); await NavigationService.GoBackAsync();await ExecuteConnectCommand(null); } });
                        // Turned off so the Disconnect action decides when the dialog closes,
                        // before the next navigation starts.
                        commonDialogConfig.CloseAutomaticallyWhenPressingButtons = false;
                        commonDialogConfig.Buttons = buttons;
                        var commonDialogParam = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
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
        /// Drops whatever BLE connection the service holds. This handler changes no properties
        /// itself.
        /// </summary>
        private async void ExecuteDisconnectCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent($"User selected the disconnect button, but another product is connected.  ApplianceId: {Appliance?.ApplianceId}");
                    await _bleService.DisconnectFromDevice();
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

        #endregion

        #region properties

        /// <summary>
        /// The heater/wall-controller pair this page shows, set in Initialize or replaced from the
        /// cache in OnNavigatedTo. UpdateDisplay dereferences it, so it must be set before
        /// UpdateDisplay runs.
        /// </summary>
        public ToolkitAppliance ToolkitAppliance
        {
            get => _toolkitAppliance;
            set => SetProperty(ref _toolkitAppliance, value);
        }

        private ToolkitAppliance _toolkitAppliance;

        /// <summary>
        /// Set by UpdateDisplay to the shown appliance's FriendlyName.
        /// </summary>
        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        private string _pageTitle;

        /// <summary>
        /// ClaimTitle, ClaimSubtitle and ClaimImage flip together on ToolkitAppliance.Claimed in
        /// UpdateDisplay. A claimed product gets the release texts and ic_release; an unclaimed one
        /// gets the claim texts and ic_claim.
        /// </summary>
        public string ClaimTitle
        {
            get => _claimTitle;
            set => SetProperty(ref _claimTitle, value);
        }
        private string _claimTitle;

        public string ClaimSubtitle
        {
            get => _claimSubtitle;
            set => SetProperty(ref _claimSubtitle, value);
        }
        private string _claimSubtitle;

        public string ClaimImage
        {
            get => _claimImage;
            set => SetProperty(ref _claimImage, value);
        }
        string _claimImage;

        /// <summary>
        /// Model, Gdid, BleIdentifier and SeriesIdentifier copy fields of the shown Appliance in
        /// UpdateDisplay; Gdid holds ApplianceId.
        /// </summary>
        public string Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }
        private string _model;

        public string Gdid
        {
            get => _gdid;
            set => SetProperty(ref _gdid, value);
        }

        private string _gdid;

        public string BleIdentifier
        {
            get => _bleIdentifier;
            set => SetProperty(ref _bleIdentifier, value);
        }
        private string _bleIdentifier;

        /// <summary>
        /// True when this instance shows the pair's wall controller rather than its heater. Only
        /// Initialize sets it, from isWallControllerView, and only when a selectedToolkitAppliance
        /// is passed in the same call.
        /// </summary>
        public bool IsWallControllerView
        {
            get => _isWallControllerView;
            set => SetProperty(ref _isWallControllerView, value);
        }

        private bool _isWallControllerView;

        /// <summary>
        /// Defaults to true. OpenProductDetails passes false to the page it opens, so the
        /// linked-product row on that second details page cannot open a third one.
        /// </summary>
        public bool AllowedToUseLinks
        {
            get => _allowedToUseLinks;
            set => SetProperty(ref _allowedToUseLinks, value);
        }

        private bool _allowedToUseLinks = true;

        /// <summary>
        /// Text of the linked-product row, built in UpdateDisplay from the view side and the link
        /// state.
        /// </summary>
        public string LinkedProductSubtitle
        {
            get => _linkedProductSubtitle;
            set => SetProperty(ref _linkedProductSubtitle, value);
        }
        private string _linkedProductSubtitle;

        public string LinkedProductTitle
        {
            get => _linkedProductTitle;
            set => SetProperty(ref _linkedProductTitle, value);
        }
        private string _linkedProductTitle;

        /// <summary>
        /// Copied from ToolkitAppliance.LinkedToWallController. It gates taps on the linked-product
        /// row and decides whether the context menu offers link or unlink.
        /// </summary>
        public bool IsWallControllerLinked
        {
            get => _isWallControllerLinked;
            set => SetProperty(ref _isWallControllerLinked, value);
        }

        private bool _isWallControllerLinked;

        /// <summary>
        /// Refreshed from the BLE service in OnNavigatedTo and UpdateDisplay. The claim, profile
        /// and configuration actions check it before proceeding.
        /// </summary>
        public bool IsCurrentlyConnectedOverBLE
        {
            get => _isCurrentlyConnectedOverBLE;
            set => SetProperty(ref _isCurrentlyConnectedOverBLE, value);
        }

        private bool _isCurrentlyConnectedOverBLE;

        /// <summary>
        /// False only for a storage heater in heater view. Wall-controller view always shows the
        /// section, because IsStorageHeater is false there.
        /// </summary>
        public bool ShowWallControllerSection
        {
            get => _showWallControllerSection;
            set => SetProperty(ref _showWallControllerSection, value);
        }
        private bool _showWallControllerSection;

        /// <summary>
        /// Storage heaters get the modes-and-temperature text. Every other view also mentions the
        /// lock system.
        /// </summary>
        public string ProductConfigurationSubTitle
        {
            get => _productConfigurationSubTitle;
            set => SetProperty(ref _productConfigurationSubTitle, value);
        }
        private string _productConfigurationSubTitle;

        /// <summary>
        /// Each command is assigned once in the constructor.
        /// </summary>
        public ICommand CloseCommand { get; set; }
        public ICommand ToolkitApplianceSelectedCommand { get; set; }
        public ICommand OpenContextCommand { get; set; }
        public ICommand UnlinkProductCommand { get; set; }
        public ICommand LinkProductCommand { get; set; }
        public ICommand ProductConfigurationCommand { get; set; }
        public ICommand ClaimOwnershipCommand { get; set; }
        public ICommand ConnectCommand { get; set; }
        public ICommand DisconnectCommand { get; set; }
        public ICommand SupportCommand { get; set; }
        public ICommand ErrorDetailsCommand { get; set; }

        /// <summary>
        /// True only when a BLE status read returned a fault code found in AllProductFaults, or
        /// when that check threw.
        /// </summary>
        public bool ProductHasError
        {
            get => _productHasError;
            set => SetProperty(ref _productHasError, value);
        }

        private bool _productHasError;

        /// <summary>
        /// The fault ErrorDetailsCommand passes on. It is assigned from the fault-code lookup or
        /// set to Fault_Unknown.
        /// </summary>
        public ProductFault ProductFault
        {
            get => _productFault;
            set=> SetProperty(ref _productFault,value);
        }

        private ProductFault _productFault;

        /// <summary>
        /// UpdateDisplay sets this true while connected, and otherwise copies Claimed. The claim
        /// row is therefore opaque when connected or when release is possible, since release needs
        /// no connection and claim does.
        /// </summary>
        public bool IsClaimRowOpaque
        {
            get => _isClaimRowOpaque;
            set => SetProperty(ref _isClaimRowOpaque, value);
        }

        private bool _isClaimRowOpaque;

        public string SeriesIdentifier
        {
            get => _seriesidentifier;
            set => SetProperty(ref _seriesidentifier, value);
        }

        private string _seriesidentifier;

        /// <summary>
        /// True when SeriesIdentifier is neither null nor empty.
        /// </summary>
        public bool HasSeriesIdentifier
        {
            get
            {
                if (string.IsNullOrEmpty(SeriesIdentifier))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Never true in wall-controller view, whatever the Appliance reports. Otherwise it asks
        /// the shown Appliance, which must already be set.
        /// </summary>
        private bool IsStorageHeater => !IsWallControllerView && Appliance.IsStorageHeater;

        #endregion

        /// <summary>
        /// Prism calls this before OnNavigatedTo on the first navigation. It reads the link
        /// permission, the appliance pair and the side to show, then fills the display. Because it
        /// is async void and nothing awaits it, any exception is caught and logged here.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey("allowedToUseLinks"))
                {
                    AllowedToUseLinks = parameters.GetValue<bool>("allowedToUseLinks");
                }
                if (parameters.ContainsKey("selectedToolkitAppliance"))
                {
                    ToolkitAppliance = parameters.GetValue<ToolkitAppliance>("selectedToolkitAppliance");
                    // isWallControllerView is read only together with an appliance. A call without
                    // selectedToolkitAppliance leaves both unchanged.
                    if (parameters.ContainsKey("isWallControllerView"))
                    {
                        IsWallControllerView = parameters.GetValue<bool>("isWallControllerView");
                    }      
                }
                // Requires ToolkitAppliance to be set. Otherwise UpdateDisplay throws and the
                // catch below logs it.
                await UpdateDisplay();
            }
            catch(Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Runs on every arrival at this page, including returns from the dialogs and pages this
        /// class opens. The steps run in a fixed order: BLE state, forced unlink, resumed context
        /// action, claim or release result, cache reload, firmware check, final refresh. An
        /// exception stops the remaining steps and is only logged.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);            

            try
            {   
                // Refreshes the connection flag first so the later steps see the current BLE
                // state. Appliance comes from an earlier UpdateDisplay.
                IsCurrentlyConnectedOverBLE = _bleService.IsDeviceConnected(Appliance.ApplianceId);

                // When this flag arrives as true, the pair is unlinked through the API and cache
                // only, with no BLE connection (UnlinkProduct(false)).
                if (parameters.ContainsKey("wallcontrollerconnectionnotavailable"))
                {
                    var blnUnlinkProduct = parameters.GetValue<bool>("wallcontrollerconnectionnotavailable");
                    if (blnUnlinkProduct)
                    {
                        await UnlinkProduct(false);
                    }
                }

                // A selectedContextItem may arrive directly or nested under paramsToPassOn, the
                // wrapper that ExecuteConnect builds. When both are present the nested one wins.
                eDialogItems? selectedContextItem = null;                
                if (parameters.ContainsKey("selectedContextItem"))
                {                    
                    selectedContextItem = parameters.GetValue<eDialogItems>("selectedContextItem");                    
                }
                if (parameters.ContainsKey("paramsToPassOn"))
                {
                    var newParams = (INavigationParameters)parameters["paramsToPassOn"];
                    if (newParams != null && newParams.ContainsKey("selectedContextItem"))
                    {
                        selectedContextItem = newParams.GetValue<eDialogItems>("selectedContextItem");                        
                    }
                }

                // Resumes an unlink that was interrupted to connect the wall controller. If the
                // controller is now connected the unlink proceeds; otherwise another connect
                // attempt starts with the same item.
                if(null != selectedContextItem && selectedContextItem == eDialogItems.UnlinkFromWallControllerConfirmation)
                {
                    if(_bleService.IsDeviceConnected(ToolkitAppliance?.WallController.ApplianceId))
                    {
                        await UnlinkProduct(true);
                    }
                    else
                    {
                        var appliance = ToolkitAppliance.WallController;
                        await ExecuteConnect(appliance, selectedContextItem);
                    }
                }

                // selectedProducts carries the verified selection back. The first product's
                // Claimed flag decides the direction, so an unclaimed product is claimed. An empty
                // list makes the index throw, and the catch below logs it.
                if (parameters.ContainsKey("selectedProducts"))
                {
                    var selectedProducts = parameters.GetValue<List<ToolkitAppliance>>("selectedProducts");

                    if (!selectedProducts[0].Claimed)
                    {
                        await ClaimProduct(selectedProducts);
                    }

                    else
                    {
                        await ReleaseProduct(selectedProducts);
                    }
                }

                // Rebuilds ToolkitAppliance from the cached Products list so changes saved by
                // ClaimProduct, ReleaseProduct or UnlinkProduct appear here. A missing cache key
                // reads as an empty list.
                if (parameters.ContainsKey("loadFromCache"))
                {
                    if (parameters.GetValue<bool>("loadFromCache"))
                    {
                        List<ToolkitAppliance> productsFromCache = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products").Catch(Observable.Return(new List<ToolkitAppliance>()));
                        // Matches by HeaterId, the key every cache update in this class uses.
                        ToolkitAppliance = productsFromCache.FirstOrDefault(a => a.HeaterId == ToolkitAppliance.HeaterId);
                        await UpdateDisplay();
                    }
                }

                if (parameters.ContainsKey("currentAppliance"))
                {
                    var currentAppliance = (Appliance)parameters["currentAppliance"];
                    // Compares App.TargetBleDevice as text with the appliance's BleIdentifier.
                    // When they differ, the firmware update dialog opens for that appliance.
                    if(App.TargetBleDevice.ToString() != currentAppliance.BleIdentifier)
                    {
                        NavigationParameters param = new NavigationParameters();
                        param.Add("appliance", currentAppliance);
                        await NavigationService.NavigateAsync("DialogUpdateFirmware", param);
                    }
                    
                }

                // Returns from context-menu actions carry fromContext, so the page is not redrawn
                // while the next dialog or page is opening.
                if (!parameters.ContainsKey("fromContext"))
                {
                    await UpdateDisplay();
                }    
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return;
            }
        }

        /// <summary>
        /// Each BLE connection callback redraws the page, which also rechecks the connection and
        /// fault status.
        /// </summary>
        public override async Task DeviceConnected()
        {
            await UpdateDisplay();
        }

        public override async Task DeviceConnectionLost()
        {
            await UpdateDisplay();
        }

        public override async Task DeviceConnectionLostAndNotRepairable()
        {
            await UpdateDisplay();
        }

        /// <summary>
        /// Asks for confirmation in a context dialog with one unlink item, and the dialog stays
        /// open until that item's action pops it. The action closes the dialog with fromContext
        /// set. It then unlinks at once if the wall controller is connected over BLE, or sends the
        /// user to connect it with UnlinkFromWallControllerConfirmation so OnNavigatedTo finishes
        /// the unlink on return. Being async void, callers cannot await it.
        /// </summary>
        private async void ShowUnlinkFromWallControllerConfirmation()
        {
            var config = new ContextDialogConfig
            {
                ShowLines = false,
                Title = LanguageResources.DoYouWantToUnlinkThisProduct,
                TitleColor = Color.FromHex("#D62945"),
                CloseAutomaticallyWhenPressingButtons = false
            };

            var items = new ObservableCollection<ContextDialogItem>();

            items.Add(new ContextDialogItem
            {
                Text = LanguageResources.UnlinkFromWallController,
                Action = async () =>
                {

                    await NavigationService.GoBackAsync(new NavigationParameters { { "fromContext", true } });

                    if (_bleService.IsDeviceConnected(ToolkitAppliance?.WallController.ApplianceId))
                    {
                        await UnlinkProduct(true);
                    }
                    else
                    {
                        var appliance = ToolkitAppliance.WallController;
                        await ExecuteConnect(appliance, eDialogItems.UnlinkFromWallControllerConfirmation);
                    }
                },
                Icon = "ic_link_off"
            });

            config.ContextItems = items;

            var contextParam = new NavigationParameters { { "config", config } };
            await NavigationService.NavigateAsync("CommonContextDialog", contextParam);
        }

        #region product claiming

        /// <summary>
        /// Claims ownership through the API and mirrors the result locally. It requires internet
        /// access. An empty list or a false API result becomes an exception, which HandleError
        /// reports with the claim error message.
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

                    // Acr.UserDialogs returns the loading overlay as a disposable. Leaving the
                    // using block by return or by exception removes it before HandleError runs.
                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                    {
                        if (!selectedProducts.Any())
                        {
                            throw new Exception("selectedProducts does not contain any appliances");
                        }

                        // Example: one selected pair with HeaterId H1 gives [H1], logged as "H1".
                        // Two pairs H1 and H2 are logged as "H1,H2".
                        var heaterIdsToClaim = selectedProducts.Select(x => x.HeaterId).ToList();
                        Logger.LogEvent($"Calling API to claim ownership of products.  ApplianceIds: {string.Join(",", heaterIdsToClaim)}");
                        var apiResult = await _apiService.ClaimProduct(heaterIdsToClaim);

                        if (!apiResult)
                        {
                            throw new Exception("apiResult came back from api as false");
                        }
                        Logger.LogEvent($"API returned successfully.  ApplianceIds claimed: {string.Join(",", heaterIdsToClaim)}");

                        // Catch turns a missing or unreadable Products key into an empty list. The
                        // loop below then finds nothing, and an empty list is written back.
                        List<ToolkitAppliance> productsFromCache = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products").Catch(Observable.Return(new List<ToolkitAppliance>()));

                        // Only cached entries with a matching HeaterId change, and ids absent from
                        // the cache are skipped. For ids [H1, H2] and a cache holding only H1,
                        // just H1 becomes Claimed.
                        foreach (var heaterId in heaterIdsToClaim)
                        {
                            var appliance = productsFromCache.FirstOrDefault(a => a.HeaterId == heaterId);
                            if (null != appliance)
                            {
                                appliance.Claimed = true;
                            }
                        }

                        // Writes the whole list back under the same key, replacing the previous
                        // value.
                        await BlobCache.LocalMachine.InsertObject("Products", productsFromCache);
                        // The entries read from the cache are deserialized objects separate from
                        // the page's ToolkitAppliance, so the page's own object is marked here as
                        // well.
                        ToolkitAppliance.Claimed = true;

                        NavigationParameters param = new NavigationParameters();
                        // A pair with a wall controller gets plural wording and a subtitle of the
                        // form "<heater name> & <controller name>". A lone heater gets singular
                        // wording and its own name.
                        param.Add("pageTitle", ToolkitAppliance.WallController != null ? LanguageResources.ProductsClaimed : LanguageResources.ProductClaimed);
                        param.Add("subtitle", ToolkitAppliance.WallController != null ? $"{selectedProducts[0].HeaterFriendlyName} & {selectedProducts[0].WallControllerFriendlyName}" : selectedProducts[0].HeaterFriendlyName);
                        param.Add("body", ToolkitAppliance.WallController != null ? LanguageResources.WereClaimedSuccessfully : LanguageResources.WasClaimedSuccessfully);
                        param.Add("buttonText", LanguageResources.OKUppercase);
                        param.Add("image", "gr_productname");
                        // loadFromCache under paramsToPassOn is the key OnNavigatedTo answers by
                        // reloading ToolkitAppliance from the cache.
                        param.Add("paramsToPassOn", new NavigationParameters() { { "loadFromCache", true } });
                        await NavigationService.NavigateAsync(ePageAccess.SuccessPage.ToString(), param);
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(ClaimProduct), typeof(ProductDetailsPageViewModel).ToString(), _dialogMessages.ClaimProduct_ErrorOccurredClaimingProduct);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
            #endregion

        #region product releasing

        /// <summary>
        /// Mirrors ClaimProduct with the same internet check, overlay and empty-list and
        /// false-result exceptions. It calls the API release instead, resets Claimed to false and
        /// reports errors with the release message.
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

                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                    {
                        if (!selectedProducts.Any())
                        {
                            throw new Exception("selectedProducts does not contain any appliances");
                        }

                        // Collects the HeaterIds in selection order, keeping any duplicates.
                        List<string> heaterIdsToRelease = new List<string>();
                        foreach (var appliance in selectedProducts)
                        {
                            heaterIdsToRelease.Add(appliance.HeaterId);
                        }

                        Logger.LogEvent($"Calling API to release ownership of products.  ApplianceIds: {string.Join(",", heaterIdsToRelease)}");
                        var apiResult = await _apiService.ReleaseProduct(heaterIdsToRelease);

                        if (!apiResult)
                        {
                            throw new Exception("apiResult came back from api as false");
                        }
                        Logger.LogEvent($"API returned ok.  ApplianceIds released: {string.Join(",", heaterIdsToRelease)}");

                        List<ToolkitAppliance> productsFromCache = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products").Catch(Observable.Return(new List<ToolkitAppliance>()));

                        // Only matching cached entries are cleared, and missing ids are skipped.
                        foreach (var heaterId in heaterIdsToRelease)
                        {
                            var appliance = productsFromCache.FirstOrDefault(a => a.HeaterId == heaterId);
                            if (null != appliance)
                            {
                                appliance.Claimed = false;
                            }
                        }

                        await BlobCache.LocalMachine.InsertObject("Products", productsFromCache);
                        // Set separately for the same reason as in ClaimProduct: the cache list
                        // holds different objects.
                        ToolkitAppliance.Claimed = false;

                        NavigationParameters param = new NavigationParameters();
                        param.Add("pageTitle", ToolkitAppliance.WallController != null ? LanguageResources.ProductsReleased : LanguageResources.ProductReleased);
                        param.Add("subtitle", ToolkitAppliance.WallController != null ? $"{selectedProducts[0].HeaterFriendlyName} & {selectedProducts[0].WallControllerFriendlyName}" : selectedProducts[0].HeaterFriendlyName);
                        param.Add("body", ToolkitAppliance.WallController != null ? LanguageResources.WereReleasedSuccessfully : LanguageResources.WasReleasedSuccessfully);
                        param.Add("image", "gr_productname");
                        param.Add("buttonText", LanguageResources.OKUppercase);
                        param.Add("paramsToPassOn", new NavigationParameters() { { "loadFromCache", true } });
                        await NavigationService.NavigateAsync(ePageAccess.SuccessPage.ToString(), param);
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(ReleaseProduct), typeof(ProductDetailsPageViewModel).ToString(), _dialogMessages.ReleaseProduct_ErrorOccurredReleasingProduct);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        #endregion

        #region update display

        /// <summary>
        /// Recomputes every displayed property from ToolkitAppliance and IsWallControllerView, then
        /// queries BLE for the connection and fault state. The label work runs outside the try, so
        /// an unset pair or side throws to the caller; only the BLE part is guarded here.
        /// </summary>
        private async Task UpdateDisplay()
        {
            // Appliance, which most commands use, follows the view side: the wall controller in
            // wall-controller view, the heater otherwise.
            Appliance = IsWallControllerView ? ToolkitAppliance.WallController : ToolkitAppliance.Heater;

            IsWallControllerLinked = ToolkitAppliance.LinkedToWallController;

            ClaimTitle = ToolkitAppliance.Claimed ? LanguageResources.ReleaseOwnership : LanguageResources.ClaimOwnership;
            ClaimSubtitle = ToolkitAppliance.Claimed ? LanguageResources.ReleaseYourselfAsProductOwner : LanguageResources.SetYourselfAsProductOwner;
            ClaimImage = ToolkitAppliance.Claimed ? "ic_release" : "ic_claim";
            
            PageTitle = Appliance.FriendlyName;
            Model = Appliance.ApplianceModel;
            Gdid = Appliance.ApplianceId;
            BleIdentifier = Appliance.BleIdentifier;
            SeriesIdentifier = Appliance.SeriesIdentifier;

            // In heater view the row names the wall controller; in wall-controller view it names
            // the heater.
            LinkedProductTitle = IsWallControllerView ? ToolkitAppliance.HeaterFriendlyName : LanguageResources.WallController;
            // Three cases. Heater view without a link gives NoWallControllerLinked. Heater view
            // with a link gives "<controller name> - <GDID label> <controller id>".
            // Wall-controller view gives "<heater model> - <GDID label> <heater id>".
            LinkedProductSubtitle = !IsWallControllerView ? !IsWallControllerLinked ? LinkedProductSubtitle = LanguageResources.NoWallControllerLinked : $"{ToolkitAppliance.WallControllerFriendlyName} - {LanguageResources.GDID} {ToolkitAppliance.WallControllerId }" : $"{ToolkitAppliance.Heater.ApplianceModel} - {LanguageResources.GDID} {ToolkitAppliance.HeaterId}";                
            ShowWallControllerSection = !IsStorageHeater;
            ProductConfigurationSubTitle = IsStorageHeater ? LanguageResources.ModesAndTemperature : LanguageResources.ModesTemperatureAndLockSystem;

            try
            {
                // Only the shown side is checked, so a connected heater does not count in
                // wall-controller view.
                IsCurrentlyConnectedOverBLE = _bleService.IsDeviceConnected(Appliance.ApplianceId);

                if (IsCurrentlyConnectedOverBLE)
                {
                    // Reads the fault status over BLE. A null result and FAULT_CODE_NO_ERROR both
                    // count as no error.
                    ErrorStatusParameter errorStatusParameter = await _bleService.CheckErrorStatus(Appliance);

                    
                    if (errorStatusParameter != null && errorStatusParameter.FaultCode != EFaultCodeIds.FAULT_CODE_NO_ERROR)
                    {
                        // A code missing from AllProductFaults leaves ProductFault null and
                        // ProductHasError false, so unknown codes are not shown as errors.
                        ProductFault = _productFaults.AllProductFaults.FirstOrDefault(x => x.Id == errorStatusParameter.FaultCode);
                        ProductHasError = ProductFault != null;
                    }
                    else
                    {
                        ProductHasError = false;
                    }

                    // While connected the claim row is always opaque, because both claim and
                    // release are possible.
                    IsClaimRowOpaque = true;
                }
                else
                {

                    ProductHasError = false;

                    // Offline only release is possible, so the row is opaque only when the product
                    // is already claimed.
                    IsClaimRowOpaque = ToolkitAppliance.Claimed;
                }
            }
            catch (Exception ex)
            {
                Logger.LogEvent($"Could not determine if appliance was connected over BLE.  Ex: {ex.Message}. Appliance Id: {Appliance?.ApplianceId}");
                ProductFault = _productFaults.Fault_Unknown;
                ProductHasError = true;
            }
        }

        #endregion

        #region unlink product

        /// <summary>
        /// Only opens the confirmation. ShowUnlinkFromWallControllerConfirmation is async void and
        /// not awaited, so the finally restores CanNavigate as soon as that method reaches its
        /// first pending await.
        /// </summary>
        private void ExecuteUnlinkProductCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    ShowUnlinkFromWallControllerConfirmation();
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
        /// Unlinks a heater from its wall controller. With blnNeedConnection, the controller must
        /// be connected over BLE: the heater is disconnected first, and if the controller is not
        /// connected the user is sent to connect it and this method ends, to run again from
        /// OnNavigatedTo. Without it, only the API and cache are updated. Either way, the appliance
        /// the server returns replaces the cached entry.
        /// </summary>
        private async Task UnlinkProduct(bool blnNeedConnection)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    //if we were connected over WC we need a connection - refuse to allow unlink otherwise
                    //If we were connected over heater, we dont need a connection
                    if (blnNeedConnection)
                    {
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            await ShowSimpleDialogMessage(_dialogMessages.NoInternet, true);
                            return;
                        }

                        // The heater connection is dropped before the wall controller is checked,
                        // which may then need its own connection.
                        if (_bleService.IsDeviceConnected(_toolkitAppliance.HeaterId))
                        {
                            await _bleService.DisconnectFromDevice();
                        }

                        // Returns without calling the API. ExecuteConnect carries
                        // UnlinkFromWallControllerConfirmation, so the return trip through
                        // OnNavigatedTo calls UnlinkProduct(true) again. The finally here restores
                        // CanNavigate first.
                        if (!_bleService.IsDeviceConnected(_toolkitAppliance.WallControllerId))
                        {
                            var wallController = ToolkitAppliance.WallController;
                            await ExecuteConnect(wallController, eDialogItems.UnlinkFromWallControllerConfirmation);
                            return;
                        }
                    }

                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                    {
                        Logger.LogEvent($"Calling API to unlink products: Heater Id: {ToolkitAppliance?.HeaterId}. WallController Id: {ToolkitAppliance?.WallControllerId}");
                        // The API is called with the HeaterId alone and returns the updated
                        // appliance.
                        var returnedAppliance = await _apiService.UnlinkProduct(ToolkitAppliance.HeaterId);

                        Logger.LogEvent($"API returned ok - products unlinked: Heater Id: {ToolkitAppliance?.HeaterId}. WallController Id: {ToolkitAppliance?.WallControllerId}");

                        List<ToolkitAppliance> productsFromCache = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products").Catch(Observable.Return(new List<ToolkitAppliance>()));

                        // Replaces this heater's cached entry with the server's version. If none
                        // matched, Remove receives null, returns false, and the new entry is
                        // simply added.
                        productsFromCache.Remove(productsFromCache.FirstOrDefault(a => a.HeaterId == ToolkitAppliance.HeaterId));
                        productsFromCache.Add(returnedAppliance);

                        await BlobCache.LocalMachine.InsertObject("Products", productsFromCache);

                        NavigationParameters param = new NavigationParameters();
                        param.Add("pageTitle", LanguageResources.ProductsUnlinked);
                        param.Add("subtitle", IsWallControllerView ? ToolkitAppliance.HeaterFriendlyName : ToolkitAppliance.WallControllerFriendlyName);
                        // WasSuccessfullyUnlinkedFrom is a format string filled with one name. In
                        // heater view the subtitle is the controller name and the body names the
                        // heater; wall-controller view swaps them.
                        param.Add("body", string.Format(LanguageResources.WasSuccessfullyUnlinkedFrom, IsWallControllerView ? ToolkitAppliance.WallControllerFriendlyName : ToolkitAppliance.HeaterFriendlyName));
                        param.Add("buttonText", LanguageResources.OKUppercase);
                        param.Add("paramsToPassOn", new NavigationParameters() { { "loadFromCache", true } });

                        // The BLE unlink write to the wall controller runs only on the connection
                        // path, and only if the controller is still connected after the API call.
                        if (blnNeedConnection)
                        {
                            if (_bleService.IsDeviceConnected(ToolkitAppliance.WallController.ApplianceId))
                            {
                                await _bleService.LinkUnlinkWallController(ToolkitAppliance.WallController, ToolkitAppliance.Heater, false);
                            }
                        }

                        // In wall-controller view this page may sit on top of a heater details
                        // page. Example: heater details opened the controller details through
                        // OpenProductDetails, so the stack holds two ProductDetailsPage instances
                        // and "../../SuccessPage" removes both. With one instance,
                        // "../SuccessPage" removes just this page.
                        if (IsWallControllerView)
                        {
                            // Counts pages on the Xamarin.Forms navigation stack of the app's main
                            // page.
                            var navigationStack = Application.Current?.MainPage?.Navigation?.NavigationStack;
                            var count = navigationStack.OfType<ProductDetailsPage>().Count();

                            await NavigationService.NavigateAsync( count == 2 ? "../../SuccessPage" : "../SuccessPage", param);                            
                        }
                        else
                        {
                            // In heater view, SuccessPage is pushed on top of this page.
                            await NavigationService.NavigateAsync(ePageAccess.SuccessPage.ToString(), param);
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(UnlinkProduct), typeof(ProductDetailsPageViewModel).ToString(), _dialogMessages.UnlinkProduct_ErrorOccurredUnlinkingProduct);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion

        #region link product

        /// <summary>
        /// Linking needs the BLE link free. If connected, a dialog asks to disconnect first;
        /// otherwise the scan page opens directly. CanNavigate is checked but not cleared here, so
        /// NavigateToLinkProduct's own guard still passes.
        /// </summary>
        private async void ExecuteLinkProductCommand(object obj)
        {
            if (CanNavigate)
            {
                try
                {
                    if (IsCurrentlyConnectedOverBLE)
                    {
                        CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.LinkingAWallControllerDisconnectTitle, LanguageResources.LinkingAWallControllerDisconnectDetail, "", nameof(ExecuteLinkProductCommand));
                        
                        List<DialogButton> buttons = new List<DialogButton>();
                        buttons.Add(new DialogButton { ButtonText = LanguageResources.Cancel });

                        buttons.Add(new DialogButton
                        {
                            ButtonText = LanguageResources.Disconnect,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                await _bleService.DisconnectFromDevice();
                                await NavigationService.GoBackAsync();
                                await NavigateToLinkProduct();
                            }
                        });

                       
                        commonDialogConfig.CloseAutomaticallyWhenPressingButtons = false;
                        commonDialogConfig.Buttons = buttons;
                        var commonDialogParam = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                    }
                    else
                    {
                        await NavigateToLinkProduct();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Opens AddProductScanPage in AddWallControllerToProduct mode with the current pair as
        /// applianceDetails.
        /// </summary>
        private async Task NavigateToLinkProduct()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("productVerifyPageMode", EProductVerifyPageMode.AddWallControllerToProduct);
                    param.Add("applianceDetails", ToolkitAppliance);
                    await NavigationService.NavigateAsync(ePageAccess.AddProductScanPage.ToString(), param);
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

        #endregion

        #region context

        /// <summary>
        /// Builds the context menu from the view side, the storage-heater type, the link state and
        /// ownership, then shows it. Example: a linked, unclaimed non-storage heater gets Override,
        /// Rename, Unlink, Save as profile and Claim. Wall-controller view gets Rename, Unlink
        /// product, and Claim or Release. Each action first pops the menu with fromContext, so
        /// OnNavigatedTo skips its refresh.
        /// </summary>
        private async Task ShowContext()
        {
            var claimed = ToolkitAppliance.Claimed;

            // The menu stays open until an item action pops it with GoBackAsync.
            var config = new ContextDialogConfig { ShowLines = false, CloseAutomaticallyWhenPressingButtons = false };

            var timeItems = new ObservableCollection<ContextDialogItem>();

                       
            //only show for heaters
            if (!IsWallControllerView)
            {
                // OverrideConfigurationWithProfile
                timeItems.Add(new ContextDialogItem
                {
                    Text = LanguageResources.OverrideConfigurationWithProfile,
                    Action = async () =>
                    {
                        // Applying a profile needs BLE. Without it, an option-unavailable dialog
                        // offers to connect.
                        await NavigationService.GoBackAsync(new NavigationParameters { { "fromContext", true } });                       
                        //This feature now needs to be done over BLE
                        if (IsCurrentlyConnectedOverBLE)
                        {
                            // The action runs after the menu has closed, so it sets the busy flag
                            // itself around its own navigation.
                            CanNavigate = false;
                            try
                            {
                                NavigationParameters param = new NavigationParameters();
                                param.Add("mode", eMode.SelectProfileToApply);
                                param.Add("appliance", ToolkitAppliance.Heater);
                                param.Add("refreshProfiles", true);
                                // Waits 100 ms after popping the menu before pushing the profile
                                // page.
                                await Task.Delay(100);
                                await NavigationService.NavigateAsync(ePageAccess.SelectProfilePage.ToString(), param);
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                        }
                        else
                        {
                            CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.OptionUnavailable, LanguageResources.OptionUnavailableDetail, "", nameof(ShowContext));
                            List<DialogButton> buttons = new List<DialogButton>();
                            buttons.Add(new DialogButton { ButtonText = LanguageResources.Cancel });
                            // Connect here calls ExecuteConnectCommand, which passes no follow-up
                            // item, so no menu action is resumed after connecting.
                            buttons.Add(new DialogButton { ButtonText = LanguageResources.Connect, IsBold = true, TextColor = Color.FromHex("#0098D6"), ButtonAction = async () => await ExecuteConnectCommand(null) });
                            commonDialogConfig.Buttons = buttons;
                            var commonDialogParam = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                        }                        
                    },
                    Icon = "ic_over"
                });
            }

            //RenameProduct
            timeItems.Add(new ContextDialogItem
            {
                Text = LanguageResources.RenameProduct,
                Action = async () =>
                {
                    await NavigationService.GoBackAsync(new NavigationParameters { { "fromContext", true } });
                    CanNavigate = false;
                    try
                    {
                        NavigationParameters param = new NavigationParameters();
                        param.Add("mode", eMode.RenameProduct);
                        // Appliance is the shown side, so renaming in wall-controller view targets
                        // the controller. heaterId is always the heater's.
                        param.Add("appliance", Appliance);
                        param.Add("heaterId", ToolkitAppliance.HeaterId);
                        await Task.Delay(100);
                        await NavigationService.NavigateAsync(ePageAccess.AddProductNamePage.ToString(), param);
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                },
                Icon = "ic_edit"
            });

            // The link and unlink items appear only for non-storage heaters in heater view.
            if (!IsStorageHeater && !IsWallControllerView)
            {
                //link/unlink wallcontroller
                if (!IsWallControllerLinked)
                {
                    //LinkToWallController
                    timeItems.Add(new ContextDialogItem
                    {
                        Text = LanguageResources.LinkToWallController,
                        Action = async () =>
                        {
                            await NavigationService.GoBackAsync(new NavigationParameters { { "fromContext", true } });                            
                            // ExecuteLinkProductCommand is async void and is not awaited here.
                            ExecuteLinkProductCommand(null);
                        },
                        Icon = "ic_link"
                    });
                }
                else
                {
                    //UnlinkFromWallController

                    timeItems.Add(new ContextDialogItem
                    {
                        Text = LanguageResources.UnlinkFromWallController,
                        Action = async () =>
                        {
                            await NavigationService.GoBackAsync(new NavigationParameters { { "fromContext", true } });
                            ShowUnlinkFromWallControllerConfirmation();
                        },
                        Icon = "ic_link_off"
                    });
                }
            }

            // In wall-controller view the unlink item leads to the same confirmation as the
            // heater's unlink item.
            if (IsWallControllerView)
            {                
                timeItems.Add(new ContextDialogItem
                {
                    Text = LanguageResources.UnlinkProduct,
                    Action = async () =>
                    {
                        await NavigationService.GoBackAsync(new NavigationParameters { { "fromContext", true } });
                        ShowUnlinkFromWallControllerConfirmation();
                    },
                    Icon = "ic_link_off"
                });
            }

            //Only show these options for heaters
            if (!IsWallControllerView)
            {

                //SaveConfigurationAsProfile
                timeItems.Add(new ContextDialogItem
                {
                    Text = LanguageResources.SaveConfigurationAsProfile,
                    Action = async () =>
                    {
                        await NavigationService.GoBackAsync(new NavigationParameters { { "fromContext", true } });
                        //This feature now needs to be done over BLE for the first part
                        if (IsCurrentlyConnectedOverBLE)
                        {
                            // Reads the profile parameters over BLE and opens the profile naming
                            // page.
                            await SaveConfigAsProfile();
                        }
                        else
                        {
                            CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.OptionUnavailable, LanguageResources.OptionUnavailableDetail, "", nameof(ShowContext));
                            List<DialogButton> buttons = new List<DialogButton>();
                            buttons.Add(new DialogButton { ButtonText = LanguageResources.Cancel });
                            buttons.Add(new DialogButton { ButtonText = LanguageResources.Connect, IsBold = true, TextColor = Color.FromHex("#0098D6"), ButtonAction = async () => await ExecuteConnectCommand(null) });
                            commonDialogConfig.Buttons = buttons;
                            var commonDialogParam = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                        }
                    },
                    Icon = "ic_profilelist"
                });
            }
                
            //Claim/release
            if (ToolkitAppliance.Claimed)
            {
                //ReleaseOwnership
                timeItems.Add(new ContextDialogItem
                {
                    Text = LanguageResources.ReleaseOwnership,
                    Action = async () =>
                    {
                        await NavigationService.GoBackAsync(new NavigationParameters { { "fromContext", true } });
                        // Goes through ExecuteClaimOwnershipCommand, which for a claimed product
                        // shows its release/transfer menu.
                        ExecuteClaimOwnershipCommand(null);
                    },
                    Icon = "ic_release"
                });
            }
            else
            {
                //ClaimOwnership
                timeItems.Add(new ContextDialogItem
                {
                    Text = LanguageResources.ClaimOwnership,
                    Action = async () =>
                    {
                        await NavigationService.GoBackAsync(new NavigationParameters { { "fromContext", true } });
                        if (IsCurrentlyConnectedOverBLE)
                        {
                            ExecuteClaimOwnershipCommand(null);
                        }
                        else
                        {
                            CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.OptionUnavailable, LanguageResources.OptionUnavailableDetail, "", nameof(ShowContext));
                            List<DialogButton> buttons = new List<DialogButton>();
                            buttons.Add(new DialogButton { ButtonText = LanguageResources.Cancel });
                            buttons.Add(new DialogButton { ButtonText = LanguageResources.Connect, IsBold = true, TextColor = Color.FromHex("#0098D6"), ButtonAction = async () => await ExecuteConnectCommand(null) });
                            commonDialogConfig.Buttons = buttons;
                            var commonDialogParam = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                        }
                    },
                    Icon = "ic_claim"
                });
            }

            config.ContextItems = timeItems;

            var contextParam = new NavigationParameters { { "config", config } };
            await NavigationService.NavigateAsync("CommonContextDialog", contextParam);
        }

        /// <summary>
        /// Guards the opening of the menu. CanNavigate is restored once ShowContext has pushed the
        /// menu page, so each item action manages its own navigation.
        /// </summary>
        private async void ExecuteOpenContextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await ShowContext();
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

        #endregion

        #region details

        /// <summary>
        /// Tapping the linked-product row opens the other side of the pair in a new details page.
        /// This happens only on a page that allows links and only when a wall controller is linked.
        /// </summary>
        private async void ExecuteToolkitApplianceSelectedCommand(object obj)
        {
            if (CanNavigate && AllowedToUseLinks && IsWallControllerLinked)
            {
                CanNavigate = false;
                try
                {
                    // Passing the opposite of IsWallControllerView swaps heater and controller.
                    await OpenProductDetails(!IsWallControllerView);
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

        #endregion


        #region profiles

        /// <summary>
        /// Reads the heater's full model parameter list over BLE, then the software version in a
        /// second read, and appends it. It then opens ProductConfigurationPage with the values.
        /// Without a connection, the user is offered to connect instead.
        /// </summary>
        private async void ExecuteProductConfigurationCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    //This now needs connection
                    if (!IsCurrentlyConnectedOverBLE)
                    {
                        CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.OptionUnavailable, LanguageResources.OptionUnavailableDetail, "", nameof(ExecuteProductConfigurationCommand));
                        List<DialogButton> buttons = new List<DialogButton>();
                        buttons.Add(new DialogButton { ButtonText = LanguageResources.Cancel });
                        buttons.Add(new DialogButton { ButtonText = LanguageResources.Connect, IsBold = true, TextColor = Color.FromHex("#0098D6"), ButtonAction = async () => await ExecuteConnectCommand(null) });
                        commonDialogConfig.Buttons = buttons;
                        var commonDialogParam = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                        return;
                    }

                    Logger.LogEvent($"Opening product configuration - reading parameters. Appliance Id: {Appliance?.ApplianceId}");
                    using (_dialogs.Loading(LanguageResources.ReadingPleaseWait, null, null, true, MaskType.None))
                    {                                                                      
                        // Uses ToolkitAppliance.Heater regardless of view side. Select and ToList
                        // hand the service a new list rather than the heater's own.
                        ReadWriteBluetoothParamsResult result = await _bleService.ReadBluetoothParameters(ToolkitAppliance.Heater.ProductModelBluetoothParams.Select(x => x).ToList());

                        //Add firmware version to the list
                        ReadWriteBluetoothParamsResult fwVersionresult = await _bleService.ReadBluetoothParameters(new List<BluetoothParameter> { new SwVersionParameter() });
                        // The second read asks for one SwVersionParameter, and its first returned
                        // entry is cast back to that type.
                        var firmwareResult = fwVersionresult.BluetoothParameters.FirstOrDefault() as SwVersionParameter;
                        // Appended to the first read's list, so the configuration page receives
                        // both in one list.
                        result.BluetoothParameters.Add(firmwareResult);                        

                        await OpenProfile(result.BluetoothParameters);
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
        /// Reads only the parameters marked IsProfileParam and wraps them in a ToolkitProfile with
        /// the heater's model id and name. It then opens AddProfileNamePage in AddProfile mode.
        /// </summary>
        private async Task SaveConfigAsProfile()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    using (_dialogs.Loading(LanguageResources.ReadingPleaseWait, null, null, true, MaskType.None))
                    {
                        Logger.LogEvent($"User pressed the save config as profile button. Appliance Id: {Appliance?.ApplianceId}", nameof(ExecuteProductConfigurationCommand));

                        //First we have to read all the profile specific params for the appliance

                        ReadWriteBluetoothParamsResult result = await _bleService.ReadBluetoothParameters(ToolkitAppliance.Heater.ProductModelBluetoothParams.Where(x => x.IsProfileParam).Select(x => x).ToList());

                        // The profile is not stored here; it goes to AddProfileNamePage along with
                        // the model name.
                        var tempProfile = new ToolkitProfile { ProductModelId = ToolkitAppliance.Heater.ApplianceModelId, ToolkitProfileParams = result.BluetoothParameters, ProductModelName = ToolkitAppliance.Heater.ApplianceModel };
                        NavigationParameters param = new NavigationParameters();
                        param.Add("mode", eMode.AddProfile);
                        param.Add("toolkitProfile", tempProfile);
                        param.Add("model", ToolkitAppliance.Heater.ApplianceModel);
                        await NavigationService.NavigateAsync(ePageAccess.AddProfileNamePage.ToString(), param);
                    }                    
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteProductConfigurationCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Pushes another details page for the same pair with the chosen side. allowedToUseLinks
        /// false keeps that page from opening a further one, which bounds the stack that
        /// UnlinkProduct counts.
        /// </summary>
        private async Task OpenProductDetails(bool isWallControllerView)
        {
            NavigationParameters param = new NavigationParameters();
            param.Add("selectedToolkitAppliance", ToolkitAppliance);
            param.Add("isWallControllerView", isWallControllerView);
            param.Add("allowedToUseLinks", false);

            Logger.LogEvent($"User pressed the product details button. Appliance Id: {Appliance?.ApplianceId}", nameof(ExecuteProductConfigurationCommand));

            await NavigationService.NavigateAsync(ePageAccess.ProductDetailsPage.ToString(), param);
        }

        /// <summary>
        /// Wraps the read values in a profile for the heater's model and type. It passes
        /// isServerProfile as false, together with the heater and the pair. Errors are logged, and
        /// the navigation result is not examined.
        /// </summary>
        private async Task OpenProfile(List<BluetoothParameter> bluetoothParameters)
        {
            try
            {
                var toolkitProfile = new ToolkitProfile()
                {
                    ProductModelId = ToolkitAppliance.Heater.ApplianceModelId,
                    ProductTypeName = ToolkitAppliance.Heater.ApplianceType,
                    ToolkitProfileParams = bluetoothParameters
                };

                NavigationParameters param = new NavigationParameters();
                param.Add("selectedProfile", toolkitProfile);
                param.Add("isServerProfile", false);
                param.Add("appliance", ToolkitAppliance.Heater);
                param.Add("toolkitAppliance", ToolkitAppliance);
                var result = await NavigationService.NavigateAsync(ePageAccess.ProductConfigurationPage.ToString(), param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        #endregion

        #region navigation


        //Close command
        private async void ExecuteCloseCommand(object obj)
        {
            // Goes back with loadFromCache and updateDisplay, so the previous page receives the
            // same reload request that claim, release and unlink use after changing the cached
            // Products list.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {   
                    NavigationParameters param = new NavigationParameters();
                    param.Add("loadFromCache", true);
                    param.Add("updateDisplay", true);
                    await NavigationService.GoBackAsync(param);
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

        #endregion
    }
}
