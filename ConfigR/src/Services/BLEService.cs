/*
 * Runs one Bluetooth LE session with an appliance through the Plugin.BLE adapter. It covers
 * scanning, connecting and bonding, discovering characteristics, and reading and writing typed
 * parameters by characteristic id. PairWithDevice fills the shared BleDevice field with the
 * connected device, its appliance id and a flat list of characteristics. Later reads, writes,
 * profile, firmware, security and disconnect calls all look characteristics up in that list.
 * BleDevice is cleared by the adapter's disconnect events, by both disconnect methods and by the
 * connection checks, so callers must pair again after any of these. Higher-level operations build
 * parameter lists and funnel them through ReadBluetoothParameters or WriteBluetoothParameters,
 * each BLE step running under a freshly created timed cancellation token.
 */
using ConfigR.Common.Constants;
using ConfigR.Common.DependancyService;
using ConfigR.Common.Util;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using MobileControls.Common.Utils;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ConfigR.Services
{
    /// <summary>
    /// Session state lives in instance fields, while the adapter it drives is the single
    /// CrossBluetoothLE.Current, so separate instances would track separate sessions over the same
    /// radio.
    /// </summary>
    public class BLEService
    {
        /// <summary>
        /// The current session. Null means no paired device; it is replaced by PairWithDevice and
        /// set to null by the disconnect handler, both disconnect methods and a failed connection
        /// check, so read it again after any await instead of caching it.
        /// </summary>
        public BleDevice BleDevice;
        /// <summary>
        /// Supplies the byte blocks for the IV-write and authorize steps of the security handshake
        /// in WriteSecurityStatus.
        /// </summary>
        private readonly IAESService _aesService;
        /// <summary>
        /// Replaced rather than reused before nearly every BLE operation, so each operation gets
        /// its own timeout window; the token passed to a call is whichever source is current at
        /// that moment.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The first token source has no timeout; the scan and connect paths replace it before they
        /// use it.
        /// </summary>
        public BLEService(IAESService aesService)
        {
            _aesService = aesService;
            // Gives the field a value from the start, so code that reads the token before any
            // reset still gets a valid, uncancelled token.
            _cancellationTokenSource = new CancellationTokenSource();
        }
        /// <summary>
        /// Wraps Device.BeginInvokeOnMainThread, which only queues work, in a Task the caller can
        /// await. The returned task finishes only when the async action itself completes, and an
        /// exception from the action faults that task instead of being lost on the UI thread.
        /// </summary>
        public static Task OnMainThreadAsync(Func<Task> action)
        {
            var tcs = new TaskCompletionSource<object>();

            // The lambda is async void from the dispatcher's view, so the try/catch below is the
            // only place its failures can be observed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await action();
                    // The result object carries no meaning; it only moves the task to completed.
                    tcs.SetResult(new object());
                }
                catch (Exception ex)
                {
                    // Passes the original exception to the awaiting caller, so a failed scan,
                    // connect or disconnect surfaces at the await of OnMainThreadAsync.
                    tcs.SetException(ex);
                }
            });

            return tcs.Task;
        }
        #region Scanning and connecting to device 
        /// <summary>
        /// Starts an asynchronous scan that stops itself after timeout milliseconds (5000 by
        /// default). Discovered devices are reported through the adapter's own events, not returned
        /// here. Throws BluetoothNotSwitchedOnException when the adapter state is anything but On,
        /// including states such as Unknown or Turning on.
        /// </summary>
        public async Task StartScanning(int timeout = 5000, bool closeExistingConnections = true) //CloseExisting connections may be false for adjusting timers on topup models, so they don't reset mtu etc...
        {
            var bluetoothIsOn = false;

            // Only the exact On state counts; every other state falls through to the exception at
            // the end.
            if (CrossBluetoothLE.Current.State == BluetoothState.On)
            {
                bluetoothIsOn = true;
            }

            if (bluetoothIsOn)
            {
                // Low-latency mode and the scan timeout are adapter-wide settings, so they also
                // apply to any scan started elsewhere afterwards.
                CrossBluetoothLE.Current.Adapter.ScanMode = ScanMode.LowLatency;
                CrossBluetoothLE.Current.Adapter.ScanTimeout = timeout;
                // Removing before adding keeps exactly one subscription of this handler per
                // instance, however many times scanning is started. Both events go to the same
                // handler, so a clean disconnect and a lost connection both clear BleDevice.
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= Adapter_DeviceDisconnected;

                CrossBluetoothLE.Current.Adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost += Adapter_DeviceDisconnected;

                // Passing false leaves any current connection and its negotiated MTU in place;
                // otherwise every named connected device is disconnected first and BleDevice is
                // cleared.
                if (closeExistingConnections)
                {
                    await CloseActiveBleConnectionsIfAny();
                }
                // A fixed 300 ms pause after closing connections and before the scan starts.
                await Task.Delay(300);

                // Scan
                await OnMainThreadAsync(async () =>
                {
                    // This source has no timeout, so the scan ends by ScanTimeout or StopScanning.
                    // A later ResetCancellationToken replaces the field but not the token already
                    // handed to the running scan.
                    _cancellationTokenSource = new CancellationTokenSource();
                    await CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync(cancellationToken: _cancellationTokenSource.Token);
                });
            }
            else
            {
                // Raised before any adapter setting is changed, so a failed call leaves no
                // handlers or scan settings behind.
                throw new BluetoothNotSwitchedOnException("Bluetooth is not switched on");
            }
        }



        /// <summary>
        /// Connects, bonds and prepares a session, returning true only when the device is ready for
        /// reads and writes. Order: connect with retries, store the device in App, bond, optionally
        /// refresh services, negotiate MTU, discover services and characteristics, check security,
        /// then either return early for bootloader/firmware sessions or verify with a test read. A
        /// failed connect or bond returns false. MTU timeouts, refresh errors and missing services
        /// throw instead.
        /// </summary>
        public async Task<bool> PairWithDevice(IDevice device, Appliance appliance, PairingType pairingType)
        {
            // A new session replaces any earlier one, and its characteristic list starts empty so
            // the discovery loop below can fill it.
            BleDevice = new BleDevice();
            BleDevice.ApplianceId = appliance.ApplianceId;
            BleDevice.Characteristics = new List<ICharacteristic>();

            Logger.LogEvent("Connecting to BLE device: " + device?.Name + ". Appliance ID " + appliance.ApplianceId);

            // ConnectToDevice makes up to four connect attempts and returns null instead of
            // throwing, except when the peer has removed its bond.
            BleDevice.TargetBleDevice = await ConnectToDevice(device);

            if (BleDevice.TargetBleDevice == null)
            {
                return false;
            }

            // Publishes the connected device and the appliance's security code through the App
            // statics before bonding, so the platform bonding code can see them.
            App.TargetBleDevice = BleDevice.TargetBleDevice;
            App.TargetBLEDevicePin = appliance.SecurityCode;

            // When bonding fails, the method skips all further steps and returns false after the 3
            // second wait at its end.
            var bonded = await DependencyService.Get<IBluetoothExtension>().CreateBond(device);

            if (bonded)
            {
                await Task.Delay(600);

                // Only firmware sessions get the service-cache refresh, with a 2 second pause on
                // each side of it; any exception from it becomes RefreshServicesException and
                // aborts pairing.
                if (pairingType.Firmware)
                {
                    try
                    {
                        //Refresh service to attempt to fix configurator not talking to wifi bootlaoder - couple of things (mtu, services)
                        await Task.Delay(2000);
                        bool refreshResult = CrossBluetoothLE.Current.Adapter.Refresh(device);
                        Logger.LogEvent($"Services refreshed: {refreshResult}. {device?.Name}.  Appliance ID {appliance.ApplianceId}");
                        await Task.Delay(2000);
                    }
                    catch (Exception e)
                    {
                        throw new RefreshServicesException("Error refreshing services: " + e.Message);
                    }
                }

                // The disconnect event handler can set BleDevice to null during any of the awaits
                // above, so the session is checked again before it is used.
                if (BleDevice == null)
                {
                    Logger.LogEvent("Ble Device is null: " + device?.Name + ".  Appliance ID " + appliance.ApplianceId);
                    return false;
                }

                // MTU is only requested when the stored size differs from the size the pairing
                // type asks for; the size the device grants, which may be smaller, is what gets
                // stored and later decides how firmware rows are split.
                if (BleDevice.MtuSize != pairingType.MtuSize)
                {
                    try
                    {
                        Logger.LogEvent($"Trying to set mtu. Current MTU: {BleDevice.MtuSize} Requested MTU: {pairingType.MtuSize} BLE Identifier: {device?.Name}. Appliance ID {appliance.ApplianceId}");
                        // An 8 second ceiling on the request; TimeoutException is turned into
                        // MtuTimeoutException, while other exceptions pass through unchanged.
                        BleDevice.MtuSize = await BleDevice.TargetBleDevice.RequestMtuAsync(pairingType.MtuSize).TimeoutAfter(TimeSpan.FromSeconds(8));
                        Logger.LogEvent($"Mtu finished {device?.Name}. Size returned: {BleDevice.MtuSize} Appliance ID {appliance.ApplianceId}");
                    }
                    catch (TimeoutException)
                    {
                        throw new MtuTimeoutException("Timed out requesting mtu.");
                    }
                }

                // A fresh 5 second window for service discovery.
                ResetCancellationToken();//Reset for discovering services.
                Logger.LogEvent("Getting services: " + device?.Name + ". Appliance ID " + appliance.ApplianceId);

                /* GetServicesAsync invokes the function for each service in a different Thread, causing IndexOutOfBounds on native side because they are not thread safe.
                 * No way to get only the services we need as this function is called to get them in the first place.
                 * So on an empty result, wait for a bit and call again.
                 */
                var services = await BleDevice.TargetBleDevice.GetServicesAsync(_cancellationTokenSource.Token);
                // A null or empty result gets one more try after 1.4 seconds; if that is also
                // empty, pairing throws CouldNotDiscoverServicesException. Both attempts reuse the
                // token created above, so they share one 5 second window.
                if (services == null || services.Count == 0)
                {
                    await Task.Delay(1400);
                    services = await BleDevice.TargetBleDevice.GetServicesAsync(_cancellationTokenSource.Token);
                    if (services == null || services.Count == 0)
                    {
                        throw new CouldNotDiscoverServicesException("Could not discover services");
                    }
                }

                // A fixed one-second pause between service discovery and characteristic discovery.
                await Task.Delay(1000);

                Logger.LogEvent("Getting characteristics: " + device?.Name + ". Appliance ID " + appliance.ApplianceId);
                //4. Can't call GetCharacteristics repeatedly. It causes IndexOUtofBounds exceptions on android native when calling from different threads.
                foreach (var service in services)
                {
                    // Each service is awaited before the next is asked, so characteristic requests
                    // never overlap; all characteristics end up in one flat list, searched by Guid
                    // everywhere else.
                    BleDevice.Characteristics.AddRange(await service.GetCharacteristicsAsync());
                }

                //Availability Check:  If an appliance is unavailable because a user has logged into it - without the security code in the app we can't connect.
                if (appliance?.ApplianceType != "Storage Heater")
                {
                    // Reading the security parameter goes through ReadBluetoothParameters, so a
                    // failed read yields null and the authorization step is skipped.
                    var security = await ReadSecurityParameter();
                    if (security != null && security.Status == ESecurityStatus.AuthorizationRequired)
                    {
                        // Runs the full handshake with the appliance's keys and requests
                        // AuthorizationRequired as the final status; on failure the device is
                        // disconnected, which also clears BleDevice, and pairing returns false.
                        var authorised = await WriteSecurityStatus(ESecurityStatus.AuthorizationRequired, appliance);
                        if (!authorised)
                        {
                            await DisconnectFromDevice();
                            return false;
                        }
                    }
                }

                // Bootloader and firmware sessions return true here without a test read; only the
                // connection interval is changed, and exceptions from that call reach the caller.
                if (appliance.FirmwareDetails.IsInBootloaderMode || pairingType.Firmware)
                {
                    /*
                    * If conversion to FW mode - happens w WIFI case S2
                    * Exceptions bubble and get handled in that code.
                    */
                    BleDevice.TargetBleDevice.UpdateConnectionInterval(pairingType.ConnectionInterval);
                    return true;
                }

                // RTC pairing returns the result of the RTC read, not of the time write; a failed
                // time write is only logged.
                if (pairingType.IsWriteRtc)
                {
                    /* This reads the characteristic, and writes RTC time
                       - we can't call normal read as it can't read characteristic, and it can't read / write 
                       to different characteristics, so it times out on different thread - happens if bytes are null
                    */
                    return await ReadCharacteristicToTestConnectionAndWriteRealTimeClock();//Async write moved into this call rather than waiting for result.
                }


                // Returns whether the named characteristic could be read; a null read is retried
                // once inside that method.
                return await ReadCharacteristicToTestConnection(pairingType.TestCharacteristic);
            }

            // Reached only when bonding fails; the 3 second pause happens before false is
            // returned.
            await Task.Delay(3000);
            return false;
        }

        /// <summary>
        /// Stops the scan on the UI thread through the adapter; it does not use the scan's
        /// cancellation token.
        /// </summary>
        public async Task StopScanning()
        {
            await OnMainThreadAsync(async () =>
            {
                await CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();
            });
        }

        /// <summary>
        /// Disconnects every connected device that has a non-empty name and always leaves BleDevice
        /// null. For each device it first writes 0x01 to a characteristic of that device's service,
        /// then falls back to the adapter's disconnect if the device still reports a connected
        /// state. A failure on one device is logged and the loop goes on to the next.
        /// </summary>
        public async Task CloseActiveBleConnectionsIfAny(bool clearAdapter = false)
        {
            try
            {
                // The ToList snapshot keeps the loop stable while disconnects change the adapter's
                // live ConnectedDevices collection.
                var connectedDevices = CrossBluetoothLE.Current.Adapter?.ConnectedDevices.Select(x => x)?.ToList();

                if (connectedDevices != null)
                {
                    foreach (var device in connectedDevices)
                    {
                        try
                        {
                            // Devices with a null or empty name are skipped and stay connected.
                            if (!string.IsNullOrEmpty(device.Name))
                            {
                                await OnMainThreadAsync(async () =>
                                {
                                    try
                                    {
                                        // The service and characteristic are fetched by fixed
                                        // Guids; if either lookup or the write fails, the
                                        // exception is logged and the state check below still
                                        // runs.
                                        var disconnectEnableService = await device.GetServiceAsync(new Guid("00000000-0002-1000-8000-00805F9B34FB"));
                                        var characterisitc = await disconnectEnableService.GetCharacteristicAsync(new Guid("0000700F-0000-1000-8000-00805F9B34FB"));
                                        await characterisitc.WriteAsync(new byte[] { 0x01 });
                                        // Gives the device 500 ms to drop the link before its
                                        // state is checked.
                                        await Task.Delay(500);
                                        Logger.LogEvent("Sent command to disconnect characteristic: " + device?.Name + ".");
                                    }

                                    catch (Exception ex)
                                    {
                                        Logger.LogEvent("Could not disconnect using disconnect characteristic. DeviceId " + device.Name + " " + ex.Message);
                                    }

                                    /*30-6-22 further testing required:  MTU off and disconnecting using disconnect characteristic will a) not disconnect and b) not allow configurator to reconnect - wiping cache and phone restart will.  */
                                    if (device.State != DeviceState.Disconnected)
                                    {
                                        // The fallback disconnect is not wrapped in the inner try,
                                        // so its failure is caught and logged by the per-device
                                        // catch.
                                        Logger.LogEvent("Device was still connected after writing to disconnect characterisitc - using normal disconnect method: " + device?.Name + ".");
                                        await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(device);
                                        Logger.LogEvent("Device disconnected: " + device?.Name + ".");
                                    }
                                    else
                                    {
                                        Logger.LogEvent("Device disconnected: " + device?.Name + ".");
                                    }
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure for one device is only logged, so the remaining devices
                            // are still processed.
                            Logger.LogException(ex);
                        }
                    }


                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            finally
            { 
                // Runs even when every disconnect failed, so the session is dropped whatever the
                // radio state.
                BleDevice = null;
            }
        }

        //27-6-2022: method that is used after connected to device, connect characteristic exists and the bluetooth module service exists
        public async Task DisconnectFromDevice()
        {
            //1-12-22 - latest plugin changes mean no longer can re-instantiate, have to use close connections after each endpoint if required and then wait 300ms to re-discover.
            try
            {
                // Disconnects the first connected device whose Name equals the session device's
                // name, using the same write-then-fallback steps as
                // CloseActiveBleConnectionsIfAny. The two counts are only logged. Other
                // connections with the same name stay open. When BleDevice is already null, the
                // names compare against null, so only a connected device with a null name could
                // match.
                int? totalnumberOfConnections = CrossBluetoothLE.Current.Adapter?.ConnectedDevices?.Count();
                Logger.LogEvent($"Total Number of connections for all devices {totalnumberOfConnections}.  Target device {BleDevice?.TargetBleDevice?.Name}");

                int? numberOfConnections = CrossBluetoothLE.Current.Adapter?.ConnectedDevices?.Count(x => x.Name == BleDevice?.TargetBleDevice?.Name);
                Logger.LogEvent($"Number of connections to close with device name: {BleDevice?.TargetBleDevice?.Name} is {numberOfConnections}");

                // Matching is by Name, not by device Id, so the first device that shares the
                // target's name is the one disconnected.
                var connectedDevice = CrossBluetoothLE.Current.Adapter?.ConnectedDevices?.FirstOrDefault(x => x.Name == BleDevice?.TargetBleDevice?.Name);

                if (connectedDevice != null)
                {
                    Logger.LogEvent("Disconnecting from device: " + connectedDevice?.Name + ".");
                    // The whole disconnect sequence runs on the UI thread, and the outer await
                    // waits for all of it, including the final count.
                    await OnMainThreadAsync(async () =>
                       {
                           try
                           {
                               // Any failure while finding or writing the disconnect
                               // characteristic is logged inside the lambda, so the state check
                               // below still runs.
                               var disconnectEnableService = await connectedDevice.GetServiceAsync(new Guid("00000000-0002-1000-8000-00805F9B34FB"));
                               var characterisitc = await disconnectEnableService.GetCharacteristicAsync(new Guid("0000700F-0000-1000-8000-00805F9B34FB"));
                               await characterisitc.WriteAsync(new byte[] { 0x01 });
                               await Task.Delay(500);
                               Logger.LogEvent("Sent command to disconnect characteristic: " + connectedDevice?.Name + ".");
                           }

                           catch (Exception ex)
                           {
                               Logger.LogEvent("Could not disconnect using disconnect characteristic. DeviceId " + connectedDevice.Name + " " + ex.Message);
                           }


                           // Disconnected is the only state that skips the adapter disconnect.
                           if (connectedDevice.State != DeviceState.Disconnected)
                           {
                               Logger.LogEvent("Device was still connected after writing to disconnect characterisitc - using normal disconnect method: " + connectedDevice?.Name + ".");
                               await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(connectedDevice);
                               Logger.LogEvent("Device disconnected: " + connectedDevice?.Name + ".");
                           }
                           else
                           {
                               Logger.LogEvent("Device disconnected: " + connectedDevice?.Name + ".");
                           }
                           // Counted after the disconnect, so comparing it with the first logged
                           // total shows whether the connection list shrank.
                           int? totalnumberOfConnectionsAfterDisconnect = CrossBluetoothLE.Current.Adapter?.ConnectedDevices?.Count();
                           Logger.LogEvent($"Total Number of connections for all devices after disconnect {totalnumberOfConnectionsAfterDisconnect}.  Target device {connectedDevice?.Name}");
                       });
                }
            }
            catch (Exception e)
            {
                Logger.LogEvent("Failed to disconnect from device: " + BleDevice?.TargetBleDevice?.Name + ".");
                Logger.LogException(e);
            }
            finally
            {
                // Clears the session even if no device matched or the disconnect threw.
                BleDevice = null;
            }
        }

        /// <summary>
        /// True only when a session with a device exists and some adapter connection has the same
        /// name. When no connected device matches, the stale session is cleared as a side effect,
        /// so a later call returns false without checking the adapter again.
        /// </summary>
        public bool IsADeviceConnected()
        {
            if (BleDevice != null && BleDevice.TargetBleDevice != null)
            {
                if (!CrossBluetoothLE.Current.Adapter.ConnectedDevices.Any(x => x.Name == BleDevice?.TargetBleDevice.Name))
                {
                    BleDevice = null;
                    return false;
                }

                return true;
            }

            return false; ;
        }

        /// <summary>
        /// Like IsADeviceConnected, but only for the appliance id held in the session; a different
        /// id returns false without looking at the adapter, and a stale session is cleared.
        /// </summary>
        public bool IsDeviceConnected(string applianceId)
        {
            if (BleDevice?.ApplianceId == applianceId)
            {
                if (!CrossBluetoothLE.Current.Adapter.ConnectedDevices.Any(x => x.Name == BleDevice?.TargetBleDevice.Name))
                {
                    BleDevice = null;
                    return false;
                }

                return true;
            }

            return false; ;
        }

        /// <summary>
        /// Returns the name of the adapter's first connected device, which need not be the session
        /// device; returns an empty string when nothing is connected or the lookup throws.
        /// </summary>
        public string GetConnectedDeviceName()
        {
            try
            {
                IDevice connected = CrossBluetoothLE.Current.Adapter.ConnectedDevices.FirstOrDefault();

                return connected != null ? connected.Name : string.Empty;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the session only after IsADeviceConnected confirms it, which can clear a stale
        /// session and return null.
        /// </summary>
        public BleDevice GetConnectedDevice()
        {
            if (IsADeviceConnected())
            {
                return BleDevice;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region BLE Characteristics Read and Write
        /// <summary>
        /// Each readable parameter is read separately. Failures are recorded in FailedParams by id
        /// and do not stop the others; a duplicate id that fails twice keeps its last failure.
        /// Parameters that cannot be read are silently skipped.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> ReadBluetoothParameters(List<BluetoothParameter> parametersToRead)
        {
            // Only parameters read without error are added to this list; failures are collected by
            // id in the dictionary below instead.
            List<BluetoothParameter> bluetoothParameters = new List<BluetoothParameter>();
            Dictionary<string, EFailedBLEReadWriteType> failedParams = new Dictionary<string, EFailedBLEReadWriteType>();

            // Checked before the loop, so with no live session the whole call throws and no
            // parameter is attempted.
            if (BleDevice == null || !IsADeviceConnected())
            {
                throw new DeviceNotConnectedException("No device connected");
            }

            if (BleDevice?.Characteristics == null || BleDevice?.Characteristics.Count == 0)
            {
                throw new CharacteristicsNotDiscovered("Characterisitics not discovered: " + BleDevice?.TargetBleDevice?.Name);
            }

            // A null or non-readable item is skipped and appears in neither the result list nor
            // FailedParams.
            foreach (var item in parametersToRead)
            {
                if (item != null && item.IsReadable)
                {
                    try
                    {
                        // new Guid throws FormatException for an id that is not a valid Guid; the
                        // catch below then records the item as a failed read.
                        var characteristic = BleDevice?.Characteristics?.FirstOrDefault(x => x.Id == new Guid(item.BluetoothParamId));

                        if (characteristic != null)
                        {
                            //30-6-22 - reset cancellation token.
                            ResetCancellationToken();

                            // The id string picks the decoding path; these cases match the exact
                            // uppercase strings below, while the Guid lookup above does not depend
                            // on letter case.
                            var param = item.BluetoothParamId;

                            switch (param)
                            {
                                // The schedule parameter is built from three separate timer-mode
                                // reads, each of which writes and reads the same characteristic
                                // once per day.
                                case "00001002-0000-1000-8000-00805F9B34FB":
                                    // The id decides the cast; an item of another type carrying
                                    // this id makes the cast return null, and the next line's
                                    // exception is recorded as a failed read.
                                    var heatingModeParameter = item as ScheduleAndSetTemperatureParameter;

                                    heatingModeParameter.HomeAllDayTimer = await ReadTimerModeDetails(EHeatingModeParamTimerMode.HomeAllDay);
                                    heatingModeParameter.OutAllDayTimer = await ReadTimerModeDetails(EHeatingModeParamTimerMode.OutAllDay);
                                    heatingModeParameter.UserTimer = await ReadTimerModeDetails(EHeatingModeParamTimerMode.UserTimer);

                                    bluetoothParameters.Add(heatingModeParameter);
                                    break;
                                // Each write of a leading index byte (1, then 2) is followed by a
                                // read, and byte 1 of that read becomes the flag for the matching
                                // element; a reply shorter than two bytes throws and the item is
                                // recorded as failed.
                                case "00000002-0000-1000-8000-00805F9B34FB":
                                    var tractParameter = item as TracParameter;

                                    ResetCancellationToken();
                                    await characteristic.WriteAsync(new byte[] { 1, 0x00, 0x00 }, _cancellationTokenSource.Token);

                                    ResetCancellationToken();
                                    var tracValue = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                                    tractParameter.Element1Active = ByteArrayHelper.ReadBool(tracValue[1]);

                                    ResetCancellationToken();
                                    await characteristic.WriteAsync(new byte[] { 2, 0x00, 0x00 }, _cancellationTokenSource.Token);

                                    ResetCancellationToken();
                                    var tract2Value = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                                    tractParameter.Element2Active = ByteArrayHelper.ReadBool(tract2Value[1]);

                                    bluetoothParameters.Add(item);
                                    break;
                                // Three index writes (1, 2, 3) each followed by a read give room,
                                // display and core temperatures in order.
                                case "00000008-0000-1000-8000-00805F9B34FB":
                                    var tempParameter = item as TemperatureSensorParameter;

                                    ResetCancellationToken();
                                    await characteristic.WriteAsync(new byte[] { 1, 0x00, 0x00 }, _cancellationTokenSource.Token);

                                    ResetCancellationToken();
                                    var roomTemparray = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                                    // Byte 1 is the whole part and byte 2 the tenths; for example
                                    // a reply of [1, 21, 5] gives 21 + 5 / 10.0 = 21.5.
                                    tempParameter.RoomTemperature = roomTemparray[1] + (roomTemparray[2] / 10.0f);

                                    ResetCancellationToken();
                                    await characteristic.WriteAsync(new byte[] { 2, 0x00, 0x00 }, _cancellationTokenSource.Token);

                                    ResetCancellationToken();
                                    var lcdTempArray = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                                    tempParameter.LcdTemperature = lcdTempArray[1] + (lcdTempArray[2] / 10.0f);

                                    ResetCancellationToken();
                                    await characteristic.WriteAsync(new byte[] { 3, 0x00, 0x00 }, _cancellationTokenSource.Token);

                                    // This read reuses the token created before the third write,
                                    // so the write and read share one 5 second window.
                                    var coreTempArray = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                                    tempParameter.CoreTemperature = coreTempArray[1] + (coreTempArray[2] / 10.0f);

                                    bluetoothParameters.Add(item);
                                    break;
                                // Leading bytes 0, 1 and 2 select three successive replies, and
                                // each one is passed to SetObjectFromBytes on the same item, so
                                // the item builds its value up across the three reads.
                                case "00002001-0000-1000-8000-00805F9B34FB":
                                    ResetCancellationToken();
                                    await characteristic.WriteAsync(new byte[3] { 0x00, 0x00, 0x00 }, _cancellationTokenSource.Token);

                                    ResetCancellationToken();
                                    var bytesMajor = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                                    item.SetObjectFromBytes(bytesMajor);

                                    ResetCancellationToken();
                                    await characteristic.WriteAsync(new byte[] { 0x01, 0x00, 0x00 }, _cancellationTokenSource.Token);

                                    ResetCancellationToken();
                                    var bytesMinor = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                                    item.SetObjectFromBytes(bytesMinor);

                                    ResetCancellationToken();
                                    await characteristic.WriteAsync(new byte[] { 0x02, 0x00, 0x00 }, _cancellationTokenSource.Token);

                                    ResetCancellationToken();
                                    var bytesPatch = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                                    item.SetObjectFromBytes(bytesPatch);

                                    bluetoothParameters.Add(item);
                                    break;
                                default:
                                    // A plain read under the token created before the switch,
                                    // decoded entirely by the parameter's own SetObjectFromBytes.
                                    var bytes = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                                    item.SetObjectFromBytes(bytes);

                                    bluetoothParameters.Add(item);
                                    break;
                            }
                        }
                        else
                        {
                            Logger.LogEvent("CHARACTERISTIC NOT DISCOVERED: " + item?.BluetoothParamId + ". Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".");
                            // Add throws when the same id is already in the dictionary; the catch
                            // below then stores CharacteristicFailedRead under that id instead.
                            failedParams.Add(item.BluetoothParamId, EFailedBLEReadWriteType.CharacteristicNotDiscovered);
                        }

                    }
                    catch (Exception e)
                    {
                        Logger.LogEvent("COULD NOT READ PARAM: ID: " + item?.BluetoothParamId + ". Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + " : " + e.Message);
                        // The indexer overwrites instead of throwing, so a repeated failing id
                        // never raises a second exception here.
                        failedParams[item.BluetoothParamId] = EFailedBLEReadWriteType.CharacteristicFailedRead;
                    }
                }
            }

            var readWriteResult = new ReadWriteBluetoothParamsResult()
            {
                BluetoothParameters = bluetoothParameters,
                FailedParams = failedParams
            };

            return readWriteResult;
        }


        //read the daily timer class for the particular mode
        private async Task<TimerModeDetails> ReadTimerModeDetails(EHeatingModeParamTimerMode timerMode)
        {
            // Checked on each call, so each of the three timer reads done for one schedule
            // parameter repeats the connection check.
            if (BleDevice == null || !IsADeviceConnected())
            {
                throw new DeviceNotConnectedException("Device is not connected");
            }

            if (BleDevice?.Characteristics == null || BleDevice?.Characteristics.Count == 0)
            {
                throw new CharacteristicsNotDiscovered("Characterisitics not discovered: " + BleDevice?.TargetBleDevice?.Name);
            }

            // Every timer mode and day is read through this one characteristic.
            var characteristic = BleDevice.Characteristics.FirstOrDefault(x => x.Id == new Guid("00001002-0000-1000-8000-00805F9B34FB"));
            if (characteristic != null)
            {
                TimerModeDetails timerModeDetails = new TimerModeDetails(timerMode);

                // One write-then-read per entry already present in DayData, so the day count comes
                // from the new TimerModeDetails; with seven entries that is seven writes and seven
                // reads per mode.
                for (short iday = 0; iday < timerModeDetails.DayData.Count; iday++)
                { 
                    ResetCancellationToken();
                    // Request layout: byte 0 is 0x00, byte 1 the timer mode value, byte 2 the day
                    // index; WriteTimerModeDetails uses 0x01 in byte 0 instead.
                    await characteristic.WriteAsync(new byte[] { 0x00, (byte)timerMode, (byte)iday }, _cancellationTokenSource.Token);
                     
                    ResetCancellationToken();

                    var bytes = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                    // Each reply fills the day at the same index that was requested.
                    timerModeDetails.DayData[iday].SetObjectFromBytes(bytes);
                }
                return timerModeDetails;
            }
            else
            {
                throw new CharacteristicsNotDiscovered("Characterisitics not discovered: Characteristic: 00001002-0000-1000-8000-00805F9B34FB.  Ble Identifier: " + BleDevice?.TargetBleDevice?.Name);
            }
        }
        /// <summary>
        /// Writes each writable parameter and returns those taken as written, with failures by id
        /// in FailedParams. If no characteristics are known yet, it discovers them once first. Most
        /// ids are verified by reading back and comparing. Some ids count as written on a true
        /// write result, or when the error says the device disconnected. A failure on one parameter
        /// does not stop the others.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> WriteBluetoothParameters(List<BluetoothParameter> parametersToWrite)
        {
            List<BluetoothParameter> updatedBluetoothParameters = new List<BluetoothParameter>();
            Dictionary<string, EFailedBLEReadWriteType> failedParams = new Dictionary<string, EFailedBLEReadWriteType>();

            if (BleDevice == null || !IsADeviceConnected())
            {
                throw new DeviceNotConnectedException("No device connected");
            }

            // Unlike the read path, a session without characteristics gets one discovery attempt
            // here before the call gives up.
            if (BleDevice?.Characteristics == null || BleDevice?.Characteristics.Count == 0)
            {
                try
                {
                    ResetCancellationToken();
                    var bleServices = await BleDevice.TargetBleDevice.GetServicesAsync(_cancellationTokenSource.Token);

                    if (bleServices == null || bleServices.Count() == 0)
                    {
                        throw new CouldNotDiscoverServicesException("Could not discover services");
                    }
                    else
                    {
                        Logger.LogEvent($"Getting characteristics: {BleDevice?.TargetBleDevice.Name}.");
                        //4. Can't call GetCharacteristics repeatedly. It causes IndexOUtofBounds exceptions on android native when calling from different threads.
                        foreach (var service in bleServices)
                        {
                            BleDevice?.Characteristics.AddRange(await service.GetCharacteristicsAsync());
                        }
                    }

                    if (BleDevice?.Characteristics == null || BleDevice?.Characteristics.Count == 0)
                    {
                        throw new CharacteristicsNotDiscovered("Characterisitics not discovered: " + BleDevice?.TargetBleDevice?.Name);
                    }
                }
                catch
                {
                    // Every failure inside the discovery block, including
                    // CouldNotDiscoverServicesException, is turned into
                    // CharacteristicsNotDiscovered, so callers see only that one type.
                    throw new CharacteristicsNotDiscovered("Characterisitics not discovered: " + BleDevice?.TargetBleDevice?.Name);
                }
            }

            // A null or non-writable item is skipped and appears in neither list.
            foreach (var item in parametersToWrite)
            {
                if (item != null && item.IsWriteable)
                {
                    try
                    {
                        // An id that is not a valid Guid makes new Guid throw; the catch records
                        // it as a failed write.
                        var characteristic = BleDevice?.Characteristics?.FirstOrDefault(x => x.Id == new Guid(item.BluetoothParamId));

                        if (characteristic != null)
                        {

                            //30-6-22 - reset cancellation token.
                            ResetCancellationToken();

                            var param = item.BluetoothParamId;

                            switch (param)
                            {
                                // The schedule is written as three timer modes, and each
                                // WriteTimerModeDetails call returns the device's read-back of
                                // that mode.
                                case "00001002-0000-1000-8000-00805F9B34FB":
                                    {
                                        //Write heating mode
                                        var heatingModeParameter = item as ScheduleAndSetTemperatureParameter;


                                        var scheduleAndSetTemperatureParameter = new ScheduleAndSetTemperatureParameter();
                                        // The read-backs go into a new parameter object, so the
                                        // Value comparison below is the device state against the
                                        // requested schedule.
                                        scheduleAndSetTemperatureParameter.HomeAllDayTimer = await WriteTimerModeDetails(heatingModeParameter.HomeAllDayTimer);
                                        scheduleAndSetTemperatureParameter.OutAllDayTimer = await WriteTimerModeDetails(heatingModeParameter.OutAllDayTimer);
                                        scheduleAndSetTemperatureParameter.UserTimer = await WriteTimerModeDetails(heatingModeParameter.UserTimer);

                                        // Only an exact match of the composed Value bytes counts;
                                        // any difference throws and the id is recorded as a failed
                                        // write.
                                        if (ByteArrayHelper.AreArraysEqual(heatingModeParameter.Value, scheduleAndSetTemperatureParameter.Value))
                                        {
                                            item.SetObjectFromBytes(scheduleAndSetTemperatureParameter.Value);
                                            updatedBluetoothParameters.Add(item);
                                        }
                                        else
                                        {
                                            throw new Exception("Sanity read does not have new value");
                                        }
                                        updatedBluetoothParameters.Add(heatingModeParameter); //Added so that it still shows the modifieidthings

                                        break;
                                    }
                                case "0000100E-0000-1000-8000-00805F9B34FB":
                                    {
                                        try
                                        {

                                            // No read-back for this id; a true write result is
                                            // enough.
                                            bool writeResult = await characteristic.WriteAsync(item.Value, _cancellationTokenSource.Token);

                                            if (writeResult)
                                            {
                                                updatedBluetoothParameters.Add(item);
                                            }
                                            else
                                            {
                                                throw new Exception("Write result was false");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // A write that ends with the device disconnecting
                                            // counts as success. These characteristics can make
                                            // the device drop the link. Any other exception is
                                            // rethrown and recorded in FailedParams.
                                            if (e.Message.Contains("disconnected while"))
                                            {
                                                updatedBluetoothParameters.Add(item);
                                            }
                                            else
                                            {
                                                throw;
                                            }
                                        }
                                        break;
                                    }
                                case "00060001-F8CE-11E4-ABF4-0002A5D5C51C":
                                    {
                                        // Switching to write-without-response changes the
                                        // characteristic object held in BleDevice.Characteristics,
                                        // so later writes to it in this session keep that write
                                        // type.
                                        characteristic.WriteType = CharacteristicWriteType.WithoutResponse;
                                        var writeResult = await characteristic.WriteAsync(item.Value, _cancellationTokenSource.Token);

                                        if (writeResult)
                                        {
                                            updatedBluetoothParameters.Add(item);
                                        }
                                        else
                                        {
                                            throw new Exception("Write result was false");
                                        }
                                    }
                                    break;
                                // These five ids follow the same rule as the case above: a true
                                // write result, or an exception whose message contains
                                // "disconnected while", counts as written; nothing is read back.
                                case "00001033-0000-1000-8000-00805F9B34FB":
                                case "00001034-0000-1000-8000-00805F9B34FB":
                                case "00001030-0000-1000-8000-00805F9B34FB":
                                case "00001020-0000-1000-8000-00805F9B34FB":
                                case "0000000A-0000-1000-8000-00805F9B34FB":
                                    {
                                        try
                                        {
                                            bool writeResult = await characteristic.WriteAsync(item.Value, _cancellationTokenSource.Token);

                                            if (writeResult)
                                            {
                                                updatedBluetoothParameters.Add(item);
                                            }
                                            else
                                            {
                                                throw new Exception("Write result was false");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            if (e.Message.Contains("disconnected while"))
                                            {
                                                updatedBluetoothParameters.Add(item);
                                            }
                                            else
                                            {
                                                throw;
                                            }
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        // This write uses the token created before the switch; the
                                        // read-back gets its own fresh 5 second window.
                                        bool result = await characteristic.WriteAsync(item.Value, _cancellationTokenSource.Token);

                                        if (result)
                                        {
                                            ResetCancellationToken();
                                            var bytes = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                                            // The read-back must equal the written bytes except at
                                            // the indexes the parameter lists in
                                            // SanityCheckIgnoreIndexes; on a match the item is
                                            // refreshed from the device's bytes, so those ignored
                                            // positions take the device's values.
                                            if (ByteArrayHelper.AreArraysEqual(item.Value, bytes, item.SanityCheckIgnoreIndexes()))
                                            {
                                                item.SetObjectFromBytes(bytes);
                                                updatedBluetoothParameters.Add(item);
                                            }
                                            else
                                            {
                                                throw new Exception("Sanity read does not have new value");
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception("Write result was false");
                                        }
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            Logger.LogEvent("CHARACTERISTIC NOT DISCOVERED: " + item?.BluetoothParamId + ". Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".");
                            // A second not-discovered item with the same id makes Add throw; the
                            // catch then stores CharacteristicFailedWrite for that id.
                            failedParams.Add(item.BluetoothParamId, EFailedBLEReadWriteType.CharacteristicNotDiscovered);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogEvent("COULD NOT WRITE PARAM: ID: " + item?.BluetoothParamId + ". Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + " : " + e.Message);
                        // Overwrites any earlier entry for the id, so the dictionary holds one
                        // failure per id.
                        failedParams[item.BluetoothParamId] = EFailedBLEReadWriteType.CharacteristicFailedWrite;
                    }
                }
            }

            var readWriteResult = new ReadWriteBluetoothParamsResult()
            {
                BluetoothParameters = updatedBluetoothParameters,
                FailedParams = failedParams
            };

            return readWriteResult;
        }

        /// <summary>
        /// Builds one parameter list from a profile and writes it in a single
        /// WriteBluetoothParameters call. Configuration comes first, led by the setpoint range; the
        /// schedule is added last, after its temperatures are clamped to the range currently read
        /// from the device. With both flags false, an empty list is written and the result has no
        /// entries.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> WriteProfile(ToolkitProfile profile, bool writeSchedules, bool writeConfiguration)
        {
            if (profile == null)
            {
                throw new ArgumentException("profile cannot be null", nameof(profile));
            }


            var bluetoothParams = new List<BluetoothParameter>();
            if (writeConfiguration)
            {
                //Write profile setpoint range parameter first
                bluetoothParams.Add(profile.ToolkitProfileParams.OfType< SetpointRangeParameter>().FirstOrDefault());

                // These ids are left out of the configuration write; 00001002 is the schedule
                // characteristic, which is only written through writeSchedules.
                List<string> doNotIncludeParams = new List<string>() {

                    "00000006-0000-1000-8000-00805F9B34FB",
                    "0000100D-0000-1000-8000-00805F9B34FB",
                    "0000102A-0000-1000-8000-00805F9B34FB",
                    "00001023-0000-1000-8000-00805F9B34FB",
                    "00001001-0000-1000-8000-00805F9B34FB",
                    "00001027-0000-1000-8000-00805F9B34FB",
                    "00001006-0000-1000-8000-00805F9B34FB",
                    "00001002-0000-1000-8000-00805F9B34FB"
                };

                // Only parameters the profile marks with IsProfileParam are added, after the
                // setpoint range put at the head of the list.
                bluetoothParams.AddRange(profile.ToolkitProfileParams.Where(x => !doNotIncludeParams.Contains(x.BluetoothParamId) && x.IsProfileParam));

            }
          
            if (writeSchedules)
            {
                // The range is read from the device before anything is written, so when both flags
                // are set the clamping uses the device's current range, not the range this same
                // profile is about to write.
                var setpointRangeResult = await ReadBluetoothParameters(new List<BluetoothParameter>() { new SetpointRangeParameter() });
                var setpointRange = setpointRangeResult.BluetoothParameters.OfType<SetpointRangeParameter>().FirstOrDefault();

                var scheduleParam = (ScheduleAndSetTemperatureParameter)profile.ToolkitProfileParams.OfType<ScheduleAndSetTemperatureParameter>().FirstOrDefault().CloneFullObject();

                //If we have a valid setpointrange, and the profile contains a valid schedule: check schedule temperatures are within the setpoint range. Otherwise heater alters them automatically on save.
                if(setpointRange != null && scheduleParam != null)
                {

                    // Each period in each timer mode is clamped into [Min, Max]; with Min 5 and
                    // Max 30, a period at 32 becomes 30 and one at 3 becomes 5. When no range
                    // could be read, the schedule is written unchanged.
                    foreach (var day in scheduleParam.HomeAllDayTimer.DayData)
                    {
                        foreach (var period in day.Periods)
                        {
                            if (period.Temperature > setpointRange.Max)
                            {
                                period.Temperature = setpointRange.Max;
                            }
                            if (period.Temperature < setpointRange.Min)
                            {
                                period.Temperature = setpointRange.Min;
                            }
                        }
                    }

                    foreach (var day in scheduleParam.UserTimer.DayData)
                    {
                        foreach (var period in day.Periods)
                        {
                            if (period.Temperature > setpointRange.Max)
                            {
                                period.Temperature = setpointRange.Max;
                            }
                            if (period.Temperature < setpointRange.Min)
                            {
                                period.Temperature = setpointRange.Min;
                            }
                        }
                    }

                    foreach (var day in scheduleParam.OutAllDayTimer.DayData)
                    {
                        foreach (var period in day.Periods)
                        {
                            if (period.Temperature > setpointRange.Max)
                            {
                                period.Temperature = setpointRange.Max;
                            }
                            if (period.Temperature < setpointRange.Min)
                            {
                                period.Temperature = setpointRange.Min;
                            }
                        }
                    }
                }
                

                // The clamped copy is written, not the profile's own schedule object.
                bluetoothParams.Add(scheduleParam);
            }

            // The result holds the parameters written and any failures by id; the caller decides
            // what a partial write means.
            return await WriteBluetoothParameters(bluetoothParams);
        }


        /// <summary>
        /// Reads the error status characteristic into a new ErrorStatusParameter; throws when there
        /// is no live session, no characteristics or no matching characteristic.
        /// </summary>
        public async Task<ErrorStatusParameter> CheckErrorStatus(Appliance appliance)
        {
            if (BleDevice == null || !IsADeviceConnected())
            {
                throw new DeviceNotConnectedException("No device connected");
            }

            if (BleDevice?.Characteristics == null || BleDevice?.Characteristics.Count == 0)
            {
                throw new CharacteristicsNotDiscovered("Characterisitics not discovered: " + BleDevice?.TargetBleDevice?.Name);
            }

            ErrorStatusParameter checkErrorStatus = new ErrorStatusParameter();
            // Wall controllers get an unread, default parameter back after the session checks have
            // passed.
            if (appliance.IsWallController)
            {
                return checkErrorStatus;
            }

            // A fresh 5 second window covers this single read.
            var characteristic = BleDevice?.Characteristics?.FirstOrDefault(x => x.Id == new Guid("00001011-0000-1000-8000-00805F9B34FB"));
            if (characteristic != null)
            {
                ResetCancellationToken();
                byte[] bytes = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                checkErrorStatus.SetObjectFromBytes(bytes);
            }
            else
            {
                throw new CharacteristicsNotDiscovered("CHARACTERISTIC NOT DISCOVERED: " + checkErrorStatus?.BluetoothParamId + ". Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name);
            }

            return checkErrorStatus;
        }
        //write a DayData after read it
        public async Task<TimerModeDetails> WriteTimerModeDetails(TimerModeDetails ptimerDetails)
        {
            // The write uses the clone, and ptimerDetails is only used again for its TimerMode
            // when reading back.
            TimerModeDetails timerDetails = (TimerModeDetails)ptimerDetails.CloneFullObject();

            if (BleDevice == null || !IsADeviceConnected())
            {
                throw new DeviceNotConnectedException("Device is not connected");
            }

            if (BleDevice?.Characteristics == null || BleDevice?.Characteristics.Count == 0)
            {
                throw new CharacteristicsNotDiscovered("Characterisitics not discovered: " + BleDevice?.TargetBleDevice?.Name);
            }

            var characteristic = BleDevice.Characteristics.FirstOrDefault(x => x.Id == new Guid("00001002-0000-1000-8000-00805F9B34FB"));
            if (characteristic != null)
            {
                // One write per day, each in its own 5 second window, with no read between writes.
                for (short iday = 0; iday < timerDetails.DayData.Count; iday++)
                {
                    byte[] bytes = timerDetails.DayData[iday].GetBytesFromObject();
                    // The read requests in ReadTimerModeDetails put 0x00 in this byte.
                    bytes[0] = 0x01;//write

                    ResetCancellationToken();
                    await characteristic.WriteAsync(bytes, _cancellationTokenSource.Token);
                }

                // The returned object is the device's state after the writes, not the input, so
                // the caller can compare the two.
                timerDetails = await ReadTimerModeDetails(ptimerDetails.TimerMode);
                return timerDetails;
            }
            else
            {
                throw new CharacteristicsNotDiscovered("Characterisitics not discovered: Characteristic: 00001002-0000-1000-8000-00805F9B34FB.  Ble Identifier: " + BleDevice?.TargetBleDevice?.Name);
            }
        }

        /// <summary>
        /// Sends a fixed seven-byte command through WriteBluetoothParameters; its first byte 0x01
        /// and last byte 0x17 match the packet start and end markers used in
        /// WriteFirmwareUpdateRow.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> EnterBootloader()
        {
            var bluetoothParameters = new List<BluetoothParameter>();

            // The bytes are sent as given; the result's FailedParams shows whether the write was
            // accepted.
            bluetoothParameters.Add(new CommandParameter() { Command = new byte[7] { 0x01, 0xB8, 0x00, 0x00, 0xC7, 0xFF, 0x17 } });

            return await WriteBluetoothParameters(bluetoothParameters);
        }

        /// <summary>
        /// Same framing and write path as EnterBootloader, with its own fixed command bytes.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> ExitBootloader()
        {
            var bluetoothParameters = new List<BluetoothParameter>();

            bluetoothParameters.Add(new CommandParameter() { Command = new byte[7] { 0x01, 0xBB, 0x00, 0x00, 0xC4, 0xFF, 0x17 } });

            return await WriteBluetoothParameters(bluetoothParameters);
        }

        /// <summary>
        /// Frames one firmware row as a packet and writes it through WriteBluetoothParameters.
        /// Layout: start byte, command, two-byte length, an optional header of array id plus row
        /// number, data, two-byte checksum and end byte. When the MTU is smaller than the row's
        /// data, each call sends one half of the row; the half-state flag is kept on the row object
        /// itself.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> WriteFirmwareUpdateRow(FirmwareFileRow row, int currentRow = 0)
        {
            // A null session makes the lifted comparison false, so the row is then split into
            // halves.
            var mtuBigEnough =  BleDevice?.MtuSize >= row.DataBytes.Length ? true : false;

            byte[] startOfPacket = ByteArrayHelper.GetBytes((byte)0x01);
            byte[] command = ByteArrayHelper.GetBytes((byte)0x39);

            byte[] endOfPacket = ByteArrayHelper.GetBytes((byte)0x17);
            byte[] arrayId = ByteArrayHelper.GetBytes(row.FullRowBytes[0]);

            // Row number bytes are taken from FullRowBytes positions 2 then 1, swapping the order
            // they have there.
            byte[] rowNumber = new byte[] { row.FullRowBytes[2], row.FullRowBytes[1] };

            bool includeHeader = true;
            byte[] data;
            // Splitting assumes DataBytes holds at least 256 bytes, since both halves copy 128
            // bytes at fixed offsets.
            if (!mtuBigEnough)
            {
                if (!row.HalfState)
                {
                    // Splitting is stateful: the first call sends bytes 0-127 with command 0x37
                    // and no header and sets HalfState; the next call with the same row sends
                    // bytes 128-255 with command 0x39 and the header and clears it. Each row must
                    // therefore be passed twice, in order.
                    row.HalfState = true;

                    //row 1 half 1
                    command = ByteArrayHelper.GetBytes((byte)0x37);
                    includeHeader = false;

                    //send row 1
                    data = new byte[128];
                    Buffer.BlockCopy(row.DataBytes, 0, data, 0, 128);
                }
                else
                {
                    //row 1 half 2
                    row.HalfState = false;

                    data = new byte[128];
                    // Copies the second 128 bytes, starting at offset 128.
                    Buffer.BlockCopy(row.DataBytes, 128, data, 0, 128);
                }
            }
            else
            {
                data = (byte[])row.DataBytes.CloneFullObject();
            }

            // The length counts data plus the three header bytes when present; for example a full
            // 256-byte row gives 259, a second half 131 and a first half 128.
            int packetLength = includeHeader ? data.Length + 3 : data.Length;

            byte[] length = ByteArrayHelper.GetBytes((short)packetLength, false);

            var bytes = startOfPacket
                      .Concat(command)
                      .Concat(length);

            if (includeHeader)
            {
                bytes = bytes.Concat(arrayId)
                        .Concat(rowNumber);
            }

            bytes = bytes.Concat(data);

            var bytesToCalculateChecksumOn = bytes.ToArray();

            // The checksum covers everything from the start byte through the data, but not itself
            // or the end byte.
            byte[] checkSum = ByteArrayHelper.GetBytes(ByteArrayHelper.CalcChecksum(bytesToCalculateChecksumOn, (short)bytesToCalculateChecksumOn.Length), false);

            bytes = bytes.Concat(checkSum)
                    .Concat(endOfPacket);

            // The flag below is set after the checksum was computed, so the checksum covers the
            // command byte without its high bit.
            var bytesToSend = bytes.ToArray();

            // Flag host command that the firmware requires a response/ack.
            bytesToSend[1] = (byte)(bytesToSend[1] | 0x80);

            System.Console.WriteLine($"Writing line: Row:{currentRow}. {BitConverter.ToString(bytesToSend).Replace("-", string.Empty)}. Appliance ID: {BleDevice?.ApplianceId}.  BLE Identifier: {BleDevice?.TargetBleDevice?.Name}");
            // The framed packet travels as a CommandParameter, so acceptance is reported through
            // the result's FailedParams like any other write.
            var result = await WriteBluetoothParameters(new List<BluetoothParameter>() { new CommandParameter() { Command = bytesToSend } });

            return result;
        }

        /// <summary>
        /// Tests the link by reading the RTC characteristic and, if that works, sets the device
        /// clock to the phone's local time without seconds. Returns true whenever the first read
        /// returns bytes, even if the clock write then fails. A missing characteristic or a failed
        /// read is logged and gives false.
        /// </summary>
        public async Task<bool> ReadCharacteristicToTestConnectionAndWriteRealTimeClock()
        {
            bool result = false;
            try
            {
                var rtcCharacteristic = BleDevice.Characteristics.FirstOrDefault(x => x.Id == new Guid("00000006-0000-1000-8000-00805F9B34FB"));
                if (rtcCharacteristic == null)
                {
                    throw new CharacteristicsNotDiscovered("RTC Characteristic not discovered.  Id: 00000006-0000-1000-8000-00805F9B34FB");
                }

                Logger.LogEvent("Trying to read connection characteristic to verify BLE connection: Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".");
                // The first read gets a 35 second window, much longer than the 5 second default.
                ResetCancellationToken(35000);

                byte[] bytes = await rtcCharacteristic.ReadAsync(_cancellationTokenSource.Token);
                // A null reply counts as not connected and skips the clock write.
                if (bytes == null)
                {
                    Logger.LogEvent("Characteristic NOT read.  User did not enter a pin code. Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".");

                    result = false;
                }
                else
                {
                    Logger.LogEvent("Characteristic read.  Device is connected: Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".");
                    result = true;
                    try
                    {
                        if (rtcCharacteristic != null)
                        {
                            DateTime writeDate = DateTime.Now;

                            byte[] rtcbytes = ByteArrayHelper.GetBytesForRtcNoSeconds(writeDate);

                            // One second covers both the clock write and the confirming read,
                            // which share this token.
                            ResetCancellationToken(1000);

                            bool rtcResult = await rtcCharacteristic.WriteAsync(rtcbytes, _cancellationTokenSource.Token);

                            if (rtcResult)
                            {
                                // Only logged; the read-back time does not affect the returned
                                // result.
                                byte[] byt = await rtcCharacteristic.ReadAsync(_cancellationTokenSource.Token);
                                DateTime writtenRtc = ByteArrayHelper.ReadRtcDate(byt);

                                Logger.LogEvent($"Write RTC success.  Date/Time: {ByteArrayHelper.ReadRtcDate(byt)}. Appliance ID: {BleDevice?.ApplianceId}.  BLE Identifier: {BleDevice?.TargetBleDevice?.Name}.");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Clock failures are logged and leave the result at true.
                        Logger.LogEvent("Write RTC failed. Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ". Ex: " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // The missing-characteristic exception also ends here, so this path returns false
                // instead of throwing.
                Logger.LogEvent("Characteristic did not return: Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".");
                Logger.LogException(e, context: BleDevice?.ApplianceId + " " + BleDevice?.TargetBleDevice?.Name);
            }

            return result;
        }

        /// <summary>
        /// Runs the full authorization handshake and then sets ClaimAddressable or
        /// UnclaimAddressable; returns false on any failure.
        /// </summary>
        public async Task<bool> EnableSecurity(bool enable, Appliance appliance)
        {
            return await WriteSecurityStatus((enable ? ESecurityStatus.ClaimAddressable : ESecurityStatus.UnclaimAddressable), appliance);
        }

        /// <summary>
        /// Writes the heater's identity into the wall controller's slave entry at index 0, or
        /// clears it when link is false. Reads every parameter of the wall controller's model first
        /// and stops on any read failure. Every exit after the security step disconnects, so
        /// BleDevice is null when this returns.
        /// </summary>
        public async Task<bool> LinkUnlinkWallController(Appliance wc, Appliance heater, bool link)
        {
            short slaveIndex = 0;
            string slaveGdid = heater.ApplianceId;
            string slavePin = heater.SecurityCode;

            byte[] slaveEncKey = heater.EncKey;
            byte[] slaveAuthKey = heater.AuthKey;
            string slaveBLEIdentifier = heater.BleIdentifier;

            var security = await ReadSecurityParameter();

            // Authorization runs only when the status is readable and not already Authorized, and
            // its result is not checked here; any resulting failure shows up as failed reads
            // below.
            if (security != null && security.Status != ESecurityStatus.Authorized)
            {
                await WriteSecurityStatus(ESecurityStatus.AuthorizationRequired, wc);
            }

            // All model parameters are read, not only the slave entry, so a failure on any one of
            // them cancels the link or unlink.
            var readResult = await ReadBluetoothParameters(wc.ProductModelBluetoothParams.Select(x => x).ToList());

            if (readResult.FailedParams.Any())
            {
                var details = string.Join(",", readResult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                Logger.LogEvent($"Failed to read wc params {readResult.FailedParams.Count()} parameters failed to write.  {details}. Appliance Id: {heater?.ApplianceId}");
                await DisconnectFromDevice();
                return false;
            }

            // The slave entry comes from the read results, so the values written below replace the
            // controller's current entry.
            var slaveInfoParameter = readResult.BluetoothParameters.OfType<SlaveInfoParameter>().FirstOrDefault();
            slaveInfoParameter.Index = slaveIndex;

            slaveInfoParameter.Gdid = ByteArrayHelper.ReverseBytesString(slaveGdid);
            // Keys are written in reversed byte order; unlinking writes 16 zero bytes for each key
            // instead.
            slaveInfoParameter.EncKey = (link ? slaveEncKey.Reverse().ToArray() : new byte[16]);
            slaveInfoParameter.AuthKey = (link ? slaveAuthKey.Reverse().ToArray() : new byte[16]);
            slaveInfoParameter.Passkey = slavePin;
            slaveInfoParameter.BleIdentifier = (link ? slaveBLEIdentifier : "ZZ9999"); //if unlinking set the ble id to some none sense - this is what fw portal heater does.

            // Only the slave entry is written, and it goes through the default write-and-compare
            // path only if its id has no special case.
            var writeResults = await WriteBluetoothParameters(new List<BluetoothParameter>() { slaveInfoParameter });

            if(writeResults.FailedParams.Any())
            {
                var details = string.Join(",", writeResults.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                Logger.LogEvent($"Failed to write Slave to WC: {writeResults.FailedParams.Count()} parameters failed to write.  {details}. Appliance Id: {heater?.ApplianceId}. " + 
                    $"Linking: {link}" +
                    $"Index {slaveInfoParameter.Index}" +
                    "Gdid " + slaveInfoParameter.Gdid +
                    "BleIdentifier " + slaveInfoParameter.BleIdentifier);
                await DisconnectFromDevice();
                return false;
            }

            // Success also disconnects, so a later operation on the wall controller needs a new
            // pairing.
            await DisconnectFromDevice();
            return true; 
        }

        /// <summary>
        /// Waits one second, writes the OTA mode, and converts any failed write into
        /// CharacteristicFailedWriteException, so true is the only return value.
        /// </summary>
        public async Task<bool> WriteOtaEnableAsync(OTAMode mode)
        {
            await Task.Delay(1000);
            var result = await WriteBluetoothParameters(new List<BluetoothParameter>() { new OtaEnableParameter() { Mode = mode } });
            if (result.FailedParams.Count > 0)
            {
                var details = string.Join(",", result.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                throw new CharacteristicFailedWriteException($"{result.FailedParams.Count()} parameters failed to write.  {details}");
            }

            return true;
        }

        /// <summary>
        /// Same pattern as WriteOtaEnableAsync: a one-second wait, a single write, and an exception
        /// instead of false when it fails.
        /// </summary>
        public async Task<bool> WriteTestModeAsync(bool isActive)
        { 
            await Task.Delay(1000);
            var result = await WriteBluetoothParameters(new List<BluetoothParameter>() { new TestModeParameter() { IsActive = isActive } });
            if (result.FailedParams.Count > 0)
            {
                var details = string.Join(",", result.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                throw new CharacteristicFailedWriteException($"{result.FailedParams.Count()} parameters failed to write.  {details}");
            }

            return true;
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Clears the session for every disconnect or connection-lost event the adapter raises,
        /// without checking which device the event is about.
        /// </summary>
        private void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            BleDevice = null;
        }
        

        /// <summary>
        /// Reads the software version parameter and returns its summary, or null when the read
        /// failed and no parameter came back.
        /// </summary>
        private async Task<string> ReadSoftwareVersionAsync()
        {
            var swVersionResult = await ReadBluetoothParameters(new List<BluetoothParameter> { new SwVersionParameter() }); ;
            var swVersionParameter = swVersionResult.BluetoothParameters.OfType<SwVersionParameter>().FirstOrDefault();
            return swVersionParameter?.SwSummary;
        }

        /// <summary>
        /// Tries one connect, then up to retryCount more, each under a 10 second token, and after
        /// each attempt looks for the device among the adapter's connected devices by Id. With the
        /// default of 3, at most four attempts are made. Returns null when none succeeds; a
        /// peer-removed-pairing error on the first attempt throws PeerRemovedBondException at once.
        /// </summary>
        private async Task<IDevice> ConnectToDevice(IDevice device, int retryCount = 3)
        {
            try
            {
                Console.WriteLine("IS SCANNING: " + CrossBluetoothLE.Current.Adapter.IsScanning.ToString() );
                // The first attempt's 10 second window; each retry below builds its own.
                ResetCancellationToken(10000);
                Logger.LogEvent($"Trying to connect to device.  BLE Identifier: {device?.Name}.");
                
                await OnMainThreadAsync(async () =>
                {
                    //ConnectParameters options avoids connecting to android pair audios in pairing mode - will return null
                    await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(device, new ConnectParameters(forceBleTransport: true, autoConnect: false), _cancellationTokenSource.Token);
                });
            }
            catch (Exception e)
            {
                // Only the first attempt is checked for this message; the same error during a
                // retry is only logged.
                if (e.Message.Contains("Peer removed pairing information"))
                    throw new PeerRemovedBondException(e.Message);
                Logger.LogEvent($"Device didn't connect.  Retry attempt: {0}.  BLE Identifier: {device?.Name}.  Ex: {e.Message}");
            }

            // Success is judged by the adapter's connected list, not by whether
            // ConnectToDeviceAsync threw.
            var targetBLEDevice = CrossBluetoothLE.Current.Adapter.ConnectedDevices.FirstOrDefault(x => x.Id == device.Id); ;

            if (targetBLEDevice == null)
            {
                // Runs only when the first attempt left no connection; the loop stops at the first
                // attempt that does.
                for (int retry = 0; retry < retryCount; retry++)
                {
                    _cancellationTokenSource = new CancellationTokenSource();
                    _cancellationTokenSource.CancelAfter(10000);

                    try
                    {
                        Logger.LogEvent($"Trying to connect to device. Retry attempt: {retry}. BLE Identifier: {device?.Name}.");
                        await OnMainThreadAsync(async () =>
                        {  //ConnectParameters options avoids connecting to android pair audios in pairing mode - will return null
                            await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(device, new ConnectParameters(forceBleTransport: true, autoConnect: false), _cancellationTokenSource.Token);
                        });
                    }
                    catch (Exception e)
                    {
                        Logger.LogEvent($"Device didn't connect.  Retry attempt: {retry}.  BLE Identifier: {device?.Name}.  Ex: {e.Message}");
                    }

                    targetBLEDevice = CrossBluetoothLE.Current.Adapter.ConnectedDevices.FirstOrDefault(x => x.Id == device.Id);

                    if (targetBLEDevice != null)
                    {
                        break;
                    }

                    Logger.LogEvent($"Target Device null - device didn't connect.  Retry attempt: {retry + 1}.  BLE Identifier: {device?.Name}");
                }
            }

            // Null here means every attempt failed; PairWithDevice then returns false.
            return targetBLEDevice;
        }

        //read a characteristic to verify that the device is connected
        private async Task<bool> ReadCharacteristicToTestConnection(string characteristic)
        {
            // Reads the given characteristic as a connection test: a 35 second first read, then
            // one more 10 second read if the reply was null. A missing characteristic, an invalid
            // id or any read exception is logged and gives false.
            bool result = false;
            try
            {
                var testCharacteristic = BleDevice.Characteristics.FirstOrDefault(x => x.Id == new Guid(characteristic));
                if (testCharacteristic == null)
                {
                    throw new CharacteristicsNotDiscovered("RTC Characteristic not discovered.  Id: " + characteristic);
                }

                Logger.LogEvent("Trying to read connection characteristic to verify BLE connection: Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".");
                // The long window applies only to the first read; the retry gets 10 seconds.
                ResetCancellationToken(35000);
                byte[] bytes = await testCharacteristic.ReadAsync(_cancellationTokenSource.Token);
                if (bytes == null)
                {
                    // Even if this fails, user has no option but entering the pin again, so we might need to try reading the characteristic several times
                    Logger.LogEvent("Characteristic NOT read.  BYTES WERE NULL. Trying to read again.  Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".");
                    // A null reply is retried once; a second null gives false without throwing.
                    ResetCancellationToken(10000);
                    bytes = await testCharacteristic.ReadAsync(_cancellationTokenSource.Token);
                }
                if (bytes == null)
                {
                    Logger.LogEvent("Characteristic NOT read.  BYTES WERE NULL. Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".");

                    result = false;
                }
                else
                {
                    Logger.LogEvent("Characteristic read.  Device is connected: Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".");
                    result = true;
                }
            }
            catch (Exception e)
            {
                Logger.LogEvent("Characteristic did not return: Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".");
                Logger.LogException(e, context: BleDevice?.ApplianceId + " " + BleDevice?.TargetBleDevice?.Name);
            }

            return result;
        }

        /// <summary>
        /// Creates a new source that cancels itself after cancelAfter milliseconds, 5000 by
        /// default. The previous source is not cancelled, so an operation already holding its token
        /// keeps the old deadline.
        /// </summary>
        private void ResetCancellationToken(int cancelAfter = 5000)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource.CancelAfter(cancelAfter);
        }

        /// <summary>
        /// Returns null when the security parameter could not be read, because the failed read adds
        /// nothing to the result list.
        /// </summary>
        private async Task<SecurityParameter> ReadSecurityParameter()
        {
            var readResult = await ReadBluetoothParameters(new List<BluetoothParameter>() { new SecurityParameter() });
            return readResult.BluetoothParameters.OfType<SecurityParameter>().FirstOrDefault();
        }
        /// <summary>
        /// Three writes to the security parameter: an IV write, an authorize write using the
        /// appliance's encryption and authentication keys, then the requested status. After the
        /// authorize write the status is read back and must be Authorized before the last write.
        /// Any failed write returns false, and any exception, including a null parameter or that
        /// status check, is logged and returns false.
        /// </summary>
        private async Task<bool> WriteSecurityStatus(ESecurityStatus requestedStatus, Appliance appliance)
        {
            try
            {
                var securityParameter = await ReadSecurityParameter();

                // Fresh random values on every call, so each handshake sends different bytes.
                string randomString = RandomHelper.GenerateBytes(16);
                string ivString = RandomHelper.GenerateBytes(16);

                byte[] randomKey = ByteArrayHelper.StringToReversedByteArray(randomString);
                byte[] ivKey = ByteArrayHelper.StringToReversedByteArray(ivString);

                // Both appliance keys are used in reversed byte order, as are the random and IV
                // values above.
                byte[] encryptionKey = appliance.EncKey.Reverse().ToArray();
                byte[] authenticationKey = appliance.AuthKey.Reverse().ToArray();

                var destinationArray = new byte[80];
                var type = ESecurityStatus.IvWrite;
                // The AES service's output for the IV step; WriteSecurity sends only its first 32
                // bytes.
                destinationArray = _aesService.GetBytes(randomKey, ivKey);

                bool success = await WriteSecurity(securityParameter, type, 32, destinationArray);

                if (!success)
                {
                    return false;
                }

                type = ESecurityStatus.Authorize;
                // The authorize block uses the same random value and IV that were sent in the IV
                // step.
                destinationArray = _aesService.GetEncryptedBytes(randomKey, authenticationKey, encryptionKey, ivKey);

                success = await WriteSecurity(securityParameter, type, 32, destinationArray);

                if (!success)
                {
                    return false;
                }

                // The status is read again from the device so that the requested status is only
                // written once authorization has taken effect.
                securityParameter = await ReadSecurityParameter();
                if (securityParameter.Status != ESecurityStatus.Authorized)
                {
                    throw new Exception("Unable to authorise. Possible issue with enc or auth keys");
                }

                type = requestedStatus;
                // The last write sends the requested status with the same encrypted bytes as the
                // authorize step.
                success = await WriteSecurity(securityParameter, type, 32, destinationArray);

                if (!success)
                {
                    return false;
                }

                return success;
            }
            catch (Exception e)
            {
                // The failure path always returns false, so callers cannot tell a rejected write
                // from a thrown exception.
                Logger.LogException(e, context: $"Problem writing security. Requested status {requestedStatus}. Appliance Id: {appliance.ApplianceId}");
            }
            return false;
        }

        /// <summary>
        /// Sets the status and the first destinationArrayLength bytes of destinationBytes on the
        /// given parameter and writes it; returns true only when nothing was recorded as failed.
        /// The parameter object is changed in place, so the caller's instance keeps these values
        /// afterwards.
        /// </summary>
        private async Task<bool> WriteSecurity(SecurityParameter securityParameter, ESecurityStatus statusToWrite, int destinationArrayLength = 0, byte[] destinationBytes = null)
        {
            Logger.LogEvent($"Writing security Appliance ID: {BleDevice?.ApplianceId}. type: {statusToWrite} BLE Identifier: {BleDevice?.TargetBleDevice?.Name}.");
            
            // Array.Copy throws when destinationBytes is shorter than the requested length or
            // null; WriteSecurityStatus catches that and returns false.
            byte[] truncatedBytes = new byte[destinationArrayLength];
            Array.Copy(destinationBytes, truncatedBytes, truncatedBytes.Length);

            securityParameter.RandomCharacters = truncatedBytes;
            securityParameter.Status = statusToWrite;

            // The write goes through WriteBluetoothParameters, so it is checked the same way as
            // any other write of this parameter id.
            var parameters = await WriteBluetoothParameters(new List<BluetoothParameter>() { securityParameter });

            return !parameters.FailedParams.Any();
        }
        #endregion
    }
}
