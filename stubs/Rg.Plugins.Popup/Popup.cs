// Stand-in for Rg.Plugins.Popup: popup pages shown above the application's pages, the popup stack, the
// animation types the XAML names, and the back-button hook the Android activity calls. No renderer: the
// text screen shows the top of PopupNavigation.Instance.PopupStack (and sends Appearing/Disappearing).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>Nothing to set up without a renderer.</summary>
        public static void Init(object context)
        {
        }

        /// <summary>The back button: the top popup handles it or closes; without popups <paramref name="backPressedHandler"/> runs. True when a popup took it.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            // Removal finishes before this returns, because the stub's RemovePageAsync completes
            // at once; Rg queues the removal on the main thread instead.
            if (!popup.SendBackButtonPressed()) PopupNavigation.Instance.RemovePageAsync(popup);
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public IPopupAnimation Animation { get; set; } = new ScaleAnimation();

        /// <summary>A tap outside the popup's content: closes it when CloseWhenBackgroundIsClicked.</summary>
        public void SendBackgroundClick()
        {
            // Only the property decides here; Rg also raises BackgroundClicked and asks the
            // overridable OnBackgroundClicked before closing.
            if (CloseWhenBackgroundIsClicked) PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>Not handled: the back button closes the popup.</summary>
        protected override bool OnBackButtonPressed() => false;
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// Empty here, unlike Rg's interface, which declares the methods that run a popup's animations.
    /// </summary>
    public interface IPopupAnimation
    {
    }

    /// <summary>
    /// Only Center here; Rg's enum also offers Left, Right, Top and Bottom.
    /// </summary>
    public enum MoveAnimationOptions
    {
        Center
    }

    /// <summary>Settings only: nothing is drawn, so nothing is animated.</summary>
    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }
        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>
        /// Rg's interface also has Pushing and Popping events, which this stub lacks.
        /// </summary>
        event EventHandler<Events.PopupNavigationEventArgs> Pushed;
        event EventHandler<Events.PopupNavigationEventArgs> Popped;
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : Contracts.IPopupNavigation
    {
        static readonly Lazy<Contracts.IPopupNavigation> _instance = new Lazy<Contracts.IPopupNavigation>(() => new PopupNavigation());

        public static Contracts.IPopupNavigation Instance => _instance.Value;

        readonly List<PopupPage> _stack = new List<PopupPage>();

        public event EventHandler<Events.PopupNavigationEventArgs> Pushed;
        public event EventHandler<Events.PopupNavigationEventArgs> Popped;

        /// <summary>
        /// A new copy on each read, where Rg exposes its live list.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack => _stack.ToList();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (_stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            // Parented to the application so that its resources and Application.Current lookups work.
            page.Parent = Application.Current;
            _stack.Add(page);
            Pushed?.Invoke(this, new Events.PopupNavigationEventArgs(page, animate));
            // Completes at once with nothing animated.
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
            return RemovePageAsync(_stack[_stack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            if (_stack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
            while (_stack.Count > 0) await PopAsync(animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!_stack.Remove(page)) throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            page.Parent = null;
            Popped?.Invoke(this, new Events.PopupNavigationEventArgs(page, animate));
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
    }
}
