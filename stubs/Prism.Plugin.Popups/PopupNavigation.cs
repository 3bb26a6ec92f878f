// Stand-in for Prism.Plugin.Popups: lets Prism's navigation service open and close Rg popup pages
// (pushed on PopupNavigation.Instance, above all other pages) by name like any other page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Plugin.Popups;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Plugin.Popups
{
    public static class PopupRegistrationExtensions
    {
        static bool _watchingPopups;

        /// <summary>Uses the popup-aware navigation service for the app and every page.</summary>
        public static IContainerRegistry RegisterPopupNavigationService(this IContainerRegistry containerRegistry)
        {
            containerRegistry.Register(typeof(Navigation.INavigationService), typeof(PopupPageNavigationService));
            if (!_watchingPopups)
            {
                // A popup closed by the back button or a background tap is a navigation back.
                _watchingPopups = true;
                PopupNavigation.Instance.Popped += (sender, e) => new PopupPageNavigationService(null).OnSystemPopped(e.Page);
            }
            return containerRegistry;
        }
    }

    public class PopupPageNavigationService : Navigation.PageNavigationService
    {
        public PopupPageNavigationService(IContainerProvider container) : base(container)
        {
        }

        /// <summary>A popup on top closes first, whichever page's service goes back.</summary>
        public override Task<Navigation.INavigationResult> GoBackAsync(Navigation.INavigationParameters parameters)
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            return popup == null || Page == popup ? base.GoBackAsync(parameters) : new PopupPageNavigationService(Container) { Page = popup }.GoBackAsync(parameters);
        }

        /// <summary>Popups are the top levels.</summary>
        protected override List<Page> GetLevels()
        {
            var levels = base.GetLevels();
            levels.AddRange(PopupNavigation.Instance.PopupStack);
            return levels;
        }

        protected override Task PushPage(Page anchor, Page page, bool modal)
        {
            return page is PopupPage popup ? PopupNavigation.Instance.PushAsync(popup) : base.PushPage(anchor, page, modal);
        }

        protected override async Task RemovePage(Page page)
        {
            if (!(page is PopupPage popup))
            {
                await base.RemovePage(page);
                return;
            }
            Removing.Add(page);
            try
            {
                await PopupNavigation.Instance.RemovePageAsync(popup);
            }
            finally
            {
                Removing.Remove(page);
            }
        }

        /// <summary>An ordinary page opens under the popups, so they close.</summary>
        protected override bool ClosesFor(Page page, Type newPageType) => page is PopupPage && !typeof(PopupPage).IsAssignableFrom(newPageType);

        internal async Task ClearPopupStackAsync(Navigation.INavigationParameters parameters)
        {
            var popups = PopupNavigation.Instance.PopupStack.Reverse().ToList();
            if (popups.Count == 0) return;
            var backParameters = CreateParameters(parameters, null, Navigation.NavigationMode.Back);
            foreach (var popup in popups) await RemovePage(popup);
            PageUtilities.OnNavigatedFrom(popups[0], backParameters);
            var top = GetLevels().LastOrDefault();
            if (top != null) PageUtilities.OnNavigatedTo(top, backParameters);
            popups.ForEach(PageUtilities.DestroyPage);
        }
    }
}

namespace Prism.Navigation
{
    public static class PopupNavigationServiceExtensions
    {
        /// <summary>Closes every popup; the page under them is navigated back to.</summary>
        public static async Task<INavigationResult> ClearPopupStackAsync(this INavigationService navigationService, INavigationParameters parameters = null, bool animated = true)
        {
            try
            {
                await new PopupPageNavigationService(null).ClearPopupStackAsync(parameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Exception = ex };
            }
        }
    }
}
