/*
 * Drives a QR scanning page: a scan result is returned to the previous page as a "qr_code"
 * navigation parameter, and the back, refocus and torch buttons map to commands. All four handlers
 * share the CanNavigate flag and return at once while it is false, so a second tap or scan is
 * ignored while one is running. Refocus and torch work is done by delegates assigned from outside
 * the view model, and torch availability is read once in Initialize.
 */
using System;
using Prism.Services.Dialogs;
using Newtonsoft.Json;
using System.Windows.Input;
using Xamarin.Forms;
using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Plugin.Popups;
using Prism.Services;
using Prism.Unity;
using Rg.Plugins.Popup.Extensions;
using MobileControls.Common.Utils;
using static ConfigR.Common.Constants.Constants;
using ConfigR.Common;

namespace ConfigR.ViewModels
{
    public class ScanQRCodePageViewModel : BaseViewModel
    {
        public ScanQRCodePageViewModel(INavigationService navigationService)
        : base(navigationService)
        {
            BackCommand = new Command(ExecuteBackCommand);
            RefocusCommand = new Command(ExecuteRefocusCommand);
            ToggleTorchCommand = new Command(ExecuteToggleTorchCommand);
        }

        /// <summary>
        /// Invoked by the refocus command when set; if it is null, the command still logs the
        /// button press.
        /// </summary>
        public Action RefocusScanningAction { get; set; }

        public Action ToggleTorchAction { get; set; }

        private ICommand _scanCommand;
        /// <summary>
        /// Created on first access and cached, so bindings see the same instance;
        /// CanExecuteScanCommand always returns true, which leaves CanNavigate as the only guard.
        /// </summary>
        public ICommand ScanCommand
            => _scanCommand ?? (_scanCommand = new Command<ZXing.Result>(ExecuteScanCommand, CanExecuteScanCommand));

        public ICommand BackCommand { get; set; }

        public ICommand RefocusCommand { get; set; }

        public ICommand ToggleTorchCommand { get; set; }

        private bool _hasTorch;
        public bool HasTorch
        {
            get => _hasTorch;
            set => SetProperty(ref _hasTorch, value);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                // If the device service is missing or throws, the exception is logged and HasTorch
                // keeps its default of false.
                HasTorch = DependencyService.Get<Common.DependancyService.IDeviceConfiguration>()
                    .HasTorch();
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
        }

        private bool CanExecuteScanCommand(ZXing.Result obj)
        {
            return true;
        }

        /// <summary>
        /// Guarded by CanNavigate, so several results delivered in quick succession request only
        /// one back navigation.
        /// </summary>
        private async void ExecuteScanCommand(ZXing.Result obj)
        {
            if (!CanNavigate)
                return;

            CanNavigate = false;
            var result = await NavigationService.GoBackAsync(new NavigationParameters() { { "qr_code", obj.Text } });
            // On success CanNavigate stays false, so later scans on this page do nothing; it is
            // restored only when navigation fails, so another scan can try again.
            if (!result.Success)
                CanNavigate = true;
        }

        private async void ExecuteBackCommand(object obj)
        {
            if (!CanNavigate)
                return;

            CanNavigate = false;
            try
            {
                await NavigationService.GoBackAsync();
            }
            finally
            {
                // Unlike the scan path, the flag is always restored here, even if GoBackAsync
                // throws.
                CanNavigate = true;
            }
        }

        private void ExecuteRefocusCommand(object obj)
        {
            if (!CanNavigate)
                return;

            CanNavigate = false;
            try
            {
                try
                {
                    RefocusScanningAction?.Invoke();
                    Logger.LogEvent("User has pressed refocus button.");
                }
                catch (Exception e)
                {
                    // A throwing delegate skips the press log; the exception is logged and
                    // swallowed, and the outer finally still resets CanNavigate.
                    Logger.LogException(e);
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private void ExecuteToggleTorchCommand(object obj)
        {
            if (!CanNavigate)
                return;

            CanNavigate = false;
            try
            {
                try
                {
                    ToggleTorchAction?.Invoke();
                    Logger.LogEvent("User has pressed torch button.");
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
}
