/*
 * Runs a three-step wizard that links a heater to its wall controller over Bluetooth, then
 * registers the pair through the API. Initialize takes the AddApplianceRequest from the navigation
 * parameters. The _step field then decides what UpdateDisplay writes into the bound text, image
 * and button-visibility properties. Next and Back move _step between 1 and 3 and redraw the page,
 * and Next on step 3 calls SaveAppliance. SaveAppliance calls the API, rewrites the cached
 * "Products" list, and either opens a success page or shows a retry dialog. Every command sets
 * CanNavigate to false while it works and restores it in a finally block, so a second tap during
 * the work is ignored.
 */
using Acr.UserDialogs;
using Akavache;
using ConfigR.Common;
using ConfigR.Common.Constants;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Newtonsoft.Json.Linq;
using Plugin.BLE.Abstractions;
using Prism.Navigation;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// View model for the link wizard page; Bluetooth connection handling comes from
    /// BaseViewModelWithBLE, and this class only overrides its connection callbacks.
    /// </summary>
    public class LinkProductBLEViewModel : BaseViewModelWithBLE
    {
        private readonly IAPIService _apiService;
        /// <summary>
        /// Request passed in by the previous page; it supplies the heater details shown in step 1
        /// and the ids and friendly names used when saving.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest;
        private string _body;
        private string _icon;
        private string _imageSource;
        private string _pageTitle;
        private bool _showBackButton;
        private bool _showDocumentLink;
        private bool _showLinkButton;
        private bool _showNextButton;
        private string _subtitle;

        /// <summary>
        /// Current wizard step, kept in the range 1 to 3 by the Next and Back handlers;
        /// UpdateDisplay leaves the properties unchanged for any other value.
        /// </summary>
        public int _step = 1;

        /// <summary>
        /// Commands are created here once, so bindings made by the view keep pointing at the same
        /// instances.
        /// </summary>
        public LinkProductBLEViewModel(INavigationService navigationService,
            DialogMessages dialogMessages, BLEService bleService, IAPIService apiservice) : base(navigationService, dialogMessages, bleService)
        {
            _apiService = apiservice;
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            BackCommand = new Command(ExecuteBackCommand);
            DocumentLinkCommand = new Command(ExecuteDocumentLinkCommand);
        }

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand DocumentLinkCommand { get; set; }


        /// <summary>
        /// The properties below are set only by UpdateDisplay and are read by the view through
        /// bindings.
        /// </summary>
        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        public string Subtitle
        {
            get => _subtitle;
            set => SetProperty(ref _subtitle, value);
        }

        public string Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }

        public string Body
        {
            get => _body;
            set => SetProperty(ref _body, value);
        }

        public string ImageSource
        {
            get => _imageSource;
            set => SetProperty(ref _imageSource, value);
        }

        public bool ShowDocumentLink
        {
            get => _showDocumentLink;
            set => SetProperty(ref _showDocumentLink, value);
        }

        public bool ShowLinkButton
        {
            get => _showLinkButton;
            set => SetProperty(ref _showLinkButton, value);
        }

        public bool ShowBackButton
        {
            get => _showBackButton;
            set => SetProperty(ref _showBackButton, value);
        }

        public bool ShowNextButton
        {
            get => _showNextButton;
            set => SetProperty(ref _showNextButton, value);
        }

        /// <summary>
        /// Must run before any command, because UpdateDisplay in step 1 reads
        /// _addApplianceRequest.Heater; any exception here, including one from that read, is logged
        /// and not rethrown.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);

                if (parameters.ContainsKey("addApplianceRequest"))
                {
                    _addApplianceRequest = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
                    // The inherited Appliance is set to the wall controller, not the heater, so
                    // the base Bluetooth logic works against the controller.
                    Appliance = _addApplianceRequest.WallController;
                }

                UpdateDisplay();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), typeof(LinkProductBLEViewModel).ToString());
            }
        }

        /// <summary>
        /// The three connection callbacks return completed tasks, so this page takes no action when
        /// the device connects or drops.
        /// </summary>
        public override Task DeviceConnected()
        {
            return Task.FromResult(true);
        }

        public override Task DeviceConnectionLost()
        {
            return Task.FromResult(true);
        }

        public override Task DeviceConnectionLostAndNotRepairable()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Maps _step to page content. For example, step 2 shows the wall-controller image with
        /// Back and Next visible, while step 3 hides both and shows the link button and document
        /// link instead.
        /// </summary>
        private void UpdateDisplay()
        {
            switch (_step)
            {
                case 1:
                    Icon = "ic_info_productbt";
                    Subtitle = LanguageResources.EnableBluetoothOn + " " + _addApplianceRequest.Heater.ApplianceModel;
                    // Matches the type string exactly; any other value, including null, falls to
                    // the default text and image.
                    switch (_addApplianceRequest.Heater.ApplianceType)
                    {
                        case "Storage Heater":
                            Body = LanguageResources.EnableBluetoothStorageHeaterDetail;
                            ImageSource = "img_info_productbt_vfe";
                            break;
                        default:
                            Body = LanguageResources.EnableBluetoothPLXENCDetail;
                            ImageSource = "img_info_productbt_plx";
                            break;
                    }

                    ShowBackButton = false;
                    ShowLinkButton = false;
                    ShowNextButton = true;
                    ShowDocumentLink = false;
                    break;
                case 2:
                    Icon = "ic_info_productbt";
                    Subtitle = LanguageResources.WakeUpTheProduct;
                    Body = LanguageResources.EnableBluetoothWallControllerDetail;
                    ImageSource = "img_info_productbt_wdc";
                    ShowBackButton = true;
                    ShowLinkButton = false;
                    ShowNextButton = true;
                    ShowDocumentLink = false;
                    break;
                case 3:
                    Icon = "ic_password";
                    Subtitle = LanguageResources.CheckTheScreen;
                    Body = LanguageResources.CheckTheScreenDetail;
                    ImageSource = "img_info_product_link";
                    // Back and Next are hidden on the last step, so leaving it depends on the link
                    // button or Close.
                    ShowBackButton = false;
                    ShowNextButton = false;
                    ShowDocumentLink = true;
                    ShowLinkButton = true;
                    break;
            }
        }

        /// <summary>
        /// Declared async void, so every exception must be caught here; the catch logs it and shows
        /// the add-appliance error message. On steps 1 and 2 it only advances and redraws; on step
        /// 3 it awaits SaveAppliance, and CanNavigate stays false until the save and any navigation
        /// it starts have returned.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    switch (_step)
                    {
                        case 1:
                            _step = 2;
                            UpdateDisplay();
                            break;
                        case 2:
                            _step = 3;
                            UpdateDisplay();
                            break;
                        case 3:
                            await SaveAppliance();
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNextCommand), typeof(LinkProductBLEViewModel).ToString());
                    HandleError(ex, nameof(SaveAppliance), nameof(LinkProductBLEViewModel), _dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Mirror of ExecuteNextCommand: step 3 goes to 2 and step 2 goes to 1, while step 1 and
        /// any other value do nothing.
        /// </summary>
        private void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    switch (_step)
                    {
                        case 2:
                            _step = 1;
                            UpdateDisplay();
                            break;
                        case 3:
                            _step = 2;
                            UpdateDisplay();
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteBackCommand), typeof(LinkProductBLEViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// Asks for confirmation before leaving. The No button has no action and only closes the
        /// dialog; Yes waits 100 ms and then pops this page.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var commonDialogConfig = new CommonDialogConfig(LanguageResources.AreYouSureTitle,
                       LanguageResources.AreYouSureYouWantToCancel, "", "ExecuteCloseCommand");

                    var buttons = new List<DialogButton>();
                    buttons.Add(new DialogButton() { ButtonText = LanguageResources.NoUppercase });
                    buttons.Add(new DialogButton()
                    {
                        ButtonText = LanguageResources.YesUppercase,
                        ButtonAction = async () =>
                        {
                            // The outer finally has already reset CanNavigate once the dialog
                            // navigation returned, so the Yes action sets its own guard around the
                            // back navigation.
                            CanNavigate = false;
                            try
                            {
                                await Task.Delay(100); await NavigationService.GoBackAsync();
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                        }
                    });

                    commonDialogConfig.Buttons = buttons;

                    var commonDialogParam = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };
                    // The dialog is a navigation page, so the confirmation config and its buttons
                    // travel as a navigation parameter under "commonDialogConfig".
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(LinkProductBLEViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the product documentation in the system browser. The returned task is not awaited,
        /// so the finally block restores CanNavigate straight away.
        /// </summary>
        private void ExecuteDocumentLinkCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Browser.OpenAsync(new Uri("https://www.heating-products.example/products"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteDocumentLinkCommand), typeof(LinkProductBLEViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Called from step 3 and, recursively, from the Try Again button. It works in this order:
        /// read cache, show the saving indicator, call the API, then act on the result code.
        /// </summary>
        private async Task SaveAppliance()
        {
            // If the "Products" key is missing or the read fails, Catch swaps in an empty list, so
            // the code below always has a list to edit.
            List<ToolkitAppliance> appliances = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products")
                .Catch(Observable.Return(new List<ToolkitAppliance>()));
            // The loading indicator is disposed in the finally block on every path, including a
            // thrown API call and the retry dialog path.
            IProgressDialog progressDialog = _dialogs.Loading(LanguageResources.Saving, null, null, true);

            try
            {
                Logger.LogEvent($"Calling API to add appliance.  HeaterId: {_addApplianceRequest.HeaterId} WallControllerId: {_addApplianceRequest.WallControllerId}", nameof(SaveAppliance), typeof(LinkProductBLEViewModel).ToString());
                var apiResult = await _apiService.AddAppliance(_addApplianceRequest);
                Logger.LogEvent($"API returned add appliance result: {apiResult.ResultCode}.  HeaterId: {_addApplianceRequest.HeaterId} WallControllerId: {_addApplianceRequest.WallControllerId}", nameof(SaveAppliance), typeof(LinkProductBLEViewModel).ToString());
                switch (apiResult.ResultCode)
                {
                    case (int)EAddApplianceResult.VerificationFailed:
                        break;
                    case (int)EAddApplianceResult.Successful:
                        Logger.LogEvent($"Appliance added ok. ApplianceId: HeaterId: {_addApplianceRequest.HeaterId} WallControllerId: {_addApplianceRequest.WallControllerId}", nameof(SaveAppliance), typeof(LinkProductBLEViewModel).ToString());
                        // Replace-or-add keyed by HeaterId. If the cache holds heaters A and B and
                        // the result is for B, the old B entry is removed and the new one
                        // appended, giving A and the new B. When no entry matches, FirstOrDefault
                        // gives null and Remove does nothing.
                        appliances.Remove(appliances.FirstOrDefault(x => x.HeaterId == apiResult.ApplianceDetails.HeaterId));
                        appliances.Add(apiResult.ApplianceDetails);
                        // Writes the whole edited list back under the same key that was read,
                        // replacing the previous value.
                        Unit saved = await BlobCache.LocalMachine.InsertObject($"Products", appliances);
                        // The success page gets its text from these parameters, and it passes
                        // loadFromCache on to the page it opens next, which makes the cached list
                        // just written the source for that page.
                        var successPageparam = new NavigationParameters
                        {
                            { "pageTitle", LanguageResources.ProductsLinked },
                            { "subtitle", LanguageResources.ProductsAreNowLinked },
                            { "body", $"{_addApplianceRequest.HeaterFriendlyName} {LanguageResources.And} {_addApplianceRequest.WallControllerFriendlyName} {LanguageResources.AreNowLinked}{System.Environment.NewLine}{System.Environment.NewLine} {string.Format(LanguageResources.ToReconnectToTheProduct, _addApplianceRequest.HeaterFriendlyName, _addApplianceRequest.WallControllerFriendlyName)}" },
                            { "buttonText", LanguageResources.OKUppercase },
                            { "paramsToPassOn", new NavigationParameters { { "loadFromCache", true } } }
                        };
                        // The leading "../" makes Prism remove this wizard page before pushing
                        // SuccessPage, so going back from there does not return to the wizard.
                        await NavigationService.NavigateAsync("../SuccessPage", successPageparam);
                        break;
                    // Any result code other than the two handled above shows a dialog with Cancel
                    // and Try Again.
                    default:
                        var commonDialogConfig = new CommonDialogConfig(LanguageResources.CouldNotAddAppliance,
                       LanguageResources.CouldNotAddApplianceDetail, "", "SaveAppliance");
                        var commonDialogParam = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };
                        var buttons = new List<DialogButton>();
                        buttons.Add(new DialogButton() { ButtonText = LanguageResources.Cancel });
                        buttons.Add(new DialogButton()
                        {
                            ButtonText = LanguageResources.TryAgain,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                CanNavigate = false;
                                try
                                {
                                    await SaveAppliance();
                                }
                                catch (Exception ex)
                                {
                                    HandleError(ex, nameof(SaveAppliance), nameof(LinkProductBLEViewModel));
                                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }
                        });
                        commonDialogConfig.Buttons = buttons;
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                        // Logged after the dialog navigation has returned, not before the dialog
                        // is shown.
                        Logger.LogEvent($"Error adding appliance. HeaterId: {_addApplianceRequest.HeaterId} WallControllerId: {_addApplianceRequest.WallControllerId}", nameof(SaveAppliance), typeof(LinkProductBLEViewModel).ToString());
                        break;
                }
            }
            finally
            {
                progressDialog?.Dispose();
            }
        }
    }
}
