namespace JalraNo.WhsClientBackupNotifier.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Runs WhsClientBackupNotifier.exe under Mono as Task Scheduler would: in a folder of its own,
    /// with its own config and its own Windows Home Server stand-in data
    /// </summary>
    public static class Notifier
    {
        /// <summary>
        /// The config that the build ships, WhsClientBackupNotifier.exe.config
        /// </summary>
        public static readonly string AppConfig = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WhsClientBackupNotifier.exe.config"));

        /// <summary>
        /// The shipped config with the SMTP server on that port, and a wait of at most a minute for the notifications
        /// </summary>
        public static string Config(int smtpPort)
        {
            // Each Replace matches the shipped attribute text exactly. If the shipped config
            // spells either attribute differently, nothing changes and the run uses port 8025 and
            // a five-minute wait. Config(2525) gives smtpPort="2525" and maxServiceWaitTime="1".
            return AppConfig.Replace("smtpPort=\"8025\"", "smtpPort=\"" + smtpPort + "\"").Replace("maxServiceWaitTime=\"5\"", "maxServiceWaitTime=\"1\"");
        }

        /// <summary>
        /// A WHS.Backup.Machine PropertiesChanged notification for a healthy machine whose last backup succeeded
        /// </summary>
        public static XElement Machine(string name, string guid)
        {
            return XElement.Parse(string.Format(
                "<notification class='WHS.Backup.Machine' event='PropertiesChanged' Guid='{0}' MachineName=' {1} ' Description='{1} desk' IpAddress='192.0.2.{2}'"
                + " IsOnline='true' IsJoined='true' IsConfigured='true' AllVolumesConfigured='true' AnyVolumesIncluded='true' JobsExist='true' IsBusy='false'"
                + " LastGoodBackupTime='2026-12-10T02:00:00Z' LastStatus='1' DiskUsed='1000' Health='1' />",
                guid,
                name,
                name.Length));
        }

        /// <summary>
        /// Runs the program against a server of that many computers sending those notifications (no server: WHS_STANDIN_DATA unset)
        /// and gives its exit code and console output
        /// </summary>
        public static (int ExitCode, string Output) Run(int? computers, XElement[] notifications, string config, string timeZone = "UTC", bool asNobody = false)
        {
            // Each run gets a fresh folder, so runs never share a config or server.xml.
            string folder = Path.Combine(Path.GetTempPath(), "WhsClientBackupNotifier-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            foreach (string file in new[] { "WhsClientBackupNotifier.exe", "WindowsHomeServer.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
            }

            File.WriteAllText(Path.Combine(folder, "WhsClientBackupNotifier.exe.config"), config);
            ProcessStartInfo start = new ProcessStartInfo("mono", "WhsClientBackupNotifier.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Only root can switch to nobody. For any other user, the program runs unchanged as
            // that user.
            if (asNobody && Environment.UserName == "root")
            {
                start.FileName = "setpriv";
                start.Arguments = "--reuid=nobody --regid=nogroup --clear-groups mono WhsClientBackupNotifier.exe";
            }

            start.EnvironmentVariables["TZ"] = timeZone;
            // An inherited WHS_STANDIN_DATA is dropped, so a run with null computers always finds
            // no server.
            start.EnvironmentVariables.Remove("WHS_STANDIN_DATA");
            if (computers != null)
            {
                string data = Path.Combine(folder, "server.xml");
                // The computer elements are empty because only their count is read. The
                // notifications follow in the order given, which is their delivery order.
                new XElement("server", Enumerable.Range(0, computers.Value).Select(c => new XElement("computer")), notifications).Save(data);
                start.EnvironmentVariables["WHS_STANDIN_DATA"] = data;
            }

            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, so a full pipe cannot block the child
                // while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Directory.Delete(folder, true);
                return (process.ExitCode, output);
            }
        }
    }
}
