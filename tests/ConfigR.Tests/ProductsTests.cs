using System;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace ConfigR.Tests
{
    /// <summary>The product list and a product's life on the account: add, pair, name, link, claim, release, transfer, remove.</summary>
    public class ProductsTests
    {
        /// <summary>From the Control tab: Add new product, past the "Before you start" cards, to the scan page.</summary>
        static void OpenAddProduct(AppSession app)
        {
            app.Tap("Add new product");
            app.WaitFor("Before you start");
            app.Tap("<ic_close>");
            app.WaitFor("(AddProductScanPage)");
        }

        static void EnterManually(AppSession app, string gdid, string pin)
        {
            app.Tap("Enter manually");
            app.Type("Enter the appliance", gdid);
            app.Type("Enter your 4-6", pin);
            app.Tap("Next");
        }

        /// <summary>The camera sees the product's QR code (its picture), then Next.</summary>
        static void ScanQr(AppSession app, string gdid)
        {
            app.Tap("(tap)");
            app.Type("picture file", Path.Combine(AppSession.Root, "stubs", "qr", gdid + ".png"));
            app.WaitFor("[4] Next");
            app.Tap("Next");
        }

        /// <summary>Starts the connection with the page's button and types the PIN into Android's pairing request.</summary>
        static void Pair(AppSession app, string button, string pin)
        {
            app.Tap(button);
            app.WaitFor("Bluetooth pairing request");
            app.Type("PIN", pin);
            app.Tap("OK");
        }

        static void Name(AppSession app, string name)
        {
            app.WaitFor("(AddProductNamePage)");
            app.Type("Enter product name", name);
            app.Tap("Save Name");
        }

        static void OpenDetails(AppSession app, string product)
        {
            app.Tap("Tab: Products");
            app.Tap(product);
            app.WaitFor("(ProductDetailsPage)");
        }

        /// <summary>The Products tab lists the account's products at its first visit; the search filters them.</summary>
        [Fact]
        public void BrowseAndSearchProducts()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            app.Tap("Tab: Products");
            var screen = app.WaitFor("2 Products");
            Assert.Contains("Kitchen | PLXE 1000", screen);
            Assert.Contains("Hall controller | Wall Controller", screen);
            Assert.Contains("GET /api/Toolkit/GetAppliances -> 200", server.Log.ToString());
            app.Type("Search products", "hall");
            screen = app.WaitFor("1 Product");
            Assert.Contains("Living room", screen);
            Assert.DoesNotContain("Kitchen", screen);
        }

        /// <summary>A product row opens its details; its wall-controller row opens the wall controller's.</summary>
        [Fact]
        public void OpenProductDetails()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenDetails(app, "Living room");
            var screen = app.WaitFor("0A1B2C3D4E01");
            Assert.Contains("AL1001", screen);
            app.Tap("Wall Controller | Hall controller");
            screen = app.WaitFor("7E2F00000001\nBT\nWC2001");
            Assert.Contains("Living room | PLXE 1000", screen);
        }

        /// <summary>The GDID and PIN typed by hand are verified by the server; the product is then to be connected.</summary>
        [Fact]
        public void IdentifyProductByManualEntry()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenAddProduct(app);
            EnterManually(app, "0A1B2C3D4E04", "456789");
            var screen = app.WaitFor("(AddProductBLEPage)");
            Assert.Contains("I pressed the button", screen);
            Assert.Contains("POST /api/Toolkit/VerifyApplianceIdAndCode -> 200", server.Log.ToString());
        }

        /// <summary>A product found by its QR code is paired with its PIN, named and saved to the account.</summary>
        [Fact]
        public void AddProductByQrCode()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenAddProduct(app);
            ScanQr(app, "0A1B2C3D4E04");
            Pair(app, "I pressed the button", "456789");
            Name(app, "Bedroom");
            Assert.Contains("Was added to your product list", app.WaitFor("Product Added"));
            Assert.Contains("POST /api/Toolkit/AddAppliance -> 200", server.Log.ToString());
            app.Tap("OK");
            app.WaitFor("Bedroom | PLXE 1000");
        }

        /// <summary>A new storage heater asks for its power rating, which is written to the heater; Advanced Settings changes it.</summary>
        [Fact]
        public void SetStorageHeaterPowerRating()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenAddProduct(app);
            EnterManually(app, "5C3D00000001", "567890");
            Pair(app, "I pressed the button", "567890");
            Name(app, "Lounge");
            app.WaitFor("(PowerRatingPage)");
            app.Tap("2500Wattage");
            app.Tap("Next");
            app.WaitFor("Product Added", 60);
            Assert.Equal("C409000000000000", app.HeaterValue("5C3D00000001", "000A"));
            app.Tap("OK");
            app.Tap("Product Configuration");
            app.Tap("Advanced Settings");
            app.Tap("Power Loading | 2500");
            app.Tap("1500Wattage");
            app.Tap("Power Loading Change");
            app.WaitFor("Power Loading | 1500Wattage", 60);
            Assert.Equal("DC05000000000000", app.HeaterValue("5C3D00000001", "000A"));
        }

        /// <summary>The power rating page starts on the rating the heater holds, so Next leaves it as it was.</summary>
        [Fact]
        public void PowerRatingKeepsTheHeatersRating()
        {
            using var server = AppSession.StartServer();
            using var app = SettingsTests.SignIn("{\"5C3D00000001\":{\"000A\":\"C409000000000000\"}}");
            OpenAddProduct(app);
            EnterManually(app, "5C3D00000001", "567890");
            Pair(app, "I pressed the button", "567890");
            Name(app, "Lounge");
            app.WaitFor("(PowerRatingPage)");
            app.Tap("Next");
            app.WaitFor("Product Added", 60);
            Assert.Equal("C409000000000000", app.HeaterValue("5C3D00000001", "000A"));
        }

        /// <summary>From the Control tab a wall controller is added and linked: it holds the heater's GDID.</summary>
        [Fact]
        public void LinkWallControllerFromControlTab()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            ControlTests.Connect(app, "Kitchen", "234567");
            app.Tap("<ic_arrow_back>");
            app.Tap("Tab: Control");
            app.Tap("Link to a Wall Controller");
            app.WaitFor("(CommonDialog)");
            app.Tap("Disconnect");
            app.WaitFor("(AddProductScanPage)");
            ScanQr(app, "7E2F00000002");
            Pair(app, "I see APP", "789012");
            Name(app, "Hall 2");
            app.WaitFor("(LinkProductBLEPage)");
            app.Tap("<ic_chevron_right>");
            app.WaitFor("To unlink");
            app.Tap("<ic_chevron_right>");
            app.Tap("I can see the Bluetooth symbol");
            Assert.Contains("Kitchen And Hall 2 are now linked", app.WaitFor("Products are now linked"));
            Assert.Contains("POST /api/Toolkit/AddAppliance -> 200", server.Log.ToString());
            Assert.StartsWith("00024E3D2C1B0A", app.HeaterValue("7E2F00000002", "1034"));
        }

        /// <summary>A product claimed by someone else: the request goes to its owner, whose e-mail shows masked.</summary>
        [Fact]
        public void RequestOwnershipOfClaimedProduct()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenAddProduct(app);
            EnterManually(app, "0A1B2C3D4E03", "345678");
            app.WaitFor("(ProductAlreadyClaimedPage)");
            app.Tap("REQUEST OWNERSHIP");
            app.WaitFor("Transfer request sent to o***r@example.com");
            Assert.Contains("Ownership of 0A1B2C3D4E03 requested by service@example.com", server.Log.ToString());
        }

        /// <summary>The connected product is claimed from its details.</summary>
        [Fact]
        public void ClaimConnectedProduct()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            ControlTests.Connect(app, "Kitchen", "234567");
            app.Tap("CLAIM OWNERSHIP");
            app.WaitFor("(DialogContextVerify)");
            app.Tap("Claim");
            Assert.Contains("Kitchen", app.WaitFor("Product Claimed"));
            Assert.Contains("POST /api/Toolkit/ClaimProduct -> 200", server.Log.ToString());
        }

        /// <summary>Release from the Products menu lists the claimed products and releases the chosen one.</summary>
        [Fact]
        public void ReleaseSelectedProducts()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            app.Tap("Tab: Products");
            app.WaitFor("2 Products");
            app.Tap("<ic_more>");
            app.Tap("Release");
            var screen = app.WaitFor("(SelectProductPage)");
            Assert.DoesNotContain("Kitchen", screen);
            app.Tap("Living room");
            app.WaitFor("Release 1 Selected");
            app.Tap("<ic_done>");
            app.WaitFor("(DialogContextVerify)");
            app.Tap("Release");
            Assert.Contains("Living room & Hall controller", app.WaitFor("Product released"));
            Assert.Contains("POST /api/Toolkit/ReleaseProduct -> 200", server.Log.ToString());
        }

        /// <summary>Clear product list removes the chosen products from the account.</summary>
        [Fact]
        public void RemoveProducts()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            app.Tap("Tab: Products");
            app.WaitFor("2 Products");
            app.Tap("<ic_more>");
            app.Tap("Clear product list");
            app.WaitFor("(SelectProductPage)");
            app.Tap("Kitchen");
            app.WaitFor("Remove 1 Selected");
            app.Tap("<ic_done>");
            app.WaitFor("(DialogContextVerify)");
            app.Tap("Remove");
            app.WaitFor("Product removed");
            Assert.Contains("POST /api/Toolkit/RemoveProduct -> 200", server.Log.ToString());
            app.Tap("OK");
            Assert.DoesNotContain("Kitchen", app.WaitFor("1 Product"));
        }

        /// <summary>A claimed product is handed to another user by e-mail.</summary>
        [Fact]
        public void TransferOwnershipByEmail()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenDetails(app, "Living room");
            app.Tap("RELEASE OWNERSHIP");
            app.WaitFor("(CommonContextDialog)");
            app.Tap("Transfer Ownership");
            app.WaitFor("(TransferOwnershipPage)");
            app.Type("Enter Email", "owner@example.com");
            app.Tap("[4] Transfer Ownership");
            Assert.Contains("was transferred successfully", app.WaitFor("Product transferred"));
            Assert.Contains("POST /api/Toolkit/TransferOwnership -> 200", server.Log.ToString());
        }

        /// <summary>A product is renamed from its details menu.</summary>
        [Fact]
        public void RenameProduct()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenDetails(app, "Living room");
            app.Tap("<ic_more>");
            app.Tap("Rename Product");
            Name(app, "Study");
            app.WaitFor("renamed from Living room to Study");
            Assert.Contains("POST /api/Toolkit/RenameProduct -> 200", server.Log.ToString());
            app.Tap("OK");
            app.WaitFor("Study\n[2] <ic_more>");
        }

        /// <summary>Unlinking connects to the wall controller, tells the server, and clears the link on the wall controller.</summary>
        [Fact]
        public void UnlinkHeaterFromWallController()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenDetails(app, "Living room");
            app.Tap("Unlink Product");
            app.Tap("Unlink from all");
            Pair(app, "I see APP", "678901");
            app.WaitFor("was successfully unlinked from Living room");
            Assert.Contains("POST /api/Toolkit/UnlinkProduct -> 200", server.Log.ToString());
            Assert.Contains("5A5A39393939", app.HeaterValue("7E2F00000001", "1034"));
            app.Tap("OK");
            app.WaitFor("No wall controller linked");
        }

        /// <summary>The Control tab's product row opens its information, with the firmware read from the heater.</summary>
        [Fact]
        public void ProductInformationPopup()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            ControlTests.Connect(app, "Kitchen", "234567");
            app.Tap("<ic_arrow_back>");
            app.Tap("Tab: Control");
            app.WaitFor("(ControlPage)");
            app.Tap("Kitchen | PLXE 1000");
            var screen = app.WaitFor("(DialogProductInfo)");
            screen = app.WaitFor("Firmware");
            Assert.Contains("0A1B2C3D4E02", screen);
            Assert.Contains("[1] Rename", screen);
        }

        /// <summary>Verify: a wrong PIN and a product already on the list are answered by the server; a GDID that is not 12 hex digits is refused before.</summary>
        [Theory]
        [InlineData("0A1B2C3D4E04", "111111", "Invalid ID or Pin", true)]
        [InlineData("0A1B2C3D4E01", "123456", "You already have access", true)]
        [InlineData("0A1B2C3D4EZZ", "123456", "Please enter a valid appliance ID", false)]
        public void VerifyResults(string gdid, string pin, string message, bool asked)
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenAddProduct(app);
            EnterManually(app, gdid, pin);
            app.WaitFor(message);
            Assert.Equal(asked, server.Log.ToString().Contains("VerifyApplianceIdAndCode"));
        }

        /// <summary>Linking a new wall controller: a heater that has one already, or a second wall controller, is refused.</summary>
        [Theory]
        [InlineData("0A1B2C3D4E01", "Already linked to a wall controller")]
        [InlineData("7E2F00000001", "Invalid product type")]
        public void LinkRefusals(string gdid, string message)
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenAddProduct(app);
            EnterManually(app, "7E2F00000002", "789012");
            app.WaitFor("Link a product");
            app.Tap("Link Product");
            var screen = app.WaitFor("(LinkToProductPage)");
            Assert.DoesNotContain("Living room", screen);
            app.Tap("Use QR Code");
            app.WaitFor("(AddProductScanPage)");
            ScanQr(app, gdid);
            app.WaitFor(message);
        }

        /// <summary>A wrong PIN in Android's pairing request fails the bond: the app says it can't connect and adds nothing.</summary>
        [Fact]
        public void WrongPinFailsPairing()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenAddProduct(app);
            ScanQr(app, "0A1B2C3D4E04");
            Pair(app, "I pressed the button", "000000");
            app.WaitFor("We can't connect to the product.");
            Assert.DoesNotContain("AddAppliance", server.Log.ToString());
        }

        /// <summary>A heater that is out of range is not found by the scan.</summary>
        [Fact]
        public void AbsentHeaterIsNotFound()
        {
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppSession.Root, "stubs", "seed.json")));
            foreach (var heater in seed["heaters"].AsArray())
                if ((string)heater["gdid"] == "0A1B2C3D4E04") heater["inRange"] = false;
            var path = Path.Combine(Directory.CreateTempSubdirectory("configr-").FullName, "seed.json");
            File.WriteAllText(path, seed.ToJsonString());
            using var server = AppSession.StartServer();
            Environment.SetEnvironmentVariable("CONFIGR_SEED", path);
            AppSession app;
            try
            {
                app = AppSession.StartAtMainTabs();
            }
            finally
            {
                Environment.SetEnvironmentVariable("CONFIGR_SEED", null);
            }
            using (app)
            {
                OpenAddProduct(app);
                EnterManually(app, "0A1B2C3D4E04", "456789");
                app.Tap("I pressed the button");
                app.WaitFor("We couldn't find any products nearby", 60);
            }
        }

        /// <summary>A rename to a name another product has is refused before the server is asked, also when saved from the close dialog.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RenameToExistingNameRefused(bool fromCloseDialog)
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenDetails(app, "Living room");
            app.Tap("<ic_more>");
            app.Tap("Rename Product");
            if (fromCloseDialog)
            {
                app.WaitFor("(AddProductNamePage)");
                app.Type("Enter product name", "Kitchen");
                app.Tap("<ic_close>");
                app.WaitFor("Unsaved Changes");
                app.Tap("Save Changes");
            }
            else
            {
                Name(app, "Kitchen");
            }
            app.WaitFor("Name already exists");
            Assert.DoesNotContain("RenameProduct", server.Log.ToString());
        }

        /// <summary>A transfer to an e-mail address no user has is refused by the server and says so.</summary>
        [Fact]
        public void TransferToUnknownEmailRefused()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenDetails(app, "Living room");
            app.Tap("RELEASE OWNERSHIP");
            app.WaitFor("(CommonContextDialog)");
            app.Tap("Transfer Ownership");
            app.WaitFor("(TransferOwnershipPage)");
            app.Type("Enter Email", "nobody@example.com");
            app.Tap("[4] Transfer Ownership");
            app.WaitFor("Couldn't find that email address");
        }

        /// <summary>Claiming needs the product connected: without it the option is unavailable and the server is not asked.</summary>
        [Fact]
        public void ClaimWithoutConnectionUnavailable()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            OpenDetails(app, "Kitchen");
            app.Tap("CLAIM OWNERSHIP");
            app.WaitFor("Option Unavailable");
            Assert.DoesNotContain("ClaimProduct", server.Log.ToString());
        }
    }
}
