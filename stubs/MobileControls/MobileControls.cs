// Stand-in for the MobileControls entry point (MobileControls.MobileControls): keeps the application, its
// navigation service and the label styles the library's dialogs use, and registers the dialog pages.
// Also declares the MobileControls namespaces the app imports but takes no type from.
using Prism.Navigation;
using Xamarin.Forms;

namespace MobileControls
{
    public static class MobileControls
    {
        public static Application Application { get; private set; }
        public static INavigationService NavigationService { get; private set; }
        public static Style CommonDialogButtonsStyle { get; private set; }
        public static Style CommonDialogTitleStyle { get; private set; }
        public static Style CommonDialogContentStyle { get; private set; }
        public static Style ContextDialogButtonsStyle { get; private set; }

        /// <summary>
        /// The dialogs close themselves through <paramref name="navigationService"/>; they are navigated to as
        /// "CommonDialog" and "CommonContextDialog".
        /// </summary>
        public static void Init(Application app, INavigationService navigationService)
        {
            Application = app;
            NavigationService = navigationService;
            PageNavigationRegistry.Register("CommonDialog", typeof(global::MobileControls.Models.CommonDialog), null);
            PageNavigationRegistry.Register("CommonContextDialog", typeof(global::MobileControls.Models.CommonContextDialog), null);
        }

        public static void SetCommonDialogButtonsStyle(Style style) => CommonDialogButtonsStyle = style;
        public static void SetCommonDialogTitleStyle(Style style) => CommonDialogTitleStyle = style;
        public static void SetCommonDialogContentStyle(Style style) => CommonDialogContentStyle = style;
        public static void SetContextDialogButtonsStyle(Style style) => ContextDialogButtonsStyle = style;
    }
}

namespace MobileControls.Common.Base { public static class NamespaceMarker { } }
namespace MobileControls.Common.Constants { public static class NamespaceMarker { } }
namespace MobileControls.Common.ExceptionHelper { public static class NamespaceMarker { } }
namespace MobileControls.Common.Extensions { public static class NamespaceMarker { } }
namespace MobileControls.Common.Helpers { public static class NamespaceMarker { } }
namespace MobileControls.Common.Utils.Authentication { public static class NamespaceMarker { } }
namespace MobileControls.Common.Utils.Data { public static class NamespaceMarker { } }
namespace MobileControls.Extensions { public static class NamespaceMarker { } }
namespace MobileControls.Helpers { public static class NamespaceMarker { } }
namespace MobileControls.Model { public static class NamespaceMarker { } }
namespace MobileControls.Model.Network { public static class NamespaceMarker { } }
namespace MobileControls.Models.ContentModels { public static class NamespaceMarker { } }
namespace MobileControls.Utils { public static class NamespaceMarker { } }
namespace Mobile.Controls { public static class NamespaceMarker { } }
