/*
 * Lets the user pick a power rating for an appliance and write it to the device over Bluetooth.
 * Initialize reads the current power loading from the device, builds the list of choices from a
 * JSON product-model extension and preselects one entry. The selection command keeps at most one
 * item selected. The next command writes the chosen rating only when it differs from the value
 * read; otherwise it goes straight to the success page. CanNavigate is shared by the close and
 * write paths so that overlapping actions are refused, and OnNavigatedTo also moves to success
 * when navigation brings updateDisplay or connected set to true.
 */
using Acr.UserDialogs;
using ConfigR.Common.Constants;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Model;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using MobileControls.Utils;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Logger = MobileControls.Common.Utils.Logger;
namespace ConfigR.ViewModels
{
    /// <summary>
    /// _bleService, _dialogs, Appliance, CanNavigate and HandleError come from the base class and
    /// are shared by every method here.
    /// </summary>
    public class PowerRatingViewModel : BaseViewModelWithBLE
    {
        #region Constructor

        /// <summary>
        /// CanNavigate starts true so the first close or write can pass its guard.
        /// </summary>
        public PowerRatingViewModel(INavigationService navigationService, DialogMessages dialogMessages, ContextMessages dialogContext, BLEService bleservice)
            : base(navigationService, dialogMessages, bleservice)
        {
            NextCommand = new Command(ExecuteNextCommand);
            PowerRatingSelectedCommand = new Command(ExecutePowerRatingSelectedCommand);
            CanNavigate = true;
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        #endregion

        #region Properties

        public ICommand PowerRatingSelectedCommand { get; set; }

        /// <summary>
        /// Stays null until Initialize finds a POWER_LOADING extension on the appliance, so it is
        /// also null when the Bluetooth read fails.
        /// </summary>
        private ObservableCollection<PowerLoadingItem> _powerRatings;

        public ObservableCollection<PowerLoadingItem> PowerRatings
        {
            get => _powerRatings;
            set => SetProperty(ref _powerRatings, value);
        }

        /// <summary>
        /// Holds the value read from the device and is updated after a confirmed write, so pressing
        /// Next again with the same rating skips the write.
        /// </summary>
        private PowerLoadingParameter powerLoadingParameter;
        public PowerLoadingParameter PowerLoadingParameter
        {
            get => powerLoadingParameter;
            set => SetProperty(ref powerLoadingParameter, value);
        }

        public ICommand NextCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        #endregion

        #region Overridden Functions

        /// <summary>
        /// Nothing is loaded unless the parameters carry an appliance. Because the method is async
        /// void, every failure is caught and logged here and the list stays unset.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("appliance"))
                {
                    Appliance = parameters.GetValue<Appliance>("appliance");

                    var result = await _bleService.ReadBluetoothParameters(new List<BluetoothParameter>()
                    {
                        new PowerLoadingParameter(),
                    });
                    // Only a result holding exactly one parameter is used; the cast gives null if
                    // that parameter is of another type, and no list is then built.
                    if (result.BluetoothParameters.Count == 1)
                    {
                        PowerLoadingParameter = result.BluetoothParameters.FirstOrDefault() as PowerLoadingParameter;
                    }

                    if (PowerLoadingParameter != null)
                    {
                        // The first extension with this key is used, and its value must be a JSON
                        // array of PowerLoadingItem.
                        var extensions = Appliance.ProductModelExtensions.FirstOrDefault(a => a.ExtensionKey == "POWER_LOADING");
                        if (extensions != null)
                        {
                            var ratings = JsonConvert.DeserializeObject<List<PowerLoadingItem>>(extensions.Value);

                            PowerRatings = new ObservableCollection<PowerLoadingItem>(ratings);

                            // Preselects the rating read from the appliance, or the model's
                            // default when that value is not in the list.
                            var currentListed = PowerRatings.Any(r => r.Rating == PowerLoadingParameter.Element1Power);
                            // Example: choices 1000, 2000 (default) and 3000. A device value of
                            // 3000 selects only 3000, while a device value of 2500 matches
                            // nothing, so 2000 is selected through isDefault.
                            foreach (var rating in PowerRatings)
                            {
                                rating.IsSelected = currentListed ? rating.Rating == PowerLoadingParameter.Element1Power : rating.isDefault;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), nameof(PowerRatingViewModel));
            }
        }


        /// <summary>
        /// Either flag being true is enough; a missing key counts as false.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if ((parameters.ContainsKey("updateDisplay") && parameters.GetValue<bool>("updateDisplay")) ||
                (parameters.ContainsKey("connected") && parameters.GetValue<bool>("connected")))
            {
                await ProceedToSuccess();
            }
        }

    #endregion

    #region Protected Methods
    /// <summary>
    /// Connection events are ignored on this page, and each handler returns an already completed
    /// task.
    /// </summary>
    public override Task DeviceConnected()
        {
            // Do nothing
            return Task.FromResult(true);
        }

        public override Task DeviceConnectionLostAndNotRepairable()
        {
            // Do nothing
            return Task.FromResult(true);
        }

        public override Task DeviceConnectionLost()
        {
            // Do nothing
            return Task.FromResult(true);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Asks for confirmation before leaving. The No button has no action, and Yes goes back
        /// with loadFromCache. The finally resets CanNavigate once NavigateAsync to the dialog
        /// returns.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    CommonDialogConfig cdc = new CommonDialogConfig(
                       header: LanguageResources.AreYouSureTitle,
                       message: LanguageResources.AreYouSureYouWantToCancelPowerRating,
                       COBannerIconImageName: "",
                       messageReference: nameof(ExecuteCloseCommand))
                    {
                        Buttons = new List<DialogButton>()
                    {
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.NoUppercase,
                        },
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.YesUppercase,
                            ButtonAction = async () => {
                                        // The Yes action handles CanNavigate itself because it
                                        // runs when the button is pressed, outside this method's
                                        // try/finally.
                                        CanNavigate = false;
                                        try
                                        {
                                            var param = new NavigationParameters
                                            {
                                                { "loadFromCache", true }
                                            };
                                            await Task.Delay(100);
                                            await NavigationService.GoBackAsync(param);
                                        }
                                        finally
                                        {
                                            CanNavigate = true;
                                        }
                                    }
                        }
                    }
                    };


                    NavigationParameters commonDialogParam = new NavigationParameters()
                    {
                       { "commonDialogConfig",cdc}
                    };
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), nameof(PowerRatingViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Keeps a single selection by clearing every item and then marking the tapped one. An
        /// argument that is not a PowerLoadingItem leaves nothing selected.
        /// </summary>
        private void ExecutePowerRatingSelectedCommand(object obj)
        {
            foreach (var rating in PowerRatings)
            {
                rating.IsSelected = false;
            }
            
            if (obj is PowerLoadingItem powerRating)
            {
                powerRating.IsSelected = true;
            }
        }

        /// <summary>
        /// Example: with 2000 selected and 3000 read from the device, 2000 is written. If the
        /// selection equals the value read, or nothing is selected, the method goes to success
        /// without writing.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            var powerRating = PowerRatings?.FirstOrDefault(a => a.IsSelected);
            if (powerRating != null && powerRating.Rating != PowerLoadingParameter.Element1Power)
            {
                await WritePowerLoadingAsync(powerRating.Rating);
            }
            else
            {
                await ProceedToSuccess();
            }
        }

        /// <summary>
        /// Returns at once if another guarded action is running. The loading dialog is shown for
        /// the whole write-and-reconnect sequence and is closed when the using block ends.
        /// </summary>
        private async Task WritePowerLoadingAsync(int power)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (PowerLoadingParameter != null)
                    {
                        using (_dialogs.Loading(LanguageResources.Saving))
                        {
                            var connectedDevice = _bleService.GetConnectedDevice();

                            if (connectedDevice == null)
                            {
                                // The exception is caught below and reported through HandleError.
                                throw new DeviceNotConnectedException("No device is connected");
                            }

                            Logger.LogEvent($"Calling appliance to write power loading. Old Value: {PowerLoadingParameter.Element1Power}. New Value: {power}. Appliance Id: {connectedDevice?.ApplianceId}", nameof(WritePowerLoadingAsync), nameof(PowerRatingViewModel));
                            // Test mode is switched on before the write and off after it, in that
                            // order.
                            await _bleService.WriteTestModeAsync(true);
                            var writeResult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>()
                            {
                                new PowerLoadingParameter()
                                {
                                    Element1Power = power,
                                }
                            });
                            await _bleService.WriteTestModeAsync(false);

                            // Example: two failed parameters with keys 3 and 7 give the message "2
                            // parameters failed to write.  ParamId:3,ParamId:7".
                            if (writeResult.FailedParams.Count > 0)
                            {
                                var details = string.Join(",", writeResult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                throw new CharacteristicFailedWriteException($"{writeResult.FailedParams.Count} parameters failed to write.  {details}");
                            }

                            // The local copy is changed only after the write reports no failures.
                            PowerLoadingParameter.Element1Power = power;
                            Logger.LogEvent($"Write result returned ok - assume appliance updated. Power Loading: {power}. Appliance Id: {connectedDevice?.ApplianceId}", nameof(WritePowerLoadingAsync), nameof(PowerRatingViewModel));

                            await Task.Delay(9000); // wait for the connection to drop temporarily.

                            // Reconnects if the device did not come back on its own during the
                            // wait.
                            await CheckIfDeviceStillConnectedAndReconnectIfNeeded();

                            Logger.LogEvent($"Write result returned ok - assume appliance updated. Power Loading: {power}. Appliance Id: {connectedDevice?.ApplianceId}", nameof(WritePowerLoadingAsync), nameof(PowerRatingViewModel));
                        }


                        // Element1Power was changed inside the object, which SetProperty cannot
                        // detect, so bindings are told explicitly.
                        RaisePropertyChanged(nameof(PowerLoadingParameter));
                    }
                }
                catch (Exception ex)
                {
                    // A null message is passed, so the base class decides what the user sees.
                    HandleError(ex, nameof(WritePowerLoadingAsync), nameof(PowerRatingViewModel), null);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The "../" prefix makes Prism remove this page from the stack before showing SuccessPage.
        /// paramsToPassOn carries loadFromCache for the success page to forward.
        /// </summary>
        private async Task ProceedToSuccess()
        {
            var param = new NavigationParameters
            {
                { "pageTitle", LanguageResources.ProductAdded },
                { "subtitle", Appliance.FriendlyName },
                { "body", LanguageResources.WasAddedToYourProductList },
                { "image", Appliance.ProductImage },
                { "buttonText", LanguageResources.OKUppercase },
                { "paramsToPassOn", new NavigationParameters{
                    {"loadFromCache", true}
                } }
            };

            await NavigationService.NavigateAsync("../SuccessPage", param);
        }

        #endregion
    }
}
