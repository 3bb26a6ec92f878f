using Prism;
using Prism.Ioc;

namespace ConfigR.Droid
{
    /// <summary>
    /// Android's part of the container: the platform services are found through DependencyService,
    /// so nothing is registered here.
    /// </summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
