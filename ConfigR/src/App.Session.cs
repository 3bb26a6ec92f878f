/*
 * Holds app-wide static session state and runs the session checks and sign-out. CheckUserStatus
 * fetches the current user from the API and refreshes the cached copy. A blocked, deleted or
 * record-less user, or a failed token fetch, leads to SignOutUser on the main thread. SignOutUser
 * clears modals, popups, saved properties, the BLE connection, authentication and cached data. It
 * then always resets navigation to the login page and marks the app as logged out.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Akavache;
using FFImageLoading;
using MobileControls.Common.Utils;
using Rg.Plugins.Popup.Services;

using ConfigR.Common;
using ConfigR.Model;
using ConfigR.Services;
using ConfigR.Views;

using Plugin.BLE.Abstractions.Contracts;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ConfigR
{
    public partial class App : PrismApplication
    {
        public static object ParentActivityOrWindow = null;

        public static string CurrentUserId = string.Empty;

        public static Common.Constants.ETemperatureUnit TemperatureUnit = Common.Constants.ETemperatureUnit.Fahrenheit;

        public static bool UserIsService = false;

        /// <summary>
        /// Null until a BLE device is chosen; TargetBLEDevicePin starts empty alongside it.
        /// </summary>
        public static IDevice TargetBleDevice = null;

        public static string TargetBLEDevicePin = string.Empty;

        public static bool SocialLoginOnly = false;

        public static string UserCountry = string.Empty;

        public static bool IsMobileUser = false;

        private async Task CheckUserStatus()
        {
            try
            {
                // A null user leaves the session alone, so no sign-out happens on an empty
                // response.
                var user = await _apiService.GetUserDetails();

                if (user != null)
                {
                    // The cache is refreshed before the status test, so even a user about to be
                    // signed out is written to the cache first.
                    await Common.Util.Authentication.UpdateUserInCache(user);

                    // Blocked status, deleted status or a missing database record each end the
                    // session.
                    if (user?.IsActive == (int)Common.Constants.EUserStatus.Blocked || user?.IsActive == (int)Common.Constants.EUserStatus.Deleted ||
                        user.NoDbRecord)
                    {
                        Logger.LogEvent("User is Blocked or Deleted - signing out", "CheckUserStatus", typeof(App).ToString());

                        // Sign-out navigates and pops pages, so it is queued on the UI thread
                        // rather than run on the awaiting thread.
                        Device.BeginInvokeOnMainThread(this.ShowLoginPage);
                    }
                }
            }
            catch (TokenFetchException)
            {
                // A failed token fetch is treated as an expired session and also signs the user
                // out.
                Device.BeginInvokeOnMainThread(this.ShowLogin);
            }
            catch (Exception ex)
            {
                // Any other failure is only logged, and the user stays signed in.
                Logger.LogException(ex, "CheckUserStatus", typeof(App).ToString());
            }
        }

        private async void ShowLogin()
        {
            Logger.LogEvent("User session has expired - ask user to log in", "CheckUserStatus", typeof(App).ToString());
            await SignOutUser();
        }

        private async void ShowLoginPage()
        {
            await SignOutUser();
        }

        public async Task SignOutUser()
        {
            // Re-entry guard: a second call while a sign-out is running returns at once. The flag
            // is reset in the finally block.
            if (_signingOut)
            {
                return;
            }

            try
            {
                _signingOut = true;

                try
                {
                    var modalStack = Application.Current?.MainPage?.Navigation?.ModalStack;

                    if (modalStack != null)
                    {
                        // The count is read once, so with three modals open this pops three times,
                        // without animation.
                        for (int i = modalStack.Count; i > 0; i--)
                        {
                            await Application.Current?.MainPage?.Navigation?.PopModalAsync(false);
                        }
                    }

                    // Popups live on their own stack, separate from the modal stack, so they are
                    // cleared on their own.
                    if (PopupNavigation.Instance.PopupStack.Any())
                    {
                        await NavigationService.ClearPopupStackAsync(null, true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "SignOutUser", typeof(App).ToString());
                }

                // Clearing and then saving the properties means no stored session survives an app
                // restart.
                Application.Current.Properties.Clear();
                await Application.Current.SavePropertiesAsync();

                // Services are resolved from the container if not yet set. Failures in
                // disconnecting or signing out are swallowed so that cache invalidation still
                // runs.
                try
                {
                    if (_bleService == null)
                    {
                        _bleService = Container.Resolve<BLEService>();
                    }

                    await _bleService.DisconnectFromDevice();

                    if (_authenticationService == null)
                    {
                        _authenticationService = Container.Resolve<ConfigR.Interfaces.IAuthenticationService>();
                    }

                    await _authenticationService.SignOutAsync();
                }
                catch { }

                // Every local-machine entry is dropped, but only the CurrentUser key is removed
                // from the user-account cache.
                await BlobCache.LocalMachine.InvalidateAll();
                await BlobCache.UserAccount.Invalidate("CurrentUser");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "SignOutUser", typeof(App).ToString());
            }
            finally
            {
                try
                {
                    // The leading slash makes the login page the new root, so Back cannot return
                    // to signed-in pages. This runs even if the earlier steps threw.
                    await NavigationService.NavigateAsync($"/{nameof(NavigationPage)}/{nameof(LoginSignupPage)}");

                    UnsubscribeFromMessageCenterMessages();

                    IsLoggedIn = false;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "SignOutUser", typeof(App).ToString());
                }

                // This sits outside the inner try, so the guard is released even when navigation
                // fails.
                _signingOut = false;
            }
        }
    }
}
