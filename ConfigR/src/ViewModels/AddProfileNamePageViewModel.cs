/*
 * Lets the user name a new toolkit profile or rename an existing one, chosen by the "mode"
 * navigation parameter. Initialize takes the profile, mode and model from navigation and records
 * the name the profile had on arrival. The Next command checks for internet access and validates
 * the name, then calls AddProfile or RenameProfile. Each of those compares the name against the
 * "Profiles" list in the Akavache local cache (case-insensitive), calls the API, writes the
 * updated list back and moves on to the success page. The Close command asks for confirmation
 * through the CommonDialog page before going back, and the CanNavigate flag keeps commands from
 * running twice at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ConfigR.Common.Constants;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Common.DependancyService;
using ConfigR.Interfaces;
using ConfigR.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Linq;
using ConfigR.Resx;
using Akavache;
using System.Reactive.Linq;
using Acr.UserDialogs;
using Prism.Navigation;
using MobileControls.Models;
using MobileControls.Model.ControlModels;
using MobileControls.Common.Utils;

namespace ConfigR.ViewModels
{
    public class AddProfileNamePageViewModel : BaseViewModel
    {
        #region --- Private Fields ---

        /// <summary>
        /// Profile whose Name is edited on this page and sent to the API; it comes from the
        /// "toolkitProfile" navigation parameter.
        /// </summary>
        private ToolkitProfile _profile;
        private readonly ConfigR.Interfaces.IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        private string _pageTitle, _model, _instructions;
        /// <summary>
        /// Set from the "mode" parameter; any value other than RenameProfile takes the add path in
        /// both commands.
        /// </summary>
        private eMode _eMode;
        /// <summary>
        /// Counts add attempts for which the API returned no profile while this view model lives,
        /// and is sent with each later add request.
        /// </summary>
        private int _retryCount;
        /// <summary>
        /// Name the profile had when the page opened; used to detect unsaved edits, to revert on
        /// discard and as the old name in the rename success text.
        /// </summary>
        string _uneditedFriendlyName;
        #endregion

        #region --- Constructor ---

        /// <summary>
        /// Only the two commands are wired here; page text and data are filled in later by
        /// Initialize.
        /// </summary>
        public AddProfileNamePageViewModel(INavigationService navigationService,
            Interfaces.IAPIService apiService,
            DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
           _apiService = apiService;
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            
        }
        #endregion

        #region --- Public Properties ---
            public ToolkitProfile Profile
        {
            get { return _profile; }
            set { SetProperty(ref _profile, value); }
        }

        public string PageTitle
        {
            get { return _pageTitle; }
            set { SetProperty(ref _pageTitle, value); }
        }

        public string Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        public string Instructions
        {
            get { return _instructions; }
            set { SetProperty(ref _instructions, value); }
        }

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        #endregion

        #region --- Overrides ---
        /// <summary>
        /// Each of the three keys is optional; a missing key leaves its field unchanged, and if
        /// "mode" is absent the titles stay unset. Any exception is logged and swallowed so the
        /// page still opens.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey("mode"))
                {
                    _eMode = parameters.GetValue<eMode>("mode");
                    if (_eMode == eMode.RenameProfile)
                    {
                        PageTitle = LanguageResources.RenameYourProfile;
                        Instructions = LanguageResources.RenameConfigurationTo;
                    }
                    else
                    {
                        PageTitle = LanguageResources.NameYourProfile;
                        Instructions = LanguageResources.SaveConfigurationAs;
                    }
                }
                if (parameters.ContainsKey("toolkitProfile"))
                {
                    Profile = parameters.GetValue<ToolkitProfile>("toolkitProfile");
                    // Taken straight after assignment, so this snapshot is the name before any
                    // user edits.
                    _uneditedFriendlyName = Profile.Name;
                }
                if (parameters.ContainsKey("model"))
                {
                    Model = parameters.GetValue<string>("model");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Initialize", typeof(AddProfileNamePageViewModel).ToString());
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Dismisses the on-screen keyboard whenever the page is left, whichever way navigation
            // happened.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        #endregion

        #region --- Private Helpers ---

        private async void ExecuteCloseCommand(object obj)
        {
            
            // CanNavigate guards against a double tap opening two dialogs or navigating back
            // twice; the outer finally always sets it back.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (_eMode == eMode.RenameProfile)
                    {
                        // Plain ordinal comparison, so a change of case alone (for example "Van"
                        // to "van") counts as an unsaved change.
                        if (_uneditedFriendlyName != Profile.Name)
                        {
                            //profile name has been changed, but not saved, show confimation prompt before closing
                            CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.UnsavedChanges,
                                LanguageResources.UnsavedChangesDetail, "", "ExecuteCloseCommand");
                            commonDialogConfig.Buttons = new System.Collections.Generic.List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.DiscardChanges,
                                ButtonAction = async () =>
                                {
                                    CanNavigate = false;
                                    try
                                    {
                                        // Restores the original name before leaving, so the
                                        // profile object does not keep the discarded edit.
                                        Profile.Name = _uneditedFriendlyName;
                                        await NavigationService.GoBackAsync();
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                }
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.SaveChanges,
                                IsBold = true,
                                TextColor = Color.FromHex("#0098D6"),
                                ButtonAction = async () =>
                                {
                                    try
                                    {
                                        // Saving from the close prompt goes through the same
                                        // duplicate check and API call as the Next button;
                                        // failures are reported with the rename error message.
                                        await RenameProfile();
                                    }
                                    catch (Exception ex)
                                    {
                                        HandleError(ex, "RenameProfile", typeof(AddProfileNamePageViewModel).ToString(), 
                                        _dialogMessages.RenameProfile_ErrorOccurredRenamingProfile);

                                    }
                                }
                            }
                            };

                            var dialogParameters = new NavigationParameters();
                            dialogParameters.Add("commonDialogConfig", commonDialogConfig);
                            // Only the dialog is opened here; the button actions run later, after
                            // this method's finally has already set CanNavigate back to true.
                            await NavigationService.NavigateAsync("CommonDialog", dialogParameters);
                        }
                        else
                        {
                            // No edits in rename mode, so the page closes without asking.
                            await NavigationService.GoBackAsync();
                        }
                    }
                    else
                    {
                        //show an alert if user tapping cancel when in Add Profile mode
                        CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.AreYouSureTitle,
                            LanguageResources.AreYouSureYouWantToCancel, "", "ExecuteCloseCommand");

                        commonDialogConfig.Buttons = new System.Collections.Generic.List<DialogButton>
                        {
                            new DialogButton
                            {
                                // This button has no ButtonAction, so choosing it runs nothing in
                                // this view model.
                                ButtonText = LanguageResources.NoUppercase,

                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.YesUppercase,
                                ButtonAction = async () =>
                                {
                                    CanNavigate = false;
                                    try
                                    {
                                        // In add mode nothing has been saved yet, so going back
                                        // simply drops the entered name.
                                        await NavigationService.GoBackAsync();
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                }
                            }
                        };

                        var dialogParameters = new NavigationParameters();
                        dialogParameters.Add("commonDialogConfig", commonDialogConfig);
                        await NavigationService.NavigateAsync("CommonDialog", dialogParameters);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCloseCommand", typeof(AddProfileNamePageViewModel).ToString());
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
                CanNavigate = false;
                try
                {
                    // Only full Internet access counts; any other NetworkAccess value, such as
                    // constrained or local-only, shows the no-internet message and nothing is
                    // sent.
                    if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.NoInternet,true);
                    }
                    else
                    {
                        // Nothing is added or renamed unless validation of Name passes.
                        if (Profile.ValidateProperty(nameof(Profile.Name)))
                        {
                            if (_eMode == eMode.RenameProfile)
                            {
                                await RenameProfile();
                            }
                            else
                            {
                                await AddProfile();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // In rename mode HandleError receives the rename error message. In add mode it
                    // receives null, and the add-specific dialog below is shown instead.
                    HandleError(ex, "ExecuteNextCommand", typeof(AddProfileNamePageViewModel).ToString(),
                        _eMode == eMode.RenameProfile ? _dialogMessages.RenameProfile_ErrorOccurredRenamingProfile : null);

                    //if there was an error adding new profile, need to show an alert that couldn't add the profile and stay on the page

                    if (_eMode != eMode.RenameProfile)
                    {
                        // Shown only in add mode so the user stays on this page and can try again;
                        // a later try sends the increased _retryCount.
                        CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.CouldNotAddProfile,
                            LanguageResources.CouldNotAddProfileDetail, "", "ExecuteNextCommand");

                        commonDialogConfig.Buttons = new System.Collections.Generic.List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.OKUppercase

                            }
                        };
                        var dialogParameters = new NavigationParameters();
                        dialogParameters.Add("commonDialogConfig", commonDialogConfig);
                        await NavigationService.NavigateAsync("CommonDialog", dialogParameters);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Saves a new profile: rejects a duplicate name, posts the profile, appends the returned
        /// profile to the cached list and moves on to the success page. A null API result is turned
        /// into an exception for ExecuteNextCommand to handle.
        /// </summary>
        private async Task AddProfile() {
            // Any error from the cache read, including the "Profiles" key not being there yet,
            // becomes an empty list, so the first profile is added against no existing names.
            List<ToolkitProfile> _profiles = await BlobCache.LocalMachine.GetObject<List<ToolkitProfile>>("Profiles").Catch(Observable.Return(new List<ToolkitProfile>()));

            // Both sides are upper-cased, so "Van 1" and "VAN 1" count as the same name and the
            // second one is rejected.
            bool alreadyExists = _profiles.Any(x => x.Name.ToUpper() == Profile.Name.ToUpper());

            //check we don't already have a profile with the name the user has entered, we don't have duplicates
            //of the same name
            if (alreadyExists)
            {
                // Duplicate names only show a message and log; no exception is thrown, so no error
                // dialog follows.
                await ShowSimpleDialogMessage(_dialogMessages.ProfileNameAlreadyExists, true);
                Logger.LogEvent("Error adding profile, profile already with this name. ProfileName: " + Profile.Name, "AddProfile", typeof(AddProfileNamePageViewModel).ToString());
            }
            else
            {
                // The loading indicator is disposed in the finally below whether the API call
                // succeeds, returns null or throws.
                IProgressDialog progressDialog = _dialogs.Loading(LanguageResources.Saving);
                try
                {
                    Logger.LogEvent(string.Format("Calling API to add profile.  ProfileId: {0}", Profile.ProfileId), "AddProfile", typeof(AddProfileNamePageViewModel).ToString());

                    // Only entries whose IsProfileParam is true are left in the parameter list
                    // sent to the server.
                    List<BluetoothParameter> profileParametersOnly = Profile.ToolkitProfileParams;

                    //strip out any non-profile params, we don't want to post anything we don't need the server to see
                    profileParametersOnly.RemoveAll(a => !a.IsProfileParam);

                    Profile.ToolkitProfileParams = profileParametersOnly;
                    // Retry count is sent with the request, so a second attempt after a null
                    // result carries 1.
                    ToolkitProfile tkProfile = await _apiService.AddToolkitProfile(
                        new AddToolkitProfileRequest() { ToolkitProfile = Profile, RetryCount = _retryCount });

                    if (tkProfile != null)
                    {
                        Logger.LogEvent(string.Format("Profile added ok. ProfileId: {0}", Profile.ProfileId), "AddProfile", typeof(AddProfileNamePageViewModel).ToString());

                        // The profile returned by the server is the one cached, not the local
                        // Profile, so the cached entry holds whatever the server sent back.
                        _profiles.Add(tkProfile);
                        await BlobCache.LocalMachine.InsertObject("Profiles", _profiles);

                        NavigationParameters _paramsToPassOn = new NavigationParameters
                        {
                            { "pageTitle", LanguageResources.ProfileRenamed },
                            { "subtitle", Profile.Name },
                            { "body", LanguageResources.WasAddedToYourProfiles },
                            { "buttonText", LanguageResources.OKUppercase },
                            {  "hyperlinkText", LanguageResources.GoToProfile },
                            { "hyperlinkValue", "ProductConfigurationPage" },
                            { "paramsToPassOn",
                                 new NavigationParameters
                                {
                                    {"loadFromCache", true},
                                    { "selectedProfile", tkProfile },
                                    { "isServerProfile", true },
                                    {"title", tkProfile.Name },
                                    {"isDefaultProfile", tkProfile.IsDefault }
                                }
                            }
                        };

                        // The "../" prefix makes Prism remove this page as it opens SuccessPage,
                        // so going back from the success page does not return here. The nested
                        // "paramsToPassOn" are the parameters for the page its hyperlink opens.
                        await NavigationService.NavigateAsync("../SuccessPage", _paramsToPassOn);
                    }
                    else
                    {
                        // Raises the retry count before throwing, so the next attempt reports one
                        // more retry.
                        _retryCount++;
                        Logger.LogEvent("Error adding Profile. ProfileName: " + Profile.Name, "AddProfile", typeof(AddProfileNamePageViewModel).ToString());

                        // Thrown so that ExecuteNextCommand shows the could-not-add dialog and the
                        // user stays on this page.
                        throw new Exception("Error adding Profile.");
                    }
                }
                finally
                {
                    // Guarded because the loading call's result is checked for null before
                    // disposal.
                    if (progressDialog != null)
                        progressDialog.Dispose();
                }
            }
        }

        /// <summary>
        /// Renames the profile on the server, then updates its entry in the cached list and opens
        /// the success page. A false result from the API becomes an exception for the caller to
        /// report.
        /// </summary>
        private async Task RenameProfile()
        {
            List<ToolkitProfile> _profiles = await BlobCache.LocalMachine.GetObject<List<ToolkitProfile>>("Profiles").Catch(Observable.Return(new List<ToolkitProfile>()));

            // The profile's own ProfileId is excluded, so renaming "Van" to "VAN" is allowed,
            // while taking another profile's name in any case is not.
            bool alreadyExists = _profiles.Any(x => x.Name.ToUpper() == Profile.Name.ToUpper() && x.ProfileId != Profile.ProfileId);

            //check we don't already have a profile with the name the user has entered, we don't have duplicates
            //of the same name
            if (alreadyExists)
            {
                await ShowSimpleDialogMessage(_dialogMessages.ProfileNameAlreadyExists, true);
                Logger.LogEvent(string.Format("Error renaming profile, profile already with this name. profileId: {0}", Profile.ProfileId), "RenameProfile", typeof(AddProfileNamePageViewModel).ToString());

            }
            else
            {

                IProgressDialog progressDialog = _dialogs.Loading(LanguageResources.Saving);
                try
                {
                    Logger.LogEvent(string.Format("Calling API to rename profile.  profileId: {0}", Profile.ProfileId), "RenameProfile", typeof(AddProfileNamePageViewModel).ToString());
                    // Only the id and new name are sent; the parameter list is not posted on
                    // rename.
                    bool success = await _apiService.RenameToolkitProfile(new RenameToolkitProfileRequest { ProfileId = Profile.ProfileId, NewProfileName = Profile.Name });

                    if (success)
                    {
                        Logger.LogEvent(string.Format("Profile renamed ok. ProfileId: {0}", Profile.ProfileId), "RenameProfile", typeof(AddProfileNamePageViewModel).ToString());

                        // The cached entry is looked up by ProfileId, removed, given the new name
                        // and added back at the end of the list. If no entry matches, Remove
                        // receives null and returns false, and the list is saved unchanged.
                        ToolkitProfile renamedProfile = _profiles.FirstOrDefault(p => p.ProfileId == Profile.ProfileId);
                        _profiles.Remove(_profiles.FirstOrDefault(p => p.ProfileId == Profile.ProfileId));
                        if (renamedProfile != null)
                        {
                            renamedProfile.Name = Profile.Name;
                            _profiles.Add(renamedProfile);
                        }

                        // Written back under the same "Profiles" key that AddProfile and both
                        // duplicate checks read.
                        await BlobCache.LocalMachine.InsertObject("Profiles", _profiles);

                        // Old name in the body comes from _uneditedFriendlyName, so it is the name
                        // at page entry even after several failed attempts.
                        NavigationParameters _paramsToPassOn = new NavigationParameters
                        {
                            { "pageTitle", LanguageResources.ProfileRenamed },
                            { "subtitle", Profile.Name },
                            { "body", string.Format(LanguageResources.HasBeenRenamedFromTo,
                                LanguageResources.Profile, _uneditedFriendlyName, Profile.Name) },
                            { "buttonText", LanguageResources.OKUppercase },
                            {  "hyperlinkText", LanguageResources.GoToProfile },
                            { "hyperlinkValue", "ProductConfigurationPage" },
                            { "paramsToPassOn",
                                 new NavigationParameters
                                {
                                    {"loadFromCache", true},
                                    { "selectedProfile", Profile },
                                    { "isServerProfile", true },
                                    {"title", Profile.Name },
                                    {"isDefaultProfile", Profile.IsDefault }
                                }
                            }
                        };

                        await NavigationService.NavigateAsync("../SuccessPage", _paramsToPassOn);
                    }
                    else
                    {
                        Logger.LogEvent(string.Format("Error renaming Profile. ProfileId: {0}", Profile.ProfileId), "RenameProfile", typeof(AddProfileNamePageViewModel).ToString());
                        // Thrown so that the caller, either the Next command or the save button in
                        // the close prompt, reports the rename error.
                        throw new Exception("Error renaming Profile.");
                    }
                }
                finally
                {
                    // Same disposal as in AddProfile, so the loading indicator never stays on
                    // screen after this method ends.
                    if (progressDialog != null)
                        progressDialog.Dispose();
                }
            }
        }
        #endregion
    }
}
