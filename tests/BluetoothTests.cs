/*
 * Drives the Bluetooth connection through UnitLink while the test plays the far unit with
 * RemoteUnit. The test puts the unit in range, sends text down its link, opens a link towards this
 * side or drops the link. Every test calls Start first, so FilterFirstData is on. After each
 * Connect, the unit's first text has to be sent and seen dropped before any reply counts.
 */
using System;
using System.Threading;
using _123BluetoothConnection;
using InTheHand.Net.Bluetooth;
using Xunit;

namespace BMS.Tests
{
	/// <summary>
	/// The unit over Bluetooth, through DataService as MainViewModel joins it for -bluetooth.
	/// </summary>
	public class BluetoothTests : IDisposable
	{
		private UnitLink _link;

		public void Dispose()
		{
			_link.Dispose();
		}

		private UnitLink Start(bool isMaster)
		{
			_link = new UnitLink(new BluetoothDeviceConnection { IsMaster = isMaster, FilterFirstData = true });
			return _link;
		}

		private static PlayedUnit Unit(RemoteUnit remote)
		{
			var unit = UnitLink.InRange(remote);
			// The reply's four dash-separated parts become Version, CellCapacity, CurrentSensorNr
			// and VoltageScaleNr, as the FTDI settings test asserts for the same text.
			unit.Replies["\rV@\r"] = "3.1-100-2-1";
			return unit;
		}

		/// <summary>
		/// Waits for the connection, then the unit greets on the new link; the greeting is dropped.
		/// </summary>
		private void ConnectAndGreet(RemoteUnit remote)
		{
			var dropped = new ManualResetEvent(false);
			// Subscribed before Connect, so the drop message cannot be raised before anyone
			// listens for it.
			_link.Connection.DebugMessageEvent += message =>
			{
				if (message.Contains("first data dropped"))
				{
					dropped.Set();
				}
			};
			Assert.True(_link.Connect());
			remote.Send("CONNECT\r");
			Assert.True(dropped.WaitOne(3000));
		}

		[Fact]
		public void AsMasterConnectsToTheUnitNamedAsASignatureAndReadsFromIt()
		{
			Start(true);
			// A unit without the signature name is in range first, so the connection has to choose
			// by name and not by order.
			new RemoteUnit("Phone", "00:11:22:33:44:01").ComeInRange();
			var remote = new RemoteUnit("123\\BMS", "00:11:22:33:44:02");
			var unit = Unit(remote);
			remote.ComeInRange();

			ConnectAndGreet(remote);
			// The serial number is the address as BluetoothAddress gives it: colons stripped, the
			// rest parsed as hex, printed as twelve hex digits.
			Assert.Equal("001122334402", _link.Connection.ConnectedDevice.SerialNumber);
			Assert.Null(_link.Run(_link.DataService.ReadCellCapacity));

			Assert.Equal(100, _link.BatteryManagement.CellCapacity);
			Assert.Equal("\rV@\r", unit.Received);
		}

		[Fact]
		public void AsSlaveConnectsToTheUnitThatOpensALink()
		{
			Start(false);
			var remote = new RemoteUnit("123\\BMS", "00:11:22:33:44:03");
			Unit(remote);
			remote.ComeInRange();
			// No link is queued yet, so Pending stays false and Connect gives up with false.
			Assert.False(_link.Connect(1000));

			remote.OpenLinkToHost();

			ConnectAndGreet(remote);
			Assert.Null(_link.Run(_link.DataService.ReadCellCapacity));
			Assert.Equal("3.1", _link.BatteryManagement.Version);
		}

		[Fact]
		public void TheFirstDataAfterTheLinkOpensIsDropped()
		{
			Start(true);
			var remote = new RemoteUnit("123\\BMS", "00:11:22:33:44:04");
			remote.ComeInRange();
			Assert.True(_link.Connect());

			remote.Send("60C150 ");
			Thread.Sleep(300);
			Assert.Equal(0, _link.BatteryManagement.NrCells);
			remote.Send("60D150 ");

			Assert.True(UnitLink.WaitFor(() => _link.BatteryManagement.NrCells == 13));
		}

		[Fact]
		public void ADroppedLinkRunsTheDisconnectCallback()
		{
			Start(true);
			var remote = new RemoteUnit("123\\BMS", "00:11:22:33:44:05");
			remote.ComeInRange();
			Assert.True(_link.Connect());
			var disconnected = new ManualResetEvent(false);
			_link.DataService.DetectDeviceDisconnection((bms, error) => disconnected.Set());

			// Closing the link wakes the connection's pending Read, which then returns 0 bytes,
			// the end of the stream.
			remote.DropLink();

			Assert.True(disconnected.WaitOne(3000));
			// The connection lets go of the device just after the callback.
			Assert.True(UnitLink.WaitFor(() => _link.Connection.ConnectedDevice == null));
		}
	}
}
