/*
 * Shows a sequence of info cards passed in through navigation and lets the user page through them
 * in a carousel, close them, or follow a link. Initialize loads the cards and title and resets to
 * the first card. The Next and Back commands move Position and scroll the carousel, and they close
 * the page when they run past either end. Each command handler sets the shared CanNavigate flag
 * before it starts and restores it in a finally block. While the flag is false, further taps are
 * ignored until the current navigation finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ConfigR.Model;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class InfoCardPageViewModel : BaseViewModel
    {
        private bool _backButtonVisible;
        private bool _doneButtonVisible;
        private ObservableCollection<InfoCard> _infoCards;
        private bool _nextButtonVisible;
        private string _nextText;
        private string _pageTitle;
        private int _position;
        private bool _showIndicators;

        public InfoCardPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            BackCommand = new Command(ExecuteBackCommand);
            LinkCommand = new Command(ExecuteLinkCommand);

            // Starts empty so the button-visibility logic and bindings have a collection to read
            // even when no "cardsList" parameter arrives.
            _infoCards = new ObservableCollection<InfoCard>();
        }

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand LinkCommand { get; set; }

        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        public string NextText
        {
            get => _nextText;
            set => SetProperty(ref _nextText, value);
        }

        public int Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        }

        public bool BackButtonVisible
        {
            get => _backButtonVisible;
            set => SetProperty(ref _backButtonVisible, value);
        }

        public bool NextButtonVisible
        {
            get => _nextButtonVisible;
            set => SetProperty(ref _nextButtonVisible, value);
        }

        public bool DoneButtonVisible
        {
            get => _doneButtonVisible;
            set => SetProperty(ref _doneButtonVisible, value);
        }

        public bool ShowIndicators
        {
            get => _showIndicators;
            set => SetProperty(ref _showIndicators, value);
        }

        public ObservableCollection<InfoCard> InfoCards
        {
            get => _infoCards;
            set => SetProperty(ref _infoCards, value);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                // A supplied list replaces the whole collection rather than being merged. Without
                // the key, the empty collection from the constructor stays.
                if (parameters.ContainsKey("cardsList"))
                {
                    List<InfoCard> cards = parameters.GetValue<List<InfoCard>>("cardsList");
                    InfoCards = new ObservableCollection<InfoCard>(cards);
                    // Page indicators only appear when there are at least two cards to move
                    // between.
                    ShowIndicators = InfoCards.Count > 1;
                }

                if (parameters.ContainsKey("pageTitle"))
                {
                    PageTitle = parameters.GetValue<string>("pageTitle");
                }

                // Always starts on the first card, even when no cards were supplied. With zero
                // cards, UpdateButtonVisibilityBasedOnPosition hides both buttons because 0 > 0
                // and 0 < -1 are false.
                Position = 0;
                UpdateButtonVisibilityBasedOnPosition();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        private async void ExecuteNextCommand(object obj)
        {
            // Guards against double taps. A second invocation while an earlier one is awaiting
            // navigation returns immediately.
            if(CanNavigate)
            {
                CanNavigate = false;
            }
            else
            {
                return;
            }
            try
            {
                // Advances only while a later card exists. With 3 cards, Next from position 0 or 1
                // moves forward, and Next on position 2 closes the page instead.
                if (Position < _infoCards.Count - 1)
                {
                    Position++;

                    // The command parameter must be the CarouselView itself. Any other object
                    // makes the cast throw, and the exception is logged without the position being
                    // scrolled.
                    CarouselView carousel = (CarouselView)obj;
                    carousel.ScrollTo(Position, animate: true);
                    // Runs after Position changes so the buttons reflect the new card.
                    UpdateButtonVisibilityBasedOnPosition();
                }
                else
                {
                    await CloseCardPopup();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            finally
            {
                // Restored on every path, including exceptions, so the buttons do not stay dead
                // after a failure.
                CanNavigate = true;
            }
        }

        private async void ExecuteBackCommand(object obj)
        {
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
                // Mirror of Next: Back on the first card closes the page rather than moving to a
                // negative index.
                if (Position > 0)
                {
                    Position--;

                    CarouselView carousel = (CarouselView)obj;
                    carousel.ScrollTo(Position, animate: true);
                    UpdateButtonVisibilityBasedOnPosition();
                }
                else
                {
                    await CloseCardPopup();
                }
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

        private async void ExecuteLinkCommand(object obj)
        {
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
                // The parameter is turned into text with ToString. A null or empty value returns
                // early, and the finally block still re-enables navigation.
                string address = obj?.ToString();
                if (string.IsNullOrEmpty(address))
                {
                    return;
                }

                // The link is handed back to the previous page under "infoCardLink", and the page
                // closes. Opening the address is left to the page that receives it.
                var param = new NavigationParameters
                {
                    {"infoCardLink", address}
                };
                await NavigationService.GoBackAsync(param);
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

        private async void ExecuteCloseCommand(object obj)
        {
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
                await CloseCardPopup();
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

        /// <summary>
        /// Shared by Close, Link-less exits and the end-of-carousel cases of Next and Back. It pops
        /// this page off the navigation stack.
        /// </summary>
        private async Task CloseCardPopup()
        {
            await NavigationService.GoBackAsync();
        }

        private void UpdateButtonVisibilityBasedOnPosition()
        {
            BackButtonVisible = Position > 0;
            // Uses Count - 1 as the last valid index, matching the bound checked in
            // ExecuteNextCommand.
            NextButtonVisible = Position < InfoCards.Count - 1;
        }
    }
}
