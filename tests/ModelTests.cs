/*
 * Checks the model rules with no device at all. ProcessData gets single frames and is checked
 * field by field. CalculateMatrices fills tables indexed 0 to 50 from five points, and
 * BaseSerializeObject writes XML in one culture and reads it back in another. Each test builds its
 * own objects, so no test shares state with another.
 */
using System;
using System.Globalization;
using System.Threading;
using _briteRia.Helpers;
using _LORLALORCore.Model;
using Xunit;

namespace BMS.Tests
{
	/// <summary>
	/// The rules the jobs rest on: frame decoding, the calibration table, the settings file format.
	/// </summary>
	public class ModelTests
	{
		[Fact]
		public void ProcessDataDropsFramesOfTheWrongLengthAndNonHexFields()
		{
			var bms = new BatteryManagement(EProductType.BMS);
			// A well-formed six-character frame sets the cell count, and 0C here is 12.
			bms.ProcessData("60C150");
			Assert.Equal(12, bms.NrCells);

			bms.ProcessData("60D15");
			// Five and seven characters are both refused, as is a non-hex first character, so the
			// count stays 12.
			bms.ProcessData("60D1500");
			bms.ProcessData("X0D150");
			Assert.Equal(12, bms.NrCells);

			// A bad field is dropped alone: the cell count is kept, scale and capacity are taken.
			bms.ProcessData("6XX264");
			Assert.Equal(12, bms.NrCells);
			Assert.Equal(2, bms.VoltageScaleNr);
			Assert.Equal(100, bms.TotalCapacity.CurrentValue, 3);

			// Neither frame is taken, so voltage and current keep their starting 0.
			bms.ProcessData("5ZZZZZ");
			bms.ProcessData("02+XYZ");
			Assert.Equal(0, bms.TotalVoltage.CurrentValue);
			Assert.Equal(0, bms.TotalCurrent.CurrentValue);

			// Non-hex sensor, cell and time fields are dropped too; a bad charge mode keeps the lights.
			bms.ProcessData("3X5127");
			bms.ProcessData("1X519A");
			bms.ProcessData("81X300");
			bms.ProcessData("71001X");
			Assert.Equal(0, bms.MinTempCell.Nr);
			Assert.Equal(0, bms.MinVoltageCell.Nr);
			Assert.True(bms.LightError);
			Assert.True(bms.Plugged);
			Assert.Equal(ChargeState.Off, bms.QuickCharge.CurrentValue);
		}

		[Fact]
		public void TheCalibrationTableIsLinearBetweenThePoints()
		{
			var settings = new CalibrationSettings
			{
				Current0 = 0, Current25 = 30, Current50 = 60, Current75 = 90, Current100 = 120,
				Capacity0 = 100, Capacity25 = 75, Capacity50 = 50, Capacity75 = 25, Capacity100 = 0
			};

			// The points sit at indexes 0, 12, 25, 38 and 50, and the entries between them are
			// interpolated and rounded. For example, index 11 is 30 × 11/12 = 27.5 → 28, and index
			// 24 is 30 + 30 × 12/13 ≈ 57.7 → 58.
			settings.CalculateMatrices();

			Assert.Equal(new[] { 0, 30, 60, 90, 120 }, new[] { settings.CurrentMatrix[0], settings.CurrentMatrix[12], settings.CurrentMatrix[25], settings.CurrentMatrix[38], settings.CurrentMatrix[50] });
			Assert.Equal(new[] { 100, 75, 50, 25, 0 }, new[] { settings.CapacityMatrix[0], settings.CapacityMatrix[12], settings.CapacityMatrix[25], settings.CapacityMatrix[38], settings.CapacityMatrix[50] });
			// 27.5, 57.7 and 117.5: one step short of the next point, no jump onto it.
			Assert.Equal(28, settings.CurrentMatrix[11]);
			Assert.Equal(58, settings.CurrentMatrix[24]);
			Assert.Equal(118, settings.CurrentMatrix[49]);
			// In the falling capacity run, index 49 is 25 − 25 × 11/12 ≈ 2.1 → 2.
			Assert.Equal(2, settings.CapacityMatrix[49]);

			// The copy must not share the original's matrices: recalculating it with Current100
			// 130 leaves the original's last entry at 120.
			var copy = settings.Copy();
			copy.Current100 = 130;
			copy.CalculateMatrices();
			Assert.Equal(120, settings.CurrentMatrix[50]);
		}

		public enum Shade
		{
			Light,
			Dark
		}

		/// <summary>
		/// One property of each type the round trip checks, including long, decimal, DateTime, Guid
		/// and an enum.
		/// </summary>
		public class Sample : BaseSerializeObject
		{
			public string Id { get; set; }
			public string Name { get; set; }
			public int Count { get; set; }
			public long Big { get; set; }
			public double Ratio { get; set; }
			public float Part { get; set; }
			public decimal Price { get; set; }
			public bool On { get; set; }
			public DateTime When { get; set; }
			public Guid Key { get; set; }
			public Shade Shade { get; set; }
		}

		[Fact]
		public void ASerializedObjectReadsBackEqualInAnyCulture()
		{
			var sample = new Sample
			{
				Id = "skipped", Name = "cell", Count = -42, Big = -5000000000, Ratio = 0.1 + 0.2, Part = 1.5f,
				Price = -12.345m, On = true, When = new DateTime(636000000000000123, DateTimeKind.Utc),
				Key = Guid.NewGuid(), Shade = Shade.Dark
			};
			var culture = Thread.CurrentThread.CurrentCulture;
			string xml;
			try
			{
				// de-DE writes a comma as the decimal separator, so a culture-bound writer would
				// produce text that the original culture reads differently.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				xml = sample.SerializeXml().ToString();
			}
			finally
			{
				// Restored in finally, so a failing write cannot leave the thread in de-DE for the
				// tests that follow.
				Thread.CurrentThread.CurrentCulture = culture;
			}

			var read = new Sample();
			read.DeserializeXml(xml);

			Assert.Contains("<Shade>Dark</Shade>", xml);
			// Id was set but reads back null, so it is not carried through the round trip.
			Assert.Null(read.Id);
			Assert.Equal(sample.Name, read.Name);
			Assert.Equal(sample.Count, read.Count);
			Assert.Equal(sample.Big, read.Big);
			Assert.Equal(sample.Ratio, read.Ratio);
			Assert.Equal(sample.Part, read.Part);
			Assert.Equal(sample.Price, read.Price);
			Assert.True(read.On);
			Assert.Equal(sample.When, read.When);
			Assert.Equal(DateTimeKind.Utc, read.When.Kind);
			Assert.Equal(sample.Key, read.Key);
			Assert.Equal(Shade.Dark, read.Shade);
			// Assert.Throws matches the type exactly, so the reader has to throw Exception itself,
			// not a subclass, for an element it does not expect.
			Assert.Throws<Exception>(() => new Sample().DeserializeXml("<Other />"));
		}
	}
}
