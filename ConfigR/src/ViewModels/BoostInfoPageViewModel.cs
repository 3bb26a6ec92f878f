/*
 * Exposes a bindable back command that pops the current page through the Prism navigation service,
 * using the CanNavigate flag so only one back navigation runs at a time, and logging failures
 * instead of rethrowing them.
 */
using Prism.Navigation;
using System.Windows.Input;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class BoostInfoPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationService"></param>
        public BoostInfoPageViewModel(INavigationService navigationService) : base(navigationService) 
        {
            BackCommand = new Command(ExecuteBackCommand);
        }

        /// <summary>
        /// Navigation back to the previous page
        /// </summary>
        public ICommand BackCommand { get; set; }

        private async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                // Cleared before the await so repeated taps during navigation are ignored.
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (System.Exception ex) 
                {
                    MobileControls.Common.Utils.Logger.LogException(ex, "ExecuteBackCommand", typeof(BoostInfoPageViewModel).ToString());
                }
                finally 
                {
                    // Restored in finally so a failed navigation cannot leave the command
                    // disabled.
                    CanNavigate = true;
                }
            }
        }
    }
}
