// Stand-in for the renderer and effect bases of Xamarin.Forms.Platform.Android (and Rg.Plugins.Popup's
// Android PopupPageRenderer, which derives from them): an element bound to a native view. The text
// screen draws the pages itself, so these only keep the element and its native control.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        /// <summary>
        /// Only stores the control; Xamarin.Forms also adds it to this view group, so here it is
        /// never laid out or drawn.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new TextView(Context));
            Control.Text = e.NewElement.Text;
            Control.SetTextSize(global::Android.Util.ComplexUnitType.Sp, (float)e.NewElement.FontSize);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Text changes reach the control here; the Xamarin.Forms label renderer also
            // follows font, color and other property changes.
            if (Control != null && e.PropertyName == Label.TextProperty.PropertyName) Control.Text = Element.Text;
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context) { }
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, global::Android.Views.View> { }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
            => new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
    }
}

namespace Rg.Plugins.Popup.Droid.Renderers
{
    /// <summary>Rg.Plugins.Popup's Android renderer for popup pages (kept here: it derives from Android types).</summary>
    public class PopupPageRenderer : Xamarin.Forms.Platform.Android.PageRenderer
    {
        public PopupPageRenderer(Context context) : base(context) { }

        public override bool DispatchTouchEvent(MotionEvent e) => base.DispatchTouchEvent(e);
    }
}
