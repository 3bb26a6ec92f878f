/*
 * View model for the loading page; it adds no members of its own and only hands the navigation
 * service to BaseViewModel.
 */
using Prism.Navigation;
using Xamarin.Forms;
using ConfigR.Common.Constants;
using ConfigR.Common;
using Newtonsoft.Json;
using Syncfusion.SfPullToRefresh.XForms;
using Rg.Plugins.Popup.Services;
using Prism.Plugin.Popups;
using MobileControls.Common.Constants;
using MobileControls.Common.Helpers;
using MobileControls.Common.Utils;

namespace ConfigR.ViewModels
{
    public class LoadingPageViewModel : BaseViewModel
    {
        public LoadingPageViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
