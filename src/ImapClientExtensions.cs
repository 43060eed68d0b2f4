/*
 * Extension methods that read a bounded batch of messages from a named IMAP folder on a connected
 * client, returning null when the client is not connected. Each method opens the folder itself,
 * compares the requested count to the folder's message count, and either takes every message or
 * fetches by index. GetLastMessages returns newest first and rethrows failures, while
 * GetFirstMessages keeps folder order and turns any failure into null.
 */
using MailKit.Net.Imap;
using System.Collections.Generic;
using MimeKit;
using System;
using System.Linq;

namespace MailKit.Extensions
{
    public static class ImapClientExtensions
    {
        public static IList<MimeMessage> GetLastMessages(this ImapClient client, string mailFolder = "inbox", int count = 10)
        {
            if (client.IsConnected)
            {
                try
                {
                    var messageList = new List<MimeMessage>();
                    var folder = client.GetFolder(mailFolder);
                    folder.Open(MailKit.FolderAccess.ReadWrite);

                    var messageTotal = folder.Count;
                    // When more messages are asked for than exist, the whole folder is enumerated
                    // and then reversed so the order matches the indexed loop below: newest first.
                    if (count > messageTotal)
                    {
                        folder.ToList().ForEach(msg => messageList.Add(msg));
                        messageList.Reverse();
                        return messageList;
                    }

                    // Walks indices down from the last one; with 25 messages and count 10 this
                    // fetches 24 through 15, and a count equal to the total reaches index 0.
                    for (var i = messageTotal - 1; i >= messageTotal - count; i--)
                    {
                        messageList.Add(folder.GetMessage(i));
                    }
                    return messageList;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return null;
        }

        public static IList<MimeMessage> GetFirstMessages(this ImapClient client, string mailFolder = "inbox", int count = 10)
        {
            if (client.IsConnected)
            {
                try
                {
                    var messageList = new List<MimeMessage>();
                    var folder = client.GetFolder(mailFolder);
                    folder.Open(MailKit.FolderAccess.ReadWrite);

                    var messageTotal = folder.Count;
                    // Same short-folder fallback as GetLastMessages but without the reversal, so
                    // results stay in folder order.
                    if (count > messageTotal)
                    {
                        folder.ToList().ForEach(msg => messageList.Add(msg));
                        return messageList;
                    }

                    for (var i = 0; i < count; i++)
                    {
                        messageList.Add(folder.GetMessage(i));
                    }
                    return messageList;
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
