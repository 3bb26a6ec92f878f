// Stand-in for Prism.Forms' application base: builds the container, lets the platform and the app register
// their types, then starts the app (OnInitialized). Passes sleep/resume to the shown page and its view model,
// and treats modal pages popped by the system back button like a navigation back.
using Prism.Common;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        readonly IContainerExtension _containerExtension;

        protected PrismApplicationBase() : this(null)
        {
        }

        protected PrismApplicationBase(IPlatformInitializer initializer)
        {
            _containerExtension = CreateContainerExtension();
            _containerExtension.RegisterInstance(typeof(IContainerExtension), _containerExtension);
            _containerExtension.RegisterInstance(typeof(IContainerProvider), _containerExtension);
            _containerExtension.RegisterInstance(typeof(IContainerRegistry), _containerExtension);
            _containerExtension.Register(typeof(INavigationService), typeof(PageNavigationService));
            initializer?.RegisterTypes(_containerExtension);
            RegisterTypes(_containerExtension);
            NavigationService = _containerExtension.Resolve<INavigationService>();
            ModalPopped += (sender, e) => (NavigationService as PageNavigationService)?.OnSystemPopped(e.Modal);
            OnInitialized();
        }

        public IContainerProvider Container => _containerExtension;

        /// <summary>The application's navigation service: relative paths start from the page on top.</summary>
        protected INavigationService NavigationService { get; set; }

        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnSleep()
        {
            var page = (NavigationService as PageNavigationService)?.TopPage;
            if (page != null) PageUtilities.OnSleep(page);
        }

        protected override void OnResume()
        {
            var page = (NavigationService as PageNavigationService)?.TopPage;
            if (page != null) PageUtilities.OnResume(page);
        }
    }
}
