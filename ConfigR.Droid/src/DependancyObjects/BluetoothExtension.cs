/*
 * Android side of the Bluetooth pairing service for Plugin.BLE devices: it removes, creates and
 * reads the system bond of a device by reaching from the plugin's IDevice to its native
 * BluetoothDevice. Bond creation is asynchronous, so the code polls until Android settles on a
 * final state; removal goes through Java reflection. Every method catches and logs its own
 * exceptions, so callers get false, None or nothing instead of an error. RequestPermissionAsync
 * and BlePermission supply the runtime Bluetooth permissions needed on Android 12 and later.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using ConfigR.Common.Constants;
using ConfigR.Common.DependancyService;

using MobileControls.Common.Utils;

using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Essentials;

namespace ConfigR.Droid.DependancyObjects
{
    public class BluetoothExtension : IBluetoothExtension
    {
        public void RemoveBond(IDevice device)
        {
            try
            {
                // Only devices the system already lists as connected or paired are considered, so
                // a device with no bond is left untouched and nothing is logged.
                var devices = CrossBluetoothLE.Current.Adapter.GetSystemConnectedOrPairedDevices();

                var nativeDevice = devices.FirstOrDefault(x => x.Id == device.Id);

                if (nativeDevice != null)
                {
                    Logger.LogEvent("Found exisitng bond: " + device?.Name + ".", nameof(RemoveBond), nameof(BluetoothExtension));

                    // The bond is removed on the native device held by the IDevice, not on the
                    // entry found in the system list; that match only decides whether to go on.
                    var bluetoothDevice = device.NativeDevice as BluetoothDevice;
                    // removeBond is looked up by name through Java reflection, with no parameter
                    // types; if the lookup yields null, the bond stays and a log entry records it.
                    var method = bluetoothDevice.Class.GetMethod("removeBond", null);

                    if (method != null)
                    {
                        try
                        {
                            Logger.LogEvent("Invoking method to remove bond: " + device?.Name + ".", nameof(RemoveBond), nameof(BluetoothExtension));

                            // The returned value is not inspected, so "invoked ok" only means the
                            // call did not throw.
                            var ret = method.Invoke(bluetoothDevice, null);

                            Logger.LogEvent("Method invoked ok: " + device?.Name + ".", nameof(RemoveBond), nameof(BluetoothExtension));
                        }
                        catch (Exception e)
                        {
                            Logger.LogEvent("[Warning]: Can't remove bond " + e.Message, nameof(RemoveBond), typeof(DeviceSecurity).ToString());
                        }
                    }
                    else
                    {
                        Logger.LogEvent("Method is null: " + device?.Name + ".", nameof(RemoveBond), nameof(BluetoothExtension));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Error removing bond: " + ex.Message, nameof(RemoveBond), typeof(BluetoothExtension).ToString());
            }
        }

        public async Task<bool> CreateBond(IDevice device)
        {
            try
            {
                Logger.LogEvent("Trying to create bond: " + device?.Name + ".", nameof(CreateBond), nameof(BluetoothExtension));
                
                var nativeDevice = device.NativeDevice as BluetoothDevice;

                var previousState = nativeDevice.BondState;
                // When Android refuses to start pairing, ret is false, the polling loop is skipped
                // and the current state alone decides the result.
                var ret = nativeDevice.CreateBond();

                Logger.LogEvent($"Creating native bond: {nativeDevice.BondState}: Result:{ret}.", nameof(CreateBond), nameof(BluetoothExtension));

                // Polls every 500 ms until the state is Bonded or drops to None straight after
                // Bonding, which marks a failed or cancelled pairing. For example, the states
                // Bonding, Bonding, None end the loop with a result of false.
                while (ret && !((nativeDevice.BondState == Bond.None && previousState == Bond.Bonding) || nativeDevice.BondState == Bond.Bonded))
                {
                    // previousState is updated before each delay so the next check can tell a fall
                    // from Bonding to None apart from a device that has not started bonding yet.
                    previousState = nativeDevice.BondState;
                    Logger.LogEvent($"Continuing bond check. Bond state: {nativeDevice.BondState}: Result:{ret}.", nameof(CreateBond), nameof(BluetoothExtension));
                    await Task.Delay(500);
                }
                
                if (nativeDevice.BondState == Bond.None)
                {
                    Logger.LogEvent("Bond state none, possibly invalid pin attempted (need to check pin from MAC; QR code could be wrong) : " + device?.Name + ".", nameof(CreateBond), nameof(BluetoothExtension));
                }
                
                Logger.LogEvent($"Bond state: {nativeDevice.BondState}: {device?.Name}.", nameof(CreateBond), nameof(BluetoothExtension));

                return nativeDevice.BondState == Bond.Bonded;
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Error removing bond: " + ex.Message, nameof(CreateBond), typeof(BluetoothExtension).ToString());
            }
            return false;
        }

        public EBondState GetBondState(IDevice device)
        {
            // None is the result both for an unmatched state and when reading the native device
            // throws.
            EBondState enumState = EBondState.None;
            try
            {
                Logger.LogEvent("Trying to get bond state: " + device?.Name + ".", nameof(CreateBond), nameof(BluetoothExtension));

                var nativeDevice = (device.NativeDevice as BluetoothDevice);

                if (nativeDevice.BondState == Bond.Bonded)
                {
                    enumState = EBondState.Bonded;
                }

                if (nativeDevice.BondState == Bond.Bonding)
                {
                    enumState = EBondState.Bonding;
                }

                if (nativeDevice.BondState == Bond.None)
                {
                    enumState = EBondState.None;
                }

                Logger.LogEvent($"Create bond returned {enumState}: {device?.Name}.", nameof(CreateBond), nameof(BluetoothExtension));
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Error getting bond state: " + ex.Message, nameof(CreateBond), typeof(BluetoothExtension).ToString());
            }
            return enumState;
        }

        public async Task<PermissionStatus> RequestPermissionAsync()
        {
            // Android 12 introduced the BLUETOOTH_SCAN and BLUETOOTH_CONNECT runtime permissions;
            // on earlier versions Granted is returned without asking.
            if (DeviceInfo.Version.Major >= 12)
            {
                var permission = new BlePermission();
                var status = await permission.CheckStatusAsync().ConfigureAwait(false);
                // The request dialog is shown only when the check is not already Granted, and the
                // request's own status is returned, which may still be Denied.
                if (status != PermissionStatus.Granted)
                {
                    status = await permission.RequestAsync().ConfigureAwait(false);
                }
                return status;
            }
            return PermissionStatus.Granted;
        }
    }

    public class BlePermission : Permissions.BasePlatformPermission
    {
        /// <summary>
        /// Both permissions are flagged as runtime permissions, so Xamarin.Essentials checks and
        /// requests them together as one permission.
        /// </summary>
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new System.Collections.Generic.List<(string androidPermission, bool isRuntime)>
                {
                    (Android.Manifest.Permission.BluetoothScan, true),
                    (Android.Manifest.Permission.BluetoothConnect, true)
                }.ToArray();
    }
}
