using System.ComponentModel;

namespace TorriVex.ViewsModel
{
    /// <summary>
    /// The connected phone's details shown in grid_PhoneInfo. The same object is refilled on each
    /// load, so every field tells the bound grid of its change.
    /// </summary>
    public class DeviceInfo : INotifyPropertyChanged
    {
        private string deviceName, model, oem, version, coreType, os;
        private double availPhys, totalPhys;
        private int coreNum;

        public event PropertyChangedEventHandler PropertyChanged;

        public string DeviceName { get { return this.deviceName; } set { this.deviceName = value; this.OnPropertyChanged("DeviceName"); } }
        public string Model { get { return this.model; } set { this.model = value; this.OnPropertyChanged("Model"); } }
        public string OEM { get { return this.oem; } set { this.oem = value; this.OnPropertyChanged("OEM"); } }

        /// <summary>MB.</summary>
        public double AvailPhys { get { return this.availPhys; } set { this.availPhys = value; this.OnPropertyChanged("AvailPhys"); } }

        /// <summary>MB.</summary>
        public double TotalPhys { get { return this.totalPhys; } set { this.totalPhys = value; this.OnPropertyChanged("TotalPhys"); } }

        public string Version { get { return this.version; } set { this.version = value; this.OnPropertyChanged("Version"); } }
        public string CoreType { get { return this.coreType; } set { this.coreType = value; this.OnPropertyChanged("CoreType"); } }
        public int CoreNum { get { return this.coreNum; } set { this.coreNum = value; this.OnPropertyChanged("CoreNum"); } }
        public string OS { get { return this.os; } set { this.os = value; this.OnPropertyChanged("OS"); } }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
