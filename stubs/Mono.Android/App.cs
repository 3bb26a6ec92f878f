// Stand-in for Android.App of Mono.Android: activities with Android's lifecycle on the main looper
// (StartActivity creates and runs the next one, NoHistory, Finish, back), the Application context,
// and the dialogs Android shows over the activity (the text screen prints and drives them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public bool ResizeableActivity { get; set; }
    }

    public class Application : Context
    {
        /// <summary>The app's package name, from its manifest (set by the launcher).</summary>
        internal static string Package;

        public static Context Context { get; } = new Application();

        public override string PackageName => Package;
    }

    /// <summary>An activity; one with no class of the app (an implicit intent) stands for another app's screen.</summary>
    public class Activity : Context
    {
        /// <summary>The task's back stack, top last.</summary>
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static Activity Top => Stack.LastOrDefault();

        bool started, resumed, created;
        Window window;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public Window Window => window ?? (window = new Window(this));
        public View CurrentFocus => Window.Focused;
        public override string PackageName => Application.Context.PackageName;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void OnBackPressed() => Finish();

        public override void StartActivity(Intent intent) => Start(intent);

        /// <summary>Android starts the activity once the current work on the main thread is done.</summary>
        internal static void Start(Intent intent) => new Handler(Looper.MainLooper).Post(() => Launch(intent));

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                var wasTop = Top == this;
                Stack.Remove(this);
                Pause();
                if (wasTop) Top?.Show();
                Stop();
                OnDestroy();
                if (Stack.Count == 0)
                    Looper.MainLooper.Quit();
            });
        }

        /// <summary>The launcher's part: creates the activity an intent names and brings it to the top.</summary>
        internal static void Launch(Intent intent)
        {
            var activity = intent.Component == null ? new Activity() : (Activity)Activator.CreateInstance(intent.Component, true);
            activity.Intent = intent;
            var previous = Top;
            previous?.Pause();
            Stack.Add(activity);
            activity.OnCreate(null);
            activity.Show();
            if (previous == null) return;
            previous.Stop();
            if (previous.HasNoHistory)
                previous.Finish();
        }

        bool HasNoHistory => (Intent?.Flags & ActivityFlags.NoHistory) != 0
            || (GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory ?? false);

        /// <summary>The task goes to the background (home key) or comes back.</summary>
        internal static void Background() { Top?.Pause(); Top?.Stop(); }

        internal static void Foreground() => Top?.Show();

        void Show()
        {
            if (IsFinishing) return;
            if (!started) { if (created) OnRestart(); created = started = true; OnStart(); }
            if (!resumed) { resumed = true; OnResume(); }
        }

        void Pause() { if (resumed) { resumed = false; OnPause(); } }

        void Stop() { if (started) { started = false; OnStop(); } }
    }

    /// <summary>A dialog window over the activity: title, message, an optional text field and buttons.</summary>
    public class AlertDialog
    {
        internal static readonly List<AlertDialog> Showing = new List<AlertDialog>();

        public string Title { get; set; }
        public string Message { get; set; }
        public Android.Widget.EditText Input { get; set; }
        public List<KeyValuePair<string, Action>> Buttons { get; } = new List<KeyValuePair<string, Action>>();
        /// <summary>Runs when the dialog is dismissed with the back key.</summary>
        public Action Canceled { get; set; }

        public void Show() => new Handler(Looper.MainLooper).Post(() => Showing.Add(this));

        public void Dismiss() => Showing.Remove(this);

        /// <summary>A button press: the dialog closes and runs the button's action.</summary>
        internal void Press(int index) { Dismiss(); Buttons[index].Value?.Invoke(); }

        internal void Cancel() { Dismiss(); Canceled?.Invoke(); }
    }
}
