/*
 * Lets the user pick an existing appliance to link a wall controller to, or switch to QR scanning
 * instead. Initialize keeps the AddApplianceRequest handed to the page, and OnNavigatedTo reloads
 * the list only when asked to. GetToolkitAppliances shows cached appliances first and then
 * replaces them with server results. Both lists drop appliances that already have a wall
 * controller and storage heaters, and the raw server result is written back to the cache. The
 * three commands share the CanNavigate flag, so taps are ignored while a navigation is in
 * progress, and the selection and QR commands pass the request on to the next page.
 */
using ConfigR.Common.Constants;
using ConfigR.Common.Helpers;
using ConfigR.Interfaces;
using ConfigR.Model;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.BLE.Abstractions.Contracts;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Services;
using Prism.Plugin.Popups;
using MobileControls.Model;
using FFImageLoading.Forms;
using FFImageLoading;
using MobileControls.Models;
using MobileControls.Common.Constants;
using MobileControls.Common.Helpers;

namespace ConfigR.ViewModels
{
    public class LinkToProductPageViewModel : BaseViewModel
    {
        readonly IAPIService _apiService;
        readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Assigned only in Initialize, then filled in by the selection command and passed on by
        /// the selection and QR commands.
        /// </summary>
        AddApplianceRequest _addApplianceRequest;

        bool _hasNoProducts;
        ToolkitAppliance _selectedToolkitAppliance;
        bool _showSubtitle;
        ObservableCollection<ToolkitAppliance> _toolkitAppliances;

        public LinkToProductPageViewModel(INavigationService navigationService
            , IAPIService apiService
            , DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            ApplianceSelectedCommand = new Command(ExecuteApplianceSelectedCommand);
            UseQrCommand = new Command(ExecuteUseQrCommand);
        }

        public ICommand CloseCommand { get; set; }
        public ICommand UseQrCommand { get; set; }
        public ICommand ApplianceSelectedCommand { get; set; }

        public ObservableCollection<ToolkitAppliance> ToolkitAppliances
        {
            get => _toolkitAppliances;
            set => SetProperty(ref _toolkitAppliances, value);
        }

        public ToolkitAppliance SelectedToolkitAppliance
        {
            get => _selectedToolkitAppliance;
            set => SetProperty(ref _selectedToolkitAppliance, value);
        }

        public bool HasNoProducts
        {
            get => _hasNoProducts;
            set => SetProperty(ref _hasNoProducts, value);
        }

        public bool ShowSubtitle
        {
            get => _showSubtitle;
            set => SetProperty(ref _showSubtitle, value);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // Without the key the field keeps its earlier value rather than being overwritten.
                if (parameters.ContainsKey("addApplianceRequest"))
                {
                    _addApplianceRequest = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// As an async void override, exceptions cannot reach the caller, so they are caught and
        /// logged here. The list is fetched only when the navigation carries a "refreshAppliances"
        /// key; otherwise the current items stay as they are.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("refreshAppliances"))
                {
                    await GetToolkitAppliances();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public async Task GetToolkitAppliances()
        {
            try
            {
                // 1) Retrieve existing appliances from Akavache (may be empty on first launch)
                var applianceListSource = new List<ToolkitAppliance>();
                try
                {
                    // Cache read failures are swallowed by the empty catch, leaving the empty list
                    // so the server fetch still runs; a null result becomes an empty list through
                    // the null-conditional filter below.
                    applianceListSource = await AkavacheHelper.GetValueFromAkavacheBlobWithKey<List<ToolkitAppliance>>(HeatingToolkitAppPropertyNames.Products);
                }
                catch { }

                // Filter out invalids and appliances with a Wall Controller already configured
                applianceListSource = applianceListSource?
                    .Where(x => string.IsNullOrEmpty(x.WallControllerId) && x.Heater.ApplianceType != "Storage Heater")
                    .ToList() ?? new List<ToolkitAppliance>();

                // Show local data immediately for snappy UI
                if (applianceListSource.Count > 0)
                {
                    // A new collection is assigned rather than edited in place, so SetProperty
                    // raises one change notification for the bound list.
                    ToolkitAppliances = new ObservableCollection<ToolkitAppliance>(applianceListSource);
                    ShowSubtitle = true;
                }

                // Start pull-to-refresh animation only if we still don't have items
                IsRefreshing = ToolkitAppliances == null || ToolkitAppliances.Count < 1;

                // 2) Always fetch fresh data from API; if it fails, we keep showing local data
                var freshList = await GetToolkitAppliancesFromServer();

                // Same rule as the cached list: for three server items where one has
                // WallControllerId "abc" and one has ApplianceType "Storage Heater", only one
                // remains.
                var freshListSource = freshList?
                    .Where(x => string.IsNullOrEmpty(x.WallControllerId) && x.Heater.ApplianceType != "Storage Heater")
                    .ToList() ?? new List<ToolkitAppliance>();

                // An empty or fully filtered server result keeps the cached items on screen. The
                // cache update below still stores the unfiltered server list, so filtering is
                // applied again on every read.
                if (freshListSource.Count > 0)
                {
                    ToolkitAppliances = new ObservableCollection<ToolkitAppliance>(freshListSource);
                }

                // 3) Update local cache with fresh results (or with best-effort empty list if that's all we have)
                await AkavacheHelper.UpdateBlobForKey(HeatingToolkitAppPropertyNames.Products, freshList ?? new List<ToolkitAppliance>());
            }
            catch (Exception ex)
            {
                // A NoInternetException from the server fetch lands here before the cache update,
                // so the cached items shown earlier remain and the cache is left unchanged.
                HandleError(ex);
            }
            finally
            {
                // Ensure UI reflects final state regardless of outcome
                HasNoProducts = ToolkitAppliances == null || ToolkitAppliances.Count < 1;
                // Derived after every outcome: with two items HasNoProducts is false and
                // ShowSubtitle is true; with none, the subtitle is hidden.
                ShowSubtitle = !HasNoProducts;
                // Cleared on every path, including errors, so the refresh indicator never stays
                // on.
                IsRefreshing = false;
            }
        }

        public async Task<List<ToolkitAppliance>> GetToolkitAppliancesFromServer()
        {
            Logger.LogEvent("Calling API to get toolkit appliances from server");

            // Throwing, rather than returning an empty list, sends the offline case to the
            // caller's catch and skips its cache overwrite.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet connection - cant get toolkit appliances from server");
            }

            return await _apiService.GetAppliances();
        }

        async void ExecuteCloseCommand(object obj)
        {
            // The flag is cleared before the first await and restored in finally, so a second tap
            // during the dialog navigation does nothing.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var commonDialogConfig = new CommonDialogConfig(
                        Resx.LanguageResources.AreYouSureTitle,
                        Resx.LanguageResources.AreYouSureYouWantToCancel,
                        "", nameof(ExecuteCloseCommand));

                    // Only the Yes button carries an action; No has just its text.
                    commonDialogConfig.Buttons = new List<DialogButton>
                    {
                        new DialogButton
                        {
                            ButtonText = Resx.LanguageResources.NoUppercase,
                        },
                        new DialogButton
                        {
                            ButtonText = Resx.LanguageResources.YesUppercase,
                            ButtonAction = async () =>
                            {
                                // The Yes action runs as its own callback from the dialog, so it
                                // sets and restores the guard itself rather than relying on the
                                // outer finally.
                                CanNavigate = false;
                                try
                                {
                                    // Goes back from this page once the user confirms the cancel.
                                    await NavigationService.GoBackAsync();
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }
                        },
                    };

                    var commonDialogParam = new NavigationParameters
                    {
                        { "commonDialogConfig", commonDialogConfig },
                    };

                    // The dialog reads its title, message and buttons from the
                    // "commonDialogConfig" parameter.
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        async void ExecuteApplianceSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A command parameter that is not a ToolkitAppliance yields null, so nothing
                    // is sent and the finally still restores the guard.
                    SelectedToolkitAppliance = obj as ToolkitAppliance;
                    if (SelectedToolkitAppliance != null)
                    {
                        // Copies the chosen heater's id, security code, friendly name and Heater
                        // object into the same request instance received in Initialize.
                        _addApplianceRequest.HeaterId = SelectedToolkitAppliance.HeaterId;
                        _addApplianceRequest.HeaterSecurityCode = SelectedToolkitAppliance.Heater.SecurityCode;
                        _addApplianceRequest.HeaterFriendlyName = SelectedToolkitAppliance.HeaterFriendlyName;

                        _addApplianceRequest.Heater = SelectedToolkitAppliance.Heater;

                        // The wall controller already stored in the request is also passed
                        // separately under "appliance".
                        var param = new NavigationParameters
                        {
                            { "appliance", _addApplianceRequest.WallController },
                            { "addApplianceRequest", _addApplianceRequest },
                        };

                        // In Prism, the "../" prefix removes this page from the stack as it
                        // navigates, so going back skips this list.
                        await NavigationService.NavigateAsync("../AddProductBLEPage", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        async void ExecuteUseQrCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The QR path forwards the request with no heater chosen and tells the scan
                    // page to run in AddWallControllerToProduct mode.
                    var param = new NavigationParameters
                    {
                        { "addApplianceRequest", _addApplianceRequest },
                        { "productVerifyPageMode", EProductVerifyPageMode.AddWallControllerToProduct },
                    };

                    // Uses the same relative navigation as the selection path, replacing this
                    // page.
                    await NavigationService.NavigateAsync("../AddProductScanPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
