using Microsoft.SmartDevice.Connectivity;
using Microsoft.SmartDevice.Connectivity.Wrapper;

namespace TorriVex.Utils
{
    /// <summary>
    /// WP8 twin of UtilsWP7's lookup: the store interface has no DeleteFile, so the SDK's own store
    /// object is taken out of the wrapper's private field, by UtilsWP7's own lookup.
    /// </summary>
    public class UtilsWP8
    {
        public static RemoteIsolatedStorageFile GetRemoteIsolatedStorageFile(RemoteIsolatedStorageFileObject wrapper)
        {
            return BravaToHelperToolUtils.utils.UtilsWP7.GetRemoteIsolatedStorepFile(wrapper);
        }
    }
}
