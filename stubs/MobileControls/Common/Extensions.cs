// Stand-in for the MobileControls general helpers in MobileControls.Common.Utils: deep copies, natural sort keys,
// task timeouts, Essentials permission requests, a restartable timer and the group type for grouped lists.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileControls.Common.Utils
{
    public static class ObjectExtensions
    {
        private static readonly JsonSerializerSettings CloneSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ContractResolver = new PrivateSetterResolver()
        };

        /// <summary>
        /// Deep copy through JSON, keeping the runtime types of the object and of its members.
        /// </summary>
        public static object CloneFullObject(this object source)
        {
            if (source == null)
                return null;
            var type = source.GetType();
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source, type, CloneSettings), type, CloneSettings);
        }

        public static T Clone<T>(this T source) => (T)CloneFullObject(source);

        /// <summary>
        /// Lets the copy set properties with private setters, so lists made by a constructor are replaced, not added to.
        /// </summary>
        private class PrivateSetterResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (!property.Writable && member is PropertyInfo info && info.GetSetMethod(true) != null)
                    property.Writable = true;
                return property;
            }
        }

        /// <summary>
        /// Sort key that orders numbers inside text by value ("Room 2" before "Room 10").
        /// </summary>
        public static string PadNumbers(this string input) =>
            input == null ? null : Regex.Replace(input, "[0-9]+", m => m.Value.PadLeft(10, '0'));

        /// <summary>
        /// Throws <see cref="TimeoutException"/> when the task has not finished within the timeout.
        /// </summary>
        public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout)
        {
            using (var cts = new CancellationTokenSource())
            {
                if (await Task.WhenAny(task, Task.Delay(timeout, cts.Token)).ConfigureAwait(false) != task)
                    throw new TimeoutException($"The operation did not finish within {timeout}.");
                cts.Cancel();
                return await task.ConfigureAwait(false);
            }
        }
    }

    public static class PermissionsExtension
    {
        public static Task<PermissionStatus> CheckAndRequestCameraPermission() =>
            CheckAndRequest(new AndroidPermission("android.permission.CAMERA"));

        public static Task<PermissionStatus> CheckAndRequestLocationPermission(bool fineLocation) =>
            CheckAndRequest(new AndroidPermission(fineLocation ? "android.permission.ACCESS_FINE_LOCATION" : "android.permission.ACCESS_COARSE_LOCATION"));

        private static async Task<PermissionStatus> CheckAndRequest(Permissions.BasePlatformPermission permission)
        {
            var status = await permission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
                status = await permission.RequestAsync();
            return status;
        }

        private class AndroidPermission : Permissions.BasePlatformPermission
        {
            private readonly string _name;

            public AndroidPermission(string name) => _name = name;

            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[] { (_name, true) };
        }
    }

    /// <summary>
    /// Runs the callback on the main thread once the interval has passed since Start (every interval when
    /// repeating). Start restarts the countdown, Stop cancels it.
    /// </summary>
    public class DeviceTimer
    {
        private readonly Action _callback;
        private readonly TimeSpan _interval;
        private readonly bool _repeat;
        private int _generation;

        public DeviceTimer(Action callback, TimeSpan interval, bool repeat, bool start)
        {
            _callback = callback;
            _interval = interval;
            _repeat = repeat;
            if (start)
                Start();
        }

        public void Start()
        {
            var generation = Interlocked.Increment(ref _generation);
            Device.StartTimer(_interval, () =>
            {
                if (generation != Volatile.Read(ref _generation))
                    return false;
                if (!_repeat)
                    Interlocked.Increment(ref _generation);
                _callback();
                return _repeat;
            });
        }

        public void Stop() => Interlocked.Increment(ref _generation);
    }

    public class Grouping<TKey, TItem> : ObservableCollection<TItem>
    {
        public Grouping(TKey key, IEnumerable<TItem> items) : base(items)
        {
            Key = key;
        }

        public TKey Key { get; }
    }
}
