using ConfigR.Common;
using ConfigR.Common.Constants;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using MobileControls.Common.Utils;
using Newtonsoft.Json;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// Diagnostic report viewmodel
    /// </summary>
    public class DiagnosticReportPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Diagnostic report viewmodel
        /// </summary>
        /// <param name="navigationService"></param>
        public DiagnosticReportPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            // The back command goes through ExecuteBackCommand, which uses the CanNavigate guard.
            BackCommand = new Command(ExecuteBackCommand);
        }

        /// <summary>
        /// backbuttons command
        /// </summary>
        public ICommand BackCommand { get; set; }


        /// <summary>
        /// Selected network appliance
        /// </summary>
        private Appliance _appliance;

        /// <summary>
        /// Selected network appliance
        /// </summary>
        public Appliance Appliance
        {
            get { return _appliance; }
            set { SetProperty(ref _appliance, value); }
        }

        /// <summary>
        /// Current Set Temperature Parameter
        /// </summary>
        private CurrentSetTemperatureParameter _currentSetTemperatureParameter;

        /// <summary>
        /// Current Set Temperature Parameter
        /// </summary>
        public CurrentSetTemperatureParameter CurrentSetTemperatureParameter
        {
            get { return _currentSetTemperatureParameter; }
            set { SetProperty(ref _currentSetTemperatureParameter, value); }
        }

        /// <summary>
        /// SpConfig Parameter
        /// </summary>
        private SpConfigParameter _spConfigParameter;

        /// <summary>
        /// SpConfig Parameter
        /// </summary>
        public SpConfigParameter SpConfigParameter
        {
            get { return _spConfigParameter; }
            set { SetProperty(ref _spConfigParameter, value); }
        }

        /// <summary>
        /// Trac Parameter
        /// </summary>
        private TracParameter _tracParameter;

        /// <summary>
        /// Trac Parameter
        /// </summary>
        public TracParameter TracParameter
        {
            get { return _tracParameter; }
            set { SetProperty(ref _tracParameter, value); }
        }

        /// <summary>
        /// Temperature Sensor Parameter
        /// </summary>
        private TemperatureSensorParameter _temperatureSensorParameter;

        /// <summary>
        /// Temperature Sensor Parameter
        /// </summary>
        public TemperatureSensorParameter TemperatureSensorParameter
        {
            get { return _temperatureSensorParameter; }
            set { SetProperty(ref _temperatureSensorParameter, value); }
        }

        /// <summary>
        /// Power Loading Parameter
        /// </summary>
        private PowerLoadingParameter _powerLoadingParameter;

        /// <summary>
        /// Power Loading Parameter
        /// </summary>
        public PowerLoadingParameter PowerLoadingParameter
        {
            get { return _powerLoadingParameter; }
            set { SetProperty(ref _powerLoadingParameter, value); }
        }

        /// <summary>
        /// SW Version Parameter
        /// </summary>
        private SwVersionParameter _swVersionParameter;

        /// <summary>
        /// SW Version Parameter
        /// </summary>
        public SwVersionParameter SwVersionParameter
        {
            get { return _swVersionParameter; }
            set { SetProperty(ref _swVersionParameter, value); }
        }

        /// <summary>
        /// RF Comms Parameter
        /// </summary>
        private RfCommsParameter _rfCommsParameter;

        /// <summary>
        /// RF Comms Parameter
        /// </summary>
        public RfCommsParameter RfCommsParameter
        {
            get { return _rfCommsParameter; }
            set { SetProperty(ref _rfCommsParameter, value); }
        }

        /// <summary>
        /// Show adjusted room temperature flag
        /// </summary>
        private bool _showAdjustedRoomTemperature;

        /// <summary>
        /// Show adjusted room temperature flag
        /// </summary>
        public bool ShowAdjustedRoomTemperature
        {
            get { return _showAdjustedRoomTemperature; }
            set { SetProperty(ref _showAdjustedRoomTemperature, value); }
        }

        /// <summary>
        /// Show room setpoint flag
        /// </summary>
        private bool _showRoomSetpoint;

        /// <summary>
        /// Show room setpoint flag
        /// </summary>
        public bool ShowRoomSetpoint
        {
            get { return _showRoomSetpoint; }
            set { SetProperty(ref _showRoomSetpoint, value); }
        }


        /// <summary>
        /// Show room temperature offset flag
        /// </summary>
        private bool _showRoomTemperatureOffset;

        /// <summary>
        /// Show room temperature offset flag
        /// </summary>
        public bool ShowRoomTemperatureOffset
        {
            get { return _showRoomTemperatureOffset; }
            set { SetProperty(ref _showRoomTemperatureOffset, value); }
        }

        /// <summary>
        /// Show rated output flag
        /// </summary>
        private bool _showRatedOutput;

        /// <summary>
        /// Show rated output flag
        /// </summary>
        public bool ShowRatedOutput
        {
            get { return _showRatedOutput; }
            set { SetProperty(ref _showRatedOutput, value); }
        }

        /// <summary>
        /// Show element 1 status flag
        /// </summary>
        private bool _showElement1Status;

        /// <summary>
        /// Show element 1 status flag
        /// </summary>
        public bool ShowElement1Status
        {
            get { return _showElement1Status; }
            set { SetProperty(ref _showElement1Status, value); }
        }

        /// <summary>
        /// Show element 2 status flag
        /// </summary>
        private bool _showElement2Status;

        /// <summary>
        /// Show element 2 status flag
        /// </summary>
        public bool ShowElement2Status
        {
            get { return _showElement2Status; }
            set { SetProperty(ref _showElement2Status, value); }
        }


        /// <summary>
        /// Show software version flag
        /// </summary>
        private bool _showSwVersion;

        /// <summary>
        /// Show software version flag
        /// </summary>
        public bool ShowSwVersion
        {
            get { return _showSwVersion; }
            set { SetProperty(ref _showSwVersion, value); }
        }

        /// <summary>
        /// Show UI version flag
        /// </summary>
        private bool _showUiVersion;

        /// <summary>
        /// Show UI version flag
        /// </summary>
        public bool ShowUiVersion
        {
            get { return _showUiVersion; }
            set { SetProperty(ref _showUiVersion, value); }
        }

        /// <summary>
        /// Show Acc version flag
        /// </summary>
        private bool _showAccVersion;

        /// <summary>
        /// Show Acc version flag
        /// </summary>
        public bool ShowAccVersion
        {
            get { return _showAccVersion; }
            set { SetProperty(ref _showAccVersion, value); }
        }

        /// <summary>
        /// Show RF version flag
        /// </summary>
        private bool _showRfVersion;

        /// <summary>
        /// Show RF version flag
        /// </summary>
        public bool ShowRfVersion
        {
            get { return _showRfVersion; }
            set { SetProperty(ref _showRfVersion, value); }
        }

        /// <summary>
        /// RF status string
        /// </summary>
        private string _rfStatusString;

        /// <summary>
        /// RF status string
        /// </summary>
        public string RFStatusString
        {
            get { return _rfStatusString; }
            set { SetProperty(ref _rfStatusString, value); }
        }


        /// <summary>
        /// Show room sensor temperature flag
        /// </summary>
        private bool _showRoomSensorTemperature;

        /// <summary>
        /// Show room sensor temperature flag
        /// </summary>
        public bool ShowRoomSensorTemperature
        {
            get { return _showRoomSensorTemperature; }
            set { SetProperty(ref _showRoomSensorTemperature, value); }
        }

        /// <summary>
        /// Show core sensor temperature flag
        /// </summary>
        private bool _showCoreSensorTemperature;

        /// <summary>
        /// Show core sensor temperature flag
        /// </summary>
        public bool ShowCoreSensorTemperature
        {
            get { return _showCoreSensorTemperature; }
            set { SetProperty(ref _showCoreSensorTemperature, value); }
        }

        /// <summary>
        /// Show RF status flag
        /// </summary>
        private bool _showRFStatus;

        /// <summary>
        /// Show RF status flag
        /// </summary>
        public bool ShowRFStatus
        {
            get { return _showRFStatus; }
            set { SetProperty(ref _showRFStatus, value); }
        }

        /// <summary>
        /// Show measured room temperature flag
        /// </summary>
        private bool _showMeasuredRoomTemperature;

        /// <summary>
        /// Show measured room temperature flag
        /// </summary>
        public bool ShowMeasuredRoomTemperature
        {
            get { return _showMeasuredRoomTemperature; }
            set { SetProperty(ref _showMeasuredRoomTemperature, value); }
        }


        /// <summary>
        /// Element 1 status string
        /// </summary>
        private string _element1StatusString = LanguageResources.Off;

        /// <summary>
        /// Element 1 status string
        /// </summary>
        public string Element1StatusString
        {
            get { return _element1StatusString; }
            set { SetProperty(ref _element1StatusString, value); }
        }

        /// <summary>
        /// Element 2 status string
        /// </summary>
        private string _element2StatusString = LanguageResources.Off;

        /// <summary>
        /// Element 2 status string
        /// </summary>
        public string Element2StatusString
        {
            get { return _element2StatusString; }
            set { SetProperty(ref _element2StatusString, value); }
        }

        /// <summary>
        /// Adjusted room temperature
        /// </summary>
        private double _adjustedRoomTemperature = 0;

        /// <summary>
        /// Adjusted room temperature
        /// </summary>
        public double AdjustedRoomTemperature
        {
            get { return _adjustedRoomTemperature; }
            set { SetProperty(ref _adjustedRoomTemperature, value); }
        }

        /// <summary>
        /// Measured room temperature
        /// </summary>
        private double _measuredRoomTemperature = 0;

        /// <summary>
        /// Measured room temperature
        /// </summary>
        public double MeasuredRoomTemperature
        {
            get { return _measuredRoomTemperature; }
            set { SetProperty(ref _measuredRoomTemperature, value); }
        }

        /// <summary>
        /// Core temperature
        /// </summary>
        private float _coreTemperature = 0;

        /// <summary>
        /// Core temperature
        /// </summary>
        public float CoreTemperature
        {
            get { return _coreTemperature; }
            set { SetProperty(ref _coreTemperature, value); }
        }


        /// <summary>
        /// List of diagnostic parameters
        /// </summary>
        private List<BluetoothParameter> _diagnosticParameters = new List<BluetoothParameter>();

        /// <summary>
        /// Can be called when the page is first navigated to
        /// </summary>
        /// <param name="parameters"></param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Appliance must be set before SetupDisplay, which reads
                // Appliance.IsStorageHeater. If "appliance" is missing, Appliance stays null and
                // SetupDisplay throws. The catch below logs that, and every Show flag stays false.
                if (parameters.ContainsKey("appliance"))
                {
                    Appliance = parameters.GetValue<Appliance>("appliance");
                }

                if (parameters.ContainsKey("diagnosticParameters"))
                {
                    // The whole diagnostic list comes in from the caller. Each field shown on this
                    // page is looked up in it by parameter type.
                    _diagnosticParameters = parameters.GetValue<List<BluetoothParameter>>("diagnosticParameters");
                    // If no TemperatureUnitParameter is in the list, the unit falls back to Celsius.
                    var tempUnitParameter = _diagnosticParameters.OfType<TemperatureUnitParameter>().FirstOrDefault();
                    // This writes App.TemperatureUnit, so the unit changes for the whole app, not
                    // just this page.
                    App.TemperatureUnit = tempUnitParameter != null ? tempUnitParameter.TemperatureUnit : ETemperatureUnit.Celsius;

                    // Any unit other than Fahrenheit is labelled as Celsius.
                    TempUnit = App.TemperatureUnit == ETemperatureUnit.Fahrenheit ? "°F" : "°C";

                    // This runs only when "diagnosticParameters" is supplied. Otherwise all Show
                    // flags stay false and the values keep their defaults.
                    SetupDisplay();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), GetType().ToString());
            }
        }

        /// <summary>
        /// Initialise the display by determining what fields need to be shown
        /// and setting the corresponding values.
        /// </summary>
        private void SetupDisplay()
        {
            // This reads Appliance without a null check. A null Appliance throws here, and the
            // exception is logged by Initialize.
            bool isStorageHeater = Appliance.IsStorageHeater;

            // Each lookup takes the first parameter of its type, so later duplicates are ignored.
            // A missing type gives null, which hides the fields that depend on it.
            CurrentSetTemperatureParameter = _diagnosticParameters.OfType<CurrentSetTemperatureParameter>().FirstOrDefault();
            SpConfigParameter = _diagnosticParameters.OfType<SpConfigParameter>().FirstOrDefault();
            TracParameter = _diagnosticParameters.OfType<TracParameter>().FirstOrDefault();
            TemperatureSensorParameter = _diagnosticParameters.OfType<TemperatureSensorParameter>().FirstOrDefault();
            PowerLoadingParameter = _diagnosticParameters.OfType<PowerLoadingParameter>().FirstOrDefault();
            SwVersionParameter = _diagnosticParameters.OfType<SwVersionParameter>().FirstOrDefault();
            RfCommsParameter = _diagnosticParameters.OfType<RfCommsParameter>().FirstOrDefault();

            // The measured room temperature is shown for every heater type whenever sensor data
            // exists.
            ShowMeasuredRoomTemperature = TemperatureSensorParameter != null;
            // Storage heaters hide the adjusted temperature, setpoint, rated output, offset and
            // element rows. They show the core temperature instead (see ShowCoreSensorTemperature
            // below).
            ShowAdjustedRoomTemperature = SpConfigParameter != null && TemperatureSensorParameter != null && !isStorageHeater;
            ShowRoomSetpoint = CurrentSetTemperatureParameter != null && !isStorageHeater;
            ShowRatedOutput = Appliance != null && !isStorageHeater;
            ShowRoomTemperatureOffset = SpConfigParameter != null && !isStorageHeater;
            // Both element rows come from the same TracParameter, so they are always shown or
            // hidden together.
            ShowElement1Status = TracParameter != null && !isStorageHeater;
            ShowElement2Status = TracParameter != null && !isStorageHeater;
            // Version rows depend only on SwVersionParameter being present, whatever the heater
            // type.
            ShowUiVersion = SwVersionParameter != null;
            ShowAccVersion = SwVersionParameter != null;
            ShowRfVersion = SwVersionParameter != null;

            // This block runs only when both SpConfigParameter and TemperatureSensorParameter are
            // non-null, so neither is dereferenced as null.
            if (ShowAdjustedRoomTemperature)
            {
                // The offset is added to the raw room reading. For example, a reading of 20.5 with
                // an offset of -1.5 gives 19.0.
                AdjustedRoomTemperature = TemperatureSensorParameter.RoomTemperature + SpConfigParameter.Offset;
            }

            if (ShowElement1Status)
            {
                // When the row is hidden, the string keeps its initial Off value.
                Element1StatusString = TracParameter.Element1Active ? LanguageResources.On : LanguageResources.Off;
            }

            if (ShowElement2Status)
            {
                Element2StatusString = TracParameter.Element2Active ? LanguageResources.On : LanguageResources.Off;
            }

            // This is the reverse of the room rows: the core temperature is shown only for storage
            // heaters.
            ShowCoreSensorTemperature = TemperatureSensorParameter != null && isStorageHeater;

            if (ShowCoreSensorTemperature)
            {
                // The product is cast to short before it is stored in a float. Any fraction is
                // truncated toward zero: if the product is 21.7, CoreTemperature becomes 21.
                CoreTemperature = (short)(TemperatureSensorParameter.CoreTemperature * TemperatureSensorParameter.GetApplianceMultiplier(isStorageHeater));
            }

            if (ShowMeasuredRoomTemperature)
            {
                // This is the unadjusted sensor value. The offset is applied only to
                // AdjustedRoomTemperature.
                MeasuredRoomTemperature = TemperatureSensorParameter.RoomTemperature;
            }

            ShowRFStatus = RfCommsParameter != null;

            if (ShowRFStatus)
            {
                // The string reads On only when the parameter reports IsActive. Otherwise it reads
                // Off.
                RFStatusString = (RfCommsParameter != null && RfCommsParameter.IsActive) ? LanguageResources.On : LanguageResources.Off;
            }
        }

        /// <summary>
        /// Called when the back button command is invoked
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            // CanNavigate stops a second tap from starting another back navigation while one is in
            // progress.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteBackCommand), GetType().ToString());
                }
                finally
                {
                    // The flag is restored in finally, so a failed navigation does not leave the
                    // back button disabled.
                    CanNavigate = true;
                }
            }
        }
    }
}
