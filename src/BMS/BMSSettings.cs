/*
 * Persists battery-management settings as an XML file under the roaming application-data folder.
 * Save copies each setting off a BatteryManagement object into a new BMSSettings, serializes it
 * through the base class's SerializeXml and writes the text. Load reads that file, parses it back
 * through DeserializeXml and copies the values onto the given object. The three enum settings are
 * stored as plain ints and cast back on load. Loading does nothing when the file is missing, so
 * the object keeps whatever values it already had.
 */
using System;
using _briteRia.Helpers;
using _LORLALORCore.Model;
using System.IO;
using System.Xml.Linq;

namespace BMS
{
    public class BMSSettings: BaseSerializeObject
    {
        /// <summary>
        /// Used both as the settings folder name and as the prefix of the file name.
        /// </summary>
        private static string applicationName = "123Injection";

        // app data path
		private static string _appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Static fields are initialized in textual order, so each path must stay below the one it
        /// combines; if it were moved above, it would see null and Path.Combine would throw.
        /// </summary>
        private static string _calladexAppData = Path.Combine(_appDataPath, "Calladex");
		private static string _settingsPath = Path.Combine(_calladexAppData, applicationName);
        /// <summary>
        /// For example, &lt;ApplicationData&gt;\Calladex\123Injection\123InjectionSettings.xml.
        /// </summary>
        private static string _settingsFile = Path.Combine(_settingsPath, applicationName + "Settings.xml");

		// constructors
		public BMSSettings()
		{}

		// properties
        public int NrCells { get; set; }
        public int VoltageScaleNr { get; set; }
        public int CurrentSensorNr { get; set; }
        public int CellCapacity { get; set; }
        public DateTime ChargeStartTime { get; set; }
        public DateTime ChargeStopTime { get; set; }
        public int MaxChargeCurrent { get; set; }
        public int MinChargeCurrent { get; set; }
        public double MinCellVoltage { get; set; }
        public double MaxCellVoltage { get; set; }
        public double BypassVoltage { get; set; }
        public double RechargeTreshold { get; set; }
        public int MaxCellTemperature { get; set; }
        public int MinCellTemperature { get; set; }
        public int ChargeAlgorithm { get; set; }

        // methods
        public static void Load(BatteryManagement bms)
        {
            if (File.Exists(_settingsFile))
            {
                // Calls the FileInfo overload, which returns null only when the file is absent;
                // malformed XML is not caught here and surfaces as an exception from
                // XDocument.Parse.
                BMSSettings bmsSettings = BMSSettings.Load(new FileInfo(_settingsFile));
                if (bmsSettings == null) return;

                bms.NrCells = bmsSettings.NrCells;
                bms.VoltageScaleNr = bmsSettings.VoltageScaleNr;
                bms.CurrentSensorNr = bmsSettings.CurrentSensorNr;
                bms.CellCapacity = bmsSettings.CellCapacity;
                bms.ChargeStartTime = bmsSettings.ChargeStartTime;
                bms.ChargeStopTime = bmsSettings.ChargeStopTime;
                // Casting an int to an enum does not check the value, so a number not defined in
                // the enum is passed on unchanged.
                bms.MaxChargeCurrent = (MaxChargeCurrent)bmsSettings.MaxChargeCurrent;
                bms.MinChargeCurrent = (MinChargeCurrent)bmsSettings.MinChargeCurrent;
                bms.MinCellVoltage = bmsSettings.MinCellVoltage;
                bms.MaxCellVoltage = bmsSettings.MaxCellVoltage;
                bms.BypassVoltage = bmsSettings.BypassVoltage;
                bms.RechargeTreshold = bmsSettings.RechargeTreshold;
                bms.MaxCellTemperature = bmsSettings.MaxCellTemperature;
                bms.MinCellTemperature = bmsSettings.MinCellTemperature;
                bms.ChargeAlgorithm = (ChargeAlgorithms)bmsSettings.ChargeAlgorithm;
            }
        }

        public static void Save(BatteryManagement bms)
        {
            // A fresh settings object is built rather than reusing a loaded one, so the file holds
            // exactly the current state of bms.
            BMSSettings bmsSettings = new BMSSettings();

            bmsSettings.NrCells = bms.NrCells;
            bmsSettings.VoltageScaleNr = bms.VoltageScaleNr;
            bmsSettings.CurrentSensorNr = bms.CurrentSensorNr;
            bmsSettings.CellCapacity = bms.CellCapacity;
            bmsSettings.ChargeStartTime = bms.ChargeStartTime;
            bmsSettings.ChargeStopTime = bms.ChargeStopTime;
            bmsSettings.MaxChargeCurrent = (int)bms.MaxChargeCurrent;
            bmsSettings.MinChargeCurrent = (int)bms.MinChargeCurrent;
            bmsSettings.MinCellVoltage = bms.MinCellVoltage;
            bmsSettings.MaxCellVoltage = bms.MaxCellVoltage;
            bmsSettings.BypassVoltage = bms.BypassVoltage;
            bmsSettings.RechargeTreshold = bms.RechargeTreshold;
            bmsSettings.MaxCellTemperature = bms.MaxCellTemperature;
            bmsSettings.MinCellTemperature = bms.MinCellTemperature;
            bmsSettings.ChargeAlgorithm = (int)bms.ChargeAlgorithm;

            // Because serialization runs first, a failure here leaves the old file in place, since
            // the delete below has not yet run.
            string result = bmsSettings.ToXmlDoc();
            if (File.Exists(_settingsFile)) { File.Delete(_settingsFile); }
            // On first save this also creates the Calladex parent folder.
            if(!Directory.Exists(_settingsPath)) { Directory.CreateDirectory(_settingsPath); }
            
            File.WriteAllText(_settingsFile, result);
        }
        
        public static BMSSettings Parse(String pXml)
		{
			BMSSettings bms = new BMSSettings();
			bms.FromXmlDoc(pXml);
			return bms;
		}

		/// <summary>
		/// Takes the FileInfo only for its full path; existence is checked again on disk rather
		/// than relying on FileInfo's cached state.
		/// </summary>
		public static BMSSettings Load(FileInfo pPath)
		{
			if (!File.Exists(pPath.FullName))
				return null;

			string xml = File.ReadAllText(pPath.FullName);
			return BMSSettings.Parse(xml);
		}

		public void FromXmlDoc(string pText)
		{
			XDocument xml = XDocument.Parse(pText);
			this.DeserializeXml(xml);
		}

		public string ToXmlDoc()
		{
			XElement xml = this.SerializeXml();
			XDocument doc = new XDocument(
					new XDeclaration("1.0", "utf-8", "yes"),
						xml
					);
			return doc.ToString();
		}
    }
}
