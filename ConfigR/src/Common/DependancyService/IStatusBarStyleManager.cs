/*
 * Platform hooks that switch the status bar between light and dark themes and show or hide it.
 */
namespace ConfigR.Common.DependancyService
{
    public interface IStatusBarStyleManager
    { 

        void SetLightTheme();

        void SetDarkTheme();

        void ShowStatusBar();

        void HideStatusBar();
    }
}
