/*
 * Checks GetBounceStatus on hand-built messages: the level it gives, from 0 for ordinary mail up
 * to 3, and the failed address it pulls from the body. Each case drives the call through the same
 * helpers and reads the file from the test output folder. The last case shows that a missing file
 * is an error.
 */
using System;
using System.IO;
using MimeKit;
using Xunit;

namespace MailKit.Extensions.Tests
{
    public class BounceStatusTests
    {
        /// <summary>
        /// Builds a message with one text part whose subtype is format; MailboxAddress.Parse lets
        /// from carry a display name as well as a bare address.
        /// </summary>
        private static MimeMessage Message(string from, string subject, string text, string format = "plain")
        {
            var message = new MimeMessage { Subject = subject, Body = new TextPart(format) { Text = text } };
            message.From.Add(MailboxAddress.Parse(from));
            return message;
        }

        /// <summary>
        /// Each case reads the file from the test output folder, so that file must be copied there.
        /// </summary>
        private static BounceStatus Status(MimeMessage message) => message.GetBounceStatus(AppContext.BaseDirectory);

        [Fact]
        public void PostfixBounceGivesLevelThreeAndTheFailedAddress()
        {
            // The failed address is the one in angle brackets on the line after "The mail system",
            // not the sender named earlier in the text.
            var status = Status(Message("MAILER-DAEMON@mx.example.org", "Undelivered Mail Returned to Sender",
                "Your message from sender@example.org could not be delivered.\n\n                   The mail system\n\n" +
                "<gone@example.net>: host mx.example.net said: 550 5.1.1 User unknown\n"));

            Assert.Equal(3, status.Level);
            Assert.Equal("gone@example.net", status.Email);
        }

        [Fact]
        public void YahooDkimBounceSelectorGivesLevelThree()
        {
            var message = Message("MAILER-DAEMON@yahoo.com", "Failure Notice", "Sorry, we were unable to deliver your message.");
            // No sender line or body text marks this as a bounce, so the DKIM selector alone lifts
            // the level to 3.
            message.Headers.Add("DKIM-Signature", "v=1; a=rsa-sha256; d=yahoo.com; s=bounce; h=From");

            Assert.Equal(3, Status(message).Level);
        }

        [Fact]
        public void GmailAndHotmailBounceHeadersGiveLevelThree()
        {
            var gmail = Message("Mail Delivery Subsystem <mailer-daemon@googlemail.com>", "Returned mail", "Returned mail.");
            gmail.Headers.Add("X-Failed-Recipients", "gone@example.net");
            var hotmail = Message("bounces@hotmail.com", "Returned mail", "Returned mail.");
            // An empty Return-Path, written as a pair of angle brackets, is the marker here.
            hotmail.Headers.Add("Return-Path", "<>");

            Assert.Equal(3, Status(gmail).Level);
            Assert.Equal(3, Status(hotmail).Level);
        }

        [Fact]
        public void OrdinaryMailGivesLevelZeroAndNoAddress()
        {
            // An address in an ordinary body is not taken, and Email is an empty string rather
            // than null.
            var status = Status(Message("friend@example.com", "Lunch", "See you at noon, friend@example.com"));

            Assert.Equal(0, status.Level);
            Assert.Equal(string.Empty, status.Email);
        }

        [Fact]
        public void HtmlOnlyBounceGivesTheLevelOfFromAndSubjectAlone()
        {
            // With an HTML body the failed address is not found, so only From and Subject count
            // and the level stops at 2.
            var status = Status(Message("MAILER-DAEMON@mx.example.org", "Undelivered Mail Returned to Sender",
                "<p>The mail system</p><p>gone@example.net: User unknown</p>", "html"));

            Assert.Equal(2, status.Level);
            Assert.Equal(string.Empty, status.Email);
        }

        [Fact]
        public void FolderWithoutTheSignatureFileThrows()
        {
            // A fresh, empty temporary folder cannot hold the file.
            var folder = Directory.CreateTempSubdirectory().FullName;

            Assert.Throws<FileNotFoundException>(() => Message("friend@example.com", "Lunch", "Hello").GetBounceStatus(folder));
        }
    }
}
