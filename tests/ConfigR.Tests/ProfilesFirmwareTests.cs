using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace ConfigR.Tests
{
    /// <summary>Profiles, firmware update, fault, diagnostics and support, info and help.</summary>
    public class ProfilesFirmwareTests
    {
        /// <summary>Signs the service user in and connects to a seed heater from its Products row, typing its PIN on Android's pairing request.</summary>
        private static AppSession StartConnected(string product = "Living room", string pin = "123456")
        {
            var app = AppSession.StartAtMainTabs();
            ControlTests.Connect(app, product, pin);
            return app;
        }

        /// <summary>Opens the Profiles tab and taps the ⋮ beside the profile's row.</summary>
        private static void OpenProfileMenu(AppSession app, string profile)
        {
            app.Tap("Tab: Profiles");
            var lines = app.WaitFor(profile + " |").Split('\n').ToList();
            var row = lines.FindIndex(l => l.Contains(profile + " |"));
            app.Send("tap " + Regex.Match(lines[row + 1], @"^\[(\d+)\] <ic_more>").Groups[1].Value);
        }

        /// <summary>Copies the default PLXE profile under a new name and goes back to the list.</summary>
        private static void CopyDefaultProfile(AppSession app, string name)
        {
            OpenProfileMenu(app, "PLXE comfort");
            app.Tap("Make A Copy");
            app.Type("Enter profile name", name);
            app.Tap("Save Name");
            app.WaitFor("Was added to your profiles");
            app.Tap("OK");
            app.WaitFor(name + " |");
        }

        /// <summary>A copy of stubs/seed.json changed by <paramref name="change"/>; its path.</summary>
        private static string SeedCopy(Action<JsonObject> change)
        {
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppSession.Root, "stubs", "seed.json"))).AsObject();
            change(seed);
            var path = Path.Combine(Directory.CreateTempSubdirectory("configr-seed-").FullName, "seed.json");
            File.WriteAllText(path, seed.ToJsonString());
            return path;
        }

        /// <summary>Starts a program with CONFIGR_SEED set to the given seed (null: the repository's).</summary>
        private static AppSession WithSeed(string seed, Func<AppSession> start)
        {
            Environment.SetEnvironmentVariable("CONFIGR_SEED", seed);
            try
            {
                return start();
            }
            finally
            {
                Environment.SetEnvironmentVariable("CONFIGR_SEED", null);
            }
        }

        /// <summary>From the connected heater's details page, starts its firmware update on the Control tab.</summary>
        private static void StartFirmwareUpdate(AppSession app)
        {
            app.Tap("<ic_arrow_back>");
            app.Tap("Tab: Control");
            app.Tap("New firmware");
            app.Tap("Update");
        }

        private static string HeaterState(AppSession app) => File.ReadAllText(Path.Combine(app.DataDir, "ble-heaters.json"));

        /// <summary>The Profiles tab lists the server's default profiles; applying one needs a connected product.</summary>
        [Fact]
        public void ProfilesTabListsDefaultProfiles()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            app.Tap("Tab: Profiles");
            var screen = app.WaitFor("Storage standard | Storage Heater 2000");
            Assert.Contains("-- DEFAULT PROFILES --", screen);
            Assert.Contains("PLXE comfort | PLXE 1000", screen);
            OpenProfileMenu(app, "PLXE comfort");
            Assert.Contains("Apply profile to connected product (disabled)", app.WaitFor("Make A Copy"));
            Assert.Contains("GET /api/Toolkit/GetToolkitProfiles", server.Log.ToString());
        }

        /// <summary>The connected heater's settings are read and saved on the server as a new profile, which applies back with its schedules.</summary>
        [Fact]
        public void SaveProductConfigurationAsProfile()
        {
            using var server = AppSession.StartServer();
            using var app = StartConnected();
            app.Tap("<ic_more>");
            app.Tap("Save Configuration As a Profile");
            app.Type("Enter profile name", "Living setup");
            app.Tap("Save Name");
            Assert.Contains("Living setup", app.WaitFor("Was added to your profiles"));
            Assert.Contains("POST /api/Toolkit/AddToolkitProfile", server.Log.ToString());
            app.Tap("OK");
            app.Send("back");
            app.Tap("Tab: Profiles");
            Assert.Contains("-- RECENTLY SAVED PROFILES --", app.WaitFor("Living setup | PLXE 1000"));
            OpenProfileMenu(app, "Living setup");
            app.Tap("Apply profile to connected product");
            app.Tap("Product Configuration & Schedules");
            Assert.Contains("was applied to Living room", app.WaitFor("Profile successfully applied"));
        }

        /// <summary>Saved from a storage heater's Product configuration on the Control tab, the profile lists with its model.</summary>
        [Fact]
        public void SaveStorageHeaterConfigurationAsProfile()
        {
            using var server = AppSession.StartServer();
            using var app = SettingsTests.OpenStorageHeaterConfiguration();
            app.Tap("<ic_more>");
            app.Tap("Save Configuration As a Profile");
            app.Type("Enter profile name", "Hall store 4h");
            app.Tap("Save Name");
            app.WaitFor("Was added to your profiles");
            app.Tap("OK");
            app.Tap("<ic_arrow_back>");
            app.Tap("Tab: Profiles");
            app.WaitFor("Hall store 4h | Storage Heater 2000");
        }

        /// <summary>A copy of a default profile is added to the saved profiles.</summary>
        [Fact]
        public void CopyProfile()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            CopyDefaultProfile(app, "My copy");
            Assert.Contains("-- RECENTLY SAVED PROFILES --", app.Screen);
            Assert.Contains("POST /api/Toolkit/AddToolkitProfile", server.Log.ToString());
        }

        /// <summary>A saved profile is renamed on the server and in the list.</summary>
        [Fact]
        public void RenameProfile()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            CopyDefaultProfile(app, "Old name");
            OpenProfileMenu(app, "Old name");
            app.Tap("Rename Profile");
            app.Type("Enter profile name", "New name");
            app.Tap("Save Name");
            var screen = app.WaitFor("(SuccessPage)");
            Assert.Contains("New name", screen);
            Assert.Contains("POST /api/Toolkit/RenameToolkitProfile", server.Log.ToString());
            app.Tap("OK");
            Assert.DoesNotContain("Old name", app.WaitFor("New name | PLXE 1000"));
        }

        /// <summary>A default profile opens read-only; a saved one is edited and saved to the server.</summary>
        [Fact]
        public void ViewDefaultAndEditSavedProfile()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenProfileMenu(app, "PLXE comfort");
            app.Tap("View Profile");
            app.Tap("General Settings");
            Assert.Contains("(on) (disabled)", app.WaitFor("Adaptive Start"));
            app.Tap("<ic_arrow_back>");
            app.WaitFor("(ProductConfigurationPage)");
            app.Tap("<ic_arrow_back>");
            CopyDefaultProfile(app, "Edited");
            OpenProfileMenu(app, "Edited");
            app.Tap("Edit Profile");
            app.Tap("General Settings");
            var line = app.WaitFor("Adaptive Start").Split('\n').SkipWhile(l => !l.Contains("Adaptive Start")).First(l => l.EndsWith("(on)"));
            app.Send("tap " + Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value);
            app.WaitFor("Disabled");
            app.Tap("<ic_arrow_back>");
            app.Tap("<ic_tick>");
            app.WaitFor("(ProfilesPage)");
            Assert.Contains("POST /api/Toolkit/UpdateToolkitProfileParams", server.Log.ToString());
            OpenProfileMenu(app, "Edited");
            app.Tap("Edit Profile");
            app.Tap("General Settings");
            Assert.Contains("Disabled", app.WaitFor("Adaptive Start"));
        }

        /// <summary>A profile of the connected heater's model is written to the heater.</summary>
        [Fact]
        public void ApplyProfileToConnectedProduct()
        {
            using var server = AppSession.StartServer();
            using var app = StartConnected();
            app.Tap("<ic_arrow_back>");
            OpenProfileMenu(app, "PLXE comfort");
            app.Tap("Apply profile to connected product");
            app.Tap("Only Product Configuration");
            Assert.Contains("was applied to Living room", app.WaitFor("Profile successfully applied"));
            Assert.Contains("\"1008\": \"01\"", HeaterState(app));
        }

        /// <summary>One saved profile is deleted from its menu, another from the Delete profiles selection.</summary>
        [Fact]
        public void DeleteProfiles()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            CopyDefaultProfile(app, "First");
            CopyDefaultProfile(app, "Second");
            OpenProfileMenu(app, "First");
            app.Tap("Delete Profile");
            app.WaitFor("Are you sure you want to delete?");
            app.Tap("Delete Profile");
            app.WaitFor("[loading done] Saving");
            Assert.DoesNotContain("First |", app.WaitFor("Second |"));
            app.Tap("<ic_more>");
            app.Tap("Delete Profiles");
            app.Tap("Second |");
            app.WaitFor("Delete 1 Selected");
            app.Tap("<ic_delete>");
            app.WaitFor("Are you sure you want to delete?");
            app.Tap("Delete Profile");
            Assert.Contains("Second", app.WaitFor("was deleted successfully"));
            Assert.Equal(2, Regex.Matches(server.Log.ToString(), "POST /api/Toolkit/RemoveToolkitProfiles -> 200").Count);
        }

        /// <summary>The firmware is sent to the heater's bootloader; after the heater reconnects it runs the new version.</summary>
        [Fact]
        public void UpdateProductFirmware()
        {
            using var server = AppSession.StartServer();
            using var app = StartConnected();
            StartFirmwareUpdate(app);
            app.Tap("I pressed the button");
            app.WaitFor("All Done", 90);
            Assert.Contains("\"2001-1\": \"010201\"", HeaterState(app));
            Assert.Contains("\"Success\":true", server.Log.ToString());
        }

        /// <summary>The fault a heater reports opens its description and the steps to fix it.</summary>
        [Fact]
        public void ProductFaultShowsHowToFixIt()
        {
            using var server = AppSession.StartServer();
            using var app = StartConnected("Kitchen", "234567");
            app.Tap("Room sensor fault");
            var screen = app.WaitFor("(ErrorDetailsPage)");
            Assert.Contains("Room sensor has been damaged.", screen);
            Assert.Contains("Check the room sensor connection to the PCB.", screen);
        }

        /// <summary>The diagnostic report shows what the heater measures and runs.</summary>
        [Fact]
        public void DiagnosticReport()
        {
            using var server = AppSession.StartServer();
            using var app = StartConnected();
            app.Tap("Product Support");
            app.Tap("Check product diagnostics");
            var screen = app.WaitFor("RF status");
            Assert.Matches(@"Measured Room Temperature\n21\.5\n", screen);
            Assert.Matches(@"UI Version\n2\.0\n", screen);
        }

        /// <summary>The support page tells of the firmware update and opens the product's help page.</summary>
        [Fact]
        public void ProductSupportPage()
        {
            using var server = AppSession.StartServer();
            using var app = StartConnected();
            app.Tap("Product Support");
            Assert.Contains("Product Firmware | 2.0 - Update Available - 2.1", app.WaitFor("(SupportPage)"));
            app.Tap("Manuals, FAQ and Tips");
            app.WaitFor("[browser] https://");
        }

        /// <summary>The intro cards show once, after the first sign-in, and page back and forth.</summary>
        [Fact]
        public void IntroCardsShowOnce()
        {
            using var server = AppSession.StartServer();
            string dataDir;
            using (var app = AppSession.StartSignedIn())
            {
                app.WaitFor("Join your product to this app");
                app.Tap("<ic_chevron_right>");
                app.WaitFor("Link your products");
                app.Tap("<ic_chevron_left>");
                app.WaitFor("Join a heating product");
                app.Tap("<ic_chevron_right>");
                app.WaitFor("Link your products");
                app.Tap("<ic_chevron_right>");
                app.Tap("Done");
                app.WaitFor("(ControlPage)");
                dataDir = app.DataDir;
            }
            using var again = AppSession.StartApp(dataDir);
            again.WaitFor("(ControlPage)");
            Assert.DoesNotContain("(InfoCardPage)", again.Output);
        }

        /// <summary>A setting's tooltip explains it, and "Learn more" opens its info page.</summary>
        [Fact]
        public void TooltipAndInfoPage()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenProfileMenu(app, "PLXE comfort");
            app.Tap("View Profile");
            app.Tap("General Settings");
            app.Tap("<ic_tooltip>");
            app.WaitFor("Adaptive Start is used to improve the comfort");
            app.Tap("Learn more");
            app.WaitFor("(AdaptiveStartInfoPage)");
            app.Tap("<ic_close>");
            app.WaitFor("(GeneralSettingsPage)");
        }

        /// <summary>A package of a new bootloader and an application: the heater restarts in the new bootloader,
        /// which takes the application straight away.</summary>
        [Fact]
        public void FirmwareUpdateSendsBootloaderThenApplication()
        {
            var seed = SeedCopy(s => s["firmware"][0]["files"] = JsonNode.Parse(
                "[{\"module\":\"bootloader\",\"seqId\":1,\"firstRow\":16,\"rows\":4,\"version\":\"1.1\"},{\"module\":\"app\",\"seqId\":2,\"firstRow\":64,\"rows\":16}]"));
            using var server = WithSeed(seed, AppSession.StartServer);
            using var app = WithSeed(seed, () => StartConnected());
            StartFirmwareUpdate(app);
            app.WaitFor("Sending file 2 of 2", 60);
            app.Tap("I pressed the button");
            app.WaitFor("All Done", 90);
            Assert.Contains("\"BOOT\": \"0101\"", HeaterState(app));
            Assert.Contains("\"2001-1\": \"010201\"", HeaterState(app));
        }

        /// <summary>A file built for another chip is not sent: the update fails and the heater keeps its version.</summary>
        [Fact]
        public void FirmwareForAnotherChipFails()
        {
            using var server = WithSeed(SeedCopy(s => s["firmware"][0]["siliconId"] = "0E34119F"), AppSession.StartServer);
            using var app = StartConnected();
            StartFirmwareUpdate(app);
            app.WaitFor("Update Failed", 60);
            Assert.Contains("\"Success\":false", server.Log.ToString());
            Assert.DoesNotContain("2001-1", HeaterState(app));
        }

        /// <summary>A profile whose schedule lies outside its own setpoint range: the heater keeps the range but
        /// moves the periods into it, so the schedule is listed as not updated.</summary>
        [Fact]
        public void ProfileWriteListsFailedSettings()
        {
            var schedule = new List<byte>();
            for (byte mode = 1; mode <= 3; mode++)
            {
                for (byte day = 0; day < 7; day++)
                {
                    schedule.AddRange(new byte[] { 0, mode, day, 6, 0, 9, 0, 21, 0, 9, 0, 9, 0, 21, 0, 9, 0, 9, 0, 21, 0, 9, 0, 9, 0, 21, 0, 0, 0, 0, 0 });
                }
            }
            var seed = SeedCopy(s => s["profiles"].AsArray().Add(new JsonObject
            {
                ["Name"] = "Narrow range", ["IsDefault"] = true, ["ProductTypeName"] = "PLXE",
                ["ToolkitProfileParams"] = new JsonArray(
                    new JsonObject { ["BluetoothParamId"] = "00001006-0000-1000-8000-00805F9B34FB", ["Value"] = Convert.ToBase64String(new byte[] { 22, 0, 25, 0 }) },
                    new JsonObject { ["BluetoothParamId"] = "00001002-0000-1000-8000-00805F9B34FB", ["Value"] = Convert.ToBase64String(schedule.ToArray()) }),
            }));
            using var server = WithSeed(seed, AppSession.StartServer);
            using var app = WithSeed(seed, () => StartConnected());
            app.Tap("<ic_arrow_back>");
            OpenProfileMenu(app, "Narrow range");
            app.Tap("Apply profile to connected product");
            app.Tap("Product Configuration & Schedules");
            Assert.Contains("• Schedule Settings", app.WaitFor("(DialogFailedWriteParameters)", 60));
            Assert.Contains("\"1006\": \"16001900\"", HeaterState(app));
        }

        /// <summary>A profile name already taken (in any case) is refused; an empty one saves nothing.</summary>
        [Theory]
        [InlineData("plxe COMFORT", "That profile name already exists")]
        [InlineData("", null)]
        public void ProfileNameChecks(string name, string message)
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenProfileMenu(app, "PLXE comfort");
            app.Tap("Make A Copy");
            if (name.Length > 0)
            {
                app.Type("Enter profile name", name);
            }
            app.Tap("Save Name");
            if (message != null)
            {
                app.WaitFor(message);
            }
            else
            {
                System.Threading.Thread.Sleep(1000);
            }
            Assert.Contains("(AddProfileNamePage)", app.Output.Substring(app.Output.LastIndexOf("==== ConfigR: ")));
            Assert.DoesNotContain("AddToolkitProfile", server.Log.ToString());
        }
    }
}
