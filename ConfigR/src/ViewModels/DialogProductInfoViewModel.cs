using System;
using System.Windows.Input;
using ConfigR.Model;
using Xamarin.Forms;
using Prism.Navigation;
using ConfigR.Common;
using Constants = ConfigR.Common.Constants;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// ViewModel used in DialogProductInfo
    /// </summary>
    public class DialogProductInfoViewModel : BaseViewModel
    {
        private Appliance _appliance;

        /// <summary>
        /// Kept only to hand on unchanged to the rename page.
        /// </summary>
        private string _heaterId;

        private bool _showSwVersion;
        
        private string _swVersion;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationService"></param>
        public DialogProductInfoViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
            RenameProductCommand = new Command(ExecuteRenameProductCommand);
        }

        /// <summary>
        /// Event handler to handle what happens when a button is pressed
        /// </summary>
        public ICommand ButtonTappedCommand { get; set; }
        
        /// <summary>
        /// Event handler to handle what happens when the rename product button is pressed
        /// </summary>
        public ICommand RenameProductCommand { get; set; }

        /// <summary>
        /// Appliance reference 
        /// </summary>
        public Appliance Appliance
        {
            get => _appliance;
            set => SetProperty(ref _appliance, value);
        }
        
        /// <summary>
        /// The sw version of the heater
        /// </summary>
        public string SwVersion
        {
            get => _swVersion;
            set => SetProperty(ref _swVersion, value);
        }
        
        /// <summary>
        /// Controls whether the Sw version step is visible
        /// </summary>
        public bool ShowSwVersion
        {
            get => _showSwVersion;
            set => SetProperty(ref _showSwVersion, value);
        }

        /// <summary>
        /// Nav Parameter
        /// </summary>
        /// <param name="parameters"></param>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("appliance"))
            {
                Appliance = parameters.GetValue<Appliance>("appliance");
            }
            
            if (parameters.ContainsKey("heaterId")) 
            {
                // GetValue returns the value stored under this key, which is passed on unchanged
                // to the rename page.
                _heaterId = parameters.GetValue<string>("heaterId");
            }
            
            //Navigation parameter for showing the SW Version step
            if (parameters.ContainsKey("swVersion"))
            {
                SwVersion = parameters.GetValue<string>("swVersion");
                // An empty or null version hides the step; without the key, ShowSwVersion keeps
                // its default false.
                ShowSwVersion = !string.IsNullOrEmpty(SwVersion);
            }
            
        }
        
        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteRenameProductCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Sends Appliance and _heaterId as they are, including null when they were
                    // never supplied.
                    var param = new NavigationParameters()
                    {
                        {"mode", Constants.eMode.RenameProduct},
                        {"appliance", Appliance},
                        {"heaterId", _heaterId}
                    };
                    
                    // Navigates forward from the dialog rather than closing it.
                    await NavigationService.NavigateAsync("AddProductNamePage",param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
