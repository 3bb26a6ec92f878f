/*
 * Supplies shared state and helpers for Prism page view models. On construction it logs the page's
 * creation, keeps the navigation service and the shared dialog instance, and subscribes to the
 * environment overlay message; Destroy removes that subscription. Arriving with an infoCardLink
 * parameter forwards to that page after a short wait. HandleError either signs out on an expired
 * token or logs and optionally shows a dialog page, and toasts and dialogs are marshalled to the
 * main thread.
 */
namespace ConfigR.ViewModels {
    using ConfigR.Controls;
    using ConfigR.Model;
    using ConfigR.Resx;
    using ConfigR.Common.Constants;
    using MobileControls.Common;
    using MobileControls.Common.Constants;
    using MobileControls.Common.Utils;
    using MobileControls.Common.Utils.Authentication;
    using MobileControls.Model;
    using MobileControls.Model.ControlModels;
    using MobileControls.Model.Network;
    using MobileControls.Models;
    using Prism.AppModel;
    using Prism.Mvvm;
    using Prism.Navigation;
    using Prism.Services;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Essentials;
    using Acr.UserDialogs;
    public class BaseViewModel : BindableBase, INavigationAware, IDestructible, IApplicationLifecycleAware, IInitialize {
        public BaseViewModel(INavigationService navigationService) {
            // The log uses the runtime type, so each derived view model is recorded under its own
            // class name.
            Logger.LogEvent("Page created: " + this.GetType().ToString(), "Page Load Event", "BaseViewModel");
            this.NavigationService = navigationService;
            _dialogs = UserDialogs.Instance;
            SubscribeToMessageCenterMessages();
        }
       
        /// <summary>
        /// This is the Acr.UserDialogs singleton used by ShowToastMessage, and it is protected so
        /// derived view models can use it directly.
        /// </summary>
        protected IUserDialogs _dialogs;
        #region properties
       

        private bool _isRefreshing = false;
        public bool IsRefreshing {
            get {
                return this._isRefreshing;
            }
            set {
                SetProperty(ref _isRefreshing, value);
            }
        }

        protected INavigationService NavigationService { get; set; }

        /// <summary>
        /// Starts true; commands clear it while a navigation runs and set it again afterwards, so
        /// other commands can check it and skip overlapping navigations.
        /// </summary>
        private bool _canNavigate = true;
        public bool CanNavigate {
            get {
                return this._canNavigate;
            }
            set {
                SetProperty(ref _canNavigate, value);
            }
        }

        private string _environment = string.Empty;
        public string Environment {
            get {
                return this._environment;
            }
            set {
                SetProperty(ref _environment, value);
            }
        }

        /// <summary>
        /// Stays false until a show/hide environment message arrives and ShowHideEnvironmentOverlay
        /// copies the stored preference into it.
        /// </summary>
        private bool _environmentVisible = false;
        public bool EnvironmentVisible {
            get {
                return this._environmentVisible;
            }
            set {
                SetProperty(ref _environmentVisible, value);
            }
        }

        /// <summary>
        /// Prevents a double subscription and an unsubscribe without a subscription; it is set only
        /// after Subscribe returns.
        /// </summary>
        private bool _subscribedToMessages = false;

        /// <summary>
        /// This is read once per instance, when the instance is created, from App.TemperatureUnit,
        /// so a later change to that setting only shows if TempUnit is assigned. Fahrenheit gives
        /// °F and any other unit gives °C.
        /// </summary>
        private string _tempUnit = App.TemperatureUnit == ETemperatureUnit.Fahrenheit ? "°F" : "°C";
        public string TempUnit {
            get {
                return _tempUnit;
            }
            set {
                SetProperty(ref _tempUnit, value);
            }
        }

        #endregion

        #region IDestructable Implementation
        /// <summary>
        /// An override that skips the base call leaves the MessagingCenter subscription in place.
        /// </summary>
        public virtual void Destroy() {
            UnsubscribeFromMessageCenterMessages();
        }
        #endregion

        #region IApplicationLifecycleAware Implementation

        /// <summary>
        /// Called when the Application resumes.
        /// </summary>
        public virtual void OnResume() {
        }

        /// <summary>
        /// Called when the Application sleeps.
        /// </summary>
        public virtual void OnSleep() {
        }

        #endregion

        #region IInitialize Implementation
        public virtual void Initialize(INavigationParameters parameters) {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters) {
        }

        #endregion


        #region INavigatedAware Implementation

        /// <summary>
        /// parameters must be non-null, because ContainsKey is called on them directly. When an
        /// infoCardLink value is present, the method waits 100 ms and then navigates to that
        /// string, so a caller can send a page straight on to another page.
        /// </summary>
        public virtual async void OnNavigatedTo(INavigationParameters parameters) {
            if (parameters.ContainsKey("infoCardLink")) {
                string pageToGoTo = parameters.GetValue<string>("infoCardLink");
                await Task.Delay(100);
                await NavigationService.NavigateAsync(pageToGoTo);
            }
        }

        #endregion

        /// <summary>
        /// A TokenFetchException signs the user out on the main thread, with a toast. Any other
        /// exception is logged and, only when message is non-null, shown as a dialog. A null ex is
        /// recorded as an event only. Errors raised by the handler itself are logged and not
        /// rethrown.
        /// </summary>
        public void HandleError(Exception ex, string method, string page, DialogMessage message = null) {
            try {
                if (ex != null) {
                    if (ex is TokenFetchException) {
                        // Session expired, return to login page
                        Logger.LogEvent("User session has expired - returning to login page", $"{nameof(HandleError)} - {method}", page);
                        Device.BeginInvokeOnMainThread(async () => {
                            try {
                                // If any link in the chain is null the comparison is false. So
                                // sign-out happens only when a main page exists with at least one
                                // page on its stack.
                                if (Xamarin.Forms.Application.Current?.MainPage?.Navigation?.NavigationStack?.Count > 0) {
                                    ShowToastMessage(LanguageResources.SessionExpiredDetail, 5000);

                                    // Logout
                                    await (Xamarin.Forms.Application.Current as App).SignOutUser();
                                }
                            }
                            catch (Exception innerEx) {
                                // The lambda runs later on the main thread, so the outer catch
                                // cannot see its exceptions; they are logged here instead.
                                Logger.LogException(innerEx, $"{nameof(HandleError)} - {method}", page);
                            }
                        });                       
                    }
                    else {
                        Logger.LogException(ex, $"{nameof(HandleError)} - {method}", page);
                        if (message != null) {
                            Device.BeginInvokeOnMainThread(async () => {
                                await ShowSimpleDialogMessage(message, true);
                            });
                        }
                    }
                }
                else {
                    Logger.LogEvent("Exeption occurred but is null", $"{nameof(HandleError)} - {method}", page);
                }
            }
            catch (Exception ex1) {
                Logger.LogException(ex1, $"{nameof(HandleError)} - {method}", page);
            }
        }

        /// <summary>
        /// The method's name and this view model's type name stand for method and page.
        /// </summary>
        public void HandleError(Exception ex, System.Reflection.MethodBase method = null, DialogMessage message = null) {
            // For example, passing MethodBase.GetCurrentMethod() from a LoadData method logs
            // "LoadData" against the view model's full type name. A null method gives an empty
            // method string.
            HandleError(ex, method?.Name ?? string.Empty, GetType().ToString(), message);
        }

        /// <summary>
        /// Shows a one-button dialog by navigating to the CommonDialog page; message must be
        /// non-null. showCancel adds a Cancel button after it.
        /// </summary>
        protected async Task ShowSimpleDialogMessage(DialogMessage message, bool showImage = true, bool showCancel = false) {
            var commonDialogConfig = new CommonDialogConfig(
                        message.Title,
                        message.Detail,
                        string.Empty,
                        nameof(ShowSimpleDialogMessage));
            // The image is added only when showImage is true and the message has a non-empty image
            // source.
            if (!string.IsNullOrEmpty(message.ImageSource) && showImage) {
                commonDialogConfig.Image = message.ImageSource;
            }
            var buttons = new List<DialogButton>();
            // The first button always comes from the message, and its colour is parsed from the
            // hex string in Button1TextColor.
            buttons.Add(new DialogButton {
                ButtonText = message.Button1Text,
                IsBold = message.Button1IsBold,
                TextColor = Color.FromHex(message.Button1TextColor)
            });
            if (showCancel) {
                buttons.Add(new DialogButton { ButtonText = LanguageResources.Cancel });
            }
            commonDialogConfig.Buttons = buttons;
            commonDialogConfig.CloseWhenBackgroundIsClicked = message.CloseWhenBackgroundIsClicked;
            // The CommonDialog page gets its whole configuration from this single navigation
            // parameter.
            var param = new NavigationParameters
              {
                    { "commonDialogConfig", commonDialogConfig }
              };
            await NavigationService.NavigateAsync("CommonDialog", param);
        }

        /// <summary>
        /// Shows a toast at the top with the ic_danger icon on the main thread, using duration in
        /// milliseconds. Any exception while building or showing it is swallowed, so the caller
        /// never learns of a failure.
        /// </summary>
        protected void ShowToastMessage(string message, int duration = 5000) {
            Device.BeginInvokeOnMainThread(async () => {
                try {
                    ToastConfig toastConfig = new ToastConfig(message);
                    toastConfig.SetDuration(duration);
                    toastConfig.SetPosition(ToastPosition.Top);
                    toastConfig.SetIcon("ic_danger");
                    _dialogs.Toast(toastConfig);
                    await Task.Delay(500);
                }
                catch {

                }
            });
        }

        private void SubscribeToMessageCenterMessages() {
            try {
                if (!_subscribedToMessages) {
                    // Environment overlay
                    MessagingCenter.Subscribe<ShowHideEnvironmentMessage>(this, MessageCenterTypes.ShowHideEnvironment, ShowHideEnvironmentOverlay);

                    _subscribedToMessages = true;
                }
            }
            catch {

            }
        }

        private void UnsubscribeFromMessageCenterMessages() {
            try {
                if (_subscribedToMessages) {
                    // Environment overlay
                    MessagingCenter.Unsubscribe<ShowHideEnvironmentMessage>(this, MessageCenterTypes.ShowHideEnvironment);

                    _subscribedToMessages = false;
                }
            }
            catch {

            }
        }

        private void ShowHideEnvironmentOverlay(ShowHideEnvironmentMessage sender) {
            try {
                // The message content is ignored. The value comes from the ShowEnvironmentOverlay
                // preference, which is true when it has never been stored.
                EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
            }
            catch (Exception ex) {
                Logger.LogException(ex, nameof(ShowHideEnvironmentOverlay), typeof(BaseViewModel).ToString());
            }
        }
    }
}
