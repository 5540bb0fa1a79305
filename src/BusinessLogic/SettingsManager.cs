/*
 * Keeps one shared BSASettings object, read from an XML file under the user's application-data
 * folder and written back on request. The first read of Instance builds the manager, which loads
 * the file with DataContractSerializer; a missing or unreadable file yields default settings
 * rather than an error. Callers change the object from NearmissSettings and then call SaveConfig
 * to persist it as indented XML.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    class SettingsManager
    {
        private static SettingsManager _instance = null;
        /// <summary>
        /// Every path through LoadConfig assigns this, either from the file or as a fresh default
        /// object.
        /// </summary>
        private BSASettings nearmissSettings;

        private SettingsManager()
        {
            LoadConfig();
        }

        /// <summary>
        /// Gets the singleton instance of the SettingsManager
        /// </summary>
        public static SettingsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The constructor runs LoadConfig, so the file is read once, on first access.
                    _instance = new SettingsManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Gets the full path and name for the config file
        /// </summary>
        /// <returns> The full path and name of the config file</returns>
        protected string getConfigFileName()
        {
            // Resolves to <ApplicationData>\SampleVendor\BSA.xml.
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"SampleVendor"), @"BSA.xml");
        }

        protected void LoadConfig()
        {
            string filename = getConfigFileName();
            if (!File.Exists(filename))
            {
                // No file, e.g. on first run: defaults are used and nothing is written until
                // SaveConfig.
                nearmissSettings = new BSASettings();
                return;
            }
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                {
                    using (XmlDictionaryReader xdr = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas()))
                    {
                        DataContractSerializer dcs = new DataContractSerializer(typeof(BSASettings));
                        // With verifyObjectName true, a root element that does not match the
                        // BSASettings contract throws, which lands in the catch below.
                        nearmissSettings = (BSASettings)dcs.ReadObject(xdr , true);
                        nearmissSettings.CheckAndCorrect();
                        xdr.Close();
                    }
                    fs.Close();
                }
            }
            catch (Exception)
            {
                // Any read or parse failure falls back to defaults; the bad file stays until a
                // save overwrites it.
                nearmissSettings = new BSASettings();
            }
        }

        public void SaveConfig()
        {
            SaveConfig(getConfigFileName());
        }

        public void SaveConfig(string filename)
        {
            if (!Directory.Exists(Path.GetDirectoryName(filename)))
            {
                // Creates the folder on a first save.
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
            }
            XmlWriterSettings writersettings = new XmlWriterSettings();
            writersettings.Indent = true;
            using (XmlWriter xw = XmlWriter.Create(filename, writersettings))
            {
                DataContractSerializer dcs = new DataContractSerializer(typeof(BSASettings));
                dcs.WriteObject(xw, nearmissSettings);
                xw.Close();
            }
        }

        /// <summary>
        /// Returns the live object, so edits persist only after SaveConfig.
        /// </summary>
        public BSASettings NearmissSettings { get { return nearmissSettings; } }
    }
}
