// Stand-in for Android's launcher and process start: prepares the main looper, reads the app's
// manifest, preloads the app's assemblies (as Xamarin.Android does, so their [assembly: Dependency]
// and [ExportRenderer] attributes are found), creates the head's MainLauncher activity (found by its [Activity] attribute), starts it and
// runs the main loop until the app's last activity is gone or the user quits.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;

static class Program
{
    static int Main()
    {
        Looper.PrepareMainLooper();
        var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
        Application.Package = (string)manifest.Root.Attribute("package");
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
        {
            try { Assembly.Load(Path.GetFileNameWithoutExtension(file)); }
            catch (Exception) { }
        }
        var launcher = Assembly.Load("ConfigR.Droid").GetTypes()
            .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        new Handler(Looper.MainLooper).Post(() => Activity.Launch(new Intent(Application.Context, launcher)));
        Looper.Loop();
        Console.Out.Flush();
        Environment.Exit(0);
        return 0;
    }
}
