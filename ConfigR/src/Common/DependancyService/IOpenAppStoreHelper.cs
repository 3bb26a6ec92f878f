/*
 * Platform hook that launches the app store asynchronously and returns a success flag.
 */
using System.Threading.Tasks;

namespace ConfigR.Common.DependancyService
{
    public interface IOpenAppStoreHelper
    {
        Task<bool> Launch();
    }
}
