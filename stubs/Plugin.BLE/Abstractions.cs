// Stand-in for the Plugin.BLE 2.x abstractions (interfaces, enums, event args, exceptions) with the
// members the app calls. The implementation behind them (Adapter.cs, Heater.cs) simulates the
// phone's Bluetooth adapter and the heaters read from stubs/seed.json.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState { Disconnected, Connecting, Connected, Limited }

    public enum ConnectionInterval { Normal, High, Low }

    public enum CharacteristicWriteType { Default, WithResponse, WithoutResponse }

    public struct ConnectParameters
    {
        public bool AutoConnect { get; }
        public bool ForceBleTransport { get; }

        public ConnectParameters(bool autoConnect = false, bool forceBleTransport = false)
        {
            AutoConnect = autoConnect;
            ForceBleTransport = forceBleTransport;
        }
    }
}

namespace Plugin.BLE.Abstractions.Enumerations
{
    // The app imports this namespace; the simulated characteristics use it for their properties.
    [Flags]
    public enum CharacteristicPropertyType { Read = 2, WriteWithoutResponse = 4, Write = 8, Notify = 16 }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum BluetoothState { Unknown, Unavailable, Unauthorized, TurningOn, On, TurningOff, Off }

    public enum ScanMode { Passive, LowPower, Balanced, LowLatency }

    public interface IBluetoothLE
    {
        BluetoothState State { get; }
        event EventHandler<EventArgs.BluetoothStateChangedArgs> StateChanged;
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        ScanMode ScanMode { get; set; }
        int ScanTimeout { get; set; }
        bool IsScanning { get; }
        IReadOnlyList<IDevice> ConnectedDevices { get; }

        event EventHandler<EventArgs.DeviceEventArgs> DeviceDiscovered;
        event EventHandler<EventArgs.DeviceEventArgs> DeviceDisconnected;
        event EventHandler<EventArgs.DeviceErrorEventArgs> DeviceConnectionLost;
        event EventHandler ScanTimeoutElapsed;

        Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default);
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
        IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null);

        /// <summary>Clears the device's cached services, as Android's hidden BluetoothGatt.refresh does.</summary>
        bool Refresh(IDevice device);
    }

    public interface IDevice : IDisposable
    {
        Guid Id { get; }
        string Name { get; }
        DeviceState State { get; }
        object NativeDevice { get; }

        Task<int> RequestMtuAsync(int requestValue);
        bool UpdateConnectionInterval(ConnectionInterval interval);
        Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);
        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
    }

    public interface IService : IDisposable
    {
        Guid Id { get; }
        IDevice Device { get; }

        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        Guid Id { get; }
        string Uuid { get; }
        byte[] Value { get; }
        CharacteristicWriteType WriteType { get; set; }
        IService Service { get; }

        event EventHandler<EventArgs.CharacteristicUpdatedEventArgs> ValueUpdated;

        Task<byte[]> ReadAsync(CancellationToken cancellationToken = default);
        Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
        Task StartUpdatesAsync();
        Task StopUpdatesAsync();
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device;
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string ErrorMessage;
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public ICharacteristic Characteristic { get; set; }

        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }
    }

    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothState OldState { get; }
        public BluetoothState NewState { get; }

        public BluetoothStateChangedArgs(BluetoothState oldState, BluetoothState newState)
        {
            OldState = oldState;
            NewState = newState;
        }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public Guid DeviceId { get; }
        public string DeviceName { get; }

        public DeviceConnectionException(Guid deviceId, string deviceName, string message) : base(message)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
        }
    }

    public class CharacteristicReadException : Exception
    {
        public CharacteristicReadException(string message) : base(message) { }
    }
}
