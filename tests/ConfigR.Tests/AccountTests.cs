using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace ConfigR.Tests
{
    /// <summary>The account jobs: terms, country, password, phone, support, profile, sign-out, legal, deletion, logging, app info, update.</summary>
    public class AccountTests
    {
        /// <summary>A user who has not accepted the terms accepts them and reaches the app; the server records it.</summary>
        [Fact]
        public void AcceptingTermsReachesMainTabs()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartSignedIn("newuser@example.com", "NewUser123!");
            app.WaitFor("(DialogMessageTerms)");
            app.Tap("IAgree");
            app.WaitFor("(InfoCardPage)");
            WaitForLog(server, "POST /api/Identity/AcceptTermsAndConditions -> 200");
        }

        /// <summary>Declining the terms signs out: the login page shows, and after a restart it shows again.</summary>
        [Fact]
        public void DecliningTermsSignsOut()
        {
            using var server = AppSession.StartServer();
            AssertSignedOutAfter(AppSession.StartSignedIn("newuser@example.com", "NewUser123!"), app =>
            {
                app.WaitFor("(DialogMessageTerms)");
                app.Tap("Cancel");
            });
        }

        /// <summary>A blocked user is told so and signed out.</summary>
        [Fact]
        public void BlockedUserSeesAccountBlockedAndIsSignedOut()
        {
            using var server = AppSession.StartServer();
            AssertSignedOutAfter(AppSession.StartSignedIn("blocked@example.com", "Blocked123!"), app =>
            {
                app.WaitFor("Account Blocked");
                app.Tap("OK");
            });
        }

        /// <summary>A wrong password gives the app's own message.</summary>
        [Fact]
        public void WrongPasswordShowsCouldNotLogIn()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartSignedIn("service@example.com", "Wrong123!");
            Assert.Contains("Login details are incorrect", app.WaitFor("Couldn't log in"));
        }

        /// <summary>A signed-in user restarting the app goes straight to the main tabs.</summary>
        [Fact]
        public void CachedUserRestartGoesToMainTabs()
        {
            using var server = AppSession.StartServer();
            string dataDir;
            using (var first = AppSession.StartAtMainTabs())
            {
                dataDir = first.DataDir;
            }
            var logged = server.Log.Length;
            using var app = AppSession.StartApp(dataDir);
            app.WaitFor("(ControlPage)");
            WaitForLog(server, "GET /api/Identity/GetUserDetails -> 200", logged);
            Assert.DoesNotContain("(LoginSignupPage)", app.Output);
            Assert.DoesNotContain("(InfoCardPage)", app.Output);
        }

        /// <summary>On resume the account is checked again; one deleted meanwhile on another phone is signed out.</summary>
        [Fact]
        public void AccountDeletedElsewhereIsSignedOutOnResume()
        {
            using var server = AppSession.StartServer();
            string dataDir;
            using (var first = AppSession.StartAtMainTabs("consumer@example.com", "Consumer123!"))
            {
                dataDir = first.DataDir;
            }
            using var app = AppSession.StartApp(dataDir);
            app.Tap("Tab: Account");
            app.Tap("Privacy and Terms");
            app.Tap("Logging Preference");
            app.WaitFor("(LoggingPreferencePage)");
            using (var other = AppSession.StartAtMainTabs("consumer@example.com", "Consumer123!"))
            {
                other.Tap("Tab: Account");
                other.Tap("Privacy and Terms");
                other.Tap("DELETE ACCOUNT");
                other.Tap("YES, DELETE");
                WaitForLog(server, "POST /api/Identity/DeleteUser -> 200");
            }
            app.Send("sleep");
            app.Send("resume");
            app.WaitFor("(LoginSignupPage)");
        }

        /// <summary>A country chosen in the login help menu is kept, so sign-in needs no country choice.</summary>
        [Fact]
        public void CountryChosenBeforeSignInIsKept()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartApp();
            app.Tap("Need Help");
            app.Tap("Change Country");
            app.WaitFor("(DialogCountryPicker)");
            app.Type(": United States", "Germany");
            app.Tap("OK");
            app.WaitFor("(LoginSignupPage)");
            var start = app.Output.Length;
            app.Tap("SIGN IN");
            app.WaitFor("(SignInPage)");
            Assert.DoesNotContain("(DialogCountryPicker)", app.Output.Substring(start));
        }

        /// <summary>The password is reset from the login help menu; the user signs in with the new one.</summary>
        [Fact]
        public void PasswordResetLetsUserSignInWithNewPassword()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartApp();
            app.Tap("Need Help");
            app.Tap("Change Password");
            app.Type("E-mail", "service@example.com");
            app.Type("New password", "Fresh456!");
            app.Tap("Continue");
            app.Tap("SIGN IN");
            app.Tap("OK");
            app.Type("E-mail", "service@example.com");
            app.Type("Password", "Fresh456!");
            app.Tap("Sign in");
            app.WaitFor("(InfoCardPage)");
        }

        /// <summary>The phone number is changed from the Account tab; the new number reaches the API.</summary>
        [Fact]
        public void PhoneNumberChangeFromAccountReachesServer()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            app.Tap("Tab: Account");
            app.Tap("Change Phone Number");
            app.Type("E-mail", "service@example.com");
            app.Type("Password", "Service123!");
            app.Type("New phone number", "+447700900999");
            app.Tap("Change phone number");
            WaitForLog(server, "POST /api/Identity/UpdatePhoneNumber -> 200");
        }

        /// <summary>The support link of the login help menu opens the support website.</summary>
        [Fact]
        public void SupportLinkOpensWebsite()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartApp();
            app.Tap("Need Help");
            app.Tap("Germany Support");
            app.WaitFor("[browser] https://www.vendor-eu.example/content/kontakt-0");
        }

        /// <summary>A changed first name is saved to the server and shown on the Account tab.</summary>
        [Fact]
        public void EditedNameShowsOnAccount()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            app.Tap("Tab: Account");
            app.Tap("Edit Profile");
            app.Type("Enter First Name", "Samuel");
            app.Tap("<ic_done>");
            app.WaitFor("Samuel Hughes");
            WaitForLog(server, "POST /api/Identity/EditProfile -> 200");
        }

        /// <summary>Moving from a social-only country to another kind warns, saves and signs the user out.</summary>
        [Fact]
        public void CountryChangeToOtherLoginKindSignsOut()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            app.Tap("Tab: Account");
            app.Tap("Edit Profile");
            app.Tap("<ic_expand_more>");
            app.WaitFor("(DialogCountryPicker)");
            app.Type(": United States", "Germany");
            app.Tap("OK");
            app.WaitFor("Changing your country requires you to sign in again");
            app.Tap("<ic_done>");
            app.WaitFor("(LoginSignupPage)");
            WaitForLog(server, "POST /api/Identity/EditProfile -> 200");
        }

        /// <summary>The user confirms signing out, sees the login page, and a restart shows it again.</summary>
        [Fact]
        public void SignOutReturnsToLogin()
        {
            using var server = AppSession.StartServer();
            AssertSignedOutAfter(AppSession.StartAtMainTabs(), app =>
            {
                app.Tap("Tab: Account");
                app.Tap("Sign out");
                app.WaitFor("Are you sure you want to sign out");
                app.Tap("Sign out");
            });
        }

        /// <summary>The legal documents open in the browser; a service user is offered no account deletion.</summary>
        [Fact]
        public void LegalDocumentsOpenInBrowser()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            app.Tap("Tab: Account");
            app.Tap("Privacy and Terms");
            Assert.DoesNotContain("DELETE ACCOUNT", app.WaitFor("Cookie Policy"));
            app.Tap("Privacy Policy");
            app.WaitFor("[browser] https://www.vendor.example/iot/privacy-policy");
            app.Tap("Terms and Conditions");
            app.WaitFor("[browser] https://www.vendor.example/iot/controls-tsandcs");
            app.Tap("Cookie Policy");
            app.WaitFor("[browser] https://www.vendor.example/iot/cookie-policy");
        }

        /// <summary>A consumer deletes the account: the server deletes it, the app signs out and the old login fails.</summary>
        [Fact]
        public void DeletedAccountIsSignedOutAndGone()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs("consumer@example.com", "Consumer123!");
            app.Tap("Tab: Account");
            app.Tap("Privacy and Terms");
            app.Tap("DELETE ACCOUNT");
            app.Tap("YES, DELETE");
            WaitForLog(server, "POST /api/Identity/DeleteUser -> 200");
            app.Tap("SIGN IN");
            app.Type("E-mail", "consumer@example.com");
            app.Type("Password", "Consumer123!");
            app.Tap("Sign in");
            app.WaitFor("Couldn't log in");
        }

        /// <summary>The logging consent is switched on and saved; it reaches the server and shows when reopened.</summary>
        [Fact]
        public void LoggingConsentIsSaved()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs("consumer@example.com", "Consumer123!");
            app.Tap("Tab: Account");
            app.Tap("Privacy and Terms");
            app.Tap("Logging Preference");
            app.Tap("[ ]");
            app.Tap("<ic_done>");
            WaitForLog(server, "POST /api/Identity/UpdateLoggingPreferences -> 200");
            app.Tap("Logging Preference");
            app.WaitFor("[x]");
        }

        /// <summary>App info shows the version; five quick taps hide the environment overlay.</summary>
        [Fact]
        public void FiveTapsOnAppInfoHideEnvironmentOverlay()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            app.Tap("Tab: Account");
            app.Tap("App info");
            app.WaitFor("v 1.0.0 LOCAL");
            for (var i = 0; i < 5; i++)
            {
                app.Tap("v 1.0.0");
            }
            app.WaitFor("Environment overlay will be hidden");
            Assert.DoesNotContain("LOCAL", app.WaitFor("v 1.0.0 |"));
        }

        /// <summary>When the server asks for a newer app, the app shows only the update page, whose button opens the store.</summary>
        [Fact]
        public void OutdatedAppGoesToUpdatePage()
        {
            using var server = SeededServer.Start(seed => seed["minimumAppVersion"] = "99.0");
            using var app = AppSession.StartApp();
            app.WaitFor("(UpdateAppPage)");
            app.Send("back");
            app.Tap("Update");
            app.WaitFor("market://details");
            Assert.DoesNotContain("(LoginSignupPage)", app.Output);
        }

        /// <summary>Runs the steps, waits for the login page, then restarts the app on its data: the login page shows again.</summary>
        private static void AssertSignedOutAfter(AppSession app, Action<AppSession> steps)
        {
            using (app)
            {
                steps(app);
                app.WaitFor("[2] SIGN IN");
                WaitUntil(() => !Directory.GetFiles(app.DataDir, "*UserAccount.json").Any(f => File.ReadAllText(f).Contains("\"CurrentUser\"")), "user left in cache");
            }
            using var restarted = AppSession.StartApp(app.DataDir);
            restarted.WaitFor("(LoginSignupPage)");
        }

        /// <summary>Waits until the server has logged the request line (after the first <paramref name="from"/> characters of its log).</summary>
        private static void WaitForLog(AppSession server, string text, int from = 0) =>
            WaitUntil(() => server.Log.ToString().IndexOf(text, from, StringComparison.Ordinal) >= 0, $"Server did not log '{text}':\n{server.Log}");

        private static void WaitUntil(Func<bool> done, string message)
        {
            for (var i = 0; i < 300; i++)
            {
                try
                {
                    if (done()) return;
                }
                catch (Exception ex) when (ex is IOException || ex is ArgumentException)
                {
                    // a file or log read while being written
                }
                Thread.Sleep(100);
            }
            Assert.Fail(message);
        }

        /// <summary>The server stand-in on a changed copy of the seed (CONFIGR_SEED), for what the seed itself doesn't offer.</summary>
        private sealed class SeededServer : IDisposable
        {
            private Process _process;

            public static SeededServer Start(Action<JsonNode> change)
            {
                var json = JsonNode.Parse(File.ReadAllText(Path.Combine(AppSession.Root, "stubs", "seed.json")));
                change(json);
                var seed = Path.Combine(Directory.CreateTempSubdirectory("configr-seed-").FullName, "seed.json");
                File.WriteAllText(seed, json.ToJsonString());
                var info = new ProcessStartInfo("dotnet", Path.Combine(AppSession.Root, "stubs", "Server", "bin", "Debug", "net10.0", "Server.dll"))
                {
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
                info.Environment["CONFIGR_SEED"] = seed;
                var listening = new ManualResetEventSlim();
                var server = new SeededServer { _process = Process.Start(info) };
                server._process.ErrorDataReceived += (s, e) => { if (e.Data?.Contains("listening") == true) listening.Set(); };
                server._process.BeginErrorReadLine();
                Assert.True(listening.Wait(30000), "Server did not start");
                return server;
            }

            public void Dispose()
            {
                _process.Kill(true);
                _process.WaitForExit();
            }
        }
    }
}
