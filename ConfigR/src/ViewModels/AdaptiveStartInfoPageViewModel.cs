/*
 * Backs an informational page whose only action is going back one step in navigation. BackCommand
 * uses the base CanNavigate flag, so repeated taps during the pop are ignored, and it restores the
 * flag in finally.
 */
using ConfigR.Common.Util;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class AdaptiveStartInfoPageViewModel : BaseViewModel
    {
        #region Constructors
        public AdaptiveStartInfoPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            BackCommand = new Command(ExecuteBackCommand);
        }

        #endregion
        #region Binding Properties

        public ICommand BackCommand { get; set; }

        #endregion
        #region Commands
        private async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Failures from GoBackAsync are logged rather than rethrown, because an async
                    // void command handler has no caller to receive them.
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteBackCommand), typeof(AdaptiveStartInfoPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
