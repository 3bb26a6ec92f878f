/*
 * Shows one product fault handed over by the previous page and offers several ways to leave it.
 * The user can go back, go back with a request to refresh the error status, open a diagnostic
 * report read over Bluetooth from the connected appliance, or open one of two support sites in the
 * system browser. Of the connection events from the BLE base class, only the unrecoverable loss
 * does anything here: it leaves the page. Every command clears the shared CanNavigate flag while
 * it runs and restores it in finally, so a second tap is ignored until the first has finished.
 */
using ConfigR.Common.Constants;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Models;
using MobileControls.Model.ControlModels;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using ConfigR.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class ErrorDetailsPageViewModel : BaseViewModelWithBLE
    {
        private int _listHeight;
        private ProductFault _productFault;

        public ErrorDetailsPageViewModel(INavigationService navigationService, BLEService bleService, DialogMessages dialogMessages) : base(navigationService, dialogMessages, bleService)
        {
            BackCommand = new Command(ExecuteBackCommand);
            BackAndRefreshErrorCommand = new Command(ExecuteBackAndRefreshErrorCommand);
            DiagnosticReportCommand = new Command(ExecuteDiagnosticReportCommand);            
            LaunchUkSupportPageCommand = new Command(ExecuteLaunchUkSupportPageCommand);
            LaunchGermanSupportPageCommand = new Command(ExecuteLaunchGermanSupportPageCommand);
        }

        public ICommand BackCommand { get; set; }

        public ICommand LaunchUkSupportPageCommand { get; set; }

        public ICommand LaunchGermanSupportPageCommand { get; set; }

        public ICommand BackAndRefreshErrorCommand { get; set; }

        public ICommand DiagnosticReportCommand { get; set; }

        public ProductFault ProductFault
        {
            get { return _productFault; }
            set { SetProperty(ref _productFault, value); }
        }

        public int ListHeight
        {
            get
            {
                return _listHeight;
            }
            set
            {
                SetProperty(ref _listHeight, value);
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // The fault is set only when the caller passed it; otherwise ProductFault keeps
                // its previous value, which is null on a fresh page.
                if (parameters.ContainsKey("productFault"))
                {
                    ProductFault = parameters.GetValue<ProductFault>("productFault");
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Initialize", typeof(ErrorDetailsPageViewModel).ToString());
            }
        }

        public override Task DeviceConnected()
        {
            // Connecting and a temporary loss need no reaction on this page, so both handlers
            // return an already completed task.
            return Task.FromResult(true);
        }

        public override Task DeviceConnectionLost()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The relative path "../" pops this page off the Prism navigation stack.
        /// </summary>
        public async override Task DeviceConnectionLostAndNotRepairable()
        {
            //if the device connection is not able to be regained then navigate back to the home page
            await NavigationService.NavigateAsync(@"../");
        }

        private async void ExecuteDiagnosticReportCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                
                try
                {
                    // Reading diagnostics needs a live Bluetooth link to this appliance. Without
                    // one, an OK-only dialog says the option is unavailable and the method
                    // returns, and finally still re-enables navigation.
                    if (!_bleService.IsDeviceConnected(Appliance.ApplianceId))
                    {
                        var commonDialogConfig = new CommonDialogConfig(Resx.LanguageResources.OptionUnavailable, Resx.LanguageResources.OptionUnavailableDetail, "", "ExecuteDiagnosticReportCommand");

                        var buttons = new List<DialogButton>();
                        buttons.Add(new DialogButton() { ButtonText = Resx.LanguageResources.OKUppercase });

                        commonDialogConfig.Buttons = buttons;

                        NavigationParameters commonDialogParam = new NavigationParameters()
                        {
                            { "commonDialogConfig", commonDialogConfig }
                        };

                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);

                        return;
                    }
                    
                    // A loading overlay with no background mask stays up through both the
                    // Bluetooth read and the navigation to the report. Only the parameters flagged
                    // IsDiagnosticParam in the appliance's model list are read, so the report
                    // holds that subset and not every Bluetooth parameter.
                    using (_dialogs.Loading(Resx.LanguageResources.ReadingPleaseWait, null, null, true, Acr.UserDialogs.MaskType.None))
                    {                      
                        //get parameters defined in the json file filter by key name
                        var paramReport = await _bleService.ReadBluetoothParameters(Appliance.ProductModelBluetoothParams.Where(x => x.IsDiagnosticParam == true).Select(x => x).ToList());

                        NavigationParameters param = new NavigationParameters
                        {
                            { "diagnosticParameters", paramReport.BluetoothParameters },
                            { "appliance", Appliance }
                        };

                        // The report page receives the values read from the device together with
                        // the appliance they came from.
                        await NavigationService.NavigateAsync("DiagnosticReportPage", param);
                    }
                }
                catch (Exception ex)
                {
                    // A failed read or navigation is only logged, and the user stays on this page.
                    Logger.LogException(ex, "ExecuteDiagnosticReportCommand", typeof(ErrorDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteBackCommand", typeof(ErrorDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteBackAndRefreshErrorCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The flag travels back with the navigation so the previous page can read it
                    // when it reappears.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "refreshErrorStatus", true },
                    };

                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteBackAndRefreshErrorCommand", typeof(ErrorDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the UK support site in the system browser and logs any exception thrown while
        /// starting the launch.
        /// </summary>
        private void ExecuteLaunchUkSupportPageCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        // The launch is not awaited, so the flag is cleared and restored within
                        // this synchronous call.
                        Browser.OpenAsync(new Uri("https://www.heatingvendor.example/support"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "ExecuteLaunchUkSupportPageCommand", typeof(ErrorDetailsPageViewModel).ToString());
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
                
        }

        /// <summary>
        /// Follows the same pattern as the UK command but opens the German contact page.
        /// </summary>
        private void ExecuteLaunchGermanSupportPageCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        Browser.OpenAsync(new Uri("https://eu.heatingvendor.example/content/contact"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "ExecuteLaunchGermanSupportPageCommand", typeof(ErrorDetailsPageViewModel).ToString());
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
