// Stand-in for Android.Views, Android.Views.InputMethods, Android.Widget, Android.Graphics,
// Android.Text.Format and Android.Runtime of Mono.Android: views keep their state (focus, background,
// text size); the soft keyboard is shown while an input view has focus.
using System;
using System.Globalization;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views.InputMethods;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Drawable Background { get; set; }
        public bool IsFocused => Window?.Focused == this;
        /// <summary>The token of the window the view is in.</summary>
        public IBinder WindowToken => Window;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        Window Window => (Context as App.Activity)?.Window;

        public void SetBackground(Drawable background) => Background = background;

        /// <summary>Focus moves to this view; an input view shows the soft keyboard.</summary>
        public bool RequestFocus()
        {
            var window = Window;
            if (window == null) return false;
            if (window.Focused != this)
            {
                window.Focused?.ClearFocus();
                window.Focused = this;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }
            if (this is Widget.EditText) InputMethodManager.Instance.ShownIn = window;
            return true;
        }

        public virtual void ClearFocus()
        {
            var window = Window;
            if (window?.Focused != this) return;
            window.Focused = null;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        public virtual bool DispatchTouchEvent(MotionEvent e) => false;

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
    }

    /// <summary>The root view of a window: clearing its focus clears the focused view inside it.</summary>
    sealed class DecorView : ViewGroup
    {
        readonly Window window;
        public DecorView(Window window) : base(window.Activity) { this.window = window; }
        public override void ClearFocus() => window.Focused?.ClearFocus();
    }

    public class Window : Java.Lang.Object, IBinder
    {
        internal Window(App.Activity activity) { Activity = activity; DecorView = new DecorView(this); }

        internal App.Activity Activity { get; }
        internal View Focused { get; set; }
        public View DecorView { get; }
    }

    public class MotionEvent : Java.Lang.Object { }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        /// <summary>The window the soft keyboard is shown for, if any.</summary>
        internal IBinder ShownIn { get; set; }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            if (windowToken == null || windowToken != ShownIn) return false;
            ShownIn = null;
            return true;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Views.View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public float TextSize { get; private set; } = 14;

        /// <summary>Sets the size in the given unit; TextSize holds it in pixels.</summary>
        public void SetTextSize(Util.ComplexUnitType unit, float size)
        {
            var density = Context.Resources.DisplayMetrics.Density;
            TextSize = unit == Util.ComplexUnitType.Px ? size
                : unit == Util.ComplexUnitType.Sp ? size * density * Context.Resources.Configuration.FontScale
                : size * density;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public string Hint { get; set; }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }

    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }
        public float CornerRadius { get; private set; }
        public Color FillColor { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }

        public void SetShape(ShapeType shape) => Shape = shape;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetColor(Color color) => FillColor = color;
        public void SetStroke(int width, Color color) { StrokeWidth = width; StrokeColor = color; }
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>The phone's 12/24-hour setting follows its locale, as when the user set none.</summary>
        public static bool Is24HourFormat(Context context)
            => CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Resource ids are the designer's constants here, so there is nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}
