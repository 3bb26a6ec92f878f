// Stand-in for the MobileControls dialog pages, opened with Prism navigation as "CommonDialog" (parameter
// "commonDialogConfig") and "CommonContextDialog" (parameter "config"). Both are popups built from their
// config; they close through the navigation service handed to MobileControls.Init, so the page below is told
// it is shown again. Back stands for a tap on the background.
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileControls.Models
{
    public abstract class DialogPageBase : PopupPage, IInitialize
    {
        private bool _busy;
        protected bool Closed { get; private set; }

        public abstract void Initialize(INavigationParameters parameters);

        protected async Task Close()
        {
            if (Closed)
                return;
            Closed = true;
            var navigationService = global::MobileControls.MobileControls.NavigationService;
            if (navigationService == null)
                Logger.LogEvent("MobileControls.Init was not called; the dialog cannot close.", nameof(Close), GetType().ToString());
            else
                await navigationService.GoBackAsync();
        }

        /// <summary>
        /// Runs a button or item: closes first when the dialog closes by itself (or there is nothing else to do),
        /// then awaits the action. Taps are ignored while one is running.
        /// </summary>
        protected async Task Run(Func<Task> action, bool closeFirst)
        {
            if (_busy || Closed)
                return;
            _busy = true;
            try
            {
                if (closeFirst || action == null)
                    await Close();
                if (action != null)
                    await action();
            }
            catch (Exception ex)
            {
                ex.LogException(nameof(Run), GetType().ToString());
            }
            finally
            {
                _busy = false;
            }
        }

        protected static T Styled<T>(T view, Style style) where T : View
        {
            if (style != null && style.TargetType.IsInstanceOfType(view))
                view.Style = style;
            return view;
        }

        protected static Button MakeButton(string text, Color textColor, bool bold, Style style, Func<Task> onTap)
        {
            var button = Styled(new Button { Text = text, FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None }, style);
            if (textColor != Color.Default)
                button.TextColor = textColor;
            button.Clicked += async (s, e) => await onTap();
            return button;
        }
    }

    public class CommonDialog : DialogPageBase
    {
        private CommonDialogConfig _config;

        public override void Initialize(INavigationParameters parameters)
        {
            var config = parameters?.GetValue<CommonDialogConfig>("commonDialogConfig");
            if (config == null || config == _config)
                return;
            _config = config;
            CloseWhenBackgroundIsClicked = config.CloseWhenBackgroundIsClicked;
            Logger.LogEvent($"Showing dialog '{config.TitleText}'", config.MessageReference, config.MessageContext);

            var layout = new StackLayout { Padding = 20, Spacing = 12 };
            if (!string.IsNullOrEmpty(config.Image))
                layout.Children.Add(new Image { Source = config.Image });
            if (!string.IsNullOrEmpty(config.TitleText))
                layout.Children.Add(Styled(new Label { Text = config.TitleText, FontAttributes = FontAttributes.Bold }, global::MobileControls.MobileControls.CommonDialogTitleStyle));
            if (!string.IsNullOrEmpty(config.Message))
                layout.Children.Add(Styled(new Label { Text = config.Message }, global::MobileControls.MobileControls.CommonDialogContentStyle));

            switch (config.Content)
            {
                case MultiParagraphContent paragraphs:
                    foreach (var paragraph in paragraphs.TextCollection)
                        layout.Children.Add(MakeParagraph(paragraph));
                    break;
                case TimePickerContent timePicker:
                    var timeEntry = new Entry { Text = timePicker.SelectedTime.ToString(@"hh\:mm"), Placeholder = "HH:mm", Keyboard = Keyboard.Numeric };
                    timeEntry.TextChanged += (s, e) =>
                    {
                        if (TimeSpan.TryParseExact(e.NewTextValue ?? "", @"h\:mm", CultureInfo.InvariantCulture, out var time) && time < TimeSpan.FromDays(1))
                            timePicker.SelectedTime = time;
                    };
                    layout.Children.Add(timeEntry);
                    break;
                case DatePickerContent datePicker:
                    var dateEntry = new Entry { Text = datePicker.SelectedDate.ToString("yyyy-MM-dd"), Placeholder = "yyyy-MM-dd" };
                    dateEntry.TextChanged += (s, e) =>
                    {
                        if (!DateTime.TryParseExact(e.NewTextValue ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                            return;
                        // Only offered dates are taken, as the instance from the collection.
                        if (datePicker.DateCollection == null || datePicker.DateCollection.Count == 0)
                            datePicker.SelectedDate = date;
                        else if (datePicker.DateCollection.Any(d => d.Date == date))
                            datePicker.SelectedDate = datePicker.DateCollection.First(d => d.Date == date);
                    };
                    layout.Children.Add(dateEntry);
                    break;
            }

            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
            foreach (var dialogButton in config.Buttons ?? Enumerable.Empty<DialogButton>())
            {
                buttons.Children.Add(MakeButton(dialogButton.ButtonText, dialogButton.TextColor, dialogButton.IsBold,
                    dialogButton.Style ?? global::MobileControls.MobileControls.CommonDialogButtonsStyle,
                    () => Run(dialogButton.ButtonAction, config.CloseAutomaticallyWhenPressingButtons)));
            }
            layout.Children.Add(buttons);
            Content = new ScrollView { Content = layout };
        }

        private View MakeParagraph(Paragraph paragraph)
        {
            var label = Styled(new Label { Text = paragraph.Text, HorizontalTextAlignment = paragraph.TextAlignment }, global::MobileControls.MobileControls.CommonDialogContentStyle);
            if (paragraph.OpenLinkCommand == null && string.IsNullOrEmpty(paragraph.Link))
                return label;
            label.TextDecorations = TextDecorations.Underline;
            label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await OpenLink(paragraph)) });
            return label;
        }

        private async Task OpenLink(Paragraph paragraph)
        {
            if (paragraph.OpenLinkCommand == null && Uri.TryCreate(paragraph.Link, UriKind.Absolute, out var uri))
            {
                await Browser.OpenAsync(uri);
                return;
            }
            // A page link (by command or by name) leaves the dialog first.
            await Run(paragraph.OpenLinkCommand != null
                ? () => { paragraph.OpenLinkCommand.Execute(null); return Task.CompletedTask; }
                : () => global::MobileControls.MobileControls.NavigationService.NavigateAsync(paragraph.Link), true);
        }

        protected override bool OnBackButtonPressed()
        {
            if (_config == null || _config.CloseWhenBackgroundIsClicked)
                _ = Close();
            return true;
        }
    }

    public class CommonContextDialog : DialogPageBase
    {
        public override void Initialize(INavigationParameters parameters)
        {
            var config = parameters?.GetValue<ContextDialogConfig>("config");
            if (config == null || Content != null)
                return;
            var layout = new StackLayout { Padding = 20, Spacing = 8 };
            if (!string.IsNullOrEmpty(config.Title))
            {
                var title = new Label { Text = config.Title, FontAttributes = FontAttributes.Bold };
                if (config.TitleColor != Color.Default)
                    title.TextColor = config.TitleColor;
                layout.Children.Add(title);
            }
            foreach (var item in config.ContextItems ?? Enumerable.Empty<ContextDialogItem>())
            {
                var button = MakeButton(item.Text, Color.Default, false, global::MobileControls.MobileControls.ContextDialogButtonsStyle,
                    () => Run(item.Action, config.CloseAutomaticallyWhenPressingButtons));
                button.IsEnabled = item.IsEnabled;
                layout.Children.Add(button);
            }
            Content = new ScrollView { Content = layout };
        }

        protected override bool OnBackButtonPressed()
        {
            _ = Close();
            return true;
        }
    }
}
