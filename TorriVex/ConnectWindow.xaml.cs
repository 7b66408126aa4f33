using System.Windows;
using Microsoft.SmartDevice.Connectivity;
using TorriVex.ViewsModel;

namespace TorriVex
{
    /// <summary>
    /// ConnectWindow.xaml 的交互逻辑: lists the phones, connects the chosen one as UnityHandler.device.
    /// </summary>
    public partial class ConnectWindow : Window
    {
        private readonly object owner;
        private readonly DeviceViewModel vm = new DeviceViewModel();

        /// <param name="owner">The page that opened the window; a DeviceInfo page reloads its details once connected.</param>
        public ConnectWindow(object owner)
        {
            this.InitializeComponent();
            this.owner = owner;
            this.vm.LoadDeviceData();
            this.DataContext = this.vm;
        }

        private void btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            var item = this.list_devices.SelectedItem as Devices;
            if (item == null)
            {
                this.txt_error.Text = "请选择设备";
                return;
            }

            try
            {
                UnityHandler.device = item.Device.Connect();
            }
            catch (SmartDeviceException ex)
            {
                this.txt_error.Text = ex.Message;
                return;
            }

            var deviceInfo = this.owner as DeviceInfo;
            if (deviceInfo != null)
            {
                deviceInfo.LoadInfo();
            }
            this.Close();
        }
    }
}
