// Lets the Android stand-ins (Forms platform, host) reach the activity stack, dialogs and main looper.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Xamarin.Forms.Platform.Android")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AndroidHost")]
