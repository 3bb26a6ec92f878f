/*
 * Adds nothing to its base view model beyond passing on the navigation service.
 */
using Prism.Navigation;

namespace ConfigR.ViewModels
{
    public class MainTabbedPageViewModel : BaseViewModel
    {
        public MainTabbedPageViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
