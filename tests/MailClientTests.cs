/*
 * Runs the IMAP and POP3 extension methods against a local server. The server's inbox holds
 * "Message 1" to "Message 12", and the tests compare the returned subjects with expected lists.
 * They cover the newest-first and folder orders, counts larger than the mailbox, a missing folder,
 * an empty mailbox and a client that never connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MimeKit;
using Xunit;

namespace MailKit.Extensions.Tests
{
    /// <summary>
    /// IClassFixture builds one MailServer for the whole class, so the twelve messages are added
    /// once and every test only reads them.
    /// </summary>
    public class MailClientTests : IClassFixture<MailServer>
    {
        private readonly MailServer server;

        public MailClientTests(MailServer server)
        {
            this.server = server;
        }

        private static string[] Subjects(IEnumerable<MimeMessage> messages) => messages.Select(message => message.Subject).ToArray();

        // The subjects "Message first" to "Message last", counting down when first is greater.
        private static string[] Numbered(int first, int last)
        {
            // For example, Numbered(12, 10) gives a step of -1 and Range(0, 3), which yields
            // Message 12, 11 and 10.
            var step = first <= last ? 1 : -1;
            return Enumerable.Range(0, Math.Abs(last - first) + 1).Select(i => "Message " + (first + i * step)).ToArray();
        }

        [Fact]
        public void ImapGetLastMessagesGivesTheNewestFirst()
        {
            using (var client = server.Imap())
            {
                Assert.Equal(Numbered(12, 10), Subjects(client.GetLastMessages("inbox", 3)));
                // Asking for more than the folder holds returns all twelve messages, still newest
                // first, with no error.
                Assert.Equal(Numbered(12, 1), Subjects(client.GetLastMessages("inbox", MailServer.Total + 5)));
                // A missing folder throws here, while GetFirstMessages returns null for the same
                // case.
                Assert.Throws<FolderNotFoundException>(() => client.GetLastMessages("NoSuchFolder", 3));
            }
        }

        [Fact]
        public void ImapGetFirstMessagesGivesFolderOrder()
        {
            using (var client = server.Imap())
            {
                Assert.Equal(Numbered(1, 3), Subjects(client.GetFirstMessages("inbox", 3)));
                Assert.Equal(Numbered(1, 12), Subjects(client.GetFirstMessages("inbox", MailServer.Total + 5)));
                Assert.Null(client.GetFirstMessages("NoSuchFolder", 3));
            }
        }

        [Fact]
        public void Pop3GetLastMessagesGivesTheLastInMailboxOrder()
        {
            using (var client = server.Pop3())
            {
                // Unlike IMAP, the last three POP3 messages come oldest first: Message 10, 11, 12.
                Assert.Equal(Numbered(10, 12), Subjects(client.GetLastMessages(3)));
                Assert.Equal(Numbered(1, 12), Subjects(client.GetLastMessages(MailServer.Total + 5)));
            }
            // A new random user name logs in to a mailbox with no messages, and the call gives an
            // empty sequence rather than null.
            using (var empty = server.Pop3("empty" + Guid.NewGuid().ToString("N")))
            {
                Assert.Empty(empty.GetLastMessages(3));
            }
        }

        [Fact]
        public void Pop3GetFirstMessagesGivesTheFirstInMailboxOrder()
        {
            using (var client = server.Pop3())
            {
                Assert.Equal(Numbered(1, 3), Subjects(client.GetFirstMessages(3)));
                Assert.Equal(Numbered(1, 12), Subjects(client.GetFirstMessages(MailServer.Total + 5)));
            }
            using (var empty = server.Pop3("empty" + Guid.NewGuid().ToString("N")))
            {
                Assert.Empty(empty.GetFirstMessages(3));
            }
        }

        [Fact]
        public void ClientsThatAreNotConnectedGiveNull()
        {
            // Before Connect, each method returns null instead of throwing, and each can be called
            // with its default arguments.
            Assert.Null(new ImapClient().GetLastMessages());
            Assert.Null(new ImapClient().GetFirstMessages());
            Assert.Null(new Pop3Client().GetLastMessages());
            Assert.Null(new Pop3Client().GetFirstMessages());
        }
    }
}
