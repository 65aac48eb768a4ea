/*
 * Runs once as a console job. It checks for administrator rights, counts the client computers
 * known to the home server, then subscribes to backup notifications and collects one state per
 * machine until every client has reported or the configured wait expires. The states are then
 * formatted, emailed and echoed to the console. Each failing stage ends the process with its own
 * Error exit code, and any other exception ends it with Error.Unknown. The notification handler
 * and the waiting loop share the static client list.
 */
namespace JalraNo.WhsClientBackupNotifier
{
    using System;
    using System.Collections.Generic;
    using System.Net.Mail;
    using System.Security.Principal;
    using System.Threading;
    using Microsoft.HomeServer.BackupConfiguration;
    using Microsoft.HomeServer.Notifications;

    public class Program
    {
        /// <summary>
        /// Filled by the notification handler and read by the waiting loop and the formatter; it
        /// holds at most one entry per machine Guid.
        /// </summary>
        private static List<ClientBackupState> _clients = new List<ClientBackupState>();
        private static int _clientCount;
        /// <summary>
        /// Set during static initialization, so the wait window counts from about program start,
        /// including the time spent on the earlier checks.
        /// </summary>
        private static DateTime _start = DateTime.Now;
        private static TimeSpan _maxWait;

        static void Main(string[] args)
        {
            try
            {
                // Must be Administrator to list client computers and to register for notifications
                if(!CurrentUserIsAdministrator())
                {
                    Console.WriteLine("Error: WhsClientBackupNotifier must be run as Administrator.");
                    // Environment.Exit ends the process here, so nothing below runs for a
                    // non-administrator.
                    Environment.Exit((int)Error.NotAnAdministrator);
                }
                
                // Get the Count of client computers configured on this WHS
                try
                {
                    // Only the array length is used; it becomes the number of distinct machines to
                    // wait for.
                    _clientCount = new Microsoft.HomeServer.SDK.Interop.v1.WHSInfoClass().GetClientComputerInfo().Length;
                }
                catch(NotImplementedException)
                {
                    Console.WriteLine("Error: WhsClientBackupNotifier must be installed on your server in C:\\Program Files\\Windows Home Server\\");
                    Environment.Exit((int)Error.WhsCommunicationFailed);
                }
                
                try
                {
                    // TimeSpan(days, hours, minutes, seconds), so a setting of 10 gives a
                    // ten-minute limit. A missing section throws here and exits with
                    // ConfigParseError.
                    _maxWait = new TimeSpan(0, 0, WhsConfiguration.Settings.MaxServiceWaitTime, 0);
                }
                catch(Exception ex)
                {
                    Console.WriteLine(string.Format("Error: {0}", ex.Message));
                    Console.WriteLine("Verify that WhsClientBackupNotifier.exe.config exists, is formatted correctly, and has all required elements.");
                    Environment.Exit((int)Error.ConfigParseError);
                }
                
                // Set up the event handler
                try
                {
                    EventSink sink = new EventSink();
                    sink.NotificationEvent += new EventSink.NotificationHandler(NotificationEventHandler);

                    // Let the event handler run until we have a state output for all of the configured clients
                    // Wait for a max of MaxServiceWaitTime minutes
                    while(_clients.Count < _clientCount && DateTime.Now < _start + _maxWait)
                    {
                        Thread.Sleep(500);
                    }

                    // If the loop timed out, the report covers only the machines that reported so
                    // far.
                    sink.Dispose();
                }
                catch(Exception ex)
                {
                    Console.WriteLine(string.Format("Error: {0}", ex.Message));
                    Environment.Exit((int)Error.WhsCommunicationFailed);
                }

                // Format the output and email it
                string output = StringHelper.StringifyClientBackupStates(_clients);
                try
                {
                    // SendEmail skips empty cc and bcc strings, and null means no attachments.
                    EmailHelper.SendEmail(
                        EmailConfiguration.Settings.SmtpMailTo,
                        string.Empty,
                        string.Empty,
                        EmailConfiguration.Settings.SmtpSubject, 
                        output,
                        null);
                }
                catch(SmtpException ex)
                {
                    Console.WriteLine(string.Format("Error: {0}", ex.Message));
                    Environment.Exit((int)Error.EmailOutFailed);
                }

                // Console output happens only after a successful send, headed by the subject and
                // the current time.
                Console.WriteLine(string.Format("{0} {1}", EmailConfiguration.Settings.SmtpSubject, DateTime.Now));
                Console.WriteLine();
                Console.WriteLine(output);

            }
            catch(Exception ex)
            {
                // Exit gratuitously at any unhandled exception, let Windows Task Scheduler know via exit code
                Console.WriteLine(string.Format("Error: {0}", ex.Message));
                Environment.Exit((int)Error.Unknown);
            }
            
            Environment.Exit((int)Error.Success);
        }

        /// <summary>
        /// Returns false when no Windows identity is available; otherwise it checks membership in
        /// the built-in Administrators role.
        /// </summary>
        private static bool CurrentUserIsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity != null)
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }

            return false;
        }

        private static void AddClientBackupState(ClientBackupState state)
        {
            // The notifier may send old notifications, so we'll overwrite the old with the new instead of just appending
            _clients.Remove(_clients.Find(c => c.Guid == state.Guid));
            _clients.Add(state);
        }

        private static void NotificationEventHandler(Object sender, NotificationEventArgs args)
        {
            try
            {
                // Only PropertiesChanged events for the WHS.Backup.Machine class produce a state;
                // all other notifications are ignored.
                if(args.Notification.GetClass() == "WHS.Backup.Machine")
                {
                    if(args.EventType == NotificationEventType.PropertiesChanged)
                    {
                        // Builds a new state from this notification's properties, trimming the
                        // name, description and IP strings, and replaces any earlier state for the
                        // same Guid.
                        AddClientBackupState(new ClientBackupState()
                        {
                            Guid = args.Notification.GetGuidProperty("Guid"),
                            MachineName = args.Notification.GetStringProperty("MachineName").Trim(),
                            Description = args.Notification.GetStringProperty("Description").Trim(),
                            IpAddress = args.Notification.GetStringProperty("IpAddress").Trim(),
                            IsOnline = args.Notification.GetBoolProperty("IsOnline"),
                            IsJoined = args.Notification.GetBoolProperty("IsJoined"),
                            IsConfigured = args.Notification.GetBoolProperty("IsConfigured"),
                            AllVolumesConfigured = args.Notification.GetBoolProperty("AllVolumesConfigured"),
                            AnyVolumesIncluded = args.Notification.GetBoolProperty("AnyVolumesIncluded"),
                            JobsExist = args.Notification.GetBoolProperty("JobsExist"),
                            IsBusy = args.Notification.GetBoolProperty("IsBusy"),
                            LastGoodBackupTime = args.Notification.GetDateTimeProperty("LastGoodBackupTime"),
                            LastStatus = (ClientJobStatus)args.Notification.GetUIntProperty("LastStatus"),
                            DiskUsed = args.Notification.GetLongProperty("DiskUsed"),
                            Health = (ClientHealth)args.Notification.GetUIntProperty("Health")
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                // Write every error instead of the behavior of just swallowing them
                Console.WriteLine(string.Format("Error: {0}", ex.Message));
            }
        }
    }
}
