#region

using System;
using System.Collections.Generic;
using System.Text;
using _123Helpers;

#endregion

namespace _zenteRo
{
	/// <summary>
	/// The abstract class from which bluetooth
	/// and serial connections are derived.
	/// </summary>
	public abstract class DeviceConnection : BaseObject
	{
		/// <summary>
		/// A UTF-8 encoder, shared by every connection subclass.
		/// </summary>
		protected static readonly UTF8Encoding _utf8Encoding = new UTF8Encoding();

		private EConnectionState _state;

		public abstract void StartDiscovering();

		public abstract void StopDiscovering();

		public abstract void Reset();

		private bool _isDiscovering;

		#region Constructor

		/// <summary>
		/// Abstract class constructor
		/// </summary>
		protected DeviceConnection()
		{
			// Devices starts empty, never null, so DeviceListed can iterate it straight after
			// construction.
			Devices = new List<Device>();
			DoUpdateDevices = true;
			// Setting State after _state holds its default value Unsupported means the constructor
			// raises one State change notification, to PoweredOff.
			State = EConnectionState.PoweredOff;
		}

		#endregion

		#region Properties

		public EConnectionState State
		{
			get { return _state; }
			set
			{
				// Only a real change of state raises PropertyChanged, so repeated sets are silent.
				if (_state == value)
				{
					return;
				}
				_state = value;
				RaisePropertyChanged("State");
			}
		}

		/// <summary>
		/// Returns a list of devices
		/// </summary>
		public List<Device> Devices { get; set; }

		/// <summary>
		/// Returns true if device list can be updated
		/// </summary>
		public bool DoUpdateDevices { get; set; }

		/// <summary>
		/// Gets/sets a system generated device - may be removed later.
		/// </summary>
		public Device ConnectedDevice { get; set; }

		/// <summary>
		/// Gets/sets if the manager is currently in searching mode
		/// </summary>
		public bool IsDiscovering
		{
			get { return _isDiscovering; }
			set
			{
				// Setting the same discovery flag again raises no notification.
				if (_isDiscovering == value)
				{
					return;
				}
				_isDiscovering = value;
				RaisePropertyChanged("IsDiscovering");
			}
		}

		/// <summary>
		/// Gets/sets if the current device is a Master or slave
		/// </summary>
		public virtual bool IsMaster { get; set; }

		/// <summary>
		/// Gets/sets if a master will also send a slave request for stat information
		/// </summary>
		public virtual bool SimulateDeviceInterference { get; set; }

		/// <summary>
		/// If true, controls DTR and RTS
		/// </summary>
		public virtual bool HardwareControl { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Will connect with a discovered device
		/// </summary>
		/// <param name="device"></param>
		/// <param name="baudRate"></param>
		/// <param name="latency"></param>
		/// <param name="startReading"></param>
		public virtual void Connect(Device device, int baudRate, byte latency, bool startReading)
		{
		}

		/// <summary>
		/// Will disconnect with a connected device
		/// </summary>
		/// <param name="device"></param>
		public virtual void Disconnect(Device device)
		{
		}

		public virtual void CyclePort(Device pDevice)
		{
		}

		public virtual void Purge()
		{
		}

		/// <summary>
		/// Writes a string to the port
		/// </summary>
		/// <param name="pData"></param>
		/// <param name="filterResponse"></param>
		/// <returns></returns>
		public virtual bool Write(string pData, bool filterResponse)
		{
			return true;
		}

		public virtual bool WriteMultiChar(string pData, int pWaitMillis)
		{
			return true;
		}

		public virtual bool WriteMultiChar(string pData)
		{
			return true;
		}

		/// <summary>
		/// Writes a string to the port
		/// </summary>
		/// <param name="pData"></param>
		/// <returns></returns>
		public virtual bool Write(string pData)
		{
			return true;
		}

		/// <summary>
		/// Serial numbers are matched exactly and case-sensitively; a null serial number matches a
		/// listed device whose serial number is also null. On an empty list this returns false.
		/// </summary>
		protected bool DeviceListed(string pSerialNumber)
		{
			foreach (Device device in Devices)
			{
				if (device.SerialNumber == pSerialNumber)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Events

		/// <summary>
		/// Delegate for when data is received on a port
		/// </summary>
		/// <param name="data"></param>
		public delegate void CharacterReceived(string data);

		/// <summary>
		/// Triggered every time a character is received
		/// </summary>
		public event CharacterReceived CharacterReceivedEvent;

		/// <summary>
		/// Delegate when a new device is connected for rx/tx
		/// </summary>
		/// <param name="device"></param>
		public delegate void DeviceConnected(Device device);

		/// <summary>
		/// Triggered when a new device is connected for rx/tx
		/// </summary>
		public event DeviceConnected DeviceConnectedEvent;

		/// <summary>
		/// Delegate when a device is disconnected
		/// </summary>
		/// <param name="device"></param>
		public delegate void DeviceDisconnected(Device device);

		/// <summary>
		/// Event triggered when a device is disconnected
		/// </summary>
		public event DeviceDisconnected DeviceDisconnectedEvent;

		/// <summary>
		/// Delegate when a new device is discovered and is listed in the manager
		/// </summary>
		/// <param name="device"></param>
		public delegate void DeviceDiscovered(Device device);

		/// <summary>
		/// Triggered every time a new device is discovered and is listed in the manager
		/// </summary>
		public event DeviceDiscovered DeviceDiscoveredEvent;

		/// <summary>
		/// Delegate called when a device is physically unplugged
		/// </summary>
		/// <param name="device"></param>
		public delegate void DeviceUnplugged(Device device);

		/// <summary>
		/// Triggered when a device is physically unplugged
		/// </summary>
		public event DeviceUnplugged DeviceUnpluggedEvent;

		/// <summary>
		/// Delegate called when a device has an error
		/// </summary>
		/// <param name="device"></param>
		/// <param name="message"></param>
		public delegate void DeviceError(Device device, string message);

		/// <summary>
		/// Triggered when a device has an error
		/// </summary>
		public event DeviceError DeviceErrorEvent;

		/// <summary>
		/// Delegate for IO errors
		/// </summary>
		/// <param name="device"></param>
		public delegate void DeviceIOError(Device device);

		/// <summary>
		/// Triggered when there's an IO error
		/// </summary>
		public event DeviceIOError DeviceIOErrorEvent;

		/// <summary>
		/// Delegate for debug messages
		/// </summary>
		/// <param name="message"></param>
		public delegate void DebugMessage(string message);

		/// <summary>
		/// Triggered when a debug message needs to be sent
		/// </summary>
		public event DebugMessage DebugMessageEvent;

		/// <summary>
		/// Device is ready to receive data
		/// </summary>
		public delegate void ReadyToReceiveData(Device device);

		/// <summary>
		/// Triggered when the device is ready to receive data
		/// </summary>
		public event ReadyToReceiveData ReadyToReceiveDataEvent;

		protected void InvokeCharacterReceivedEvent(string data)
		{
			// The handler is copied to a local first so a subscriber removed on another thread
			// between the null check and the call cannot cause a null reference.
			CharacterReceived handler = CharacterReceivedEvent;
			if (handler != null)
			{
				handler(data);
			}
		}

		protected void InvokeDeviceConnectedEvent(Device device)
		{
			DeviceConnected handler = DeviceConnectedEvent;
			if (handler != null)
			{
				handler(device);
			}
		}

		protected void InvokeDeviceDisconnectedEvent(Device device)
		{
			DeviceDisconnected handler = DeviceDisconnectedEvent;
			if (handler != null)
			{
				handler(device);
			}
		}

		protected void InvokeDeviceDiscoveredEvent(Device device)
		{
			DeviceDiscovered handler = DeviceDiscoveredEvent;
			if (handler != null)
			{
				handler(device);
			}
		}

		protected void InvokeDeviceUnpluggedEvent(Device device)
		{
			DeviceUnplugged handler = DeviceUnpluggedEvent;
			if (handler != null)
			{
				handler(device);
			}
		}

		/// <summary>
		/// Raised only if someone subscribed; with no handlers the error is dropped silently.
		/// </summary>
		protected void InvokeDeviceErrorEvent(Device device, string message)
		{
			DeviceError handler = DeviceErrorEvent;
			if (handler != null)
			{
				handler(device, message);
			}
		}

		protected void InvokeDebugMessageEvent(string message)
		{
			DebugMessage handler = DebugMessageEvent;
			if (handler != null)
			{
				handler(message);
			}
		}

		protected void InvokeDeviceIOErrorEvent(Device device)
		{
			DeviceIOError handler = DeviceIOErrorEvent;
			if (handler != null)
			{
				handler(device);
			}
		}

		protected void InvokeReadyToReceiveDataEvent(Device device)
		{
			ReadyToReceiveData handler = ReadyToReceiveDataEvent;
			if (handler != null)
			{
				handler(device);
			}
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Builds the result by string concatenation, so cost grows with the square of the input
		/// length. For example "A\aB" gives "AB".
		/// </summary>
		protected static string ParseData(IEnumerable<char> pData)
		{
			string tempString = "";
			foreach (char c in pData)
			{
				tempString += ReadCharacter(c);
			}
			return tempString;
		}

		protected static string ParseData(String pData)
		{
			string tempString = "";
			foreach (char c in pData)
			{
				tempString += ReadCharacter(c);
			}
			return tempString;
		}

		/// <summary>
		/// Character code 7 is dropped and every other character is passed through unchanged, so
		/// ParseData strips these from received text.
		/// </summary>
		internal static string ReadCharacter(char pChar)
		{
			return pChar == 7 ? "" : pChar.ToString();
		}

		#endregion
	}
}
