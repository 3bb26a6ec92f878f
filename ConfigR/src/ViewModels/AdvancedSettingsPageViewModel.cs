using Acr.UserDialogs;
using ConfigR.Common;
using Constants = ConfigR.Common.Constants;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Model;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using MobileControls.Models.Interfaces;
using Newtonsoft.Json;
using Plugin.BLE;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;


namespace ConfigR.ViewModels
{
    public class AdvancedSettingsPageViewModel : BaseViewModelWithBLE
    {
        private readonly Constants.ContextMessages _dialogContext;
        private AdditionalChargeParameter _additionalChargeParameter;
        private AwayModeParameter _awayModeParameter;
        private ChargeTimesParameter _chargeTimesParameter;
        private string _currentPowerRating;
        private CurrentSetTemperatureParameter _currentSetTemperatureParameter;
        private bool _isAdditionalChargeEnabled;
        private bool _isApplianceControlled;
        private bool _isDefaultProfile;
        private bool _isSecurityEnabled;
        private bool _isServerProfile;
        private bool _isSpConfigEnabled;
        private List<PowerLoadingItem> _powerRatings;
        private ScheduleAndSetTemperatureParameter _scheduleAndSetTemperatureParameter;
        private ToolkitProfile _selectedToolkitProfile;
        private SetbackParameter _setbackParameter;
        private SetpointRangeParameter _setpointRangeParameter;
        private bool _showAdditionalCharge;
        private bool _showChargeController;
        private bool _showChargeTimes;
        private bool _showFactoryReset;
        private bool _showInstallerOptions;
        private bool _showMaxTemp;
        private bool _showMinTemp;
        private bool _showPowerLoading;
        private bool _showSlaveDevice;
        private bool _showSpConfig;
        private bool _showTemperatureUnit;
        private bool _showTempUnit;
        private string _slaveDeviceSubTitle;
        private bool _slaveDeviceToggleValue;
        private SpConfigParameter _spConfigParameter;
        private TemperatureUnitParameter _temperatureUnitParameter;
        private ToolkitAppliance _toolkitAppliance;
        private FactoryResetParameter factoryResetParameter;
        private PowerLoadingParameter powerLoadingParameter;
        private RunbackSetpointParameter runbackSetpointParameter;
        private SecurityParameter securityParameter;
        private SlaveDeviceParameter slaveDeviceParameter;

        public AdvancedSettingsPageViewModel(INavigationService navigationService, Constants.DialogMessages dialogMessages, Constants.ContextMessages dialogContext, BLEService bleService) : base(navigationService, dialogMessages, bleService)
        {
            _dialogContext = dialogContext;

            CloseCommand = new Command(ExecuteCloseCommand);
            EditSettingCommand = new Command(ExecuteEditSettingCommand);
            OpenTooltipCommand = new Command(ExecuteOpenTooltipCommand);
            ToggleSlaveDeviceCommand = new Command(ExecuteToggleSlaveDeviceCommand);
            FactoryResetCommand = new Command(ExecuteFactoryResetCommand);

            PowerRatings = new List<PowerLoadingItem>();
        }

        public ICommand CloseCommand { get; set; }
        public ICommand EditSettingCommand { get; set; }
        public ICommand OpenTooltipCommand { get; set; }
        public ICommand ToggleSlaveDeviceCommand { get; set; }
        public ICommand FactoryResetCommand { get; set; }

        public ToolkitProfile SelectedToolkitProfile { get => _selectedToolkitProfile; set => SetProperty(ref _selectedToolkitProfile, value); }

        #region General Setting Visibility

        public bool ShowMaxTemp { get => _showMaxTemp; set => SetProperty(ref _showMaxTemp, value); }
        public bool ShowMinTemp { get => _showMinTemp; set => SetProperty(ref _showMinTemp, value); }
        public bool ShowTempUnit { get => _showTempUnit; set => SetProperty(ref _showTempUnit, value); }
        public bool ShowSpConfig { get => _showSpConfig; set => SetProperty(ref _showSpConfig, value); }
        public bool ShowTemperatureUnit { get => _showTemperatureUnit; set => SetProperty(ref _showTemperatureUnit, value); }
        public bool ShowChargeController { get => _showChargeController; set => SetProperty(ref _showChargeController, value); }
        public bool ShowSlaveDevice { get => _showSlaveDevice; set => SetProperty(ref _showSlaveDevice, value); }
        public bool ShowAdditionalCharge { get => _showAdditionalCharge; set => SetProperty(ref _showAdditionalCharge, value); }
        public bool ShowChargeTimes { get => _showChargeTimes; set => SetProperty(ref _showChargeTimes, value); }
        public bool ShowInstallerOptions { get => _showInstallerOptions; set => SetProperty(ref _showInstallerOptions, value); }
        public bool ShowPowerLoading { get => _showPowerLoading; set => SetProperty(ref _showPowerLoading, value); }
        public bool IsSpConfigEnabled { get => _isSpConfigEnabled; set => SetProperty(ref _isSpConfigEnabled, value); }
        public bool ShowFactoryReset { get => _showFactoryReset; set => SetProperty(ref _showFactoryReset, value); }
        public bool IsAdditionalChargeEnabled { get => _isAdditionalChargeEnabled; set => SetProperty(ref _isAdditionalChargeEnabled, value); }

        #endregion

        #region Setting Parameters

        public bool IsSecurityEnabled { get => _isSecurityEnabled; set => SetProperty(ref _isSecurityEnabled, value); }
        public AdditionalChargeParameter AdditionalChargeParameter { get => _additionalChargeParameter; set => SetProperty(ref _additionalChargeParameter, value); }
        public ChargeTimesParameter ChargeTimesParameter { get => _chargeTimesParameter; set => SetProperty(ref _chargeTimesParameter, value); }
        public SetpointRangeParameter SetpointRangeParameter { get => _setpointRangeParameter; set => SetProperty(ref _setpointRangeParameter, value); }
        public SpConfigParameter SpConfigParameter { get => _spConfigParameter; set => SetProperty(ref _spConfigParameter, value); }
        public TemperatureUnitParameter TemperatureUnitParameter { get => _temperatureUnitParameter; set => SetProperty(ref _temperatureUnitParameter, value); }
        public SetbackParameter SetbackParameter { get => _setbackParameter; set => SetProperty(ref _setbackParameter, value); }
        public AwayModeParameter AwayModeParameter { get => _awayModeParameter; set => SetProperty(ref _awayModeParameter, value); }
        public CurrentSetTemperatureParameter CurrentSetTemperatureParameter { get => _currentSetTemperatureParameter; set => SetProperty(ref _currentSetTemperatureParameter, value); }
        public ScheduleAndSetTemperatureParameter ScheduleAndSetTemperatureParameter { get => _scheduleAndSetTemperatureParameter; set => SetProperty(ref _scheduleAndSetTemperatureParameter, value); }
        public RunbackSetpointParameter RunbackSetpointParameter { get => runbackSetpointParameter; set => SetProperty(ref runbackSetpointParameter, value); }
        public SlaveDeviceParameter SlaveDeviceParameter { get => slaveDeviceParameter; set => SetProperty(ref slaveDeviceParameter, value); }
        public FactoryResetParameter FactoryResetParameter { get => factoryResetParameter; set => SetProperty(ref factoryResetParameter, value); }
        public SecurityParameter SecurityParameter { get => securityParameter; set => SetProperty(ref securityParameter, value); }
        public PowerLoadingParameter PowerLoadingParameter { get => powerLoadingParameter; set => SetProperty(ref powerLoadingParameter, value); }

        #endregion

        #region Discrete Values

        public bool IsServerProfile { get => _isServerProfile; set => SetProperty(ref _isServerProfile, value); }
        public bool IsDefaultProfile { get => _isDefaultProfile; set => SetProperty(ref _isDefaultProfile, value); }
        public bool SlaveDeviceToggleValue { get => _slaveDeviceToggleValue; set => SetProperty(ref _slaveDeviceToggleValue, value); }
        public string SlaveDeviceSubTitle { get => _slaveDeviceSubTitle; set => SetProperty(ref _slaveDeviceSubTitle, value); }
        public bool IsApplianceControlled { get => _isApplianceControlled; set => SetProperty(ref _isApplianceControlled, value); }
        public ToolkitAppliance ToolkitAppliance { get => _toolkitAppliance; set => SetProperty(ref _toolkitAppliance, value); }
        public List<PowerLoadingItem> PowerRatings { get => _powerRatings; set => SetProperty(ref _powerRatings, value); }
        public string CurrentPowerRating { get => _currentPowerRating; set => SetProperty(ref _currentPowerRating, value); }

        #endregion

        #region Ovverrides

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("selectedProfile"))
                {
                    SelectedToolkitProfile = parameters.GetValue<ToolkitProfile>("selectedProfile");
                    SetupDisplay();
                }
                if (parameters.ContainsKey("isServerProfile"))
                {
                    IsServerProfile = parameters.GetValue<bool>("isServerProfile");
                }
                if (parameters.ContainsKey("isDefaultProfile"))
                {
                    IsDefaultProfile = parameters.GetValue<bool>("isDefaultProfile");
                }
                if (parameters.ContainsKey("toolkitAppliance"))
                {
                    ToolkitAppliance = parameters.GetValue<ToolkitAppliance>("toolkitAppliance");
                }
            }
            catch (Exception ex)
            {
                ex.LogException("Initialize",
                    GetType().ToString());
            }
        }

        //Used when pop back
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                // Set when returning from the power-loading verify dialog, and null on every other
                // return. The power-loading branch below tests for null before reading from it.
                var receivedParamsToPassOn = parameters.GetValue<INavigationParameters>("paramsToPassOn");
                if (parameters.ContainsKey("setTemperatureMode") && parameters.ContainsKey("Value"))
                {
                    var receivedSetTemperatureMode = parameters.GetValue<Constants.eSetTemperatureModes>("setTemperatureMode");
                    // The setpoint page returns a double. Max and min are stored as short, so they
                    // are rounded to the nearest whole degree, for example 21.7 becomes 22. The
                    // room offset keeps the full double, because it moves in 0.1 steps.
                    short receivedValue = (short)Math.Round(parameters.GetValue<double>("Value"), MidpointRounding.AwayFromZero);
                    var receivedValueDouble = parameters.GetValue<double>("Value");

                    switch (receivedSetTemperatureMode)
                    {
                        case Constants.eSetTemperatureModes.MaximumSetpoint:
                            await WriteMaxTemperatue(receivedValue);
                            break;
                        case Constants.eSetTemperatureModes.MinimumSetpoint:
                            await WriteMinTemperatue(receivedValue);
                            break;
                        case Constants.eSetTemperatureModes.RoomTemperatureOffset:
                            await WriteSpConfig(receivedValueDouble);
                            break;
                    }
                }
                // Present after DialogContextVerify returns with the power rating the user
                // confirmed in OpenPowerLoadingConfirmation.
                if (parameters.ContainsKey("mode"))
                {
                    var mode = parameters.GetValue<Constants.eMode>("mode");

                    if (mode == Constants.eMode.PowerLoading && receivedParamsToPassOn != null)
                    {
                        var item = receivedParamsToPassOn.GetValue<PowerLoadingItem>("PowerRatingItem");
                        await WritePowerLoadingAsync(item.Rating);

                        //This prevents Multiple connection attempts
                        _checkIfDeviceIsConnected = false;
                    }
                }

                // Offline (server) profiles have no appliance link, so the reconnect check runs
                // only for live devices.
                if (_isServerProfile == false && _checkIfDeviceIsConnected)
                {
                    await CheckIfDeviceStillConnectedAndReconnectIfNeeded();
                }
            }
            catch (Exception ex)
            {
                ex.LogException("OnNavigatedTo",
                    GetType().ToString());
            }
        }

        public override Task DeviceConnected()
        {
            return Task.FromResult(true);
        }

        public override async Task DeviceConnectionLost()
        {
            // An offline profile edit has no link to restore, so connection events are ignored for
            // it.
            if (_isServerProfile == false)
            {
                //Silently try to reconnect.
                await InitiateConnectionOverBLE(Constants.EConnectToApplianceMode.Reconnect);
            }
        }

        public override async Task DeviceConnectionLostAndNotRepairable()
        {
            if (_isServerProfile == false)
            {
                NavigationParameters param = new NavigationParameters();
                param.Add("updateDisplay", true);
                // Pops two pages and asks the page it lands on to refresh its display, because the
                // appliance can no longer be reached from here.
                await NavigationService.NavigateAsync("../../", param);
            }
        }

        #endregion

        #region Setup Display

        /// <summary>
        /// Builds the page from the selected profile. Each setting row is shown only when its
        /// parameter exists, either in the profile or, for factory reset and power loading, in the
        /// appliance model's parameters. A missing parameter hides its row instead of failing.
        /// </summary>
        private void SetupDisplay()
        {
            // With no appliance (an offline profile), the page is treated as not controlled, and
            // the offset and extra-charge rows stay enabled.
            IsApplianceControlled = Appliance?.IsControlled ?? false;

            SetpointRangeParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<SetpointRangeParameter>().FirstOrDefault();
            TemperatureUnitParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<TemperatureUnitParameter>().FirstOrDefault();
            SpConfigParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<SpConfigParameter>().FirstOrDefault();
            SlaveDeviceParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<SlaveDeviceParameter>().FirstOrDefault();
            AdditionalChargeParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<AdditionalChargeParameter>().FirstOrDefault();
            ChargeTimesParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<ChargeTimesParameter>().FirstOrDefault();
            SetbackParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<SetbackParameter>().FirstOrDefault();
            AwayModeParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<AwayModeParameter>().FirstOrDefault();
            CurrentSetTemperatureParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<CurrentSetTemperatureParameter>().FirstOrDefault();
            ScheduleAndSetTemperatureParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<ScheduleAndSetTemperatureParameter>().FirstOrDefault();
            RunbackSetpointParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<RunbackSetpointParameter>().FirstOrDefault();
            SecurityParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<SecurityParameter>().FirstOrDefault();

            IsSpConfigEnabled = true;
            IsAdditionalChargeEnabled = true;

            if (Appliance != null)
            {
                FactoryResetParameter = Appliance.ProductModelBluetoothParams.OfType<FactoryResetParameter>().FirstOrDefault();
                PowerLoadingParameter = Appliance.ProductModelBluetoothParams.OfType<PowerLoadingParameter>().FirstOrDefault();
                ShowPowerLoading = PowerLoadingParameter != null;
                // A controlled appliance cannot have its room offset or additional charge changed
                // here. The edit command returns early for these rows as well.
                IsSpConfigEnabled = !IsApplianceControlled;
                IsAdditionalChargeEnabled = !IsApplianceControlled;
                CurrentPowerRating = PowerLoadingParameter?.ReadableElement1Power;

                // The list of selectable power ratings comes as JSON from the model's
                // "POWER_LOADING" extension. If the extension is missing or the JSON is malformed,
                // PowerRatings keeps the empty list from the constructor, and the power-loading
                // picker then opens nothing.
                var extension = Appliance?.ProductModelExtensions.FirstOrDefault(a => a.ExtensionKey == "POWER_LOADING");
                if (extension != null)
                {
                    try
                    {
                        PowerRatings = JsonConvert.DeserializeObject<List<PowerLoadingItem>>(extension.Value);

                        // A JSON literal "null" deserializes to null, and Any() would then throw.
                        // That exception is caught and logged below.
                        if (!PowerRatings.Any())
                        {
                            Logger.LogEvent($"No power ratings for appliance {Appliance.ApplianceId}, model {Appliance.ApplianceModelId}. Add ratings to extension table");
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.LogException("SetupDisplay", GetType().ToString());
                    }
                }
            }

            ShowMinTemp = SetpointRangeParameter != null;
            ShowMaxTemp = SetpointRangeParameter != null;
            ShowTemperatureUnit = TemperatureUnitParameter != null;
            ShowSpConfig = SpConfigParameter != null;
            ShowChargeController = SlaveDeviceParameter != null;
            ShowSlaveDevice = SlaveDeviceParameter != null;

            SlaveDeviceToggleValue = SlaveDeviceParameter?.IsActive ?? false;
            SlaveDeviceSubTitle = SlaveDeviceToggleValue ? LanguageResources.Enabled : LanguageResources.Disabled;

            ShowAdditionalCharge = AdditionalChargeParameter != null;
            ShowChargeTimes = ChargeTimesParameter != null;
            ShowInstallerOptions = ChargeTimesParameter != null;
            ShowFactoryReset = FactoryResetParameter != null;

            IsSecurityEnabled = SecurityParameter?.GetToggleStatus() ?? false;
        }
        #endregion

        #region Commands

        private async void ExecuteCloseCommand(object obj)
        {
            // CanNavigate acts as a re-entrancy guard shared by every command and write. A second
            // tap while one operation runs is ignored. It is always reset in finally, so an
            // exception cannot leave the page locked.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {

                    // Return the selected profile
                    NavigationParameters param = new NavigationParameters();
                    param.Add("editedProfile", SelectedToolkitProfile);

                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    ex.LogException("ExecuteCloseCommand", GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The command parameter is the row index as a string. Each case either opens an editor
        /// page or dialog, and the chosen value comes back later through OnNavigatedTo or a dialog
        /// item action.
        /// </summary>
        private async void ExecuteEditSettingCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    switch (obj)
                    {
                        // Work out where the command has come from
                        case "0"://maximum temperature

                            // Change page to maximum value
                            NavigationParameters maximumSetpoint = new NavigationParameters();
                            maximumSetpoint.Add("setTemperatureMode", Constants.eSetTemperatureModes.MaximumSetpoint);
                            // The maximum setpoint can be picked from 18 to 30 and the minimum
                            // from 7 to 18, so 18 is the only value both ranges share.
                            maximumSetpoint.Add("min", (short)18);
                            maximumSetpoint.Add("max", (short)30);
                            maximumSetpoint.Add("value", SetpointRangeParameter.Max);
                            await NavigationService.NavigateAsync("SetTemperaturePage", maximumSetpoint);
                            break;

                        case "1"://minimum temperature

                            // Change page to minimum value
                            NavigationParameters minimumSetpoint = new NavigationParameters();
                            minimumSetpoint.Add("setTemperatureMode", Constants.eSetTemperatureModes.MinimumSetpoint);
                            minimumSetpoint.Add("min", (short)7);
                            minimumSetpoint.Add("max", (short)18);
                            minimumSetpoint.Add("value", SetpointRangeParameter.Min);
                            await NavigationService.NavigateAsync("SetTemperaturePage", minimumSetpoint);
                            break;

                        case "2"://temperature unit

                            ContextDialogConfig tempConfig = new ContextDialogConfig();
                            tempConfig.ShowLines = false;

                            var tempItems = new System.Collections.ObjectModel.ObservableCollection<ContextDialogItem>();
                            tempItems.Add(new ContextDialogItem() { Text = LanguageResources.Fahrenheit, Action = async () => await WriteTemperatureUnit(Constants.ETemperatureUnit.Fahrenheit) });
                            tempItems.Add(new ContextDialogItem() { Text = LanguageResources.Celsius, Action = async () => await WriteTemperatureUnit(Constants.ETemperatureUnit.Celsius) });
                            tempConfig.ContextItems = tempItems;

                            var tempContextParam = new NavigationParameters()
                                {
                                    {"config", tempConfig }
                                };

                            await NavigationService.NavigateAsync("CommonContextDialog", tempContextParam);
                            break;

                        case "3"://room offset up

                            // A controlled appliance's offset cannot be edited, so the tap does
                            // nothing.
                            if (IsApplianceControlled)
                                break;

                            // Change page to offset the room temp
                            NavigationParameters roomTemperatureOffset = new NavigationParameters();
                            roomTemperatureOffset.Add("setTemperatureMode", Constants.eSetTemperatureModes.RoomTemperatureOffset);
                            // The offset runs from -3 to 3 °C in 0.1 steps, and is shown in
                            // Celsius whatever the global unit, because conversion is turned off.
                            roomTemperatureOffset.Add("min", (short)-3);
                            roomTemperatureOffset.Add("max", (short)3);
                            roomTemperatureOffset.Add("unit", "°C");
                            roomTemperatureOffset.Add("value", SpConfigParameter.Offset);
                            roomTemperatureOffset.Add("tickFrequency", 0.1);
                            roomTemperatureOffset.Add("convertDisplayedTempToGlobalUnit", false);
                            await NavigationService.NavigateAsync("SetTemperaturePage", roomTemperatureOffset);

                            break;

                        case "4"://additional charge

                            if (IsApplianceControlled)
                                break;

                            ContextDialogConfig config = new ContextDialogConfig();
                            config.ShowLines = false;

                            var timeItems = new System.Collections.ObjectModel.ObservableCollection<ContextDialogItem>();
                            // The options map straight to hours through the enum's numeric value,
                            // which WriteAdditionalChargeUnitAsync casts to short.
                            timeItems.Add(new ContextDialogItem() { Text = LanguageResources.ZeroH, Action = async () => await WriteAdditionalChargeUnitAsync(Constants.EAdditionalChargeHour.ZeroHours) });
                            timeItems.Add(new ContextDialogItem() { Text = LanguageResources.OneH, Action = async () => await WriteAdditionalChargeUnitAsync(Constants.EAdditionalChargeHour.OneHours) });
                            timeItems.Add(new ContextDialogItem() { Text = LanguageResources.TwoH, Action = async () => await WriteAdditionalChargeUnitAsync(Constants.EAdditionalChargeHour.TwoHours) });
                            timeItems.Add(new ContextDialogItem() { Text = LanguageResources.ThreeH, Action = async () => await WriteAdditionalChargeUnitAsync(Constants.EAdditionalChargeHour.ThreeHours) });
                            timeItems.Add(new ContextDialogItem() { Text = LanguageResources.FourH, Action = async () => await WriteAdditionalChargeUnitAsync(Constants.EAdditionalChargeHour.FourHours) });
                            timeItems.Add(new ContextDialogItem() { Text = LanguageResources.FiveH, Action = async () => await WriteAdditionalChargeUnitAsync(Constants.EAdditionalChargeHour.FiveHours) });
                            timeItems.Add(new ContextDialogItem() { Text = LanguageResources.SixH, Action = async () => await WriteAdditionalChargeUnitAsync(Constants.EAdditionalChargeHour.SixHours) });
                            timeItems.Add(new ContextDialogItem() { Text = LanguageResources.SevenH, Action = async () => await WriteAdditionalChargeUnitAsync(Constants.EAdditionalChargeHour.SevenHours) });
                            config.ContextItems = timeItems;

                            var contextParam = new NavigationParameters()
                            {
                                {"config", config }
                            };

                            await NavigationService.NavigateAsync("CommonContextDialog", contextParam);

                            break;

                        case "5"://charge times

                            NavigationParameters param = new NavigationParameters();
                            param.Add("toolkitProfile", _selectedToolkitProfile);
                            param.Add("isServerProfile", _isServerProfile);
                            param.Add("isDefaultProfile", IsDefaultProfile);
                            param.Add("appliance", Appliance);
                            await NavigationService.NavigateAsync("PeriodDetailsPage", param);

                            break;

                        case "6"://power loading

                            // Nothing opens when no ratings were loaded in SetupDisplay.
                            if (PowerRatings.Any())
                            {
                                var context = _dialogContext.PowerLoadingContext;

                                ContextDialogConfig powerConfig = new ContextDialogConfig();
                                powerConfig.ShowLines = false;

                                var powerItems = new System.Collections.ObjectModel.ObservableCollection<ContextDialogItem>();

                                foreach (var powerLoadingItem in PowerRatings)
                                {
                                    // Each item's closure captures its own loop variable, because
                                    // C# 5 and later give foreach a fresh variable per iteration.
                                    string rating = (powerLoadingItem).FriendlyRating;
                                    powerItems.Add(new ContextDialogItem()
                                    {
                                        Text = rating,
                                        Action = async () =>
                                        {
                                            // Gives the context dialog time to close before the
                                            // verify page is pushed. Navigating while the dialog
                                            // is still dismissing can fail.
                                            await Task.Delay(100);
                                            await OpenPowerLoadingConfirmation(powerLoadingItem);
                                        }
                                    });
                                }

                                powerConfig.ContextItems = powerItems;

                                var powerParam = new NavigationParameters()
                                    {
                                        {"config", powerConfig }
                                    };

                                await NavigationService.NavigateAsync("CommonContextDialog", powerParam);
                            }

                            break;
                    }
                }
                catch (Exception ex)
                {
                    ex.LogException("ExecuteEditSettingCommand", GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Asks the user to confirm before changing the rating. Choosing the rating already set
        /// does nothing, and so does a null item. The confirmed item comes back through
        /// "paramsToPassOn" in OnNavigatedTo, which then performs the write.
        /// </summary>
        private async Task OpenPowerLoadingConfirmation(PowerLoadingItem powerLoadingItem)
        {
            if (powerLoadingItem == null)
            {
                return;
            }

            // Requires PowerLoadingParameter to be present. The picker row is shown only in that
            // case, so it always is here.
            if (powerLoadingItem.Rating == PowerLoadingParameter.Element1Power)
            {
                return; //is same power  
            }

            NavigationParameters powerLoading = new NavigationParameters()
                {
                    { "selectedProducts", new List<ToolkitAppliance> { ToolkitAppliance } },
                    { "mode", Constants.eMode.PowerLoading },
                    { "paramsToPassOn" , new NavigationParameters()
                        {
                            { "PowerRatingItem" , powerLoadingItem }
                        }
                    }
                };

            await NavigationService.NavigateAsync("DialogContextVerify", powerLoading);
        }

        private async void ExecuteOpenTooltipCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    switch (obj.ToString())
                    {
                        case "0"://adaptive start

                            MultiParagraphContent algorithmMessage = MobileControls.Common.CommonDialogContentTypes.GetMultiParagrah();

                            if (IsApplianceControlled)
                            {
                                algorithmMessage.TextCollection.Add(new Paragraph() { Text = string.Format(LanguageResources.ChargeAlgorithmDesc, LanguageResources.ControlledAppliance, System.Environment.NewLine) });
                            }
                            else
                            {
                                algorithmMessage.TextCollection.Add(new Paragraph() { Text = string.Format(LanguageResources.ChargeAlgorithmDesc, string.Empty, string.Empty) });
                            }

                            algorithmMessage.TextCollection.Add(new Paragraph()
                            {
                                Text = LanguageResources.LearnMore,
                                Link = "AdaptiveStartInfoPage",
                                OpenLinkCommand = new Command(async () =>
                                {
                                    await NavigationService.NavigateAsync("ChargeSettingsInfoPage");
                                })
                            });

                            CommonDialogConfig algorithmMessageConfig = new CommonDialogConfig(algorithmMessage);
                            algorithmMessageConfig.TitleText = LanguageResources.ChargeAlgorithm;
                            List<DialogButton> algoritmMessageButtons = new List<DialogButton>();
                            algoritmMessageButtons.Add(new DialogButton() { ButtonText = LanguageResources.OKUppercase, IsBold = true, TextColor = Color.FromHex("#0098D6") });
                            algorithmMessageConfig.Buttons = algoritmMessageButtons;
                            
                            var commonDialogParam = new NavigationParameters()
                            {
                                {"commonDialogConfig", algorithmMessageConfig }
                            };

                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                            break;
                        case "1"://slave device

                            await ShowSimpleDialogMessage(_dialogMessages.SlaveHeaterModeTooltip);
                            break;
                        case "2"://charge algorithm

                            MultiParagraphContent algorithmMessageTemp = MobileControls.Common.CommonDialogContentTypes.GetMultiParagrah();

                            if (IsApplianceControlled)
                            {
                                algorithmMessageTemp.TextCollection.Add(new Paragraph() { Text = string.Format(LanguageResources.ChargeAlgorithmDesc, LanguageResources.ControlledAppliance, System.Environment.NewLine) });
                            }
                            else
                            {
                                algorithmMessageTemp.TextCollection.Add(new Paragraph() { Text = string.Format(LanguageResources.ChargeAlgorithmDesc, string.Empty, string.Empty) });
                            }

                            algorithmMessageTemp.TextCollection.Add(new Paragraph()
                            {
                                Text = LanguageResources.LearnMore,
                                Link = "AdaptiveStartInfoPage",
                                OpenLinkCommand = new Command(async () =>
                                {
                                    await NavigationService.NavigateAsync("ChargeSettingsInfoPage");
                                })
                            });

                            CommonDialogConfig algorithmMessageConfigTemp = new CommonDialogConfig(algorithmMessageTemp);
                            algorithmMessageConfigTemp.TitleText = LanguageResources.ChargeAlgorithm;
                            List<DialogButton> algoritmMessageButtonsTemp = new List<DialogButton>();
                            algoritmMessageButtonsTemp.Add(new DialogButton() { ButtonText = LanguageResources.OKUppercase, IsBold = true, TextColor = Color.FromHex("#0098D6") });
                            algorithmMessageConfigTemp.Buttons = algoritmMessageButtonsTemp;

                            var commonDialogParamTemp = new NavigationParameters()
                            {
                                {"commonDialogConfig", algorithmMessageConfigTemp }
                            };

                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParamTemp);
                            break;
                        case "3"://temp unit

                            await ShowSimpleDialogMessage(_dialogMessages.TemperatureUnitTooltip);
                            break;
                        case "4"://factory reset

                            await ShowSimpleDialogMessage(_dialogMessages.FactoryResetTooltip);
                            break;
                        case "5"://room temperature offset

                            var message = _dialogMessages.RoomTemperatureOffsetTooltip;

                            await ShowSimpleDialogMessage(message);
                            break;
                        case "6"://power loading

                            await ShowSimpleDialogMessage(_dialogMessages.PowerLoadingTooltip);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ex.LogException("ExecuteOpenTooltipCommand", GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The toggle passes its new state as a bool. If the write fails, the switch is reverted to
        /// oldStatus, and the subtitle is recomputed in finally from whatever the toggle ends up
        /// showing.
        /// </summary>
        private async void ExecuteToggleSlaveDeviceCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the slave device toggle. Appliance Id: {Appliance?.ApplianceId}");
            if (CanNavigate)
            {
                // Starts as true so that if the cast below throws, the toggle is reset to enabled.
                bool oldStatus = true;
                CanNavigate = false;
                try
                {
                    bool newStatus = (bool)obj;

                    oldStatus = !newStatus;

                    // Skips the write when the appliance already holds the requested state.
                    if (SlaveDeviceParameter != null && SlaveDeviceParameter?.IsActive != newStatus)
                    {
                        if (_isServerProfile)
                        {
                            SlaveDeviceParameter.IsActive = newStatus;
                        }
                        else
                        {
                            using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                            {
                                var connectedDevice = _bleService.GetConnectedDevice();

                                if (connectedDevice == null)
                                {
                                    throw new MobileControls.Common.Utils.DeviceNotConnectedException("No device is connected");
                                }

                                Logger.LogEvent($"Calling appliance to write slave device. Old Value: {!newStatus}. New Value: {newStatus}. Appliance Id: {connectedDevice?.ApplianceId}");

                                var writeResult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new SlaveDeviceParameter() { IsActive = newStatus} });
                                
                                if (writeResult.FailedParams.Count > 0)
                                {
                                    var details = string.Join(",", writeResult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                                    throw new CharacteristicFailedWriteException($"{writeResult.FailedParams.Count} parameters failed to write.  {details}");
                                }

                                Logger.LogEvent($"Write result returned ok - assume appliance updated. Slave device: {newStatus}. Appliance Id: {connectedDevice?.ApplianceId}");


                            }

                            // The local state is updated only after a write with no failed
                            // parameters. Any failure throws before this line.
                            SlaveDeviceParameter.IsActive = newStatus;
                        }
                    }
                }
                catch (Exception ex)
                {
                    SlaveDeviceToggleValue = oldStatus;
                    HandleError(ex, "ExecuteToggleSlaveDeviceCommand", "AdvancedSettingsPageViewModel");
                }
                finally
                {
                    SlaveDeviceSubTitle = SlaveDeviceToggleValue ? LanguageResources.Enabled : LanguageResources.Disabled;
                    CanNavigate = true;
                }
            }
        }

        #endregion

        #region Write BLE Parameters

        /// <summary>
        /// Writes a new maximum. An offline profile is changed in memory and dependent setpoints
        /// are clamped locally. A live appliance is sent the range together with its current
        /// minimum, because the range is written as a pair, and dependent setpoints are then read
        /// back, because the appliance adjusts them itself.
        /// </summary>
        private async Task WriteMaxTemperatue(short temperature)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (SetpointRangeParameter != null && SetpointRangeParameter?.Max != temperature)
                    {
                        if (_isServerProfile)
                        {
                            SetpointRangeParameter.Max = temperature;

                            UpdateServerProfileParametersFollowingMinMaxChange();
                        }
                        else
                        {
                            using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                            {
                                var connectedDevice = _bleService.GetConnectedDevice();

                                if (connectedDevice == null)
                                {
                                    throw new MobileControls.Common.Utils.DeviceNotConnectedException("No device is connected");
                                }

                                Logger.LogEvent($"Calling appliance to write max temperature. Old Value: {SetpointRangeParameter.Max}. New Value: {temperature}. Appliance Id: {connectedDevice?.ApplianceId}");

                                // The unchanged minimum is sent with the new maximum. Sending only
                                // Max would write the default Min from a new parameter object.
                                var writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new SetpointRangeParameter() { Min = SetpointRangeParameter.Min, Max = temperature } });

                                if (writeresult.FailedParams.Count > 0)
                                {

                                    var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                                    throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }

                                Logger.LogEvent($"Write result returned ok - assume appliance updated. Max temperature: {temperature}. Appliance Id: {connectedDevice?.ApplianceId}");

                                // This is done before the local Max is updated, so a failure here
                                // is logged inside the refresh method and the new Max is still
                                // recorded.
                                await RefreshParametersFromDeviceFollowingMinMaxChange();
                            }
                            SetpointRangeParameter.Max = temperature;
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, "WriteMaxTemperatue", "AdvancedSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async Task WriteMinTemperatue(short temperature)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (SetpointRangeParameter != null && SetpointRangeParameter?.Min != temperature)
                    {
                        if (_isServerProfile)
                        {
                            SetpointRangeParameter.Min = temperature;

                            UpdateServerProfileParametersFollowingMinMaxChange();
                        }
                        else
                        {

                            using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                            {
                                var connectedDevice = _bleService.GetConnectedDevice();

                                if (connectedDevice == null)
                                {
                                    throw new MobileControls.Common.Utils.DeviceNotConnectedException("No device is connected");
                                }

                                Logger.LogEvent($"Calling appliance to write min temperature. Old Value: {SetpointRangeParameter.Min}. New Value: {temperature}. Appliance Id: {connectedDevice?.ApplianceId}");
                                // Same pairing as the maximum write: the current Max goes along
                                // with the new Min.
                                var writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new SetpointRangeParameter() { Max = SetpointRangeParameter.Max, Min = temperature } });

                                if (writeresult.FailedParams.Count > 0)
                                {

                                    var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                                    throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }

                                Logger.LogEvent($"Write result returned ok - assume appliance updated. Min temperature: {temperature}. Appliance Id: {connectedDevice?.ApplianceId}");

                                await RefreshParametersFromDeviceFollowingMinMaxChange();
                            }
                            SetpointRangeParameter.Min = temperature;
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, "WriteMinTemperatue", "AdvancedSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Besides the appliance setting, the app-wide unit and the unit symbol are switched. The
        /// setpoint range is then raised again so that bound displays reformat in the new unit.
        /// </summary>
        private async Task WriteTemperatureUnit(Constants.ETemperatureUnit unit)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (TemperatureUnitParameter != null && TemperatureUnitParameter?.TemperatureUnit != unit)
                    {
                        if (_isServerProfile)
                        {
                            TemperatureUnitParameter.TemperatureUnit = unit;

                            App.TemperatureUnit = unit;
                            TempUnit = App.TemperatureUnit == Constants.ETemperatureUnit.Fahrenheit ? LanguageResources.DegreesFahrenheitSymbol : LanguageResources.DegreesCelsiusSymbol;

                            //Need to raise property so it updates everywhere
                            RaisePropertyChanged("SetpointRangeParameter");
                        }
                        else
                        {
                            using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                            {
                                var connectedDevice = _bleService.GetConnectedDevice();

                                if (connectedDevice == null)
                                {
                                    throw new MobileControls.Common.Utils.DeviceNotConnectedException("No device is connected");
                                }

                                Logger.LogEvent($"Calling appliance to write temperature unit. Old Value: {TemperatureUnitParameter.TemperatureUnit}. New Value: {unit}. Appliance Id: {connectedDevice?.ApplianceId}");

                                var writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new TemperatureUnitParameter() { TemperatureUnit = unit } });
                                
                                if (writeresult.FailedParams.Count > 0)
                                {

                                    var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                                    throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }

                                Logger.LogEvent($"Write result returned ok - assume appliance updated. Temperature Unit: {unit}. Appliance Id: {connectedDevice?.ApplianceId}");
                            }
                            TemperatureUnitParameter.TemperatureUnit = unit;

                            App.TemperatureUnit = unit;
                            TempUnit = App.TemperatureUnit == Constants.ETemperatureUnit.Fahrenheit ? LanguageResources.DegreesFahrenheitSymbol : LanguageResources.DegreesCelsiusSymbol;

                            //Need to raise property so it updates everywhere
                            RaisePropertyChanged("SetpointRangeParameter");
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, "WriteTemperatureUnit", "AdvancedSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async Task WriteAdditionalChargeUnitAsync(Constants.EAdditionalChargeHour additionalChargeHour)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Relies on the enum's numeric value being the hour count, for example
                    // FourHours becoming 4.
                    short hours = (short)additionalChargeHour;

                    if (AdditionalChargeParameter != null && AdditionalChargeParameter?.Hours != hours)
                    {
                        if (_isServerProfile)
                        {
                            AdditionalChargeParameter.Hours = hours;

                            // The Hours change happens inside an object that is already assigned,
                            // so the change is raised by hand to refresh bindings to the
                            // parameter.
                            RaisePropertyChanged("AdditionalChargeParameter");
                        }
                        else
                        {
                            using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                            {
                                var connectedDevice = _bleService.GetConnectedDevice();

                                if (connectedDevice == null)
                                {
                                    throw new MobileControls.Common.Utils.DeviceNotConnectedException("No device is connected");
                                }

                                Logger.LogEvent($"Calling appliance to write additional charge. Old Value: {AdditionalChargeParameter.Hours}. New Value: {hours}. Appliance Id: {connectedDevice?.ApplianceId}");

                                var writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new AdditionalChargeParameter() { Hours = hours } });
                                
                                if (writeresult.FailedParams.Count > 0)
                                {

                                    var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                                    throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }

                                Logger.LogEvent($"Write result returned ok - assume appliance updated. AdditionalCharge: {hours}. Appliance Id: {connectedDevice?.ApplianceId}");
                            }
                            AdditionalChargeParameter.Hours = hours;

                            RaisePropertyChanged("AdditionalChargeParameter");
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, "WriteAdditionalChargeUnitAsync", "AdvancedSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async Task WriteSpConfig(double temperature)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Exact double comparison: an offset that differs only by floating-point
                    // rounding is still written.
                    if (SpConfigParameter != null && SpConfigParameter?.Offset != temperature)
                    {
                        if (_isServerProfile)
                        {
                            SpConfigParameter.Offset = temperature;
                        }
                        else
                        {
                            using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                            {
                                var connectedDevice = _bleService.GetConnectedDevice();

                                if (connectedDevice == null)
                                {
                                    throw new MobileControls.Common.Utils.DeviceNotConnectedException("No device is connected");
                                }

                                Logger.LogEvent($"Calling appliance to write sp config. Old Value: {SpConfigParameter.Offset}. New Value: {temperature}. Appliance Id: {connectedDevice?.ApplianceId}");

                                var writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new SpConfigParameter() { Offset = temperature } });
                                
                                if (writeresult.FailedParams.Count > 0)
                                {

                                    var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                                    throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }

                                Logger.LogEvent($"Write result returned ok - assume appliance updated. SpConfig: {temperature}. Appliance Id: {connectedDevice?.ApplianceId}");
                            }
                            SpConfigParameter.Offset = temperature;
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, "WriteSpConfig", "AdvancedSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// When the max/min temp show we grab the current set temp, away mode, setback, scheduled temps again from the device
        /// as they may have changed.
        /// </summary>
        private async Task RefreshParametersFromDeviceFollowingMinMaxChange()
        {
            try
            {
                // Reads back the setpoints that the appliance may have clamped to the new range.
                // Values missing from the result keep their earlier objects. A read failure is
                // only logged, so the write that came before it still counts as done.
                var result = await _bleService.ReadBluetoothParameters(new List<BluetoothParameter>() { SetbackParameter, AwayModeParameter, CurrentSetTemperatureParameter, ScheduleAndSetTemperatureParameter, RunbackSetpointParameter });
                SetbackParameter updatedSetbackParameter = result.BluetoothParameters.OfType<SetbackParameter>().FirstOrDefault();
                AwayModeParameter updatedAwayModeParameter = result.BluetoothParameters.OfType<AwayModeParameter>().FirstOrDefault();
                CurrentSetTemperatureParameter updatedCurrentSetTemperatureParameter = result.BluetoothParameters.OfType<CurrentSetTemperatureParameter>().FirstOrDefault();
                ScheduleAndSetTemperatureParameter updatedScheduleAndSetTempParameter = result.BluetoothParameters.OfType<ScheduleAndSetTemperatureParameter>().FirstOrDefault();
                RunbackSetpointParameter updatedRunbackSetpointParameter = result.BluetoothParameters.OfType<RunbackSetpointParameter>().FirstOrDefault();

                if (updatedSetbackParameter != null)
                {
                    SetbackParameter = updatedSetbackParameter;
                }
                if (updatedAwayModeParameter != null)
                {
                    AwayModeParameter = updatedAwayModeParameter;
                }
                if (updatedCurrentSetTemperatureParameter != null)
                {
                    CurrentSetTemperatureParameter = updatedCurrentSetTemperatureParameter;
                }
                if (updatedScheduleAndSetTempParameter != null)
                {
                    ScheduleAndSetTemperatureParameter = updatedScheduleAndSetTempParameter;
                }
                if (updatedRunbackSetpointParameter != null)
                {
                    RunbackSetpointParameter = updatedRunbackSetpointParameter;
                }

            }
            catch (Exception ex)
            {
                ex.LogException("RefreshParametersFromDeviceFollowingMinMaxChange",
                    GetType().ToString());
            }
        }

        /// <summary>
        /// When the max/min temp change some other params (set points such as setback, away mode, set temp, schedule and run back) may also need to change
        /// to stay within the min/max, e.g. setback temp 7 exceeds min temp 8.  This ensures settings are within new min/max
        /// </summary>
        private void UpdateServerProfileParametersFollowingMinMaxChange()
        {
            try
            {
                if (SetbackParameter != null && SetbackParameter.Temperature > SetpointRangeParameter.Max)
                {
                    SetbackParameter.Temperature = SetpointRangeParameter.Max;
                }
                if (SetbackParameter != null && SetbackParameter.Temperature < SetpointRangeParameter.Min)
                {
                    SetbackParameter.Temperature = SetpointRangeParameter.Min;
                }
                if (AwayModeParameter != null && AwayModeParameter.Temperature > SetpointRangeParameter.Max)
                {
                    AwayModeParameter.Temperature = SetpointRangeParameter.Max;
                }
                if (AwayModeParameter != null && AwayModeParameter.Temperature < SetpointRangeParameter.Min)
                {
                    AwayModeParameter.Temperature = SetpointRangeParameter.Min;
                }
                if (CurrentSetTemperatureParameter != null && CurrentSetTemperatureParameter.Temperature > SetpointRangeParameter.Max)
                {
                    CurrentSetTemperatureParameter.Temperature = SetpointRangeParameter.Max;
                }
                if (CurrentSetTemperatureParameter != null && CurrentSetTemperatureParameter.Temperature < SetpointRangeParameter.Min)
                {
                    CurrentSetTemperatureParameter.Temperature = SetpointRangeParameter.Min;
                }
                if (RunbackSetpointParameter != null && RunbackSetpointParameter.Temperature > SetpointRangeParameter.Max)
                {
                    RunbackSetpointParameter.Temperature = SetpointRangeParameter.Max;
                }
                if (RunbackSetpointParameter != null && RunbackSetpointParameter.Temperature < SetpointRangeParameter.Min)
                {
                    RunbackSetpointParameter.Temperature = SetpointRangeParameter.Min;
                }
                if (ScheduleAndSetTemperatureParameter != null)
                {
                    // Clamps every period in all three timers. A null period is skipped, but a
                    // null timer or day list throws, and that exception is caught and logged after
                    // the earlier clamps have already been applied.
                    foreach (DayData day in ScheduleAndSetTemperatureParameter.HomeAllDayTimer.DayData)
                    {
                        foreach (Period period in day.Periods)
                        {
                            if (period != null && period.Temperature > SetpointRangeParameter.Max)
                            {
                                period.Temperature = SetpointRangeParameter.Max;
                            }
                            if (period != null && period.Temperature < SetpointRangeParameter.Min)
                            {
                                period.Temperature = SetpointRangeParameter.Min;
                            }
                        }
                    }
                    foreach (DayData day in ScheduleAndSetTemperatureParameter.OutAllDayTimer.DayData)
                    {
                        foreach (Period period in day.Periods)
                        {
                            if (period != null && period.Temperature > SetpointRangeParameter.Max)
                            {
                                period.Temperature = SetpointRangeParameter.Max;
                            }
                            if (period != null && period.Temperature < SetpointRangeParameter.Min)
                            {
                                period.Temperature = SetpointRangeParameter.Min;
                            }
                        }
                    }
                    foreach (DayData day in ScheduleAndSetTemperatureParameter.UserTimer.DayData)
                    {
                        foreach (Period period in day.Periods)
                        {
                            if (period != null && period.Temperature > SetpointRangeParameter.Max)
                            {
                                period.Temperature = SetpointRangeParameter.Max;
                            }
                            if (period != null && period.Temperature < SetpointRangeParameter.Min)
                            {
                                period.Temperature = SetpointRangeParameter.Min;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogException("UpdateServerProfileParametersFollowingMinMaxChange",
                    GetType().ToString());
            }
        }
        #endregion

        #region Factory Reset

        private async void ExecuteFactoryResetCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // A factory reset is refused while the security setting is enabled.
                    if (IsSecurityEnabled)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.FactoryResetUnavailable);
                    }
                    else
                    {
                        // Only the confirm button in this dialog performs the reset. Cancel has no
                        // action.
                        var commonDialogConfig = new CommonDialogConfig(LanguageResources.FactoryReset, LanguageResources.FactoryResetDesc, String.Empty);

                        List<DialogButton> buttons = new List<DialogButton>();
                        buttons.Add(new DialogButton() { ButtonText = LanguageResources.Cancel });
                        buttons.Add(new DialogButton() { ButtonText = LanguageResources.FactoryReset, IsBold = true, TextColor = Color.FromHex("#0098D6"), ButtonAction = async () =>
                        {
                                await FactoryReset();
                        }
                                });

                        commonDialogConfig.Buttons = buttons;

                        var commonDialogParam = new NavigationParameters()
                        {
                            {"commonDialogConfig", commonDialogConfig }
                        };

                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                    }
                }
                catch (Exception ex)
                {
                    ex.LogException("ExecuteFactoryResetCommand", GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async Task FactoryReset()
        {
            Logger.LogEvent($"User has pressed the factory reset button. Appliance Id: {Appliance?.ApplianceId}");
            // If a navigation or command is still holding CanNavigate when the confirm action
            // runs, the reset is skipped without any message.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (FactoryResetParameter != null)
                    {
                        using (_dialogs.Loading(LanguageResources.Resetting, null, null, true, MaskType.Black))
                        {
                            var connectedDevice = _bleService.GetConnectedDevice();

                            if (connectedDevice == null)
                            {
                                throw new MobileControls.Common.Utils.DeviceNotConnectedException("No device is connected");
                            }

                            // Detaches the disconnect handlers before the reset is sent, so that
                            // the appliance dropping the link as it resets does not trigger the
                            // silent reconnect or the navigate-back path. Moving this after the
                            // write would let those handlers race the success page.
                            CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= Adapter_DeviceDisconnected;
                            CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;

                            Logger.LogEvent($"Calling appliance to factory reset. Appliance Id: {connectedDevice?.ApplianceId}");

                            var writeResult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter> { new FactoryResetParameter() });

                            if (writeResult.FailedParams.Count > 0)
                            {
                                var details = string.Join(",", writeResult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                                throw new CharacteristicFailedWriteException($"{writeResult.FailedParams.Count} parameters failed to write.  {details}");
                            }

                            Logger.LogEvent($"Write result returned ok - assume appliance factory reset OK. Appliance Id: {connectedDevice?.ApplianceId}");

                            // Gives the appliance 2 seconds after a successful reset write before
                            // the success page is shown.
                            await Task.Delay(2000);

                            await ProceedToFactoryResetSuccess();
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, "FactoryReset", "AdvancedSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async Task WritePowerLoadingAsync(int power)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (PowerLoadingParameter != null)
                    {
                        using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                        {
                            var connectedDevice = _bleService.GetConnectedDevice();

                            if (connectedDevice == null)
                            {
                                throw new MobileControls.Common.Utils.DeviceNotConnectedException("No device is connected");
                            }

                            Logger.LogEvent($"Calling appliance to write power loading. Old Value: {PowerLoadingParameter.Element1Power}. New Value: {power}. Appliance Id: {connectedDevice?.ApplianceId}");

                            // The power write is wrapped in test mode: it is entered before the
                            // write and always left again afterwards, even when some parameters
                            // failed. The failure check therefore comes only after test mode has
                            // been turned off, so the appliance is not left in test mode when the
                            // write throws.
                            await _bleService.WriteTestModeAsync(true);

                            var writeResult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new PowerLoadingParameter() { Element1Power = power } });

                            // Detaches the disconnect handlers after the write and before leaving
                            // test mode, so that the expected drop of the link during the mode
                            // change is not handled as an unexpected loss. The reconnect below is
                            // done explicitly instead.
                            CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= Adapter_DeviceDisconnected;
                            CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;

                            //Enter normal mode
                            await _bleService.WriteTestModeAsync(false);

                            if (writeResult.FailedParams.Count > 0)
                            {
                                var details = string.Join(",", writeResult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                                throw new CharacteristicFailedWriteException($"{writeResult.FailedParams.Count} parameters failed to write.  {details}");
                            }

                            // The local copy is updated only after every parameter was accepted,
                            // so on failure the displayed rating keeps the old value.
                            PowerLoadingParameter.Element1Power = power;

                            // Waits 9 seconds before reconnecting, because the appliance leaves
                            // test mode after the power write and needs time before a reconnect is
                            // tried. Shortening this risks a reconnect attempt against an
                            // appliance that is not yet advertising.
                            await Task.Delay(9000);

                            Logger.LogEvent($"Write result returned ok - assume appliance updated. Power Loading: {power}. Appliance Id: {connectedDevice?.ApplianceId}");

                            await InitiateConnectionOverBLE(Constants.EConnectToApplianceMode.Reconnect);
                        }

                        RaisePropertyChanged("PowerLoadingParameter");
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, "WritePowerLoadingAsync", "AdvancedSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async Task ProceedToFactoryResetSuccess()
        {
            // Uses Appliance without a null check. The reset row is shown only when the appliance
            // model provides a factory reset parameter, so an appliance is present here.
            NavigationParameters param = new NavigationParameters()
                {
                    { "pageTitle", LanguageResources.FactoryReset },
                    { "subtitle", Appliance.FriendlyName},
                    { "body", LanguageResources.FactoryResetSuccess },
                    { "image", Appliance.ProductImage },
                    { "buttonText", LanguageResources.OKUppercase },
                    { "paramsToPassOn", new NavigationParameters()
                        {
                            { "loadFromCache", true }
                        }
                    }
                };

            // Pops two pages and pushes the success page in their place. The nested
            // "loadFromCache" flag is forwarded to whichever page the success page leads to.
            await NavigationService.NavigateAsync(@"../../SuccessPage", param);
        }
        #endregion
    }
}
