/*
 * Runs the unit's jobs over an FTDI cable. UnitLink.PlugIn puts a cable with a serial number and
 * an EEPROM description on the bus and returns a PlayedUnit. The test gives that unit a reply for
 * each command string in Replies, reads what it Received, or sets the Frames it streams. Run hands
 * a job its callback and waits, and the tests expect null back when the job succeeds. Each test
 * connects first, and Dispose releases the link afterwards.
 */
using System;
using System.Threading;
using _LORLALORCore.Model;
using FTD2XX_NET;
using Xunit;

namespace BMS.Tests
{
	/// <summary>
	/// The unit's jobs over an FTDI cable, through DataService as MainViewModel joins it.
	/// </summary>
	public class DataServiceTests : IDisposable
	{
		private readonly UnitLink _link = new UnitLink();

		public void Dispose()
		{
			_link.Dispose();
		}

		private static void AddSettingsReplies(PlayedUnit unit)
		{
			// Commands and replies alternate, so the array has even length. Each even entry is the
			// exact text a job sends, framed by carriage returns, and the next entry is the unit's
			// answer.
			string[] replies =
			{
				"\rV@\r", "3.1-100-2-1", "\r060>\r", "31", "\rTR?\r", "12:30", "\rT1?\r", "22:00",
				"\rT2?\r", "06:15", "\r180>\r", "43", "\r190>\r", "45",
				"\r080>\r", "02", "\r081>\r", "D0", "\r070>\r", "01", "\r071>\r", "F4",
				"\r090>\r", "02", "\r091>\r", "A3", "\r0A0>\r", "02", "\r0A1>\r", "8A",
				"\r160>\r", "01", "\r161>\r", "4F", "\r150>\r", "01", "\r151>\r", "0E",
				"\r0E0>\r", "3", "\r000>\r", "00", "\r00C>\r", "1E", "\r019>\r", "3C", "\r026>\r", "5A",
				"\r032>\r", "78", "\r100>\r", "00", "\r10C>\r", "19", "\r119>\r", "32", "\r126>\r", "4B",
				"\r132>\r", "64", "\r1B0>\r", "0A", "\r1C0>\r", "14"
			};
			for (int i = 0; i < replies.Length; i += 2)
			{
				unit.Replies[replies[i]] = replies[i + 1];
			}
		}

		[Fact]
		public void ConnectsOnlyToACableWhoseDescriptionIsANameSignature()
		{
			// This cable has a stock description, so it is passed over even though it is plugged
			// in first.
			UnitLink.PlugIn("FT0002", "FT232R USB UART");
			var unit = UnitLink.PlugIn("FT0001", "123\\BMS");
			Assert.True(_link.Connect());
			Assert.True(_link.BatteryManagement.Connected);
			Assert.Equal("FT0001", _link.Connection.ConnectedDevice.SerialNumber);
			// The connection sets the cable up before use, and these four values are what it must
			// have chosen.
			Assert.Equal(2400u, unit.Cable.BaudRate);
			Assert.Equal((byte)16, unit.Cable.Latency);
			Assert.Equal(FTDI.FT_DATA_BITS.FT_BITS_8, unit.Cable.DataBits);
			Assert.Equal(FTDI.FT_PARITY.FT_PARITY_NONE, unit.Cable.Parity);
		}

		[Fact]
		public void ReadSettingsFillsTheModelFromTheUnit()
		{
			var unit = UnitLink.PlugIn("FT0001", "123\\BMS");
			AddSettingsReplies(unit);
			Assert.True(_link.Connect());

			// The table holds thirty-two commands and every asserted field comes from one of them,
			// so this job gets a far longer wait than the default.
			Assert.Null(_link.Run(_link.DataService.ReadSettings, 30000));

			var bms = _link.BatteryManagement;
			Assert.Equal("3.1", bms.Version);
			Assert.Equal(100, bms.CellCapacity);
			Assert.Equal(2, bms.CurrentSensorNr);
			Assert.Equal(1, bms.VoltageScaleNr);
			Assert.Equal(ChargeAlgorithms.Quick, bms.ChargeAlgorithm);
			Assert.Equal(new TimeSpan(12, 30, 0), bms.DeviceTime.TimeOfDay);
			Assert.Equal(new TimeSpan(22, 0, 0), bms.ChargeStartTime.TimeOfDay);
			Assert.Equal(new TimeSpan(6, 15, 0), bms.ChargeStopTime.TimeOfDay);
			Assert.Equal(MaxChargeCurrent.C60, bms.MaxChargeCurrent);
			Assert.Equal(MinChargeCurrent.E6, bms.MinChargeCurrent);
			Assert.Equal(3.6, bms.MaxCellVoltage, 3);
			Assert.Equal(2.5, bms.MinCellVoltage, 3);
			Assert.Equal(3.375, bms.BypassVoltage, 3);
			Assert.Equal(3.25, bms.RechargeTreshold, 3);
			Assert.Equal(60, bms.MaxCellTemperature);
			Assert.Equal(-5, bms.MinCellTemperature);
			Assert.Equal(3, bms.CalibrationSettings.CurrentMeterScaleNr);
			Assert.Equal(new[] { 0, 30, 60, 90, 120 }, new[] { bms.CalibrationSettings.Current0, bms.CalibrationSettings.Current25, bms.CalibrationSettings.Current50, bms.CalibrationSettings.Current75, bms.CalibrationSettings.Current100 });
			Assert.Equal(new[] { 0, 25, 50, 75, 100 }, new[] { bms.CalibrationSettings.Capacity0, bms.CalibrationSettings.Capacity25, bms.CalibrationSettings.Capacity50, bms.CalibrationSettings.Capacity75, bms.CalibrationSettings.Capacity100 });
			Assert.Equal(10, bms.DischargeRestart);
			Assert.Equal(20, bms.ChargeRestart);
		}

		[Fact]
		public void ReadsATwoPartSettingAlone()
		{
			var unit = UnitLink.PlugIn("FT0001", "123\\BMS");
			AddSettingsReplies(unit);
			Assert.True(_link.Connect());

			Assert.Null(_link.Run(_link.DataService.ReadMinCellVoltage));

			Assert.Equal(2.5, _link.BatteryManagement.MinCellVoltage, 3);
			// Both halves of the setting, cells 070 and 071, are asked for in that order and
			// nothing else is sent.
			Assert.Equal("\r070>\r\r071>\r", unit.Received);
		}

		[Fact]
		public void AVersionReplyWithTheWrongNumberOfPartsChangesNothing()
		{
			var unit = UnitLink.PlugIn("FT0001", "123\\BMS");
			Assert.True(_link.Connect());

			// First three parts, then five: the reply must split into exactly four to be taken. A
			// reply that is not taken still ends the job without error.
			unit.Replies["\rV@\r"] = "3.1-100-2";
			Assert.Null(_link.Run(_link.DataService.ReadCellCapacity));
			unit.Replies["\rV@\r"] = "3.1-100-2-1-0";
			Assert.Null(_link.Run(_link.DataService.ReadCellCapacity));

			Assert.Null(_link.BatteryManagement.Version);
			Assert.Equal(0, _link.BatteryManagement.CellCapacity);
		}

		[Fact]
		public void ReadCalibrationSettingsReadsTheScaleAndTheTenPoints()
		{
			var unit = UnitLink.PlugIn("FT0001", "123\\BMS");
			AddSettingsReplies(unit);
			Assert.True(_link.Connect());

			Assert.Null(_link.Run(_link.DataService.ReadCalibrationSettings));

			var calibration = _link.BatteryManagement.CalibrationSettings;
			Assert.Equal(3, calibration.CurrentMeterScaleNr);
			Assert.Equal(90, calibration.Current75);
			Assert.Equal(120, calibration.Current100);
			Assert.Equal(25, calibration.Capacity25);
			Assert.Equal(100, calibration.Capacity100);
			// The scale cell 0E0 is read before the points. The point cells 00, 0C, 19, 26 and 32
			// are indexes 0, 12, 25, 38 and 50, the points ModelTests checks in the matrices. The
			// 0xx cells hold currents and the 1xx cells capacities, so the reply 5A from cell 026
			// gives Current75 90.
			Assert.StartsWith("\r0E0>\r\r000>\r", unit.Received);
			Assert.EndsWith("\r132>\r", unit.Received);
		}

		[Fact]
		public void LiveDataFillsTheModelAndStopReadingDataResetsIt()
		{
			var unit = UnitLink.PlugIn("FT0001", "123\\BMS");
			// The 02 frame's 0FA is the 250, and the 5 frame's 186A0 is the 100000, in the
			// expected expressions below.
			unit.Frames = "02+0FA 10519A 2411B3 305127 406163 5186A0 60C150 812300 710011 ";
			Assert.True(_link.Connect());
			var bms = _link.BatteryManagement;

			_link.DataService.StartReadingData();

			Assert.True(UnitLink.WaitFor(() => bms.QuickCharge.CurrentValue == ChargeState.On));
			// A frame starting with 7 asks for the next data at once, far more often than the timer.
			Assert.True(UnitLink.WaitFor(() => unit.DataRequests >= 10, 2000));
			Assert.Equal(BatteryManagementState.Running, bms.State);
			Assert.Equal(2, bms.CurrentSensorNr);
			Assert.Equal(250 / 297.0 * 200, bms.TotalCurrent.CurrentValue, 2);
			Assert.Equal(100000 / (double)0x3FFFF * 1310.7, bms.TotalVoltage.CurrentValue, 2);
			Assert.Equal(80, bms.TotalCapacity.CurrentValue, 2);
			Assert.Equal(12, bms.NrCells);
			Assert.Equal(5, bms.MinVoltageCell.Nr);
			Assert.Equal(2.05, bms.MinVoltageCell.CurrentValue, 2);
			Assert.Equal(65, bms.MaxVoltageCell.Nr);
			Assert.Equal(5, bms.MinTempCell.Nr);
			Assert.Equal(24, bms.MinTempCell.CurrentValue, 2);
			Assert.Equal(6, bms.MaxTempCell.Nr);
			Assert.Equal(84, bms.MaxTempCell.CurrentValue, 2);
			Assert.True(bms.LightError);
			Assert.False(bms.LightHigh);
			Assert.True(bms.Plugged);
			Assert.Equal(new TimeSpan(12, 30, 0), bms.DeviceTime.TimeOfDay);
			Assert.True(bms.TotalVoltage.IsRunning);

			// Stopping has to bring the model back to Idle and clear the live values: totals
			// return to 0, and Plugged and IsRunning to false.
			_link.DataService.StopReadingData();

			Assert.True(UnitLink.WaitFor(() => bms.State == BatteryManagementState.Idle, 3000));
			Assert.Equal(0, bms.TotalVoltage.CurrentValue);
			Assert.False(bms.Plugged);
			Assert.False(bms.TotalVoltage.IsRunning);
		}

		[Fact]
		public void ASetCommandIsSentAndCallsBackOnItsEcho()
		{
			var unit = UnitLink.PlugIn("FT0001", "123\\BMS");
			Assert.True(_link.Connect());

			// With echo off, the echo arrives only when the test sends it, so the callback can be
			// shown to wait for it.
			unit.Echo = false;
			var echoed = new ManualResetEvent(false);
			int calls = 0;

			// 3.654 goes out with two decimals, as VMAX=3.65.
			_link.DataService.SetMaxCellVoltage(3.654, (bms, error) =>
			{
				calls++;
				echoed.Set();
			});

			Assert.True(UnitLink.WaitFor(() => unit.Received == "VMAX=3.65\r"));
			Assert.False(echoed.WaitOne(300));
			unit.Cable.Send("VMAX=3.65\r");
			Assert.True(echoed.WaitOne(3000));
			// Later chunks do not call back again.
			unit.Cable.Send("0");
			Assert.False(UnitLink.WaitFor(() => calls > 1, 500));
		}

		[Fact]
		public void SetCalibrationSettingsSendsOnlyTheChangedCells()
		{
			var unit = UnitLink.PlugIn("FT0001", "123\\BMS");
			Assert.True(_link.Connect());
			var settings = _link.BatteryManagement.CalibrationSettings;
			var original = settings.Copy();

			// original is a Copy taken before any change, so this first call compares equal
			// settings: nothing is written and the job still ends without error.
			Assert.Null(_link.Run(callback => _link.DataService.SetCalibrationSettings(original, settings, callback)));
			Assert.Equal("", unit.Received);

			// Raising Capacity100 and recalculating changes only the last segment of
			// CapacityMatrix, indexes 0x27 to 0x32 (39 to 50). So exactly cells 127 to 132 are
			// sent, each as hex value>cell.
			settings.Capacity100 = 0x78;
			settings.CalculateMatrices();
			Assert.Null(_link.Run(callback => _link.DataService.SetCalibrationSettings(original, settings, callback)));

			Assert.Equal("0A>127 14>128 \r1E>129 28>12A 32>12B 3C>12C \r46>12D 50>12E 5A>12F 64>130 \r6E>131 78>132 ", unit.Received);
		}

		[Fact]
		public void UnpluggingTheCableRunsTheDisconnectCallback()
		{
			var unit = UnitLink.PlugIn("FT0001", "123\\BMS");
			Assert.True(_link.Connect());
			var disconnected = new ManualResetEvent(false);
			_link.DataService.DetectDeviceDisconnection((bms, error) => disconnected.Set());

			// Unplugging takes the cable off the bus, so it also drops out of Devices, as the last
			// assert checks.
			unit.Cable.Unplug();

			Assert.True(disconnected.WaitOne(3000));
			// The connection lets go of the device just after the callback.
			Assert.True(UnitLink.WaitFor(() => _link.Connection.ConnectedDevice == null));
			Assert.Empty(_link.Connection.Devices);
		}
	}
}
