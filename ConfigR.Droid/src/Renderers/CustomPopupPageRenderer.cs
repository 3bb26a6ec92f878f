using Android.Content;
using Android.Views;
using MobileControls.Common.Utils;
using Rg.Plugins.Popup.Droid.Renderers;

namespace ConfigR.Droid.Renderers
{
    /// <summary>
    /// custom popup page renderer for pop-up close issue while tapping outside the pop-up view
    /// </summary>
    public class CustomPopupPageRenderer : PopupPageRenderer
    {
        public CustomPopupPageRenderer(Context context) : base(context)
        { }
        /// <summary>
        /// Catch the crash in iOS like events
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            try
            {
                // Exceptions from the base dispatch are logged and swallowed, and returning false
                // reports the touch as not handled.
                return base.DispatchTouchEvent(e);
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(DispatchTouchEvent), typeof(CustomPopupPageRenderer).ToString());
                return false;
            }
        }
    }
}
