// Stand-in for Xamarin.CommunityToolkit: the app imports these namespaces and uses no type from them, so
// each holds one internal placeholder.
namespace Xamarin.CommunityToolkit.Helpers
{
    internal static class Placeholder
    {
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class Placeholder
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    internal static class Placeholder
    {
    }
}
