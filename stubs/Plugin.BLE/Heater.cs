// Stand-in for the heaters themselves (the devices on the other end of the Plugin.BLE stand-in).
// Each heater comes from stubs/seed.json ("heaters": bleName, gdid, pin, model, firmwareVersion,
// encKey, authKey, parameters, ...; its chip is the "firmware" entry of its model) and keeps its characteristic values in $CONFIGR_DATA/ble-heaters.json
// across runs. It speaks the app's GATT protocol: values written are read back byte for byte,
// the multiplexed reads (0x1002 schedule day, 0x2001 version, 0x0008 sensor, 0x0002 TRAC), the
// AES-128-CBC security handshake on 0x1033, disconnect on 0x700F, factory reset, test mode, and OTA
// enable rebooting into a bootloader that takes firmware rows on the command characteristic.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.BLE.Abstractions.Enumerations;

namespace Plugin.BLE
{
    internal class Heater
    {
        // service index : characteristic : size : r/w : default value (hex). Defaults are what a new
        // heater holds; the seed's "parameters" override them.
        private static readonly string[] Table =
        {
            "0:0006:7:rw:", "0:0106:8:rw:", "0:1001:6:rw:020303021500", "0:1002:31:rw:", "0:1005:1:rw:00",
            "0:1006:4:rw:07001E00", "0:1007:9:rw:000000000000000000", "0:1008:1:rw:00", "0:100D:1:rw:00",
            "0:1011:1:r:00", "0:1016:2:rw:0010", "0:1017:2:rw:0001", "0:1023:2:rw:1500", "0:1027:2:rw:3C00",
            "0:1028:2:rw:1500", "0:102A:8:rw:0018010100001500",
            "1:0002:3:rw:", "1:0008:3:rw:", "1:100E:1:rw:00", "1:1020:1:rw:00",
            "2:0005:3:rw:010000", "2:100C:1:rw:00", "2:1019:1:rw:00", "2:101C:16:rw:", "2:101D:1:rw:00",
            "2:101E:1:rw:00", "2:1030:1:w:", "2:1033:33:rw:", "2:1034:74:rw:", "2:700F:1:w:",
            "3:1037:3:rw:000000", "3:000A:8:rw:DC05000000000000", "3:2001:3:rw:",
        };

        private static readonly Guid BootService = new Guid("00060000-F8CE-11E4-ABF4-0002A5D5C51C");
        private static readonly Guid BootCommand = new Guid("00060001-F8CE-11E4-ABF4-0002A5D5C51C");
        private static readonly object FileLock = new object();

        private enum Mode { App, Bootloader, Rebooting }

        private readonly JObject _seed;
        private readonly JObject _firmware;
        private readonly bool _inRange;
        private readonly byte[] _encKey, _authKey, _chipId;
        private readonly Dictionary<string, byte[]> _factory;
        private Dictionary<string, byte[]> _values;
        private Mode _mode = Mode.App;

        // Per-connection state.
        private byte _status;
        private byte[] _challenge;
        private string _scheduleDay = "1002-1-0";
        private byte _swComponent, _sensor = 1, _element = 1;
        private bool _powerChangedInTestMode;
        private bool _inBootloader;
        private byte[] _halfRow;
        private List<int> _rows = new List<int>();

        public Heater(JObject seed, JObject firmware)
        {
            _seed = seed;
            _firmware = firmware ?? new JObject();
            BleName = (string)seed["bleName"];
            Gdid = ((string)seed["gdid"]).ToUpperInvariant();
            Pin = (string)seed["pin"];
            Model = (string)seed["model"];
            _inRange = (bool?)seed["inRange"] ?? true;
            _encKey = Bytes((string)seed["encKey"]);
            _authKey = Bytes((string)seed["authKey"]);
            _chipId = Bytes((string)_firmware["siliconId"] ?? "00000000");
            _factory = SeedValues();
            _values = Saved();
        }

        public string BleName { get; }
        public string Gdid { get; }
        public string Pin { get; }
        public string Model { get; }
        public int MaxMtu => 512;
        public Action DropLink { get; set; }

        public bool IsAdvertising => InRange && _mode != Mode.Rebooting;

        /// <summary>
        /// Out of the phone's range when the seed says so, or while its BLE name is a line of
        /// $CONFIGR_DATA/ble-out-of-range.txt (the user has walked away from it).
        /// </summary>
        public bool InRange => _inRange && !(File.Exists(OutOfRangePath) && File.ReadAllLines(OutOfRangePath).Any(l => l.Trim() == BleName));

        /// <summary>
        /// In its bootloader a PLXE advertises "BL" for "AL", a wall controller "BL" for "WC";
        /// other heaters keep their name.
        /// </summary>
        public string AdvertisedName => _mode != Mode.Bootloader ? BleName
            : Model == "PLXE" ? BleName.Replace("AL", "BL")
            : Model == "Wall Controller" ? BleName.Replace("WC", "BL") : BleName;

        public static List<Heater> LoadAll()
        {
            var path = Environment.GetEnvironmentVariable("CONFIGR_SEED");
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); string.IsNullOrEmpty(path) && dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "stubs", "seed.json");
                if (File.Exists(candidate))
                {
                    path = candidate;
                }
            }

            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Console.Error.WriteLine("[Plugin.BLE] seed.json not found: no heaters in range");
                return new List<Heater>();
            }

            var seed = JObject.Parse(File.ReadAllText(path));
            var firmware = (seed["firmware"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            return ((seed["heaters"] as JArray) ?? new JArray()).OfType<JObject>()
                .Select(h => new Heater(h, firmware.FirstOrDefault(f => (string)f["model"] == (string)h["model"]))).ToList();
        }

        public IEnumerable<(Guid Id, (Guid Id, CharacteristicPropertyType Properties)[] Characteristics)> Services()
        {
            if (_mode == Mode.Bootloader)
            {
                return new[] { (BootService, new[] { (BootCommand, CharacteristicPropertyType.Write | CharacteristicPropertyType.WriteWithoutResponse | CharacteristicPropertyType.Notify) }) };
            }

            return Table.Select(t => t.Split(':')).GroupBy(t => t[0]).Select(service => (new Guid($"00000000-000{service.Key}-1000-8000-00805F9B34FB"),
                service.Select(t => (Uuid(t[1]), (t[3].Contains("r") ? CharacteristicPropertyType.Read : 0) | (t[3].Contains("w") ? CharacteristicPropertyType.Write : 0))).ToArray()));
        }

        public void OnConnected()
        {
            lock (this)
            {
                _status = (byte)(Get("AUTH")[0] == 1 ? 1 : 0);
                _challenge = null;
                _inBootloader = false;
                _halfRow = null;
                _rows.Clear();
            }
        }

        public void OnDisconnected()
        {
            lock (this)
            {
                _status = 0;
                _inBootloader = false;
            }
        }

        public byte[] Read(Guid id)
        {
            var key = Key(id);
            lock (this)
            {
                switch (key)
                {
                    case "1002":
                        return Get(_scheduleDay);
                    case "2001":
                        return Get("2001-" + _swComponent) ?? new byte[] { _swComponent, 0, 0 };
                    case "0008":
                        return Get("0008-" + _sensor) ?? new byte[] { _sensor, 21, 0 };
                    case "0002":
                        // In test mode every element with a power loading is switched on.
                        var trac = Get("0002-" + _element) ?? new byte[] { _element, 0, 0 };
                        var power = Get("000A");
                        if (Get("1020")[0] == 1)
                        {
                            trac[1] = (byte)((power[_element * 2 - 2] | power[_element * 2 - 1]) != 0 ? 1 : 0);
                        }
                        return trac;
                    case "1033":
                        return new[] { _status }.Concat(new byte[32]).ToArray();
                    case "100E":
                        return new byte[] { 0 };
                    default:
                        return Get(key);
                }
            }
        }

        public bool Write(Guid id, byte[] data, Action<byte[]> notify)
        {
            var key = Key(id);
            lock (this)
            {
                switch (key)
                {
                    case "BOOT":
                        Bootloader(data, notify);
                        return true;
                    case "700F":
                        if (data[0] == 1)
                        {
                            Later(100, () => DropLink?.Invoke());
                        }
                        return true;
                    case "1030":
                        if (data[0] == 100)
                        {
                            // Settings go back to the factory values; firmware versions stay.
                            var keep = _values.Where(v => v.Key.StartsWith("2001") || v.Key == "BOOT").ToList();
                            _values = new Dictionary<string, byte[]>(_factory);
                            keep.ForEach(v => _values[v.Key] = v.Value);
                            Save();
                            Reboot(Mode.App, 3000);
                        }
                        return true;
                    case "100E":
                        if (data[0] == 1 || data[0] == 2)
                        {
                            Reboot(Mode.Bootloader, 2000);
                        }
                        return true;
                    case "1033":
                        Security(data);
                        return true;
                    case "1002":
                        _scheduleDay = $"1002-{data[1]}-{data[2]}";
                        if (data[0] == 1)
                        {
                            // Period temperatures are saved within the heater's setpoint range.
                            var day = (byte[])data.Clone();
                            var range = Get("1006");
                            for (var i = 7; i < 26 && i < day.Length; i += 6)
                            {
                                day[i] = Math.Min(Math.Max(day[i], range[0]), range[2]);
                            }
                            Set(_scheduleDay, day);
                        }
                        return true;
                    case "2001":
                        _swComponent = data[0];
                        return true;
                    case "0008":
                        _sensor = data[0];
                        return true;
                    case "0002":
                        _element = data[0] == 2 ? (byte)2 : (byte)1;
                        return true;
                    case "000A":
                        _powerChangedInTestMode |= Get("1020")[0] == 1;
                        Set(key, data);
                        return true;
                    case "1020":
                        Set(key, data);
                        // Leaving test mode after a power loading change restarts the heater.
                        if (data[0] == 0 && _powerChangedInTestMode)
                        {
                            _powerChangedInTestMode = false;
                            Reboot(Mode.App, 3000);
                        }
                        return true;
                    default:
                        Set(key, data);
                        return true;
                }
            }
        }

        /// <summary>
        /// [3, random(16), iv(16)] stores the challenge; [4, AES-CBC(encKey, iv, random ‖ authKey)]
        /// authorises when it decrypts to the challenge and this heater's auth key (both keys in the
        /// reversed byte order the app sends them); 5 and 6 (when authorised) switch the
        /// "authorisation required on connect" setting on and off. Other statuses are ignored.
        /// </summary>
        private void Security(byte[] data)
        {
            var payload = data.Skip(1).Take(32).ToArray();
            switch (data[0])
            {
                case 3:
                    _challenge = payload;
                    break;
                case 4:
                    if (_challenge != null && _encKey != null && _authKey != null && payload.Length == 32)
                    {
                        using (var aes = Aes.Create())
                        {
                            aes.Mode = CipherMode.CBC;
                            aes.Padding = PaddingMode.None;
                            aes.Key = _encKey.Reverse().ToArray();
                            aes.IV = _challenge.Skip(16).ToArray();
                            var plain = aes.CreateDecryptor().TransformFinalBlock(payload, 0, 32);
                            if (plain.SequenceEqual(_challenge.Take(16).Concat(_authKey.Reverse())))
                            {
                                _status = 2;
                            }
                        }
                    }
                    break;
                case 5:
                case 6:
                    if (_status == 2)
                    {
                        Set("AUTH", new byte[] { (byte)(data[0] == 5 ? 1 : 0) });
                    }
                    break;
            }
        }

        /// <summary>
        /// Bootloader packets [0x01, cmd|0x80, len LE, payload, checksum LE, 0x17], the checksum being
        /// the 16-bit two's complement sum from SOP to the end of the payload with the unflagged cmd.
        /// 0x38 enter (answers silicon id LE at [4..7], rev [8], bootloader version [9..11]), 0x37 first
        /// half of a row, 0x39 program row [arrayId, row LE, data], 0x3B exit (then reboots into the
        /// application, or after a new bootloader into that bootloader). Answers are notifications [0x01, status, len LE, data, checksum LE, 0x17] with
        /// status 0 = ok, 2 = failed. On exit the image programmed (array id, first row, row count)
        /// is looked up among the seed's firmware files of this model, and its version becomes the
        /// running one: module "bootloader" the bootloader version, "acc" the controller (component
        /// 0), any other the UI version (component 1).
        /// </summary>
        private void Bootloader(byte[] data, Action<byte[]> notify)
        {
            int length = data.Length >= 7 ? data[2] | data[3] << 8 : -1;
            var cmd = (byte)(data.Length > 1 ? data[1] & 0x7F : 0);
            bool ok = length >= 0 && data.Length == length + 7 && data[0] == 0x01 && data[data.Length - 1] == 0x17
                && Checksum(new byte[] { data[0], cmd }.Concat(data.Skip(2).Take(length + 2))) == (data[4 + length] | data[5 + length] << 8);
            var payload = ok ? data.Skip(4).Take(length).ToArray() : new byte[0];
            byte[] answer = null;

            if (ok && cmd == 0x38)
            {
                _inBootloader = true;
                _halfRow = null;
                _rows.Clear();
                var boot = Get("BOOT");
                answer = _chipId.Reverse().Concat(new byte[] { Bytes((string)_firmware["siliconRev"] ?? "00")[0], 0, boot[1], boot[0] }).ToArray();
            }
            else if (ok && _inBootloader && cmd == 0x37)
            {
                _halfRow = payload;
                answer = new byte[0];
            }
            else if (ok && _inBootloader && cmd == 0x39 && payload.Length > 3)
            {
                _rows.Add(payload[0] << 16 | payload[1] | payload[2] << 8);
                _halfRow = null;
                answer = new byte[0];
            }
            else if (ok && _inBootloader && cmd == 0x3B)
            {
                var file = _rows.Count == 0 ? null : (_firmware["files"] as JArray)?.OfType<JObject>().FirstOrDefault(f =>
                    (((int?)f["arrayId"] ?? 0) << 16 | ((int?)f["firstRow"] ?? 0)) == _rows.Min() && (int?)f["rows"] == _rows.Distinct().Count());
                if (file != null)
                {
                    var version = ((string)file["version"] ?? (string)_firmware["version"]).Split('.').Select(byte.Parse).ToArray();
                    var module = ((string)file["module"])?.ToLowerInvariant();
                    if (module == "bootloader")
                    {
                        Set("BOOT", new[] { version[0], version[1] });
                    }
                    else
                    {
                        var component = (byte)(module == "acc" ? 0 : 1);
                        Set("2001-" + component, new[] { component, version[0], version[1] });
                    }
                }
                answer = new byte[0];
                // A new bootloader (stack) starts in itself and waits for the application to follow.
                Reboot(((string)file?["module"])?.ToLowerInvariant() == "bootloader" ? Mode.Bootloader : Mode.App, 2000);
            }

            var packet = new byte[] { 0x01, (byte)(answer == null ? 2 : 0), (byte)(answer?.Length ?? 0), 0 }.Concat(answer ?? new byte[0]).ToList();
            var sum = Checksum(packet);
            packet.AddRange(new[] { (byte)(sum & 0xFF), (byte)(sum >> 8), (byte)0x17 });
            Later(20, () => notify(packet.ToArray()));
        }

        private static int Checksum(IEnumerable<byte> bytes)
        {
            return (ushort)(1 + ~bytes.Sum(b => b));
        }

        /// <summary>
        /// The heater drops the link, is silent while it restarts, then advertises again.
        /// </summary>
        private void Reboot(Mode next, int milliseconds)
        {
            Later(150, () =>
            {
                DropLink?.Invoke();
                lock (this) _mode = Mode.Rebooting;
            });
            Later(150 + milliseconds, () => { lock (this) _mode = next; });
        }

        private static void Later(int milliseconds, Action action)
        {
            Task.Run(async () =>
            {
                await Task.Delay(milliseconds);
                action();
            });
        }

        private byte[] Get(string key)
        {
            if (_values.TryGetValue(key, out var value))
            {
                return (byte[])value.Clone();
            }

            // Schedule days not yet written are empty: [0, mode, day], 4 × [0, 0, 0, 0, 21, 0], 0 × 4.
            var day = key.Split('-');
            return day[0] == "1002" && day.Length == 3
                ? new byte[] { 0, byte.Parse(day[1]), byte.Parse(day[2]) }.Concat(Enumerable.Repeat(new byte[] { 0, 0, 0, 0, 21, 0 }, 4).SelectMany(b => b)).Concat(new byte[4]).ToArray()
                : null;
        }

        private void Set(string key, byte[] value)
        {
            _values[key] = (byte[])value.Clone();
            Save();
        }

        /// <summary>
        /// The factory values: the table defaults, then the seed's parameters, firmware version,
        /// bootloader version and security setting.
        /// </summary>
        private Dictionary<string, byte[]> SeedValues()
        {
            var values = Table.Select(t => t.Split(':')).ToDictionary(t => t[1], t => t[4].Length > 0 ? Bytes(t[4]) : new byte[int.Parse(t[2])]);
            var firmware = ((string)_seed["firmwareVersion"] ?? "1.0").Split('.');
            values["2001-0"] = new byte[] { 0, 1, 0 };
            values["2001-1"] = new byte[] { 1, byte.Parse(firmware[0]), byte.Parse(firmware.Length > 1 ? firmware[1] : "0") };
            values["2001-2"] = new byte[] { 2, 1, 0 };
            var boot = ((string)_seed["bootloaderVersion"] ?? "1.0").Split('.');
            values["BOOT"] = new[] { byte.Parse(boot[0]), byte.Parse(boot[1]) };
            values["AUTH"] = new byte[] { (byte)(((bool?)_seed["authRequired"] ?? _encKey != null) ? 1 : 0) };

            foreach (var parameter in (_seed["parameters"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                values[parameter.Name.ToUpperInvariant()] = Bytes((string)parameter.Value);
            }

            return values;
        }

        /// <summary>
        /// The factory values with what the heater stored in earlier runs (only changed values are saved).
        /// </summary>
        private Dictionary<string, byte[]> Saved()
        {
            var values = new Dictionary<string, byte[]>(_factory);
            lock (FileLock)
            {
                var saved = File.Exists(StatePath) ? JObject.Parse(File.ReadAllText(StatePath))[Gdid] as JObject : null;
                foreach (var value in saved?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    values[value.Name] = Bytes((string)value.Value);
                }
            }

            return values;
        }

        private void Save()
        {
            lock (FileLock)
            {
                var all = File.Exists(StatePath) ? JObject.Parse(File.ReadAllText(StatePath)) : new JObject();
                all[Gdid] = new JObject(_values.Where(v => !_factory.TryGetValue(v.Key, out var f) || !f.SequenceEqual(v.Value)).Select(v => new JProperty(v.Key, BitConverter.ToString(v.Value).Replace("-", ""))));
                Directory.CreateDirectory(Path.GetDirectoryName(StatePath));
                File.WriteAllText(StatePath, all.ToString());
            }
        }

        private static string StatePath => Path.Combine(Environment.GetEnvironmentVariable("CONFIGR_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".configr"), "ble-heaters.json");

        private static string OutOfRangePath => Path.Combine(Path.GetDirectoryName(StatePath), "ble-out-of-range.txt");

        private static string Key(Guid id) => id == BootCommand ? "BOOT" : id.ToString("N").Substring(4, 4).ToUpperInvariant();

        private static Guid Uuid(string shortId) => new Guid($"0000{shortId}-0000-1000-8000-00805F9B34FB");

        private static byte[] Bytes(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return null;
            }

            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
