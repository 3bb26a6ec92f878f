/*
 * Android entry activity: it records itself as the running activity, then initialises the popup,
 * Essentials, current-activity and Forms libraries, then loads the shared App with the Android
 * initializer. The assembly attributes above the namespace register the custom label and popup
 * renderers, the border effect and the platform services that DependencyService resolves.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(ConfigR.Droid.Renderers.CustomLabelRenderer))]
[assembly: ExportRenderer(typeof(ConfigR.Controls.CustomPopupPage), typeof(ConfigR.Droid.Renderers.CustomPopupPageRenderer))]
[assembly: ResolutionGroupName("ConfigR")]
[assembly: ExportEffect(typeof(ConfigR.Droid.Effects.BorderEffect), nameof(ConfigR.Droid.Effects.BorderEffect))]
[assembly: Dependency(typeof(ConfigR.Droid.DependancyObjects.AppSettings))]
[assembly: Dependency(typeof(ConfigR.Droid.DependancyObjects.BluetoothExtension))]
[assembly: Dependency(typeof(ConfigR.Droid.DependancyObjects.DeviceConfiguration))]
[assembly: Dependency(typeof(ConfigR.Droid.DependancyObjects.DeviceSecurity))]
[assembly: Dependency(typeof(ConfigR.Droid.DependancyObjects.KeyboardHelper))]
[assembly: Dependency(typeof(ConfigR.Droid.DependancyObjects.Localize))]
[assembly: Dependency(typeof(ConfigR.Droid.DependancyObjects.OpenAppHelper))]
[assembly: Dependency(typeof(ConfigR.Droid.DependancyObjects.StatusBarStyleManager))]

namespace ConfigR.Droid
{
    /// <summary>
    /// Hosts the Forms app; the splash screen starts it. Instance is the running activity, which the
    /// platform services use.
    /// </summary>
    [Activity(Label = "ConfigR", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme",
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Instance is assigned before base.OnCreate, so it is already set while the libraries
            // below and the App constructor run.
            Instance = this;
            base.OnCreate(savedInstanceState);

            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            // Forms.Init runs after the plugin initialisations and before LoadApplication, because
            // Forms elements cannot be created before it.
            Forms.Init(this, savedInstanceState);

            // Gives the authentication service a parent for MSAL's browser flow when no custom web
            // UI is registered.
            App.ParentActivityOrWindow = this;
            LoadApplication(new App(new AndroidInitializer()));
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Essentials gets the permission result first, so its pending permission requests can
            // complete, and then the base activity handles it.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// An open popup takes the back key first; otherwise the page gets it.
        /// </summary>
        public override void OnBackPressed()
        {
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
