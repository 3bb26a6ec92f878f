using System;
using System.Windows.Input;
using ConfigR.Configuration;
using ConfigR.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class InfoPageViewModel : BaseViewModel
    {
        /// <summary>
        /// The fifth qualifying tap triggers the toggle. The counter reaches NumberOfTapsRequired -
        /// 1 after four taps.
        /// </summary>
        private const int NumberOfTapsRequired = 5;
        /// <summary>
        /// Maximum gap in milliseconds between consecutive taps. A slower tap restarts the count.
        /// </summary>
        private const int ToleranceInMs = 1000;
        private readonly IConfiguration _configuration;
        private DateTime? _lastTap;
        private byte _numberOfTaps;
        private string _versionNumber;

        public InfoPageViewModel(INavigationService navigationService, IConfiguration configuration) : base(navigationService)
        {
            _configuration = configuration;

            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            HideShowEnvironmentOverlayCommand = new Command(ExecuteHideShowEnvironmentOverlayCommand);
        }

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand HideShowEnvironmentOverlayCommand { get; set; }

        public string VersionNumber
        {
            get => _versionNumber;
            set => SetProperty(ref _versionNumber, value);
        }

        /// <summary>
        /// Computed on every read from the current clock year. No change notification is raised for
        /// it.
        /// </summary>
        public string CopyrightInfo => $"©{DateTime.Now:yyyy} {LanguageResources.CopyrightInfo}";


        public override void Initialize(INavigationParameters parameters)
        {
            UpdateVersionNumber();
        }

#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
        protected void ShowToast(string message)
        {
            // Marshals the toast onto the UI thread. Any exception while building or showing it is
            // swallowed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var toastConfig = new Acr.UserDialogs.ToastConfig(message);
                    // Toast stays visible for 5000 ms at the top of the screen.
                    toastConfig.SetDuration(5000);
                    toastConfig.SetPosition(Acr.UserDialogs.ToastPosition.Top);
                    toastConfig.Icon = "ic_small_danger_white";
                    _dialogs.Toast(toastConfig);
                    await System.Threading.Tasks.Task.Delay(2000);
                }
                catch
                {
                    // Ignored
                }
            });
        }

#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed

        private void UpdateVersionNumber()
        {
            try
            {
                // The preference defaults to true when it was never set, so the environment name
                // is appended unless the user has toggled it off. Example: "v " + version + " " +
                // overlay name, versus just "v " + version.
                VersionNumber = Preferences.Get("ShowEnvironmentOverlay", true)
                    ? "v " + AppInfo.VersionString + " " + _configuration.EnvironmentOverlay
                    : "v " + AppInfo.VersionString;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        private async void BackToSettingsPage(object obj)
        {
            // Ignores repeat taps while a back navigation is still in progress.
            if (CanNavigate)
            {
                CanNavigate = false;
            }
            else
            {
                return;
            }
            try
            {
                await NavigationService.GoBackAsync();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        //Secret Code
        private void ExecuteHideShowEnvironmentOverlayCommand(object obj)
        {
            // A tap counts toward the sequence when it is the first one or arrives under 1000 ms
            // after the previous tap. For example, taps at 0, 400, 800, 1200 and 1600 ms give
            // counts 1 to 4 and then toggle on the fifth.
            if (_lastTap == null || (DateTime.Now - _lastTap.Value).TotalMilliseconds < ToleranceInMs)
            {
                if (_numberOfTaps == NumberOfTapsRequired - 1)
                {
                    
                        try
                        {
                            // Flips whatever is currently stored, again treating an unset
                            // preference as true.
                            if (Preferences.Get("ShowEnvironmentOverlay", true))
                            {
                                Preferences.Set("ShowEnvironmentOverlay", false);
                                ShowToast(LanguageResources.EnvironmentOverlayWillBeHiddenIfApplicable);
                                MessagingCenter.Send(new Common.Constants.ShowHideEnvironmentMessage { ShowEnvironmentOverlay = false }, Common.Constants.MessageCenterTypes.ShowHideEnvironment);
                            }
                            else
                            {
                                Preferences.Set("ShowEnvironmentOverlay", true);
                                ShowToast(LanguageResources.EnvironmentOverlayWillShowIfApplicable);
                                MessagingCenter.Send(new Common.Constants.ShowHideEnvironmentMessage { ShowEnvironmentOverlay = true }, Common.Constants.MessageCenterTypes.ShowHideEnvironment);
                            }

                            // Refreshes the version label so it reflects the new preference
                            // immediately.
                            UpdateVersionNumber();
                        }
                        catch (Exception e)
                        {
                            Logger.LogException(e);
                        }
                        finally
                        {
                            CanNavigate = true;
                        }
                    
                    // Clears the sequence so the next tap starts counting from scratch.
                    _numberOfTaps = 0;
                    _lastTap = null;
                }
                else
                {
                    _numberOfTaps++;
                    _lastTap = DateTime.Now;
                }
            }
            else
            {
                // A tap that arrives too late is not discarded. It becomes the first tap of a new
                // sequence.
                _numberOfTaps = 1;
                _lastTap = DateTime.Now;
            }
        }
    }
}
