using System;
using System.Threading.Tasks;
using Prism.Navigation;
using ConfigR.Common.Constants;
using ConfigR.Services;
using MobileControls.Common.Utils;
using ConfigR.Resx;
using ConfigR.Model;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Plugin.BLE.Abstractions.EventArgs;
using ConfigR.Common.Util;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// Viewmodel for dialog that handles connecting to a network appliance
    /// </summary>
    public class DialogConnectToApplianceBLEViewModel : BaseViewModel
    {
        /// <summary>
        /// BLE Service
        /// </summary>
        private BLEService _bleService;

        /// <summary>
        /// Is this the first time we have discovered the appliance with ths scan.
        /// If not then we should ignore.
        /// </summary>
        private bool _alreadyDiscovered = false;

        /// <summary>
        /// Scan retry count
        /// </summary>
        private int _retryScanCount = 0; 


        /// <summary>
        /// Retry dropped connection count
        /// </summary>
        private int _retryDroppedConnectionCount = 0;


        /// <summary>
        /// Time that the timer started at
        /// </summary>
        private DateTime _timerStartTime = DateTime.Now;

        /// <summary>
        /// Is downloading file for firmware update
        /// </summary>
        private bool _firmware;


        /// <summary>
        /// The information about what kind of bonded device to connect to
        /// </summary>
        private PairingType _pairingType;


        /// <summary>
        /// Status msg - i.e. searching, connecting, connected.
        /// </summary>
        private string _statusMessage = LanguageResources.InitalizingPleaseWait;

        /// <summary>
        /// Status msg - i.e. searching, connecting, connected.
        /// </summary>
        public string StatusMessage
        {
            get { return _statusMessage; }
            set { SetProperty(ref _statusMessage, value); }
        }


        /// <summary>
        /// Network appliance we are attempting to connect to
        /// </summary>
        private Appliance _appliance;
        
        /// <summary>
        /// Mode that the dialog is to operate in
        /// </summary>
        private EConnectToApplianceMode _mode;

        /// <summary>
        /// Viewmodel for dialog that handles connecting to a network appliance
        /// </summary>
        public DialogConnectToApplianceBLEViewModel(INavigationService navigationService, BLEService bleService) : base(navigationService)
        {
            // BLEService carries out scanning, pairing and closing connections. This viewmodel
            // only drives the flow and reports the result.
            _bleService = bleService;
        }

        /// <summary>
        /// Can be called when the page is first navigated to
        /// </summary>
        /// <param name="parameters"></param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("appliance"))
                {
                    // If "appliance" is missing, _appliance stays null and the PairingType
                    // initializer below throws. The catch logs that, and _pairingType is left
                    // null.
                    _appliance = parameters.GetValue<Appliance>("appliance");
                }

                if (parameters.ContainsKey("mode"))
                {
                    // If "mode" is missing, the mode stays at the enum's default value. In the
                    // same way, "firmware" defaults to false.
                    _mode = parameters.GetValue<EConnectToApplianceMode>("mode");
                }

                if (parameters.ContainsKey("firmware"))
                {
                    _firmware = parameters.GetValue<bool>("firmware");
                }

                // Wall controllers are paired without an RTC write. BleAdapter_DeviceDiscovered
                // may later raise the connection interval and set Firmware.
                _pairingType = new PairingType
                {
                    IsWriteRtc = !_appliance.IsWallController,
                    TestCharacteristic = "0000100E-0000-1000-8000-00805F9B34FB",
                    ConnectionInterval = ConnectionInterval.Normal
                };
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), GetType().ToString());
            }
        }

        /// <summary>
        /// Called when the page is first navigated to
        /// </summary>
        /// <param name="parameters"></param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Both retry budgets start over on each navigation to the dialog, so attempts from
                // an earlier visit do not count.
                _retryDroppedConnectionCount = 0;
                _retryScanCount = 0;
                await StartScanningAndBonding();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), nameof(DialogConnectToApplianceBLEViewModel), _appliance?.ApplianceId);
                await CloseDialogWithResult(EConnectToApplianceResult.ConnectionFailed);
            }
        }

        /// <summary>
        /// Start a BLE scan looking for the device we want to pair with, 
        /// pair with it when we have found it and then attempt to bond with it
        /// </summary>
        private async Task StartScanningAndBonding()
        {
            try
            {
                StatusMessage = _mode == EConnectToApplianceMode.Reconnect ? LanguageResources.DeviceDisconnectedReconnecting : LanguageResources.SearchingPleaseWait;

                ///Slight delay before starting BLE scan so the user can see the status msg telling 
                ///them we are searching
                await Task.Delay(300).ConfigureAwait(true);

                Logger.LogEvent($"Starting scan for 30 seconds.  Looking for appliance {_appliance?.ApplianceId}.  BLE Name: {_appliance?.BleIdentifier}", nameof(StartScanningAndBonding), GetType().ToString());

                // Handlers are removed before being added. Each retry therefore leaves exactly one
                // subscription per event, and removing a handler that is not attached does
                // nothing.
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= BleAdapter_DeviceDiscovered;
                CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed -= BLEAdapter_ScanTimeoutElapsed;

                _alreadyDiscovered = false;
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered += BleAdapter_DeviceDiscovered;
                CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed += BLEAdapter_ScanTimeoutElapsed;

                /// since we do not get a "discovered" message if the device 
                /// was already connected.  So lets check to see if it is connected.
                IReadOnlyList<IDevice> systemDevices = null;
                // On iOS, the connected or paired lookup is filtered by the listed service UUIDs.
                // On other platforms, null is passed with no filter.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Guid[] serviceUuids = new Guid[]
                    {
            new Guid("00000000-0000-1000-8000-00805F9B34FB"),
            new Guid("00000000-0001-1000-8000-00805F9B34FB"),
            new Guid("00000000-0002-1000-8000-00805F9B34FB"),
            new Guid("00000000-0003-1000-8000-00805F9B34FB"),
            new Guid("00060000-F8CE-11E4-ABF4-0002A5D5C51C"),
                    };
                    systemDevices = CrossBluetoothLE.Current.Adapter.GetSystemConnectedOrPairedDevices(serviceUuids);
                }
                else
                {
                    systemDevices = CrossBluetoothLE.Current.Adapter.GetSystemConnectedOrPairedDevices(null);
                }

                // A device the system already holds connected produces no discovery event. A
                // matching device, by normal or OTA name, is therefore handed straight to the
                // discovery handler and the scan is skipped.
                foreach (var systemDevice in systemDevices)
                {
                    if (systemDevice.State != DeviceState.Disconnected && (systemDevice.Name == _appliance?.BleIdentifier || systemDevice.Name == _appliance?.FirmwareDetails.GetOTABleIdentifier()))
                    {
                        BleAdapter_DeviceDiscovered(null, new Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs { Device = systemDevice });
                        return;
                    }
                }
                // The scan runs for 5000 ms. If it ends with no match,
                // BLEAdapter_ScanTimeoutElapsed decides whether to retry or close.
                await _bleService.StartScanning(5000, true);
            }
            catch (BluetoothNotSwitchedOnException)
            {
                Logger.LogEvent($"BLE is not turned on.  Looking for appliance {_appliance?.ApplianceId}.  BLE Name: {_appliance?.BleIdentifier}", nameof(StartScanningAndBonding), GetType().ToString());
                await CloseDialogWithResult(EConnectToApplianceResult.BLEIsNotTurnedOn);
            }
            catch (Exception ex)
            {
                Logger.LogEvent($"Exception on StartScanningAndBonding. {ex.Message}.  Looking for appliance {_appliance?.ApplianceId}.  BLE Name: {_appliance?.BleIdentifier}", nameof(StartScanningAndBonding), GetType().ToString());
                Logger.LogException(ex, nameof(StartScanningAndBonding), nameof(DialogConnectToApplianceBLEViewModel), _appliance?.ApplianceId);
                await CloseDialogWithResult(EConnectToApplianceResult.BLEStartScanError);
            }
            finally
            {
                // This runs on every exit path, including the early return after a system-device
                // match.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Called when the BLE plugin has discovered a device
        /// </summary>
        private async void BleAdapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            bool claimedDevice = false;
            try
            {
                // The name is trimmed before comparing. Devices with no name never match.
                string deviceName = e?.Device?.Name?.Trim();
                if (deviceName != null && (deviceName == _appliance?.BleIdentifier || deviceName == _appliance?.FirmwareDetails.GetOTABleIdentifier()) && !_alreadyDiscovered)
                {
                    _alreadyDiscovered = true;
                    claimedDevice = true;
                    // A name starting with "BL" marks the appliance as in bootloader mode and
                    // switches to the High connection interval before pairing.
                    if (deviceName.StartsWith("BL"))
                    {
                        _appliance.FirmwareDetails.IsInBootloaderMode = true;
                        _pairingType.ConnectionInterval = ConnectionInterval.High;
                    }
                    _pairingType.Firmware = _firmware;
                    Logger.LogEvent($"Stop scanning for devices - device found: {e?.Device?.Name}.  Appliance ID {_appliance?.ApplianceId}", nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectToApplianceBLEViewModel));
                    // Scanning stops before pairing, so no further discovery callbacks arrive
                    // while pairing is under way.
                    await _bleService.StopScanning().ConfigureAwait(false);

                    StatusMessage = _mode == EConnectToApplianceMode.Reconnect ? LanguageResources.DeviceDisconnectedReconnecting : LanguageResources.SearchingPleaseWait;

                    // Pairing is limited to 45 seconds by TimeoutAfter. Any exception it raises is
                    // handled by the catch blocks below.
                    bool pairedWithDevice = await _bleService.PairWithDevice(e.Device, _appliance, _pairingType).TimeoutAfter(TimeSpan.FromSeconds(45)).ConfigureAwait(false);

                    if (pairedWithDevice)
                    {
                        _retryDroppedConnectionCount = 0;
                        Logger.LogEvent($"Paired with BLE Device: {e.Device?.Name}. Appliance ID {_appliance?.ApplianceId}", nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectToApplianceBLEViewModel));
                        StatusMessage = LanguageResources.Connected;
                        // The Connected message stays on screen for one second before the dialog
                        // closes.
                        await Task.Delay(1000);
                        await CloseDialogWithResult(EConnectToApplianceResult.ConnectionSucceeded);
                    }
                    else
                    {
                        await CloseDialogWithResult(EConnectToApplianceResult.ConnectionFailed);
                    }
                }
            }
            catch (PeerRemovedBondException peerRemovedEx)
            {
                Logger.LogEvent($"Peer Removed Exception in BleAdapter_DeviceDiscovered {e?.Device?.Name}. Appliance ID {_appliance?.ApplianceId} Ex:{peerRemovedEx.Message}", nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectToApplianceBLEViewModel));
                await CloseDialogWithResult(EConnectToApplianceResult.BLEPeerRemovedBondError);
            }
            catch (MtuTimeoutException mtuTimeoutEx) when (_retryDroppedConnectionCount < 3)
            {
                // The filter checks the counter before it is increased, so counts 0, 1 and 2
                // retry. A fourth dropped connection falls through to the general handler.
                Logger.LogEvent($"Device disconnected while trying to connect - attempt {_retryDroppedConnectionCount} of {3}. Appliance ID {_appliance?.ApplianceId}.  Ex message received: {mtuTimeoutEx.Message}", nameof(BleAdapter_DeviceDiscovered), "BaseViewModelWithBLE");
                _retryDroppedConnectionCount++;
                // Handlers are cleared before rescanning so the new scan subscribes them afresh.
                ClearEventHandlers();
                await StartScanningAndBonding();
            }
            catch (Exception ex) when (ex.Message.Contains("disconnected while") && _retryDroppedConnectionCount < 3)
            {
                // A dropped connection that is not an MtuTimeoutException is recognised only by
                // this text in the message. It shares the same three-retry budget.
                Logger.LogEvent($"Device disconnected while trying to connect - attempt {_retryDroppedConnectionCount} of {3}. Appliance ID {_appliance?.ApplianceId}.  Ex message received: {ex.Message}", nameof(BleAdapter_DeviceDiscovered), "BaseViewModelWithBLE");
                _retryDroppedConnectionCount++;
                ClearEventHandlers();
                await StartScanningAndBonding();
            }
            catch (Exception ex)
            {
                // The budget resets when the dialog closes with a bonding error.
                _retryDroppedConnectionCount = 0;
                Logger.LogEvent($"Exception in BleAdapter_DeviceDiscovered {e?.Device?.Name}. Appliance ID {_appliance?.ApplianceId} Ex:{ex.Message}", nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectToApplianceBLEViewModel));
                Logger.LogException(ex, nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectToApplianceBLEViewModel), $"{_appliance?.ApplianceId} {e?.Device?.Name}");
                await CloseDialogWithResult(EConnectToApplianceResult.BLEBondingError);
            }
            finally
            {
                // This runs on every exit of the call that claimed the device, including after a retry has started a new scan.
                if (claimedDevice)
                {
                    _alreadyDiscovered = false;
                }
            }
        }
        
        /// <summary>
        /// Invoked if the scan timeout elapses without matching our appliance
        /// </summary>
        private async void BLEAdapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            try
            {
                // Only Reconnect mode retries the scan: up to 3 more scans, each after a
                // one-second pause. Any other mode closes at the first timeout.
                if (_mode == EConnectToApplianceMode.Reconnect && _retryScanCount < 3)
                {
                    _retryScanCount++;
                    await Task.Delay(1000);
                    ClearEventHandlers();
                    await StartScanningAndBonding();
                }
                else
                {
                    Logger.LogEvent("Scan timeout - closing dialog.  Appliance ID: " + _appliance?.ApplianceId + ".  BLE Identifier: " + _appliance?.BleIdentifier + ".", nameof(BLEAdapter_ScanTimeoutElapsed), GetType().ToString());
                    await CloseDialogWithResult(EConnectToApplianceResult.BLEScanTimeout);
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are only logged, so a failure during a retry leaves the dialog
                // open.
                Logger.LogException(ex, nameof(BLEAdapter_ScanTimeoutElapsed), nameof(DialogConnectToApplianceBLEViewModel), _appliance?.ApplianceId);
            }
        }




        /// <summary>
        /// Close the dialog and return some result information back
        /// to the caller
        /// </summary>
        /// <param name="result">Result to return to caller</param>
        /// <param name="readBluetoothParamsResult">Results of reading all parameters from appliance</param>
        private async Task CloseDialogWithResult(EConnectToApplianceResult result, ReadWriteBluetoothParamsResult readBluetoothParamsResult = null)
        {
            // Handlers are removed first, so no late scan event can act after the dialog has
            // closed.
            ClearEventHandlers();

            // On either success result the BLE connection is left open for the caller. On every
            // other result it is closed.
            if (result != EConnectToApplianceResult.ConnectionSucceeded && result != EConnectToApplianceResult.ConnectionSucceededParametersRead)
            {
                await _bleService.CloseActiveBleConnectionsIfAny(false);
            }

            // The caller always gets the result and the mode the dialog ran in.
            NavigationParameters param = new NavigationParameters {
                { "connectionResult", result },
                { "connectToApplianceMode", _mode },
                { "connected", true }
            };

            if (readBluetoothParamsResult != null)
            {
                param.Add("readBluetoothParamsResult", readBluetoothParamsResult);
            }

            Logger.LogEvent($"Navigating back from DialogConnectToApplianceBLEViewModel. Appliance ID {_appliance?.ApplianceId}", nameof(CloseDialogWithResult), nameof(DialogConnectToApplianceBLEViewModel));
            await NavigationService.GoBackAsync(param);
        }

        /// <summary>
        /// Remove any event handlers
        /// </summary>
        private void ClearEventHandlers()
        {
            try
            {
                // The adapter is checked before each removal. Any exception is ignored, because
                // this runs on cleanup and retry paths that must carry on.
                if (CrossBluetoothLE.Current.Adapter != null)
                {
                    CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= BleAdapter_DeviceDiscovered;
                }
                if (CrossBluetoothLE.Current.Adapter != null)
                {
                    CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed -= BLEAdapter_ScanTimeoutElapsed;
                }
            }
            catch
            {
                //nothing to do
            }
        }
    }
}
