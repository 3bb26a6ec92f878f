/*
 * Provides an abstract base for view models that connect to an appliance over Bluetooth LE and
 * react when that link drops. InitiateConnectionOverBLE checks the Bluetooth permission and the
 * adapter state and stores the requested mode and firmware flag in fields. It then shows an
 * enable-Bluetooth dialog or, after a location check where needed, navigates to
 * DialogConnectToApplianceBLE with those values. When the page is navigated to with a
 * connectionResult parameter, OnNavigatedTo either calls the subclass's DeviceConnected or shows a
 * retry or cancel dialog chosen by the result and mode. Adapter disconnect events are subscribed
 * on each arrival, removed on leaving, and routed to the subclass's DeviceConnectionLost.
 */
using ConfigR.Common.Constants;
using ConfigR.Common.DependancyService;
using ConfigR.Model;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// Subclasses supply the three abstract reactions at the end, and the rest of the class drives
    /// the permission, adapter-state and dialog sequence around them. Every dialog here is a page
    /// reached through the base class's NavigationService, and each of its buttons calls
    /// GoBackAsync itself.
    /// </summary>
    public abstract class BaseViewModelWithBLE : BaseViewModel
    {
        /// <summary>
        /// Source of the currently connected device; within this class it is read only by
        /// CheckIfDeviceStillConnectedAndReconnectIfNeeded, to compare that device's name with the
        /// appliance's BLE identifier.
        /// </summary>
        protected readonly BLEService _bleService;
        /// <summary>
        /// Supplies the title and detail for the enable-Bluetooth and peer-removed dialogs;
        /// BluetoothIsOff and the peer-removed case write a new Detail before building their
        /// dialogs.
        /// </summary>
        protected readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Mode from the last InitiateConnectionOverBLE call. It is kept in a field because
        /// BluetoothIsOn may run later from the StateChanged handler, after that call has returned,
        /// and still has to forward the mode to the connect page.
        /// </summary>
        private EConnectToApplianceMode _mode;
        /// <summary>
        /// Firmware flag from the same call, stored for the same reason and forwarded as the
        /// firmware parameter by the location-checked branch of BluetoothIsOn.
        /// </summary>
        private bool _firmware;

        private Appliance _appliance;

        /// <summary>
        /// Reset to true on every OnNavigatedTo, then overwritten by a checkIfDeviceIsConnected
        /// parameter and forced to false when a connectionResult parameter arrives. Every dialog
        /// button in this class goes back with that parameter set to false, so returning from one
        /// of these dialogs leaves the flag false for whatever reads it afterwards.
        /// </summary>
        public bool _checkIfDeviceIsConnected = true;

        /// <summary>
        /// Keeps the collaborators and passes the navigation service to the base view model; no
        /// Bluetooth event is subscribed until OnNavigatedTo runs.
        /// </summary>
        public BaseViewModelWithBLE(INavigationService navigationService, DialogMessages dialogMessages, BLEService bleService)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _bleService = bleService;
        }

        /// <summary>
        /// Appliance being connected to. It is filled from the appliance navigation parameter in
        /// Initialize, passed on to AddProductBLEPage by ExecuteConnect, and read with ?. in log
        /// messages so that logging still works when it is null.
        /// </summary>
        public Appliance Appliance
        {
            get { return _appliance; }
            set { SetProperty(ref _appliance, value); }
        }

        /// <summary>
        /// Copies the appliance parameter when present; when the key is absent, Appliance keeps the
        /// value it already had, which is null on a fresh instance.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("appliance"))
            {
                Appliance = parameters.GetValue<Appliance>("appliance");
            }
        }

        /// <summary>
        /// Runs on each arrival at the page: it re-registers the disconnect handlers, resolves the
        /// connection-check flag and, if the navigation carries a connectionResult, reacts to that
        /// outcome. Because it is async void, callers cannot await it, and any exception is caught
        /// by the outer try and only logged.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                // Start from the default, so that a false value left by an earlier return from a
                // dialog does not carry over into a plain navigation without parameters.
                _checkIfDeviceIsConnected = true;

                //Unsubscribe to making sure we only have it on a single instance
                //(double safety - ViewModels don't always destroy)
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= Adapter_DeviceDisconnected;

                //Subscribe to disconnection event
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                // Both events go to the same handler, so a regular disconnect and an unexpected
                // loss lead to the same subclass reaction.
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost += Adapter_DeviceDisconnected;

                // check if we are returning from the connection dialog
                if (parameters.ContainsKey("checkIfDeviceIsConnected"))
                {
                    // An explicit value from the navigating page overrides the default true; every
                    // GoBackAsync in this class passes false here.
                    _checkIfDeviceIsConnected = parameters.GetValue<bool>("checkIfDeviceIsConnected");
                }

                // check if we are returning from the connection dialog
                if (parameters.ContainsKey("connectionResult"))
                {
                    // A connection result means the connect flow has just finished, so the flag is
                    // cleared whatever value the previous step gave it.
                    _checkIfDeviceIsConnected = false;

                    var connectionResult = parameters.GetValue<EConnectToApplianceResult>("connectionResult");
                    // The mode separates a first connection from a reconnect after a lost link. It
                    // selects between the lost-connection dialogs and the cannot-connect dialogs
                    // below.
                    var connectToApplianceMode = parameters.GetValue<EConnectToApplianceMode>("connectToApplianceMode");

                    try
                    {
                        // Navigation is blocked while a result is handled, and the finally block
                        // re-enables it once the switch finishes. That point comes after the
                        // navigation to a dialog has been awaited, not after the user presses one
                        // of its buttons, because the buttons run in separate lambdas later.
                        CanNavigate = false;

                        // The switch only decides which message or page comes next; none of its
                        // branches touches the Bluetooth adapter directly.
                        switch (connectionResult)
                        {
                            case EConnectToApplianceResult.ConnectionSucceeded:
                                // Only success hands control straight to the subclass; every other
                                // result ends in a dialog.
                                await DeviceConnected();
                                break;

                            case EConnectToApplianceResult.BLEIsNotTurnedOn:
                                // In Reconnect mode, every failure result except the peer-removed
                                // one shows the same lost-connection dialog. Its buttons either
                                // give up through DeviceConnectionLostAndNotRepairable or retry
                                // through ExecuteConnect.
                                if (connectToApplianceMode == EConnectToApplianceMode.Reconnect)
                                {
                                    Logger.LogEvent($"Bluetooth is not turned on. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());

                                    // Both automatic-close properties are turned off, and each
                                    // button performs its own GoBackAsync before acting.
                                    var config = new CommonDialogConfig(LanguageResources.DeviceConnectionHasBeenLost, LanguageResources.DeviceConnectionHasBeenLostDetail, "", "OnNavigatedTo")
                                    {
                                        CloseAutomaticallyWhenPressingButtons = false,
                                        CloseWhenBackgroundIsClicked = false,
                                        Buttons = new System.Collections.Generic.List<DialogButton>()
                                    {
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.Cancel,
                                            ButtonAction = async () =>
                                            {
                                                // The dialog is left first, with
                                                // checkIfDeviceIsConnected set to false so that the
                                                // OnNavigatedTo running on return does not leave the
                                                // flag at true. Only after that does the subclass
                                                // get to react.
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                                Logger.LogEvent($"Device disconnected and user does not want to retry. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                                // Giving up hands control to the subclass, which
                                                // decides what a connection that cannot be restored
                                                // means for its page.
                                                await DeviceConnectionLostAndNotRepairable();
                                            }
                                        },
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.TryAgain,
                                            IsBold = true,
                                            TextColor = Color.FromHex("#0098D6"),
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                                Logger.LogEvent($"Device disconnected - user is retrying the connection. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                                // A retry goes through ExecuteConnect, which
                                                // restarts the flow in place on the add-product view
                                                // model and otherwise opens AddProductBLEPage for
                                                // this appliance.
                                                await ExecuteConnect();
                                            }
                                        }
                                    }
                                    };

                                    var commonDialogParam = new NavigationParameters
                                    {
                                        { "commonDialogConfig", config }
                                    };

                                    // The dialog is shown as the page named CommonDialog, and its
                                    // whole configuration is passed as a single parameter.
                                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                                }
                                else
                                {
                                    Logger.LogEvent($"Bluetooth is not turned on. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());

                                    // Outside Reconnect mode, Bluetooth being off gets the simple
                                    // enable-Bluetooth message instead of a dialog with a retry
                                    // button.
                                    await ShowSimpleDialogMessage(_dialogMessages.BLEPleaseEnableBluetooth, true);
                                }
                                break;

                            // The scan ended without finding the appliance.
                            case EConnectToApplianceResult.BLEScanTimeout:
                                if (connectToApplianceMode == EConnectToApplianceMode.Reconnect)
                                {
                                    Logger.LogEvent($"Could not find device when scanning - scan timeout. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());

                                    // Same lost-connection dialog as in the Bluetooth-off case;
                                    // the two cases differ only in what is logged.
                                    var config = new CommonDialogConfig(LanguageResources.DeviceConnectionHasBeenLost, LanguageResources.DeviceConnectionHasBeenLostDetail, "", "OnNavigatedTo")
                                    {
                                        CloseAutomaticallyWhenPressingButtons = false,
                                        CloseWhenBackgroundIsClicked = false,
                                        Buttons = new System.Collections.Generic.List<DialogButton>()
                                    {
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.Cancel,
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                                Logger.LogEvent($"Device disconnected and user does not want to retry. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                                await DeviceConnectionLostAndNotRepairable();
                                            }
                                        },
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.TryAgain,
                                            IsBold = true,
                                            TextColor = Color.FromHex("#0098D6"),
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                                Logger.LogEvent($"Device disconnected - user is retrying the connection. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                                await ExecuteConnect();
                                            }
                                        }
                                    }
                                    };

                                    var commonDialogParam = new NavigationParameters
                                    {
                                        { "commonDialogConfig", config }
                                    };

                                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                                }
                                else
                                {
                                    Logger.LogEvent($"Could not find device when scanning - scan timeout. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());

                                    // For a first connection, the cannot-connect dialog is shown.
                                    // Its Cancel only navigates back, and its retry starts a fresh
                                    // attempt on this same view model instead of going through
                                    // ExecuteConnect.
                                    var config = new CommonDialogConfig(LanguageResources.CantConnectToApplianceBLETitle, LanguageResources.CantConnectToApplianceBLEScanTimeout, "", "OnNavigatedTo")
                                    {
                                        CloseAutomaticallyWhenPressingButtons = false,
                                        CloseWhenBackgroundIsClicked = false,
                                        Buttons = new System.Collections.Generic.List<DialogButton>()
                                    {
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.Cancel,
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });
                                            }
                                        },
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.TryAgain,
                                            IsBold = true,
                                            TextColor = Color.FromHex("#0098D6"),
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                                Logger.LogEvent($"Device did not connect - user is retrying. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                                // InitiateConnectionOverBLE stores Normal into
                                                // _mode, so the connect page opened next receives
                                                // Normal mode whatever the earlier attempt used.
                                                await InitiateConnectionOverBLE(EConnectToApplianceMode.Normal);
                                            }
                                        }
                                    }
                                    };

                                    var commonDialogParam = new NavigationParameters
                                    {
                                        { "commonDialogConfig", config }
                                    };

                                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                                }
                                break;

                            // The scanner could not be started at all; this is handled like the
                            // timeout except for the detail text and, for first connections, an
                            // image.
                            case EConnectToApplianceResult.BLEStartScanError:
                                if (connectToApplianceMode == EConnectToApplianceMode.Reconnect)
                                {
                                    Logger.LogEvent($"Could not start scanning. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());

                                    // Again the shared lost-connection dialog, identical to the
                                    // two Reconnect branches above it.
                                    var config = new CommonDialogConfig(LanguageResources.DeviceConnectionHasBeenLost, LanguageResources.DeviceConnectionHasBeenLostDetail, "", "OnNavigatedTo")
                                    {
                                        CloseAutomaticallyWhenPressingButtons = false,
                                        CloseWhenBackgroundIsClicked = false,
                                        Buttons = new System.Collections.Generic.List<DialogButton>()
                                    {
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.Cancel,
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                                Logger.LogEvent($"Device disconnected and user does not want to retry. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                                await DeviceConnectionLostAndNotRepairable();
                                            }
                                        },
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.TryAgain,
                                            IsBold = true,
                                            TextColor = Color.FromHex("#0098D6"),
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                                Logger.LogEvent($"Device disconnected - user is retrying the connection. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                                await ExecuteConnect();
                                            }
                                        }
                                    }
                                    };

                                    var commonDialogParam = new NavigationParameters
                                    {
                                        { "commonDialogConfig", config }
                                    };

                                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                                }
                                else
                                {
                                    Logger.LogEvent($"Could not start scanning. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());

                                    // Same layout as the scan-timeout dialog, with its own detail
                                    // text and the Image property set.
                                    var config = new CommonDialogConfig(LanguageResources.CantConnectToApplianceBLETitle, LanguageResources.CantConnectToApplianceBLEStartScanError, "", "OnNavigatedTo")
                                    {
                                        Image = "gr_pop_hub_error",
                                        CloseAutomaticallyWhenPressingButtons = false,
                                        CloseWhenBackgroundIsClicked = false,
                                        Buttons = new System.Collections.Generic.List<DialogButton>()
                                    {
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.Cancel,
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });
                                            }
                                        },
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.TryAgain,
                                            IsBold = true,
                                            TextColor = Color.FromHex("#0098D6"),
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                                Logger.LogEvent($"Device did not connect - user is retrying. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                                await InitiateConnectionOverBLE(EConnectToApplianceMode.Normal);
                                            }
                                        }
                                    }
                                    };

                                    var commonDialogParam = new NavigationParameters
                                    {
                                        { "commonDialogConfig", config }
                                    };

                                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                                }
                                break;

                            // A removed bond gets the same cannot-connect dialog in both modes,
                            // and its Cancel never calls DeviceConnectionLostAndNotRepairable.
                            case EConnectToApplianceResult.BLEPeerRemovedBondError:
                                Logger.LogEvent($"Peer removed bond message - user is using iOS and the bond limit was reached {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());

                                var message = _dialogMessages.ErrorBLEPeerRemoved;
                                // The detail text is built with string.Format, inserting the
                                // appliance's BLE identifier, and the result is assigned to
                                // message.Detail before it becomes the dialog text.
                                message.Detail = string.Format(message.Detail, _appliance.BleIdentifier);

                                var config2 = new CommonDialogConfig(LanguageResources.CantConnectToApplianceBLETitle, message.Detail, "", "OnNavigatedTo")
                                {
                                    CloseAutomaticallyWhenPressingButtons = false,
                                    CloseWhenBackgroundIsClicked = false,
                                    Buttons = new System.Collections.Generic.List<DialogButton>()
                                {
                                    new DialogButton()
                                    {
                                        ButtonText =LanguageResources.Cancel,
                                        ButtonAction = async () =>
                                        {
                                            await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });
                                        }
                                    },
                                    new DialogButton()
                                    {
                                        ButtonText = LanguageResources.TryAgain,
                                        IsBold = true,
                                        TextColor = Color.FromHex("#0098D6"),
                                        ButtonAction = async () =>
                                        {
                                            await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                            Logger.LogEvent($"Device did not connect - user is retrying. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                            // As in the other first-connection dialogs, a retry
                                            // restarts the flow here in Normal mode.
                                            await InitiateConnectionOverBLE(EConnectToApplianceMode.Normal);
                                        }
                                    }
                                }
                                };

                                var commonDialogParam2 = new NavigationParameters
                                {
                                    { "commonDialogConfig", config2 }
                                };

                                await NavigationService.NavigateAsync("CommonDialog", commonDialogParam2);

                                break;

                            // Any result not named above falls here and gets the generic
                            // lost-connection or cannot-connect dialog, depending on the mode.
                            default:
                                if (connectToApplianceMode == EConnectToApplianceMode.Reconnect)
                                {
                                    Logger.LogEvent($"Could not connect to appliance. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());

                                    // Identical to the other Reconnect dialogs, including the
                                    // give-up call to DeviceConnectionLostAndNotRepairable.
                                    var config = new CommonDialogConfig(LanguageResources.DeviceConnectionHasBeenLost, LanguageResources.DeviceConnectionHasBeenLostDetail, "", "OnNavigatedTo")
                                    {
                                        CloseAutomaticallyWhenPressingButtons = false,
                                        CloseWhenBackgroundIsClicked = false,
                                        Buttons = new System.Collections.Generic.List<DialogButton>()
                                    {
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.Cancel,
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                                Logger.LogEvent($"Device disconnected and user does not want to retry. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                                await DeviceConnectionLostAndNotRepairable();
                                            }
                                        },
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.TryAgain,
                                            IsBold = true,
                                            TextColor = Color.FromHex("#0098D6"),
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                                Logger.LogEvent($"Device disconnected - user is retrying the connection. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                                await ExecuteConnect();
                                            }
                                        }
                                    }
                                    };

                                    var commonDialogParam = new NavigationParameters
                                    {
                                        { "commonDialogConfig", config }
                                    };

                                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                                }
                                else
                                {
                                    Logger.LogEvent($"Could not connect to appliance. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());

                                    // Generic cannot-connect text, with the same Cancel and
                                    // Normal-mode retry as the scan-timeout dialog.
                                    var config = new CommonDialogConfig(LanguageResources.CantConnectToApplianceBLETitle, LanguageResources.CantConnectToApplianceBLEDetail, "", "OnNavigatedTo")
                                    {
                                        CloseAutomaticallyWhenPressingButtons = false,
                                        CloseWhenBackgroundIsClicked = false,
                                        Buttons = new System.Collections.Generic.List<DialogButton>()
                                    {
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.Cancel,
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });
                                            }
                                        },
                                        new DialogButton()
                                        {
                                            ButtonText =LanguageResources.TryAgain,
                                            IsBold = true,
                                            TextColor = Color.FromHex("#0098D6"),
                                            ButtonAction = async () =>
                                            {
                                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                                Logger.LogEvent($"Device did not connect - user is retrying. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                                await InitiateConnectionOverBLE(EConnectToApplianceMode.Normal);
                                            }
                                        }
                                    }
                                    };

                                    var commonDialogParam = new NavigationParameters
                                    {
                                        { "commonDialogConfig", config }
                                    };

                                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                                }
                                break;
                        }
                    }
                    finally
                    {
                        // Always re-enable navigation.
                        CanNavigate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures anywhere in the handling are logged and swallowed, because an exception
                // escaping this async void method would not reach an awaiting caller.
                Logger.LogException(ex, "OnNavigatedTo", GetType().ToString());
            }
        }

        /// <summary>
        /// Runs when the page is left. OnNavigatedTo adds the disconnect handlers back if the page
        /// is shown again, but the StateChanged handler is re-added only by another
        /// InitiateConnectionOverBLE call that finds the adapter state undecided.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Removing a handler that was never added leaves the event unchanged, so this
                // method can run whether or not InitiateConnectionOverBLE subscribed
                // BluetoothStateChanged.
                base.OnNavigatedFrom(parameters);

                //Unsubscribe to event, if we don't view will remain in memory if
                // the event is still subscribed
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= Adapter_DeviceDisconnected;

                //Unsubscribe to making sure we only have it on a single instance
                //(double safety - ViewModels don't always destroy)
                CrossBluetoothLE.Current.StateChanged -= BluetoothStateChanged;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedFrom", GetType().ToString());
            }
        }

        /// <summary>
        /// Entry point for connecting. It checks the Bluetooth permission, then the adapter state,
        /// and branches to BluetoothIsOff, to BluetoothIsOn or to waiting for the next state
        /// change. Nothing here connects by itself; the outcome is a dialog or a navigation to
        /// DialogConnectToApplianceBLE. Exceptions are logged, so an awaiting caller sees the task
        /// complete normally.
        /// </summary>
        public async Task InitiateConnectionOverBLE(EConnectToApplianceMode mode, bool firmware = false)
        {
            //Let's make sure bluetooth is on before moving for
            //connecting to a appliance
            try
            {
                // Stored before any await, so that BluetoothIsOn sees this call's values even when
                // it runs later from BluetoothStateChanged.
                _mode = mode;
                _firmware = firmware;
                // The permission request goes through a platform service resolved from the
                // Xamarin.Forms DependencyService.
                var bleEx = DependencyService.Get<IBluetoothExtension>();

                var getBluetoothPermission = await bleEx.RequestPermissionAsync();
                // Any status other than Granted falls to the else branch and shows the same
                // enable-Bluetooth dialog as an adapter that is off.
                if (getBluetoothPermission == PermissionStatus.Granted)
                {
                    // GetBluetoothState returns the current state or, when that state is Unknown,
                    // waits for the next change, so this await can stay pending until the adapter
                    // reports one.
                    Plugin.BLE.Abstractions.Contracts.BluetoothState state = await GetBluetoothState(CrossBluetoothLE.Current);

                    if (state == Plugin.BLE.Abstractions.Contracts.BluetoothState.Off)
                    {
                        Logger.LogEvent($"Bluetooth is off.  Appliance ID: {Appliance?.ApplianceId}.", "InitiateConnectionOverBLE", typeof(BaseViewModelWithBLE).ToString());

                        await BluetoothIsOff();
                    }
                    else if (state == Plugin.BLE.Abstractions.Contracts.BluetoothState.On)
                    {
                        Logger.LogEvent($"Bluetooth is on.  Appliance ID: {Appliance?.ApplianceId}.", "InitiateConnectionOverBLE", typeof(BaseViewModelWithBLE).ToString());

                        await BluetoothIsOn();
                    }
                    else
                    {
                        // Any other state defers the decision to BluetoothStateChanged. Removing
                        // the handler before adding it keeps a single subscription across repeated
                        // calls, so one state change produces one reaction.
                        CrossBluetoothLE.Current.StateChanged -= BluetoothStateChanged;
                        CrossBluetoothLE.Current.StateChanged += BluetoothStateChanged;
                    }
                }
                else
                {
                    Logger.LogEvent($"Permission for bluetooth is denied.  Appliance ID: {Appliance?.ApplianceId}.", "InitiateConnectionOverBLE", typeof(BaseViewModelWithBLE).ToString());

                    // Without permission, the user sees the same dialog as when Bluetooth is off.
                    await BluetoothIsOff();
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, "InitiateConnectionOverBLE", GetType().ToString());
            }
        }

        /// <summary>
        /// Compares the name of the device the BLE service reports as connected with the
        /// appliance's BleIdentifier and starts a Reconnect-mode flow when the two differ. With no
        /// connected device the left side is null, so the names differ unless BleIdentifier is also
        /// null. A connected device named A1 checked against the identifier B2 also triggers a
        /// reconnect.
        /// </summary>
        public async Task CheckIfDeviceStillConnectedAndReconnectIfNeeded()
        {
            try
            {
                var connectedDevice = _bleService.GetConnectedDevice();
                if (connectedDevice?.TargetBleDevice?.Name != _appliance.BleIdentifier)
                {
                    await InitiateConnectionOverBLE(EConnectToApplianceMode.Reconnect);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CheckIfDeviceStillConnectedAndReconnectIfNeeded", GetType().ToString());
            }
        }

        /// <summary>
        /// Returns false, rather than throwing, when no appliance is set.
        /// </summary>
        public bool IsStorageHeater()
        {
            return Appliance != null && Appliance.IsStorageHeater;
        }

        /// <summary>
        /// Handles both DeviceDisconnected and DeviceConnectionLost without looking at which device
        /// the event names, and hands straight over to the subclass's DeviceConnectionLost.
        /// </summary>
        protected async void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            await DeviceConnectionLost();
        }

        /// <summary>
        /// Sometimes the BLE.State is showing as unkonwn, this is attempting to verify the state.
        /// </summary>
        private static Task<Plugin.BLE.Abstractions.Contracts.BluetoothState> GetBluetoothState(Plugin.BLE.Abstractions.Contracts.IBluetoothLE ble)
        {
            // A TaskCompletionSource lets the method return one task that completes either at once
            // or later from an event handler.
            var tcs = new TaskCompletionSource<Plugin.BLE.Abstractions.Contracts.BluetoothState>();

            // A known state completes the task synchronously.
            if (ble.State != Plugin.BLE.Abstractions.Contracts.BluetoothState.Unknown)
            {
                tcs.SetResult(ble.State);
            }
            else
            {
                // The handler variable is declared as null first so that the lambda can refer to
                // itself when it unsubscribes.
                EventHandler<BluetoothStateChangedArgs> handler = null;

                handler = (o, e) =>
                {
                    // Unsubscribing before SetResult makes the handler act only once; a second
                    // state change would otherwise call SetResult on a source that has already
                    // completed, which throws.
                    CrossBluetoothLE.Current.StateChanged -= handler;

                    // The task completes with whatever state the event reports, which may be
                    // neither On nor Off.
                    tcs.SetResult(e.NewState);
                };

                CrossBluetoothLE.Current.StateChanged += handler;
            }

            // For an Unknown state, this task completes only when the adapter raises StateChanged.
            return tcs.Task;
        }

        /// <summary>
        /// Handler that InitiateConnectionOverBLE registers when the state is undecided. Only On
        /// and Off lead anywhere, and other states are ignored. The handler stays subscribed until
        /// OnNavigatedFrom, so each later On or Off change repeats the matching step.
        /// </summary>
        private async void BluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
        {
            switch (e.NewState)
            {
                case Plugin.BLE.Abstractions.Contracts.BluetoothState.Off:
                    Logger.LogEvent($"Bluetooth is off.  Appliance ID: {Appliance?.ApplianceId}.", "BluetoothStateChanged", typeof(BaseViewModelWithBLE).ToString());

                    await BluetoothIsOff();
                    break;
                case Plugin.BLE.Abstractions.Contracts.BluetoothState.On:
                    Logger.LogEvent($"Bluetooth is on.  Appliance ID: {Appliance?.ApplianceId}.", "BluetoothStateChanged", typeof(BaseViewModelWithBLE).ToString());

                    await BluetoothIsOn();
                    break;
            }
        }

        /// <summary>
        /// Retry path for a lost connection. The add-product view model restarts the flow in place
        /// in Normal mode; any other view model navigates to AddProductBLEPage with the current
        /// Appliance.
        /// </summary>
        private async Task ExecuteConnect()
        {
            try
            {
                if (this is AddProductBLEViewModel)
                {
                    await InitiateConnectionOverBLE(EConnectToApplianceMode.Normal);
                }
                else
                {
                    var param = new NavigationParameters
                    {
                        { "appliance", Appliance }
                    };

                    await NavigationService.NavigateAsync("AddProductBLEPage", param);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteConnect", GetType().ToString());
            }
        }

        /// <summary>
        /// Shows the enable-Bluetooth dialog with a single OK button that only navigates back. The
        /// detail text depends on the platform: iOS and Android 12 or later each get their own
        /// wording, and any other platform keeps the detail from _dialogMessages.
        /// </summary>
        private async Task BluetoothIsOff()
        {
            try
            {
                Logger.LogEvent($"Bluetooth is off", "BluetoothIsOff", typeof(BaseViewModelWithBLE).ToString());

                var message = _dialogMessages.BLEPleaseEnableBluetooth;

                // Xamarin.Forms reports the platform as a string. For example, Android 11 has
                // Major 11 and keeps the default detail, while Android 13 gets the Android 12
                // wording.
                if (Device.RuntimePlatform == "iOS")
                {
                    message.Detail = LanguageResources.TurnOnYourBluetoothDetailIos;
                }
	            else if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major >= 12)
                {
					message.Detail = LanguageResources.TurnOnYourBluetoothDetailAndroid12;
				}

                var config = new CommonDialogConfig(message.Title, message.Detail, "", "BluetoothIsOff")
                {
                    CloseAutomaticallyWhenPressingButtons = false,
                    Buttons = new System.Collections.Generic.List<DialogButton>()
                    {
                        new DialogButton()
                        {
                            ButtonText =LanguageResources.OKUppercase,
                            ButtonAction = async () =>
                            {
                                await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });
                            }
                        }
                    }
                };

                var param = new NavigationParameters
                {
                    { "commonDialogConfig", config }
                };

                await NavigationService.NavigateAsync("CommonDialog", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "BluetoothIsOff", typeof(BaseViewModelWithBLE).ToString());
            }
        }

        /// <summary>
        /// Last step before the connect page. On Android, and on iOS 13 or later, a location
        /// permission is checked and requested first, and the navigation to
        /// DialogConnectToApplianceBLE happens only when it is granted. For example, iOS 12.4
        /// compares below Version(13, 0) and takes the else branch straight to the connect page.
        /// </summary>
        private async Task BluetoothIsOn()
        {
            try
            {
                //On iOS the location reporting permission is embedded
                //in the bluetooth general permission,
                //on Android we need to request it separately, otherwise the device
                //cannot scan for bluetooth devices nearby
                if (Device.RuntimePlatform == "Android" || 
                    (Device.RuntimePlatform == "iOS" && DeviceInfo.Version >= new Version(13, 0)))
                {
                    var locationPermisison = await PermissionsExtension.CheckAndRequestLocationPermission(true);
                    if (locationPermisison == PermissionStatus.Granted)
                    {
                        // The connect page receives the appliance together with the mode and
                        // firmware flag stored by the last InitiateConnectionOverBLE call.
                        var param = new NavigationParameters
                        {
                            { "appliance", _appliance},
                            { "mode", _mode},
                            { "firmware", _firmware}
                        };

                        await NavigationService.NavigateAsync("DialogConnectToApplianceBLE", param);
                    }
                    else
                    {
                        Logger.LogEvent($"Location services are not available - cannot connect yet. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());

                        // Without location permission, the user can cancel or open the app's
                        // settings; neither choice retries the connection.
                        var config = new CommonDialogConfig(LanguageResources.CannotConnectToProduct, LanguageResources.CannotConnectToProductDetailLocationServices, "", "BluetoothIsOn")
                        {
                            CloseAutomaticallyWhenPressingButtons = false,
                            Buttons = new System.Collections.Generic.List<DialogButton>()
                            {
                                new DialogButton()
                                {
                                    ButtonText =LanguageResources.Cancel,
                                    ButtonAction = async () =>
                                    {
                                        await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });
                                    }
                                },
                                new DialogButton()
                                {
                                    ButtonText =LanguageResources.OpenSettings,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#0098D6"),
                                    ButtonAction = async () =>
                                    {
                                        await NavigationService.GoBackAsync(new NavigationParameters(){
                                                    { "checkIfDeviceIsConnected", false }
                                                });

                                        Logger.LogEvent($"Opening app settings. {Appliance?.ApplianceId}", "OnNavigatedTo", GetType().ToString());
                                        // The dialog is left first, and then the platform
                                        // IAppSettings service opens the settings screen.
                                        DependencyService.Get<IAppSettings>().OpenAppSettings();
                                    }
                                }
                            }
                        };

                        var commonDialogParam = new NavigationParameters
                        {
                            { "commonDialogConfig", config }
                        };

                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                    }
                }
                else
                {
                    // On iOS below 13, the connect page opens without a location check and
                    // receives only the appliance and the mode.
                    var param = new NavigationParameters()
                    {
                        { "appliance", _appliance},
                        { "mode", _mode}
                    };

                    await NavigationService.NavigateAsync("DialogConnectToApplianceBLE", param);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "BluetoothIsOn", typeof(BaseViewModelWithBLE).ToString());
            }
        }

        /// <summary>
        /// Called from OnNavigatedTo when the connection result is ConnectionSucceeded, while
        /// CanNavigate is still false.
        /// </summary>
        public abstract Task DeviceConnected();
        /// <summary>
        /// Called when the user cancels a Reconnect-mode lost-connection dialog, after the
        /// navigation back from that dialog has been awaited.
        /// </summary>
        public abstract Task DeviceConnectionLostAndNotRepairable();
        /// <summary>
        /// Called from Adapter_DeviceDisconnected for each disconnect or connection-lost event the
        /// adapter raises while this page is subscribed.
        /// </summary>
        public abstract Task DeviceConnectionLost();
    }
}
