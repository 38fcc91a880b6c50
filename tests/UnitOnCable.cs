using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using _123FTDIConnection;
using _LORLALORCore.Model;
using _LORLALORCore.Service;
using FTD2XX_NET;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BMS.Tests
{
	/// <summary>
	/// Plays the unit at the far end of a cable: echoes every command it receives, answers a read
	/// command from Replies with the value and a space, and answers each "$" with Frames.
	/// </summary>
	public class UnitOnCable
	{
		private readonly StringBuilder _received = new StringBuilder();
		private string _pending = "";

		public UnitOnCable(FtdiCable cable)
		{
			Cable = cable;
			Replies = new Dictionary<string, string>();
			Echo = true;
			cable.Written += OnWritten;
		}

		public FtdiCable Cable { get; private set; }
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

		private void OnWritten(string text)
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
					Cable.Send(Frames);
				}
				return;
			}
			if (!Echo)
			{
				return;
			}
			Cable.Send(text);
			_pending += text;
			foreach (var reply in Replies)
			{
				if (_pending.EndsWith(reply.Key))
				{
					_pending = "";
					Cable.Send(reply.Value + " ");
				}
			}
		}
	}

	/// <summary>
	/// The program's join of model, DataService and FTDI connection, as MainViewModel makes it.
	/// </summary>
	public class FtdiLink : IDisposable
	{
		public FtdiLink()
		{
			if (!BatteryManagement.NameSignatures.Contains("123\\BMS"))
			{
				BatteryManagement.NameSignatures.Add("123\\BMS");
			}
			BatteryManagement = new BatteryManagement(EProductType.BMS);
			Connection = new FtdiDeviceConnection();
			DataService = new DataService();
			DataService.Initialize(BatteryManagement, Connection);
		}

		public BatteryManagement BatteryManagement { get; private set; }
		public FtdiDeviceConnection Connection { get; private set; }
		public DataService DataService { get; private set; }

		public static UnitOnCable PlugIn(string serialNumber, string description)
		{
			return new UnitOnCable(FTDI.PlugIn(new FtdiCable { SerialNumber = serialNumber, Description = description, LocId = 1 }));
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

		public void Dispose()
		{
			Connection.Reset();
			lock (FTDI.Cables)
			{
				FTDI.Cables.Clear();
			}
		}
	}
}
