using System;
using System.Diagnostics;
using System.IO;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Security;
using MimeKit;

namespace MailKit.Extensions.Tests
{
    /// <summary>
    /// Starts the local Dovecot from dovecot.conf (a second start is refused and does no harm) and
    /// fills a fresh user's INBOX with the messages "Message 1" to "Message 12", in that order.
    /// </summary>
    public class MailServer
    {
        public const int Total = 12;
        private readonly string user = "test" + Guid.NewGuid().ToString("N");

        public MailServer()
        {
            var start = new ProcessStartInfo("dovecot") { ArgumentList = { "-c", Path.Combine(AppContext.BaseDirectory, "dovecot.conf") } };
            Process.Start(start).WaitForExit();

            using (var client = Imap())
            {
                for (var i = 1; i <= Total; i++)
                {
                    var message = new MimeMessage { Subject = "Message " + i, Body = new TextPart("plain") { Text = "Body " + i } };
                    message.From.Add(new MailboxAddress("Sender", "sender@example.com"));
                    client.Inbox.Append(new AppendRequest(message));
                }
            }
        }

        public ImapClient Imap()
        {
            var client = new ImapClient();
            client.Connect("127.0.0.1", 10143, SecureSocketOptions.None);
            client.Authenticate(user, "secret");
            return client;
        }

        /// <summary>Logs in as the filled user, or as another user such as a new one whose mailbox is empty.</summary>
        public Pop3Client Pop3(string mailbox = null)
        {
            var client = new Pop3Client();
            client.Connect("127.0.0.1", 10110, SecureSocketOptions.None);
            client.Authenticate(mailbox ?? user, "secret");
            return client;
        }
    }
}
