// Stand-in for Syncfusion.Licensing: it keeps the keys it is given and accepts none of them.
using System;
using System.Collections.Generic;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static readonly List<string> RegisteredKeys = new List<string>();

        public static void RegisterLicense(string licenseKey)
        {
            lock (RegisteredKeys)
                RegisteredKeys.Add(licenseKey);
            Console.Error.WriteLine("[Syncfusion] licence key not valid; no key is accepted by this build");
        }
    }
}
