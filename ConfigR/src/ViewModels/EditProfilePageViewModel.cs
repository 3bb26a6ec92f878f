/*
 * Lets the signed-in user edit first name, last name and country, then saves the changes to the
 * API and the local cache. Initialize loads the cached user and country and keeps a deep clone of
 * the user plus the original country. The back command compares against these to decide whether to
 * warn about unsaved changes. Choosing a country goes out to a picker page and comes back through
 * OnNavigatedTo under the key "selectedUserCountry", where the code decides whether the change
 * forces a fresh sign-in. Each command clears the shared base CanNavigate flag while it runs and
 * restores it in finally, so repeated taps are ignored until the current one ends.
 */
using ConfigR.Common.Constants;
using ConfigR.Common.Util;
using ConfigR.Interfaces;
using ConfigR.Model;
using MobileControls.Common.Utils;
using MobileControls.Models;
using MobileControls.Model.ControlModels;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class EditProfilePageViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly IAuthenticationService _authenticationService;
        private readonly DialogMessages _dialogMessages;
        private ConfigR.Model.CountryListItem _country = null;
        /// <summary>
        /// _country is the selection that is shown and saved; _originalUserCountry stays as loaded
        /// from the cache and is only used for comparisons.
        /// </summary>
        private ConfigR.Model.CountryListItem _originalUserCountry = null;
        /// <summary>
        /// Deep clone taken in Initialize so that edits made through UserDetails do not alter it;
        /// BackToSettingsPage compares the names against it.
        /// </summary>
        private ConfigR.Model.User _originalUserDetails = null;
        private ConfigR.Model.User _userDetails = null;
        private string _signInAgainText = string.Empty;
        /// <summary>
        /// Set in OnNavigatedTo and read by SaveProfileSettings, which signs the user out after a
        /// successful save instead of going back.
        /// </summary>
        private bool _userNeedsToLoginAgain = false;

        public EditProfilePageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages, IAuthenticationService authenticationService) : base(navigationService)
        {
            _apiService = apiService;
            _authenticationService = authenticationService;
            _dialogMessages = dialogMessages;
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            // The wrapper passes null because SaveProfileSettings ignores its argument.
            SaveProfileSettingsCommand = new Command(async () => await SaveProfileSettings(null));
            ChangeCountryCommand = new Command(ExecuteChangeCountryCommand);
        }

        public ICommand NavigateBackToSettingsCommand { get; set; }

        public ICommand SaveProfileSettingsCommand { get; set; }

        public ICommand ChangeCountryCommand { get; set; }

        public User UserDetails
        {
            get { return _userDetails; }
            set { SetProperty(ref _userDetails, value); }
        }

        public ConfigR.Model.CountryListItem Country
        {
            get { return _country; }
            set
            {
                // CountryToDisplay is computed from Country, so its change has to be raised here
                // by hand or bound labels would keep the old name.
                SetProperty(ref _country, value);
                RaisePropertyChanged("CountryToDisplay");
            }
        }

        public string CountryToDisplay
        {
            // Falls back to the localized please-select text when no country is set or its display
            // name is null or empty.
            get { return (Country != null && !string.IsNullOrEmpty(Country.DisplayName)) ? Country.DisplayName : Resx.LanguageResources.PleaseSelect; }
        }

        public bool UserNeedsToLoginAgain
        {
            get { return _userNeedsToLoginAgain; }
            set
            {
                SetProperty(ref _userNeedsToLoginAgain, value);
            }
        }

        public string SignInAgainText
        {
            get { return _signInAgainText; }
            set
            {
                SetProperty(ref _signInAgainText, value);
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("selectedUserCountry"))
                {
                    ConfigR.Model.CountryListItem selectedUserCountry = parameters.GetValue<ConfigR.Model.CountryListItem>("selectedUserCountry");
                    // A selection without a display name is ignored, so Country and the sign-in
                    // flags keep their previous values.
                    if (selectedUserCountry.DisplayName != null)
                    {
                        Country = selectedUserCountry;

                        //check if country change will cause a login change (UAT/Social etc.)
                        //user was not set on the original login if there is an error loading the user from api
                        if (!string.IsNullOrEmpty(_originalUserCountry?.Name)) 
                        {
                            var originalUserCountryNeedsLogin = Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(_originalUserCountry.Name);
                            var newUserCountryNeedsLogin = Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(selectedUserCountry.Name);

                            // Sign-in is needed only when the two countries fall on different
                            // sides of the social-only list. For example, an original country in
                            // the list and a new one outside it gives true != false, so the user
                            // must sign in again. Two countries that are both outside the list
                            // give false == false, which clears the flag and the message.
                            if (newUserCountryNeedsLogin != originalUserCountryNeedsLogin)
                            {
                                UserNeedsToLoginAgain = true;
                                // The message names both the old and the new country.
                                SignInAgainText = string.Format(Resx.LanguageResources.ChangingYourCountryRequiresYouToSignInAgain, _originalUserCountry.DisplayName, selectedUserCountry.DisplayName);
                            }
                            else
                            {
                                UserNeedsToLoginAgain = false;
                                SignInAgainText = string.Empty;
                            }
                        }
                        else
                        {
                            // With no original country to compare against, only a move into a
                            // social-only country counts as a login change.
                            if (Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(selectedUserCountry.Name))
                            {
                                UserNeedsToLoginAgain = true;
                                SignInAgainText = string.Format(Resx.LanguageResources.ChangingYourCountryRequiresYouToSignInAgain1, selectedUserCountry.DisplayName);
                            }
                            else
                            {
                                UserNeedsToLoginAgain = false;
                                SignInAgainText = string.Empty;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; any property already set before the throw keeps its new
                // value.
                Logger.LogException(ex, "OnNavigatedTo", typeof(EditProfilePageViewModel).ToString());
            }
        }

        public override async void Initialize(INavigationParameters parameters)
        {
            try
            {
                // Because this is async void, the caller cannot await it, so the page can appear
                // before UserDetails and Country are filled.
                UserDetails = await Authentication.GetUserFromCache();
                // The clone has to be taken before any edit reaches UserDetails, because
                // UserDetails is the object the edits change.
                _originalUserDetails = (User)ObjectExtensions.CloneFullObject(UserDetails);

                var userCountry = await Authentication.GetUserCountryFromCache();
                // The same cached object becomes both the original and the current selection.
                // Picking a country replaces Country with a new object instead of changing this
                // one, so the original stays valid for comparison.
                _originalUserCountry = userCountry;
                Country = userCountry;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Initialize", typeof(EditProfilePageViewModel).ToString());
            }
        }

        private async void BackToSettingsPage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Only first name, last name and the country's display name count as changes.
                    // Any difference opens the unsaved-changes dialog; otherwise the page just
                    // goes back.
                    if (_originalUserDetails.FirstName != UserDetails.FirstName || _originalUserDetails.LastName != UserDetails.LastName
                        || _originalUserCountry?.DisplayName != Country?.DisplayName)
                    {
                        var commonDialogConfig = new CommonDialogConfig(Resx.LanguageResources.UnsavedChanges, Resx.LanguageResources.UnsavedChangesDetail, "", "BackToSettingsPage");

                        var buttons = new List<DialogButton>();
                        // Discard pops this page without saving.
                        buttons.Add(new DialogButton()
                        {
                            ButtonText = Resx.LanguageResources.DiscardChanges,
                            ButtonAction = async () =>
                            {
                                await NavigationService.GoBackAsync();
                            }
                        });
                        // Save runs the same path as the save command, including validation and
                        // any forced sign-out.
                        buttons.Add(new DialogButton()
                        {
                            ButtonText = Resx.LanguageResources.SaveChanges,
                            IsBold = true,
                            TextColor = Color.FromHex("#0098D6"),
                            ButtonAction = async () =>
                            {
                                await SaveProfileSettings(null);
                            }
                        });

                        commonDialogConfig.Buttons = buttons;

                        NavigationParameters commonDialogParam = new NavigationParameters()
                        {
                            { "commonDialogConfig", commonDialogConfig }
                        };

                        // The dialog page receives its title, text and buttons through the
                        // "commonDialogConfig" parameter.
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                    }
                    else
                    {
                        await NavigationService.GoBackAsync();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "BackToSettingsPage", typeof(EditProfilePageViewModel).ToString());
                }
                finally
                {
                    // Runs whether navigation succeeded or threw, so the back button is re-enabled
                    // either way.
                    CanNavigate = true;
                }
            }
        }

        private async Task SaveProfileSettings(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // All three checks must pass; if any one fails, nothing is sent and the page
                    // stays open.
                    if (UserDetails.ValidateProperty("FirstName") && UserDetails.ValidateProperty("LastName") && Country.ValidateProperty("Name"))
                    {
                        // Without internet access the method returns before the loading overlay
                        // opens, and the finally block still re-enables navigation.
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            return;
                        }

                        // The overlay is disposed when this block ends, including on the early
                        // return after sign-out and when the API call throws.
                        using (_dialogs.Loading(Resx.LanguageResources.Saving, null, null, true, Acr.UserDialogs.MaskType.Black))
                        {
                            var request = new EditProfileRequest
                            {
                                FirstName = UserDetails.FirstName,
                                LastName = UserDetails.LastName,
                                Country = Country.Name                                                              
                            };

                            Logger.LogEvent("Calling API to update user profile", "SaveProfileSettings", typeof(EditProfilePageViewModel).ToString());

                            // If this call throws, control jumps to HandleError before the caches
                            // are touched, so this method writes the cache only after the server
                            // has accepted the change.
                            await _apiService.EditProfile(request);

                            Logger.LogEvent("User Details updated from API OK", "SaveProfileSettings", typeof(EditProfilePageViewModel).ToString());

                            //always store the newly changed profile settings in the cache so it will be retreived by all pages and as a fallback
                            await Authentication.UpdateUserInCache(UserDetails);                            
                            await Authentication.UpdateUserCountryInCache(Country);

                            try
                            {
                                // A country change that switches the login type ends the session
                                // instead of returning to settings; the return skips GoBackAsync.
                                if (UserNeedsToLoginAgain)
                                {
                                    await (Application.Current as App).SignOutUser();
                                    return;
                                }
                            }
                            catch
                            {
                            }

                            // Reached after an ordinary save, and also when sign-out threw,
                            // because that exception is swallowed above.
                            await NavigationService.GoBackAsync();
                        }
                    }                    

                }
                catch (Exception ex)
                {
                    HandleError(ex, "SaveProfileSettings", typeof(EditProfilePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }           
        }

        private async void ExecuteChangeCountryCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User has pressed the change country button.", "ExecuteChangeCountryCommand", "EditProfilePageViewModel");                    

                    // The current country is sent under the same key that OnNavigatedTo later
                    // reads; with no country, the navigation carries no parameters.
                    NavigationParameters param = null;
                    if (Country != null)
                    {
                        param = new NavigationParameters
                        {
                            { "selectedUserCountry", Country }
                        };
                    }
                    
                    await NavigationService.NavigateAsync("DialogCountryPicker", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteChangeCountryCommand", typeof(EditProfilePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
