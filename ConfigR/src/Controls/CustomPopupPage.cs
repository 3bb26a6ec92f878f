/*
 * Subclasses the Rg.Plugins.Popup PopupPage without adding or overriding any members.
 */
using Rg.Plugins.Popup.Pages;

namespace ConfigR.Controls
{
    public class CustomPopupPage : PopupPage
    {
    }
}
