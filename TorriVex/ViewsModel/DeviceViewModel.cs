/*
 * Fills an observable list of display entries from the connectable devices that UnityHandler's
 * platform reports. LoadDeviceData is the one entry point: it creates the handler on first use,
 * clears the list and adds one entry per device, so each call replaces earlier results.
 */
using Microsoft.SmartDevice.MultiTargeting.Connectivity;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace TorriVex.ViewsModel
{
	public class DeviceViewModel : INotifyPropertyChanged
	{
		private UnityHandler unityHandler;

		public DeviceViewModel()
		{
			this.DeviceItems = new ObservableCollection<Devices>();
		}

		public ObservableCollection<Devices> DeviceItems { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		public void LoadDeviceData()
		{
			// When this check returns false, nothing is loaded and the current list is left as it
			// was.
			if (!rEudD4C2Qwsey2XpBT.lSwTqmoOaBbSfFVum2.TycYn2QW7i(168))
			{
				return;
			}
			if (this.unityHandler == null)
			{
				this.unityHandler = new UnityHandler();
			}
			// Clearing before the loop keeps repeated calls from adding duplicate entries.
			this.DeviceItems.Clear();
			foreach (ConnectableDevice connectableDevice in this.unityHandler.platform.GetConnectableDevices(false))
			{
				// Names are tested in order, so a name that contains both substrings takes this
				// branch and gets a fixed display name instead of its own.
				if (connectableDevice.Name.Contains(rEudD4C2Qwsey2XpBT.lSwTqmoOaBbSfFVum2.nt9YDiImcp(10168)))
				{
					this.DeviceItems.Add(new Devices
					{
						Name = rEudD4C2Qwsey2XpBT.lSwTqmoOaBbSfFVum2.nt9YDiImcp(10184),
						Device = connectableDevice
					});
				}
				else if (connectableDevice.Name.Contains(rEudD4C2Qwsey2XpBT.lSwTqmoOaBbSfFVum2.nt9YDiImcp(10214)))
				{
					this.DeviceItems.Add(new Devices
					{
						Name = connectableDevice.Name.Replace(rEudD4C2Qwsey2XpBT.lSwTqmoOaBbSfFVum2.nt9YDiImcp(10234), rEudD4C2Qwsey2XpBT.lSwTqmoOaBbSfFVum2.nt9YDiImcp(10254)),
						Device = connectableDevice
					});
				}
				else
				{
					this.DeviceItems.Add(new Devices
					{
						Name = connectableDevice.Name,
						Device = connectableDevice
					});
				}
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
			if (propertyChangedEventHandler != null)
			{
				propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
