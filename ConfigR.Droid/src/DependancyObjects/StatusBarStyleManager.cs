using ConfigR.Common.DependancyService;
namespace ConfigR.Droid.DependancyObjects
{
    /// <summary>
    /// class describes  the Android status bar style manager .
    /// </summary>
    public class StatusBarStyleManager : IStatusBarStyleManager
    {
        /// <summary>
        /// All four members do nothing on Android, so calls to them have no effect here.
        /// </summary>
        public void SetDarkTheme()
        {
        }

        public void SetLightTheme()
        {
        }
        public void HideStatusBar()
        {
        }
        public void ShowStatusBar()
        {
        }
    }
}
