/*
 * Hides the soft keyboard for the app's main activity and clears input focus, logging any
 * exception rather than throwing it.
 */
using ConfigR.Common.DependancyService;

using Android.Content;
using Android.Views.InputMethods;

using Plugin.CurrentActivity;
using MobileControls.Common.Utils;

namespace ConfigR.Droid.DependancyObjects
{
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            try
            {
                var appActivity = MainActivity.Instance;

                var inputMethodManager = appActivity.GetSystemService(Context.InputMethodService) as InputMethodManager;
                if (inputMethodManager != null && appActivity != null)
                {
                    // The window token comes from the currently focused view; when nothing has
                    // focus it is null.
                    var windowToken = appActivity.CurrentFocus?.WindowToken;
                    inputMethodManager.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
                    // Focus is cleared after the hide request so that no field stays focused once
                    // the keyboard has gone.
                    appActivity.Window.DecorView.ClearFocus();
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(HideKeyboard), typeof(KeyboardHelper).ToString());
            }
        }
    }
}
