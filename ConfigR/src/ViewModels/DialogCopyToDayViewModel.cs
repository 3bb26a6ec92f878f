/*
 * Backs a dialog that lets the user choose which days a daily plan should be copied to. _dayList
 * holds the selected days and starts with the current day passed in; each tap toggles a day in it,
 * and Days is rebuilt from it so the view can show the selection. Copy removes the current day
 * unless scheduleCopyDay is set and returns the source day and target days as one
 * CopyToDaysPopupResult. For example, with current day 2 and taps on 4 and 6, _dayList becomes {2,
 * 4, 6}, and Copy returns FromDay 2 and ToDays {4, 6}.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;
using ConfigR.Resx;

namespace ConfigR.ViewModels
{
  public class DialogCopyToDayViewModel : BaseViewModel
  {
    private short _currentDay;
    /// <summary>
    /// Working set of selected days; it is the same list object that Copy hands back as ToDays.
    /// </summary>
    readonly List<short> _dayList = new List<short>();
    private string _buttonText = LanguageResources.Copy;
    private ObservableCollection<short> _days = new ObservableCollection<short>();
    private string _detail = LanguageResources.ChooseWhichDaysYouWantToCopyTheScheduleTo;
    private string _title = LanguageResources.CopyDailyPlan;
    /// <summary>
    /// While false, the current day cannot be toggled and is excluded from the result.
    /// </summary>
    private bool scheduleCopyDay = false;

    public DialogCopyToDayViewModel(INavigationService navigationService) : base(navigationService)
    {
      CancelCommand = new Command(ExecuteCancelCommand);
      CopyPlanCommand = new Command(ExecuteCopyPlanCommand);
      DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
    }

    public ICommand CancelCommand { get; set; }

    public ICommand CopyPlanCommand { get; set; }

    public ICommand DaySelectedCommand { get; set; }

    public ObservableCollection<short> Days
    {
      get => _days;
      set => SetProperty(ref _days, value);
    }

    public string Title
    {
      get => _title;
      set => SetProperty(ref _title, value);
    }

    public string Detail
    {
      get => _detail;
      set => SetProperty(ref _detail, value);
    }

    public string ButtonText
    {
      get => _buttonText;
      set => SetProperty(ref _buttonText, value);
    }

    public override void Initialize(INavigationParameters parameters)
    {
      try
      {
        if (parameters.ContainsKey("currentDay"))
        {
          _currentDay = parameters.GetValue<short>("currentDay");
          // The current day is added so the view shows it as selected from the start.
          _dayList.Add(_currentDay);
          Days = new ObservableCollection<short>(_dayList);
        }
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, nameof(Initialize), typeof(DialogCopyToDayViewModel).ToString());
      }
    }

    private async void ExecuteCancelCommand(object obj)
    {
      if (!CanNavigate)
        return;

      CanNavigate = false;

      try
      {
        // No catch here, so only the finally runs if GoBackAsync throws, restoring CanNavigate.
        await NavigationService.GoBackAsync();
      }
      finally
      {
        CanNavigate = true;
      }
    }

    private async void ExecuteCopyPlanCommand(object obj)
    {
      if (!CanNavigate)
        return;

      CanNavigate = false;

      try
      {
        // The current day was only in the list for display; the Contains check keeps Remove from
        // running on an empty or altered list.
        if (!scheduleCopyDay && _dayList.Contains(_currentDay))
        {
          _dayList.Remove(_currentDay);
        }

        NavigationParameters param = new NavigationParameters
        {
          {
            "copyToDaysPopupResult", new Model.CopyToDaysPopupResult
            {
              ToDays = _dayList,
              FromDay = _currentDay
            }
          }
        };

        await NavigationService.GoBackAsync(param);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, nameof(ExecuteCopyPlanCommand), typeof(DialogCopyToDayViewModel).ToString());
      }
      finally
      {
        CanNavigate = true;
      }
    }

    private void ExecuteDaySelectedCommand(object obj)
    {
      try
      {
        // The command parameter may arrive as a string or a number; a value that cannot become a
        // short throws and is logged below.
        short nday = Convert.ToInt16(obj);

        // Tapping the current day is ignored while scheduleCopyDay is false, so it stays in
        // _dayList until Copy removes it.
        if (scheduleCopyDay == false && nday == _currentDay)
          return; //ignore the selection of diasbled current day button

        if (_dayList.Contains(nday))
        {
          _dayList.Remove(nday);
        }
        else
        {
          _dayList.Add(nday);
        }

        // A new collection is assigned instead of changing the old one, so SetProperty raises a
        // change and bindings to Days refresh.
        Days = new ObservableCollection<short>(_dayList);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, nameof(ExecuteDaySelectedCommand), typeof(DialogCopyToDayViewModel).ToString());
      }
    }
  }
}
