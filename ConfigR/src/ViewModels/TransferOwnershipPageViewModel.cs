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
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// Hands a claimed heater to the account with the entered e-mail address.
    /// </summary>
    public class TransferOwnershipPageViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;

        private ToolkitAppliance _appliance;
        private string _emailAddress;

        /// <summary>
        /// Both commands share the CanNavigate flag, so while one runs the other does nothing.
        /// </summary>
        public TransferOwnershipPageViewModel(INavigationService navigationService,
            IAPIService apiService,
            DialogMessages dialogMessages)
            : base(navigationService)
        {
            _apiService = apiService;
            _dialogMessages = dialogMessages;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        public ICommand CloseCommand { get; set; }

        public ICommand NextCommand { get; set; }

        public ToolkitAppliance Appliance
        {
            get => _appliance;
            set => SetProperty(ref _appliance, value);
        }

        public string EmailAddress
        {
            get => _emailAddress;
            set => SetProperty(ref _emailAddress, value);
        }

        /// <summary>
        /// Falls back to the "gr_productname" image while no appliance or heater is set, which is
        /// the case until Initialize receives one.
        /// </summary>
        public string ProductImage => Appliance?.Heater?.ProductImage ?? "gr_productname";

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("toolkitAppliance"))
                {
                    Appliance = parameters.GetValue<ToolkitAppliance>("toolkitAppliance");
                    // ProductImage is computed from Appliance and has no setter, so its change
                    // must be raised by hand for the bound image to refresh.
                    RaisePropertyChanged(nameof(ProductImage));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), typeof(TransferOwnershipPageViewModel).ToString());
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(TransferOwnershipPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                // Cleared before the first await, so a second tap during the dialogs or the API
                // call is ignored; the finally restores it on every path.
                CanNavigate = false;

                try
                {
                    if (string.IsNullOrWhiteSpace(EmailAddress) || !Regex.IsMatch(EmailAddress.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.InvalidEmail);
                        return;
                    }

                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.NoInternet);
                        return;
                    }

                    await TransferOwnership();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Transfers the heater; on success the cached product is marked as no longer claimed, as a
        /// release does.
        /// </summary>
        private async Task TransferOwnership()
        {
            var heaterId = Appliance?.HeaterId;

            try
            {
                ETransferOwnershipResult apiResult;

                // Disposing the loading dialog ends it before any message or navigation below is
                // shown.
                using (_dialogs.Loading(LanguageResources.Saving))
                {
                    Logger.LogEvent("Calling API to transfer ownership.  Heater Id: " + heaterId,
                        nameof(TransferOwnership), typeof(TransferOwnershipPageViewModel).ToString());

                    apiResult = await _apiService.TransferOwnership(new TransferOwnershipRequest
                    {
                        HeaterId = heaterId,
                        EmailAddress = EmailAddress.Trim()
                    });
                }

                switch (apiResult)
                {
                    case ETransferOwnershipResult.Successful:
                        Logger.LogEvent("Ownership transferred ok. Heater Id: " + heaterId,
                            nameof(TransferOwnership), typeof(TransferOwnershipPageViewModel).ToString());

                        // A missing or unreadable "Products" entry becomes an empty list, which is
                        // then written back as it is.
                        var appliances = await BlobCache.LocalMachine.GetObject<List<ToolkitAppliance>>("Products")
                            .Catch(Observable.Return(new List<ToolkitAppliance>()));
                        var cached = appliances.FirstOrDefault(a => a.HeaterId == heaterId);
                        // Only the matching heater changes; if none matches, the list is still
                        // stored unchanged.
                        if (cached != null) cached.Claimed = false;
                        await BlobCache.LocalMachine.InsertObject("Products", appliances);

                        // The cache is saved before navigating, so the cached list already shows
                        // the heater as unclaimed when these parameters are passed on.
                        var paramsToPassOn = new NavigationParameters
                        {
                            {"pageTitle", LanguageResources.ProductTransferred},
                            {"subtitle", Appliance.HeaterFriendlyName},
                            {"body", LanguageResources.WasTransferredSuccessfully},
                            {"buttonText", LanguageResources.OKUppercase},
                            {"image", ProductImage},
                            {"paramsToPassOn", new NavigationParameters {{"loadFromCache", true}}}
                        };

                        // The "../" prefix makes Prism remove this page as SuccessPage is pushed,
                        // so backing out of SuccessPage skips it.
                        await NavigationService.NavigateAsync("../SuccessPage", paramsToPassOn);
                        break;
                    case ETransferOwnershipResult.EmailAddressNotFound:
                        await ShowSimpleDialogMessage(_dialogMessages.EmailNotFound);
                        break;
                    case ETransferOwnershipResult.Unauthorized:
                        await ShowSimpleDialogMessage(_dialogMessages.TransferOwnership_Unauthorized);
                        break;
                    // Any other result value ends here with the generic transfer error.
                    default:
                        Logger.LogEvent("Error transferring ownership. HeaterId: " + heaterId,
                            nameof(TransferOwnership), typeof(TransferOwnershipPageViewModel).ToString());
                        await ShowSimpleDialogMessage(_dialogMessages.TransferOwnership_ErrorOccurredTransferring);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Covers failures from the API call, the cache and navigation alike.
                HandleError(ex, nameof(TransferOwnership), typeof(TransferOwnershipPageViewModel).ToString(),
                    _dialogMessages.TransferOwnership_ErrorOccurredTransferring);
            }
        }
    }
}
