/*
 * Turns the collected client backup states into the plain-text report body that Program prints and
 * emails, with one block per client in list order.
 */
namespace JalraNo.WhsClientBackupNotifier
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Convenience methods for string manipulation
    /// </summary>
    public static class StringHelper
    {

        /// <summary>
        /// Creates a string from a List of ClientBackupStates with new lines to separate values
        /// </summary>
        public static string StringifyClientBackupStates(List<ClientBackupState> states)
        {
            // An empty list yields an empty string, and Program still sends the email with that
            // empty body.
            string output = string.Empty;

            foreach (ClientBackupState state in states)
            {
                // The header line for each client is the machine name, then its IP address in
                // parentheses, then the description, followed by a dashed rule.
                output += string.Format("{0} ({1}) {2}", state.MachineName, state.IpAddress, state.Description) + Environment.NewLine;
                output += "---------------------------------" + Environment.NewLine;
                // The convertTimesToLocal setting decides whether the notification timestamp is
                // shown as received or first passed through ToLocalTime.
                if (WhsConfiguration.Settings.ConvertTimesToLocal)
                {
                    output += string.Format("Last Good Backup: {0}", state.LastGoodBackupTime.ToLocalTime()) + Environment.NewLine;
                }
                else
                {
                    output += string.Format("Last Good Backup: {0}", state.LastGoodBackupTime) + Environment.NewLine;
                }
                output += string.Format("Last Backup Status: {0}", state.LastStatus) + Environment.NewLine;
                output += string.Format("Current Health Status: {0}", state.Health) + Environment.NewLine;

                if (state.IsBusy)
                {
                    output += "Backup is running" + Environment.NewLine;
                }

                // A blank line separates each client's block from the next.
                output += Environment.NewLine;
            }

            return output;
        }
    }
}
