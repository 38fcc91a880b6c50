#region

using _123Helpers;

#endregion

namespace _zenteRo
{
	/// <summary>
	/// The class that stores the details of a set up port
	/// Helps to maintain the connection status and module type/serial number
	/// once connected.
	/// </summary>
	public class Device : BaseObject
	{
		private string description;
		private string serialNumber;
		private bool isConnected;

		/// <summary>
		/// Constructor that sets the device type
		/// </summary>
		/// <param name="connection"></param>
		public Device(DeviceConnection connection)
		{
			// The connection is stored as given and may be null; nothing here checks it.
			Connection = connection;
		}

		/// <summary>
		/// Gets/Sets the location id (unique for each port)
		/// </summary>
		public int LocationId { get; set; }

		/// <summary>
		/// Gets/Sets the type such as F30, F40, etc (String representation)
		/// </summary>
		public string Type { get; set; }

		/// <summary>
		/// Gets/Sets the description
		/// </summary>
		public string Description
		{
			get { return description; }
			set
			{
				// Equal values return early so an unchanged description raises no PropertyChanged
				// event.
				if (description == value)
				{
					return;
				}
				description = value;
				RaisePropertyChanged("Description");
			}
		}

		/// <summary>
		/// Gets/sets the serial number
		/// </summary>
		public string SerialNumber
		{
			get { return serialNumber; }
			set
			{
				// Reassigning the same serial number is a no-op and raises no notification.
				if (serialNumber == value)
				{
					return;
				}
				serialNumber = value;
				RaisePropertyChanged("SerialNumber");
			}
		}

		/// <summary>
		/// Gets/sets the COM port
		/// </summary>
		public string ComPort { get; set; }

		/// <summary>
		/// Returns true if device is connected
		/// </summary>
		public bool IsConnected
		{
			get { return isConnected; }
			set
			{
				// Only a real change of connection state notifies listeners, so bindings see each
				// connect or disconnect once.
				if (isConnected == value)
				{
					return;
				}
				isConnected = value;
				RaisePropertyChanged("IsConnected");
			}
		}

		public DeviceSource Source { get; set; }

		/// <summary>
		/// Returns the connection (may be a derived DeviceConnection)
		/// </summary>
		public DeviceConnection Connection { get; set; }
	}
}
