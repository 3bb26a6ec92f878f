// Stand-in for Xamarin.Essentials on the Android stand-in (the package's netstandard build only throws): the
// phone's preferences (a JSON file in the app data folder: env CONFIGR_DATA, default $HOME/.configr),
// network state, browser (prints "[browser] <url>" to stdout), app and device facts (Android 13) and runtime
// permissions, which the user allows when asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly string FilePath = Path.Combine(DataFolder(), "preferences.json");
        static readonly object Sync = new object();
        static Dictionary<string, object> _values;

        public static bool Get(string key, bool defaultValue)
        {
            lock (Sync)
                return Values().TryGetValue(key, out object value) && value is bool stored ? stored : defaultValue;
        }

        public static void Set(string key, bool value)
        {
            lock (Sync)
            {
                Values()[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(_values, Formatting.Indented));
            }
        }

        static Dictionary<string, object> Values() => _values ?? (_values = File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
            : new Dictionary<string, object>());

        static string DataFolder()
        {
            string folder = Environment.GetEnvironmentVariable("CONFIGR_DATA");
            return string.IsNullOrEmpty(folder)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".configr")
                : folder;
        }
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet here, while Xamarin.Essentials reports the device's actual network
        /// state.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("[browser] " + uri);
            return Task.CompletedTask;
        }
    }

    public static class AppInfo
    {
        /// <summary>The version of the program that runs the app.</summary>
        public static string VersionString => (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0)).ToString(3);
    }

    public readonly struct DevicePlatform
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform(nameof(Android));

        public override string ToString() => _name ?? string.Empty;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// These are fixed values here, while Xamarin.Essentials reads the manufacturer, model and
        /// OS version from the device's build information.
        /// </summary>
        public static string Manufacturer => "Generic";
        public static string Model => "Android stand-in";
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static Version Version { get; } = new Version(13, 0);
        public static string VersionString => "13";
    }

    public enum PermissionStatus { Unknown = 0, Denied = 1, Disabled = 2, Granted = 3, Restricted = 4 }

    public static class Permissions
    {
        static readonly HashSet<string> Granted = new HashSet<string>();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
        }

        /// <summary>Granted once every runtime permission it needs has been requested (the user allows them).</summary>
        public abstract class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => Array.Empty<(string, bool)>();

            public override Task<PermissionStatus> CheckStatusAsync()
            {
                lock (Granted)
                {
                    foreach (var (androidPermission, isRuntime) in RequiredPermissions)
                    {
                        if (isRuntime && !Granted.Contains(androidPermission))
                            return Task.FromResult(PermissionStatus.Denied);
                    }
                }
                return Task.FromResult(PermissionStatus.Granted);
            }

            public override Task<PermissionStatus> RequestAsync()
            {
                lock (Granted)
                {
                    foreach (var (androidPermission, isRuntime) in RequiredPermissions)
                    {
                        if (isRuntime && Granted.Add(androidPermission))
                            Console.Error.WriteLine($"[permission] {androidPermission}: allowed by the user");
                    }
                }
                return CheckStatusAsync();
            }
        }
    }

    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }
        public static Context AppContext => Application.Context;

        /// <summary>
        /// Only remembers the activity and ignores the bundle, while Xamarin.Essentials also hooks
        /// the application's activity lifecycle callbacks here.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        /// <summary>
        /// Empty here, since RequestAsync settles at once; in Xamarin.Essentials this call
        /// completes the permission requests still waiting for the user's answer.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
