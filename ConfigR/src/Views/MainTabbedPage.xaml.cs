/*
 * Hosts the app's main tabs once the user is signed in. Construction loads the XAML layout, hides
 * the navigation bar and marks the application as logged in. Prism's Initialize then shows the
 * status bar. Appearing and disappearing toggle a subscription flag, so paired calls leave it set
 * only while the page is on screen.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prism.Navigation;

using ConfigR.ViewModels;
using ConfigR.Common.DependancyService;
using ConfigR.Interfaces;
using MobileControls.Common.Utils;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabbedPage : TabbedPage, IInitialize
    {
        #region Private Fields

        IAPIService _apiService;

        bool _isSubscribedToMessages = false;
        #endregion

        #region Public Constructors

        public MainTabbedPage(IAPIService apiService)
        {
            _apiService = apiService;
            InitializeComponent();
            // Takes effect when this page sits inside a NavigationPage, so the tabs show with no
            // title bar above them.
            NavigationPage.SetHasNavigationBar(this, false);
            (Application.Current as App).IsLoggedIn = true;
        }

        #endregion

        #region Public Methods

        public void Initialize(INavigationParameters parameters)
        {
            // Resolved from the Xamarin.Forms DependencyService on each call, not from the
            // injected container.
            DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        #endregion

        #region Protected Methods

        protected override void OnAppearing()
        {
            SubscribeToMessages();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            UnsubscribeFromMessageCenterMessages();
            base.OnDisappearing();
        }

        #endregion

        #region Private Methods

        void SubscribeToMessages()
        {
            try
            {
                // The flag is the only state the subscribe and unsubscribe pair share, so repeated
                // appearances leave it unchanged.
                if (!_isSubscribedToMessages)
                {
                    _isSubscribedToMessages = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the method and page type names and then swallowed, so
                // OnAppearing still reaches base.OnAppearing.
                ex.LogException("SubscribeToMessages", this.GetType().ToString());
            }
        }

        void UnsubscribeFromMessageCenterMessages()
        {
            try
            {
                // Clears only when set, so disappearing without an earlier appearance changes
                // nothing.
                if (_isSubscribedToMessages)
                {
                    _isSubscribedToMessages = false;
                }
            }
            catch (Exception ex)
            {
                ex.LogException("UnsubscribeFromMessageCenterMessages", this.GetType().ToString());
            }
        }
        #endregion
    }
}
