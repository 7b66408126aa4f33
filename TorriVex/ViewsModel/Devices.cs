/*
 * Pairs a display name with a connectable device and raises PropertyChanged when either one is set
 * to a different value.
 */
using Microsoft.SmartDevice.MultiTargeting.Connectivity;
using System.ComponentModel;
namespace TorriVex.ViewsModel
{
	public class Devices : INotifyPropertyChanged
	{
		private string name;

		private ConnectableDevice device;

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				// Strings compare by value, so assigning an equal string raises no notification.
				if (value != this.name)
				{
					this.name = value;
					this.OnPropertyChanged(rEudD4C2Qwsey2XpBT.lSwTqmoOaBbSfFVum2.nt9YDiImcp(10140));
				}
			}
		}

		public ConnectableDevice Device
		{
			get
			{
				return this.device;
			}
			set
			{
				// The device is compared by reference, so a notification fires only for a
				// different object, even if it describes the same device.
				if (!object.ReferenceEquals(value, this.device))
				{
					this.device = value;
					this.OnPropertyChanged(rEudD4C2Qwsey2XpBT.lSwTqmoOaBbSfFVum2.nt9YDiImcp(10152));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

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
