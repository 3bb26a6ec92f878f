// Stand-in for Microsoft.AppCenter (with Analytics and Crashes): nothing is sent anywhere. It keeps whether
// each service was started and is enabled, and writes tracked events and errors to stderr only while so.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly HashSet<Type> StartedServices = new HashSet<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (StartedServices)
            {
                foreach (var service in services)
                    StartedServices.Add(service);
            }
        }

        internal static bool IsStarted(Type service)
        {
            lock (StartedServices)
                return StartedServices.Contains(service);
        }

        internal static void Write(string line)
        {
            Console.Error.WriteLine("[AppCenter] " + line);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        static volatile bool _enabled = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            // This stub keeps the flag in memory only, whereas App Center keeps the enabled state
            // across app restarts.
            _enabled = enabled;
            return Task.CompletedTask;
        }

        public static Task<bool> IsEnabledAsync() => Task.FromResult(_enabled);

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (_enabled && AppCenter.IsStarted(typeof(Analytics)))
                AppCenter.Write($"event {name} {string.Join(", ", properties?.Select(p => p.Key + "=" + p.Value) ?? Enumerable.Empty<string>())}".TrimEnd());
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        static volatile bool _enabled = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            _enabled = enabled;
            return Task.CompletedTask;
        }

        public static Task<bool> IsEnabledAsync() => Task.FromResult(_enabled);

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (_enabled && AppCenter.IsStarted(typeof(Crashes)))
                AppCenter.Write($"error {exception?.GetType().Name}: {exception?.Message}");
        }
    }
}
