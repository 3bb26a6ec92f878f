// Stand-in for Akavache: key/value caches of JSON-serialised objects. LocalMachine, UserAccount and Secure
// are kept in JSON files in the app data folder (env CONFIGR_DATA, default $HOME/.configr) named
// "<ApplicationName>.<cache>.json", written on every change so they outlast a restart; InMemory is kept in
// memory only. Each call does its work at once and hands back an observable of the result.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache
{
    public static class Registrations
    {
        public static void Start(string applicationName)
        {
            BlobCache.ApplicationName = applicationName;
        }
    }

    public static class BlobCache
    {
        static readonly Dictionary<string, IBlobCache> Caches = new Dictionary<string, IBlobCache>();

        public static string ApplicationName { get; set; } = "Akavache";
        public static DateTimeKind? ForcedDateTimeKind { get; set; }
        public static IBlobCache LocalMachine => Get(nameof(LocalMachine), true);
        public static IBlobCache UserAccount => Get(nameof(UserAccount), true);
        /// <summary>
        /// This stub stores Secure as plain JSON like the other caches, whereas Akavache's Secure
        /// cache encrypts its contents.
        /// </summary>
        public static IBlobCache Secure => Get(nameof(Secure), true);
        public static IBlobCache InMemory => Get(nameof(InMemory), false);

        public static void EnsureInitialized()
        {
        }

        static IBlobCache Get(string name, bool persisted)
        {
            lock (Caches)
            {
                string key = ApplicationName + "." + name;
                if (!Caches.TryGetValue(key, out IBlobCache cache))
                {
                    string folder = Environment.GetEnvironmentVariable("CONFIGR_DATA");
                    if (string.IsNullOrEmpty(folder))
                        folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".configr");
                    Caches[key] = cache = new JsonBlobCache(persisted ? Path.Combine(folder, key + ".json") : null);
                }
                return cache;
            }
        }
    }

    public interface IBlobCache
    {
        IObservable<T> GetObject<T>(string key);
        IObservable<Unit> InsertObject<T>(string key, T value);
        IObservable<Unit> Invalidate(string key);
        IObservable<Unit> InvalidateAll();
        IObservable<Unit> InvalidateAllObjects<T>();
        IObservable<Unit> Flush();
    }

    internal class JsonBlobCache : IBlobCache
    {
        class Entry
        {
            public string Type { get; set; }
            public string Json { get; set; }
        }

        readonly string _path;
        readonly Dictionary<string, Entry> _entries;

        public JsonBlobCache(string path)
        {
            _path = path;
            _entries = path != null && File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(path))
                : new Dictionary<string, Entry>();
        }

        public IObservable<T> GetObject<T>(string key)
        {
            string json;
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out Entry entry))
                    return Observable.Throw<T>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
                json = entry.Json;
            }
            try
            {
                var settings = new JsonSerializerSettings();
                if (BlobCache.ForcedDateTimeKind is DateTimeKind kind)
                    settings.DateTimeZoneHandling = kind == DateTimeKind.Utc ? DateTimeZoneHandling.Utc
                        : kind == DateTimeKind.Local ? DateTimeZoneHandling.Local : DateTimeZoneHandling.Unspecified;
                return Observable.Return(JsonConvert.DeserializeObject<T>(json, settings));
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        public IObservable<Unit> InsertObject<T>(string key, T value) =>
            Change(entries => entries[key] = new Entry { Type = typeof(T).FullName, Json = JsonConvert.SerializeObject(value) });

        public IObservable<Unit> Invalidate(string key) => Change(entries => entries.Remove(key));

        public IObservable<Unit> InvalidateAll() => Change(entries => entries.Clear());

        public IObservable<Unit> InvalidateAllObjects<T>() => Change(entries =>
        {
            foreach (var key in entries.Where(e => e.Value.Type == typeof(T).FullName).Select(e => e.Key).ToList())
                entries.Remove(key);
        });

        public IObservable<Unit> Flush() => Change(entries => { });

        IObservable<Unit> Change(Action<Dictionary<string, Entry>> change)
        {
            try
            {
                lock (_entries)
                {
                    change(_entries);
                    if (_path != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(_path));
                        File.WriteAllText(_path, JsonConvert.SerializeObject(_entries));
                    }
                }
                return Observable.Return(Unit.Default);
            }
            catch (Exception ex)
            {
                return Observable.Throw<Unit>(ex);
            }
        }
    }
}
