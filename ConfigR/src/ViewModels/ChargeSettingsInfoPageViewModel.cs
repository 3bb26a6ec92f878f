#region USING DIRECTIVES

using ConfigR.Common.Constants;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

#endregion USING DIRECTIVES

namespace ConfigR.ViewModels
{
    public class ChargeSettingsInfoPageViewModel : BaseViewModel
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Page has no state of its own; the only behaviour is returning to the previous page.
        /// </summary>
        public ChargeSettingsInfoPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            BackCommand = new Command(ExecuteBackCommand);
        }

        #endregion CONSTRUCTORS

        #region PROPERTIES

        public ICommand BackCommand { get; set; }

        #endregion PROPERTIES

        #region METHODS

        #region ExecuteBackCommand Method

        /// <summary>
        /// Invokes the command on going back to the Charge Settings page
        /// </summary>
        /// <param name="obj">The object that was received by going back</param>
        private async void ExecuteBackCommand(object obj)
        {
            // Only one back navigation runs at a time, so repeated taps while the pop is pending
            // are ignored instead of popping several pages.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    //Navigates back to the Charge Settings page
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    //Logs the encountered error
                    Logger.LogException(ex, nameof(ExecuteBackCommand), typeof(ChargeSettingsInfoPageViewModel).ToString(), "", AppUtils.GetCurrentSourceFilePath(), AppUtils.GetCurrentLineNumber());
                }
                finally
                {
                    // Re-enabled in finally so a failed navigation does not leave the back button
                    // dead for the rest of the page's life.
                    CanNavigate = true;
                }
            }
        }

        #endregion ExecuteBackCommand Method

        #endregion METHODS
    }
}
