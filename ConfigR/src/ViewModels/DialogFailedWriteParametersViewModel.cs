using System;
using System.Collections.Generic;
using System.Windows.Input;
using ConfigR.Common;
using ConfigR.Resx;
using Prism.Navigation;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// ViewModel for DialogFailedWriteParameters
    /// </summary>
    public class DialogFailedWriteParametersViewModel : BaseViewModel
    {
        private string _message;
        /// <summary>
        /// Starts empty so UpdateDisplay yields an empty message when no list was passed.
        /// </summary>
        private List<string> _failedParamIds = new List<string>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationService"></param>
        public DialogFailedWriteParametersViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }
            
#region Commands
        /// <summary>
        /// Event handler to handle what happens when a button is pressed
        /// </summary>
        public ICommand ButtonTappedCommand { get; set; }
        
        /// <summary>
        /// Command for external link presses
        /// </summary>
        public ICommand ExternalLinkCommand { get; set; }
        
        /// <summary>
        /// Command for internal link presses
        /// </summary>
        public ICommand InternalLinkCommand { get; set; }
#endregion        
        
#region Properties
        /// <summary>
        /// The text of the failed parameters
        /// </summary>
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

#endregion
        
#region ViewModelBase Methods
        /// <summary>
        /// Initialise method. Called when the ViewModel is instantiated.
        /// </summary>
        /// <param name="parameters">Contains information passed when page is created</param>
        public override void Initialize(INavigationParameters parameters)
        {
            // Without the "failedParamIds" key, Message stays null and the dialog shows no list.
            if (parameters.ContainsKey("failedParamIds"))
            {
                // A key present with a null value makes the foreach in UpdateDisplay throw.
                _failedParamIds = parameters.GetValue<List<string>>("failedParamIds");
                UpdateDisplay();
            }
        }
#endregion
        
#region Private Methods
        /// <summary>
        /// Update the display by constructing the actual message to be shown
        /// This is a vertical list of the failed parameters.
        /// </summary>
        private void UpdateDisplay()
        {
            // Each known id adds one bullet line ending in a newline; unknown ids add nothing, and
            // duplicate ids add duplicate lines. For example, ids for Setback and Temperature Unit
            // give "• Setback\n• Temperature Unit\n".
            var message = string.Empty;
            
            // Lines follow the order of the incoming list, not the order of the cases.
            foreach (var failedParamId in _failedParamIds)
            {
                // Matching is exact and case-sensitive, so ids must arrive in this upper-case
                // form.
                switch (failedParamId)
                {
                    case "00001002-0000-1000-8000-00805F9B34FB":   // Add the schedule thermostat id 
                        message = message + "• " + LanguageResources.ScheduleSettings; 
                        message += System.Environment.NewLine;
                        break;
                    
                    case "00001016-0000-1000-8000-00805F9B34FB":   // Add the Setback thermostat id 
                        message = message + "• " + LanguageResources.Setback;
                        message += System.Environment.NewLine;
                        break;
                    
                    case "00001007-0000-1000-8000-00805F9B34FB":   // Add the open window detection thermostat id 
                        message = message + "• " + LanguageResources.OpenWindowDetection;
                        message += System.Environment.NewLine;
                        break;
                    
                    case "00001008-0000-1000-8000-00805F9B34FB":    // Add the Adaptive Start thermostat id 
                        message = message + "• " + LanguageResources.AdaptiveStart; 
                        message += System.Environment.NewLine;
                        break;
                    
                    case "0000100C-0000-1000-8000-00805F9B34FB":   // Add the RF Mode thermostat id 
                        message = message + "• " + LanguageResources.RFMode; 
                        message += System.Environment.NewLine;
                        break;
                    
                    case "00001023-0000-1000-8000-00805F9B34FB":   // Add the Current Set Temperature thermostat id 
                        message = message + "• " + LanguageResources.CurrentSetTemperature; 
                        message += System.Environment.NewLine;
                        break;
                    
                    // This id and the one further down both map to ProductMode, so either one
                    // failing shows the same line.
                    case "00001001-0000-1000-8000-00805F9B34FB":   // Add the product mode thermostat id 
                        message = message + "• " + LanguageResources.ProductMode; 
                        message += System.Environment.NewLine;
                        break;
                    
                    case "0000102A-0000-1000-8000-00805F9B34FB":   // Add the Away mode Settings thermostat id 
                        message = message + "• " + LanguageResources.AwayModeSettings; 
                        message += System.Environment.NewLine;
                        break;
                    
                    case "0000100D-0000-1000-8000-00805F9B34FB":   // Add the Advance Heating Settings thermostat id 
                        message = message + "• " + LanguageResources.AdvanceHeatingSettings; 
                        message += System.Environment.NewLine;
                        break;
                    
                    case "00001027-0000-1000-8000-00805F9B34FB":   // Add the product mode thermostat id 
                        message = message + "• " + LanguageResources.ProductMode; 
                        message += System.Environment.NewLine;
                        break;
                    
                    case "00001017-0000-1000-8000-00805F9B34FB":   // Add the Boost Settings status duration thermostat id 
                        message = message + "• " + LanguageResources.BoostSettingsStatusDuration; 
                        message += System.Environment.NewLine;
                        break;
                    
                    case "00001028-0000-1000-8000-00805F9B34FB":   // Add the Max Boost Temperature thermostat id 
                        message = message + "• " + LanguageResources.MaxBoostTemperature; 
                        message += System.Environment.NewLine;
                        break;
                    
                    // One id covers two settings, so this case adds two bullet lines.
                    case "00001006-0000-1000-8000-00805F9B34FB":   // Add the max and min temperature thermostat ids 
                        message = message + "• " + LanguageResources.MaximumTemperature; 
                        message += System.Environment.NewLine;
                        message = message + "• " + LanguageResources.MinimumTemperature; 
                        message += System.Environment.NewLine;
                        break;
                    
                    case "00001019-0000-1000-8000-00805F9B34FB":   // Add the Room Temperature Offset thermostat id 
                        message = message + "• " + LanguageResources.RoomTemperatureOffset; 
                        message += System.Environment.NewLine;
                        break;
                    
                    case "00001005-0000-1000-8000-00805F9B34FB":   // Temperature Unit 
                        message = message + "• " + LanguageResources.TemperatureUnit; 
                        message += System.Environment.NewLine;
                        break;
                    
                    case "00001037-0000-1000-8000-00805F9B34FB":   // Boost lock and advance mode lock
                        message = message + "• " + LanguageResources.BoostAdvanceLock; 
                        message += System.Environment.NewLine;
                        break;
                }
            }

            // Assigned once after the loop so the bound view gets a single change notification.
            Message = message;
        }
#endregion
        
#region Event Handlers
        /// <summary>
        /// Only closes the dialog; nothing is returned to the caller.
        /// </summary>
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
        
#endregion        
    }
}
