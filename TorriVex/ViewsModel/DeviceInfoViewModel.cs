/*
 * Fills a DeviceInfo object with details of a connected device. Memory, version and processor data
 * come from the ISystemInfo that UnityHandler.device returns. Name, model and maker come from a
 * management query, and each entry that passes the filters overwrites the default values. An OS
 * label is then chosen by comparing the device version against two fixed thresholds. The
 * constructor builds the searcher and an empty DeviceInfo, which stays unfilled until
 * LoadDeviceInfoData is called.
 */
using System.Management;
using Microsoft.SmartDevice.Connectivity;
using Microsoft.SmartDevice.Connectivity.Interface;
using rEudD4C2Qwsey2XpBT;
using System;
using System.ComponentModel;

namespace TorriVex.ViewsModel
{
    public class DeviceInfoViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// This field and the next are bounds that LoadDeviceInfoData uses to pick among three OS
        /// labels.
        /// </summary>
        private static Version _newerOsVersion;
        private static Version _olderOsVersion;
        private ManagementObjectSearcher _searchProcessor;
        public event PropertyChangedEventHandler PropertyChanged;

        static DeviceInfoViewModel()
        {
            _newerOsVersion = new Version(8, 0, 9903);
            _olderOsVersion = new Version(7, 10, 8858);
        }

        public DeviceInfoViewModel()
        {
            // The searcher is kept for the view model's lifetime, and each Get call in
            // LoadDeviceInfoData runs the query again.
            this._searchProcessor = new ManagementObjectSearcher(lSwTqmoOaBbSfFVum2.nt9YDiImcp(9768));
            this.deviceInfo = new DeviceInfo();
        }

        private void PropertyHaveChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed after the null check
            // cannot cause a null invocation.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private DeviceInfo _deviceInfo;
        public DeviceInfo deviceInfo
        {
            get { return _deviceInfo; }
            set { _deviceInfo = value; }
        }

        public void LoadDeviceInfoData()
        {
            ISystemInfo systemInfo = UnityHandler.device.GetSystemInfo();
            string version = string.Format(lSwTqmoOaBbSfFVum2.nt9YDiImcp(9830), systemInfo.OSMajor, systemInfo.OSMinor,
                systemInfo.OSBuildNo);
            // These defaults survive only if no queried entry gets past both filters below.
            string deviceName = lSwTqmoOaBbSfFVum2.nt9YDiImcp(9856);
            string model = lSwTqmoOaBbSfFVum2.nt9YDiImcp(9886);
            string oem = lSwTqmoOaBbSfFVum2.nt9YDiImcp(9914);

            var results = this._searchProcessor.Get();
            var enumerator = results.GetEnumerator();
            try
            {
                // Every entry that gets past the filters overwrites the three values, so the last
                // such entry wins.
                while (enumerator.MoveNext())
                {
                    var managementObject = (ManagementObject)enumerator.Current;
                    // The entry is skipped only when both properties differ from their expected
                    // values, so a match on either one is enough to keep it.
                    if (Convert.ToString(managementObject[lSwTqmoOaBbSfFVum2.nt9YDiImcp(9936)]) !=
                        lSwTqmoOaBbSfFVum2.nt9YDiImcp(9954) &&
                        Convert.ToString(managementObject[lSwTqmoOaBbSfFVum2.nt9YDiImcp(9970)]) !=
                        lSwTqmoOaBbSfFVum2.nt9YDiImcp(9988))
                    {
                        continue;
                    }
                    // A second filter drops entries whose property contains the given text.
                    if (managementObject[lSwTqmoOaBbSfFVum2.nt9YDiImcp(10012)].ToString().Contains(
                            lSwTqmoOaBbSfFVum2.nt9YDiImcp(10024)))
                        continue;
                    deviceName = managementObject[lSwTqmoOaBbSfFVum2.nt9YDiImcp(10032)].ToString();
                    model = managementObject[lSwTqmoOaBbSfFVum2.nt9YDiImcp(10044)].ToString();
                    oem = managementObject[lSwTqmoOaBbSfFVum2.nt9YDiImcp(10070)].ToString();
                }
            }
            finally
            {
                // Disposing the enumerator and the result collection in finally releases the
                // management query resources even when reading a property throws.
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
                results.Dispose();
            }

            deviceInfo.DeviceName = deviceName;
            deviceInfo.Model = model;
            deviceInfo.OEM = oem;
            // Dividing twice by 1024 and rounding to two places turns 2147483648 into 2048.
            deviceInfo.AvailPhys = Math.Round((double) systemInfo.AvailPhys/1024/1024, 2);
            deviceInfo.TotalPhys = Math.Round((double) systemInfo.TotalPhys/1024/1024, 2);
            deviceInfo.Version = version;
            deviceInfo.CoreType = systemInfo.ProcessorArchitecture;
            deviceInfo.CoreNum = systemInfo.NumberOfProcessors;

            var osVersion = new Version(systemInfo.OSMajor, systemInfo.OSMinor, systemInfo.OSBuildNo);
            // Version compares component by component, so 7.10.8107 gets the first label,
            // 7.10.8858 through 8.0.9902 gets the second, and 8.0.9903 or later gets the third.
            if (osVersion < _olderOsVersion)
            {
                deviceInfo.OS = lSwTqmoOaBbSfFVum2.nt9YDiImcp(10126);
            }
            else if (osVersion < _newerOsVersion)
            {
                deviceInfo.OS = lSwTqmoOaBbSfFVum2.nt9YDiImcp(10112);
            }
            else
            {
                deviceInfo.OS = lSwTqmoOaBbSfFVum2.nt9YDiImcp(10098);
            }
        }
    }
}
