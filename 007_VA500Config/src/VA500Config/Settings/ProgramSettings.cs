using System;
using System.IO;
using System.Xml.Serialization;

namespace VA500Config.Settings
{
    /// <summary>
    /// Settings kept between runs, in a small XML file in the user's application-data folder.
    /// </summary>
    public class ProgramSettings
    {
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VA500Config", "ProgramSettings.xml");
        private static ProgramSettings _instance;

        /// <summary>
        /// Loaded on first use; a missing or unreadable file gives empty settings.
        /// </summary>
        public static ProgramSettings Instance
        {
            get { return _instance ?? (_instance = Load()); }
        }

        /// <summary>
        /// Last update file chosen.
        /// </summary>
        public string UpdatePath { get; set; }

        private static ProgramSettings Load()
        {
            try
            {
                using (FileStream fs = File.OpenRead(FilePath))
                    return (ProgramSettings)new XmlSerializer(typeof(ProgramSettings)).Deserialize(fs);
            }
            catch (Exception)
            {
                return new ProgramSettings();
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (FileStream fs = File.Create(FilePath))
                new XmlSerializer(typeof(ProgramSettings)).Serialize(fs, this);
        }
    }
}
