/*
 * Connects to one mail server over IMAP and then over POP3, using the host, ports and credentials
 * from the command line, and prints the subjects of the last and the first five messages from
 * each. For the last IMAP messages it also prints the bounce level and failed address. The IMAP
 * client is disposed before the POP3 one connects.
 */
using System;
using MailKit.Extensions;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Security;

// dotnet run --project example -- HOST IMAP_PORT POP3_PORT USER PASSWORD
var (host, imapPort, pop3Port, user, password) = (args[0], int.Parse(args[1]), int.Parse(args[2]), args[3], args[4]);

using (var imap = new ImapClient())
{
    imap.Connect(host, imapPort, SecureSocketOptions.Auto);
    imap.Authenticate(user, password);

    Console.WriteLine("IMAP last 5:");
    foreach (var message in imap.GetLastMessages("inbox", 5))
    {
        // The folder passed here must hold the file GetBounceStatus reads, or it throws
        // FileNotFoundException, as the tests show.
        var bounce = message.GetBounceStatus(AppContext.BaseDirectory);
        Console.WriteLine($"  {message.Subject} | bounce level {bounce.Level} {bounce.Email}");
    }

    Console.WriteLine("IMAP first 5:");
    foreach (var message in imap.GetFirstMessages("inbox", 5))
        Console.WriteLine($"  {message.Subject}");
}

using (var pop3 = new Pop3Client())
{
    pop3.Connect(host, pop3Port, SecureSocketOptions.Auto);
    pop3.Authenticate(user, password);

    Console.WriteLine("POP3 last 5:");
    // POP3 takes no folder name, and these come back in mailbox order rather than newest first.
    foreach (var message in pop3.GetLastMessages(5))
        Console.WriteLine($"  {message.Subject}");

    Console.WriteLine("POP3 first 5:");
    foreach (var message in pop3.GetFirstMessages(5))
        Console.WriteLine($"  {message.Subject}");
}
