using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using _123FTDIConnection;
using _LORLALORCore.Model;
using _LORLALORCore.Service;
using _zenteRo;
using FTD2XX_NET;
using InTheHand.Net.Bluetooth;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BMS.Tests
{
	/// <summary>
	/// Plays the unit at the far end of a cable or link: echoes every command it receives, answers
	/// a read command from Replies with the value and a space, and answers each "$" with Frames.
	/// </summary>
	public class PlayedUnit
	{
		private readonly StringBuilder _received = new StringBuilder();
		private string _pending = "";

		private readonly Action<string> _send;

		public PlayedUnit(Action<string> send)
		{
			_send = send;
			Replies = new Dictionary<string, string>();
			Echo = true;
		}

		public FtdiCable Cable { get; set; }
		public Dictionary<string, string> Replies { get; private set; }
		public string Frames { get; set; }
		public bool Echo { get; set; }
		public int DataRequests { get; private set; }

		public string Received
		{
			get
			{
				lock (_received)
				{
					return _received.ToString();
				}
			}
		}

		public void OnWritten(string text)
		{
			lock (_received)
			{
				_received.Append(text);
			}
			if (text == "$")
			{
				DataRequests++;
				if (Frames != null)
				{
					_send(Frames);
				}
				return;
			}
			if (!Echo)
			{
				return;
			}
			_send(text);
			_pending += text;
			foreach (var reply in Replies)
			{
				if (_pending.EndsWith(reply.Key))
				{
					_pending = "";
					_send(reply.Value + " ");
				}
			}
		}
	}

	/// <summary>
	/// The program's join of model, DataService and connection, as MainViewModel makes it.
	/// </summary>
	public class UnitLink : IDisposable
	{
		public UnitLink() : this(new FtdiDeviceConnection())
		{
		}

		public UnitLink(DeviceConnection connection)
		{
			if (!BatteryManagement.NameSignatures.Contains("123\\BMS"))
			{
				BatteryManagement.NameSignatures.Add("123\\BMS");
			}
			BatteryManagement = new BatteryManagement(EProductType.BMS);
			Connection = connection;
			DataService = new DataService();
			DataService.Initialize(BatteryManagement, Connection);
		}

		public BatteryManagement BatteryManagement { get; private set; }
		public DeviceConnection Connection { get; private set; }
		public DataService DataService { get; private set; }

		public static PlayedUnit PlugIn(string serialNumber, string description)
		{
			var cable = FTDI.PlugIn(new FtdiCable { SerialNumber = serialNumber, Description = description, LocId = 1 });
			var unit = new PlayedUnit(cable.Send) { Cable = cable };
			cable.Written += unit.OnWritten;
			return unit;
		}

		public static PlayedUnit InRange(RemoteUnit remote)
		{
			var unit = new PlayedUnit(remote.Send);
			remote.Written += unit.OnWritten;
			return unit;
		}

		/// <summary>
		/// Starts discovery and waits for the callback that says the unit is connected.
		/// </summary>
		public bool Connect(int millis = 5000)
		{
			var connected = new ManualResetEvent(false);
			DataService.StartDiscovering((bms, error) => connected.Set());
			return connected.WaitOne(millis);
		}

		/// <summary>
		/// Runs one IDataService call and waits for its callback.
		/// </summary>
		public Exception Run(Action<Action<BatteryManagement, Exception>> call, int millis = 10000)
		{
			var done = new ManualResetEvent(false);
			Exception result = null;
			call((bms, error) =>
			{
				result = error;
				done.Set();
			});
			Assert.True(done.WaitOne(millis), "no callback");
			return result;
		}

		public static bool WaitFor(Func<bool> condition, int millis = 5000)
		{
			for (int waited = 0; waited < millis; waited += 20)
			{
				if (condition())
				{
					return true;
				}
				Thread.Sleep(20);
			}
			return condition();
		}

		public void Dispose()
		{
			Connection.Reset();
			lock (FTDI.Cables)
			{
				FTDI.Cables.Clear();
			}
			RemoteUnit.Clear();
		}
	}
}
