using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;

namespace ConfigR.Common.Helpers
{
    /// <summary>
    /// Reads and writes objects in the app's local machine cache (the same BlobCache.LocalMachine
    /// entries the view models use directly).
    /// </summary>
    public static class AkavacheHelper
    {
        /// <summary>
        /// Throws KeyNotFoundException when nothing is stored under the key.
        /// </summary>
        public static async Task<T> GetValueFromAkavacheBlobWithKey<T>(string key)
        {
            return await BlobCache.LocalMachine.GetObject<T>(key);
        }

        public static async Task UpdateBlobForKey<T>(string key, T value)
        {
            await BlobCache.LocalMachine.InsertObject(key, value);
        }
    }
}
