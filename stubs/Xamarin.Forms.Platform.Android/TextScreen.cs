// Stand-in for the Android renderer: a text screen. After each change on the main looper it prints the
// top window (dialog, another app's activity, TextScreen.Overlay, the top popup, the top modal page or
// the main page's current page) with its visible texts and numbered actionable elements, sends the
// pages Appearing/Disappearing as they come and go, and reads the user's actions from standard input:
// tap N, type N text, back, sleep, resume, quit. Taps go through the hooks a renderer uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Widget;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class TextScreen
    {
        sealed class Line
        {
            public string Text;
            public bool Image;
            public Action Tap;
            public Action<string> Type;
            public bool Actionable => Tap != null || Type != null;
        }

        static readonly Handler main = new Handler(Looper.MainLooper);
        static readonly object subscriber = new object();
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        static volatile Page overlay;
        static List<Line> targets = new List<Line>();
        static List<Page> appeared = new List<Page>();
        static string lastPrinted;
        static bool started;

        /// <summary>A page shown over everything, standing for another app's window (e.g. the browser).</summary>
        public static Page Overlay
        {
            get => overlay;
            set { overlay = value; Refresh(); }
        }

        /// <summary>Prints the screen again, changed or not.</summary>
        public static void Refresh() => main.Post(() => Render(true));

        internal static void Start()
        {
            if (started) return;
            started = true;
            Looper.MainLooper.Queue.AddIdleHandler(new IdleHandler());
            Tick();
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => ShowAlert(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) => ShowActionSheet(args));
            new Thread(ReadInput) { IsBackground = true }.Start();
        }

        /// <summary>A display redraws many times a second: a page changed off the main thread shows within 200 ms.</summary>
        static void Tick() => main.PostDelayed(Tick, 200);

        sealed class IdleHandler : Java.Lang.Object, MessageQueue.IIdleHandler
        {
            /// <summary>
            /// Unlike a renderer that draws on each change, the screen is rebuilt whenever the main
            /// queue goes idle and printed only when its text differs from the last print, unless
            /// Refresh forces it.
            /// </summary>
            public bool QueueIdle() { Render(false); return true; }
        }

        static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var command = line;
                main.Post(() => Execute(command));
            }
            main.Post(() => Looper.MainLooper.Quit());
        }

        static void Execute(string command)
        {
            var m = Regex.Match(command.Trim(), @"^(tap|type)\s+(\d+)(?: (.*))?$");
            if (m.Success)
            {
                var n = int.Parse(m.Groups[2].Value);
                var target = n >= 1 && n <= targets.Count ? targets[n - 1] : null;
                if (target == null) Console.WriteLine("! no [" + n + "] on the screen");
                else if (m.Groups[1].Value == "tap" && target.Tap != null) target.Tap();
                else if (m.Groups[1].Value == "type" && target.Type != null) target.Type(m.Groups[3].Value);
                else Console.WriteLine("! [" + n + "] can't be " + (m.Groups[1].Value == "tap" ? "tapped" : "typed into"));
                return;
            }
            switch (command.Trim())
            {
                case "back": Back(); break;
                case "sleep": Activity.Background(); break;
                case "resume": Activity.Foreground(); break;
                case "quit": Looper.MainLooper.Quit(); break;
                case "": break;
                default: Console.WriteLine("! unknown command: " + command); break;
            }
        }

        static void Back()
        {
            var dialog = AlertDialog.Showing.LastOrDefault();
            if (dialog != null) dialog.Cancel();
            else if (overlay != null) { if (!overlay.SendBackButtonPressed()) Overlay = null; }
            else Activity.Top?.OnBackPressed();
        }

        static void ShowAlert(AlertArguments args)
        {
            var dialog = new AlertDialog { Title = args.Title, Message = args.Message, Canceled = () => args.SetResult(false) };
            if (args.Cancel != null) dialog.Buttons.Add(new KeyValuePair<string, Action>(args.Cancel, () => args.SetResult(false)));
            if (args.Accept != null) dialog.Buttons.Add(new KeyValuePair<string, Action>(args.Accept, () => args.SetResult(true)));
            dialog.Show();
        }

        static void ShowActionSheet(ActionSheetArguments args)
        {
            var dialog = new AlertDialog { Title = args.Title, Canceled = () => args.SetResult(null) };
            foreach (var button in new[] { args.Destruction }.Concat(args.Buttons ?? new string[0]).Concat(new[] { args.Cancel }).Where(b => b != null))
                dialog.Buttons.Add(new KeyValuePair<string, Action>(button, () => args.SetResult(button)));
            dialog.Show();
        }

        static void Render(bool force)
        {
            UpdateAppearing();
            var lines = new List<Line>();
            string header;
            try { header = Draw(lines); }
            catch (Exception ex) { Console.Error.WriteLine("text screen: " + ex); return; }
            targets = lines.Where(l => l.Actionable).ToList();
            if (header == null) return;
            var screen = new StringBuilder("==== " + header + " ====\n");
            var n = 0;
            foreach (var line in lines.Where(l => l.Actionable || !l.Image))
                screen.Append(line.Actionable ? "[" + ++n + "] " : "").Append(line.Text).Append('\n');
            var text = screen.ToString();
            if (!force && text == lastPrinted) return;
            lastPrinted = text;
            Console.Out.Write(text);
            Console.Out.Flush();
        }

        /// <summary>The pages on the screen, root first: containers lead to their current page.</summary>
        static List<Page> Chain(Page root)
        {
            var chain = new List<Page>();
            // The flyout of a FlyoutPage never shows here, whatever IsPresented says; only its
            // Detail is followed.
            for (var page = root; page != null; page = page is FlyoutPage flyout ? flyout.Detail : (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            return chain;
        }

        static Page MainRoot()
        {
            var main = Application.Current?.MainPage;
            return main?.Navigation.ModalStack.LastOrDefault() ?? main;
        }

        /// <summary>Pages that came on the screen get their renderer (platform enabled) and appear; pages that left it disappear.</summary>
        static void UpdateAppearing()
        {
            var now = new List<Page>();
            var root = MainRoot();
            if (root != null) now.AddRange(Chain(root));
            foreach (var popup in PopupNavigation.Instance.PopupStack) now.AddRange(Chain(popup));
            if (overlay != null) now.AddRange(Chain(overlay));
            foreach (var page in Enumerable.Reverse(appeared).Where(p => !now.Contains(p)).ToList()) page.SendDisappearing();
            foreach (var page in now.Where(p => !appeared.Contains(p)).ToList())
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            appeared = now;
        }

        static string Draw(List<Line> lines)
        {
            var dialog = AlertDialog.Showing.LastOrDefault();
            if (dialog != null)
            {
                Add(lines, dialog.Message);
                var input = dialog.Input;
                if (input != null) lines.Add(new Line { Text = input.Hint + ": " + Value(input.Text, false), Type = s => input.Text = s });
                for (var i = 0; i < dialog.Buttons.Count; i++)
                {
                    var index = i;
                    lines.Add(new Line { Text = dialog.Buttons[i].Key, Tap = () => dialog.Press(index) });
                }
                return "Dialog: " + dialog.Title;
            }
            var top = Activity.Top;
            if (top == null) return null;
            if (!(top is FormsAppCompatActivity))
                return "Android: " + top.Intent?.Action + " " + top.Intent?.Data;
            var app = Application.Current?.GetType().Assembly.GetName().Name;
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            var root = overlay ?? popup ?? MainRoot();
            if (root == null) return null;
            var chain = Chain(root);
            var page = chain.Last();
            foreach (var tabs in chain.OfType<TabbedPage>())
                foreach (var child in tabs.Children)
                    lines.Add(new Line { Text = "Tab: " + child.Title + (child == tabs.CurrentPage ? " *" : ""), Tap = () => tabs.CurrentPage = child });
            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                lines.Add(Act("Toolbar: " + item.Text, item.IsEnabled, () => ((IMenuItemController)item).Activate()));
            if (page.IsBusy) Add(lines, "(busy)");
            Walk(page, lines);
            return (root == overlay ? "Overlay" : root == popup ? app + " popup" : app) + ": " + page.Title + " (" + page.GetType().Name + ")";
        }

        static void Walk(Element element, List<Line> lines)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible) return;
            var view = element as View;
            var taps = view?.InputTransparent == false ? view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() : null;
            if (taps == null || taps.Count == 0) { DrawElement(element, lines); return; }
            var inner = new List<Line>();
            DrawElement(element, inner);
            // Every TapGestureRecognizer on the view fires on one tap, whatever its
            // NumberOfTapsRequired, while the Android renderer fires only those whose tap count
            // was reached.
            Merge(inner, lines, view.IsEnabled ? () => taps.ForEach(t => t.SendTapped(view)) : (Action)null);
        }

        /// <summary>A tappable whole (row, tappable layout): its texts on its own numbered line, the actionable parts after it.</summary>
        static void Merge(List<Line> inner, List<Line> lines, Action tap, string mark = "")
        {
            var texts = inner.Where(l => !l.Actionable && !l.Image).Select(l => l.Text).ToList();
            if (texts.Count == 0) texts = inner.Where(l => l.Image).Select(l => l.Text).ToList();
            var text = (texts.Count > 0 ? string.Join(" | ", texts) : "(tap)") + mark;
            lines.Add(tap != null ? new Line { Text = text, Tap = tap } : new Line { Text = text + " (disabled)" });
            lines.AddRange(inner.Where(l => l.Actionable));
        }

        static void DrawElement(Element element, List<Line> lines)
        {
            switch (element)
            {
                case Label label:
                    var spans = label.FormattedText?.Spans;
                    Add(lines, spans != null ? string.Concat(spans.Select(s => s.Text)) : label.Text);
                    foreach (var span in spans ?? Enumerable.Empty<Span>())
                    {
                        var spanTaps = span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                        if (spanTaps.Count > 0) lines.Add(Act(span.Text, label.IsEnabled, () => spanTaps.ForEach(t => t.SendTapped(label))));
                    }
                    break;
                case Button button:
                    lines.Add(Act(button.Text ?? ImageName(button.ImageSource), button.IsEnabled, ((IButtonController)button).SendClicked));
                    break;
                case ImageButton imageButton:
                    lines.Add(Act(ImageName(imageButton.Source), imageButton.IsEnabled, ((IButtonController)imageButton).SendClicked));
                    break;
                case InputView input when input is Entry || input is Editor:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? Hint(input);
                    var editable = input.IsEnabled && !input.IsReadOnly;
                    lines.Add(new Line
                    {
                        Text = placeholder + ": " + Value(input.Text, (input as Entry)?.IsPassword == true) + (editable ? "" : " (disabled)") + (HasError(input) ? " (error)" : ""),
                        Tap = editable ? () => Focus(input) : (Action)null,
                        Type = editable ? s => TypeInto(input, s) : (Action<string>)null
                    });
                    break;
                case Switch toggle:
                    lines.Add(Act("(" + (toggle.IsToggled ? "on" : "off") + ")", toggle.IsEnabled, () => toggle.IsToggled = !toggle.IsToggled));
                    break;
                case CheckBox check:
                    lines.Add(Act("[" + (check.IsChecked ? "x" : " ") + "] " + element.GetType().GetProperty("Text")?.GetValue(element), check.IsEnabled, () => check.IsChecked = !check.IsChecked));
                    break;
                case Picker picker:
                    lines.Add(new Line
                    {
                        Text = picker.Title + ": " + Value(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null, false),
                        Tap = picker.IsEnabled ? () => ShowPicker(picker) : (Action)null,
                        Type = picker.IsEnabled ? s => Pick(picker, s) : (Action<string>)null
                    });
                    break;
                case DatePicker date:
                    // Date, time and slider lines have no IsEnabled check, so a disabled one still
                    // takes typed values, unlike on a device.
                    lines.Add(new Line { Text = "Date: " + date.Date.ToString("yyyy-MM-dd"), Type = s => date.Date = DateTime.Parse(s, CultureInfo.InvariantCulture) });
                    break;
                case TimePicker time:
                    lines.Add(new Line { Text = "Time: " + time.Time.ToString(@"hh\:mm"), Type = s => time.Time = TimeSpan.Parse(s, CultureInfo.InvariantCulture) });
                    break;
                case Slider slider:
                    lines.Add(new Line { Text = "Slider: " + slider.Value + " (" + slider.Minimum + ".." + slider.Maximum + ")", Type = s => slider.Value = double.Parse(s, CultureInfo.InvariantCulture) });
                    break;
                case ProgressBar progress:
                    Add(lines, "Progress: " + (int)(progress.Progress * 100) + "%");
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning) Add(lines, "(busy)");
                    break;
                case RefreshView refresh:
                    lines.Add(refresh.IsRefreshing ? new Line { Text = "(refreshing)" } : Act("(pull to refresh)", refresh.IsEnabled, () => refresh.IsRefreshing = true));
                    Walk(refresh.Content, lines);
                    break;
                case ListView list:
                    DrawList(list, lines);
                    break;
                case ItemsView items:
                    DrawItems(items, lines);
                    break;
                case Grid grid:
                    DrawGrid(grid, lines);
                    break;
                default:
                    var children = ((IElementController)element).LogicalChildren;
                    if (children.Count > 0) { foreach (var child in children.ToList()) Walk(child, lines); break; }
                    var properties = element.GetType();
                    if (properties.GetProperty("Content")?.GetValue(element) is Element content) { Walk(content, lines); break; }
                    if (properties.GetProperty("Source")?.GetValue(element) is ImageSource source) { lines.Add(new Line { Text = ImageName(source), Image = true }); break; }
                    if (properties.GetProperty("Text")?.GetValue(element) is string text) Add(lines, text);
                    break;
            }
        }

        /// <summary>A tap on an input-transparent child goes to the tappable child under it in the same cell, so its text labels that one.</summary>
        static void DrawGrid(Grid grid, List<Line> lines)
        {
            var children = grid.Children.ToList();
            var drawn = children.Select(child => { var inner = new List<Line>(); Walk(child, inner); return inner; }).ToList();
            for (var i = 0; i < children.Count; i++)
            {
                var child = children[i];
                if (!child.InputTransparent) continue;
                // Only earlier children in the same row and column count as under, and spans and
                // real bounds are ignored, unlike Android's hit testing, which goes by position.
                var under = Enumerable.Range(0, i).Reverse().Where(j => Grid.GetRow(children[j]) == Grid.GetRow(child)
                    && Grid.GetColumn(children[j]) == Grid.GetColumn(child) && drawn[j].Any(l => l.Actionable)).DefaultIfEmpty(-1).First();
                var texts = drawn[i].Where(l => !l.Actionable && !l.Image).Select(l => l.Text).ToList();
                if (under < 0 || texts.Count == 0) continue;
                var target = drawn[under].First(l => l.Actionable);
                target.Text = (target.Text == "(tap)" ? "" : target.Text + " | ") + string.Join(" | ", texts);
                drawn[i].RemoveAll(l => !l.Actionable && !l.Image);
            }
            drawn.ForEach(lines.AddRange);
        }

        static void DrawList(ListView list, List<Line> lines)
        {
            Walk(list.Header as View, lines);
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
                for (var g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    var header = new List<Line>();
                    if (group.HeaderContent != null) DrawCell(group.HeaderContent, header);
                    Add(lines, "-- " + string.Join(" | ", header.Select(l => l.Text)) + " --");
                    for (var i = 0; i < group.Count; i++) Row(list, g, i, group[i], lines);
                }
            else
                for (var i = 0; i < items.Count; i++) Row(list, 0, i, items[i], lines);
            Walk(list.Footer as View, lines);
        }

        static void Row(ListView list, int group, int index, Cell cell, List<Line> lines)
        {
            var inner = new List<Line>();
            DrawCell(cell, inner);
            Merge(inner, lines, list.IsEnabled && cell.IsEnabled ? () => list.NotifyRowTapped(group, index, cell) : (Action)null,
                list.SelectedItem != null && list.SelectedItem == cell.BindingContext ? " *" : "");
        }

        static void DrawCell(Cell cell, List<Line> lines)
        {
            switch (cell)
            {
                case ViewCell viewCell: Walk(viewCell.View, lines); break;
                case SwitchCell switchCell:
                    lines.Add(Act("(" + (switchCell.On ? "on" : "off") + ") " + switchCell.Text, switchCell.IsEnabled, () => switchCell.On = !switchCell.On));
                    break;
                case TextCell textCell: Add(lines, textCell.Text); Add(lines, textCell.Detail); break;
            }
        }

        static void DrawItems(ItemsView items, List<Line> lines)
        {
            var source = items.ItemsSource?.Cast<object>().Where(i => i != null).ToList() ?? new List<object>();
            if (source.Count == 0)
            {
                if (items.EmptyView is View empty) Walk(empty, lines); else Add(lines, items.EmptyView as string);
                return;
            }
            if (items is CarouselView carousel)
            {
                HookScrolling(carousel, source);
                // Only the item at Position is drawn, clamped into the list (with 3 items,
                // Position 5 shows the third and -1 the first), while on a device the user can
                // swipe between items.
                DrawItem(items, source[Math.Max(0, Math.Min(carousel.Position, source.Count - 1))], lines);
                return;
            }
            foreach (var item in source)
                if ((items as GroupableItemsView)?.IsGrouped == true)
                {
                    var header = new List<Line>();
                    Walk(ItemView(items, item, ((GroupableItemsView)items).GroupHeaderTemplate), header);
                    Add(lines, "-- " + string.Join(" | ", header.Where(l => !l.Image).Select(l => l.Text)) + " --");
                    foreach (var child in (IEnumerable)item) DrawItem(items, child, lines);
                }
                else DrawItem(items, item, lines);
        }

        static void DrawItem(ItemsView items, object item, List<Line> lines)
        {
            var inner = new List<Line>();
            var view = ItemView(items, item, items.ItemTemplate);
            if (view != null) Walk(view, inner); else Add(inner, item.ToString());
            if (items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
            {
                var selected = Equals(selectable.SelectedItem, item) || selectable.SelectedItems?.Contains(item) == true;
                Merge(inner, lines, selectable.IsEnabled ? () => Select(selectable, item) : (Action)null, selected ? " *" : "");
            }
            else lines.AddRange(inner);
        }

        static void Select(SelectableItemsView items, object item)
        {
            if (items.SelectionMode == SelectionMode.Single) items.SelectedItem = item;
            else if (!items.SelectedItems.Remove(item)) items.SelectedItems.Add(item);
        }

        /// <summary>The view made from the item's template, kept for the item as a renderer keeps its cells.</summary>
        static View ItemView(ItemsView items, object item, DataTemplate template)
        {
            if (template == null || item == null) return null;
            // Views are made once per item and kept as long as the ItemsView lives. They are never
            // recycled as the RecyclerView behind CollectionView recycles them, so a view's state
            // stays with its item.
            var views = itemViews.GetOrCreateValue(items);
            if (views.TryGetValue(item, out var view)) return view;
            var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : template;
            view = chosen.CreateContent() as View;
            if (view == null) return null;
            view.BindingContext = item;
            view.Parent = items;
            return views[item] = view;
        }

        static readonly ConditionalWeakTable<CarouselView, object> hooked = new ConditionalWeakTable<CarouselView, object>();

        /// <summary>The carousel's ScrollTo moves it to the item, as the renderer's scrolling does.</summary>
        static void HookScrolling(CarouselView carousel, List<object> source)
        {
            if (hooked.TryGetValue(carousel, out _)) return;
            hooked.Add(carousel, null);
            carousel.ScrollToRequested += (s, e) =>
            {
                var list = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                var index = e.Mode == ScrollToMode.Position ? e.Index : list.IndexOf(e.Item);
                if (index >= 0 && index < list.Count) carousel.Position = index;
            };
        }

        static void ShowPicker(Picker picker)
        {
            var dialog = new AlertDialog { Title = picker.Title };
            for (var i = 0; i < picker.Items.Count; i++)
            {
                var index = i;
                dialog.Buttons.Add(new KeyValuePair<string, Action>(picker.Items[i], () => picker.SelectedIndex = index));
            }
            dialog.Buttons.Add(new KeyValuePair<string, Action>("Cancel", null));
            dialog.Show();
        }

        static void Pick(Picker picker, string choice)
        {
            var index = int.TryParse(choice, out var i) && i >= 0 && i < picker.Items.Count ? i : picker.Items.IndexOf(choice);
            if (index < 0) Console.WriteLine("! no choice " + choice);
            else picker.SelectedIndex = index;
        }

        /// <summary>The element gets the focus (the soft keyboard comes up) until focus leaves its native view.</summary>
        static void Focus(VisualElement element)
        {
            if (element.IsFocused) return;
            // A new EditText that belongs to no renderer takes the focus each time, while in
            // Xamarin.Forms the entry's own native control does; IsFocused follows this field's
            // focus changes.
            var field = new EditText(Activity.Top);
            field.FocusChange += (s, e) => ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.HasFocus);
            field.RequestFocus();
        }

        /// <summary>Typing: focus, the text, then the keyboard's Done key (focus leaves, Completed).</summary>
        static void TypeInto(InputView input, string text)
        {
            Focus(input);
            // The whole text is set in one assignment, so TextChanged fires once, while typing on
            // a device changes the text key by key.
            input.Text = text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
            Activity.Top?.CurrentFocus?.ClearFocus();
            (input as Entry)?.SendCompleted();
            (input as Editor)?.SendCompleted();
        }

        static string Hint(Element element)
        {
            for (var e = element.Parent; e != null; e = e.Parent)
                if (e.GetType().GetProperty("Hint")?.GetValue(e) is string hint) return hint;
            return "";
        }

        /// <summary>An input layout around the entry shows its error state (red outline).</summary>
        static bool HasError(Element element)
        {
            for (var e = element.Parent; e != null; e = e.Parent)
                if (e.GetType().GetProperty("HasError")?.GetValue(e) is bool error) return error;
            return false;
        }

        static string ImageName(ImageSource source)
            => source is FileImageSource file ? "<" + file.File + ">" : source is UriImageSource uri ? "<" + uri.Uri + ">" : source != null ? "<image>" : null;

        static string Value(string text, bool password)
            => string.IsNullOrEmpty(text) ? "____" : password ? new string('*', text.Length) : text;

        static Line Act(string text, bool enabled, Action tap)
            => enabled ? new Line { Text = text ?? "", Tap = tap } : new Line { Text = text + " (disabled)" };

        static void Add(List<Line> lines, string text)
        {
            if (!string.IsNullOrWhiteSpace(text)) lines.Add(new Line { Text = text.Replace("\r", "").Replace('\n', ' ') });
        }
    }
}
