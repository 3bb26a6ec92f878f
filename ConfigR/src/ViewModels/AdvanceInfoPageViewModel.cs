/*
 * Provides a page view model whose only behaviour is a back command. The command is guarded by the
 * CanNavigate flag from BaseViewModel, pops the page through the navigation service, logs any
 * failure and re-enables navigation afterwards.
 */
namespace ConfigR.ViewModels {
    using ConfigR.Model;
    using ConfigR.Resx;
    using ConfigR.Common.Constants;
    using MobileControls.Common.Constants;
    using MobileControls.Common.Utils;
    using MobileControls.Common.Utils.Data;
    using MobileControls.Models;
    using MobileControls.Model;
    using MobileControls.Model.Network;
    using Prism.Commands;
    using Prism.Navigation;
    using Prism.Services;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Xamarin.Essentials;
    using Xamarin.Forms.Internals;
    using Acr.UserDialogs;

    public class AdvanceInfoPageViewModel : BaseViewModel {
        public AdvanceInfoPageViewModel(INavigationService navigationService) : base(navigationService) {
            this.BackCommand = new Command(ExecuteBackCommand);
        }

        public ICommand BackCommand { get; set; }

        private async void ExecuteBackCommand(object obj) {
            if (this.CanNavigate) {
                // Clearing the flag before the await means extra taps are ignored while a back
                // navigation is still running.
                this.CanNavigate = false;
                try {
                    await this.NavigationService.GoBackAsync();
                }
                catch (Exception ex) {
                    Logger.LogException(ex, nameof(ExecuteBackCommand), typeof(AdvanceInfoPageViewModel).ToString());
                }
                finally {
                    // This is restored in finally so that a failed navigation does not leave the
                    // back command disabled for good.
                    this.CanNavigate = true;
                }
                
            }
        }

    }
}
