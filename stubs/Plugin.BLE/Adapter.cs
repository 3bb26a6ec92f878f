// Stand-in for Plugin.BLE's CrossBluetoothLE and the Android adapter behind it: a simulated phone
// Bluetooth adapter whose radio "hears" the heaters of stubs/seed.json (see Heater.cs). Scanning,
// connecting, GATT services/characteristics and link drops follow Plugin.BLE 2.x behaviour
// (tokens ignored by read/write, ScanTimeoutElapsed only on timeout).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Enumerations;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        private static readonly Lazy<IBluetoothLE> _current = new Lazy<IBluetoothLE>(() => new SimBluetoothLE());

        public static IBluetoothLE Current => _current.Value;
    }

    internal class SimBluetoothLE : IBluetoothLE
    {
        // The radio is on, unless CONFIGR_BLUETOOTH=off starts the phone with Bluetooth switched off.
        public BluetoothState State { get; } =
            string.Equals(Environment.GetEnvironmentVariable("CONFIGR_BLUETOOTH"), "off", StringComparison.OrdinalIgnoreCase) ? BluetoothState.Off : BluetoothState.On;

        /// <summary>
        /// Handlers are dropped and the event never fires, unlike the library, which raises it when
        /// the radio's state changes; here State keeps the value read from the environment at
        /// start-up.
        /// </summary>
        public event EventHandler<BluetoothStateChangedArgs> StateChanged { add { } remove { } }

        public IAdapter Adapter { get; } = new SimAdapter();
    }

    internal class SimAdapter : IAdapter
    {
        private readonly List<SimDevice> _devices;
        private CancellationTokenSource _scanCts;
        private readonly Timer _rangeTimer;

        public SimAdapter()
        {
            _devices = Heater.LoadAll().Select(h => new SimDevice(this, h)).ToList();

            // A connected heater that goes out of range drops the link.
            _rangeTimer = new Timer(_ => ConnectedDevices.Cast<SimDevice>().Where(d => !d.Heater.InRange).ToList().ForEach(LinkLost), null, 500, 500);
        }

        /// <summary>
        /// Stored but never read by the scan below, unlike the library, which builds the Android
        /// scan settings from it.
        /// </summary>
        public ScanMode ScanMode { get; set; }
        public int ScanTimeout { get; set; } = 10000;
        public bool IsScanning { get; private set; }

        public IReadOnlyList<IDevice> ConnectedDevices
        {
            get { lock (_devices) return _devices.Where(d => d.State == DeviceState.Connected).ToList<IDevice>(); }
        }

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        /// <summary>
        /// Reports each advertising heater once, including ones that start advertising during the
        /// scan, and finishes when the timeout elapses (raising ScanTimeoutElapsed) or the scan is
        /// stopped or cancelled (no event).
        /// </summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            if (IsScanning)
            {
                return;
            }

            IsScanning = true;
            var cts = _scanCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var seen = new HashSet<Guid>();
            var end = DateTime.UtcNow.AddMilliseconds(ScanTimeout);

            try
            {
                while (DateTime.UtcNow < end)
                {
                    await Task.Delay(200, cts.Token);

                    List<SimDevice> advertising;
                    lock (_devices)
                    {
                        // serviceUuids is never applied, so every disconnected, advertising heater
                        // not yet reported reaches deviceFilter, whereas the library passes the
                        // service UUIDs to the platform scan as a filter.
                        advertising = _devices.Where(d => d.State == DeviceState.Disconnected && d.Heater.IsAdvertising && !seen.Contains(d.Id)).ToList();
                    }

                    foreach (var device in advertising.Where(d => deviceFilter == null || deviceFilter(d)))
                    {
                        if (cts.IsCancellationRequested)
                        {
                            return;
                        }

                        seen.Add(device.Id);
                        DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                    }
                }
            }
            catch (TaskCanceledException)
            {
                return;
            }
            finally
            {
                if (_scanCts == cts)
                {
                    IsScanning = false;
                }
            }

            ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
        }

        public Task StopScanningForDevicesAsync()
        {
            _scanCts?.Cancel();
            IsScanning = false;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Returns at once when already connected. A heater that is not advertising (out of range or
        /// rebooting) never answers, so the attempt ends when the token is cancelled (or after 30 s).
        /// </summary>
        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            // connectParameters is ignored, unlike the library, which hands AutoConnect and
            // ForceBleTransport to Android's connectGatt.
            var sim = (SimDevice)device;

            if (sim.State == DeviceState.Connected)
            {
                return;
            }

            sim.State = DeviceState.Connecting;
            var end = DateTime.UtcNow.AddSeconds(30);

            try
            {
                await Task.Delay(300, cancellationToken);

                while (!sim.Heater.IsAdvertising)
                {
                    if (DateTime.UtcNow > end)
                    {
                        throw new TaskCanceledException();
                    }

                    await Task.Delay(200, cancellationToken);
                }
            }
            catch (TaskCanceledException)
            {
                sim.State = DeviceState.Disconnected;
                throw new DeviceConnectionException(sim.Id, sim.Name, $"Failed connecting to device '{sim.Name}'. Connection timed out.");
            }

            sim.Connect();
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            var sim = (SimDevice)device;

            if (sim.State != DeviceState.Disconnected)
            {
                sim.Disconnect();
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = sim });
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Devices with a GATT connection and devices bonded with the phone (as Android lists them).
        /// </summary>
        public IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null)
        {
            lock (_devices)
            {
                return _devices.Where(d => d.State == DeviceState.Connected || d.Native.BondState == Android.Bluetooth.Bond.Bonded).ToList<IDevice>();
            }
        }

        public bool Refresh(IDevice device)
        {
            var sim = (SimDevice)device;
            sim.Services = null;
            return sim.State == DeviceState.Connected;
        }

        /// <summary>
        /// The heater dropped the link itself (disconnect request, reboot, factory reset).
        /// </summary>
        internal void LinkLost(SimDevice device)
        {
            if (device.State != DeviceState.Disconnected)
            {
                device.Disconnect();
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = "GATT_CONN_TERMINATE_PEER_USER" });
            }
        }
    }

    internal class SimDevice : IDevice
    {
        private readonly SimAdapter _adapter;
        private int _mtu = 23;

        public SimDevice(SimAdapter adapter, Heater heater)
        {
            _adapter = adapter;
            Heater = heater;
            Id = new Guid("00000000-0000-0000-0000-" + heater.Gdid);
            Native = new Android.Bluetooth.BluetoothDevice(string.Join(":", Enumerable.Range(0, 6).Select(i => heater.Gdid.Substring(i * 2, 2))), heater.BleName, heater.Pin);
            heater.DropLink = () => _adapter.LinkLost(this);
        }

        internal Heater Heater { get; }
        internal Android.Bluetooth.BluetoothDevice Native { get; }
        internal List<IService> Services;

        public Guid Id { get; }
        public string Name => Heater.AdvertisedName;
        public DeviceState State { get; internal set; }
        public object NativeDevice => Native;
        internal int Mtu => _mtu;

        internal void Connect()
        {
            _mtu = 23;
            Services = null;
            Heater.OnConnected();
            State = DeviceState.Connected;
        }

        internal void Disconnect()
        {
            State = DeviceState.Disconnected;
            Heater.OnDisconnected();
        }

        public Task<int> RequestMtuAsync(int requestValue)
        {
            CheckConnected("requesting MTU");
            _mtu = Math.Max(23, Math.Min(requestValue, Heater.MaxMtu));
            return Task.FromResult(_mtu);
        }

        public bool UpdateConnectionInterval(ConnectionInterval interval)
        {
            // The interval is ignored and nothing changes, unlike the library, which asks Android
            // for that connection priority through requestConnectionPriority and returns its
            // answer.
            return State == DeviceState.Connected;
        }

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            CheckConnected("discovering services");
            if (Services == null)
            {
                Services = Heater.Services().Select(s => (IService)new SimService(this, s.Id, s.Characteristics)).ToList();
            }

            return Task.FromResult<IReadOnlyList<IService>>(Services);
        }

        public async Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            return (await GetServicesAsync(cancellationToken)).FirstOrDefault(s => s.Id == id);
        }

        internal void CheckConnected(string what)
        {
            if (State != DeviceState.Connected)
            {
                throw new Exception($"Device '{Name}' is not connected ({what}).");
            }
        }

        public override string ToString() => Name;

        public void Dispose()
        {
            _adapter.DisconnectDeviceAsync(this);
        }
    }

    internal class SimService : IService
    {
        private readonly List<ICharacteristic> _characteristics;

        public SimService(SimDevice device, Guid id, (Guid Id, CharacteristicPropertyType Properties)[] characteristics)
        {
            Device = device;
            Id = id;
            _characteristics = characteristics.Select(c => (ICharacteristic)new SimCharacteristic(this, device, c.Id, c.Properties)).ToList();
        }

        public Guid Id { get; }
        public IDevice Device { get; }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync() => Task.FromResult<IReadOnlyList<ICharacteristic>>(_characteristics);

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id) => Task.FromResult(_characteristics.FirstOrDefault(c => c.Id == id));

        public void Dispose() { }
    }

    internal class SimCharacteristic : ICharacteristic
    {
        private readonly SimDevice _device;
        private readonly CharacteristicPropertyType _properties;
        private bool _notifying;

        public SimCharacteristic(SimService service, SimDevice device, Guid id, CharacteristicPropertyType properties)
        {
            Service = service;
            _device = device;
            Id = id;
            _properties = properties;
            WriteType = (properties & CharacteristicPropertyType.Write) != 0 ? CharacteristicWriteType.WithResponse : CharacteristicWriteType.WithoutResponse;
        }

        public Guid Id { get; }
        public string Uuid => Id.ToString();
        public byte[] Value { get; private set; }
        public CharacteristicWriteType WriteType { get; set; }
        public IService Service { get; }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
        {
            if ((_properties & CharacteristicPropertyType.Read) == 0)
            {
                throw new InvalidOperationException("Characteristic does not support read.");
            }

            Check("reading");
            Value = _device.Heater.Read(Id);
            return Task.FromResult(Value);
        }

        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            // A null data is not checked here, where the library throws ArgumentNullException
            // before any other check; in this stub it fails later, on data.Length or inside the
            // heater.
            if ((_properties & (CharacteristicPropertyType.Write | CharacteristicPropertyType.WriteWithoutResponse)) == 0)
            {
                throw new InvalidOperationException("Characteristic does not support write.");
            }

            Check("writing");

            // Without response the whole value has to fit one ATT packet (MTU - 3).
            if (WriteType == CharacteristicWriteType.WithoutResponse && data.Length > _device.Mtu - 3)
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(_device.Heater.Write(Id, data, Notify));
        }

        private void Notify(byte[] value)
        {
            if (_notifying)
            {
                Value = value;
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }

        public Task StartUpdatesAsync()
        {
            if ((_properties & CharacteristicPropertyType.Notify) == 0)
            {
                throw new InvalidOperationException("Characteristic does not support update.");
            }

            Check("starting updates");
            _notifying = true;
            return Task.FromResult(0);
        }

        public Task StopUpdatesAsync()
        {
            _notifying = false;
            return Task.FromResult(0);
        }

        // A characteristic from an earlier connection, or from the other firmware (app/bootloader),
        // is gone: the operation fails as it does on the phone.
        private void Check(string what)
        {
            if (_device.State != DeviceState.Connected || _device.Services?.Contains(Service) != true)
            {
                throw new CharacteristicReadException($"Device '{_device.Name}' is not connected: {what} characteristic {Id} failed.");
            }
        }
    }
}
