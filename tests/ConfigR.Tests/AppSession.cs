using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfigR.Tests
{
    /// <summary>
    /// Runs a built program of the solution (the Android host or the server stand-in) as its user would, reading what
    /// it prints and writing its commands to standard input.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public static readonly string Root = FindRoot();
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();
        private int _mark;

        private AppSession(string project, string dataDir, string args = "")
        {
            DataDir = dataDir ?? Directory.CreateTempSubdirectory("configr-").FullName;
            var info = new ProcessStartInfo("dotnet", $"{Path.Combine(Root, "stubs", project, "bin", "Debug", "net10.0", project + ".dll")} {args}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.Environment["CONFIGR_DATA"] = DataDir;
            _process = Process.Start(info);
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_output) Log.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string DataDir { get; }
        public StringBuilder Log { get; } = new StringBuilder();

        /// <summary>Starts the app from its Android launcher; a data folder from an earlier session keeps its caches.</summary>
        public static AppSession StartApp(string dataDir = null) => new AppSession("AndroidHost", dataDir);

        /// <summary>Starts the cloud and sign-in server stand-in on its seed and waits until it listens.</summary>
        public static AppSession StartServer()
        {
            var server = new AppSession("Server", null);
            for (var i = 0; i < 300 && !server.Log.ToString().Contains("listening"); i++)
            {
                Thread.Sleep(100);
            }
            return server;
        }

        /// <summary>Starts the app and signs the user in through the login page, its country picker and the sign-in page.</summary>
        public static AppSession StartSignedIn(string email = "service@example.com", string password = "Service123!", string dataDir = null)
        {
            var app = StartApp(dataDir);
            app.Tap("SIGN IN");
            app.Tap("OK");
            app.Type("E-mail", email);
            app.Type("Password", password);
            app.Tap("Sign in");
            return app;
        }

        /// <summary>Signs a user in who has accepted the terms and closes the intro cards: the main tabs show.</summary>
        public static AppSession StartAtMainTabs(string email = "service@example.com", string password = "Service123!", string dataDir = null)
        {
            var app = StartSignedIn(email, password, dataDir);
            app.Tap("<ic_close>");
            app.WaitFor("(ControlPage)");
            return app;
        }

        public string Output { get { lock (_output) return _output.ToString(); } }

        /// <summary>The last screen printed, from its header on.</summary>
        public string Screen
        {
            get
            {
                var output = Output;
                var start = output.LastIndexOf("==== ", StringComparison.Ordinal);
                return start < 0 ? output : output.Substring(start);
            }
        }

        /// <summary>Waits until the last screen, or what was printed since the last command, shows the text.</summary>
        public string WaitFor(string text, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until)
            {
                // Printed text is read before the screen, so a screen that shows the text is never older than it.
                var printed = Output.Substring(_mark);
                var screen = Screen;
                if (screen.Contains(text) || printed.Contains(text))
                {
                    return screen;
                }
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException($"'{text}' not shown. Output:\n{Output}\nLog:\n{Log}");
        }

        /// <summary>A value the heater keeps (hex), as saved in the data folder; null while it has its factory value.</summary>
        public string HeaterValue(string gdid, string key)
        {
            var path = Path.Combine(DataDir, "ble-heaters.json");
            return File.Exists(path) ? (string)System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(path))[gdid]?[key] : null;
        }

        public void Send(string command)
        {
            _mark = Output.Length;
            _process.StandardInput.WriteLine(command);
        }

        /// <summary>Taps the numbered element whose line holds the text.</summary>
        public void Tap(string text) => Send($"tap {Number(text)}");

        public void Type(string text, string value) => Send($"type {Number(text)} {value}");

        private string Number(string text)
        {
            var line = WaitFor(text).Split('\n').FirstOrDefault(l => l.Contains(text) && Regex.IsMatch(l, @"^\[\d+\]"));
            Assert.True(line != null, $"No element '{text}' on:\n{Screen}");
            return Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value;
        }

        public void Dispose()
        {
            try
            {
                _process.StandardInput.Close();
            }
            catch (IOException)
            {
            }
            if (!_process.WaitForExit(3000))
            {
                _process.Kill(true);
                _process.WaitForExit();
            }
        }

        private static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "ConfigR.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }
}
