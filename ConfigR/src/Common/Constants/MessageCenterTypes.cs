/*
 * A message name plus a payload class that says whether to show the environment overlay.
 */
namespace ConfigR.Common.Constants
{
    public static class MessageCenterTypes
    {
        public static string ShowHideEnvironment = "ShowHideEnvironmentMessage";
    }

    public class ShowHideEnvironmentMessage
    {
        public bool ShowEnvironmentOverlay { get; set; }
    }
}
