/*
 * Backs the page shown when a product is already claimed. Initialize takes a heater id, an email
 * address and a heater flag from the navigation parameters. The user can then close the page, open
 * one of two support web pages, or request ownership. Each command checks and clears the inherited
 * CanNavigate flag before acting and restores it in a finally block, so further taps are ignored
 * while one action runs. Requesting ownership sends the stored heater id to the API service and
 * masks the stored email address. On success it navigates to a common dialog that shows the masked
 * address; on failure it shows an error dialog and logs the outcome.
 */
using MobileControls.Common.Utils;
using MobileControls.Common.Extensions;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Essentials;
using System;
using System.Windows.Input;
using ConfigR.Common.Constants;
using ConfigR.Model;
using ConfigR.Resx;
using ConfigR.Interfaces;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MobileControls.Model.ControlModels;
using Xamarin.Forms;
using System.Text.RegularExpressions;

namespace ConfigR.ViewModels
{
    public class ProductAlreadyClaimedPageViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Set only in Initialize; when no "heaterId" parameter arrives, the two strings stay null
        /// and the flag stays false.
        /// </summary>
        private string _heaterId;
        private string _emailAddress;
        private bool _showRequestOwnership;

        public ProductAlreadyClaimedPageViewModel(INavigationService navigationService, 
            IAPIService apiService,
            DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            // The commands are created once here; the command properties below have public
            // setters, so a later assignment replaces the handler that the view binds to.
            CloseCommand = new Command(ExecuteCloseCommand);
            RequestOwnershipCommand = new Command(ExecuteRequestOwnershipCommand);
            LaunchUkSupportPageCommand = new Command(ExecuteLaunchUkSupportPageCommand);
            LaunchGermanSupportPageCommand = new Command(ExecuteLaunchGermanSupportPageCommand); 
        }

        public bool ShowRequestOwnership
        {
            get => _showRequestOwnership;
            set => SetProperty(ref _showRequestOwnership, value);
        }

        /// <summary>
        /// On click command for the close button
        /// </summary>
        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// On click command for the RequestOwnership button
        /// </summary>
        public ICommand RequestOwnershipCommand { get; set; }

        /// <summary>
        /// On click command for the launch support button (UK)
        /// </summary>
        public ICommand LaunchUkSupportPageCommand { get; set; }

        /// <summary>
        /// On click command for the launch support button (German)
        /// </summary>
        public ICommand LaunchGermanSupportPageCommand { get; set; }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="parameters"></param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // "heaterId" is the only key checked. If it is present, "emailAddress" and
                // "isHeater" are read too; when it is absent, all three fields keep their
                // defaults and the request button stays hidden.
                if (parameters.ContainsKey("heaterId"))
                {
                    // GetValue converts each value to the requested type; a missing or
                    // unconvertible value is handled by the surrounding catch, which logs it and
                    // leaves the remaining fields unset.
                    _heaterId = parameters.GetValue<string>("heaterId"); ;
                    _emailAddress = parameters.GetValue<string>("emailAddress");
                    // Only heaters show the request-ownership option.
                    ShowRequestOwnership = parameters.GetValue<bool>("isHeater");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), typeof(ProductAlreadyClaimedPageViewModel).ToString());
            }
        }

        /// <summary>
        /// On navigated from
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// On navigated to
        /// </summary>
        /// <param name="parameters"></param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Returning to this page with a "message" parameter delivers a dialog result, and
                // the result is matched to its dialog by title.
                if (parameters.ContainsKey("message"))
                {
                    var result = parameters.GetValue<DialogMessage>("message");

                    if (result.Title == _dialogMessages.ConfirmCancel.Title)
                    {
                        switch (result.Result)
                        {
                            // Only the second button of the ConfirmCancel dialog is handled; any
                            // other result or title leaves the page where it is.
                            case "Button2":

                                // Unlike the commands, this path does not check CanNavigate first;
                                // it only holds the flag false during the back navigation.
                                CanNavigate = false;

                                try
                                {
                                    await NavigationService.GoBackAsync();
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(ProductAlreadyClaimedPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Command to close the dialog
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteCloseCommand(object obj)
        {
            // If another action already holds CanNavigate, the tap is dropped rather than queued.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();

                }
                catch (Exception ex)
                {
                   Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(ProductAlreadyClaimedPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Command to request ownership
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteRequestOwnershipCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Without internet access, or with no heater id, the command does nothing and
                    // shows no message before the flag is restored.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        if (!string.IsNullOrEmpty(_heaterId))
                        {
                            await RequestOwnership();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // RequestOwnership catches its own failures, so this handler runs only when
                    // something throws outside that catch, such as the error dialog inside it.
                    await ShowSimpleDialogMessage(
                                       _dialogMessages.RequestOwnership_ErrorOccurredRequesting,
                                       showCancel: true);

                    Logger.LogException(ex, nameof(ExecuteRequestOwnershipCommand), typeof(ProductAlreadyClaimedPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Command to launch support page (UK)
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteLaunchUkSupportPageCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The task returned by OpenAsync is not awaited, so CanNavigate is restored as
                    // soon as the call returns, and this catch sees only exceptions thrown before
                    // the task is returned.
                    Browser.OpenAsync(new Uri("https://www.vendor-uk.example/support"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteLaunchUkSupportPageCommand), typeof(ProductAlreadyClaimedPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Command to launch support page (German)
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteLaunchGermanSupportPageCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Works the same way as the UK command and differs only in the page it opens.
                    Browser.OpenAsync(new Uri("https://www.vendor-eu.example/content/kontakt-0"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteLaunchGermanSupportPageCommand), typeof(ProductAlreadyClaimedPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Request ownership of the heater
        /// </summary>
        /// <returns></returns>
        private async Task RequestOwnership()
        {
            try
            {
                // The loading indicator from Acr.UserDialogs stays visible until the using block
                // is left, whether by success, the error dialog or an exception.
                using (_dialogs.Loading(LanguageResources.SendingOwnershipRequest))
                {
                    Logger.LogEvent("Calling API to Request ownership.  Heater Id: " + _heaterId,
                        nameof(ExecuteRequestOwnershipCommand), typeof(ProductAlreadyClaimedPageViewModel).ToString());

                    // Only the exact Successful value counts as success; every other result goes
                    // to the error branch.
                    ERequestOwnershipResult apiResult = await _apiService.RequestOwnership(_heaterId);

                    string pattern = @"(?<=[\w]{1})[\w-\._\+%]*(?=[\w]{1}@)";

                    // The masking runs before the result is checked, so if _emailAddress is null,
                    // Regex.Replace throws and the catch below shows the error dialog even when
                    // the API call itself succeeded.
                    string emailAddressEncrypted = Regex.Replace(_emailAddress, pattern, m => new string('*', m.Length));

                    if (apiResult == ERequestOwnershipResult.Successful)
                    {
                        Logger.LogEvent("Ownership requested ok. Heater Id: " + _heaterId,
                            nameof(ExecuteRequestOwnershipCommand), typeof(ProductAlreadyClaimedPageViewModel).ToString());

                        // The dialog title and description come from localized resources, with the
                        // masked address placed into the description format string, and the dialog
                        // has a single bold OK button.
                        CommonDialogConfig commonDialogConfig = new CommonDialogConfig
                        (
                            titleConf: LanguageResources.TransferOwnershipSent,
                            descriptionConf: string.Format(LanguageResources.TransferRequestSentTo, emailAddressEncrypted),
                             imageSource: "ic_email",
                            pageName: "RequestOwnership"
                        )
                        {
                            Buttons = new System.Collections.Generic.List<DialogButton>()
                            {
                                new DialogButton()
                                {
                                    ButtonText = LanguageResources.OKUppercase,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#0098D6"),
                                },
                            }
                        };

                        var commonDialogParam = new NavigationParameters();
                        // The config travels under the "commonDialogConfig" key, which the
                        // CommonDialog page reads to build its content.
                        commonDialogParam.Add("commonDialogConfig", commonDialogConfig);

                        //Navigate to dialog
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                    }
                    else
                    {
                        // A non-successful API result shows the same error dialog as an exception
                        // does, but it is logged as an event rather than as an exception.
                        await ShowSimpleDialogMessage(
                                      _dialogMessages.RequestOwnership_ErrorOccurredRequesting,
                                      showCancel: true);

                        Logger.LogEvent("Error requesting ownership. HeaterId: " + _heaterId,
                            nameof(ExecuteRequestOwnershipCommand), typeof(ProductAlreadyClaimedPageViewModel).ToString());

                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the API call, the masking, the navigation and the loading
                // indicator alike, so the user sees a single error message whatever failed.
                await ShowSimpleDialogMessage(
                                    _dialogMessages.RequestOwnership_ErrorOccurredRequesting,
                                    showCancel: true);

                Logger.LogException(ex, nameof(RequestOwnership), typeof(ProductAlreadyClaimedPageViewModel).ToString());
            }
        }
    }
}
