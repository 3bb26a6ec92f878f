/*
 * Backs a country picker dialog. Initialize stores the mode, which defaults to ManualPopup.
 * OnNavigatedTo builds the country list from the installed specific cultures, translating names
 * into the user's language when it is not English, and falls back to the plain .NET names if that
 * fails. It sorts the list by display name and preselects one entry. The entry is chosen by the
 * first source present: a country name parameter, a country object parameter, the cached user
 * country, then the device's country. OK returns the mode and the selected item to the previous
 * page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Nager.Country.Translation;
using Prism.Navigation;
using Xamarin.Forms;
using ConfigR.Common.Constants;
using ConfigR.Model;

namespace ConfigR.ViewModels
{
  public class DialogCountryPickerViewModel : BaseViewModel
  {
    /// <summary>
    /// Not used by this dialog itself; it is passed back unchanged so the caller can tell which
    /// flow opened the picker.
    /// </summary>
    private eSelectCountryMode _mode = eSelectCountryMode.ManualPopup;
    private ObservableCollection<CountryListItem> _listItems;
    private CountryListItem _selectedListItem;
    /// <summary>
    /// Kept in step with SelectedListItem so views bound by index and by item show the same choice.
    /// </summary>
    private int _selectedListItemIndex;

    public DialogCountryPickerViewModel(INavigationService navigationService) : base(navigationService)
    {
      OKCommand = new Command(ExecuteOkCommand);
    }

    public ICommand OKCommand { get; set; }

    #region Bindable Properties

    public ObservableCollection<CountryListItem> ListItems
    {
      get => _listItems;
      set => SetProperty(ref _listItems, value);
    }

    public CountryListItem SelectedListItem
    {
      get => _selectedListItem;
      set => SetProperty(ref _selectedListItem, value);
    }

    public int SelectedListItemIndex
    {
      get => _selectedListItemIndex;
      set => SetProperty(ref _selectedListItemIndex, value);
    }

    #endregion


    #region Lifecycle Events

    public override void Initialize(INavigationParameters parameters)
    {
      try
      {
        base.Initialize(parameters);

        if (parameters.ContainsKey("mode"))
        {
          _mode = parameters.GetValue<eSelectCountryMode>("mode");
        }
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, nameof(Initialize), nameof(DialogCountryPickerViewModel));
      }
    }

    public override async void OnNavigatedTo(INavigationParameters parameters)
    {
      base.OnNavigatedTo(parameters);

      try
      {
        List<CountryListItem> countryList = new List<CountryListItem>();

        try
        {
          ITranslationProvider translationProvider = new TranslationProvider();
          CultureInfo culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

          // Several cultures map to one region, such as en-US and es-US both giving US, and
          // Distinct collapses them into a single entry.
          foreach (RegionInfo ri in CultureInfo
                   .GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures)
                   .Select(ci => new RegionInfo(ci.Name))
                   .Distinct())
          {
            string translatedName = ri.EnglishName;
            try
            {
              // For English the translation step is skipped and the EnglishName set above is kept.
              if (culture.TwoLetterISOLanguageName != "en")
              {
                translatedName = translationProvider.GetCountryTranslatedName(ri.ThreeLetterISORegionName, culture);
              }
            }
            catch
            {
              //do nothing - just use eng language values
            }

            // Name always holds the English name and is the key used for matching below, so
            // selection does not depend on the translated text; Code holds the region name used to
            // match the device country.
            countryList.Add(new CountryListItem
            {
              Name = ri.EnglishName,
              DisplayName = translatedName ?? ri.DisplayName ?? ri.EnglishName,
              Code = ri.Name
            });
          }
        }
        catch (Exception ex)
        {
          // Anything failing in the translated build, such as getting the culture or the provider,
          // discards the partial list and rebuilds it here. This rebuild has no Distinct step and
          // skips regions with an empty DisplayName.
          Logger.LogEvent("Could not get translated country list - falling back to .net english names. " + ex.Message,
            nameof(OnNavigatedTo), nameof(DialogCountryPickerViewModel));
          countryList.Clear();
          foreach (RegionInfo ri in CultureInfo
                                    .GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures)
                                    .Select(ci => new RegionInfo(ci.Name)))
          {
            if (!string.IsNullOrEmpty(ri.DisplayName))
            {
              countryList.Add(new CountryListItem
              {
                Name = ri.EnglishName,
                DisplayName = ri.DisplayName,
                Code = ri.Name
              });
            }
          }
        }

        // Sorted by the text the user sees, so a translated list is ordered in the user's
        // language.
        ListItems = new ObservableCollection<CountryListItem>(countryList.OrderBy(x => x.DisplayName));

        // Awaited before the parameter checks, so the cache is read even when a parameter decides
        // the selection.
        CountryListItem currentCountryInCache = await ConfigR.Common.Util.Authentication.GetUserCountryFromCache();

        if (parameters.ContainsKey("selectedUserCountryName"))
        {
          string name = parameters.GetValue<string>("selectedUserCountryName");
          // When no entry matches, nothing is selected here and the later sources in the chain are
          // not tried.
          var selectedListItem = ListItems.FirstOrDefault(x => x.Name == name);
          if (selectedListItem != null)
          {
            SelectedListItem = selectedListItem;
            SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
          }
        }

        else if (parameters.ContainsKey("selectedUserCountry"))
        {
          CountryListItem currentCountry = parameters.GetValue<CountryListItem>("selectedUserCountry");
          var selectedListItem = ListItems.FirstOrDefault(x => x.Name == currentCountry.Name);
          if (selectedListItem != null)
          {
            SelectedListItem = selectedListItem;
            SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
          }
        }

        else if (!string.IsNullOrEmpty(currentCountryInCache.Name))
        {
          try
          {
            var selectedListItem = ListItems.FirstOrDefault(x => x.Name == currentCountryInCache.Name);
            if (selectedListItem != null)
            {
              SelectedListItem = selectedListItem;
              SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
            }
          }
          catch (Exception ex)
          {
            Logger.LogException(ex, nameof(OnNavigatedTo), typeof(DialogCountryPickerViewModel).ToString());
          }
        }

        else
        {
          try
          {
            var currentCountry = DependencyService.Get<ILocalize>().GetCountry();
            // Last resort: match on the region code instead of the English name.
            var selectedListItem = ListItems.FirstOrDefault(x => x.Code == currentCountry);
            if (selectedListItem != null)
            {
              SelectedListItem = selectedListItem;
              SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
            }
          }
          catch (Exception ex)
          {
            Logger.LogException(ex, nameof(OnNavigatedTo), typeof(DialogCountryPickerViewModel).ToString());
          }
        }
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, nameof(OnNavigatedTo), nameof(DialogCountryPickerViewModel));
      }
    }

    #endregion

    #region Command Functions

    private async void ExecuteOkCommand(object obj)
    {
      if (!CanNavigate)
        return;

      CanNavigate = false;

      try
      {
        // Selection is returned under "selectedUserCountry", the same key OnNavigatedTo reads, so
        // the result can be passed back in when the picker is opened again.
        NavigationParameters param = new NavigationParameters {
          { "mode", _mode },
          { "selectedUserCountry", SelectedListItem }
        };

        Logger.LogEvent(
          $"Item selected. Selected Picker Item: {SelectedListItem.Name}.",
          nameof(ExecuteOkCommand),
          nameof(DialogCountryPickerViewModel));

        await NavigationService.GoBackAsync(param);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, nameof(ExecuteOkCommand), nameof(DialogCountryPickerViewModel));
      }
      finally
      {
        CanNavigate = true;
      }
    }

    #endregion
  }
}
