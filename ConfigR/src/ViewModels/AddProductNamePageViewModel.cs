/*
 * Lets the user name a heater or wall controller, either to rename a product they already have or
 * as one step of adding a new one. Initialize reads the mode, heater id, appliance and add request
 * from the navigation parameters, and the two commands then act on that state. NextCommand checks
 * the connection, the name and duplicates in the locally cached "Products" list, then renames
 * through the API, links a wall controller over BLE, goes on to name the paired wall controller,
 * or saves the new appliance through the API. CloseCommand warns about unsaved rename edits, or
 * asks before cancelling an add and disconnects BLE if the user confirms. Both commands share the
 * CanNavigate flag so a second tap cannot start another run while one is in progress.
 */
using Acr.UserDialogs;
using Akavache;
using ConfigR.Common.Constants;
using ConfigR.Common.DependancyService;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Newtonsoft.Json;
using Prism.Common;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// Most follow-on pages are opened with a "../" path, which replaces this page in the stack
    /// rather than pushing on top of it.
    /// </summary>
    public class AddProductNamePageViewModel : BaseViewModel
    {
        #region :: Private Members ::

        readonly IAPIService _apiService;
        readonly BLEService _bleService;
        readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Set only when Initialize receives an "addApplianceRequest" parameter. The add path in
        /// ExecuteNextCommand throws if it is still null, and that throw ends in the could-not-add
        /// dialog.
        /// </summary>
        AddApplianceRequest _addApplianceRequest;
        Appliance _appliance;
        /// <summary>
        /// Keeps the enum's default when no "mode" parameter arrives. Any value other than
        /// RenameProduct sends both commands down the add-appliance branches.
        /// </summary>
        eMode _eMode;
        /// <summary>
        /// Read only together with "mode". It selects the cache entry to skip in the duplicate
        /// check, the entry to update after a rename, and the product in the rename request.
        /// </summary>
        string _heaterId;
        string _instructions;
        string _pageTitle;
        /// <summary>
        /// Trimmed copy of the name as it was on arrival. It is compared with the current name to
        /// detect unsaved edits, written back on discard, and shown as the old name in the rename
        /// success text.
        /// </summary>
        string _uneditedFriendlyName;
        #endregion

        #region :: Ctor ::

        /// <summary>
        /// The services are injected by the container. Both commands wrap async void methods, so
        /// each method catches its own exceptions rather than passing them to the caller.
        /// </summary>
        public AddProductNamePageViewModel(INavigationService navigationService,
            IAPIService apiService,
            DialogMessages dialogMessages,
            BLEService bleService) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _bleService = bleService;
            _apiService = apiService;
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        #endregion

        #region :: Public Properties ::

        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        public string Instructions
        {
            get => _instructions;
            set => SetProperty(ref _instructions, value);
        }

        public ICommand CloseCommand { get; set; }

        public ICommand NextCommand { get; set; }

        public Appliance Appliance
        {
            get => _appliance;
            set => SetProperty(ref _appliance, value);
        }

        #endregion

        #region :: Public Methods ::

        /// <summary>
        /// Each parameter key is optional and read on its own. Any exception is logged and
        /// swallowed, so the page can open with fields still unset, and later commands then fail
        /// inside their own try blocks.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("mode"))
                {
                    _eMode = parameters.GetValue<eMode>("mode");
                    _heaterId = parameters.GetValue<string>("heaterId");
                }

                if (parameters.ContainsKey("appliance"))
                {
                    Appliance = parameters.GetValue<Appliance>("appliance");
                    // Trimmed once here, so later comparisons run against the trimmed value.
                    _uneditedFriendlyName = Appliance.FriendlyName?.Trim();
                    // For example, a heater whose model is "X" gets the title NameYour + " X". A
                    // wall controller gets the WallController text in place of its model.
                    PageTitle = LanguageResources.NameYour + " " + (Appliance.IsWallController ? LanguageResources.WallController : Appliance.ApplianceModel);
                    Instructions = Appliance.IsWallController ? LanguageResources.SetAFriendlyNameForYourWallController : LanguageResources.SetAFriendlyNameForYourProduct;
                }

                if (parameters.ContainsKey("addApplianceRequest"))
                {
                    _addApplianceRequest = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, $"{nameof(Initialize)}", typeof(AddProductNamePageViewModel).ToString());
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Hides the on-screen keyboard from the name entry when the page is left, so it does
            // not stay open over the next page.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        #endregion

        #region :: Async Methods ::

        /// <summary>
        /// The CanNavigate guard blocks repeat taps. The outer finally sets it back to true once
        /// the dialog page has been opened. The dialog's button actions run later, so each one sets
        /// it false again and back to true around its own work.
        /// </summary>
        async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The rename flow only prompts when the name differs from the unedited value.
                    // The add flow always asks for confirmation, because leaving abandons the
                    // whole add process.
                    if (_eMode == eMode.RenameProduct)
                    {
                        // The stored copy is trimmed but the live name is not. For example, an
                        // unedited name " Lounge" is stored as "Lounge", compares unequal, and
                        // brings up the unsaved-changes dialog.
                        if (_uneditedFriendlyName != Appliance.FriendlyName)
                        {
                            Logger.LogEvent("User has pressed the back button but has unsaved changes.  Appliance Id: " + Appliance?.ApplianceId, nameof(ExecuteCloseCommand), nameof(AddProductNamePageViewModel));

                            CommonDialogConfig commonDialogConfig = new CommonDialogConfig(
                                   LanguageResources.UnsavedChanges,
                                   LanguageResources.UnsavedChangesDetail, "", nameof(ExecuteCloseCommand));

                            // The first button discards the edit and goes back. The second saves
                            // through the same path as the Next button.
                            commonDialogConfig.Buttons = new List<DialogButton>
                            {
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.DiscardChanges,
                                    ButtonAction = new Func<Task>(async () =>
                                    {
                                        CanNavigate = false;
                                    
                                        try
                                        {
                                            // The Appliance instance came in through navigation
                                            // parameters, so writing the old name back undoes the
                                            // edit on that same object before leaving.
                                            Appliance.FriendlyName = _uneditedFriendlyName;

                                            Logger.LogEvent("User has confirmed they want to cancel - going back.  Appliance Id: " + Appliance?.ApplianceId, nameof(OnNavigatedTo), nameof(AddProductNamePageViewModel));
                                            await Task.Delay(100);
                                            await NavigationService.GoBackAsync();
                                        }
                                        finally
                                        {
                                            CanNavigate = true;
                                        }
                                    })
                                },
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.SaveChanges,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#0098D6"),
                                    ButtonAction = new Func<Task>(() =>
                                    {
                                        Logger.LogEvent("User has confirmed they want to save changes.  Appliance Id: " + Appliance?.ApplianceId, nameof(OnNavigatedTo), nameof(AddProductNamePageViewModel));

                                        // Saving takes Save Name's path: its internet, name and
                                        // duplicate checks, and its error dialog.
                                        ExecuteNextCommand(null);
                                        // ExecuteNextCommand is async void, so the save runs on
                                        // its own. This action returns a completed task at once,
                                        // without waiting for the save to finish.
                                        return Task.CompletedTask;
                                    })
                                }
                            };

                            NavigationParameters commonDialogParam = new NavigationParameters
                            {
                                { "commonDialogConfig", commonDialogConfig }
                            };

                            await NavigationService.NavigateAsync(ePageName.CommonDialog.ToString(), commonDialogParam);
                        }
                        else
                        {
                            Logger.LogEvent("User has pressed the back button - going back.  Appliance Id: " + Appliance?.ApplianceId, nameof(ExecuteCloseCommand), nameof(AddProductNamePageViewModel));
                            await NavigationService.GoBackAsync();
                        }
                    }
                    else
                    {
                        // The No button has no action, so it only closes the dialog. The Yes
                        // button disconnects and goes back.
                        CommonDialogConfig commonDialogConfig = new CommonDialogConfig(
                               LanguageResources.AreYouSureTitle,
                               LanguageResources.AreYouSureYouWantToCancel, "", nameof(ExecuteCloseCommand));

                        commonDialogConfig.Buttons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.NoUppercase
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.YesUppercase,
                                ButtonAction = new Func<Task>(async () =>
                                {
			                        // The nested try/finally blocks both set CanNavigate back to
			                        // true once the disconnect and the back navigation are done or
			                        // have failed.
			                        CanNavigate = false;
			     
			                        try
			                        {
				                        CanNavigate = false;

				                        try
				                        {
					                        // Cancelling the add abandons the device connection,
					                        // so it is closed before going back.
					                        await _bleService.DisconnectFromDevice();

					                        Logger.LogEvent("User has confirmed they want to cancel - going back.  Appliance Id: " + Appliance?.ApplianceId, nameof(OnNavigatedTo), nameof(AddProductNamePageViewModel));
					                        await Task.Delay(100);
					                        await NavigationService.GoBackAsync();
				                        }
				                        finally
				                        {
					                        CanNavigate  = true;
				                        }
			                        }
			                        finally
			                        {
				                        CanNavigate  = true;
			                        }
                                })
                            }
                        };

                        NavigationParameters commonDialogParam = new NavigationParameters
                        {
                            { "commonDialogConfig", commonDialogConfig }
                        };

                        await NavigationService.NavigateAsync(ePageName.CommonDialog.ToString(), commonDialogParam);

                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(AddProductNamePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order: network access, then name validation, then the duplicate
        /// check, and only then the rename or add branch. If validation fails, the method does
        /// nothing more and shows no dialog from here.
        /// </summary>
        async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.NoInternet);
                        return;
                    }

                    // Validation happens on the model through ValidateProperty before any cache or
                    // network work is done.
                    if (Appliance.ValidateProperty(nameof(Appliance.FriendlyName)))
                    {
                        // In rename mode this passes true so the product being renamed is not
                        // matched against itself. For example, changing "lounge" to "Lounge" is
                        // then not reported as a duplicate.
                        bool appliancewithNameAlreadyExists = await DoesNameAlreadyExist(_eMode == eMode.RenameProduct);

                        if (appliancewithNameAlreadyExists)
                        {
                            await ShowSimpleDialogMessage(_dialogMessages.ApplianceNameAlreadyExists);
                            Logger.LogEvent(string.Format("Error renaming appliance, product already with this name. ApplianceId: {0} is wall controller being renamed: {1}", Appliance?.ApplianceId, Appliance.IsWallController), nameof(ExecuteNextCommand), typeof(AddProductNamePageViewModel).ToString());
                            return;
                        }
                        else
                        {
                            if (_eMode == eMode.RenameProduct)
                            {
                                await RenameProduct();
                            }
                            else
                            {
                                if (_addApplianceRequest == null)
                                {
                                    throw new Exception("Add appliance request is null");
                                }

                                // A wall controller being added stores its name in the request and
                                // is linked to the heater over BLE. That method catches its own
                                // failures.
                                if (Appliance.IsWallController)
                                {
                                    _addApplianceRequest.WallControllerFriendlyName = Appliance.FriendlyName.Trim();
                                    await WriteApplianceDetailsToWallController();
                                }
                                else
                                {
                                    // The trimmed name goes into the request. The cached list and
                                    // the API later see that trimmed value.
                                    _addApplianceRequest.HeaterFriendlyName = Appliance.FriendlyName.Trim();

                                    // A heater added together with a wall controller is not saved
                                    // yet. The page is replaced by AddProductBLEPage with the wall
                                    // controller as the appliance, so that product is named next
                                    // and shares the same request.
                                    if (!string.IsNullOrEmpty(_addApplianceRequest.WallControllerId))
                                    {
                                        NavigationParameters param = new NavigationParameters
                                        {
                                            { "appliance", _addApplianceRequest.WallController },
                                            { "addApplianceRequest", _addApplianceRequest },
                                        };

                                        await NavigationService.NavigateAsync("../" + ePageName.AddProductBLEPage.ToString(), param);
                                    }
                                    else
                                    {
                                        // A heater with no wall controller id in the request is
                                        // saved straight away.
                                        await SaveAppliance();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // HandleError gets the rename-specific message only in rename mode. In the add
                    // flow it gets null, and the could-not-add dialog below is shown as well.
                    HandleError(ex, nameof(ExecuteNextCommand), typeof(AddProductNamePageViewModel).ToString(), _eMode == eMode.RenameProduct ? _dialogMessages.RenameAppliance_ErrorOccurredRenamingAppliance : null);

                    if (_eMode != eMode.RenameProduct)
                    {
                        CommonDialogConfig commonDialogConfig = new CommonDialogConfig(
                       LanguageResources.CouldNotAddAppliance,
                       LanguageResources.CouldNotAddApplianceDetail, "", nameof(ExecuteNextCommand));

                        commonDialogConfig.Buttons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.OKUppercase
                            }
                        };

                        NavigationParameters commonDialogParam = new NavigationParameters
                        {
                            { "commonDialogConfig", commonDialogConfig }
                        };

                        await NavigationService.NavigateAsync(ePageName.CommonDialog.ToString(), commonDialogParam);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The loading dialog sits in a using block inside the try, so it is already closed when
        /// the catch runs its error dialog. Failures are handled here and not rethrown, so
        /// ExecuteNextCommand does not also show its could-not-add dialog.
        /// </summary>
        async Task WriteApplianceDetailsToWallController()
        {
            try
            {
                using (_dialogs.Loading(LanguageResources.LinkingProductsWait, null, null, true, MaskType.Black))
                {
                    //Give it a sec so everything settles
                    await Task.Delay(2000);

                    // Passing true as the last argument asks the BLE service to link the two
                    // devices. A false result is turned into an exception so it reaches the same
                    // catch as a thrown error.
                    bool success = await _bleService.LinkUnlinkWallController(_addApplianceRequest.WallController, _addApplianceRequest.Heater, true);

                    if (success)
                    {
                        NavigationParameters param = new NavigationParameters
                        {
                            { "addApplianceRequest", _addApplianceRequest }
                        };

                        // After a successful link, this page is replaced by LinkProductBLEPage,
                        // which receives the request carrying both friendly names.
                        await NavigationService.NavigateAsync("../" + ePageName.LinkProductBLEPage.ToString(), param);
                    }
                    else
                    {
                        throw new Exception("Error occurred writing appliance details to wall controller.");
                    }
                }
            }
            catch (Exception ex)
            {
                CommonDialogConfig commonDialogConfig = new CommonDialogConfig(
                    LanguageResources.CouldNotLinkProducts,
                    LanguageResources.CouldNotLinkProductsDetail, "", nameof(WriteApplianceDetailsToWallController));

                commonDialogConfig.Buttons = new List<DialogButton>
                {
                        new DialogButton
                        {
                            ButtonText = LanguageResources.OKUppercase
                        }
                };

                NavigationParameters commonDialogParam = new NavigationParameters
                {
                    { "commonDialogConfig", commonDialogConfig }
                };

                await NavigationService.NavigateAsync(ePageName.CommonDialog.ToString(), commonDialogParam);


                Logger.LogEvent("Error linking products. HeaterId: " + _addApplianceRequest.HeaterId + " WallControllerId: " + _addApplianceRequest.WallControllerId + ".  " + ex.Message, nameof(WriteApplianceDetailsToWallController), typeof(LinkProductBLEViewModel).ToString());
            }
        }

        /// <summary>
        /// Reads the cached "Products" list. A missing key or failed read gives an empty list, so
        /// the result is false. Names are trimmed and upper-cased, and checked against both the
        /// heater and wall controller name of each cached product. For example, "lounge " matches a
        /// cached "LOUNGE". With excludeCurrentHeaterId set, the entry whose HeaterId equals
        /// _heaterId is skipped completely, so neither of its two names can count as a duplicate.
        /// </summary>
        async Task<bool> DoesNameAlreadyExist(bool excludeCurrentHeaterId)
        {
            List<ToolkitAppliance> products = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>($"Products").Catch(Observable.Return(new List<ToolkitAppliance>()));
            bool result;

            if (excludeCurrentHeaterId)
            {
                result = products.Where(x => x.HeaterId != _heaterId && (x.HeaterFriendlyName?.Trim().ToUpper() == Appliance.FriendlyName?.Trim().ToUpper()
                || x.WallControllerFriendlyName?.Trim().ToUpper() == Appliance.FriendlyName?.Trim().ToUpper())).Any();
            }
            else
            {
                result = products.Where(x => x.HeaterFriendlyName?.Trim().ToUpper() == Appliance.FriendlyName?.Trim().ToUpper()
                || x.WallControllerFriendlyName?.Trim().ToUpper() == Appliance.FriendlyName?.Trim().ToUpper()).Any();
            }

            return result;
        }

        /// <summary>
        /// The cache is read before the loading dialog appears, and the finally closes the dialog
        /// whatever the result. Exceptions from the API call are not caught here and reach
        /// HandleError in ExecuteNextCommand.
        /// </summary>
        async Task RenameProduct()
        {
            List<ToolkitAppliance> products = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>($"Products").Catch(Observable.Return(new List<ToolkitAppliance>()));
            IProgressDialog loading = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black);

            try
            {
                Logger.LogEvent("Calling API to rename product.  ApplianceId: " + Appliance?.ApplianceId, nameof(RenameProduct), typeof(AddProductNamePageViewModel).ToString());
                bool success = await _apiService.RenameProduct(new RenameProductRequest
                {
                    HeaterId = _heaterId,
                    IsRenamingWallController = Appliance.IsWallController,
                    NewProductName = Appliance.FriendlyName
                });

                // A false result leaves the cache unchanged and shows the rename error dialog
                // below.
                if (success)
                {
                    Logger.LogEvent(string.Format("Appliance renamed ok. ApplianceId: {0}  is wall controller being renamed: {1}", Appliance?.ApplianceId, Appliance.IsWallController), nameof(RenameProduct), typeof(AddProductNamePageViewModel).ToString());

                    //Remove the old one and add the new one to local cache
                    ToolkitAppliance applianceToRename = products.FirstOrDefault(a => a.HeaterId == _heaterId);

                    if (applianceToRename != null)
                    {
                        if (Appliance.IsWallController)
                        {
                            applianceToRename.WallController.FriendlyName = Appliance.FriendlyName?.Trim();
                            applianceToRename.WallControllerFriendlyName = Appliance.FriendlyName?.Trim();

                        }
                        else
                        {
                            applianceToRename.HeaterFriendlyName = Appliance.FriendlyName?.Trim();
                            applianceToRename.Heater.FriendlyName = Appliance.FriendlyName?.Trim();
                        }

                        // The entry removed is the same instance as applianceToRename. Removing it
                        // and adding it back moves it to the end of the list rather than
                        // duplicating it.
                        products.Remove(products.FirstOrDefault(a => a.HeaterId == _heaterId));
                        products.Add(applianceToRename);
                    }

                    // The list is written back even when no entry matched _heaterId, in which case
                    // it is unchanged.
                    await BlobCache.LocalMachine.InsertObject($"Products", products);

                    // The success body fills in the product kind, the old trimmed name and the new
                    // name. "paramsToPassOn" carries loadFromCache so the page after the success
                    // page can read the list just written.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "pageTitle", LanguageResources.ProductRenamed},
                        { "subtitle", Appliance.FriendlyName},
                        { "body", string.Format(LanguageResources.HasBeenRenamedFromTo, Appliance.IsWallController ? LanguageResources.WallController : LanguageResources.Appliance, _uneditedFriendlyName, Appliance.FriendlyName) },
                        { "image", Appliance.ProductImage},
                        { "buttonText", LanguageResources.OKUppercase},
                        {
			                "paramsToPassOn",
			                new NavigationParameters()
			                {
				                { "loadFromCache", true}
			                }
		                }
                    };

                    await NavigationService.NavigateAsync("../" + ePageName.SuccessPage.ToString(), param);

                }
                else
                {
                    await ShowSimpleDialogMessage(_dialogMessages.RenameAppliance_ErrorOccurredRenamingAppliance);
                    Logger.LogEvent(string.Format("Error renaming product. HeaterId: {0} is wall controller being renamed: {1}", _heaterId, Appliance.IsWallController), nameof(RenameProduct), typeof(AddProductNamePageViewModel).ToString());
                }
            }
            finally
            {
                loading.Dispose();
            }
        }

        /// <summary>
        /// The cache is read before the API call so it can be patched with the returned details.
        /// Exceptions from the call go up to ExecuteNextCommand, which logs them and shows the
        /// could-not-add dialog.
        /// </summary>
        async Task SaveAppliance()
        {
            List<ToolkitAppliance> products = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>($"Products").Catch(Observable.Return(new List<ToolkitAppliance>()));
            IProgressDialog loading = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black);

            try
            {
                Logger.LogEvent("Calling API to add appliance.  HeaterId: " + _addApplianceRequest.HeaterId + " WallControllerId: " + _addApplianceRequest.WallControllerId, nameof(SaveAppliance), typeof(AddProductNamePageViewModel).ToString());
                var apiResult = await _apiService.AddAppliance(_addApplianceRequest);
                Logger.LogEvent(string.Format("API returned add appliance result: {0}.  HeaterId: {1} WallControllerId: {2}", apiResult.ResultCode, _addApplianceRequest.HeaterId, _addApplianceRequest.WallControllerId), nameof(SaveAppliance), typeof(AddProductNamePageViewModel).ToString());

                switch (apiResult.ResultCode)
                {
                    // A VerificationFailed result ends the method here: no cache change, no dialog
                    // and no navigation.
                    case (int)EAddApplianceResult.VerificationFailed:
                        break;

                    case (int)EAddApplianceResult.Successful:

                        Logger.LogEvent("Appliance added ok. ApplianceId: HeaterId: " + _addApplianceRequest.HeaterId + " WallControllerId: " + _addApplianceRequest.WallControllerId, nameof(SaveAppliance), typeof(AddProductNamePageViewModel).ToString());
                        //Remove the old one and add the new one to local cache
                        products.Remove(products.FirstOrDefault(a => a.HeaterId == apiResult.ApplianceDetails.HeaterId));
                        products.Add(apiResult.ApplianceDetails);
                        await BlobCache.LocalMachine.InsertObject($"Products", products);

                        // The next page is chosen from the Heater in the server response, not from
                        // the local Appliance.
                        var appliance = apiResult.ApplianceDetails.Heater;

                        if (ShouldNavigateToPowerRatings(appliance))
                        {
                            await OpenPowerRatingsPageAsync(appliance);
                        }
                        else
                        {
                            await OpenSuccessPageAsync(appliance);
                        }
                        break;

                    default:

                        // Any result code other than the two handled above shows the could-not-add
                        // dialog and is logged.
                        CommonDialogConfig commonDialogConfig = new CommonDialogConfig(
                           LanguageResources.CouldNotAddAppliance,
                           LanguageResources.CouldNotAddApplianceDetail, "", nameof(SaveAppliance));

                        commonDialogConfig.Buttons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.OKUppercase
                            }
                        };

                        NavigationParameters commonDialogParam = new NavigationParameters
                        {
                            { "commonDialogConfig", commonDialogConfig }
                        };

                        await NavigationService.NavigateAsync(ePageName.CommonDialog.ToString(), commonDialogParam);

                        Logger.LogEvent("Error adding appliance. HeaterId: " + _addApplianceRequest.HeaterId + " WallControllerId: " + _addApplianceRequest.WallControllerId, nameof(SaveAppliance), typeof(AddProductNamePageViewModel).ToString());
                        break;
                }
            }
            finally
            {
                loading.Dispose();
            }
        }

        /// <summary>
        /// A wall controller's body names the heater it was linked to, taken from the request. A
        /// heater gets the plain added-to-list text. The page after this one is told to load from
        /// the cache.
        /// </summary>
        async Task OpenSuccessPageAsync(Appliance appliance)
        {
            NavigationParameters param = new NavigationParameters
            {
                { "pageTitle", LanguageResources.ProductAdded},
                { "subtitle", appliance.FriendlyName},
                { "body", appliance.IsWallController ? string.Format(LanguageResources.WasAddedToYourProductListAndLinkedTo, _addApplianceRequest.HeaterFriendlyName) : LanguageResources.WasAddedToYourProductList},
                { "image", appliance.ProductImage},
                { "buttonText", LanguageResources.OKUppercase},
		        { "paramsToPassOn", new NavigationParameters() { { "loadFromCache", true} } }
            };

            await NavigationService.NavigateAsync("../" + ePageName.SuccessPage.ToString(), param);
        }

        /// <summary>
        /// Passes the saved heater to the power rating page, along with the loadFromCache flag for
        /// whatever page follows it.
        /// </summary>
        async Task OpenPowerRatingsPageAsync(Appliance appliance)
        {
            NavigationParameters param = new NavigationParameters
            {
                { "appliance", appliance },
		        { "paramsToPassOn", new NavigationParameters() { { "loadFromCache", true} } }
            };

            await NavigationService.NavigateAsync("../" + ePageName.PowerRatingPage.ToString(), param);
        }

        /// <summary>
        /// Returns true only for a storage heater whose "POWER_LOADING" model extension holds a
        /// JSON list with at least one item. A missing extension, or a value such as "[]", returns
        /// false and logs that ratings are missing, so the success page opens instead.
        /// </summary>
        bool ShouldNavigateToPowerRatings(Appliance appliance)
        {
            if (appliance.IsStorageHeater is false) return false;

            var powerRatingExtension = appliance.ProductModelExtensions.FirstOrDefault(a => a.ExtensionKey == "POWER_LOADING");

            if (powerRatingExtension is null)
            {
                Logger.LogEvent($"No power ratings for appliance {appliance.ApplianceId}, model {appliance.ApplianceModelId}. Add ratings to extension table", nameof(ShouldNavigateToPowerRatings), nameof(AddProductNamePageViewModel));
                return false;
            }

            // The extension value is stored as a JSON string and parsed here into PowerLoadingItem
            // entries.
            var powerRatings = JsonConvert.DeserializeObject<List<PowerLoadingItem>>(powerRatingExtension.Value);

            if (powerRatings.Any())
            {
                return true;
            }
            else
            {
                Logger.LogEvent($"No power ratings for appliance {appliance.ApplianceId}, model {appliance.ApplianceModelId}. Add ratings to extension table", nameof(ShouldNavigateToPowerRatings), nameof(AddProductNamePageViewModel));
                return false;
            }
        }


        #endregion
    }
}
