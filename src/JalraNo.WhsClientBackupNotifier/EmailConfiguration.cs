/*
 * Holds the mail settings read from the "smtp" section of the application configuration file and
 * exposes them through one shared static instance. The instance is loaded once, when the class is
 * first used. Each property reads or writes the attribute of the same name in that section.
 * EmailHelper reads these values each time it builds and sends a message, and Program takes the
 * recipient and subject from here.
 */
namespace JalraNo.WhsClientBackupNotifier
{
    using System.Configuration;

    /// <summary>
    /// Configuration for sending emails from this client
    /// </summary>
    public class EmailConfiguration : ConfigurationSection
    {
        /// <summary>
        /// GetSection with an as-cast yields null when the "smtp" section is absent or is not
        /// declared with this type. Settings then returns null, and the first property access by a
        /// caller throws a NullReferenceException.
        /// </summary>
        private static EmailConfiguration settings = ConfigurationManager.GetSection("smtp") as EmailConfiguration;

        /// <summary>
        /// Shared instance used by EmailHelper and Program; the field is assigned only once, so
        /// this property keeps returning the section as it was first loaded.
        /// </summary>
        public static EmailConfiguration Settings
        {
            get
            {
                return EmailConfiguration.settings;
            }
        }

        [ConfigurationProperty("smtpServer")]
        public string SmtpServer
        {
            get
            {
                return (string)this["smtpServer"];
            }

            set
            {
                this["smtpServer"] = value;
            }
        }

        [ConfigurationProperty("smtpEnableSsl")]
        public bool SmtpEnableSsl
        {
            get
            {
                return (bool)this["smtpEnableSsl"];
            }

            set
            {
                this["smtpEnableSsl"] = value;
            }
        }

        [ConfigurationProperty("smtpPort")]
        public int SmtpPort
        {
            get
            {
                return (int)this["smtpPort"];
            }

            set
            {
                this["smtpPort"] = value;
            }
        }
        
        [ConfigurationProperty("smtpSubject")]
        public string SmtpSubject
        {
            get
            {
                return (string)this["smtpSubject"];
            }

            set
            {
                this["smtpSubject"] = value;
            }
        }

        [ConfigurationProperty("smtpMailFrom")]
        public string SmtpMailFrom
        {
            get
            {
                return (string)this["smtpMailFrom"];
            }

            set
            {
                this["smtpMailFrom"] = value;
            }
        }

        [ConfigurationProperty("smtpMailTo")]
        public string SmtpMailTo
        {
            get
            {
                return (string)this["smtpMailTo"];
            }

            set
            {
                this["smtpMailTo"] = value;
            }
        }

        /// <summary>
        /// When set, this address is put in the Bcc list of every message EmailHelper sends, not
        /// the Cc list.
        /// </summary>
        [ConfigurationProperty("smtpDebugCcTo")]
        public string SmtpDebugCcTo
        {
            get
            {
                return (string)this["smtpDebugCcTo"];
            }

            set
            {
                this["smtpDebugCcTo"] = value;
            }
        }

        [ConfigurationProperty("smtpAuthentication")]
        public bool SmtpAuthentication
        {
            get
            {
                return (bool)this["smtpAuthentication"];
            }

            set
            {
                this["smtpAuthentication"] = value;
            }
        }

        [ConfigurationProperty("smtpAuthUser")]
        public string SmtpAuthUser
        {
            get
            {
                return (string)this["smtpAuthUser"];
            }

            set
            {
                this["smtpAuthUser"] = value;
            }
        }
        [ConfigurationProperty("smtpAuthPass")]
        public string SmtpAuthPass
        {
            get
            {
                return (string)this["smtpAuthPass"];
            }

            set
            {
                this["smtpAuthPass"] = value;
            }
        }

        /// <summary>
        /// Assigned directly to SmtpClient.Timeout, which counts in milliseconds, so 30000 means
        /// thirty seconds.
        /// </summary>
        [ConfigurationProperty("smtpTimeOut")]
        public int SmtpTimeOut
        {
            get
            {
                return (int)this["smtpTimeOut"];
            }

            set
            {
                this["smtpTimeOut"] = value;
            }
        }
    }
}
