/*
 * Xamarin.Forms effect that gives the native control a white, rounded-rectangle background with a
 * thin colored border. It keeps the previous background so that detaching the effect restores it.
 */
using System;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ConfigR.Droid.Effects
{
    public class BorderEffect : PlatformEffect
    {
        private Drawable originalBackground;

        protected override void OnAttached()
        {
            try
            {
                // The old background is saved before it is replaced; OnDetached puts it back, so
                // removing the effect leaves no border behind.
                originalBackground = Control.Background;

                var shape = new GradientDrawable();
                shape.SetShape(ShapeType.Rectangle);
                shape.SetCornerRadius(getPixelSize(25)); // set corner radius as you desire
                shape.SetColor(Color.White.ToAndroid()); // set fill color as you desire
                 
                // The stroke width of 2 is in raw pixels, unlike the corner radius, which is
                // converted from dp.
                shape.SetStroke(2, Color.FromHex("#FFC81C5D").ToAndroid()); // set thickness and color of border as you desire

                Control.SetBackground(shape);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
            }
        }

        protected override void OnDetached()
        {
            try
            {
                Control.Background = originalBackground;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
            }
        }

        private int getPixelSize(int dp)
        {
            float scale = MainActivity.Instance.Resources.DisplayMetrics.Density;
            // Converts dp to pixels, rounding to the nearest pixel. For example, 25 dp at density
            // 2.75 gives 68.75 + 0.5 = 69.25, truncated to 69 px.
            return (int)((dp * scale) + 0.5f);
        }
    }
}
