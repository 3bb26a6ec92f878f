using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace ConfigR.Tests
{
    /// <summary>Connecting to a heater and controlling it: the Control tab, product configuration and the mode page.</summary>
    public class ControlTests
    {
        const string LivingRoom = "0A1B2C3D4E01";

        /// <summary>
        /// From the main tabs: opens the product on the Products tab, connects to it (Android asks for the PIN) and
        /// waits on its details page until it shows connected. A wall controller's button reads "I see APP appear".
        /// </summary>
        public static void Connect(AppSession app, string product = "Living room", string pin = "123456", string button = "I pressed the button")
        {
            app.Tap("Tab: Products");
            app.Tap(product);
            app.WaitFor("(ProductDetailsPage)");
            app.Tap("Connect");
            app.Tap(button);
            app.Type("PIN", pin);
            app.Tap("OK");
            app.WaitFor("Disconnect | Connected", 60);
        }

        /// <summary>
        /// Signs in on a phone whose living room heater holds the given values (hex by characteristic); the heaters
        /// around the phone are those of the seed file given, else of stubs/seed.json.
        /// </summary>
        static AppSession StartAtMainTabs(string heaterValues, string heaterSeed = null)
        {
            var dir = Directory.CreateTempSubdirectory("configr-").FullName;
            File.WriteAllText(Path.Combine(dir, "ble-heaters.json"), $"{{ \"{LivingRoom}\": {{ {heaterValues} }} }}");
            System.Environment.SetEnvironmentVariable("CONFIGR_SEED", heaterSeed);
            try
            {
                return AppSession.StartAtMainTabs(dataDir: dir);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("CONFIGR_SEED", null);
            }
        }

        /// <summary>Waits until the app has logged the text.</summary>
        static void WaitForLog(AppSession app, string text, int seconds = 30)
        {
            for (var i = 0; i < seconds * 10 && !app.Log.ToString().Contains(text); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(text, app.Log.ToString());
        }

        /// <summary>Waits until the last screen shows the text.</summary>
        static string WaitForScreen(AppSession app, string text, int seconds = 60)
        {
            for (var i = 0; i < seconds * 10 && !app.Screen.Contains(text); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(text, app.Screen);
            return app.Screen;
        }

        /// <summary>The user walks out of the heater's range (or back, with null).</summary>
        static void OutOfRange(AppSession app, string bleName)
        {
            var path = Path.Combine(app.DataDir, "ble-out-of-range.txt");
            if (bleName == null)
            {
                File.Delete(path);
            }
            else
            {
                File.WriteAllText(path, bleName);
            }
        }

        /// <summary>Taps the numbered element whose whole text matches the pattern.</summary>
        static void TapMatch(AppSession app, string pattern)
        {
            var match = Regex.Match(app.Screen, @"^\[(\d+)\] " + pattern + @"\s*$", RegexOptions.Multiline);
            Assert.True(match.Success, $"No element '{pattern}' on:\n{app.Screen}");
            app.Send("tap " + match.Groups[1].Value);
        }

        /// <summary>Connects to the living room heater, then opens Product configuration from the Control tab.</summary>
        static AppSession StartAtProductConfiguration(string heaterValues = "")
        {
            var app = StartAtMainTabs(heaterValues);
            Connect(app);
            app.Tap("<ic_arrow_back>");
            app.Tap("Tab: Control");
            app.Tap("Product Configuration");
            app.WaitFor("(ProductConfigurationPage)");
            return app;
        }

        static AppSession StartAtProductModes(string heaterValues = "")
        {
            var app = StartAtProductConfiguration(heaterValues);
            app.Tap("Product Modes");
            app.WaitFor("Check status");
            return app;
        }

        /// <summary>The user connects to a product from its details page; the phone's time reaches the heater.</summary>
        [Fact]
        public void ConnectToProduct()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            Connect(app);
            Assert.NotNull(app.HeaterValue(LivingRoom, "0006"));
            Assert.Contains("POST /api/Toolkit/UpdateFirmwareVersion -> 200", server.Log.ToString());
        }

        /// <summary>Disconnect on the details page ends the connection; the Control tab is empty again.</summary>
        [Fact]
        public void DisconnectFromProduct()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            Connect(app);
            app.Tap("Disconnect | Connected");
            WaitForLog(app, "Sent command to disconnect characteristic: AL1001");
            Assert.DoesNotContain("Disconnect", app.WaitFor("[3] Connect"));
            app.Tap("<ic_arrow_back>");
            app.Tap("Tab: Control");
            app.WaitFor("NO PRODUCTS CONNECTED");
        }

        /// <summary>The heater goes out of range while the user works on it; when it is back the app reconnects.</summary>
        [Fact]
        public void RecoverLostConnection()
        {
            using var server = AppSession.StartServer();
            using var app = StartAtProductModes();
            OutOfRange(app, "AL1001");
            app.WaitFor("Device disconnected, reconnecting");
            OutOfRange(app, null);
            WaitForScreen(app, "Connected");
            WaitForScreen(app, "Check status");
            Assert.Equal(2, Regex.Matches(app.Log.ToString(), "Paired with BLE Device: AL1001").Count);
        }

        /// <summary>The Control tab shows the connected product.</summary>
        [Fact]
        public void ControlTabShowsConnectedProduct()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            Connect(app);
            app.Tap("<ic_arrow_back>");
            app.Tap("Tab: Control");
            app.WaitFor("(ControlPage)");
            var screen = app.WaitFor("New firmware");
            Assert.Contains("Living room | PLXE 1000", screen);
            Assert.Contains(LivingRoom, screen);
            Assert.Contains("AL1001", screen);
        }

        /// <summary>Product configuration reads the heater and lists its sections.</summary>
        [Fact]
        public void OpenProductConfiguration()
        {
            using var server = AppSession.StartServer();
            using var app = StartAtProductConfiguration();
            var screen = app.WaitFor("Advanced Settings");
            Assert.Contains("Lock Settings", screen);
            Assert.Contains("Product Modes", screen);
        }

        /// <summary>
        /// Each mode of the menu reaches the heater as its mode bytes [mode, timer mode, 0, 0, 0, 0] (0x1001),
        /// ends boost (0x1027 = 0) and sets the mode's temperature (0x1023; none for a timer).
        /// </summary>
        [Theory]
        [InlineData("Eco", "Current Mode | Eco", "030000000000", "1200")]
        [InlineData("Manual", "Current Mode | Manual", "020000000000", "1500")]
        [InlineData("Frost", "Temperature | 7", "040000000000", "0700")]
        [InlineData("Timer/Out All Day", "Current Mode | Timer", "010100000000", null)]
        public void ChangeHeatingMode(string menu, string shown, string modeBytes, string temperature)
        {
            using var server = AppSession.StartServer();
            using var app = StartAtProductModes();
            app.Tap("Current Mode");
            foreach (var item in menu.Split('/'))
            {
                app.Tap(item);
            }
            WaitForScreen(app, shown);
            Assert.Equal(modeBytes, app.HeaterValue(LivingRoom, "1001"));
            Assert.Equal("0000", app.HeaterValue(LivingRoom, "1027"));
            Assert.Equal(temperature, app.HeaterValue(LivingRoom, "1023"));
        }

        /// <summary>In Manual the user types a new temperature, 24.7, and saves it as the nearest whole degree.</summary>
        [Fact]
        public void SetManualTemperature()
        {
            using var server = AppSession.StartServer();
            using var app = StartAtProductModes();
            app.Tap("Current Mode");
            app.Tap("Manual");
            app.WaitFor("Current Mode | Manual");
            app.Tap("Temperature |");
            app.Type("] : 21", "24.7");
            app.WaitFor("Slider: 24.7");
            app.Tap("<ic_done>");
            app.WaitFor("Temperature | 25");
            Assert.Equal("1900", app.HeaterValue(LivingRoom, "1023"));
        }

        /// <summary>In Away the user sets 12 °C until a later day at 18:30.</summary>
        [Fact]
        public void SetAwayTemperatureAndEnd()
        {
            using var server = AppSession.StartServer();
            using var app = StartAtProductModes();
            app.Tap("Current Mode");
            app.Tap("Away");
            app.WaitFor("Current Mode | Away");
            app.Tap("Until");
            app.Type("] : 7", "12");
            var day = System.DateTime.Today.AddDays(3);
            TapMatch(app, @"\d+ \w+ \d{4}");
            app.Type("yyyy-MM-dd", day.ToString("yyyy-MM-dd"));
            app.Tap("OK");
            app.WaitFor("(SetTemperaturePage)");
            TapMatch(app, @"\d\d:\d\d");
            app.Type("HH:mm", "18:30");
            app.Tap("OK");
            app.WaitFor("18:30");
            app.Tap("<ic_done>");
            app.WaitFor($"Until {day:dd/MM/yyyy} 18:30 | 12");
            Assert.Equal($"01{day.Year % 100:X2}{day.Month:X2}{day.Day:X2}1E120C00", app.HeaterValue(LivingRoom, "102A"));
            Assert.Equal("010500", app.HeaterValue(LivingRoom, "1001").Substring(0, 6));
        }

        /// <summary>With boost enabled for 90 minutes the user starts it, shortens it to 30 minutes at 19 °C, then stops it.</summary>
        [Fact]
        public void BoostStartAdjustStop()
        {
            using var server = AppSession.StartServer();
            using var app = StartAtProductModes("\"1017\": \"0102\", \"1027\": \"0000\", \"1037\": \"030000\"");
            app.Tap("Current Mode");
            app.Tap("Boost");
            app.WaitFor("Boosting for 1h 30m");
            Assert.Equal("5A00", app.HeaterValue(LivingRoom, "1027"));
            app.Tap("Temperature |");
            app.Type("] : 21", "19");
            app.Tap("] 30m");
            app.Tap("<ic_done>");
            app.WaitFor("Boosting for 30m");
            Assert.Equal("1E00", app.HeaterValue(LivingRoom, "1027"));
            Assert.Equal("1300", app.HeaterValue(LivingRoom, "1023"));
            app.Tap("STOP");
            app.WaitFor("Current Mode | Manual");
            Assert.Equal("0000", app.HeaterValue(LivingRoom, "1027"));
        }

        /// <summary>
        /// In a timer mode the user turns advance on, allowed by the heater's rules or, for a storage heater opened
        /// from the Control tab, by its product type; the timer mode reaches the heater first.
        /// </summary>
        [Theory]
        [InlineData(LivingRoom)]
        [InlineData(SettingsTests.Sh3001)]
        public void TurnAdvanceOn(string gdid)
        {
            using var server = AppSession.StartServer();
            using var app = gdid == LivingRoom ? StartAtProductConfiguration("\"1037\": \"000100\"") : SettingsTests.OpenStorageHeaterConfiguration();
            app.Tap("Product Modes");
            app.Tap("Current Mode");
            app.Tap("Timer");
            app.Tap("Home All Day");
            app.Tap("Turn on now");
            app.WaitFor("Home All Day (Advanced)");
            Assert.Equal("010200000000", app.HeaterValue(gdid, "1001"));
            Assert.Equal("01", app.HeaterValue(gdid, "100D"));
        }

        /// <summary>Check status re-reads the heater; the help page explains the modes.</summary>
        [Fact]
        public void RefreshStatusAndModeHelp()
        {
            using var server = AppSession.StartServer();
            using var app = StartAtProductModes();
            app.Tap("Check status");
            app.WaitFor("Boosting for 1h 0m");
            app.Tap("<ic_help>");
            app.WaitFor("(ProductModeInfoPage)");
            Assert.Contains("Frost", app.Screen);
        }

        /// <summary>Connecting fails with the app's own message: a wrong PIN, a heater out of range, a heater whose key differs.</summary>
        [Theory]
        [InlineData("111111", "", "near the product", "possibly invalid pin")]
        [InlineData(null, "out of range", "couldn't find any products nearby", "scan timeout")]
        [InlineData("123456", "other key", "near the product", "Unable to authorise")]
        public void ConnectFails(string pin, string heater, string message, string logged)
        {
            using var server = AppSession.StartServer();
            string heaterSeed = null;
            if (heater == "other key")
            {
                // The heater itself holds another key than the one the cloud gives the app.
                var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppSession.Root, "stubs", "seed.json")));
                seed["heaters"][0]["encKey"] = "00000000000000000000000000000000";
                heaterSeed = Path.GetTempFileName();
                File.WriteAllText(heaterSeed, seed.ToJsonString());
            }
            using var app = StartAtMainTabs("", heaterSeed);
            OutOfRange(app, heater == "out of range" ? "AL1001" : null);
            app.Tap("Tab: Products");
            app.Tap("Living room");
            app.WaitFor("(ProductDetailsPage)");
            app.Tap("Connect");
            app.Tap("I pressed the button");
            if (pin != null)
            {
                app.Type("PIN", pin);
                app.Tap("OK");
            }
            var screen = app.WaitFor("Try Again", 60);
            Assert.Contains("We can't connect to the product.", screen);
            Assert.Contains(message, screen);
            Assert.Contains(logged, app.Log.ToString());
        }

        /// <summary>The heater goes out of range for good while the user works on it: the user gives up and is back on an empty Control tab.</summary>
        [Fact]
        public void ConnectionLostForGood()
        {
            using var server = AppSession.StartServer();
            using var app = StartAtProductModes();
            OutOfRange(app, "AL1001");
            app.WaitFor("Device connection has been lost", 60);
            app.Tap("Cancel");
            app.WaitFor("NO PRODUCTS CONNECTED");
        }

        /// <summary>The heater's function rules lock the boost settings and the advance button.</summary>
        [Theory]
        [InlineData("Temperature |", "Boost Temperature and Duration are locked")]
        [InlineData("Current Mode/Timer/Home All Day/Turn on now", "Advance button is locked")]
        public void LockedByFunctionRules(string taps, string message)
        {
            using var server = AppSession.StartServer();
            using var app = StartAtProductModes();
            foreach (var item in taps.Split('/'))
            {
                app.Tap(item);
            }
            Assert.Contains("Option Unavailable", app.WaitFor(message));
        }

        /// <summary>
        /// The Manual temperature page keeps the value within 20..30 °C and the heater's setpoint range, and shows it in
        /// the heater's unit: a value typed beyond the limit shows the error and the limit is saved.
        /// </summary>
        [Theory]
        [InlineData("", "35", "Slider: 30 (20..30)", "30\n°C", "1E00")]
        [InlineData("\"1006\": \"07001900\"", "28", "Slider: 25 (20..25)", "25\n°C", "1900")]
        [InlineData("\"1005\": \"01\"", "90", "Slider: 30 (20..30)", "86\n°F", "1E00")]
        public void SetTemperatureLimits(string heaterValues, string typed, string slider, string maximum, string saved)
        {
            using var server = AppSession.StartServer();
            using var app = StartAtProductModes(heaterValues);
            app.Tap("Current Mode");
            app.Tap("Manual");
            app.WaitFor("Current Mode | Manual");
            app.Tap("Temperature |");
            app.Type("] : ", typed);
            var screen = app.WaitFor(slider);
            Assert.Contains($": {typed} (error)", screen);
            Assert.Contains(maximum, screen);
            app.Tap("<ic_done>");
            app.WaitFor("(ProductModePage)");
            WaitForLog(app, "Current set temperature:");
            Assert.Equal(saved, app.HeaterValue(LivingRoom, "1023"));
        }
    }
}
