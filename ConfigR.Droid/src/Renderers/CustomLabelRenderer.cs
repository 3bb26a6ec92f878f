/*
 * Android label renderer that sizes text for accessibility: the element's font size is multiplied
 * by the system font scale, clamped between 0.85 and 1.5, except for StaticLabel, which uses its
 * fixed StaticSize. Sizing runs when a label is first attached and again when IsBold or StaticSize
 * changes. Errors are logged instead of thrown.
 */
using System;
using Android.Content;
using MobileControls.Common.Utils;
using MobileControls.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
namespace ConfigR.Droid.Renderers
{
    public class CustomLabelRenderer : LabelRenderer
    {
        const double MaxPointSize = 1.5;
        const double MinPointSize = .85;
        public CustomLabelRenderer(Context context) : base(context) { }
        protected override void OnElementPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);

                // If no native view exists, nothing is resized.
                if (Control == null) return;

                switch (e.PropertyName)
                {
                    case "IsBold":
                    case "StaticSize":
                        SetFontForAccessibility(Element.FontSize);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(CustomLabelRenderer), nameof(OnElementPropertyChanged));
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Control == null)
                    return;
                SetFontForAccessibility(e.NewElement.FontSize);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(CustomLabelRenderer), nameof(OnElementChanged));
            }
        }

        protected void SetFontForAccessibility(double fontsize)
        {
            var newfontsize = GetNewFontSize(fontsize);
            SetNewFont();
            try
            {
                // Dip units are not scaled by Android's font-scale setting, so the clamped scale
                // applied above is the only scaling the text gets.
                Control.SetTextSize(Android.Util.ComplexUnitType.Dip, (float)newfontsize);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(CustomLabelRenderer), nameof(SetFontForAccessibility));
            }
        }

        protected double GetNewFontSize(double fontsize)
        {
            if (Element is StaticLabel)
            {
                var label = Element as StaticLabel;
                // StaticSize is used as is, ignoring both the passed size and the system font
                // scale.
                return label.StaticSize;
            }
            // For example, size 14 at a system scale of 2.0 is clamped to 1.5, giving 21; a scale
            // of 0.7 is raised to 0.85, giving 11.9.
            var fontScale = Android.Content.Res.Resources.System.Configuration.FontScale;

            //Set the minimum and maximum font size as needed
            if (fontScale > MaxPointSize)
            {
                fontScale = 1.5f;
            }
            else if (fontScale < MinPointSize)
            {
                fontScale = .85f;
            }
            //Scale font
            return fontsize * fontScale;
        }

        protected void SetNewFont()
        {
            if (Element is LabelWithBindableAttributes ctrl)
            {
                // Bold is only ever turned on here; a label whose IsBold becomes false keeps its
                // bold attribute.
                if (ctrl.IsBold)
                {
                    ctrl.FontAttributes = FontAttributes.Bold;
                }
            }
        }
    }
}
