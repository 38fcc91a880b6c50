/*
 * Covers the EEPROM jobs of FtdiDeviceConnection. The first test programs a cable found by
 * discovery and reads it back by device. The second programs the cable of an open connection, and
 * reading that back by device then closes the connection. The Connection property casts UnitLink's
 * connection, because these methods exist only on the FTDI class.
 */
using System;
using System.Linq;
using System.Threading;
using _123FTDIConnection;
using FTD2XX_NET;
using Xunit;

namespace BMS.Tests
{
	public class FtdiDeviceConnectionTests : IDisposable
	{
		private readonly UnitLink _link = new UnitLink();

		public void Dispose()
		{
			_link.Dispose();
		}

		private FtdiDeviceConnection Connection
		{
			get { return (FtdiDeviceConnection)_link.Connection; }
		}

		[Fact]
		public void ProgramsACablesEepromAndReadsItBack()
		{
			UnitLink.PlugIn("FT0009", "FT232R USB UART");
			var discovered = new ManualResetEvent(false);
			// Subscribed before StartDiscovering, so the event for the only cable cannot be
			// missed.
			_link.Connection.DeviceDiscoveredEvent += device => discovered.Set();
			_link.Connection.StartDiscovering();
			Assert.True(discovered.WaitOne(3000));
			// Single also proves that exactly one device was found.
			var found = _link.Connection.Devices.Single();
			// Found again in a new device list, the cable is still the device known before.
			discovered.Reset();
			_link.Connection.Reset();
			_link.Connection.StartDiscovering();
			Assert.True(discovered.WaitOne(3000));
			Assert.NotSame(found, _link.Connection.Devices.Single());

			Connection.WriteEEPROMDevice(found, "123", "123\\BMS");

			var eeprom = Connection.ReadEEPROMDevice(found);
			Assert.Equal("123", eeprom.Manufacturer);
			Assert.Equal("123\\BMS", eeprom.Description);
		}

		[Fact]
		public void WriteEepromProgramsTheConnectedCable()
		{
			var cable = UnitLink.PlugIn("FT0001", "123\\BMS").Cable;
			Assert.True(_link.Connect());
			var disconnected = new ManualResetEvent(false);
			_link.DataService.DetectDeviceDisconnection((bms, error) => disconnected.Set());

			// WriteEEPROM needs no device argument: it writes to the cable the connection has
			// open.
			Connection.WriteEEPROM(new FTDI.FT232R_EEPROM_STRUCTURE { Manufacturer = "123", Description = "123\\OFFGRID" });

			Assert.Equal("123", cable.Manufacturer);
			Assert.Equal("123\\OFFGRID", cable.Description);

			// Reading it back by device ends the open connection first, and says so.
			Assert.Equal("123\\OFFGRID", Connection.ReadEEPROMDevice(_link.Connection.ConnectedDevice).Description);
			Assert.Null(_link.Connection.ConnectedDevice);
			// WaitOne(0) does not wait, so the disconnect callback must already have run by the
			// time ReadEEPROMDevice returned.
			Assert.True(disconnected.WaitOne(0));
		}
	}
}
