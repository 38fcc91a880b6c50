/*
 * Checks the settings tab and the settings file against the real model. The first test drives a
 * SettingsViewModel over a cable played by PlayedUnit and shows that a setting reaches the model
 * only once the unit echoes it back. The second saves a fully set model and loads it into a fresh
 * one. Each test builds its own UnitLink, whose Dispose resets the connection and clears the
 * plugged cables and remote units.
 */
using System;
using System.IO;
using System.Threading;
using _LORLALORCore.Model;
using BMS.ViewModel;
using Xunit;

namespace BMS.Tests
{
	/// <summary>
	/// The program's own classes that load here: the settings tab and the settings file.
	/// </summary>
	public class ProgramTests : IDisposable
	{
		private readonly UnitLink _link = new UnitLink();

		public void Dispose()
		{
			_link.Dispose();
		}

		[Fact]
		public void ASettingIsSentAndTheModelTakesItOnTheUnitsEcho()
		{
			// The description matches the name signature that UnitLink registers, so discovery
			// takes this cable as the unit.
			var unit = UnitLink.PlugIn("FT0001", "123\\BMS");
			Assert.True(_link.Connect());
			var settings = new SettingsViewModel(_link.DataService);
			var changed = new ManualResetEvent(false);
			var refreshed = false;
			settings.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == "MaxCellVoltage")
				{
					changed.Set();
				}
				// An empty property name is the INotifyPropertyChanged signal that every property
				// changed.
				refreshed |= e.PropertyName == "";
			};
			// The tab's fields all read the model, so taking a model refreshes every one of them.
			settings.BatteryManagement = _link.BatteryManagement;
			Assert.True(refreshed);
			// With echo off the write is only recorded, so the test can see the model still at 0
			// before the unit answers.
			unit.Echo = false;

			settings.MaxCellVoltage = 3.65;

			Assert.True(UnitLink.WaitFor(() => unit.Received == "VMAX=3.65\r"));
			Assert.Equal(0, settings.MaxCellVoltage);
			// Sending the echo by hand plays the unit's answer.
			unit.Cable.Send("VMAX=3.65\r");
			Assert.True(changed.WaitOne(3000));
			Assert.Equal(3.65, settings.MaxCellVoltage);
			// The model takes the value before the callback sets the state back.
			Assert.True(UnitLink.WaitFor(() => _link.BatteryManagement.State == BatteryManagementState.Connected));
		}

		[Fact]
		public void SavedSettingsLoadBackIntoTheModel()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			// Both variables point the settings folder at a fresh temporary one, so the round trip
			// starts empty and is checked below.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
			Environment.SetEnvironmentVariable("APPDATA", folder);
			var saved = new BatteryManagement(EProductType.BMS)
			{
				NrCells = 12, VoltageScaleNr = 2, CurrentSensorNr = 4, CellCapacity = 180,
				ChargeStartTime = new DateTime(2026, 12, 14, 22, 0, 0), ChargeStopTime = new DateTime(2026, 12, 15, 6, 30, 0),
				MaxChargeCurrent = MaxChargeCurrent.D80, MinChargeCurrent = MinChargeCurrent.F7,
				MinCellVoltage = 2.5, MaxCellVoltage = 3.65, BypassVoltage = 3.45, RechargeTreshold = 3.3,
				MaxCellTemperature = 55, MinCellTemperature = -10, ChargeAlgorithm = ChargeAlgorithms.Emergency
			};

			BMSSettings.Save(saved);
			var loaded = new BatteryManagement(EProductType.BMS);
			BMSSettings.Load(loaded);

			Assert.StartsWith(folder, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
			// Reflection compares each saved property with its loaded value, one name at a time.
			foreach (var property in new[] { "NrCells", "VoltageScaleNr", "CurrentSensorNr", "CellCapacity", "ChargeStartTime", "ChargeStopTime", "MaxChargeCurrent", "MinChargeCurrent", "MinCellVoltage", "MaxCellVoltage", "BypassVoltage", "RechargeTreshold", "MaxCellTemperature", "MinCellTemperature", "ChargeAlgorithm" })
			{
				var info = typeof(BatteryManagement).GetProperty(property);
				Assert.Equal(info.GetValue(saved), info.GetValue(loaded));
			}
			Directory.Delete(folder, true);
		}
	}
}
