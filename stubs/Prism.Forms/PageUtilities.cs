// Stand-in for Prism's page helpers (Prism.Common.PageUtilities): tells a page and its view model about
// navigation, passing through NavigationPages and TabbedPages to the page actually shown.
using System;
using System.Linq;
using Prism.AppModel;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Common
{
    public static class PageUtilities
    {
        /// <summary>Calls <paramref name="action"/> on the page and on its own view model (not one inherited from its parent).</summary>
        public static void InvokeViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewTarget) action(viewTarget);
            if (view is BindableObject bindable && bindable.BindingContext is T viewModel && !ReferenceEquals(viewModel, view)
                && !(view is Element element && element.Parent is BindableObject parent && ReferenceEquals(parent.BindingContext, viewModel)))
                action(viewModel);
        }

        /// <summary>IInitialize on a new page; for a TabbedPage also on every tab.</summary>
        public static void OnInitialized(object page, INavigationParameters parameters)
        {
            InvokeViewAndViewModelAction<IInitialize>(page, v => v.Initialize(parameters));
            if (page is TabbedPage tabbedPage)
                foreach (var child in tabbedPage.Children) OnInitialized(child, parameters);
        }

        public static void OnNavigatedFrom(object page, INavigationParameters parameters)
        {
            ForShownPages(page, p => InvokeViewAndViewModelAction<INavigationAware>(p, v => v.OnNavigatedFrom(parameters)));
        }

        public static void OnNavigatedTo(object page, INavigationParameters parameters)
        {
            ForShownPages(page, p => InvokeViewAndViewModelAction<INavigationAware>(p, v => v.OnNavigatedTo(parameters)));
        }

        public static void OnSleep(object page) => ForShownPages(page, p => InvokeViewAndViewModelAction<IApplicationLifecycleAware>(p, v => v.OnSleep()));

        public static void OnResume(object page) => ForShownPages(page, p => InvokeViewAndViewModelAction<IApplicationLifecycleAware>(p, v => v.OnResume()));

        /// <summary>IDestructible on a removed page and everything it holds (NavigationPage stack, tabs), innermost first.</summary>
        public static void DestroyPage(Page page)
        {
            if (page is NavigationPage navigationPage)
                foreach (var child in navigationPage.Navigation.NavigationStack.Reverse()) DestroyPage(child);
            else if (page is TabbedPage tabbedPage)
                foreach (var child in tabbedPage.Children) DestroyPage(child);
            InvokeViewAndViewModelAction<IDestructible>(page, d => d.Destroy());
        }

        /// <summary>A NavigationPage stands for its current page; a TabbedPage for itself and its current tab.</summary>
        static void ForShownPages(object page, Action<object> action)
        {
            if (page is NavigationPage navigationPage)
            {
                if (navigationPage.CurrentPage != null) ForShownPages(navigationPage.CurrentPage, action);
                return;
            }
            action(page);
            if (page is TabbedPage tabbedPage && tabbedPage.CurrentPage != null) ForShownPages(tabbedPage.CurrentPage, action);
        }
    }
}
