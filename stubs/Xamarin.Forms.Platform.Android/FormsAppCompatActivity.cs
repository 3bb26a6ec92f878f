// Stand-in for FormsAppCompatActivity of Xamarin.Forms.Platform.Android: LoadApplication makes the app
// current and the activity's lifecycle drives it (first start -> OnStart, stop -> OnSleep, restart ->
// OnResume); the back key goes to the top page (modal or main) and closes the activity when unhandled.
// The pages are shown by the TextScreen, which stands in for the renderer.
using System;
using System.Linq;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool appStarted, stopped;

        protected FormsAppCompatActivity() { }

        /// <summary>Layout resources for the tab bar and toolbar (the text screen draws neither).</summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application == null) return;
            if (!appStarted) { appStarted = true; application.SendStart(); }
            else if (stopped) application.SendResume();
            stopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            stopped = true;
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            var main = application?.MainPage;
            var modal = main?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    main.Navigation.PopModalAsync();
                return;
            }
            if (main?.SendBackButtonPressed() == true) return;
            base.OnBackPressed();
        }
    }
}
