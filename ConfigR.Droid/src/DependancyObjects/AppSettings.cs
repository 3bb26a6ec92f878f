/*
 * Opens the system app-details settings screen for this app's own package, so the user can change
 * its permissions there. It is launched from the activity that Xamarin.Essentials reports as
 * current.
 */
using Android.Content;
using Android.Net;
using ConfigR.Common.DependancyService;
using Xamarin.Essentials;

namespace ConfigR.Droid.DependancyObjects
{
    public class AppSettings : IAppSettings
    {
        public void OpenAppSettings()
        {
            var activity = Platform.CurrentActivity;
            var intent = new Intent();
            intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.AddCategory(Intent.CategoryDefault);
            intent.SetData(Uri.Parse("package:" + Platform.AppContext.PackageName));
            // NoHistory and ExcludeFromRecents keep the settings screen out of the back stack and
            // the recent-apps list once the user leaves it.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NoHistory | ActivityFlags.ExcludeFromRecents);
            activity.StartActivity(intent);
        }
    }
}
