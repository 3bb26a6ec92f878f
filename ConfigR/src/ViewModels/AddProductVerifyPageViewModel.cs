/*
 * Drives the page where a user verifies a product by its appliance ID and security code, scanned
 * from a QR code or typed in, before adding it or linking a wall controller. Navigation parameters
 * seed the page mode, any partly built AddApplianceRequest and an existing product to link, and a
 * scanned code fills VerifyApplianceRequest. The Next command checks connectivity and the ID
 * format, calls the API service, and branches on the result code to dialogs or further pages.
 * ProcessValidResult fills the shared AddApplianceRequest and passes it on. Every command handler
 * uses the inherited CanNavigate flag to block overlapping navigation and restores it in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using ConfigR.Common.Constants;
using ConfigR.Common.DependancyService;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Resx;
using MobileControls.Common.Utils;
using MobileControls.Models;
using MobileControls.Model.ControlModels;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConfigR.ViewModels
{
    public class AddProductVerifyPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Calls the API that checks an appliance ID and security code pair; used only by
        /// ExecuteNextCommand.
        /// </summary>
        private readonly IAPIService _apiService;
        /// <summary>
        /// Supplies the message sets shown through ShowSimpleDialogMessage for no internet, a bad
        /// ID format and wall controller conflicts.
        /// </summary>
        private readonly Common.Constants.DialogMessages _dialogMessages;

        /// <summary>
        /// Carries the heater and wall controller data across the add-product pages. It stays null
        /// until Initialize receives one or ProcessValidResult creates one, so code that reads it
        /// must allow for null.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest;
        /// <summary>
        /// An existing product that a wall controller will be linked to. ProcessValidResult reads
        /// its heater fields in AddWallControllerToProduct mode, so it must be set before that
        /// branch runs.
        /// </summary>
        private ToolkitAppliance _applianceToLink;
        /// <summary>
        /// Backs CodeScanned, which ParseQrCode sets to true once a scanned code has been split
        /// into the request fields.
        /// </summary>
        private bool _codeScanned;

        /// <summary>
        /// Starts as the localized Next label; nothing in this class changes it afterwards.
        /// </summary>
        private string _nextButtonText = LanguageResources.Next;
        /// <summary>
        /// Defaults to NewProduct when no mode is passed in. It decides whether the API is asked to
        /// check for an existing wall controller and which branch ProcessValidResult takes.
        /// </summary>
        private EProductVerifyPageMode _productVerifyPageMode = EProductVerifyPageMode.NewProduct;

        /// <summary>
        /// Created up front so that ParseQrCode and the Next command can write to it before
        /// anything else assigns it.
        /// </summary>
        private VerifyApplianceRequest _verifyApplianceRequest = new VerifyApplianceRequest();

        public AddProductVerifyPageViewModel(INavigationService navigationService, IAPIService apiService, Common.Constants.DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            ManualEntryCommand = new Command(ExecuteManualEntryCommand);
            ShowQrHelpCommand = new Command(ExecuteShowInfoCardsCommand);
            ScanBarcodeCommand = new Command(ExecuteScanBarcodeCommand);
            // Command takes a synchronous action, so the Task-returning handler is wrapped in an
            // async lambda. Exceptions are caught inside the handler itself, so none escape this
            // lambda.
            NextCommand = new Command(async () => { await ExecuteNextCommand(null); });
        }

        /// <summary>
        /// Holds the ID and security code that the view and ParseQrCode fill; SetProperty raises
        /// change notification when the whole object is replaced.
        /// </summary>
        public VerifyApplianceRequest VerifyApplianceRequest
        {
            get => _verifyApplianceRequest;
            set => SetProperty(ref _verifyApplianceRequest, value);
        }

        /// <summary>
        /// Bound state that turns true after a QR code has been parsed successfully.
        /// </summary>
        public bool CodeScanned
        {
            get => _codeScanned;
            set => SetProperty(ref _codeScanned, value);
        }

        public string NextButtonText
        {
            get => _nextButtonText;
            set => SetProperty(ref _nextButtonText, value);
        }


        public ICommand CloseCommand { get; set; }
        public ICommand ManualEntryCommand { get; set; }
        public ICommand ShowQrHelpCommand { get; set; }
        public ICommand ScanBarcodeCommand { get; set; }
        public ICommand NextCommand { get; set; }

        /// <summary>
        /// Reads the page mode and any partly added appliance passed by the previous page. A
        /// missing key leaves the field at its default, and a failed typed read is logged and
        /// swallowed so the page still opens.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey("productVerifyPageMode"))
                {
                    _productVerifyPageMode = parameters.GetValue<EProductVerifyPageMode>("productVerifyPageMode");
                }

                //if we already have a partially added appliance bring it into the view model
                if (parameters.ContainsKey("addApplianceRequest"))
                {
                    _addApplianceRequest = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(Initialize), typeof(AddProductVerifyPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Hides the soft keyboard through a platform service when leaving the page, so it does not
        /// stay open over the next page.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Runs on every arrival at the page, including returns from pages pushed on top of it. A
        /// "qr_code" string is split into ID and security code, and "applianceDetails" replaces the
        /// product to link. Errors are logged, not rethrown.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("qr_code"))
                {
                    var args = parameters.GetValue<string>("qr_code");
                    ParseQrCode(args);
                }

                if (parameters.ContainsKey("applianceDetails"))
                {
                    _applianceToLink = parameters.GetValue<ToolkitAppliance>("applianceDetails");
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(OnNavigatedTo), typeof(AddProductVerifyPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Asks the user to confirm before leaving. Only the Yes button navigates back; No has no
        /// action and just dismisses the dialog.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var commonDialogConfig = new CommonDialogConfig(LanguageResources.AreYouSureTitle,
                        LanguageResources.AreYouSureYouWantToCancel, "", nameof(ExecuteCloseCommand))
                    {
                        Buttons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.NoUppercase
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.YesUppercase,
                                ButtonAction = async () =>
                                {
                                    // Blocks other navigation while the back navigation runs; the
                                    // finally blocks restore the flag even if GoBackAsync throws.
                                    CanNavigate = false;
                                    try
                                    {
                                        CanNavigate = false;

                                        try
                                        {
                                            await NavigationService.GoBackAsync();
                                        }
                                        finally
                                        {
                                            CanNavigate = true;
                                        }
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                }
                            }
                        }
                    };

                    var commonDialogParam = new NavigationParameters
                    {
                        {"commonDialogConfig", commonDialogConfig}
                    };
                    // The confirmation is a navigated CommonDialog page that receives its title,
                    // text and buttons through the commonDialogConfig parameter.
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(AddProductVerifyPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Switches to manual entry, handing on the product to link, the partial request and the
        /// current mode so the manual page can continue the same flow.
        /// </summary>
        private async void ExecuteManualEntryCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { "applianceDetails", _applianceToLink },
                        { "addApplianceRequest", _addApplianceRequest },
                        { "productVerifyPageMode", _productVerifyPageMode }
                    };
                    // The "../" prefix makes Prism remove this page before pushing the manual
                    // page, so Back from there does not return here.
                    await NavigationService.NavigateAsync("../AddProductManualPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteManualEntryCommand), typeof(AddProductVerifyPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// Verifies the entered ID and security code and routes on the API result. Checks run in
        /// order: connectivity, property validation, ID format, then the API call. Any exception is
        /// reported with a retry dialog, and CanNavigate is always restored.
        /// </summary>
        private async Task ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Stops before any validation or API call when the device has no internet
                    // connection, showing the no-internet message.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.NoInternet);
                        return;
                    }

                    // Both properties must pass their own validation. If either fails, this method
                    // shows no dialog and simply ends through the finally block.
                    if (VerifyApplianceRequest.ValidateProperty("ApplianceId") &&
                        VerifyApplianceRequest.ValidateProperty("SecurityCode"))
                    {
                        //validate GDID
                        var isMatch = new Regex("^([0-9A-Fa-f]{2}[0-9A-Fa-f]{2}[0-9A-Fa-f]{4}[0-9A-Fa-f]{4})*$")
                            .IsMatch(VerifyApplianceRequest.ApplianceId.Trim());
                        // The pattern accepts only hexadecimal characters in repeated blocks of
                        // twelve, after trimming. For example "0A1B2C3D4E5F" passes, an
                        // 11-character ID fails, and a 12-character ID containing "G" fails.
                        if (!isMatch)
                        {
                            Logger.LogEvent($"User has not entered a valid GDID. Appliance Id: {VerifyApplianceRequest.ApplianceId}",
                                nameof(ExecuteNextCommand), nameof(AddProductVerifyPageViewModel));

                            await ShowSimpleDialogMessage(_dialogMessages.AddApplicance_InvalidApplicanceIdEntered);
                            return;
                        }

                        // The loading overlay is disposed when the using block ends, on return,
                        // break or exception, so it is gone before the catch block shows its own
                        // dialog.
                        using (var progress = _dialogs.Loading(LanguageResources.Verifying, null, null, true,
                            MaskType.Black))
                        {
                            // Asks the API to report an existing wall controller link only when
                            // this page was opened to add a wall controller to a product.
                            VerifyApplianceRequest.CheckIfAlreadyHasWallController = _productVerifyPageMode == EProductVerifyPageMode.AddWallControllerToProduct;

                            Logger.LogEvent(
                                $"Calling API to get appliance verification result.  ApplianceId: {VerifyApplianceRequest.ApplianceId}",
                                nameof(ExecuteNextCommand), typeof(AddProductVerifyPageViewModel).ToString());

                            var apiResult = await _apiService.VerifyApplianceIdAndCode(VerifyApplianceRequest);

                            Logger.LogEvent($"API returned verification result: {apiResult.ResultCode}",
                                nameof(ExecuteNextCommand), typeof(AddProductVerifyPageViewModel).ToString());

                            //if we've verified that a product is actually a wall controller try adding it as a wall controller
                            //to one we've already verified as a boiler.  You can't add a wall controller to a wall controller.
                            if (apiResult.ApplianceDetails != null && apiResult.ApplianceDetails.IsWallController &&
                                !string.IsNullOrEmpty(_addApplianceRequest?.WallControllerId))
                            {
                                await ShowSimpleDialogMessage(
                                    _dialogMessages.AddAppliance_TriedToAddWallControllerToWallController);
                                return;
                            }

                            // ResultCode is an int, so each case casts the enum value. Any code
                            // not listed falls to the default branch.
                            switch (apiResult.ResultCode)
                            {
                                // The product already has a wall controller, so the user is told
                                // and stays on this page.
                                case (int)VerifyApplianceResultCode.AlreadyLinkedToWallController:
                                    Logger.LogEvent(
                                        $"Appliance is already linked to wall controller.  Appliance Id: {apiResult.ApplianceDetails?.ApplianceId}",
                                        nameof(ExecuteNextCommand), nameof(AddProductVerifyPageViewModel));

                                    await ShowSimpleDialogMessage(
                                        _dialogMessages.AddAppliance_AlreadyLinkedToWallController);
                                    break;
                                case (int)VerifyApplianceResultCode.ValidAndClaimable:
                                    // In wall-controller mode, a claimable heater means the
                                    // product already exists in the account. The controller is
                                    // then linked to it instead of being added as new.
                                    if (apiResult.ApplianceDetails != null && _productVerifyPageMode == EProductVerifyPageMode.AddWallControllerToProduct && !apiResult.ApplianceDetails.IsWallController)
                                    {
                                        // Reads the cached product list. If the key is missing or
                                        // the read fails, Catch substitutes an empty list, and the
                                        // lookup then yields null.
                                        var appliances = await BlobCache.LocalMachine
                                            .GetObject<List<ToolkitAppliance>>("Products")
                                            .Catch(Observable.Return(new List<ToolkitAppliance>()));
                                        // Finds the cached product whose HeaterId equals the ID
                                        // the API returned. If none matches, _applianceToLink
                                        // becomes null.
                                        _applianceToLink =
                                            appliances.FirstOrDefault(x => x.HeaterId ==
                                                                           apiResult.ApplianceDetails
                                                                               .ApplianceId);
                                        _productVerifyPageMode = EProductVerifyPageMode.AddWallControllerToProduct;
                                        // Re-enters the valid path with the wall controller
                                        // already stored in the request, marked not claimed.
                                        // ProcessValidResult then takes its wall controller branch
                                        // in AddWallControllerToProduct mode, filling the heater
                                        // fields from _applianceToLink and moving on to the BLE
                                        // page.
                                        await ProcessValidResult(new VerifyApplianceResult { ApplianceDetails = _addApplianceRequest.WallController, ResultCode = (int)VerifyApplianceResultCode.ValidAndNotClaimed });
                                    }
                                    else
                                    {
                                        Logger.LogEvent(
                                            $"Appliance is already added.  Appliance Id: {apiResult.ApplianceDetails?.ApplianceId}",
                                            nameof(ExecuteNextCommand), nameof(AddProductVerifyPageViewModel));

                                        // For any other claimable result, the user already has
                                        // access, so a single OK button navigates back from the
                                        // dialog.
                                        var commonDialogConfig = new CommonDialogConfig(LanguageResources.AlreadyHaveAccessTitle,
                                            LanguageResources.AlreadyHaveAccessDetail, "", nameof(ExecuteNextCommand))
                                        {
                                            Buttons = new List<DialogButton>
                                            {
                                                new DialogButton
                                                {
                                                    ButtonText = LanguageResources.OKUppercase,
                                                    ButtonAction = async () =>
                                                    {
                                                        await NavigationService.GoBackAsync();
                                                    }
                                                }
                                            }
                                        };

                                        var commonDialogParam = new NavigationParameters
                                        {
                                            { "commonDialogConfig", commonDialogConfig }
                                        };
                                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                                    }

                                    break;
                                // A valid product that nobody has claimed goes straight to
                                // ProcessValidResult with the API's details.
                                case (int)VerifyApplianceResultCode.ValidAndNotClaimed:
                                    await ProcessValidResult(apiResult);
                                    break;
                                // The dialog's Try Again button re-runs this whole method with the
                                // current request values, including the connectivity, format and
                                // API steps. It proceeds only if CanNavigate is true when tapped.
                                case (int)VerifyApplianceResultCode.InvalidApplianceIdOrSecurityCode:
                                    Logger.LogEvent($"Appliance ID are not valid.  Appliance Id: {apiResult.ApplianceDetails?.ApplianceId}",
                                        nameof(ExecuteNextCommand), nameof(AddProductVerifyPageViewModel));

                                    var dialogConfig = new CommonDialogConfig(LanguageResources.InvalidIDOrPin,
                                        LanguageResources.InvaildIDOrPinDetail, "", nameof(ExecuteNextCommand))
                                    {
                                        Buttons = new List<DialogButton>
                                        {
                                            new DialogButton
                                            {
                                                ButtonText = LanguageResources.Cancel
                                            },
                                            new DialogButton
                                            {
                                                ButtonText = LanguageResources.TryAgain, IsBold = true,
                                                TextColor = Xamarin.Forms.Color.FromHex("#0098D6"),
                                                ButtonAction = async () =>
                                                {
                                                    await ExecuteNextCommand(null);
                                                }
                                            }
                                        }
                                    };

                                    var dialogParam = new NavigationParameters
                                    {
                                        { "commonDialogConfig", dialogConfig }
                                    };
                                    await NavigationService.NavigateAsync("CommonDialog", dialogParam);
                                    break;
                                // Someone else has claimed the product. The next page receives the
                                // entered ID, the email address from the API, and isHeater as the
                                // inverse of IsWallController.
                                case (int)VerifyApplianceResultCode.ValidAndClaimed:
                                    var navParam = new NavigationParameters
                                    {
                                        {
                                            "heaterId", VerifyApplianceRequest.ApplianceId
                                        },
                                        {
                                            "emailAddress", apiResult.EmailAddress
                                        },
                                        {
                                            "isHeater", !apiResult.ApplianceDetails.IsWallController
                                        }
                                    };

                                    Logger.LogEvent($"Appliance is valid but has been claimed by someone else. ApplianceId: {VerifyApplianceRequest.ApplianceId}",
                                        nameof(ExecuteNextCommand), typeof(AddProductVerifyPageViewModel).ToString());

                                    await NavigationService.NavigateAsync("ProductAlreadyClaimedPage", navParam);
                                    break;
                                // Any unrecognised result code shows the could-not-add dialog with
                                // a retry, then logs the code for diagnosis.
                                default:
                                    var commonDialogConfig5 = new CommonDialogConfig(
                                        LanguageResources.CouldNotAddAppliance,
                                        LanguageResources.CouldNotAddApplianceDetail, "", nameof(ExecuteNextCommand))
                                    {
                                        Buttons = new List<DialogButton>
                                        {
                                            new DialogButton
                                            {
                                                ButtonText = LanguageResources.Cancel
                                            },
                                            new DialogButton
                                            {
                                                ButtonText = LanguageResources.TryAgain, IsBold = true,
                                                TextColor = Xamarin.Forms.Color.FromHex("#0098D6"),
                                                ButtonAction = async () =>
                                                {
                                                    await ExecuteNextCommand(null);
                                                }
                                            }
                                        }
                                    };

                                    var commonDialogParam5 = new NavigationParameters
                                    {
                                        { "commonDialogConfig", commonDialogConfig5 }
                                    };
                                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam5);

                                    Logger.LogEvent($"Error adding appliance: ID: {VerifyApplianceRequest.ApplianceId}.  Result from API {apiResult.ResultCode}",
                                        nameof(ExecuteNextCommand), typeof(AddProductVerifyPageViewModel).ToString());
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // HandleError records the exception first. Then the same could-not-add dialog
                    // as the default case is shown, so the user can retry.
                    HandleError(ex, nameof(ExecuteNextCommand), typeof(AddProductVerifyPageViewModel).ToString());

                    var commonDialogConfig5 = new CommonDialogConfig(
                        LanguageResources.CouldNotAddAppliance,
                        LanguageResources.CouldNotAddApplianceDetail, "", nameof(ExecuteNextCommand))
                    {
                        Buttons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.Cancel
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.TryAgain, IsBold = true,
                                TextColor = Xamarin.Forms.Color.FromHex("#0098D6"),
                                ButtonAction = async () =>
                                {
                                    await ExecuteNextCommand(null);
                                }
                            }
                        }
                    };

                    var commonDialogParam5 = new NavigationParameters
                    {
                        { "commonDialogConfig", commonDialogConfig5 }
                    };
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam5);
                }
                finally
                {
                    // Restored on every path, including the early returns for no internet, invalid
                    // ID and wall controller conflicts.
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// /we've got a valid appliance that is claimable so add it, adding wall controller if we need too
        /// </summary>
        /// <returns></returns>
        private async Task ProcessValidResult(VerifyApplianceResult verifyApplianceResult)
        {
            // Uses the result's details, not the request's, so the wall controller details stored
            // by ExecuteNextCommand are handled the same way as a fresh API result. Which branch
            // runs depends on IsWallController and on the page mode.
            Logger.LogEvent($"Appliance is valid. ApplianceId: {VerifyApplianceRequest.ApplianceId}",
                nameof(ProcessValidResult), typeof(AddProductVerifyPageViewModel).ToString());

            // A wall controller result is stored in the request's wall controller fields. A
            // request is created first if none was carried over from earlier pages.
            if (verifyApplianceResult.ApplianceDetails.IsWallController)
            {
                if (_addApplianceRequest == null)
                {
                    _addApplianceRequest = new AddApplianceRequest();
                }

                _addApplianceRequest.WallControllerId = verifyApplianceResult.ApplianceDetails.ApplianceId;
                _addApplianceRequest.WallControllerSecurityCode = verifyApplianceResult.ApplianceDetails.SecurityCode;
                _addApplianceRequest.WallController = verifyApplianceResult.ApplianceDetails;

                // In this mode the heater is an existing product. Its heater fields are copied
                // from _applianceToLink so the BLE page gets a request describing both devices.
                if (_productVerifyPageMode == EProductVerifyPageMode.AddWallControllerToProduct)
                {
                    //need to reset the heater that was saved on the verify app request
                    //this can be null if they are adding to an existing appliance and not is in the middle of
                    //adding a product.  But in this case, we are processing a valid result right away, so there
                    //is no need to worry about this.
                    _addApplianceRequest.Heater = _applianceToLink.Heater;
                    _addApplianceRequest.HeaterFriendlyName = _applianceToLink.HeaterFriendlyName;
                    _addApplianceRequest.HeaterId = _applianceToLink.HeaterId;
                    _addApplianceRequest.HeaterSecurityCode = _applianceToLink.Heater.SecurityCode;

                    // The wall controller is passed as "appliance" because it is the device the
                    // BLE page works with next.
                    var param = new NavigationParameters
                    {
                        { "appliance", _addApplianceRequest.WallController },
                        { "addApplianceRequest", _addApplianceRequest }
                    };
                    await NavigationService.NavigateAsync("../AddProductBLEPage", param);
                }
                else
                {
                    // A wall controller added on its own must be linked to a product. The dialog
                    // offers to pick one or to cancel.
                    var commonDialogConfig = new CommonDialogConfig(LanguageResources.LinkToAProduct,
                        LanguageResources.LinkToAProductDetail, "", nameof(ProcessValidResult))
                    {
                        Buttons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.Cancel,
                                ButtonAction = async () =>
                                {
                                    // Cancel clears the wall controller ID, security code and
                                    // friendly name before going back. The WallController object
                                    // set above stays in the request.
                                    _addApplianceRequest.WallControllerId = null;
                                    _addApplianceRequest.WallControllerSecurityCode = null;
                                    _addApplianceRequest.WallControllerFriendlyName = null;

                                    await NavigationService.GoBackAsync();
                                }
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.LinkProduct, IsBold = true,
                                TextColor = Xamarin.Forms.Color.FromHex("#0098D6"),
                                ButtonAction = async () =>
                                {
                                    CanNavigate = false;

                                    try
                                    {
                                        // refreshAppliances asks the link page to reload the
                                        // product list. The "../" prefix removes this page from
                                        // the stack first.
                                        var param = new NavigationParameters
                                        {
                                            {
                                                "addApplianceRequest", _addApplianceRequest
                                            },
                                            {
                                                "refreshAppliances", true
                                            }
                                        };
                                        await NavigationService.NavigateAsync("../LinkToProductPage", param);
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                }
                            }
                        }
                    };

                    var commonDialogParam = new NavigationParameters
                    {
                        { "commonDialogConfig", commonDialogConfig }
                    };
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                }
            }
            else
            {
                //set heaterId and continue with adding boiler
                if (_addApplianceRequest == null)
                {
                    _addApplianceRequest = new AddApplianceRequest();
                }

                _addApplianceRequest.HeaterId = verifyApplianceResult.ApplianceDetails.ApplianceId;
                _addApplianceRequest.HeaterSecurityCode = verifyApplianceResult.ApplianceDetails.SecurityCode;
                _addApplianceRequest.HeaterFriendlyName = verifyApplianceResult.ApplianceDetails.FriendlyName?.Trim();
                _addApplianceRequest.Heater = verifyApplianceResult.ApplianceDetails;

                var param = new NavigationParameters
                {
                    { "appliance", verifyApplianceResult.ApplianceDetails },
                    { "addApplianceRequest", _addApplianceRequest }
                };
                // Replaces this page with the BLE page, passing the heater details and the request
                // built so far.
                await NavigationService.NavigateAsync("../AddProductBLEPage", param);
            }
        }

        /// <summary>
        /// Opens help cards that show where to find the QR code; failures are logged and the flag
        /// is restored.
        /// </summary>
        private async void ExecuteShowInfoCardsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { "cardsList", InfoCardLists.AddProductHelp },
                        { "pageTitle", LanguageResources.FindTheQRCode }
                    };
                    await NavigationService.NavigateAsync("InfoCardPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteShowInfoCardsCommand), typeof(AddProductVerifyPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Requests camera permission before scanning. A granted permission pushes the scanner page
        /// on top of this one. Otherwise a dialog offers to open the app's settings.
        /// </summary>
        private async void ExecuteScanBarcodeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var permissionStatus = await PermissionsExtension.CheckAndRequestCameraPermission();

                    if (permissionStatus != PermissionStatus.Granted)
                    {
                        var commonDialogConfig = new CommonDialogConfig(LanguageResources.PermissionsRequiredTitle,
                             LanguageResources.CameraPermissionsRequiredDetail, "", nameof(ExecuteScanBarcodeCommand))
                        {
                            Buttons = new List<DialogButton>
                            {
                                new DialogButton
                                {
                                    // Not Now has no action, so tapping it only closes the dialog.
                                    ButtonText = LanguageResources.NotNow
                                },
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.Settings, IsBold = true,
                                    TextColor = Color.FromHex("#0098D6"), ButtonAction = () =>
                                    {
                                        // Opens the app's system settings page so the user can
                                        // grant the camera permission; the action finishes
                                        // synchronously.
                                        DependencyService.Get<IAppSettings>().OpenAppSettings();
                                        return Task.CompletedTask;
                                    }
                                }
                            }
                        };

                        var commonDialogParam = new NavigationParameters
                        {
                            { "commonDialogConfig", commonDialogConfig }
                        };
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                    }
                    else
                    {
                        // Pushed without "../", so this page stays underneath and receives the
                        // scan result through OnNavigatedTo.
                        await NavigationService.NavigateAsync("ScanQRCodePage");
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Splits a scanned code on commas and trims each part. For example "0A1B2C3D4E5F, 1234"
        /// sets ApplianceId to "0A1B2C3D4E5F" and SecurityCode to "1234". Parts after the second
        /// are ignored.
        /// </summary>
        private void ParseQrCode(string code)
        {
            try
            {
                var splitCode = code.Split(',').Select(sValue => sValue.Trim()).ToArray();
                VerifyApplianceRequest.ApplianceId = splitCode[0];
                // A code with no comma sets only the ID and leaves any earlier security code in
                // place.
                if (splitCode.Length > 1)
                {
                    VerifyApplianceRequest.SecurityCode = splitCode[1];
                }

                // Set only after parsing succeeds. If the split throws, for example on a null
                // code, the exception is logged and CodeScanned stays unchanged.
                CodeScanned = true;
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(ParseQrCode), typeof(AddProductVerifyPageViewModel).ToString());
            }
        }
    }
}
