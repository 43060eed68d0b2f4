/*
 * Fetches a batch of messages by index from a connected POP3 client, returning null when it is not
 * connected or when any call fails, and an empty list for an empty mailbox. When the count exceeds
 * the mailbox size, every message is fetched.
 */
using MailKit.Net.Pop3;
using MimeKit;
using System;
using System.Collections.Generic;

namespace MailKit.Extensions
{
    public static class Pop3ClientExtensions
    {
        public static IList<MimeMessage> GetLastMessages(this Pop3Client client, int count = 10)
        {
            if (client.IsConnected)
            {
                try
                {
                    var numberOfMessages = client.GetMessageCount();
                    if (numberOfMessages == 0)
                    {
                        return new List<MimeMessage>();
                    }
                    if (count > numberOfMessages)
                    {
                        return client.GetMessages(0, numberOfMessages);
                    }
                    // Takes the trailing block: with 25 messages and count 10 this requests
                    // indices 15 through 24 in index order, unlike the IMAP version, which returns
                    // newest first.
                    return client.GetMessages(numberOfMessages - count, count);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        public static IList<MimeMessage> GetFirstMessages(this Pop3Client client, int count = 10)
        {
            if (client.IsConnected)
            {
                try
                {
                    var numberOfMessages = client.GetMessageCount();
                    if (numberOfMessages == 0)
                    {
                        return new List<MimeMessage>();
                    }
                    if (count > numberOfMessages)
                    {
                        return client.GetMessages(0, numberOfMessages);
                    }
                    // Takes indices 0 through count minus one.
                    return client.GetMessages(0, count);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

    }
}
