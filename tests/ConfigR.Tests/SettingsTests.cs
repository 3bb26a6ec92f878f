using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace ConfigR.Tests
{
    /// <summary>
    /// Schedules and settings: a seed heater is connected from the Products tab, Android's pairing
    /// request is answered with its PIN, and Product configuration is opened; what the heater stored is read
    /// from &lt;DataDir&gt;/ble-heaters.json.
    /// </summary>
    public class SettingsTests
    {
        private const string Al1001 = "0A1B2C3D4E01";
        internal const string Sh3001 = "5C3D00000001";

        // AL1001's user timer on Monday: 07:00-09:30 at 22 °C.
        private const string MondayPeriod = "{\"0A1B2C3D4E01\":{\"1002-3-0\":\"0103000700091E1600091E091E1500091E091E1500091E091E150000000000\"}}";

        /// <summary>The user timer opens on the periods the heater holds for the day tapped.</summary>
        [Fact]
        public void OpenScheduleShowsTheDaysPeriods()
        {
            using var server = AppSession.StartServer();
            using var app = OpenSchedule(MondayPeriod);
            var screen = app.WaitFor("1 of 4 time periods");
            Assert.Contains("07:00 - 09:30 | 22 | °C", screen);
        }

        /// <summary>
        /// A period is added at a typed 21.7 °C (kept as the nearest whole degree), its end changed and deleted again;
        /// nothing reaches the heater before saving.
        /// </summary>
        [Fact]
        public void AddEditAndDeleteSchedulePeriod()
        {
            using var server = AppSession.StartServer();
            using var app = OpenSchedule();
            AddPeriod(app, "07:00", "09:30", "21.7");
            Assert.Contains("07:00 - 09:30 | 22 | °C", app.WaitFor("1 of 4 time periods"));
            app.Tap("07:00 - 09:30");
            SetTime(app, "End", "10:00");
            app.Tap("<ic_done>");
            app.WaitFor("07:00 - 10:00 | 22");
            app.Tap("<ic_cancel>");
            app.WaitFor("0 of 4 time periods");
            Assert.Null(Stored(app, Al1001, "1002-3-0"));
        }

        /// <summary>Monday's plan is copied to Tuesday and Wednesday.</summary>
        [Fact]
        public void CopyDayPlanToOtherDays()
        {
            using var server = AppSession.StartServer();
            using var app = OpenSchedule(MondayPeriod);
            app.Tap("Copy Day");
            app.Tap("TUE");
            app.Tap("WED");
            app.Tap("Copy");
            app.WaitFor("(ScheduleDetailsPage)");
            app.Tap("Wed");
            Assert.Contains("07:00 - 09:30 | 22", app.WaitFor("Wednesday"));
        }

        /// <summary>Saving writes the day to the heater's schedule characteristic.</summary>
        [Fact]
        public void SaveScheduleWritesTheHeater()
        {
            using var server = AppSession.StartServer();
            using var app = OpenSchedule();
            AddPeriod(app, "07:00", "09:30", "22");
            app.WaitFor("1 of 4 time periods");
            app.Tap("<ic_done>");
            app.WaitFor("(ScheduleSettingsPage)");
            Assert.Equal("0103000700091E1600091E091E1500091E091E1500091E091E150000000000", Stored(app, Al1001, "1002-3-0", "0103000700091E1600091E091E1500091E091E1500091E091E150000000000"));
        }

        /// <summary>The user timer goes back to its factory default (06:00-08:00 and 17:00-22:00 on weekdays).</summary>
        [Fact]
        public void ResetScheduleToDefault()
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration(MondayPeriod);
            app.Tap("Product Modes");
            app.Tap("Schedule Settings");
            app.Tap("<ic_more>");
            app.Tap("Reset Schedule");
            app.Tap("Yes, Reset");
            app.WaitFor("Schedule has been reset to default");
            Assert.Equal("01030006000800150011001600150016001600150016001600150000000000", Stored(app, Al1001, "1002-3-0", "01030006000800150011001600150016001600150016001600150000000000"));
        }

        /// <summary>A storage heater's charge period is added and saved.</summary>
        [Fact]
        public void StorageHeaterChargePeriodIsSaved()
        {
            using var server = AppSession.StartServer();
            using var app = OpenStorageHeaterConfiguration();
            app.Tap("Advanced Settings");
            app.Tap("Charge Times");
            app.Tap("Add period");
            app.WaitFor("(AddEditScheduleChargePeriodPage)");
            SetTime(app, "Start", "00:30");
            SetTime(app, "End", "07:30");
            app.Tap("<ic_done>");
            Assert.Contains("00:30 - 07:30", app.WaitFor("1 of 4 time periods"));
            app.Tap("<ic_done>");
            app.WaitFor("(AdvancedSettingsPage)");
            Assert.Equal("001E071E071E071E071E071E071E071E", Stored(app, Sh3001, "101C", "001E071E071E071E071E071E071E071E"));
        }

        /// <summary>Each general feature switch is written to its characteristic.</summary>
        [Fact]
        public void GeneralFeatureSwitches()
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration();
            app.Tap("General Settings");
            Toggle(app, "Setback", "(on)");
            Toggle(app, "Open Window Detection", "(on)");
            Toggle(app, "Adaptive Start", "(on)");
            Toggle(app, "RF Mode", "(on)");
            Toggle(app, "Product Sound", "(off)");
            Assert.Contains("Product Sound\nDisabled", app.Screen.Replace("\r", ""));
            Assert.Equal("0110", Stored(app, Al1001, "1016", "0110"));
            Assert.Equal("010000000000000000", Stored(app, Al1001, "1007", "010000000000000000"));
            Assert.Equal("01", Stored(app, Al1001, "1008", "01"));
            Assert.Equal("01", Stored(app, Al1001, "100C", "01"));
            Assert.Equal("000000", Stored(app, Al1001, "0005", "000000"));
        }

        /// <summary>With setback on, its temperature is set to 12 °C.</summary>
        [Fact]
        public void SetbackTemperature()
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration();
            app.Tap("General Settings");
            Toggle(app, "Setback", "(on)");
            app.Tap("Setback Temperature");
            app.WaitFor("(SetTemperaturePage)");
            app.Type(": ", "12");
            app.Tap("<ic_done>");
            app.WaitFor("Setback Temperature | 12 | °C");
            Assert.Equal("010C", Stored(app, Al1001, "1016", "010C"));
        }

        /// <summary>The maximum setpoint is lowered to 25 °C; the range is written with its minimum.</summary>
        [Fact]
        public void MaximumTemperature()
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration();
            app.Tap("Advanced Settings");
            app.Tap("Maximum Temperature");
            app.WaitFor("(SetTemperaturePage)");
            app.Type(": ", "25");
            app.Tap("<ic_done>");
            app.WaitFor("Maximum Temperature | 25 | °C");
            Assert.Equal("07001900", Stored(app, Al1001, "1006", "07001900"));
        }

        /// <summary>Fahrenheit is chosen; the range shows in °F.</summary>
        [Fact]
        public void TemperatureUnitFahrenheit()
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration();
            app.Tap("Advanced Settings");
            app.Tap("Temperature Unit");
            app.Tap("Fahrenheit");
            var screen = app.WaitFor("Temperature Unit | Fahrenheit");
            Assert.Contains("Maximum Temperature | 86 | °F", screen);
            Assert.Contains("Minimum Temperature | 44.6 | °F", screen);
            Assert.Equal("01", Stored(app, Al1001, "1005", "01"));
        }

        /// <summary>The room temperature offset is set to -1.5 °C (tenths, as a byte); its tooltip explains it.</summary>
        [Fact]
        public void RoomTemperatureOffset()
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration();
            app.Tap("Advanced Settings");
            app.Tap("Room Temperature Offset");
            app.WaitFor("(SetTemperaturePage)");
            app.Type(": ", "-1.5");
            app.Tap("<ic_done>");
            app.WaitFor("Room Temperature Offset | -1.5");
            Assert.Equal("F1", Stored(app, Al1001, "1019", "F1"));
            var row = Regex.Match(app.Screen, @"^\[(\d+)\] Room Temperature Offset", RegexOptions.Multiline).Groups[1].Value;
            app.Send($"tap {int.Parse(row) + 1}");
            app.WaitFor("Use Room temperature offset to fine tune");
        }

        /// <summary>A storage heater gets 3 additional charge hours.</summary>
        [Fact]
        public void AdditionalChargeHours()
        {
            using var server = AppSession.StartServer();
            using var app = OpenStorageHeaterConfiguration();
            app.Tap("Advanced Settings");
            app.Tap("Additional Charge Capacity");
            app.Tap("3h");
            app.WaitFor("Additional Charge Capacity | 3 | h");
            Assert.Equal("03", Stored(app, Sh3001, "101E", "03"));
        }

        /// <summary>A storage heater is switched to slave (charge controller) mode.</summary>
        [Fact]
        public void SlaveHeaterMode()
        {
            using var server = AppSession.StartServer();
            using var app = OpenStorageHeaterConfiguration();
            app.Tap("Advanced Settings");
            Toggle(app, "Slave Heater Mode", "(on)");
            Assert.Contains("Slave Heater Mode\nEnabled", app.Screen.Replace("\r", ""));
            Assert.Equal("01", Stored(app, Sh3001, "101D", "01"));
        }

        /// <summary>A factory reset brings a changed setting back to the factory value.</summary>
        [Fact]
        public void FactoryReset()
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration("{\"0A1B2C3D4E01\":{\"1016\":\"0112\"}}");
            app.Tap("Advanced Settings");
            app.Tap("Factory Reset");
            app.WaitFor("Are you sure you want to reset all settings to default?");
            app.Tap("Factory Reset");
            app.WaitFor("FACTORY RESET SUCCESSFUL");
            Assert.Null(Stored(app, Al1001, "1016", null));
        }

        /// <summary>The boost temperature lock (on by default) is switched off; the function rule keeps the other two locks.</summary>
        [Fact]
        public void UnlockBoostTemperature()
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration();
            app.Tap("Lock Settings");
            Assert.Contains("Lock Boost Temperature\nEnabled", app.WaitFor("Lock Advance Button").Replace("\r", ""));
            Toggle(app, "Lock Boost Temperature", "(off)");
            Assert.Contains("Lock Boost Temperature\nDisabled", app.Screen.Replace("\r", ""));
            Assert.Equal("010000", Stored(app, Al1001, "1037", "010000"));
        }

        /// <summary>The PIN lock is turned off through the security handshake; the app reconnects.</summary>
        [Fact]
        public void TurnPinLockOff()
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration(fromProductDetails: true);
            app.Tap("Lock Settings");
            Toggle(app, "PIN Lock", "(off)");
            Assert.Equal("00", Stored(app, Al1001, "AUTH", "00"));
            app.WaitFor("[loading done] Saving");
            Assert.Contains("PIN Lock\nDisabled", app.Screen.Replace("\r", ""));
        }

        /// <summary>Boost is allowed, for at most 2 hours, at 23 °C.</summary>
        [Fact]
        public void ConfigureBoost()
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration();
            app.Tap("Boost");
            app.WaitFor("(BoostSettingsPage)");
            Toggle(app, "Boost", "(on)");
            app.Tap("Max Boost Duration");
            app.Tap("2 hours");
            app.WaitFor("Max Boost Duration | 2 hours");
            app.Tap("BOOST TEMP");
            app.WaitFor("(SetTemperaturePage)");
            app.Type(": ", "23");
            app.Tap("<ic_done>");
            app.WaitFor("BOOST TEMP | 23 | °C");
            Assert.Equal("0103", Stored(app, Al1001, "1017", "0103"));
            Assert.Equal("1700", Stored(app, Al1001, "1028", "1700"));
        }

        /// <summary>A period may not end before it starts, be empty or overlap another; touching is allowed.</summary>
        [Theory]
        [InlineData("06:00", "05:00", "End time cannot be before start time.")]
        [InlineData("08:00", "08:00", "Start and end times cannot be equal")]
        [InlineData("08:00", "10:00", "Time Period Already Exists")]
        [InlineData("09:30", "11:00", "09:30 - 11:00 | 18")]
        public void SchedulePeriodChecks(string start, string end, string shown)
        {
            using var server = AppSession.StartServer();
            using var app = OpenSchedule(MondayPeriod);
            AddPeriod(app, start, end, null);
            Assert.Contains(shown, app.WaitFor(shown));
        }

        /// <summary>A day holds at most four periods; then Add period is gone.</summary>
        [Fact]
        public void FourPeriodsIsTheLimit()
        {
            using var server = AppSession.StartServer();
            using var app = OpenSchedule("{\"0A1B2C3D4E01\":{\"1002-3-0\":\"0103000600070015000800090015000A000B0015000C000D00150000000000\"}}");
            var screen = app.WaitFor("4 of 4 time periods");
            Assert.Contains("12:00 - 13:00", screen);
            Assert.DoesNotContain("Add period", screen);
        }

        /// <summary>An entry outside its range is clamped to it; in °F the value is stored in °C.</summary>
        [Theory]
        [InlineData(null, "Maximum Temperature", "15", "1006", "07001200")]
        [InlineData(null, "Minimum Temperature", "25", "1006", "12001E00")]
        [InlineData(null, "Room Temperature Offset", "-5", "1019", "E2")]
        [InlineData("01", "Maximum Temperature", "80.6", "1006", "07001B00")]
        public void TemperatureEntryRangeAndUnit(string unit, string row, string typed, string key, string stored)
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration(unit == null ? null : "{\"0A1B2C3D4E01\":{\"1005\":\"" + unit + "\"}}");
            app.Tap("Advanced Settings");
            app.Tap(row);
            app.WaitFor("(SetTemperaturePage)");
            app.Type(": ", typed);
            app.Tap("<ic_done>");
            app.WaitFor("(AdvancedSettingsPage)");
            Assert.Equal(stored, Stored(app, Al1001, key, stored));
        }

        /// <summary>Closing with unsaved changes asks first; Discard leaves the heater as it was.</summary>
        [Fact]
        public void UnsavedScheduleIsDiscarded()
        {
            using var server = AppSession.StartServer();
            using var app = OpenSchedule(MondayPeriod);
            app.Tap("<ic_cancel>");
            app.WaitFor("0 of 4 time periods");
            app.Tap("<ic_close>");
            app.Tap("Discard Changes");
            app.WaitFor("(ScheduleSettingsPage)");
            Assert.Equal("0103000700091E1600091E091E1500091E091E1500091E091E150000000000", Stored(app, Al1001, "1002-3-0"));
        }

        /// <summary>With the PIN lock on, factory reset is refused and nothing is written.</summary>
        [Fact]
        public void FactoryResetRefusedWhilePinLocked()
        {
            using var server = AppSession.StartServer();
            using var app = OpenConfiguration("{\"0A1B2C3D4E01\":{\"1016\":\"0112\"}}", fromProductDetails: true);
            app.Tap("Advanced Settings");
            app.Tap("Factory Reset");
            app.WaitFor("Factory Reset is only available when in standby or out mode.");
            Assert.Equal("0112", Stored(app, Al1001, "1016"));
        }

        /// <summary>
        /// Starts the app on a new data folder (holding the heaters' stored values when given), signs the
        /// service user in, connects to AL1001 from the Products tab answering Android's pairing request with
        /// its PIN, and opens Product configuration from the Control tab (or from the product's details page,
        /// which reads every parameter of the model, the security one included).
        /// </summary>
        private static AppSession OpenConfiguration(string heaterState = null, bool fromProductDetails = false)
        {
            var app = SignIn(heaterState);
            ControlTests.Connect(app);
            if (!fromProductDetails)
            {
                app.Tap("<ic_arrow_back>");
                app.Tap("Tab: Control");
            }
            app.Tap("Product Configuration");
            app.WaitFor("Advanced Settings");
            return app;
        }

        /// <summary>Adds the free storage heater SH3001 by its code and PIN from the Control tab, then opens Product configuration.</summary>
        internal static AppSession OpenStorageHeaterConfiguration()
        {
            var app = SignIn(null);
            app.Tap("Add new product");
            app.Tap("<ic_chevron_right>");
            app.Tap("Done");
            app.Tap("Enter manually");
            app.Type("Enter the appliance GDID", Sh3001);
            app.Type("Enter your 4-6 digit pin", "567890");
            app.Tap("Next");
            app.Tap("I pressed the button");
            app.Type("PIN:", "567890");
            app.Tap("OK");
            app.Tap("Save Name");
            app.WaitFor("(PowerRatingPage)");
            app.Tap("Next");
            app.WaitFor("Product Added");
            app.Tap("OK");
            app.Tap("Product Configuration");
            app.WaitFor("Advanced Settings");
            return app;
        }

        /// <summary>Opens AL1001's user timer from Product modes and shows Monday.</summary>
        private static AppSession OpenSchedule(string heaterState = null)
        {
            var app = OpenConfiguration(heaterState);
            app.Tap("Product Modes");
            app.Tap("Schedule Settings");
            app.Tap("<ic_more>");
            app.Tap("Edit Schedule");
            app.WaitFor("(ScheduleDetailsPage)");
            app.Tap("Mon");
            app.WaitFor("Monday");
            return app;
        }

        internal static AppSession SignIn(string heaterState)
        {
            var dataDir = Directory.CreateTempSubdirectory("configr-").FullName;
            if (heaterState != null)
            {
                File.WriteAllText(Path.Combine(dataDir, "ble-heaters.json"), heaterState);
            }
            return AppSession.StartAtMainTabs(dataDir: dataDir);
        }

        /// <summary>Adds a period from the schedule page: start, end and (when given) temperature, then ✓.</summary>
        private static void AddPeriod(AppSession app, string start, string end, string temperature)
        {
            app.Tap("Add period");
            app.WaitFor("(AddEditSchedulePeriodPage)");
            SetTime(app, "Start", start);
            SetTime(app, "End", end);
            if (temperature != null)
            {
                app.Type(": ", temperature);
            }
            app.Tap("<ic_done>");
        }

        /// <summary>Taps the time under the label and picks the time in the dialog.</summary>
        private static void SetTime(AppSession app, string label, string time)
        {
            TapBelow(app, label, ":");
            app.Type("HH:mm", time);
            app.Tap("OK");
            app.WaitFor("(AddEditSchedule");
        }

        /// <summary>Flips the switch under the label and waits until it shows the new state.</summary>
        private static void Toggle(AppSession app, string label, string state)
        {
            TapBelow(app, label, "(o");
            for (var i = 0; i < 300 && Below(app.Screen, label, "(o")?.EndsWith(state) != true; i++)
            {
                Thread.Sleep(100);
            }
            Assert.EndsWith(state, Below(app.Screen, label, "(o"));
        }

        private static void TapBelow(AppSession app, string label, string contains)
        {
            var line = Below(app.WaitFor(label), label, contains);
            Assert.True(line != null, $"Nothing under '{label}' on:\n{app.Screen}");
            app.Send("tap " + Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value);
        }

        /// <summary>The first numbered line holding the text after the line that is just the label.</summary>
        private static string Below(string screen, string label, string contains)
        {
            var lines = screen.Replace("\r", "").Split('\n');
            var start = Array.FindIndex(lines, l => l.Trim() == label);
            return start < 0 ? null : lines.Skip(start + 1).FirstOrDefault(l => Regex.IsMatch(l, @"^\[\d+\]") && l.Contains(contains));
        }

        /// <summary>
        /// A value the heater stored (hex), or null when it holds its factory value; waits up to 10 s for the
        /// expected value when one is given.
        /// </summary>
        private static string Stored(AppSession app, string gdid, string key, string expected = "")
        {
            string value = null;
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    var path = Path.Combine(app.DataDir, "ble-heaters.json");
                    using var json = JsonDocument.Parse(File.Exists(path) ? File.ReadAllText(path) : "{}");
                    value = json.RootElement.TryGetProperty(gdid, out var heater) && heater.TryGetProperty(key, out var v) ? v.GetString() : null;
                }
                catch (Exception ex) when (ex is IOException || ex is JsonException)
                {
                }
                if (expected == "" || value == expected)
                {
                    break;
                }
                Thread.Sleep(100);
            }
            return value;
        }
    }
}
