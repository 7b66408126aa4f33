using System.Reflection;
using Microsoft.SmartDevice.Connectivity;
using Microsoft.SmartDevice.Connectivity.Wrapper;

namespace TorriVex.Utils
{
    /// <summary>
    /// WP8 twin of UtilsWP7's lookup: the store interface has no DeleteFile, so the SDK's own store
    /// object is taken out of the wrapper's private field.
    /// </summary>
    public class UtilsWP8
    {
        public static RemoteIsolatedStorageFile GetRemoteIsolatedStorageFile(RemoteIsolatedStorageFileObject wrapper)
        {
            FieldInfo info = typeof(RemoteIsolatedStorageFileObject).GetField("_remoteIsolatedStorageFile", BindingFlags.NonPublic | BindingFlags.Instance);

            // Gives null when the field is missing or holds something else.
            return null != info ? info.GetValue(wrapper) as RemoteIsolatedStorageFile : null;
        }
    }
}
