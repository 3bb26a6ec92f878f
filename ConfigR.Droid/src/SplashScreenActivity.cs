/*
 * Launcher activity, shown with the splash theme and locked to portrait, that immediately starts
 * MainActivity. NoHistory removes it from the back stack, so pressing Back on the main screen does
 * not return to the splash.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
namespace ConfigR.Droid
{
    [Activity(Icon = "@mipmap/ic_launcher", Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true,
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, ResizeableActivity = false)]
    public class SplashScreenActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
        }
    }
}
