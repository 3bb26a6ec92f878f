/*
 * Opens a fixed app's store listing through a market: URI. It returns true once the activity has
 * been started and false if starting it throws, for example when no app handles market links.
 */
using System;
using System.Runtime;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;

using ConfigR.Common.DependancyService;

using MobileControls.Common.Utils;

namespace ConfigR.Droid.DependancyObjects
{
    public class OpenAppHelper : Activity, IOpenAppStoreHelper
    {
        public Task<bool> Launch()
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView);

                // NewTask makes the store open in its own task rather than on top of this app's
                // back stack.
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetData(Android.Net.Uri.Parse("market://details?id=com.Brisaro.BrisaroToolkit"));

                MainActivity.Instance.StartActivity(intent);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Launch), typeof(OpenAppHelper).ToString());
                return Task.FromResult(false);
            }
        }
    }
}
