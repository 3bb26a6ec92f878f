/*
 * Drives the page where the user puts a product into Bluetooth pairing mode before the app
 * connects to it over BLE. Initialize reads the navigation parameters to pick a page mode (adding
 * a new product or just reconnecting) and to choose title, body text, button label and image from
 * the appliance type. The Next command starts the BLE connection through the base class, and the
 * overridden DeviceConnected then reads the device's software version, reports it to the API and
 * navigates on according to the page mode. The Close and wall-controller commands only open
 * confirmation dialogs, and their confirm buttons navigate back. Every command shares the base
 * CanNavigate flag, so only one navigation runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using ConfigR.Common.Constants;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using ConfigR.Services;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// Page view model for the Bluetooth connect step, built on the base class that owns the BLE
    /// service, dialogs and connection callbacks.
    /// </summary>
    public class AddProductBLEViewModel : BaseViewModelWithBLE
    {
        /// <summary>
        /// API client, used only to record the firmware version read from a connected device.
        /// </summary>
        readonly IAPIService _apiService;

        /// <summary>
        /// The navigation, dialog and BLE dependencies go to the base class, and the API service is
        /// kept here for ReadFirmwareVersion.
        /// </summary>
        public AddProductBLEViewModel(INavigationService navigationService, DialogMessages dialogMessages, BLEService bleService, IAPIService apiService) : base(navigationService, dialogMessages, bleService)
        {
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            WallControllerNotAvailableCommand = new Command(ExecuteWallControllerNotAvailableCommand);
        }

        #region Commands

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand WallControllerNotAvailableCommand { get; set; }

        #endregion

        #region Properties

        private string _pageTitle;
        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        private string _buttonText;
        public string ButtonText
        {
            get => _buttonText;
            set => SetProperty(ref _buttonText, value);
        }

        /// <summary>
        /// Shows the wall-controller-not-available link. It is set only when the page is opened
        /// from the unlink-from-wall-controller confirmation.
        /// </summary>
        private bool _displayWallControllerNotAvailable;
        public bool DisplayWallControllerNotAvailable
        {
            get => _displayWallControllerNotAvailable;
            set => SetProperty(ref _displayWallControllerNotAvailable, value);
        }

        private string _subtitle;
        public string Subtitle
        {
            get => _subtitle;
            set => SetProperty(ref _subtitle, value);
        }

        private string _body;
        public string Body
        {
            get => _body;
            set => SetProperty(ref _body, value);
        }

        private string _imageSource;
        public string ImageSource
        {
            get => _imageSource;
            set => SetProperty(ref _imageSource, value);
        }

        /// <summary>
        /// NewProduct when an addApplianceRequest parameter arrived and JustConnecting otherwise.
        /// DeviceConnected branches on it to pick the next page.
        /// </summary>
        private EAddProductBLEPageMode _pageMode;
        /// <summary>
        /// The add request received from the previous page, handed on unchanged to the product name
        /// page in NewProduct mode.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest;
        /// <summary>
        /// Parameters from the calling page that are carried through this page and returned to it
        /// when going back in JustConnecting mode.
        /// </summary>
        private INavigationParameters _paramsToPassOn;

        #endregion

        /// <summary>
        /// Every exception here is logged and swallowed, so a missing appliance or a failed
        /// parameter read leaves the page with whatever texts were already set rather than stopping
        /// navigation.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);

                // Reset first, so the link stays hidden unless the context item below asks for it.
                DisplayWallControllerNotAvailable = false;
                #region selectedcontextitem is either at top level or in the paramsToPassOn

                eDialogItems? selectedContextItem = null;

                if (parameters.ContainsKey("selectedContextItem"))
                    selectedContextItem = parameters.GetValue<eDialogItems>("selectedContextItem");

                // This check runs after the top-level lookup, so a selectedContextItem inside
                // paramsToPassOn overrides a top-level one when both are present.
                if (parameters.ContainsKey("paramsToPassOn"))
                {
                    _paramsToPassOn = parameters.GetValue<INavigationParameters>("paramsToPassOn");

                    if (_paramsToPassOn is not null && _paramsToPassOn.ContainsKey("selectedContextItem"))
                        selectedContextItem = _paramsToPassOn.GetValue<eDialogItems>("selectedContextItem");
                }

                #endregion

                // A null selectedContextItem does not match the pattern, so the link stays hidden
                // when neither parameter set carries the key.
                if (selectedContextItem is eDialogItems.UnlinkFromWallControllerConfirmation)
                {
                    DisplayWallControllerNotAvailable = true;
                }
                
                // The presence of the request alone decides the mode. Its value is stored as given
                // and is not checked for null.
                if (parameters.ContainsKey("addApplianceRequest"))
                {
                    _pageMode = EAddProductBLEPageMode.NewProduct;

                    _addApplianceRequest =
                        parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
                }
                else
                {
                    _pageMode = EAddProductBLEPageMode.JustConnecting;
                }

                //if this is coming back, then paramsToPassOn would be passed back in the INavigationParameters
                if (parameters.ContainsKey("paramsToPassOn"))
                {
                    _paramsToPassOn = parameters.GetValue<INavigationParameters>("paramsToPassOn");
                }

                // Without an appliance parameter, the page texts and image keep their previous
                // values.
                if (parameters.ContainsKey("appliance"))
                {
                    Appliance = parameters.GetValue<Appliance>("appliance");
                    
                    bool firmwareUpdateComplete = false;
                    // firmwareUpdateComplete is read only when carried-through parameters exist
                    // and otherwise stays false.
                    if (_paramsToPassOn !=null)
                        firmwareUpdateComplete = _paramsToPassOn.GetValue<bool>("firmwareUpdateComplete");
                    
                    // ApplianceType is matched against exact strings, and any other value, null
                    // included, falls to the default texts. A null Appliance throws here and ends
                    // in the catch below.
                    switch (Appliance.ApplianceType)
                    {
                        case "Wall Controller":
                            PageTitle = LanguageResources.ConnectToWallController;
                            // The same rule holds in every branch: NewProduct shows the
                            // action-required subtitle and reconnecting shows the enable-Bluetooth
                            // subtitle.
                            Subtitle = _pageMode == EAddProductBLEPageMode.NewProduct ? LanguageResources.ActionRequired : LanguageResources.EnableBluetooth;

                            // After a completed firmware update, the wall controller gets the
                            // finalise text instead of the normal connection instructions.
                            if (firmwareUpdateComplete)
                                Body = LanguageResources.ConnectToWallControllerFinaliseDetail;
                            else
                                Body = LanguageResources.WallControllerConnectInstructions;

                            ButtonText = LanguageResources.ICanSeeAPPOnTheProduct;
                            ImageSource = "img_info_productbt_wdc";
                            break;
                        case "Storage Heater":
                            PageTitle = LanguageResources.ConnectToStorageHeater;
                            Subtitle = _pageMode == EAddProductBLEPageMode.NewProduct ? LanguageResources.ActionRequired : LanguageResources.EnableBluetooth;
                            // The storage heater follows the same rule, switching to its reboot
                            // variant once the firmware update is complete.
                            Body = firmwareUpdateComplete ? LanguageResources.EnableBluetoothStorageHeaterDetailReboot : LanguageResources.EnableBluetoothStorageHeaterDetail;
                            ButtonText = LanguageResources.IPressedTheButton;
                            ImageSource = "img_info_productbt_vfe";
                            break;
                        default:
                            PageTitle = LanguageResources.ConnectToPLXENC;
                            Subtitle = _pageMode == EAddProductBLEPageMode.NewProduct ? LanguageResources.ActionRequired : LanguageResources.EnableBluetooth;
                            Body = LanguageResources.EnableBluetoothPLXENCDetail;
                            ButtonText = LanguageResources.IPressedTheButton;
                            ImageSource = "img_info_productbt_plx";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Picks up paramsToPassOn again when the page is reached by navigation, which Initialize
        /// does not cover when it does not run.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                if (parameters.ContainsKey("paramsToPassOn"))
                {
                    _paramsToPassOn = parameters.GetValue<INavigationParameters>("paramsToPassOn");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Override called by the base class once the BLE link is up. The firmware version is read
        /// before any navigation, so Appliance.FirmwareVersion is already updated when the
        /// appliance is handed on.
        /// </summary>
        public override async Task DeviceConnected()
        {
            try
            {
                await ReadFirmwareVersion();

                if (_pageMode == EAddProductBLEPageMode.NewProduct)
                {
                    // In NewProduct mode the appliance and the original add request go to the
                    // product name page. The "../" prefix replaces this page rather than stacking
                    // on top of it.
                    NavigationParameters param = new NavigationParameters
                    {
                        {"appliance", Appliance},
                        {"addApplianceRequest", _addApplianceRequest}
                    };

                    Logger.LogEvent($"Device connected.  Going to product name page.  Appliance Id: {Appliance?.ApplianceId}");

                    await NavigationService.NavigateAsync("../AddProductNamePage", param);
                }
                else if (_pageMode == EAddProductBLEPageMode.Firmware)
                {
                    // Returns the appliance and the page mode under the key "_pageMode" to the
                    // previous page.
                    NavigationParameters param = new NavigationParameters
                    {
                        {"appliance", Appliance}, {"_pageMode", _pageMode}
                    };

                    Logger.LogEvent($"Device connected - page mode is Firmware.  Going back.  Appliance Id: {Appliance?.ApplianceId}");

                    await NavigationService.GoBackAsync(param);
                }
                else if (_pageMode == EAddProductBLEPageMode.FirmwareComplete)
                {
                    // Replaces this page with the firmware update dialog, passing the same
                    // appliance and mode pair.
                    NavigationParameters param = new NavigationParameters
                    {
                        {"appliance", Appliance}, {"_pageMode", _pageMode}
                    };

                    Logger.LogEvent($"Device connected.  Going to Dialog Update Firmware.  Appliance Id: {Appliance?.ApplianceId}");

                    await NavigationService.NavigateAsync("../DialogUpdateFirmware", param);
                }
                else
                {
                    // JustConnecting path: reports the connected appliance back to the caller and
                    // returns the carried-through parameters.
                    NavigationParameters param =
                        new NavigationParameters
                        {
                            {"bootloaderMode", $"{App.TargetBleDevice}" != Appliance.BleIdentifier},
                            {"currentAppliance", Appliance},
                            {"updateDisplay", true},
                            {"paramsToPassOn", _paramsToPassOn}
                        };

                    Logger.LogEvent($"Device connected.  Going back.  Appliance Id: {Appliance?.ApplianceId}");

                    await NavigationService.GoBackAsync(param);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null Appliance in ReadFirmwareVersion, ends here. The
                // error is handled and then a could-not-add dialog with a single OK button is
                // pushed.
                HandleError(ex);

                CommonDialogConfig dialogConfig = new CommonDialogConfig(
                    LanguageResources.CouldNotAddAppliance,
                    LanguageResources.CouldNotAddApplianceDetail);

                dialogConfig.Buttons = new List<DialogButton>
                {
                    new DialogButton
                    {
                        ButtonText = LanguageResources.OKUppercase
                    }
                };

                NavigationParameters param = new NavigationParameters
                {
                    {"commonDialogConfig", dialogConfig}
                };

                await NavigationService.NavigateAsync("CommonDialog", param);
            }
        }

        /// <summary>
        /// Lost connections need no handling on this page, so both callbacks return an already
        /// completed task.
        /// </summary>
        public override Task DeviceConnectionLost()
        {
            return Task.FromResult(true);
        }

        public override Task DeviceConnectionLostAndNotRepairable()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// async void, because it is bound as a Command handler. The try/catch keeps exceptions
        /// from escaping, and finally re-opens CanNavigate.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            // A press while another navigation or connection attempt holds the flag is ignored.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent($"User has pressed the next button starting BLE connection.  Appliance Id: {Appliance?.ApplianceId}");

                    // The connection runs in Normal mode, and its success arrives later through
                    // the DeviceConnected override, not through this await.
                    await InitiateConnectionOverBLE(EConnectToApplianceMode.Normal, false);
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
        /// Asks the user to confirm unlinking without a reachable wall controller, and on Proceed
        /// returns to the previous page with a flag saying so.
        /// </summary>
        private async void ExecuteWallControllerNotAvailableCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent($"User has pressed the Wall Controller not available link.  Appliance Id: {Appliance?.ApplianceId}");

                    CommonDialogConfig dialogConfig = new CommonDialogConfig(
                        LanguageResources.Warning, LanguageResources.UnlinkingWarning);

                    // Cancel has no action, so it only closes the dialog. Proceed holds the
                    // navigation logic.
                    dialogConfig.Buttons = new List<DialogButton>
                    {
                        new DialogButton
                        {
                            ButtonText = LanguageResources.Cancel,
                        },
                        new DialogButton
                        {
                            ButtonText = LanguageResources.Proceed,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                CanNavigate = false;

                                try
                                {
                                    NavigationParameters param = new NavigationParameters
                                    {
                                        { "wallcontrollerconnectionnotavailable", true }
                                    };

                                    Logger.LogEvent($"User confirmed they want to proceed. UnLinking when Wall Controller not available.  Appliance Id: {Appliance?.ApplianceId}");

                                    await NavigationService.GoBackAsync(param);

                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }
                        }
                    };

                    NavigationParameters parms = new NavigationParameters
                    {
                        {"commonDialogConfig", dialogConfig}
                    };

                    // The outer finally runs once this navigation call returns, not when the user
                    // answers the dialog.
                    await NavigationService.NavigateAsync("CommonDialog", parms);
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
        /// Confirms cancelling the whole flow. Only the Yes button navigates, going back with a
        /// cancel result.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent($"User has pressed the close button showing confirmation popup.  Appliance Id: {Appliance?.ApplianceId}");

                    CommonDialogConfig dialogConfig = new CommonDialogConfig(
                        LanguageResources.AreYouSureTitle,
                        LanguageResources.AreYouSureYouWantToCancel);

                    dialogConfig.Buttons = new List<DialogButton>
                    {
                        new DialogButton
                        {
                            // No has no action, so it only closes the dialog and the user stays on
                            // this page.
                            ButtonText = LanguageResources.NoUppercase,
                        },
                        new DialogButton
                        {
                            ButtonText = LanguageResources.YesUppercase,
                            ButtonAction = async () =>
                            {
                                CanNavigate = false;
                                try
                                {
                                    // The ConfirmCancel message comes from the shared
                                    // DialogMessages instance, and its Result is set to "Button2"
                                    // before it is sent back, so the previous page receives it
                                    // marked with that result.
                                    DialogMessage returnMessage = _dialogMessages.ConfirmCancel;
                                    returnMessage.Result = "Button2";

                                    NavigationParameters param = new NavigationParameters
                                    {
                                        { "message", returnMessage },
                                        { "cancel", true }
                                    };

                                    Logger.LogEvent($"User confirmed they want to cancel.  Going back.  Appliance Id: {Appliance?.ApplianceId}");

                                    await Task.Delay(100);

                                    await NavigationService.GoBackAsync(param);
                                }
                                finally
                                {
                                    // The flag is reset even if going back throws, so the page's
                                    // buttons cannot stay locked.
                                    CanNavigate = true;
                                }
                            }
                        }
                    };

                    NavigationParameters parms = new NavigationParameters
                    {
                        {"commonDialogConfig", dialogConfig}
                    };

                    await NavigationService.NavigateAsync("CommonDialog", parms);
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
        /// Best-effort firmware version sync. Failures in reading the device or calling the API are
        /// logged and swallowed so that DeviceConnected still navigates.
        /// </summary>
        private async Task ReadFirmwareVersion()
        {
            // Taken outside the try so the catch can log it. A null Appliance therefore throws to
            // DeviceConnected instead of being swallowed here.
            var applianceId = Appliance.ApplianceId;

            try
            {
                // The using declaration disposes the loading overlay when the try block exits, on
                // success or on an exception.
                using var dlg = _dialogs.Loading(LanguageResources.ReadingPleaseWait,
                    maskType: MaskType.Black);

                List<BluetoothParameter> param = new List<BluetoothParameter>
                {
                    new SwVersionParameter()
                };

                ReadWriteBluetoothParamsResult swVersionResult =
                    await _bleService.ReadBluetoothParameters(param);

                // The first SwVersionParameter in the result is used. If there is none, nothing is
                // sent and FirmwareVersion is left as it was.
                SwVersionParameter swVersionParameter =
                    swVersionResult.BluetoothParameters.OfType<SwVersionParameter>().FirstOrDefault();

                if (swVersionParameter != null)
                {
                    var version = swVersionParameter.UIVersion;

                    Logger.LogEvent(
                        $"Calling API to update firmware version.  Appliance ID: {applianceId}.  Version: {version}");

                    // The local FirmwareVersion is assigned only after this call completes. If the
                    // API call throws, the appliance keeps its old version.
                    await _apiService.UpdateFirmwareVersion(new UpdateFirmwareRequest
                    {
                        ApplianceId = applianceId,
                        NewVersion = version
                    });

                    //Put into the FirmwareVersion
                    Appliance.FirmwareVersion = version;
                }
            }
            catch (Exception ex)
            {
                Logger.LogEvent(
                    $"Could not load sw version from device. Appliance Id: {applianceId} Ex: {ex.Message}");
            }
        }
    }
}
