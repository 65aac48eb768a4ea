/*
 * Reads the "whsConfiguration" section of the application configuration file into one shared
 * static instance. This gives Program its wait limit and StringHelper its time-display choice. A
 * missing section leaves Settings null.
 */
namespace JalraNo.WhsClientBackupNotifier
{
    using System.Configuration;

    /// <summary>
    /// Configuration for running this client
    /// </summary>
    public class WhsConfiguration : ConfigurationSection
    {
        private static WhsConfiguration settings = ConfigurationManager.GetSection("whsConfiguration") as WhsConfiguration;

        public static WhsConfiguration Settings
        {
            get
            {
                return WhsConfiguration.settings;
            }
        }


        /// <summary>
        /// The number of minutes Program waits for backup notifications; Program turns it into
        /// TimeSpan(0, 0, value, 0).
        /// </summary>
        [ConfigurationProperty("maxServiceWaitTime")]
        public int MaxServiceWaitTime
        {
            get
            {
                return (int)this["maxServiceWaitTime"];
            }

            set
            {
                this["maxServiceWaitTime"] = value;
            }
        }


        [ConfigurationProperty("convertTimesToLocal")]
        public bool ConvertTimesToLocal
        {
            get
            {
                return (bool)this["convertTimesToLocal"];
            }

            set
            {
                this["convertTimesToLocal"] = value;
            }
        }
    }
}
