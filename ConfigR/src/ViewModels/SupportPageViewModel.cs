/*
 * Drives a support screen for one appliance. It shows whether the device reports a fault and the
 * firmware version, noting any available update. Its buttons open help web pages, an error-details
 * page, a diagnostic report or a firmware-update dialog. UpdateDisplay is the central refresh:
 * Initialize calls it, the DeviceConnected and DeviceConnectionLost overrides call it, and
 * OnNavigatedTo calls it when returning with "refreshErrorStatus". Wall controllers never show
 * diagnostics or faults; other appliances have their fault read over Bluetooth only while
 * connected, and the code is mapped to an entry of the injected ProductFaults catalogue. Every
 * command checks and clears the base CanNavigate flag, so taps during a running action are
 * ignored.
 */
using Acr.UserDialogs;
using MobileControls.Common.Constants;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using ConfigR.Common.Constants;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using ConfigR.Services;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ConfigR.ViewModels
{
    public class SupportPageViewModel : BaseViewModelWithBLE
    {
        #region - Constructors -
        /// <summary>
        /// The injected ProductFaults catalogue is kept for CheckForError, which maps device fault
        /// codes to displayable faults and falls back to its unknown fault.
        /// </summary>
        public SupportPageViewModel(INavigationService navigationService, DialogMessages dialogMessages, BLEService bleService, ProductFaults productFaults) : base(navigationService, dialogMessages, bleService)
        {
            _productFaults = productFaults;
            BackCommand = new Command(ExecuteBackCommand);
            ErrorDetailsCommand = new Command(ExecuteErrorDetailsCommand);
            DiagnosticReportCommand = new Command(ExecuteDiagnosticReportCommand);
            DocumentLinkCommand = new Command(ExecuteDocumentLinkCommand);
            LaunchUkSupportPageCommand = new Command(ExecuteLaunchUkSupportPageCommand);
            LaunchGermanSupportPageCommand = new Command(ExecuteLaunchGermanSupportPageCommand);
            LaunchProductDocumentationCommand = new Command(ExecuteLaunchProductDocumentationCommand);
            NewFirmwareCommand = new Command(ExecuteNewFirmwareCommand);
        }
        #endregion

        #region - Interface -

        public ICommand BackCommand { get; set; }
        public ICommand ErrorDetailsCommand { get; set; }
        public ICommand DiagnosticReportCommand { get; set; }
        public ICommand DocumentLinkCommand { get; set; }
        public ICommand LaunchUkSupportPageCommand { get; set; }
        public ICommand LaunchGermanSupportPageCommand { get; set; }
        public ICommand LaunchProductDocumentationCommand { get; set; }
        public ICommand NewFirmwareCommand { get; set; }
        #endregion

        #region - Bindable Properties -
        /// <summary>
        /// Null when no fault is known, for wall controllers, or while disconnected; set to the
        /// catalogue's unknown fault when reading the status throws.
        /// </summary>
        public ProductFault ProductFault
        {
            get
            {
                return _productFault;
            }
            set
            {
                SetProperty(ref _productFault, value);
            }
        }
        /// <summary>
        /// True only when a catalogue fault was matched or the status read failed; an unrecognised
        /// fault code leaves it false.
        /// </summary>
        public bool ProductHasError
        {
            get
            {
                return _productHasError;
            }
            set
            {
                SetProperty(ref _productHasError, value);
            }
        }

        /// <summary>
        /// Snapshot of the connection taken in UpdateDisplay; the diagnostic command uses it to
        /// choose between offering a connection and reading parameters.
        /// </summary>
        public bool IsCurrentlyConnectedOverBLE
        {
            get
            {
                return _isCurrentlyConnectedOverBLE;
            }
            set
            {
                SetProperty(ref _isCurrentlyConnectedOverBLE, value);
            }
        }

        /// <summary>
        /// False only for wall controllers; every other appliance sets it true on each refresh.
        /// </summary>
        public bool ShowDiagnostics
        {
            get
            {
                return _showDiagnostics;
            }
            set
            {
                SetProperty(ref _showDiagnostics, value);
            }
        }

        /// <summary>
        /// Holds the current version alone, or the current version, the localised "update
        /// available" text and the latest version joined without separators.
        /// </summary>
        public string FirmwareText
        {
            get
            {
                return _firmwareText;
            }
            set
            {
                SetProperty(ref _firmwareText, value);
            }
        }
        #endregion

        #region - Overrides -
        /// <summary>
        /// The base is initialised first; the appliance is then taken from the parameters, since
        /// UpdateDisplay and all commands dereference Appliance.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey("appliance"))
                {
                    Appliance = parameters.GetValue<Appliance>("appliance");
                }
                // Errors from the refresh are logged by UpdateDisplay itself; this catch covers
                // parameter reading.
                await UpdateDisplay();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Initialize", typeof(SupportPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Only a return carrying "refreshErrorStatus" triggers a new fault read; other arrivals
        /// leave the display as it was.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);
                if (parameters.ContainsKey("refreshErrorStatus"))
                {
                    // The loading overlay covers both the fixed one-second pause and the Bluetooth
                    // read, and is removed when the using block ends.
                    using (_dialogs.Loading(LanguageResources.ReadingPleaseWait, null, null, true, MaskType.Gradient))
                    {
                        await Task.Delay(1000);
                        await UpdateDisplay();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(SupportPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Refreshes so the connection flag and fault reflect the new link state.
        /// </summary>
        public async override Task DeviceConnected()
        {
            await UpdateDisplay();
        }

        public async override Task DeviceConnectionLost()
        {
            await UpdateDisplay();
        }

        /// <summary>
        /// Leaves this page with a relative "../" navigation, which pops it from the stack.
        /// </summary>
        public async override Task DeviceConnectionLostAndNotRepairable()
        {
            await NavigationService.NavigateAsync("../");
        }
        #endregion

        #region - Methods -

        /// <summary>
        /// Sets the visibility, connection and fault properties first, then the firmware text,
        /// which is computed the same way for every appliance type.
        /// </summary>
        private async Task UpdateDisplay()
        {
            try
            {
                if (Appliance.IsWallController)
                {
                    ProductHasError = false;
                    ProductFault = null;
                    ShowDiagnostics = false;
                }
                else
                {
                    ShowDiagnostics = true;
                    // Queried by appliance id each time, so the flag follows the Bluetooth service
                    // rather than any cached state.
                    IsCurrentlyConnectedOverBLE = _bleService.IsDeviceConnected(Appliance.ApplianceId);
                    // don't show the product fault by default
                    if (IsCurrentlyConnectedOverBLE)
                    {
                        await CheckForError();
                    }
                    else
                    {
                        // Clears any earlier fault so a disconnected device does not keep showing
                        // a stale error.
                        ProductHasError = false;
                        ProductFault = null;
                    }
                }

                string currentFirmware = Appliance.FirmwareVersion;
                // For example, version "2.1" with HasNewFirmware true and latest "2.3" yields
                // "2.1" + UpdateAvailable + "2.3"; without an update it is just "2.1".
                FirmwareText = Appliance.FirmwareDetails.HasNewFirmware ? $"{currentFirmware}{LanguageResources.UpdateAvailable}{Appliance.LatestBluetoothFirmware.Version}" : currentFirmware;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; properties already set in this pass keep
                // their values.
                Logger.LogException(ex, "UpdateDisplay", typeof(SupportPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Asks the device for its current error status and translates the result into ProductFault
        /// and ProductHasError.
        /// </summary>
        private async Task CheckForError()
        {
            try 
            {
                // get the most recent error
                ErrorStatusParameter errorStatus = await _bleService.CheckErrorStatus(Appliance);
                // A null status or the no-error code counts as no fault.
                if (errorStatus != null && errorStatus.FaultCode != EFaultCodeIds.FAULT_CODE_NO_ERROR)
                {
                    // Looks up the code by Id; a code missing from the catalogue yields null and
                    // therefore no displayed error.
                    ProductFault = _productFaults.AllProductFaults.FirstOrDefault(x => x.Id == errorStatus.FaultCode);
                    ProductHasError = ProductFault != null;
                }
                else
                {
                    ProductHasError = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CheckForError", typeof(SupportPageViewModel).ToString());
                // A failed read is shown as the catalogue's unknown fault rather than as no error.
                ProductFault = _productFaults.Fault_Unknown;
                ProductHasError = true;
            }
        }

        /// <summary>
        /// Opens the appliance's own help address when one is set, otherwise a fixed products page;
        /// the Uri constructor rejects malformed text, which lands in the inner catch.
        /// </summary>
        private void ExecuteDocumentLinkCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // try load the product website
                    try
                    {
                        if (!string.IsNullOrEmpty(Appliance.ProductHelpUrl))
                        {
                            Browser.OpenAsync(new Uri(Appliance.ProductHelpUrl));
                        }
                        else
                        {
                            Browser.OpenAsync(new Uri("https://www.brisaro.co.uk/products"));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "ExecuteDocumentLinkCommand", typeof(SupportPageViewModel).ToString());
                    }
                }
                finally
                {
                    // The flag is restored as soon as the browser call has been issued.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes back with "updateDisplay" true so the previous page refreshes its display.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "updateDisplay", true }
                    };
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteBackCommand", typeof(SupportPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the error-details page with the current fault and appliance; with no fault the tap
        /// does nothing.
        /// </summary>
        private async void ExecuteErrorDetailsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (ProductFault != null)
                    {
                        var param = new NavigationParameters
                        {
                            { "productFault", ProductFault },
                            { "appliance", Appliance }
                        };
                        await NavigationService.NavigateAsync("ErrorDetailsPage", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteErrorDetailsCommand", typeof(SupportPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// When disconnected, shows a dialog offering Cancel or Connect instead of a report; when
        /// connected, reads the diagnostic parameters and opens the report page.
        /// </summary>
        private async void ExecuteDiagnosticReportCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (!IsCurrentlyConnectedOverBLE)
                    {
                        CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.OptionUnavailable, LanguageResources.OptionUnavailableDetail, "", "ExecuteDiagnosticReportCommand")
                        {
                            Buttons = new List<DialogButton>
                            {
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.Cancel
                                },
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.Connect,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#0098D6"),
                                    ButtonAction = async () =>
                                    {
                                        // Starts a normal Bluetooth connection from the dialog's
                                        // Connect button; this command does not wait for it.
                                        await InitiateConnectionOverBLE(EConnectToApplianceMode.Normal, false);
                                    }
                                }
                            }
                        };

                        // The dialog page receives its whole configuration, including the button
                        // actions, through this single parameter.
                        INavigationParameters commonDialogParam = new NavigationParameters()
                        {
                            { "commonDialogConfig", commonDialogConfig }
                        };

                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                    }
                    else
                    {
                        // The overlay stays up through the read and the navigation, and is
                        // disposed afterwards.
                        using (_dialogs.Loading(LanguageResources.ReadingPleaseWait, null, null, true, MaskType.Gradient))
                        {
                            // Only parameters of the product model flagged IsDiagnosticParam are
                            // read from the device.
                            ReadWriteBluetoothParamsResult result = await _bleService.ReadBluetoothParameters(Appliance.ProductModelBluetoothParams.Where(x => x.IsDiagnosticParam).Select(x => x).ToList());

                            var param = new NavigationParameters
                            {
                                { "diagnosticParameters", result.BluetoothParameters },
                                { "appliance", Appliance }
                            };

                            await NavigationService.NavigateAsync("DiagnosticReportPage", param);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteDiagnosticReportCommand", typeof(SupportPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }

        }

        /// <summary>
        /// Opens a fixed product documentation page; CanNavigate only guards the call itself.
        /// </summary>
        private void ExecuteLaunchProductDocumentationCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Browser.OpenAsync(new Uri("https://www.brisaro.co.uk/products"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteLaunchProductDocumentationCommand", typeof(SupportPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens a fixed support page.
        /// </summary>
        private void ExecuteLaunchUkSupportPageCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Browser.OpenAsync(new Uri("https://www.brisaro.co.uk/support"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteLaunchUkSupportPageCommand", typeof(SupportPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens a fixed support page for German-speaking users.
        /// </summary>
        private void ExecuteLaunchGermanSupportPageCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Browser.OpenAsync(new Uri("https://www.brisaro.eu/content/kontakt-0"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteLaunchGermanSupportPageCommand", typeof(SupportPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the firmware update dialog for this appliance; when HasNewFirmware is false the
        /// tap is ignored and the flag is never cleared.
        /// </summary>
        private async void ExecuteNewFirmwareCommand(object obj)
        {
            if (CanNavigate)
            {
                if (Appliance.FirmwareDetails.HasNewFirmware)
                {
                    try
                    {
                        CanNavigate = false;

                        var param = new NavigationParameters()
                        {
                            { "appliance", Appliance }
                        };
                        await NavigationService.NavigateAsync("DialogUpdateFirmware", param);
                    }
                    catch (Exception ex)
                    {
                        // Logs with the runtime type name, unlike the other handlers.
                        Logger.LogException(ex, "ExecuteNewFirmwareCommand", this.GetType().Name);
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                }
            }
        }

        #endregion

        #region - Internal variables -
        /// <summary>
        /// Catalogue of known faults, set once in the constructor.
        /// </summary>
        private readonly ProductFaults _productFaults;
        private string _firmwareText;
        private bool _isCurrentlyConnectedOverBLE;
        private ProductFault _productFault;
        private bool _productHasError;
        private bool _showDiagnostics;
        #endregion
    }
}
