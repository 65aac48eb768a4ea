/*
 * Builds one plain-text message and sends it over SMTP. The sender, server, port, SSL, timeout and
 * credentials come from EmailConfiguration.Settings, and callers supply the recipients, subject,
 * body and attachments. Program calls it once with the formatted backup report.
 */
namespace JalraNo.WhsClientBackupNotifier
{
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Mail;

    /// <summary>
    /// Convenience methods for sending email
    /// </summary>
    public static class EmailHelper
    {
        /// <summary>
        /// Sends an email based upon the passed in parameters
        /// </summary>
        public static void SendEmail(string toAddress, string ccAddress, string bccAddress, string subject, string body, List<Attachment> attachments)
        {
            MailMessage message = new MailMessage();

            message.From = new MailAddress(EmailConfiguration.Settings.SmtpMailFrom);
            // MailAddressCollection.Add accepts a comma-separated list, so one string can name
            // several recipients.
            message.To.Add(toAddress);

            if (!string.IsNullOrEmpty(ccAddress))
            {
                message.CC.Add(ccAddress);
            }

            if (!string.IsNullOrEmpty(bccAddress))
            {
                message.Bcc.Add(bccAddress);
            }

            // The configured debug address is blind-copied whenever it is set, in addition to any
            // bcc passed in.
            if (!string.IsNullOrEmpty(EmailConfiguration.Settings.SmtpDebugCcTo))
            {
                message.Bcc.Add(EmailConfiguration.Settings.SmtpDebugCcTo);
            }

            message.Subject = subject;
            message.Body = body;
            message.IsBodyHtml = false;

            // A null list means no attachments, and null entries inside the list are skipped.
            if (attachments != null)
            {
                foreach (Attachment attachment in attachments)
                {
                    if (attachment != null)
                    {
                        message.Attachments.Add(attachment);
                    }
                }
            }

            SmtpClient client = new SmtpClient(EmailConfiguration.Settings.SmtpServer);
            client.Port = EmailConfiguration.Settings.SmtpPort;
            client.EnableSsl = EmailConfiguration.Settings.SmtpEnableSsl;
            client.Timeout = EmailConfiguration.Settings.SmtpTimeOut;

            // Without authentication, the client keeps its default credential setting.
            if (EmailConfiguration.Settings.SmtpAuthentication)
            {
                NetworkCredential credentials = new NetworkCredential(
                    EmailConfiguration.Settings.SmtpAuthUser,
                    EmailConfiguration.Settings.SmtpAuthPass);

                client.UseDefaultCredentials = false;
                client.Credentials = credentials;
            }

            // Send blocks until the message is handed over or the timeout expires. SMTP failures
            // raise SmtpException, which Program turns into its email exit code.
            client.Send(message);
        }
    }
}
