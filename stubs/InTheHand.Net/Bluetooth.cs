// Stand-in for the Bluetooth stack that 123BluetoothConnection calls, in the shape of 32feet.NET
// (InTheHand.Net) with only the members the connection uses. The radio and the remote units are
// hardware: here they live in memory. A test puts a RemoteUnit in range, plays the far end of its
// serial link (Written, Send), makes it open a link towards this side, and drops links.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace InTheHand.Net
{
	public class BluetoothAddress
	{
		private readonly ulong _value;

		public BluetoothAddress(ulong value)
		{
			_value = value;
		}

		public static BluetoothAddress Parse(string address)
		{
			return new BluetoothAddress(ulong.Parse(address.Replace(":", ""), NumberStyles.HexNumber));
		}

		public override string ToString()
		{
			return _value.ToString("X12");
		}

		public override bool Equals(object obj)
		{
			var other = obj as BluetoothAddress;
			return other != null && other._value == _value;
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}
	}

	public class BluetoothEndPoint
	{
		public BluetoothEndPoint(BluetoothAddress address, Guid service)
		{
			Address = address;
			Service = service;
		}

		public BluetoothAddress Address { get; private set; }
		public Guid Service { get; private set; }
	}
}

namespace InTheHand.Net.Bluetooth
{
	public static class BluetoothService
	{
		/// <summary>
		/// The Serial Port Profile.
		/// </summary>
		public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
	}

	/// <summary>
	/// A unit that may be in range of this machine's radio, and the far end of its serial link.
	/// </summary>
	public class RemoteUnit
	{
		internal static readonly List<RemoteUnit> InRange = new List<RemoteUnit>();
		internal static readonly Queue<BluetoothClient> LinksToHost = new Queue<BluetoothClient>();

		public RemoteUnit(string name, string address)
		{
			Name = name;
			Address = BluetoothAddress.Parse(address);
		}

		public string Name { get; private set; }
		public BluetoothAddress Address { get; private set; }
		internal SerialLink Link { get; set; }

		/// <summary>
		/// Raised with the text of every write this side makes to the unit's link.
		/// </summary>
		public event Action<string> Written;

		public void ComeInRange()
		{
			lock (InRange)
			{
				InRange.Add(this);
			}
		}

		public void LeaveRange()
		{
			lock (InRange)
			{
				InRange.Remove(this);
			}
		}

		/// <summary>
		/// The unit opens a serial link towards this side; a listener accepts it.
		/// </summary>
		public void OpenLinkToHost()
		{
			var client = new BluetoothClient();
			client.Open(this);
			lock (InRange)
			{
				LinksToHost.Enqueue(client);
			}
		}

		public void Send(string text)
		{
			SerialLink link = Link;
			if (link != null)
			{
				link.Deliver(Encoding.ASCII.GetBytes(text));
			}
		}

		public void DropLink()
		{
			SerialLink link = Link;
			if (link != null)
			{
				link.Close();
			}
		}

		/// <summary>
		/// Forgets every unit and every link that waits to be accepted.
		/// </summary>
		public static void Clear()
		{
			lock (InRange)
			{
				InRange.Clear();
				LinksToHost.Clear();
			}
		}

		internal void Receive(string text)
		{
			Action<string> handler = Written;
			if (handler != null)
			{
				handler(text);
			}
		}
	}

	/// <summary>
	/// This side's end of one serial link: reads wait for what the unit sends, and end (0 bytes)
	/// once either side closes the link.
	/// </summary>
	internal class SerialLink : Stream
	{
		private readonly RemoteUnit _unit;
		private readonly Queue<byte> _fromUnit = new Queue<byte>();
		private bool _closed;

		public SerialLink(RemoteUnit unit)
		{
			_unit = unit;
		}

		internal void Deliver(byte[] data)
		{
			lock (_fromUnit)
			{
				foreach (byte b in data)
				{
					_fromUnit.Enqueue(b);
				}
				Monitor.PulseAll(_fromUnit);
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			lock (_fromUnit)
			{
				while (_fromUnit.Count == 0 && !_closed)
				{
					Monitor.Wait(_fromUnit);
				}
				int read = 0;
				while (read < count && _fromUnit.Count > 0)
				{
					buffer[offset + read++] = _fromUnit.Dequeue();
				}
				return read;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (_closed)
			{
				throw new IOException("The link is closed.");
			}
			_unit.Receive(Encoding.ASCII.GetString(buffer, offset, count));
		}

		protected override void Dispose(bool disposing)
		{
			lock (_fromUnit)
			{
				_closed = true;
				Monitor.PulseAll(_fromUnit);
			}
			base.Dispose(disposing);
		}

		public override bool CanRead { get { return !_closed; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return !_closed; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
	}
}

namespace InTheHand.Net.Sockets
{
	public class BluetoothDeviceInfo
	{
		public BluetoothDeviceInfo(BluetoothAddress address, string name)
		{
			DeviceAddress = address;
			DeviceName = name;
		}

		public BluetoothAddress DeviceAddress { get; private set; }
		public string DeviceName { get; private set; }
	}

	public class BluetoothClient
	{
		private SerialLink _link;

		public string RemoteMachineName { get; private set; }
		public BluetoothEndPoint RemoteEndPoint { get; private set; }

		/// <summary>
		/// The units in range of the radio.
		/// </summary>
		public BluetoothDeviceInfo[] DiscoverDevices()
		{
			lock (RemoteUnit.InRange)
			{
				return RemoteUnit.InRange.Select(u => new BluetoothDeviceInfo(u.Address, u.Name)).ToArray();
			}
		}

		public void Connect(BluetoothAddress address, Guid service)
		{
			RemoteUnit unit;
			lock (RemoteUnit.InRange)
			{
				unit = RemoteUnit.InRange.FirstOrDefault(u => u.Address.Equals(address));
			}
			if (unit == null || service != BluetoothService.SerialPort)
			{
				throw new SocketException((int)SocketError.HostUnreachable);
			}
			Open(unit);
		}

		internal void Open(RemoteUnit unit)
		{
			_link = new SerialLink(unit);
			unit.Link = _link;
			RemoteMachineName = unit.Name;
			RemoteEndPoint = new BluetoothEndPoint(unit.Address, BluetoothService.SerialPort);
		}

		public Stream GetStream()
		{
			if (_link == null)
			{
				throw new InvalidOperationException("The client is not connected.");
			}
			return _link;
		}

		public void Close()
		{
			if (_link != null)
			{
				_link.Close();
			}
		}
	}

	public class BluetoothListener
	{
		private bool _active;

		public BluetoothListener(Guid service)
		{
			Service = service;
		}

		public Guid Service { get; private set; }

		public void Start()
		{
			_active = true;
		}

		public void Stop()
		{
			_active = false;
		}

		/// <summary>
		/// True when a unit waits for its link to be accepted.
		/// </summary>
		public bool Pending()
		{
			lock (RemoteUnit.InRange)
			{
				return _active && RemoteUnit.LinksToHost.Count > 0;
			}
		}

		public BluetoothClient AcceptBluetoothClient()
		{
			lock (RemoteUnit.InRange)
			{
				if (!_active)
				{
					throw new InvalidOperationException("The listener is not started.");
				}
				return RemoteUnit.LinksToHost.Dequeue();
			}
		}
	}
}
