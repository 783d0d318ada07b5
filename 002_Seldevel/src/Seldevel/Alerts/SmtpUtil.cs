/*
 * Sends alert emails through MailKit using the server's EmailSettings. SendEmail checks the return
 * address, SMTP server and recipients first, throwing MailConfigurationException before any
 * connection is made. It then builds a MIME message with a text body, an optional HTML body and
 * attachments. Last, it connects, authenticates if configured, sends and disconnects under a
 * shared 15-second timeout.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Annotations;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Seldevel.Settings.Server;

namespace Seldevel.Alerts
{
    /// <summary>
    /// SendEmail reads DataStream while building the message but never disposes it, so the caller
    /// keeps ownership.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SmtpAttachment
    {
        public string FileName { get; set; }
        public Stream DataStream { get; set; }
        public string ContentId { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    public static class SmtpUtil
    {
        /// <summary>
        /// Accepts the server certificate only when the TLS handshake reported no policy errors, so
        /// a name mismatch or untrusted chain makes the connect fail.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// The Content-ID an inline attachment of this file name gets (letters, digits, dots and dashes).
        /// </summary>
        public static string FileNameToContentId(string fileName)
        {
            // For example "report 1(a).png" becomes "report_1_a_.png"; each disallowed character
            // becomes one underscore, so the length is unchanged.
            return System.Text.RegularExpressions.Regex.Replace(fileName, @"[^A-Za-z0-9.\-]", "_");
        }

        public static async Task SendEmail(EmailSettings emailSettings, string to, string subject, string body, string htmlBody, System.Collections.Generic.IEnumerable<SmtpAttachment> attachments = null)
        {
            if (string.IsNullOrEmpty(emailSettings.ReturnAddress))
                throw new MailConfigurationException("Emails are not configured. Please enter an email address for the return address.");            
            
            var m = new MimeMessage();
            if (!MimeKit.InternetAddress.TryParse(System.Text.Encoding.UTF8.GetBytes(emailSettings.ReturnAddress), out var returnAddress))
                throw new MailConfigurationException("Server email return address is invalid: " + emailSettings.ReturnAddress + ". Emails are not configured properly.");

            if (string.IsNullOrEmpty(emailSettings.SmtpServer))
                throw new MailConfigurationException("Emails are not configured. Please enter an Smpt server address.");

            // The return address serves as both From and Reply-To.
            m.From.Add(returnAddress);
            m.ReplyTo.Add(returnAddress);

            foreach (var toAddr in to.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (MimeKit.InternetAddress.TryParse(toAddr, out var address))
                    m.To.Add(address);
                else
                    throw new MailConfigurationException("Invalid To address: " + toAddr);
            }

            // Reached when the To string is empty or holds only separators, such as ";,".
            if (m.To.Count == 0)
                throw new MailConfigurationException("No recipients exist: please enter at least one valid To address");

            m.Subject = subject;

            var bodyBuilder = new BodyBuilder();
            bodyBuilder.TextBody = body;
            
            // With an empty HTML body the message is text only.
            if (!string.IsNullOrEmpty(htmlBody))
                bodyBuilder.HtmlBody = htmlBody;

            if (attachments != null)
                foreach (var attachment in attachments)
                {
                    // Each ContentId is copied onto its MIME part so an HTML body can refer to
                    // that part.
                    var a = await bodyBuilder.Attachments.AddAsync(attachment.FileName, attachment.DataStream);
                    a.ContentId = attachment.ContentId;
                }

            m.Body = bodyBuilder.ToMessageBody();

            try
            {
                var timeout = TimeSpan.FromSeconds(15);
                // One token covers connect, authenticate and send together, so 15 seconds is the
                // total for all three, not per step.
                var cancellationTokenSource = new CancellationTokenSource(timeout);

                using (var smtp = new SmtpClient())
                {
                    smtp.ServerCertificateValidationCallback = ValidateServerCertificate;

                    var cancellationToken = cancellationTokenSource.Token;
                    // UseStartTls off gives None. On, with SMTP auth and a port other than 465, it
                    // forces StartTls. Otherwise Auto lets MailKit choose, which is SSL on port
                    // 465 and STARTTLS when the server offers it.
                    await smtp.ConnectAsync(emailSettings.SmtpServer, emailSettings.ServerPort, emailSettings.UseStartTls ? (emailSettings.UseSmtpAuth && emailSettings.ServerPort != 465 ? SecureSocketOptions.StartTls : SecureSocketOptions.Auto) : SecureSocketOptions.None, cancellationToken);
    
                    // Removing XOAUTH2 keeps AuthenticateAsync with a username and password from
                    // choosing that mechanism.
                    smtp.AuthenticationMechanisms.Remove("XOAUTH2");
    
                    if (emailSettings.UseSmtpAuth)
                    {
                        // This check runs after the connection is open, so missing credentials
                        // fail only after connecting.
                        if (string.IsNullOrEmpty(emailSettings.SmtpServerUsername) || string.IsNullOrEmpty(emailSettings.SmtpServerPassword))
                            throw new MailConfigurationException("You need to specify a username and password when using SMTP authentication.");
    
                        await smtp.AuthenticateAsync(emailSettings.SmtpServerUsername, emailSettings.SmtpServerPassword, cancellationToken);
                    }
                    await smtp.SendAsync(m, cancellationToken);
                    // Quits cleanly (true); this step is not bound to the timeout token.
                    await smtp.DisconnectAsync(true);
                }
            }
            catch (OperationCanceledException)
            {
                // Any cancellation, meaning the 15-second timeout in whichever step it hits,
                // becomes this generic Exception; other exceptions, MailConfigurationException
                // included, propagate unchanged.
                throw new Exception("Could not connect to SMTP server.");
            }
        }
    }
}
