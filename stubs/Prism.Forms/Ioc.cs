// Stand-in for Prism's container abstraction (Prism, Prism.Ioc): registry/provider interfaces, the generic
// helpers the app calls, and the page registrations used by navigation.
using System;
using System.Collections.Generic;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>Lets the platform project register its own types before the app's RegisterTypes.</summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(Ioc.IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
        bool IsRegistered(Type type);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
        /// <summary>Resolves with the given instances used for dependencies of those types (e.g. a page's INavigationService).</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }

    public static class ContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) => registry.RegisterInstance(typeof(T), instance);
        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) => registry.RegisterSingleton(typeof(T), typeof(T));
        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry Register<T>(this IContainerRegistry registry) => registry.Register(typeof(T), typeof(T));
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.Register(typeof(TFrom), typeof(TTo));
        public static bool IsRegistered<T>(this IContainerRegistry registry) => registry.IsRegistered(typeof(T));

        /// <summary>Registers a page under a name (default: its class name); its view model is found by naming convention.</summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) where TView : Page
        {
            PageNavigationRegistry.Register(name ?? typeof(TView).Name, typeof(TView), null);
        }

        /// <summary>Registers a page under a name (default: its class name) with an explicit view model.</summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null) where TView : Page where TViewModel : class
        {
            PageNavigationRegistry.Register(name ?? typeof(TView).Name, typeof(TView), typeof(TViewModel));
        }
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
        public static T Resolve<T>(this IContainerProvider provider, string name) => (T)provider.Resolve(typeof(T), name);
    }
}

namespace Prism.Navigation
{
    /// <summary>Names pages can be navigated to, and the view model paired with each page type.</summary>
    public static class PageNavigationRegistry
    {
        static readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();
        static readonly Dictionary<Type, Type> _viewModels = new Dictionary<Type, Type>();

        public static void Register(string name, Type viewType, Type viewModelType)
        {
            _pages[name] = viewType;
            if (viewModelType != null) _viewModels[viewType] = viewModelType;
        }

        public static Type GetPageType(string name) => _pages.TryGetValue(name, out var type) ? type : null;

        public static string GetPageName(Type viewType)
        {
            foreach (var pair in _pages)
                if (pair.Value == viewType) return pair.Key;
            return viewType.Name;
        }

        /// <summary>The registered view model, else by convention: X.Views.YPage -> X.ViewModels.YPageViewModel in the same assembly.</summary>
        public static Type GetViewModelType(Type viewType)
        {
            if (_viewModels.TryGetValue(viewType, out var type)) return type;
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }
    }
}
