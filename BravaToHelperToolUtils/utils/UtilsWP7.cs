using System.Net.Sockets;


using Microsoft.SmartDevice.Connectivity;
using Microsoft.SmartDevice.Connectivity.Wrapper;
using Microsoft.SmartDevice.Connectivity.Interface;
using System.Reflection;

namespace BravaToHelperToolUtils.utils
{
    public class UtilsWP7
    {
        public static void DeleteFile(IRemoteIsolatedStorageFile remoteIsoStoreFileWrapperObj, string path)
        {

            //  check to see if this is the object that is mine
            //  then get field info by reflection
            // then get the object out of the field
            // then delete the file

            RemoteIsolatedStorageFile remoteIsoStoreFile = null;
            RemoteIsolatedStorageFileObject wrapper = null;

            // Gives null for any IRemoteIsolatedStorageFile that is not a
            // RemoteIsolatedStorageFileObject.
            wrapper = remoteIsoStoreFileWrapperObj as RemoteIsolatedStorageFileObject;
            remoteIsoStoreFile = GetRemoteIsolatedStorepFile(wrapper);

            // When no handle is found, the method returns without deleting or reporting anything.
            if (null != remoteIsoStoreFile)
            {
                remoteIsoStoreFile.DeleteFile(path);
            }

        }

        public static RemoteIsolatedStorageFile GetRemoteIsolatedStorepFile(object wrapperObj)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            // The private field is looked up by name, so if the wrapper type has no such field,
            // or there is no wrapper, this returns null and no file is deleted.
            FieldInfo info = typeof(RemoteIsolatedStorageFileObject).GetField("_remoteIsolatedStorageFile", flags);

            if (null != info && null != wrapperObj)
            {
                // Gives null when the field holds something other than a
                // RemoteIsolatedStorageFile.
                return (info.GetValue(wrapperObj)) as RemoteIsolatedStorageFile;
            }

            return null;
        }
    }
}
