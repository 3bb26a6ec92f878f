/*
 * Exposes a back command for a product-mode info page; running it navigates back through the
 * injected navigation service, using the base class's CanNavigate flag so only one back navigation
 * runs at a time.
 */
using MobileControls.Common.Utils;
using Prism.Navigation;
using Syncfusion.XForms.Buttons;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class ProductModeInfoPageViewModel : BaseViewModel
    {
        public ProductModeInfoPageViewModel(INavigationService navigationService)
          : base(navigationService)
        {
            BackCommand = new Command(ExecuteBackCommand);
        }

        public ICommand BackCommand { get; set; }

        private async void ExecuteBackCommand(object obj)
        {
            // Taps that arrive while a back navigation is still awaited find CanNavigate false and
            // are ignored.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception er)
                {
                    // Failures are logged, not rethrown, because an exception escaping this async
                    // void handler would reach no caller.
                    Logger.LogException(
                        er,
                        "ExecuteBackCommand",
                        typeof(ProductModeInfoPageViewModel).ToString());
                }
                finally
                {
                    // Reset in finally so the command works again after success or failure.
                    CanNavigate = true;
                }
            }
        }
    }
}
