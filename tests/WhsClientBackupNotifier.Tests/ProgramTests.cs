namespace JalraNo.WhsClientBackupNotifier.Tests
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using netDumbster.smtp;
    using Xunit;

    /// <summary>
    /// The program run as Task Scheduler runs it, against the Windows Home Server stand-in and an SMTP server
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Machine GUIDs: notifications that share one are about the same computer, which is how
        /// later notifications replace earlier ones.
        /// </summary>
        private const string Study = "8c1f5a0e-3b2d-4d6a-9f1e-2a7b4c6d8e01";
        private const string Laptop = "5e2d7c90-1a4b-4c3e-8d2f-6b9a0c1e2f02";

        /// <summary>
        /// Started on a port that FreePort found unused; each run's config is rewritten to this
        /// port.
        /// </summary>
        private readonly SimpleSmtpServer smtp = SimpleSmtpServer.Start(FreePort());

        public void Dispose()
        {
            this.smtp.Dispose();
        }

        [Fact]
        public void StatusReport_IsMailedAndPrinted()
        {
            XElement laptop = Notifier.Machine("LAPTOP", Laptop);
            // The laptop is made busy, failed, critical and older, so the report must show
            // "Failed", "Critical" and "Backup is running".
            laptop.SetAttributeValue("IsBusy", "true");
            laptop.SetAttributeValue("LastStatus", "2");
            laptop.SetAttributeValue("Health", "3");
            laptop.SetAttributeValue("LastGoodBackupTime", "2026-12-01T02:00:00Z");

            // Two computers on the server, matching the two machines notified.
            var run = Notifier.Run(2, new[] { Notifier.Machine("STUDY-PC", Study), laptop }, Notifier.Config(this.smtp.Configuration.Port));

            Assert.Equal(0, run.ExitCode);
            SmtpMessage mail = Assert.Single(this.smtp.ReceivedEmail);
            Assert.Equal("whs@localhost", mail.FromAddress.Address);
            Assert.Equal(new[] { "admin@localhost" }, mail.ToAddresses.Select(a => a.Address));
            Assert.Equal("WHS Client Backup Report", mail.Subject);
            string report = Body(mail);
            // The IP ends in the name's length: STUDY-PC gives .8 and LAPTOP gives .6. The
            // notification pads the name with spaces, but the report shows it trimmed. TZ is UTC,
            // so 02:00Z prints as 02:00 in this process's date format.
            Assert.Equal(
                "STUDY-PC (192.0.2.8) STUDY-PC desk\n---------------------------------\nLast Good Backup: " + new DateTime(2026, 12, 10, 2, 0, 0) + "\n"
                + "Last Backup Status: Succeeded\nCurrent Health Status: Healthy\n\n"
                + "LAPTOP (192.0.2.6) LAPTOP desk\n---------------------------------\nLast Good Backup: " + new DateTime(2026, 12, 1, 2, 0, 0) + "\n"
                + "Last Backup Status: Failed\nCurrent Health Status: Critical\nBackup is running\n",
                report);
            // The same report is also printed after the subject line.
            Assert.StartsWith("WHS Client Backup Report ", run.Output);
            Assert.Contains(report, run.Output);
        }

        [Fact]
        public void Notifications_LaterReplaceEarlier_OthersAndIncompleteOnesAreLeftOut()
        {
            XElement otherClass = Notifier.Machine("PRINTER", "11111111-2222-3333-4444-555555555555");
            otherClass.SetAttributeValue("class", "WHS.Backup.Volume");
            XElement otherEvent = Notifier.Machine("GONE-PC", "66666666-7777-8888-9999-000000000000");
            otherEvent.SetAttributeValue("event", "Removed");
            XElement earlier = Notifier.Machine("STUDY-PC", Study);
            earlier.SetAttributeValue("LastStatus", "2");
            XElement incomplete = Notifier.Machine("STUDY-PC", Study);
            // Dropping Health leaves a notification that the program reports with "Error: " and
            // skips. The later full STUDY-PC notification then replaces the earlier Failed one, so
            // "Failed" never appears.
            incomplete.SetAttributeValue("Health", null);

            var run = Notifier.Run(
                2,
                new[] { otherClass, otherEvent, earlier, incomplete, Notifier.Machine("STUDY-PC", Study), Notifier.Machine("LAPTOP", Laptop) },
                Notifier.Config(this.smtp.Configuration.Port));

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Error: ", run.Output);
            string report = Body(Assert.Single(this.smtp.ReceivedEmail));
            // Matches each heading line, a name followed by " (", so the report must list exactly
            // these two machines, in this order.
            Assert.Equal(new[] { "STUDY-PC", "LAPTOP" }, Regex.Matches(report, @"^(\S+) \(", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.DoesNotContain("Failed", report);
        }

        [Fact]
        public void Settings_DebugCopyAndLocalTimes()
        {
            XElement[] study = { Notifier.Machine("STUDY-PC", Study) };
            // Tokyo is UTC+9, so 02:00Z becomes 11:00 local, and the debug address receives the
            // mail as Bcc.
            var local = Notifier.Run(1, study, Notifier.Config(this.smtp.Configuration.Port).Replace("smtpDebugCcTo=\"\"", "smtpDebugCcTo=\"debug@localhost\""), "Asia/Tokyo");

            Assert.Equal(0, local.ExitCode);
            SmtpMessage mail = Assert.Single(this.smtp.ReceivedEmail);
            Assert.Equal(new[] { "debug@localhost" }, mail.BccAddresses.Select(a => a.Address));
            Assert.Contains("Last Good Backup: " + new DateTime(2026, 12, 10, 11, 0, 0), Body(mail));

            // Clears the first run's mail so Assert.Single sees only the second run's.
            this.smtp.ClearReceivedEmail();
            // With local conversion off, the time stays 02:00 even in Tokyo, and the default empty
            // debug address adds no Bcc.
            var asGiven = Notifier.Run(1, study, Notifier.Config(this.smtp.Configuration.Port).Replace("convertTimesToLocal=\"true\"", "convertTimesToLocal=\"false\""), "Asia/Tokyo");

            Assert.Equal(0, asGiven.ExitCode);
            mail = Assert.Single(this.smtp.ReceivedEmail);
            Assert.Empty(mail.BccAddresses);
            Assert.Contains("Last Good Backup: " + new DateTime(2026, 12, 10, 2, 0, 0), Body(mail));
        }

        [Fact]
        public void ExitCodes_TellTheSchedulerWhatFailed()
        {
            XElement[] study = { Notifier.Machine("STUDY-PC", Study) };
            string config = Notifier.Config(this.smtp.Configuration.Port);

            var offServer = Notifier.Run(null, study, config);
            Assert.Equal((int)Error.WhsCommunicationFailed, offServer.ExitCode);
            Assert.Contains("must be installed on your server", offServer.Output);

            // Strips every tag that mentions whsConfiguration, so the config section is missing.
            Assert.Equal((int)Error.ConfigParseError, Notifier.Run(1, study, Regex.Replace(config, "<[^<>]*whsConfiguration[^<>]*>", string.Empty)).ExitCode);
            // A second free port has no SMTP server listening, so sending fails.
            Assert.Equal((int)Error.EmailOutFailed, Notifier.Run(1, study, Notifier.Config(FreePort())).ExitCode);

            // When the tests run as root, setpriv runs the program as nobody.
            var notAdministrator = Notifier.Run(1, study, config, asNobody: true);
            Assert.Equal((int)Error.NotAnAdministrator, notAdministrator.ExitCode);
            Assert.Contains("must be run as Administrator", notAdministrator.Output);
            // None of these failing runs may send mail.
            Assert.Empty(this.smtp.ReceivedEmail);
        }

        private static string Body(SmtpMessage mail)
        {
            // Normalizes CRLF and surrounding newlines to end in exactly one "\n", as the expected
            // strings do.
            return mail.MessageParts[0].BodyData.Replace("\r\n", "\n").Trim('\n') + "\n";
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and released for the
            // caller.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
