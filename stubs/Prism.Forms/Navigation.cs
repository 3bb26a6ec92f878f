// Stand-in for Prism's navigation contracts (Prism.Navigation): the service, its parameters and results,
// and the interfaces pages and view models implement to take part in navigation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Only New and Back here; Prism's enum also has Forward and Refresh.
    /// </summary>
    public enum NavigationMode
    {
        New,
        Back
    }

    /// <summary>
    /// Only the string-name overloads here; Prism's interface also has NavigateAsync overloads
    /// taking a Uri.
    /// </summary>
    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }

    /// <summary>A navigation service that belongs to one page (null: the application's, working from the top page).</summary>
    public interface IPageAware
    {
        Page Page { get; set; }
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }
        IEnumerable<string> Keys { get; }
        object this[string key] { get; set; }
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        /// <summary>Kept apart from the caller's keys, read through GetNavigationMode().</summary>
        internal NavigationMode? Mode;

        public NavigationParameters()
        {
        }

        /// <summary>From a query string: "a=1&amp;b=x".</summary>
        public NavigationParameters(string query)
        {
            foreach (var pair in (query ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty);
            }
        }

        public int Count => _entries.Count;

        public IEnumerable<string> Keys => _entries.Select(e => e.Key);

        public object this[string key]
        {
            get => _entries.FirstOrDefault(e => e.Key == key).Value;
            set
            {
                var index = _entries.FindIndex(e => e.Key == key);
                if (index < 0) _entries.Add(new KeyValuePair<string, object>(key, value));
                else _entries[index] = new KeyValuePair<string, object>(key, value);
            }
        }

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default(T);

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key != key) continue;
                value = Convert<T>(entry.Value);
                return true;
            }
            value = default(T);
            return false;
        }

        static T Convert<T>(object value)
        {
            if (value == null) return default(T);
            if (value is T) return (T)value;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum) return (T)(value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, value));
            return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NavigationParametersExtensions
    {
        /// <summary>Whether the page was reached by a new navigation or by going back.</summary>
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
        {
            return (parameters as NavigationParameters)?.Mode ?? throw new ArgumentException("These parameters did not come from the navigation service.");
        }
    }

    public static class INavigationServiceExtensions
    {
        /// <summary>The path from the application's first page to this service's page, e.g. /NavigationPage/MainTabbedPage/ProductDetailsPage.</summary>
        public static string GetNavigationUriPath(this INavigationService navigationService)
        {
            return (navigationService as PageNavigationService)?.GetUriPath() ?? throw new ArgumentException("Not a page navigation service.");
        }
    }
}

namespace Prism.Navigation.TabbedPages
{
    public static class TabbedNavigationExtensions
    {
        /// <summary>Selects the tab registered (or named) as <paramref name="name"/> on the TabbedPage holding this service's page.</summary>
        public static Task<INavigationResult> SelectTabAsync(this INavigationService navigationService, string name)
        {
            var result = new NavigationResult();
            try
            {
                Element element = (navigationService as IPageAware)?.Page;
                while (element != null && !(element is TabbedPage)) element = element.Parent;
                var tabbedPage = element as TabbedPage ?? throw new InvalidOperationException("The page is not in a TabbedPage.");
                var type = PageNavigationRegistry.GetPageType(name);
                var tab = tabbedPage.Children.FirstOrDefault(p => p.GetType() == type || p.GetType().Name == name)
                    ?? throw new ArgumentException($"No tab named {name}.");
                // The TabbedPage raises CurrentPageChanged; the app's TabbedPageNavigationBehavior tells the tabs.
                tabbedPage.CurrentPage = tab;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            return Task.FromResult<INavigationResult>(result);
        }
    }
}
