/*
 * Drives a Bluetooth over-the-air firmware update of one appliance as a chain of asynchronous
 * steps: download the release files, enable OTA mode, rescan and pair, enter the bootloader,
 * stream each file's rows one notification at a time, exit the bootloader, and repeat for the next
 * unprocessed file. The field _firmwareUpdateStage is the shared state that tells the adapter
 * handlers and the command characteristic handler what each event means, so each step sets it
 * before triggering the event it expects. A 15-second inactivity timer is re-armed around awaited
 * replies. Failures flow through UpdateFailed, which exits the bootloader first when needed, into
 * StopUpdateWithResult, which resets state, records history and shows a dialog. Navigation to the
 * connection page and back through OnNavigatedTo is used both to start the update when not
 * connected and to finalise it after the last file.
 */
namespace ConfigR.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using ConfigR.Common.Constants;
    using ConfigR.Common.Util;
    using ConfigR.Interfaces;
    using ConfigR.Model;
    using ConfigR.Model.BluetoothParameters;
    using ConfigR.Resx;
    using ConfigR.Services;
    using MobileControls.Common.Utils;
    using MobileControls.Models;
    using Plugin.BLE;
    using Plugin.BLE.Abstractions.Contracts;
    using Plugin.BLE.Abstractions.EventArgs;
    using Prism.Navigation;
    using Prism.Navigation.Xaml;
    using Prism.Services;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Forms;

    /// <summary>
    /// View model for the update firmware page. Handles starting application and stack firmware updates
    /// to the appliance. The firmware files are downloaded from the location of the appliance's latest
    /// firmware and sent to the appliance row by row while it is in its bootloader. A stack (bootloader)
    /// file is only sent when its version differs from the stack version reported by the appliance.
    /// </summary>
    public class DialogUpdateFirmwareViewModel : BaseViewModelWithBLE
    {
        private readonly IAPIService _apiService;
        /// <summary>
        /// Set before the first await in BleAdapter_DeviceDiscovered, so advertisements that arrive
        /// while scanning stops and pairing runs are ignored; StartScanningAndBonding clears it for
        /// each new scan.
        /// </summary>
        private bool _alreadyFound;
        /// <summary>
        /// Found by a fixed UUID in EnterBootloaderAndBegin; its notifications drive
        /// CommandCharacteristic_ValueUpdated. Its handler is detached when the device is
        /// rediscovered after a file finishes, on bootloader exit and on stop.
        /// </summary>
        private ICharacteristic _commandCharacteristic;
        /// <summary>
        /// File whose rows are being sent. It stays referenced after being marked processed, which
        /// is how the discovery and disconnect handlers learn the type of the file that just
        /// finished. StopUpdateWithResult sets it to null.
        /// </summary>
        private OtaReleaseConfigItem _currentlyProcessingFile;
        /// <summary>
        /// Index into _currentlyProcessingFile.Rows of the row awaiting acknowledgement; it
        /// advances only when the device confirms a row, is reset to 0 by BeginFirmwareUpdate and
        /// can move forward or back on a resync.
        /// </summary>
        private int _currentRow;
        private string _finishingFWVersion;
        /// <summary>
        /// Current step of the update; the discovery, disconnect and notification handlers each
        /// branch on it, and StopUpdateWithResult always leaves it at Connect.
        /// </summary>
        private EFirmwareUpdateStep _firmwareUpdateStage;
        private bool _isUpdating;
        private EFirmwareUpdateState _pageState;
        /// <summary>
        /// Taken from the appliance's firmware details in Initialize and passed unchanged to every
        /// PairWithDevice call.
        /// </summary>
        private PairingType _pairingType;
        private bool _showCancel;
        private bool _showNavigation;
        private bool _showRefreshing;
        private bool _showVersions;
        private FirmwareStage _stage;
        private string _startingFWVersion;
        private string _status;
        private string _status1;
        private string _statusMessage;
        /// <summary>
        /// Denominator of the "file X of Y" progress text; starts at the downloaded file count and
        /// drops by one when a stack file is skipped because its version already matches.
        /// </summary>
        private int _totalFilesToProcess;
        /// <summary>
        /// True once SendRow has run past the last row of the current file; reset per file in
        /// BeginFirmwareUpdate. It tells the disconnect and exit handlers whether a bootloader exit
        /// is the normal end of a file or the result of a failure.
        /// </summary>
        private bool allRowsSent;
        /// <summary>
        /// Counts rescans made in the fallback branch of BleAdapter_DeviceDiscovered; the check
        /// against 3 comes before the increment, so values 0 to 3 allow four such rescans.
        /// </summary>
        private int finalConnectionCount;
        /// <summary>
        /// Each notification stops it; SendRow, BeginFirmwareUpdate and a failure-driven bootloader
        /// exit start it again.
        /// </summary>
        private DeviceTimer inactivityTimer;
        /// <summary>
        /// True from a successful bootloader-entry confirmation until the exit confirmation or a
        /// stop; while it is true UpdateFailed sends an exit command instead of stopping at once.
        /// </summary>
        private bool inBootloader;
        /// <summary>
        /// One-based number of the file being sent, shown as X in the progress text; incremented
        /// after each file and reset to 1 on stop.
        /// </summary>
        private int _currentFileCount = 1;
        private List<OtaReleaseConfigItem> _firmwareFilesToProcess = new List<OtaReleaseConfigItem>();
        /// <summary>
        /// Reconnection attempts after a recoverable pairing error; allows three retries and is
        /// reset on successful pairing, on a non-recoverable error and at the start of each update.
        /// </summary>
        private int _retryCount = 0;

        /// <summary>
        /// One history record reused for every attempt on this page: Initialize fills the appliance
        /// and file fields, StartUpdate refreshes DateStarted, and AddFirmwareUpdateHistory
        /// completes and sends it.
        /// </summary>
        private AddFirmwareUpdateHistoryRequest updateHistoryRequest = new AddFirmwareUpdateHistoryRequest();

        public DialogUpdateFirmwareViewModel(
            INavigationService navigationService,
            DialogMessages dialogMessages,
            IAPIService apiService,
            BLEService bleService)
            : base(navigationService, dialogMessages, bleService)
        {
            this._apiService = apiService;
            this.BackCommand = new Command(this.ExecuteBackCommand);
            this.StartUpdateCommand = new Command(this.ExecuteStartUpdateCommand);
            // Wires the 15-second inactivity window to ExecuteInactivityTimeout, which fails the
            // update when no device reply stops the timer in time.
            this.inactivityTimer = new DeviceTimer(this.ExecuteInactivityTimeout, TimeSpan.FromSeconds(15), false, false);
        }

        public System.Windows.Input.ICommand BackCommand { get; set; }

        public System.Windows.Input.ICommand StartUpdateCommand { get; set; }

        /// <summary>
        /// The four visibility flags and Stage are not set on their own; SetupDisplay copies them
        /// together from the FirmwareStage for a page state.
        /// </summary>
        public bool ShowVersions
        {
            get { return this._showVersions; }
            set { this.SetProperty(ref this._showVersions, value); }
        }

        public bool ShowRefreshing
        {
            get { return this._showRefreshing; }
            set { this.SetProperty(ref this._showRefreshing, value); }
        }

        public bool ShowCancel
        {
            get { return this._showCancel; }
            set { this.SetProperty(ref this._showCancel, value); }
        }

        public bool ShowNavigation
        {
            get { return this._showNavigation; }
            set { this.SetProperty(ref this._showNavigation, value); }
        }

        public string Status
        {
            get { return this._status; }
            set { this.SetProperty(ref this._status, value); }
        }

        public string Status1
        {
            get { return this._status1; }
            set { this.SetProperty(ref this._status1, value); }
        }

        public FirmwareStage Stage
        {
            get
            {
                return this._stage;
            }

            set
            {
                this.SetProperty(ref this._stage, value);
            }
        }

        /// <summary>
        /// Carries the user-facing progress text through download, connection, row sending and
        /// clean-up.
        /// </summary>
        public string StatusMessage
        {
            get { return this._statusMessage; }
            set { this.SetProperty(ref this._statusMessage, value); }
        }

        public bool IsUpdating
        {
            get { return this._isUpdating; }
            set { this.SetProperty(ref this._isUpdating, value); }
        }

        public string StartingFWVersion
        {
            get { return this._startingFWVersion; }
            set { this.SetProperty(ref this._startingFWVersion, value); }
        }

        /// <summary>
        /// Filled by FinaliseUpdate from the version the device reports after the update; the cloud
        /// record, the local cache and the history record all use it.
        /// </summary>
        public string FinishingFWVersion
        {
            get { return this._finishingFWVersion; }
            set { this.SetProperty(ref this._finishingFWVersion, value); }
        }

        /// <summary>
        /// Takes the appliance from the navigation parameters, shows the Ready layout and prepares
        /// the history record.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("appliance"))
                {
                    this.Appliance = parameters["appliance"] as Appliance;

                    this._pairingType = this.Appliance.FirmwareDetails.PairingType;

                    this._pageState = EFirmwareUpdateState.Ready;
                    this.SetupDisplay(this._pageState);
                }

                // These assignments run whether or not an appliance was passed, using whatever
                // Appliance holds; any exception is logged and swallowed, so setup never throws.
                // The file name is the last path segment of the release location, so "a/b/fw.zip"
                // gives "fw.zip".
                updateHistoryRequest.ApplianceId = this.Appliance.ApplianceId;
                updateHistoryRequest.StartingFirmwareVersion = string.IsNullOrEmpty(this.Appliance.FirmwareVersion) ? "Unknown" : this.Appliance.FirmwareVersion;
                updateHistoryRequest.FirmwareFileName = System.IO.Path.GetFileName(this.Appliance.LatestBluetoothFirmware.Location);
                updateHistoryRequest.DateStarted = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Re-entry point from the connection page. The keys read under paramsToPassOn are the ones
        /// Connect sets: firmwareUpdate continues the update and firmwareUpdateComplete runs the
        /// final clean-up.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("paramsToPassOn"))
                {
                    var paramsToPassOn = (INavigationParameters)parameters["paramsToPassOn"];

                    if (paramsToPassOn.ContainsKey("firmwareUpdate"))
                    {
                        if ((bool)paramsToPassOn["firmwareUpdate"])
                        {
                            // Storage heaters go straight to writing OTA enable, which then
                            // rescans on its own; other appliances are scanned and paired first,
                            // and BleAdapter_DeviceDiscovered then chooses between OTA enable and
                            // bootloader entry.
                            if (this.Appliance.IsStorageHeater)
                            {
                                await this.WriteOtaEnable();
                            }
                            else
                            {
                                await this.StartScanningAndBonding();
                            }
                        }
                    }

                    if (paramsToPassOn.ContainsKey("firmwareUpdateComplete"))
                    {
                        if ((bool)paramsToPassOn["firmwareUpdateComplete"])
                        {
                            this.StatusMessage = LanguageResources.CleaningUp;
                            await this.FinaliseUpdate();
                        }
                    }
                }

                // A cancel confirmation resets the layout to Ready and records a UserCancelled
                // history entry without touching the Bluetooth connection.
                if (parameters.ContainsKey("cancel"))
                {
                    Logger.LogEvent($"User has confirmed they want to cancel the update. Appliance ID {this.Appliance?.ApplianceId}");
                    this._pageState = EFirmwareUpdateState.Ready;
                    this.SetupDisplay(this._pageState);

                    this.AddFirmwareUpdateHistory(EFirmwareUpdateResult.UserCancelled);
                }
            }
            catch (Exception ex)
            {
                // Any failure in these steps, including one thrown by FinaliseUpdate, ends the
                // update with the ConnectionFailed dialog.
                Logger.LogException(ex);
                await this.StopUpdateWithResult(EFirmwareUpdateResult.ConnectionFailed);
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Detaches every adapter and characteristic handler so Bluetooth events no longer
            // reach this page after it is left.
            this.ClearEventHandlers();
        }

        /// <summary>
        /// Reads only the software version parameter and returns its UIVersion. If the result holds
        /// no SwVersionParameter, swVersion is null and the property access throws, which reaches
        /// the catch in OnNavigatedTo through FinaliseUpdate.
        /// </summary>
        public async Task<string> ReadFwVersion()
        {
            Logger.LogEvent($"Appliance connected. Reading software version. ApplianceId: {this.Appliance?.ApplianceId}");

            var readBluetoothParamsResult = await this._bleService.ReadBluetoothParameters(
                new List<BluetoothParameter>()
                {
                    new SwVersionParameter(),
                });

            var swVersion = readBluetoothParamsResult.BluetoothParameters.OfType<SwVersionParameter>().FirstOrDefault();

            Logger.LogEvent($"SW Version: {swVersion.UIVersion}. ApplianceId: {this.Appliance?.ApplianceId}");

            return swVersion.UIVersion;
        }

        /// <summary>
        /// The base connection hooks complete at once and do nothing; this page follows connection
        /// changes through the adapter events it subscribes to itself.
        /// </summary>
        public override Task DeviceConnected()
        {
            return Task.FromResult(1);
        }

        public override Task DeviceConnectionLostAndNotRepairable()
        {
            return Task.FromResult(1);
        }

        public override Task DeviceConnectionLost()
        {
            return Task.FromResult(1);
        }

        private async void ExecuteBackCommand(object obj)
        {
            // CanNavigate stops repeated taps from starting overlapping navigations; the finally
            // block restores it even when GoBackAsync throws.
            if (this.CanNavigate)
            {
                this.CanNavigate = false;

                try
                {
                    Logger.LogEvent($"User has tapped the back button - going back. Appliance ID {this.Appliance?.ApplianceId}");
                    await this.NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    this.CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Navigates to the success page with the product image, falling back to a fixed image name
        /// when the appliance has none, and passes loadFromCache on to that page.
        /// </summary>
        private async Task ProceedToSuccess()
        {
            INavigationParameters param =
                        new NavigationParameters
                        {
                            { "subtitle", LanguageResources.AllDone },
                            { "body", string.Format(LanguageResources.AllDoneDescription3, "\n\n") },
                            { "image", this.Appliance?.ProductImage ?? "gr_productname" },
                            { "buttonText", LanguageResources.OKUppercase },
                            {
                                "paramsToPassOn", new NavigationParameters
                                {
                                    { "loadFromCache", true },
                                }
                            },
                        };

            // The relative path goes back two levels when ProductDetailsPage is in the current
            // navigation path and one level otherwise, so the success page lands relative to where
            // this dialog was opened from.
            string successPath = NavigationService.GetNavigationUriPath().Contains("ProductDetailsPage") ? "../../SuccessPage" : "../SuccessPage";
            await this.NavigationService.NavigateAsync(successPath, param);
        }

        private void SetupDisplay(EFirmwareUpdateState state)
        {
            // FirmwareDetails maps a page state to a FirmwareStage; every visibility flag and the
            // Stage come from it.
            var stage = this.Appliance.FirmwareDetails.GetStageForMode(state);

            this.ShowCancel = stage.ShowCancel;
            this.ShowVersions = stage.ShowVersions;
            this.ShowNavigation = stage.ShowNavigation;
            this.ShowRefreshing = stage.ShowRefreshing;
            this.Stage = stage;
        }

        /// <summary>
        /// Hands connection work to AddProductBLEPage with a flag that OnNavigatedTo later reads:
        /// finalise true sends firmwareUpdateComplete, false sends firmwareUpdate. It is async
        /// void, so callers cannot await it and exceptions are only logged here.
        /// </summary>
        private async void Connect(bool finalise = false)
        {
            // Stopping the timer first keeps a pending timeout from failing the update while the
            // connection page is open.
            this.inactivityTimer.Stop();
            try
            {
                INavigationParameters param =
                        new NavigationParameters
                        {
                            { "appliance", this.Appliance },
                        };

                if (finalise)
                {
                    param.Add("paramsToPassOn", new NavigationParameters
                                                {
                                                    { "firmwareUpdateComplete", true },
                                                });
                }
                else
                {
                    param.Add("paramsToPassOn", new NavigationParameters
                                                {
                                                    { "firmwareUpdate", true },
                                                });
                }

                await this.NavigationService.NavigateAsync($"AddProductBLEPage", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private async void ExecuteStartUpdateCommand(object obj)
        {
            await this.StartUpdate();
        }

        /// <summary>
        /// Entry point for each attempt, from the start button and from every Try Again button. It
        /// downloads the release, then writes OTA enable when already connected, or connects either
        /// through the connection page or, with showConnectingScreenIfNotConnected false, by
        /// scanning in place; Try Again passes false so a retry stays on this page.
        /// </summary>
        private async Task StartUpdate(bool showConnectingScreenIfNotConnected = true)
        {
            // CanNavigate blocks a second start while one is running; this finally block and
            // StartScanningAndBonding's own finally set it back.
            if (this.CanNavigate)
            {
                this.CanNavigate = false;
                try
                {
                    // Each attempt begins with a fresh retry budget and a new start time for the
                    // history record.
                    this._retryCount = 0;
                    updateHistoryRequest.DateStarted = DateTime.UtcNow;
                    Logger.LogEvent("User has tapped the start update button.  ApplianceId: " + this.Appliance.ApplianceId);
                    this.SetupDisplay(EFirmwareUpdateState.Inprogress);
                    var downloadedFirmwareFile = await this.DownloadAndProcessFirmwareFile();
                    if (downloadedFirmwareFile)
                    {
                        // When connected, OTA enable is written on the current link; a failure
                        // there ends as ConnectionFailed.
                        if (this._bleService.IsDeviceConnected(this.Appliance.ApplianceId))
                        {
                            try
                            {
                                Logger.LogEvent($"Writing OTA enable characteristic.  ApplianceId: {this.Appliance.ApplianceId}");
                                await this.WriteOtaEnable();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogEvent("Exception in ExecuteStartUpdateCommand " + this.Appliance.ApplianceId + ". Ex:" + ex.Message);
                                Logger.LogException(ex);
                                await this.StopUpdateWithResult(EFirmwareUpdateResult.ConnectionFailed);
                            }
                        }
                        else
                        {
                            Logger.LogEvent("Appliance is not connected, trying to connect first.  ApplianceId: " + this.Appliance.ApplianceId);
                            if (showConnectingScreenIfNotConnected)
                            {
                                this.Connect();
                            }
                            else
                            {
                                await this.StartScanningAndBonding();
                            }
                        }
                    }
                    else
                    {
                        Logger.LogEvent("Could not process firmware file.  Stopping update.  ApplianceId: " + this.Appliance.ApplianceId);
                        // An empty download ends with the ErrorProcessingFile dialog, and so does
                        // any exception thrown elsewhere in this block.
                        await this.StopUpdateWithResult(EFirmwareUpdateResult.ErrorProcessingFile);
                    }
                }
                catch (Exception ex)
                {
                    await this.StopUpdateWithResult(EFirmwareUpdateResult.ErrorProcessingFile);
                    Logger.LogException(ex);
                }
                finally
                {
                    this.CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Downloads the release named by the appliance's latest firmware location. Only when at
        /// least one file comes back are the list and total replaced and true returned; otherwise
        /// the previous list stays and false is returned.
        /// </summary>
        private async Task<bool> DownloadAndProcessFirmwareFile()
        {
            this.IsUpdating = true;
            this.StatusMessage = LanguageResources.DownloadingFirmware;

            // find files in the zip
            string url = this.Appliance.LatestBluetoothFirmware.Location;
            Logger.LogEvent($"Trying to download firmware file.  ApplianceId: {this.Appliance.ApplianceId}.  File: {url}");
            var downloadedFiles = await this._apiService.GetFirmwareFiles(url);

            if (downloadedFiles.Any())
            {
                Logger.LogEvent($"Firmware file contains {downloadedFiles.Count} files.  ApplianceId: {this.Appliance.ApplianceId}.  File: {url}");
                this._firmwareFilesToProcess = downloadedFiles;
                this._totalFilesToProcess = this._firmwareFilesToProcess.Count;
                return true;
            }
            else
            {
                Logger.LogEvent($"Firmware file does not contain any files.  ApplianceId: {this.Appliance.ApplianceId}.  File: {url}");
                return false;
            }
        }

        /// <summary>
        /// Picks the unprocessed file with the lowest SeqId, or null when all are processed. With a
        /// Stack file at SeqId 1 and an Application file at SeqId 2, the stack file is current
        /// until it is marked processed, then the application file.
        /// </summary>
        private OtaReleaseConfigItem GetCurrentFile()
        {
            return this._firmwareFilesToProcess.OrderBy(a => a.SeqId).FirstOrDefault(a => a.IsProcessed == false);
        }

        /// <summary>
        /// Starts a fresh scan for the appliance under either its normal or OTA Bluetooth name.
        /// Discovery and scan timeout go to the two handlers attached here. The disconnect handlers
        /// are detached so that drops during the scan are not treated as update failures;
        /// BeginFirmwareUpdate attaches them again.
        /// </summary>
        private async Task StartScanningAndBonding()
        {
            try
            {
                this.inactivityTimer.Stop();
                this._alreadyFound = false;
                this.IsUpdating = true;

                await Task.Delay(300);

                Logger.LogEvent($"Starting scan.  Looking for Appliance. Appliance ID {this.Appliance?.ApplianceId}  BLE Name: {this.Appliance.BleIdentifier}");

                // Removing each handler before adding it keeps exactly one subscription per event
                // however many times this method runs.
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= this.Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= this.Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= this.BleAdapter_DeviceDiscovered;
                CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed -= this.BLEAdapter_ScanTimeoutElapsed;
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered += this.BleAdapter_DeviceDiscovered;
                CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed += this.BLEAdapter_ScanTimeoutElapsed;

                // In the ExitBootloader step the current file is already marked processed, so
                // GetCurrentFile returns the next file; only a next Application file changes the
                // message there.
                if (this._firmwareUpdateStage == EFirmwareUpdateStep.ExitBootloader)
                {
                    if (this.GetCurrentFile()?.FirmwareType == eFirmwareType.Application)
                    {
                        this.StatusMessage = "Reconnecting to appliance...";
                    }
                }
                else
                {
                    this.StatusMessage = LanguageResources.InitializingConnection;
                }

                await this._bleService.StartScanning(10000, true);
            }
            catch (BluetoothNotSwitchedOnException)
            {
                // Bluetooth being switched off gets its own result; any other scan error ends as
                // BLEStartScanError.
                Logger.LogEvent($"BLE is not turned on.  Looking for Appliance. Appliance ID {this.Appliance?.ApplianceId}  BLE Name: {this.Appliance.BleIdentifier}");
                await this.StopUpdateWithResult(EFirmwareUpdateResult.BLEIsNotTurnedOn);
                return;
            }
            catch (Exception ex)
            {
                Logger.LogEvent($"Exception on StartScanningAndBonding. {ex.Message}. Appliance ID {this.Appliance?.ApplianceId}  Looking for Appliance. BLE Name: {this.Appliance.BleIdentifier}");
                Logger.LogException(ex);
                await this.StopUpdateWithResult(EFirmwareUpdateResult.BLEStartScanError);
                return;
            }
            finally
            {
                this.CanNavigate = true;
            }
        }

        /// <summary>
        /// Runs after the connection page reconnects with firmwareUpdateComplete. It waits a
        /// second, checks the link and writes the clock, reads the new version, stores it on the
        /// appliance, in the cloud and in the cache, then shows success and disconnects. Exceptions
        /// propagate to OnNavigatedTo and become ConnectionFailed.
        /// </summary>
        private async Task FinaliseUpdate()
        {
            await Task.Delay(1000);
            await this._bleService.ReadCharacteristicToTestConnectionAndWriteRealTimeClock();
            this.FinishingFWVersion = await this.ReadFwVersion();
            this.Appliance.FirmwareVersion = this.FinishingFWVersion;
            await this.UpdateFirmwareVersionInCloudAndCacheIfNeeded();
            Logger.LogEvent($"Firmware update complete. Applinace updated to v{this.FinishingFWVersion}.  ApplianceId: {this.Appliance.ApplianceId}");
            // Success keeps the file list as it is and navigates to the success page; the device
            // is disconnected only afterwards.
            await this.StopUpdateWithResult(EFirmwareUpdateResult.Succeeded);

            if (this._bleService.IsDeviceConnected(this.Appliance.ApplianceId))
            {
                await this._bleService.DisconnectFromDevice();
            }
        }

        /// <summary>
        /// Reacts to the first advertisement whose trimmed name matches the appliance's normal or
        /// OTA name. After pairing, in the ExitBootloader step the type of the file just sent
        /// chooses a full OTA enable cycle, direct bootloader entry or another scan; in other steps
        /// the OTA name or the OTAEnabled step leads to bootloader entry and anything else first
        /// needs OTA enable.
        /// </summary>
        private async void BleAdapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            try
            {
                if (e?.Device?.Name != null &&
                    !this._alreadyFound &&
                    (e.Device.Name?.Trim() == this.Appliance.BleIdentifier ||
                    e.Device.Name?.Trim() == this.Appliance.FirmwareDetails.GetOTABleIdentifier()))
                {
                    this._alreadyFound = true;
                    bool isBootloaderBleName = false;

                    // Scanning stops before pairing; the OTA-name check uses the same
                    // advertisement.
                    await this._bleService.StopScanning();
                    isBootloaderBleName = e.Device.Name?.Trim() == this.Appliance.FirmwareDetails.GetOTABleIdentifier();
                    await Task.Delay(1000);
                    Logger.LogEvent($"Stop scanning for devices - device found: {e?.Device?.Name} Appliance ID {this.Appliance?.ApplianceId}");

                    var paired = await this._bleService.PairWithDevice(e.Device, this.Appliance, this._pairingType);
                    if (paired)
                    {
                        this._retryCount = 0;
                        // _currentlyProcessingFile here is the file that was just marked
                        // processed, not the next one to send.
                        if (this._firmwareUpdateStage == EFirmwareUpdateStep.ExitBootloader)
                        {
                            // if effecting bootloader, need to start entire update process again.  App might fail to get 108 READ if we don't disconnect.
                            if (this._currentlyProcessingFile.FirmwareType == eFirmwareType.ACC || this._currentlyProcessingFile.FirmwareType == eFirmwareType.Application)
                            {
                                // The handler is detached from the characteristic of the previous
                                // connection so it no longer feeds this page.
                                if (this._commandCharacteristic != null)
                                {
                                    this._commandCharacteristic.ValueUpdated -= this.CommandCharacteristic_ValueUpdated;
                                }

                                // After an ACC or Application file the whole cycle restarts from
                                // OTA enable, using the mode of the next file.
                                await this.WriteOtaEnable();
                            }
                            else if (this._currentlyProcessingFile.FirmwareType == eFirmwareType.Stack)
                            {
                                if (this._commandCharacteristic != null)
                                {
                                    this._commandCharacteristic.ValueUpdated -= this.CommandCharacteristic_ValueUpdated;
                                }

                                // After a Stack file, bootloader entry for the next file follows
                                // directly, without another OTA enable.
                                await this.EnterBootloaderAndBegin();
                            }
                            else
                            {
                                // Reached only for file types other than ACC, Application and
                                // Stack: it rescans while finalConnectionCount is at most 3 and
                                // the device advertised its OTA name; otherwise the handler ends
                                // here.
                                if ((this.finalConnectionCount <= 3 && e.Device.Name?.Trim() == this.Appliance.FirmwareDetails.GetOTABleIdentifier()) || this._currentlyProcessingFile.FirmwareType == eFirmwareType.Stack)
                                {
                                    Logger.LogEvent("Entered here for some reason about to scan again " + this.Appliance.FirmwareDetails.GetOTABleIdentifier() + " Appliance ID " + this.Appliance?.ApplianceId);
                                    this.finalConnectionCount++;
                                    await this.StartScanningAndBonding();
                                }
                            }
                        }
                        else
                        {
                            // The OTA name means the appliance has restarted into its OTA mode;
                            // the OTAEnabled step means this page already wrote OTA enable and is
                            // waiting for that restart.
                            if (isBootloaderBleName || this._firmwareUpdateStage == EFirmwareUpdateStep.OTAEnabled)
                            {
                                await this.EnterBootloaderAndBegin();
                            }
                            else
                            {
                                // WriteOtaEnable rescans afterwards, so the next discovery arrives
                                // in the OTAEnabled step.
                                await this.WriteOtaEnable();
                            }
                        }
                    }
                    else
                    {
                        // A failed pairing goes to the catch below; its message is not one of the
                        // retried errors, so it ends as ConnectionFailed.
                        throw new Exception("Could not pair with device.");
                    }
                }
            }
            catch (Exception ex)
            {
                // MTU Timeout can return empty characteristics.  This will fix it.
                if ((ex is RefreshServicesException || ex is MtuTimeoutException || ex.Message.Contains("disconnected while")) && this._retryCount < 3)
                {
                    // RefreshServicesException, MtuTimeoutException and any message containing
                    // "disconnected while" trigger a rescan. The check comes before the increment,
                    // so retries run at counts 0, 1 and 2, and a fourth such error ends the update
                    // as ConnectionFailed.
                    Logger.LogEvent($"Device disconnected while trying to connect - attempt {this._retryCount} of {3}. Appliance ID {this.Appliance?.ApplianceId}. Ex message received: {ex.Message}");
                    this._retryCount++;
                    await this.StartScanningAndBonding();
                }
                else
                {
                    this._retryCount = 0;
                    Logger.LogEvent($"Exception in BleAdapter_DeviceDiscovered {e?.Device?.Name}. Appliance ID {this.Appliance?.ApplianceId} Ex:{ex.Message}");
                    Logger.LogException(ex, e?.Device?.Name);
                    await this.StopUpdateWithResult(EFirmwareUpdateResult.ConnectionFailed);
                }
            }
        }

        /// <summary>
        /// Marks the EnterBootloader step, finds the command characteristic on the connected device
        /// and begins the bootloader sequence. A missing characteristic throws, and the discovery
        /// handler reports that as ConnectionFailed.
        /// </summary>
        private async Task EnterBootloaderAndBegin()
        {
            // The step must be set before anything can trigger a notification or disconnect,
            // because both handlers branch on it.
            this._firmwareUpdateStage = EFirmwareUpdateStep.EnterBootloader;

            this._commandCharacteristic = this._bleService.GetConnectedDevice().Characteristics.FirstOrDefault(x => x.Id == new Guid("00060001-F8CE-11E4-ABF4-0002A5D5C51C"));

            if (this._commandCharacteristic == null)
            {
                throw new Exception("Command characteristic not discovered");
            }

            Logger.LogEvent("Beginning firmware update.  ApplianceId: " + this.Appliance?.ApplianceId + ".  Current firmware version: " + this.Appliance?.FirmwareVersion + ".  New firmware version: " + this.Appliance?.FirmwareDetails?.NewFirmwareVersion);

            // give the appliance time before sending the command
            await Task.Delay(1000);
            await this.BeginFirmwareUpdate();
        }

        /// <summary>
        /// Writes the OTA enable parameter with the mode of the next file to send, marks the
        /// OTAEnabled step and rescans, since the appliance restarts and has to be found again. A
        /// parameter that fails to write raises CharacteristicFailedWriteException listing the
        /// failed ids as "ParamId:x".
        /// </summary>
        private async Task WriteOtaEnable()
        {
            var mode = this.GetCurrentFile().Mode;

            await Task.Delay(1000);

            var writeresult = await this._bleService.WriteBluetoothParameters(
                new List<BluetoothParameter>()
                {
                    new OtaEnableParameter()
                    {
                        Mode = mode,
                    },
                });

            if (writeresult.FailedParams.Count > 0)
            {
                var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
            }

            Logger.LogEvent("OTA enabled. Dropping connection to rediscover: " + this.Appliance?.ApplianceId);
            // Set so that the next discovery of the appliance leads to bootloader entry rather
            // than another OTA enable.
            this._firmwareUpdateStage = EFirmwareUpdateStep.OTAEnabled;

            // need to pause to let the device restart properly
            await Task.Delay(3000);

            // start scan and bond and expect appliance to have OTA enabled.
            await this.StartScanningAndBonding();
        }

        /// <summary>
        /// Handles loss of this appliance's connection according to the step. During bootloader
        /// entry or row writing it fails the update. In ExitBootloader a drop is expected: with all
        /// files done it finalises through the connection page, with files left it waits for the
        /// reboot and rescans, and after a failure-triggered exit it does nothing. Other steps are
        /// only logged.
        /// </summary>
        private async void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            try
            {
                if (e.Device.Name == this.Appliance?.BleIdentifier || e.Device.Name == this.Appliance.FirmwareDetails.GetOTABleIdentifier())
                {
                    switch (this._firmwareUpdateStage)
                    {
                        case EFirmwareUpdateStep.WriteLines:
                        case EFirmwareUpdateStep.EnterBootloader:
                            Logger.LogEvent($"Device connection lost. Failing update. Stage: {this._firmwareUpdateStage}. ApplianceId: {this.Appliance?.ApplianceId}");
                            // UpdateFailed either sends a bootloader exit, when inBootloader is
                            // set, or stops directly with BLEConnectionLost.
                            await this.UpdateFailed(EFirmwareUpdateResult.BLEConnectionLost);
                            break;
                        case EFirmwareUpdateStep.ExitBootloader:

                            // this is expected as device drops bleService after writing last row and ending.
                            if (this.allRowsSent && this._firmwareFilesToProcess.Count(a => !a.IsProcessed) == 0)
                            {
                                // Connect is async void and navigates, so it is posted to the main
                                // thread from this Bluetooth event.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.Connect(true);
                                });
                            }
                            else
                            {
                                if (this.allRowsSent)
                                {
                                    // applications are longer to reboot, so wait a bit.
                                    if (this._currentlyProcessingFile.FirmwareType == eFirmwareType.Application)
                                    {
                                        // Waits 10 seconds after an Application file and 4 seconds
                                        // after any other type before searching for the device
                                        // again to send the next file.
                                        await Task.Delay(10000);
                                    }
                                    else
                                    {
                                        await Task.Delay(4000);
                                    }

                                    await this.StartScanningAndBonding();
                                }
                            }

                            break;
                        default:
                            Logger.LogEvent($"Device connection lost. Ignoring. Stage: {this._firmwareUpdateStage}. ApplianceId: {this.Appliance?.ApplianceId}");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Starts one file: resets row state, attaches the disconnect handlers, enables command
        /// characteristic notifications, arms the timer and sends the enter-bootloader command. The
        /// reply arrives as a notification handled under the EnterBootloader step.
        /// </summary>
        private async Task BeginFirmwareUpdate()
        {
            try
            {
                this.allRowsSent = false;
                this._currentRow = 0;

                // The same remove-then-add pattern as in StartScanningAndBonding keeps one
                // subscription per event.
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= this.Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= this.Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected += this.Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost += this.Adapter_DeviceDisconnected;

                Logger.LogEvent("Enabling notifications on characterisitic to check update progress.  ApplianceId: " + this.Appliance.ApplianceId);
                // Notifications are switched on before the bootloader command so its confirmation
                // cannot be missed.
                this._commandCharacteristic.ValueUpdated -= this.CommandCharacteristic_ValueUpdated;
                this._commandCharacteristic.ValueUpdated += this.CommandCharacteristic_ValueUpdated;
                await this._commandCharacteristic.StartUpdatesAsync();

                // If no confirmation arrives within the 15-second window, the timeout fails the
                // update.
                this.inactivityTimer.Start();

                Logger.LogEvent("Entering bootloader.  ApplianceId: " + this.Appliance.ApplianceId);
                var result = await this._bleService.EnterBootloader();
            }
            catch (Exception ex)
            {
                // Any failure in this sequence ends through UpdateFailed as
                // CouldNotEnterBootloader.
                Logger.LogEvent("Exception in BeginFirmwareUpdate.  ApplianceId: " + this.Appliance?.ApplianceId + ". Ex:" + ex.Message);
                Logger.LogException(ex);
                await this.UpdateFailed(EFirmwareUpdateResult.CouldNotEnterBootloader);
            }
        }

        /// <summary>
        /// State machine for command characteristic replies; byte 1 of each value is the result
        /// code. Every reply stops the timer, and the next command sent starts it again.
        /// </summary>
        private async void CommandCharacteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            try
            {
                this.inactivityTimer.Stop();
                var updatedValue = e.Characteristic.Value;
                switch (this._firmwareUpdateStage)
                {
                    case EFirmwareUpdateStep.EnterBootloader:

                        // update_confirm
                        if (updatedValue[1] == 0)
                        {
                            // With code 0 the device has entered the bootloader and reports its
                            // stack version and chip ID in the same value.
                            var stackFile = this.GetCurrentFile();

                            if (stackFile.FirmwareType == eFirmwareType.Stack)
                            {
                                Logger.LogEvent("Firmware zip contains stack (bootloader) file - checking version... ApplianceId: " + this.Appliance?.ApplianceId);

                                // The stack version is built with byte 11 as major and byte 10 as
                                // minor and compared with the file's version string. Byte 11 = 1
                                // and byte 10 = 3 give 1.3, which equals a file version "1.3", so
                                // the stack file is skipped; it does not equal "1.3.0", whose
                                // build part 0 differs from the unset build of a two-part version.
                                Version currentStackVersion = new Version(updatedValue[11], updatedValue[10]);
                                Version firmwareStackVersion = new Version(stackFile.Version);
                                if (currentStackVersion != firmwareStackVersion)
                                {
                                    Logger.LogEvent($"Current Stack version {currentStackVersion}.  New Stack version: {firmwareStackVersion}. Stack needs updated. ApplianceId: {this.Appliance?.ApplianceId}");
                                    this._currentlyProcessingFile = this.GetCurrentFile();
                                }
                                else
                                {
                                    Logger.LogEvent($"Current Stack version {currentStackVersion}.  is up to date - no need to process. ApplianceId: {this.Appliance?.ApplianceId}");
                                    // A skipped stack file counts as processed and leaves the
                                    // total, so "file X of Y" counts only files that are actually
                                    // sent.
                                    stackFile.IsProcessed = true;
                                    this._totalFilesToProcess--;
                                }
                            }

                            // The file is re-read either way, so it is the stack file when that
                            // needs updating and otherwise the next file in order.
                            this._currentlyProcessingFile = this.GetCurrentFile();

                            this.inBootloader = true;
                            Logger.LogEvent("Entered bootloader. ApplianceId: " + this.Appliance?.ApplianceId + ".");

                            // Bytes 4 to 7 are compared in reverse order with the file's ChipId: a
                            // value whose bytes 4 to 7 are 0x11 0x22 0x33 0x44 matches a ChipId of
                            // 0x44 0x33 0x22 0x11.
                            if (ByteArrayHelper.AreArraysEqual(this._currentlyProcessingFile.ChipId, new byte[] { updatedValue[7], updatedValue[6], updatedValue[5], updatedValue[4] }))
                            {
                                Logger.LogEvent($"Chip ID's match. Chip ID expected: {BitConverter.ToString(this._currentlyProcessingFile.ChipId)}. File: {this._currentlyProcessingFile.FileName}. Starting to send rows. ApplianceId: {this.Appliance?.ApplianceId}.");
                                // The step is set before the first row so its acknowledgement is
                                // read under WriteLines.
                                this._firmwareUpdateStage = EFirmwareUpdateStep.WriteLines;
                                await this.SendRow();
                            }
                            else
                            {
                                Logger.LogEvent($"Chip ID's DO NOT match. Chip ID expected: {BitConverter.ToString(this._currentlyProcessingFile.ChipId)}. File: {this._currentlyProcessingFile.FileName}. Appliance chipId: {BitConverter.ToString(new byte[] { updatedValue[7], updatedValue[6], updatedValue[5], updatedValue[4] })}. Exiting update.  ApplianceId: {this.Appliance?.ApplianceId}.");

                                await Task.Delay(1000);
                                // inBootloader is already true here, so UpdateFailed first sends a
                                // bootloader exit; the exit notification then ends the update as
                                // FirmwareUpdateFailed, since no rows were sent.
                                await this.UpdateFailed(EFirmwareUpdateResult.ChipIdsDoNotMatch);
                            }
                        }
                        else
                        {
                            Logger.LogEvent($"Could not enter bootloader: Result code: {updatedValue[1]}. Exiting update. ApplianceId: {this.Appliance?.ApplianceId}.");
                            await this.UpdateFailed(EFirmwareUpdateResult.CouldNotEnterBootloader);
                        }

                        break;

                    case EFirmwareUpdateStep.WriteLines:

                        // row_ok or freespace_ok - write next row.
                        if (updatedValue[1] == 0 || updatedValue[1] == 3)
                        {
                            // Codes 0 and 3 acknowledge the row at _currentRow. The index advances
                            // only when that row's HalfState is false; SendRow then writes
                            // whatever row the index points to, or exits the bootloader once past
                            // the end.
                            var rowJustProcessed = this._currentlyProcessingFile.Rows[this._currentRow];
                            if (!rowJustProcessed.HalfState)
                            {
                                // a half state row stays current - the other half block still has to be sent
                                this._currentRow++;
                            }

                            await this.SendRow();
                        }
                        else if (updatedValue[1] == 2)
                        {
                            // Code 2 ends the update as RowWriteFailed, which goes through a
                            // bootloader exit first because inBootloader is set.
                            Logger.LogEvent($"Could not write row: Result code: 2.  {BitConverter.ToString(updatedValue)}. Exiting update. File: {this._currentlyProcessingFile.FileName}. ApplianceId: {this.Appliance?.ApplianceId}.");

                            await this.UpdateFailed(EFirmwareUpdateResult.RowWriteFailed);
                        }
                        else if (updatedValue[1] == 10) // row_resync
                        {
                            // Code 10 asks for a resync: the device reports where its received
                            // sequence stops, and the index is moved to the row after it.
                            Logger.LogEvent($"Resync message received. Row:{this._currentRow}. {BitConverter.ToString(updatedValue)}. File: {this._currentlyProcessingFile.FileName}. ApplianceId: {this.Appliance?.ApplianceId}.");

                            ushort lastRowInSequence = 0;
                            ushort lastReceivedRow = 0;
                            ushort firstRow = 0;
                            ushort lastRow = 0;
                            ushort secondlastRow = 0;
                            // The two values are read only when byte 4 is the character '5'; both
                            // are little-endian, so bytes 5 and 6 of 0x10 and 0x01 give 16 + 1 ×
                            // 256 = 272. Otherwise both stay 0.
                            if (updatedValue[4] == '5')
                            {
                                lastRowInSequence = (ushort)(updatedValue[5] + (updatedValue[6] * 256));
                                lastReceivedRow = (ushort)(updatedValue[7] + (updatedValue[8] * 256));
                            }

                            // get values
                            firstRow = (ushort)(this._currentlyProcessingFile.Rows[0].FullRowBytes[0] * 512);
                            // Row numbers come from the first three bytes of a row as b0 × 512 +
                            // b1 × 256 + b2, for the first, last and second-last rows; bytes 0x00
                            // 0x01 0x10 give 0 + 256 + 16 = 272. The second-last lookup needs at
                            // least two rows; with fewer the index throws and the general catch
                            // fails the update as Unknown.
                            firstRow += (ushort)(this._currentlyProcessingFile.Rows[0].FullRowBytes[1] * 256);
                            firstRow += (this._currentlyProcessingFile.Rows[0].FullRowBytes[2]);

                            lastRow = (ushort)(this._currentlyProcessingFile.Rows[this._currentlyProcessingFile.Rows.Count - 1].FullRowBytes[0] * 512);
                            lastRow += (ushort)(this._currentlyProcessingFile.Rows[this._currentlyProcessingFile.Rows.Count - 1].FullRowBytes[1] * 256);
                            lastRow += (this._currentlyProcessingFile.Rows[this._currentlyProcessingFile.Rows.Count - 1].FullRowBytes[2]);

                            secondlastRow = (ushort)(this._currentlyProcessingFile.Rows[this._currentlyProcessingFile.Rows.Count - 2].FullRowBytes[0] * 512);
                            secondlastRow += (ushort)(this._currentlyProcessingFile.Rows[this._currentlyProcessingFile.Rows.Count - 2].FullRowBytes[1] * 256);
                            secondlastRow += (this._currentlyProcessingFile.Rows[this._currentlyProcessingFile.Rows.Count - 2].FullRowBytes[2]);

                            // When the device's last received row is the file's last row and its
                            // sequence ends at the second-last, every row has arrived; the index
                            // moves one further, and if it was on the last row SendRow is now past
                            // the end and exits the bootloader.
                            if (lastReceivedRow == lastRow && lastRowInSequence == secondlastRow)
                            {
                                // all rows have been sent - we just need to end the update
                                // re-sync can sometimes try to restart - ignore this.
                                this._currentRow++;
                                Logger.LogEvent("Last received row was last row - ignoring and continuing. File: " + this._currentlyProcessingFile.FileName + ". ApplianceId: " + this.Appliance?.ApplianceId + ".");
                                await this.SendRow();
                                return;
                            }

                            // check that the resync location is in range
                            if (lastRowInSequence >= firstRow)
                            {
                                // Resending starts just after the last row in sequence: with
                                // firstRow 256 and lastRowInSequence 272 the index becomes 272 −
                                // 256 + 1 = 17.
                                this._currentRow = (lastRowInSequence - firstRow) + 1;

                                Logger.LogEvent($"Restarting update at row position: {this._currentRow}. File: {this._currentlyProcessingFile.FileName}. ApplianceId: {this.Appliance?.ApplianceId}.");
                                await this.SendRow();
                            }
                            else
                            {
                                // A sequence end before the file's first row cannot be mapped to
                                // an index, so the update ends as ErrorResyncing.
                                Logger.LogEvent($"Error resyncing. Could not determine where to resync from.  Last row received: {lastReceivedRow}. File: {this._currentlyProcessingFile.FileName}. Last row in sequence: {lastRowInSequence}.  Current row: { this._currentRow}.  ApplianceId: {this.Appliance?.ApplianceId}.");

                                // something went wrong.  Abort update
                                await this.UpdateFailed(EFirmwareUpdateResult.ErrorResyncing);
                            }
                        }

                        break;

                    case EFirmwareUpdateStep.ExitBootloader:
                        // Reply to an exit command, sent either after the last row by SendRow or
                        // by UpdateFailed.
                        Logger.LogEvent("Exit bootloader notification Appliance ID " + this.Appliance?.ApplianceId);
                        this.inactivityTimer.Stop();
                        // Notifications are detached here, so the next file has to attach them
                        // again in BeginFirmwareUpdate.
                        this._commandCharacteristic.ValueUpdated -= this.CommandCharacteristic_ValueUpdated;
                        if (updatedValue[1] == 0)
                        {
                            this.inBootloader = false;

                            // allRowsSent separates a normal end of file from an exit made by
                            // UpdateFailed, which is reported as FirmwareUpdateFailed. With files
                            // still left nothing more happens here; the disconnect that follows
                            // drives the rescan for the next file.
                            if (this.allRowsSent)
                            {
                                Logger.LogEvent("Update completed - exited bootloader. ApplianceId: " + this.Appliance.ApplianceId);
                                if (this.allRowsSent && _firmwareFilesToProcess.Count(a => !a.IsProcessed) == 0)
                                {
                                    // Clearing the handlers before Connect(true) also removes the
                                    // disconnect handler, so the disconnect that follows the exit
                                    // does not call Connect(true) a second time.
                                    this.ClearEventHandlers();
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        this.Connect(true);
                                    });
                                }
                            }
                            else
                            {
                                await this.UpdateFailed(EFirmwareUpdateResult.FirmwareUpdateFailed);
                            }
                        }
                        else
                        {
                            await Task.Delay(1000);
                            // A non-zero exit code waits a second and ends as
                            // CouldNotExitBootloader; because the step is already ExitBootloader,
                            // UpdateFailed stops straight away instead of sending another exit.
                            await this.UpdateFailed(EFirmwareUpdateResult.CouldNotExitBootloader);
                        }

                        break;
                }
            }
            catch (DeviceNotConnectedException dnce)
            {
                // Only the timer is stopped and the event logged; the update is not ended from
                // this catch.
                this.inactivityTimer.Stop();
                Logger.LogEvent($"Tried to write to device but device is not connected. ex: {dnce.Message}. Current row: {this._currentRow}. ApplianceId: {this.Appliance.ApplianceId}. Failing update.");
            }
            catch (Exception ex)
            {
                this.inactivityTimer.Stop();
                // Any other error, such as a missing current file or a value too short to index,
                // ends through UpdateFailed as Unknown.
                Logger.LogEvent($"Something went wrong processing FW notification. ex: {ex.Message}. Current row: {this._currentRow}. ApplianceId: {this.Appliance.ApplianceId}. Failing update.");
                await this.UpdateFailed(EFirmwareUpdateResult.Unknown);
            }
        }

        /// <summary>
        /// Writes the row at _currentRow or, once the index reaches the row count, finishes the
        /// file and asks the device to exit the bootloader. Each row's acknowledgement comes back
        /// through CommandCharacteristic_ValueUpdated, which calls this again, so only one row is
        /// in flight at a time.
        /// </summary>
        private async Task SendRow()
        {
            // The timer is armed before every write, including the final exit command, so a silent
            // device is caught in both cases.
            this.inactivityTimer.Start();
            if (this._currentRow < this._currentlyProcessingFile.Rows.Count)
            {
                // Progress is the share of rows already acknowledged: index 50 of 200 rows shows
                // 25%. The text is set on the main thread because this can run inside a Bluetooth
                // callback.
                double progress = ((double)this._currentRow / (double)this._currentlyProcessingFile.Rows.Count) * 100;
                Device.BeginInvokeOnMainThread(() =>
                {
                    var progressDesc = string.Format(LanguageResources.SendingFileXofY, this._currentFileCount, this._totalFilesToProcess);
                    this.StatusMessage = $"{progressDesc} {(int)progress}%";
                });

                var row = await this._bleService.WriteFirmwareUpdateRow(this._currentlyProcessingFile.Rows[this._currentRow], this._currentRow);
                // A row that fails to write ends as RowWriteFailed, which goes through a
                // bootloader exit first because inBootloader is set.
                if (row.FailedParams.Count > 0)
                {
                    Logger.LogEvent($"Something went wrong writing row {this._currentRow}. Failing update. ApplianceId: {this.Appliance.ApplianceId}");
                    await this.UpdateFailed(EFirmwareUpdateResult.RowWriteFailed);
                }
            }
            else
            {
                // allRowsSent, the ExitBootloader step and the processed flag are all set before
                // the exit command, so its notification and the disconnect that follows both see
                // the file as finished.
                this.allRowsSent = true;

                var progressDesc = string.Format(LanguageResources.SendingFileXofY, this._currentFileCount, this._totalFilesToProcess);
                this.StatusMessage = progressDesc + " 100%";
                await Task.Delay(100);

                this._firmwareUpdateStage = EFirmwareUpdateStep.ExitBootloader;
                this._currentlyProcessingFile.IsProcessed = true;

                this._currentFileCount++;

                Logger.LogEvent("Last row was written.  Trying to exit bootloader. ApplianceId: " + this.Appliance.ApplianceId);
                await this._bleService.ExitBootloader();
            }
        }

        /// <summary>
        /// Central failure path. While the device is in the bootloader and no exit is under way, it
        /// only sends the exit command; the exit notification or a timeout then calls back here,
        /// and with the step now ExitBootloader the update stops. The first result is therefore
        /// replaced by the one from that later call.
        /// </summary>
        private async Task UpdateFailed(EFirmwareUpdateResult result)
        {
            try
            {
                // exit the bootloader first if still in it
                if (this.inBootloader && this._firmwareUpdateStage != EFirmwareUpdateStep.ExitBootloader)
                {
                    // Armed so that an exit which never answers still ends through
                    // ExecuteInactivityTimeout, whose Timeout result reaches the default
                    // ConnectionFailed dialog.
                    this.inactivityTimer.Start();

                    Logger.LogEvent($"Update failed with result: {result}.  Trying to exit bootloader.  ApplianceId: {this.Appliance.ApplianceId}");
                    this._firmwareUpdateStage = EFirmwareUpdateStep.ExitBootloader;

                    await this._bleService.ExitBootloader();
                }
                else
                {
                    Logger.LogEvent($"Update failed: Stopping update with result: {result}.  ApplianceId: {this.Appliance.ApplianceId}");
                    await this.StopUpdateWithResult(result);
                }
            }
            catch (Exception ex)
            {
                // If sending the exit throws, the update stops with the original result.
                Logger.LogEvent($"Exception in UpdateFailed: {ex.Message}. Stopping update with result{result}. ApplianceId: {this.Appliance.ApplianceId}");
                await this.StopUpdateWithResult(result);
            }
        }

        /// <summary>
        /// Ends the update as BLEScanTimeout after a one-second wait when the adapter reports that
        /// the scan timed out.
        /// </summary>
        private async void BLEAdapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            try
            {
                // sometimes there could be a stale scan from another view model, so wait a bit to see if we are connected first.
                await Task.Delay(1000);
                Logger.LogEvent($"Scan timeout did not find device.  BLE Identifier: {this.Appliance.BleIdentifier}.");
                await this.StopUpdateWithResult(EFirmwareUpdateResult.BLEScanTimeout);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Ends an attempt with a result: stops the timer, detaches all handlers, resets
        /// per-attempt state, closes a connection still under the OTA name, records history, clears
        /// popups, then shows the success page or a dialog. Each dialog except the two simple
        /// messages offers Cancel, which restores the Ready layout, and Try Again, which calls
        /// StartUpdate(false).
        /// </summary>
        private async Task StopUpdateWithResult(EFirmwareUpdateResult result)
        {
            try
            {
                this.inactivityTimer.Stop();
                this.ClearEventHandlers();

                this.IsUpdating = false;
                this._currentRow = 0;
                this._currentlyProcessingFile = null;
                this._currentFileCount = 1;
                this.inBootloader = false;
                if (result != EFirmwareUpdateResult.Succeeded)
                {
                    // On anything but success every file is marked processed, so GetCurrentFile
                    // returns null until a new download replaces the list.
                    this._firmwareFilesToProcess = this._firmwareFilesToProcess.Select(c => { c.IsProcessed = true; return c; }).ToList();
                }

                if (this._bleService.GetConnectedDeviceName() == this.Appliance.FirmwareDetails.GetOTABleIdentifier())
                {
                    // drop bonding if in bootloader
                    await this._bleService.CloseActiveBleConnectionsIfAny(false);
                }

                this.AddFirmwareUpdateHistory(result);

                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    _ = await NavigationService.ClearPopupStackAsync();
                }

                switch (result)
                {
                    case EFirmwareUpdateResult.ErrorProcessingFile:
                        CommonDialogConfig dialogConfig = new MobileControls.Models.CommonDialogConfig(
                            LanguageResources.ErrorDownloadingFile,
                            LanguageResources.ErrorDownloadingFileDetails,
                            string.Empty,
                            nameof(this.StopUpdateWithResult));

                        var buttons = new List<MobileControls.Model.ControlModels.DialogButton>();
                        buttons.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.Cancel,
                            ButtonAction = () =>
                            {
                                this.SetupDisplay(EFirmwareUpdateState.Ready);
                                return Task.CompletedTask;
                            },
                        });
                        buttons.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.TryAgain,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                await this.StartUpdate(false);
                            },
                        });

                        dialogConfig.CloseWhenBackgroundIsClicked = false;
                        dialogConfig.Buttons = buttons;

                        // navigate to commmon dialog page
                        INavigationParameters commonDialogParam = new NavigationParameters
                                                        {
                                                            { "commonDialogConfig", dialogConfig },
                                                        };

                        await this.NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                        break;
                    case EFirmwareUpdateResult.Succeeded:
                        await this.ProceedToSuccess();
                        break;
                    // Every bootloader-stage failure shares the generic update-failed dialog with
                    // the Cancel and Try Again buttons.
                    case EFirmwareUpdateResult.FirmwareUpdateFailed:
                    case EFirmwareUpdateResult.ChipIdsDoNotMatch:
                    case EFirmwareUpdateResult.CouldNotEnterBootloader:
                    case EFirmwareUpdateResult.RowWriteFailed:
                    case EFirmwareUpdateResult.ErrorResyncing:
                    case EFirmwareUpdateResult.CouldNotExitBootloader:
                    case EFirmwareUpdateResult.Unknown:
                        CommonDialogConfig updateFailed = new MobileControls.Models.CommonDialogConfig(
                            LanguageResources.UpdateFailed,
                            LanguageResources.UpdateFailedDetail,
                            string.Empty,
                            nameof(this.StopUpdateWithResult));

                        var buttons3 = new List<MobileControls.Model.ControlModels.DialogButton>();
                        buttons3.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.Cancel,
                            ButtonAction = () =>
                            {
                                this.SetupDisplay(EFirmwareUpdateState.Ready);
                                return Task.CompletedTask;
                            },
                        });
                        buttons3.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.TryAgain,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                await this.StartUpdate(false);
                            },
                        });

                        updateFailed.CloseWhenBackgroundIsClicked = false;
                        updateFailed.Buttons = buttons3;

                        // navigate to commmon dialog page
                        INavigationParameters commonDialogParam3 = new NavigationParameters
                                                        {
                                                            { "commonDialogConfig", updateFailed },
                                                        };

                        await this.NavigationService.NavigateAsync("CommonDialog", commonDialogParam3);
                        break;
                    case EFirmwareUpdateResult.BLEConnectionLost:

                        CommonDialogConfig deviceConnectionLost = new MobileControls.Models.CommonDialogConfig(
                            LanguageResources.DeviceConnectionHasBeenLost,
                            LanguageResources.DeviceConnectionHasBeenLostDetail,
                            string.Empty,
                            nameof(this.StopUpdateWithResult));

                        var buttons2 = new List<MobileControls.Model.ControlModels.DialogButton>();
                        buttons2.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.Cancel,
                            ButtonAction = () =>
                            {
                                this.SetupDisplay(EFirmwareUpdateState.Ready);
                                return Task.CompletedTask;
                            },
                        });
                        buttons2.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.TryAgain,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                await this.StartUpdate(false);
                            },
                        });

                        deviceConnectionLost.CloseWhenBackgroundIsClicked = false;
                        deviceConnectionLost.Buttons = buttons2;

                        // navigate to commmon dialog page
                        INavigationParameters commonDialogParam2 = new NavigationParameters
                                                        {
                                                            { "commonDialogConfig", deviceConnectionLost },
                                                        };

                        await this.NavigationService.NavigateAsync("CommonDialog", commonDialogParam2);
                        break;
                    // The Bluetooth-off and lost-bond results use simple dialog messages without a
                    // Try Again button.
                    case EFirmwareUpdateResult.BLEIsNotTurnedOn:
                        await this.ShowSimpleDialogMessage(this._dialogMessages.BLEPleaseEnableBluetooth, true);
                        break;
                    case EFirmwareUpdateResult.BLEScanTimeout:
                        CommonDialogConfig scanTimeout = new MobileControls.Models.CommonDialogConfig(
                            LanguageResources.CantConnectToApplianceBLETitle,
                            LanguageResources.CantConnectToApplianceBLEScanTimeout,
                            string.Empty,
                            nameof(this.StopUpdateWithResult));

                        var buttons7 = new List<MobileControls.Model.ControlModels.DialogButton>();
                        buttons7.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.Cancel,
                            ButtonAction = () =>
                            {
                                this.SetupDisplay(EFirmwareUpdateState.Ready);
                                return Task.CompletedTask;
                            },
                        });
                        buttons7.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.TryAgain,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                await this.StartUpdate(false);
                            },
                        });

                        scanTimeout.CloseWhenBackgroundIsClicked = false;
                        scanTimeout.Buttons = buttons7;

                        // navigate to commmon dialog page
                        INavigationParameters commonDialogParam8 = new NavigationParameters
                                                        {
                                                            { "commonDialogConfig", scanTimeout },
                                                        };

                        await this.NavigationService.NavigateAsync("CommonDialog", commonDialogParam8);
                        break;
                    case EFirmwareUpdateResult.BLEBondingErrorPeerRemovedBond:
                        // The stored detail text is formatted with the appliance's Bluetooth name.
                        DialogMessage message = this._dialogMessages.DeviceHasLostBondInformation;
                        message.Detail = string.Format(message.Detail, this.Appliance.BleIdentifier);
                        await this.ShowSimpleDialogMessage(message, true);
                        break;
                    case EFirmwareUpdateResult.BLEStartScanError:
                        CommonDialogConfig scanError = new MobileControls.Models.CommonDialogConfig(
                            LanguageResources.CantConnectToApplianceBLETitle,
                            LanguageResources.CantConnectToApplianceBLEStartScanError,
                            string.Empty,
                            nameof(this.StopUpdateWithResult));
                        scanError.Image = "gr_pop_hub_error";

                        var buttons6 = new List<MobileControls.Model.ControlModels.DialogButton>();
                        buttons6.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.Cancel,
                            ButtonAction = () =>
                            {
                                this.SetupDisplay(EFirmwareUpdateState.Ready);
                                return Task.CompletedTask;
                            },
                        });
                        buttons6.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.TryAgain,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                await this.StartUpdate(false);
                            },
                        });

                        scanError.CloseWhenBackgroundIsClicked = false;
                        scanError.Buttons = buttons6;

                        // navigate to commmon dialog page
                        INavigationParameters commonDialogParam7 = new NavigationParameters
                                                        {
                                                            { "commonDialogConfig", scanError },
                                                        };

                        await this.NavigationService.NavigateAsync("CommonDialog", commonDialogParam7);
                        break;
                    // ConnectionFailed and every result without its own case, such as Timeout,
                    // share this dialog.
                    case EFirmwareUpdateResult.ConnectionFailed:
                    default:
                        CommonDialogConfig connectionFailed = new MobileControls.Models.CommonDialogConfig(
                            LanguageResources.CantConnectToApplianceBLETitle,
                            LanguageResources.CantConnectToApplianceBLEDetail,
                            string.Empty,
                            nameof(this.StopUpdateWithResult));

                        var buttons4 = new List<MobileControls.Model.ControlModels.DialogButton>();
                        buttons4.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.Cancel,
                            ButtonAction = () =>
                            {
                                this.SetupDisplay(EFirmwareUpdateState.Ready);
                                return Task.CompletedTask;
                            },
                        });
                        buttons4.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = LanguageResources.TryAgain,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                await this.StartUpdate(false);
                            },
                        });

                        connectionFailed.CloseWhenBackgroundIsClicked = false;
                        connectionFailed.Buttons = buttons4;

                        // navigate to commmon dialog page
                        INavigationParameters commonDialogParam4 = new NavigationParameters
                                                        {
                                                            { "commonDialogConfig", connectionFailed },
                                                        };

                        await this.NavigationService.NavigateAsync("CommonDialog", commonDialogParam4);
                        break;
                }
            }
            finally
            {
                // Whatever happens above, even if a dialog navigation throws, the step returns to
                // Connect, so the ExitBootloader branches of the handlers no longer apply to a
                // later attempt.
                this._firmwareUpdateStage = EFirmwareUpdateStep.Connect;
            }
        }

        /// <summary>
        /// Completes the shared history record and sends it. The finishing version falls back from
        /// the version read after the update to the appliance's current version and then to
        /// "Unknown"; ExtraInfo holds the result name and Success is true only for Succeeded.
        /// Failures are logged and ignored.
        /// </summary>
        private async Task AddFirmwareUpdateHistory(EFirmwareUpdateResult result)
        {
            try
            {
                this.updateHistoryRequest.DateFinished = DateTime.UtcNow;
                this.updateHistoryRequest.ExtraInfo = result.ToString();
                this.updateHistoryRequest.FinishingFirmwareVersion = string.IsNullOrEmpty(this.FinishingFWVersion) ? (string.IsNullOrEmpty(this.Appliance.FirmwareVersion) ? "Unknown" : this.Appliance.FirmwareVersion) : this.FinishingFWVersion;
                this.updateHistoryRequest.Success = result == EFirmwareUpdateResult.Succeeded;
                await this._apiService.AddFirmwareUpdateHistory(this.updateHistoryRequest);
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Could not add firmware update history record.  Not critical - moving on.  ApplianceId: " + this.Appliance.ApplianceId + ". Ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the new version to the cloud, then writes it into the cached "Products" list,
        /// starting from an empty list when the cache read fails. Wall controllers are matched on
        /// their WallController entry and everything else on its Heater entry. Both steps share one
        /// try block, so a failed cloud call also skips the cache update, and any error is only
        /// logged.
        /// </summary>
        private async Task UpdateFirmwareVersionInCloudAndCacheIfNeeded()
        {
            try
            {
                Logger.LogEvent($"Updating firmware version in cloud db. ApplianceId: {this.Appliance.ApplianceId}.  Finishing version: {this.FinishingFWVersion}");

                await this._apiService.UpdateFirmwareVersion(
                new UpdateFirmwareRequest()
                {
                    ApplianceId = this.Appliance.ApplianceId,
                    NewVersion = this.FinishingFWVersion,
                });

                var cache = await Akavache.BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products").Catch(Observable.Return(new List<ToolkitAppliance>()));
                Logger.LogEvent("Updating firmware version in local cache.  ApplianceId: " + this.Appliance.ApplianceId);

                this.Appliance.FirmwareVersion = this.FinishingFWVersion;

                if (this.Appliance.IsWallController)
                {
                    var remote = cache.FirstOrDefault(a => a.WallController != null && a.WallController.ApplianceId == this.Appliance.ApplianceId);
                    if (remote != null)
                    {
                        remote.WallController.FirmwareVersion = this.FinishingFWVersion;
                    }
                }
                else
                {
                    var heater = cache.FirstOrDefault(a => a.Heater.ApplianceId == this.Appliance.ApplianceId);
                    if (heater != null)
                    {
                        heater.Heater.FirmwareVersion = this.FinishingFWVersion;
                    }
                }

                // The whole list is written back under the same key, even when no entry matched.
                await Akavache.BlobCache.LocalMachine.InsertObject("Products", cache);
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Could not update firmware version in cloud.  Not critical - moving on.  ApplianceId: " + this.Appliance.ApplianceId + ". Ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs when no reply stopped the timer in time; after a one-second wait it fails through
        /// UpdateFailed with Timeout, which still sends a bootloader exit first when the device is
        /// in the bootloader.
        /// </summary>
        private async void ExecuteInactivityTimeout()
        {
            try
            {
                await Task.Delay(1000);
                await this.UpdateFailed(EFirmwareUpdateResult.Timeout);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Detaches all five subscriptions this page can make. Removing a handler that is not
        /// attached has no effect, so this can be called at any point in the update.
        /// </summary>
        private void ClearEventHandlers()
        {
            if (CrossBluetoothLE.Current.Adapter != null)
            {
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= this.Adapter_DeviceDisconnected;
            }

            if (CrossBluetoothLE.Current.Adapter != null)
            {
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= this.Adapter_DeviceDisconnected;
            }

            if (CrossBluetoothLE.Current.Adapter != null)
            {
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= this.BleAdapter_DeviceDiscovered;
            }

            if (CrossBluetoothLE.Current.Adapter != null)
            {
                CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed -= this.BLEAdapter_ScanTimeoutElapsed;
            }

            if (this._commandCharacteristic != null)
            {
                this._commandCharacteristic.ValueUpdated -= this.CommandCharacteristic_ValueUpdated;
            }
        }
    }
}
