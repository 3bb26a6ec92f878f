/*
 * A Prism behavior on a TabbedPage that turns tab switches into Prism navigation callbacks. On
 * attach it records the page being shown and subscribes to CurrentPageChanged, and detaching
 * unsubscribes. On each change it tells the previous page it was left and the new page it was
 * reached. It then stores the new page as the one to leave on the next switch.
 */
using Prism.Behaviors;
using System;

using Xamarin.Forms;

namespace ConfigR.Common.Behaviors
{
    public class TabbedPageNavigationBehavior : BehaviorBase<TabbedPage>
    {
        Page _currentPage;

        protected override void OnAttachedTo(TabbedPage tabbedPage)
        {
            _currentPage = tabbedPage.CurrentPage;
            tabbedPage.CurrentPageChanged += TabbedPage_CurrentPageChanged;
            base.OnAttachedTo(tabbedPage);
        }

        protected override void OnDetachingFrom(TabbedPage tabbedPage)
        {
            tabbedPage.CurrentPageChanged -= TabbedPage_CurrentPageChanged;
            base.OnDetachingFrom(tabbedPage);
        }

        void TabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            var tabbedPage = AssociatedObject;
            var currentPage = tabbedPage.CurrentPage;

            var parameters = new Prism.Navigation.NavigationParameters();
            parameters.Add("navigationMode", Prism.Navigation.NavigationMode.New);
            // Null if no tab was shown at attach, so only OnNavigatedTo runs then. Both calls pass
            // NavigationMode.New.
            if (_currentPage != null)
                Prism.Common.PageUtilities.OnNavigatedFrom(_currentPage, parameters);
            Prism.Common.PageUtilities.OnNavigatedTo(currentPage, parameters);

            // Kept so that the next switch sends OnNavigatedFrom to this page.
            _currentPage = currentPage;
        }
    }
}
