/*
 * Abstracts opening the app settings so each platform can supply its own implementation.
 */
namespace ConfigR.Common.DependancyService
{
    public interface IAppSettings
    {
        void OpenAppSettings();
    }
}
