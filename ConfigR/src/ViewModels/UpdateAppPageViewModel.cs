using System;
using System.Windows.Input;
using ConfigR.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// The forced-update page: its only action opens this app's page in the store.
    /// </summary>
    public class UpdateAppPageViewModel : BaseViewModel
    {
        public UpdateAppPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonCommand = new Command(ExecuteButtonCommand);
        }

        public ICommand ButtonCommand { get; set; }

        /// <summary>
        /// No CanNavigate guard here, so each tap opens the store again. Failures are only logged,
        /// since nothing else observes this async void handler.
        /// </summary>
        private async void ExecuteButtonCommand(object obj)
        {
            try
            {
                await DependencyService.Get<IOpenAppStoreHelper>().Launch();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteButtonCommand), typeof(UpdateAppPageViewModel).ToString());
            }
        }
    }
}
