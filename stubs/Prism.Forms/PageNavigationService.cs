// Stand-in for Prism.Forms' page navigation service: creates pages by their registered names with their view
// models from the container, pushes them (NavigationPage stack, modal stack, or MainPage for "/..." paths),
// handles "../" and query strings, and calls IInitialize, INavigationAware and IDestructible on pages and
// view models. Pages popped by the system back button get the same calls (OnSystemPopped).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public class PageNavigationService : INavigationService, IPageAware
    {
        /// <summary>Pages this service is removing itself, whose Popped events are not the system back button.</summary>
        protected static readonly HashSet<Page> Removing = new HashSet<Page>();

        protected readonly IContainerProvider Container;

        public PageNavigationService(IContainerProvider container)
        {
            Container = container;
        }

        public Page Page { get; set; }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => Run(name, () => Navigate(name, parameters));

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public virtual Task<INavigationResult> GoBackAsync(INavigationParameters parameters) => Run("..", () => Navigate("..", parameters));

        async Task<INavigationResult> Run(string name, Func<Task> navigation)
        {
            try
            {
                await navigation();
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[Prism] Navigation '{name}' failed: {ex}");
                return new NavigationResult { Exception = ex };
            }
        }

        async Task Navigate(string uri, INavigationParameters parameters)
        {
            var segments = uri.Split('/').Where(s => s.Length > 0).ToList();
            var back = segments.TakeWhile(s => s == "..").Count();
            segments.RemoveRange(0, back);
            var levels = GetLevels();
            var absolute = uri.StartsWith("/") || levels.Count == 0;
            var current = absolute ? levels.Count - 1 : CurrentLevel(levels);
            if (!absolute && back > current) throw new InvalidOperationException("There is no page to go back to.");
            var from = levels.LastOrDefault();
            List<Page> removed;
            Page anchor = null;

            if (absolute)
            {
                // Everything goes; what the main page holds goes with it when it is replaced.
                var mainPage = Application.Current.MainPage;
                removed = levels.Where(p => p != mainPage && p.Parent != mainPage).Reverse().ToList();
                await Remove(removed);
                if (mainPage != null) removed.Add(mainPage);
            }
            else
            {
                from = levels[current];
                var anchorIndex = current - back;
                var firstType = segments.Count > 0 ? PageType(segments[0]) : null;
                while (firstType != null && anchorIndex > 0 && ClosesFor(levels[anchorIndex], firstType)) anchorIndex--;
                anchor = levels[anchorIndex];
                removed = levels.Where((p, i) => i > anchorIndex && (i <= current || (firstType != null && ClosesFor(p, firstType)))).Reverse().ToList();
                if (segments.Count == 0)
                {
                    // Going back: the pages above the anchor go, and the anchor is shown again.
                    var backParameters = CreateParameters(parameters, null, NavigationMode.Back);
                    await Remove(removed);
                    PageUtilities.OnNavigatedFrom(from, backParameters);
                    PageUtilities.OnNavigatedTo(anchor, backParameters);
                    removed.ForEach(PageUtilities.DestroyPage);
                    return;
                }
            }

            var created = await Push(anchor, segments, parameters);
            if (!absolute) await Remove(removed);
            if (from != null) PageUtilities.OnNavigatedFrom(from, created.FirstOrDefault().Parameters ?? CreateParameters(parameters, null, NavigationMode.New));
            foreach (var (page, pageParameters) in created)
                if (!(page is NavigationPage)) PageUtilities.OnNavigatedTo(page, pageParameters);
            removed.ForEach(PageUtilities.DestroyPage);
        }

        /// <summary>Creates and pushes one page per segment, each on top of the one before.</summary>
        async Task<List<(Page Page, INavigationParameters Parameters)>> Push(Page anchor, List<string> segments, INavigationParameters parameters)
        {
            var created = new List<(Page, INavigationParameters)>();
            NavigationPage pending = null;
            foreach (var segment in segments)
            {
                var query = segment.IndexOf('?');
                var name = query < 0 ? segment : segment.Substring(0, query);
                var pageParameters = CreateParameters(parameters, query < 0 ? null : segment.Substring(query), NavigationMode.New);
                var modal = pageParameters.GetValue<bool>("useModalNavigation");

                // A tab of the TabbedPage just shown is selected, not pushed.
                var tab = pending == null && anchor is TabbedPage tabbedPage
                    ? tabbedPage.Children.FirstOrDefault(p => p.GetType() == PageType(name)) : null;
                if (tab != null)
                {
                    ((TabbedPage)anchor).CurrentPage = tab;
                    anchor = tab;
                    continue;
                }

                var page = CreatePage(name);
                PageUtilities.OnInitialized(page, pageParameters);
                created.Add((page, pageParameters));
                if (pending == null && page is NavigationPage navigationPage)
                {
                    // Shown once it holds the next page.
                    pending = navigationPage;
                    continue;
                }
                if (pending != null)
                {
                    await pending.PushAsync(page, false);
                    await PushPage(anchor, pending, true);
                    pending = null;
                }
                else
                {
                    await PushPage(anchor, page, modal);
                }
                anchor = page;
            }
            if (pending != null) await PushPage(anchor, pending, true);
            return created;
        }

        /// <summary>Shows a new page above <paramref name="anchor"/>: on its NavigationPage, else modally (a NavigationPage always modally).</summary>
        protected virtual async Task PushPage(Page anchor, Page page, bool modal)
        {
            if (anchor == null)
            {
                Application.Current.MainPage = page;
                return;
            }
            var navigationPage = modal || page is NavigationPage ? null : FindNavigationPage(anchor);
            if (navigationPage != null) await navigationPage.PushAsync(page);
            else await Application.Current.MainPage.Navigation.PushModalAsync(page);
        }

        /// <summary>Takes pages off the screen, top first.</summary>
        async Task Remove(List<Page> pages)
        {
            foreach (var page in pages) await RemovePage(page);
        }

        protected virtual async Task RemovePage(Page page)
        {
            Removing.Add(page);
            try
            {
                if (page.Parent is NavigationPage navigationPage && navigationPage.Navigation.NavigationStack.Count > 1)
                {
                    if (navigationPage.CurrentPage == page) await navigationPage.PopAsync(false);
                    else navigationPage.Navigation.RemovePage(page);
                    return;
                }
                // A modal page, or the last page of a modal NavigationPage.
                var modal = page.Parent as NavigationPage ?? page;
                var navigation = Application.Current.MainPage.Navigation;
                if (navigation.ModalStack.LastOrDefault() != modal) throw new InvalidOperationException($"{page.GetType().Name} is not the top modal page.");
                Removing.Add(modal);
                await navigation.PopModalAsync(false);
                Removing.Remove(modal);
            }
            finally
            {
                Removing.Remove(page);
            }
        }

        /// <summary>Whether a page shown on top must close before a page of <paramref name="newPageType"/> opens (popups do).</summary>
        protected virtual bool ClosesFor(Page page, Type newPageType) => false;

        /// <summary>The pages one can go back through, bottom to top: the main NavigationPage's stack (or the main page), then each modal page (or its stack).</summary>
        protected virtual List<Page> GetLevels()
        {
            var levels = new List<Page>();
            var mainPage = Application.Current?.MainPage;
            if (mainPage == null) return levels;
            AddLevels(levels, mainPage);
            foreach (var modal in mainPage.Navigation.ModalStack) AddLevels(levels, modal);
            return levels;
        }

        static void AddLevels(List<Page> levels, Page page)
        {
            if (page is NavigationPage navigationPage) levels.AddRange(navigationPage.Navigation.NavigationStack);
            else levels.Add(page);
        }

        /// <summary>The level of this service's page (the top one for the application's service).</summary>
        int CurrentLevel(List<Page> levels)
        {
            if (Page == null) return levels.Count - 1;
            for (Element element = Page; element != null; element = element.Parent)
                if (element is Page page && levels.Contains(page)) return levels.IndexOf(page);
            throw new InvalidOperationException($"{Page.GetType().Name} is no longer shown.");
        }

        internal Page TopPage => GetLevels().LastOrDefault();

        internal string GetUriPath()
        {
            var levels = GetLevels();
            var names = new List<string>();
            for (var i = 0; i <= CurrentLevel(levels); i++)
            {
                if (levels[i].Parent is NavigationPage navigationPage && navigationPage.RootPage == levels[i])
                    names.Add(PageNavigationRegistry.GetPageName(navigationPage.GetType()));
                names.Add(PageNavigationRegistry.GetPageName(levels[i].GetType()));
            }
            return "/" + string.Join("/", names);
        }

        /// <summary>A page left the screen without this service (system back button): OnNavigatedFrom, OnNavigatedTo(Back) on the page now shown, Destroy.</summary>
        public void OnSystemPopped(Page page)
        {
            if (Removing.Contains(page)) return;
            var parameters = CreateParameters(null, null, NavigationMode.Back);
            PageUtilities.OnNavigatedFrom(page, parameters);
            var top = TopPage;
            if (top != null) PageUtilities.OnNavigatedTo(top, parameters);
            PageUtilities.DestroyPage(page);
        }

        static Type PageType(string segment)
        {
            var query = segment.IndexOf('?');
            return PageNavigationRegistry.GetPageType(query < 0 ? segment : segment.Substring(0, query));
        }

        static NavigationPage FindNavigationPage(Page page)
        {
            for (Element element = page; element != null; element = element.Parent)
                if (element is NavigationPage navigationPage) return navigationPage;
            return null;
        }

        protected static NavigationParameters CreateParameters(INavigationParameters parameters, string query, NavigationMode mode)
        {
            var result = new NavigationParameters(query) { Mode = mode };
            if (parameters != null)
                foreach (var pair in parameters) result.Add(pair.Key, pair.Value);
            return result;
        }

        /// <summary>The page registered as <paramref name="name"/>, from the container, with its view model (and its tabs' view models).</summary>
        protected virtual Page CreatePage(string name)
        {
            var type = PageNavigationRegistry.GetPageType(name) ?? throw new KeyNotFoundException($"No page is registered for navigation as '{name}'.");
            // A NavigationPage is made empty (its first page is pushed into it); other pages get their dependencies.
            var page = typeof(NavigationPage).IsAssignableFrom(type) ? (Page)Activator.CreateInstance(type) : (Page)Container.Resolve(type);
            if (page is TabbedPage tabbedPage)
                foreach (var child in tabbedPage.Children) AutowireViewModel(child);
            AutowireViewModel(page);
            if (page is NavigationPage navigationPage) navigationPage.Popped += (s, e) => OnSystemPopped(e.Page);
            return page;
        }

        void AutowireViewModel(Page page)
        {
            var type = PageNavigationRegistry.GetViewModelType(page.GetType());
            if (type == null) return;
            var navigationService = Container.Resolve(typeof(INavigationService));
            if (navigationService is IPageAware pageAware) pageAware.Page = page;
            page.BindingContext = Container.Resolve(type, (typeof(INavigationService), navigationService));
        }
    }
}
