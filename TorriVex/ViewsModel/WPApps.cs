using System;
using System.Windows.Media.Imaging;
using Microsoft.SmartDevice.Connectivity.Interface;

namespace TorriVex.ViewsModel
{
    /// <summary>
    /// One app installed on the phone: its product id, the SDK's app object and what its manifest
    /// and tile icon tell (filled in before the item is listed).
    /// </summary>
    public class WPApps
    {
        public Guid Guid { get; set; }

        public IRemoteApplication WPapp { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public BitmapImage Icon { get; set; }
    }
}
