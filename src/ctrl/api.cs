/*
 * Builds a plain-text MIME message from the caller's addresses, subject and text, and sends it
 * through a MailKit SMTP client. The host and port are read from configuration on every call, so a
 * changed config.txt takes effect on the next mail.
 */
using DORROLOR.business;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using System;

namespace DORROLOR.ctrl
{
    public class api
    {
        /// <summary>
        /// Sends a plain-text mail through the SMTP server of config.txt (email_addr_smtp_host,
        /// email_addr_smtp_portno). A failure is printed and gives false.
        /// </summary>
        public static bool email_mime(string _to_addr, string _subject, string _text, string _display_name, string _from_addr)
        {
            try
            {
                var message = new MimeMessage();
                // A null display name becomes an empty one, so only the address shows as the
                // sender.
                message.From.Add(new MailboxAddress(_display_name ?? "", _from_addr));
                // MailboxAddress.Parse throws on a malformed recipient, and the catch below turns
                // that into false.
                message.To.Add(MailboxAddress.Parse(_to_addr));
                message.Subject = _subject;
                message.Body = new TextPart("plain") { Text = _text };

                using (var client = new SmtpClient())
                {
                    client.Connect(_io._config_value("email_addr_smtp_host"), convert._to_int(_io._config_value("email_addr_smtp_portno")), SecureSocketOptions.None);
                    client.Send(message);
                    // Disconnect(true) sends QUIT to the server before the client is disposed.
                    client.Disconnect(true);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }
    }
}
