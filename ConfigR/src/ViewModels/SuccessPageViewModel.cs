/*
 * Shows a configurable confirmation screen whose title, texts, image, button caption and optional
 * link all arrive as navigation parameters, then moves the user on when they tap the button or the
 * link. Initialize copies each recognised key into a bindable property or private field; a missing
 * key leaves that member as it was, except the forwarded parameter set and the link visibility,
 * which are always reset. Both commands share the base CanNavigate flag, so a tap that arrives
 * while a navigation is still running is ignored. Both also forward the parameter set that
 * Initialize prepared, and go back one page when their target name is blank.
 */
using ConfigR.Resx;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class SuccessPageViewModel : BaseViewModel
    {
        #region Internal Variables
        private string _body;
        private string _buttonText;
        private string _hyperlinkText;
        private string _hyperlinkValue;
        private string _image;
        private string _pageTitle;
        /// <summary>
        /// Page name the main button navigates to; null or empty makes the button go back instead.
        /// </summary>
        private string _pageToNavigateTo;
        /// <summary>
        /// Parameters forwarded by both commands; not null once Initialize has run, because
        /// Initialize starts from an empty set.
        /// </summary>
        private INavigationParameters _paramsToPassOn;
        private bool _showHyperlink;
        private string _subtitle;
        #endregion

        #region - Constructors -

        public SuccessPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonCommand = new Command(ExecuteButtonCommand);
            HyperlinkCommand = new Command(ExecuteHyperlinkCommand);
        }

        #endregion

        #region - Interface -

        public ICommand ButtonCommand { get; set; }
        public ICommand HyperlinkCommand { get; set; }

        #endregion

        #region - Bindable Properties -

        public string PageTitle
        {
            get
            {
                return _pageTitle;
            }
            set
            {
                SetProperty(ref _pageTitle, value);
            }
        }

        public string Subtitle
        {
            get
            {
                return _subtitle;
            }
            set
            {
                SetProperty(ref _subtitle, value);
            }
        }

        public string Body
        {
            get
            {
                return _body;
            }
            set
            {
                SetProperty(ref _body, value);
            }
        }

        public string Image
        {
            get
            {
                return _image;
            }
            set
            {
                SetProperty(ref _image, value);
            }
        }


        public string ButtonText
        {
            get
            {
                return _buttonText;
            }
            set
            {
                SetProperty(ref _buttonText, value);
            }
        }

        public bool ShowHyperlink
        {
            get
            {
                return _showHyperlink;
            }
            set
            {
                SetProperty(ref _showHyperlink, value);
            }
        }

        public string HyperlinkText
        {
            get
            {
                return _hyperlinkText;
            }
            set
            {
                SetProperty(ref _hyperlinkText, value);
            }
        }

        public string HyperlinkValue
        {
            get
            {
                return _hyperlinkValue;
            }
            set
            {
                SetProperty(ref _hyperlinkValue, value);
            }
        }
        #endregion

        #region - Methods -
        /// <summary>
        /// Reads each optional key with ContainsKey first, so a caller can pass any subset; values
        /// come back typed through GetValue.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                // A fresh empty set is created first so the button command has something to add to
                // when the caller supplies no "paramsToPassOn".
                _paramsToPassOn = new NavigationParameters();
                if (parameters.ContainsKey("pageTitle"))
                {
                    PageTitle = parameters.GetValue<string>("pageTitle");
                }
                if (parameters.ContainsKey("subtitle"))
                {
                    Subtitle = parameters.GetValue<string>("subtitle");
                }
                if (parameters.ContainsKey("body"))
                {
                    Body = parameters.GetValue<string>("body");
                }
                if (parameters.ContainsKey("image"))
                {
                    Image = parameters.GetValue<string>("image");
                }
                if (parameters.ContainsKey("buttonText"))
                {
                    ButtonText = parameters.GetValue<string>("buttonText");
                }
                if (parameters.ContainsKey("pageToNavigateTo"))
                {
                    _pageToNavigateTo = parameters.GetValue<string>("pageToNavigateTo");
                }
                if (parameters.ContainsKey("paramsToPassOn"))
                {
                    // The caller's own set replaces the empty one, so entries the button adds
                    // later go into that object.
                    _paramsToPassOn = parameters.GetValue<INavigationParameters>("paramsToPassOn");
                }
                if (parameters.ContainsKey("hyperlinkText"))
                {
                    HyperlinkText = parameters.GetValue<string>("hyperlinkText");
                    // The link is shown only for real text: "hyperlinkText" passed as "" or null
                    // still hides it.
                    ShowHyperlink = !string.IsNullOrEmpty(HyperlinkText);
                }
                else
                {
                    // Without the key the link is hidden, even if an earlier Initialize had shown
                    // it.
                    ShowHyperlink = false;
                }
                if (parameters.ContainsKey("hyperlinkValue"))
                {
                    HyperlinkValue = parameters.GetValue<string>("hyperlinkValue");
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed; properties assigned before the failing key
                // keep their new values.
                Logger.LogException(ex, "Initialize", typeof(SuccessPageViewModel).ToString());
            }
        }

        /// <summary>
        /// CanNavigate is cleared before awaiting and restored in finally, so repeated taps cannot
        /// start overlapping navigations.
        /// </summary>
        private async void ExecuteButtonCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Flags the destination page to refresh its display; the link command does not
                    // add this entry.
                    _paramsToPassOn.Add("updateDisplay", true);
                    if (string.IsNullOrEmpty(_pageToNavigateTo))
                    {
                        await NavigationService.GoBackAsync(_paramsToPassOn);
                    }
                    else
                    {
                        // force navigation backwards if required
                        await NavigationService.NavigateAsync($"../{_pageToNavigateTo}", _paramsToPassOn);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteButtonCommand", typeof(SuccessPageViewModel).ToString());
                }
                finally
                {
                    // Runs even when navigation throws, so the button never stays disabled.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Mirrors the button command but targets HyperlinkValue and forwards the parameters
        /// without the "updateDisplay" flag.
        /// </summary>
        private async void ExecuteHyperlinkCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (string.IsNullOrEmpty(HyperlinkValue))
                    {
                        await NavigationService.GoBackAsync(_paramsToPassOn);
                    }
                    else
                    {
                        // The leading "../" makes the navigation relative, removing this page from
                        // the stack before the named page is pushed.
                        await NavigationService.NavigateAsync($"../{HyperlinkValue}", _paramsToPassOn);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteHyperlinkCommand", typeof(SuccessPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
