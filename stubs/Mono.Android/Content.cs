// Stand-in for Android.Content (Context, Intent), Android.Content.PM, Android.Content.Res, Android.Net,
// Android.Provider and Android.Manifest of Mono.Android: the members the head calls, with Android's values.
using System;
using System.Collections.Generic;
using Android.Util;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        /// <summary>
        /// The base gives null here; on Android every real context reports the app's package name.
        /// </summary>
        public virtual string PackageName => null;
        public virtual Res.Resources Resources => Res.Resources.System;
        public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;

        /// <summary>
        /// Only the input method service is known here, and any other name gives null. Android
        /// returns the system service for each name it defines.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
            => name == InputMethodService ? InputMethodManager.Instance : null;

        public virtual void StartActivity(Intent intent)
        {
            // Android throws an AndroidRuntimeException with this message, not an
            // InvalidOperationException.
            if ((intent.Flags & ActivityFlags.NewTask) == 0)
                throw new InvalidOperationException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            App.Activity.Start(intent);
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    [Flags]
    public enum ActivityFlags { ExcludeFromRecents = 0x00800000, NewTask = 0x10000000, NoHistory = 0x40000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent() { }
        public Intent(string action) { Action = action; }
        /// <summary>
        /// The context is ignored here, while Android takes the component's package from it.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }

        /// <summary>The activity class the intent names; null for an implicit intent.</summary>
        public Type Component { get; }
        public string Action { get; private set; }
        public Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public List<string> Categories { get; } = new List<string>();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetData(Net.Uri data) { Data = data; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureCameraFlash = "android.hardware.camera.flash";

        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>The hardware of the stand-in phone: Bluetooth LE and a camera with a flash.</summary>
        static readonly HashSet<string> features = new HashSet<string>
        {
            "android.hardware.bluetooth", "android.hardware.bluetooth_le", "android.hardware.camera", FeatureCameraFlash
        };

        /// <summary>
        /// The features come from a fixed set, not from the device's hardware as on Android.
        /// </summary>
        public bool HasSystemFeature(string name) => features.Contains(name);
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public Configuration Configuration { get; } = new Configuration();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
    }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>The user's font size setting (1 = default).</summary>
        public float FontScale { get; set; } = 1f;
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>The stand-in phone's screen: 1080x2340 pixels at 420 dpi.</summary>
        public float Density { get; } = 2.625f;
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 2340;
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        /// <summary>
        /// Nothing is parsed, and the string is only kept for ToString, unlike Android's Uri, which
        /// exposes the scheme, host and path.
        /// </summary>
        public static Uri Parse(string uriString) => new StringUri(uriString);

        sealed class StringUri : Uri
        {
            readonly string value;
            public StringUri(string value) { this.value = value; }
            public override string ToString() => value;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}
