/*
 * Serves as an abstract base for schedule details page view models and holds the state and
 * commands those pages share. The constructor binds the back, save, delete-period and change-time
 * commands to virtual methods that do nothing here, so each command's behaviour comes from a
 * subclass override. Initialize reads two optional flags from the navigation parameters. GoBack
 * gives subclasses a navigation step that logs failures instead of throwing them. Subclasses read
 * and write the protected fields directly.
 */
#region USING DIRECTIVES

using ConfigR.Common.Constants;
using ConfigR.Controls;
using ConfigR.Model;
using ConfigR.Services;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Syncfusion.XForms.Buttons;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Logger = MobileControls.Common.Utils.Logger;

#endregion USING DIRECTIVES

namespace ConfigR.ViewModels
{
    public abstract class CommonScheduleDetailsPageViewModel : BaseViewModelWithBLE
    {
        #region FIELDS

        /// <summary>
        /// These protected fields have no property in this class, so setting them raises no change
        /// notification for bound views.
        /// </summary>
        protected bool _hasUnsavedChanges;
        /// <summary>
        /// In this class it is set only in Initialize, and it is written to the field directly, so
        /// unlike IsDefaultProfile no change notification is raised.
        /// </summary>
        protected bool _isServerProfile;
        private bool _allowAddPeriod;
        protected ToolkitProfile _selectedToolkitProfile;
        private bool _isDefaultProfile;
        protected EHeatingModeParamTimerMode _timerMode;
        private string _periodCountText;
        private bool _timerDetailsLoadError;
        #endregion FIELDS

        #region CONSTRUCTOR
        public CommonScheduleDetailsPageViewModel(INavigationService navigationService, DialogMessages dialogMessages, BLEService bleService) : base(navigationService, dialogMessages, bleService)
        {
            // Each Command wraps a virtual method, so invoking it runs the most-derived override.
            // A subclass that does not override a method leaves its command as a no-op.
            BackCommand = new Command(ExecuteBackCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
            DeletePeriod = new Command(ExecuteDeletePeriod);
            ChangeTimeCommand = new Command(ExecuteChangeTimeCommand);
        }
        #endregion CONSTRUCTOR

        #region PROPERTIES

        /// <summary>
        /// Not assigned in this constructor, so it stays null unless a subclass or caller sets it
        /// through the public setter.
        /// </summary>
        public ICommand AddSchedulePeriodCommand { get; set; }

        public ICommand DeletePeriod { get; set; }

        public ICommand BackCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        public ICommand ChangeTimeCommand { get; set; }
        public bool TimerDetailsLoadError
        {
            get { return _timerDetailsLoadError; }
            set { SetProperty(ref _timerDetailsLoadError, value); }
        }

        public bool AllowAddPeriod
        {
            get { return _allowAddPeriod; }
            set { SetProperty(ref _allowAddPeriod, value); }
        }

        public string PeriodCountText
        {
            get { return _periodCountText; }
            set { SetProperty(ref _periodCountText, value); }
        }

        public ToolkitProfile SelectedToolkitProfile
        {
            get { return _selectedToolkitProfile; }
            set { SetProperty(ref _selectedToolkitProfile, value); }
        }

        public bool IsDefaultProfile
        {
            get { return _isDefaultProfile; }
            set { SetProperty(ref _isDefaultProfile, value); }
        }

        #endregion PROPERTIES

        #region METHODS

        #region Initialize Method

        /// <summary>
        /// Method to execute on entering the page
        /// </summary>
        /// <param name="parameters">The navigation parameters</param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Each key is checked with ContainsKey before GetValue, so a missing key leaves the
            // earlier value (false by default) in place instead of overwriting it.
            if (parameters.ContainsKey("isServerProfile"))
                _isServerProfile = parameters.GetValue<bool>("isServerProfile");

            // Assigned through the property so the change goes through SetProperty, unlike the
            // server flag above, which skips it.
            if (parameters.ContainsKey("isDefaultProfile"))
                IsDefaultProfile = parameters.GetValue<bool>("isDefaultProfile");
        }

        #endregion Initialize Method

        #region ExecuteBackCommand Method

        /// <summary>
        /// Invokes the back command
        /// </summary>
        /// <param name="obj">The object for going back to
        /// the page</param>
        public virtual void ExecuteBackCommand(object obj)
        {
           
        }

        /// <summary>
        ///  Navigates back from the Schedule Details page
        /// </summary>
        /// <returns>Task for navigation</returns>
        public async Task GoBack()
        {
            // Exceptions from GoBackAsync are logged and not rethrown, so an awaiting caller
            // carries on as if navigation had finished and cannot tell that it failed.
            try
            {
                //Navigates back to the Schedule
                //setting page
                 await NavigationService.GoBackAsync();               

            }
            catch (Exception ex)
            {
                //Logs the encountered error
                Logger.LogException(ex, nameof(GoBack), typeof(ScheduleDetailsPageViewModel).ToString(), "",
                    AppUtils.GetCurrentSourceFilePath(), AppUtils.GetCurrentLineNumber());
            }

        }

        #endregion ExecuteBackCommand Method

        #region ExecuteSaveCommand Method

        /// <summary>
        /// Invokes the save command
        /// </summary>
        /// <param name="obj">The object for selection</param>
        public virtual void ExecuteSaveCommand(object obj)
        {

        }

        #endregion ExecuteSaveCommand Method

        #region ExecuteChangeTimeCommand Method

        /// <summary>
        /// Invokes the time change command
        /// </summary>
        /// <param name="obj">The object for change</param>
        public virtual void ExecuteChangeTimeCommand(object obj)
        {

        }

        #endregion ExecuteChangeTimeCommand Method

        #region ExecuteDeletePeriod Method

        /// <summary>
        /// Invokes the delete period command
        /// </summary>
        /// <param name="obj">The object for deletion</param>
        public virtual void ExecuteDeletePeriod(object obj)
        {

        }

        #endregion ExecuteDeletePeriod Method

        #region GetTimerDetails Method

        /// <summary>
        /// Method to get the timer data
        /// </summary>
        public virtual void SetTimerDetails()
        {

        }

        #endregion GetTimerDetails Method

        #endregion METHODS
    }
}
