// Stand-in for the phone SDK's device discovery (Microsoft.SmartDevice.MultiTargeting.Connectivity),
// which no registry serves. The phones are folders: one sub-folder per device under the folder named
// by the SMARTDEVICE_PHONE_DIR environment variable, by default "Phones" beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SmartDevice.Connectivity;
using Microsoft.SmartDevice.Connectivity.Interface;
using Microsoft.SmartDevice.Connectivity.Wrapper;

namespace Microsoft.SmartDevice.MultiTargeting.Connectivity
{
    public class MultiTargetingConnectivity
    {
        public MultiTargetingConnectivity(int lcid)
        {
        }

        public List<ConnectableDevice> GetConnectableDevices(bool filterNonConnectable)
        {
            string root = Environment.GetEnvironmentVariable("SMARTDEVICE_PHONE_DIR");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Phones");
            var devices = new List<ConnectableDevice>();
            if (Directory.Exists(root))
            {
                foreach (string folder in Directory.GetDirectories(root))
                    devices.Add(new ConnectableDevice(folder));
            }
            return devices;
        }
    }

    public class ConnectableDevice
    {
        private readonly string folder;

        internal ConnectableDevice(string folder)
        {
            this.folder = folder;
        }

        public string Name
        {
            get { return Path.GetFileName(this.folder); }
        }

        public IDevice Connect()
        {
            if (!Directory.Exists(this.folder))
                throw new SmartDeviceException("Device not found: " + this.Name);
            return new DeviceObject(this.folder);
        }
    }
}
