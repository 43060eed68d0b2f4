/*
 * Classifies a message as a bounce and, where possible, extracts the failed recipient address into
 * a BounceStatus. GetBounceStatus picks checks by substrings of the lowercased From text: a DKIM
 * check for yahoo senders, then delivery headers for googlemail or hotmail senders, each giving
 * level 3 with no address. If those do not decide, signatures from BounceSignatures.xml in the
 * given folder are matched against sender, subject and plain-text body. That pattern result is
 * returned even when it reports failure, so the caller always gets a status.
 */
using System.Linq;
using MimeKit;
using System.Xml;
using System.Text.RegularExpressions;
using System;
using System.IO;

namespace MailKit.Extensions
{
    /// <summary>
    /// Result of a bounce check; Level 0 with an empty Email means nothing was detected, and the
    /// header and DKIM checks report 3.
    /// </summary>
    public class BounceStatus
    {
        public BounceStatus()
        {
            Level = 0;
            Email = string.Empty;
        }

        public BounceStatus(int level, string email)
        {
            Level = level;
            Email = email;
        }
        public int Level { get; set; }
        public string Email { get; set; }
    }

    public static class MimeMessageExtensions
    {
        public static BounceStatus GetBounceStatus(this MimeMessage message, string appFolder)
        {
            BounceStatus bounceStatus;

            // special check for YAHOO
            if (message.From.ToString().ToLower().Contains("yahoo") && CheckDkimHeader(message, out bounceStatus))
                    return bounceStatus;
            
            // special check for GMAIL and Hotmail (RFC)
            if (message.From.ToString().ToLower().Contains("googlemail") || message.From.ToString().ToLower().Contains("hotmail"))
            {
                if (CheckBounceHeaders(message, out bounceStatus))
                    return bounceStatus;
            }

            // general check using the XML bounce patterns
            if (CheckBouncePatterns(message, out bounceStatus, appFolder))
                return bounceStatus;

            return bounceStatus;
        }

        /// <summary>
        /// Looks up the first header whose name matches exactly, including case; a present
        /// X-Failed-Recipients header or a Return-Path of "&lt;&gt;" counts as level 3, checked in
        /// that order.
        /// </summary>
        private static bool CheckBounceHeaders(MimeMessage message, out BounceStatus bounceStatus)
        {
            var returnPath = message.Headers.FirstOrDefault(header => header.Field == "Return-Path");

            var failedRecipients = message.Headers.FirstOrDefault(header => header.Field == "X-Failed-Recipients");

            bounceStatus = new BounceStatus();

            // X-Failed-Recipients contains an email address => it's a bounce
            if (failedRecipients != null && failedRecipients.Value != null)
            {
                bounceStatus.Level = 3;
                return true;
            }

            // Return-Path empty => it's a hard bounce
            if (returnPath != null && returnPath.Value == "<>")
            {
                bounceStatus.Level = 3;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Level counts how many of the from, subject and body attributes of a signature match, so
        /// it ranges 0 to 3; a message with no plain-text body matches no body attribute, and any
        /// exception ends the scan with false.
        /// </summary>
        private static bool CheckBouncePatterns(MimeMessage message, out BounceStatus bounceStatus, string appFolder)
        {
            bounceStatus = new BounceStatus();
            var doc = new XmlDocument();
            // Loading sits outside the per-signature try, so a missing or malformed signatures
            // file throws to the caller instead of returning false.
            doc.Load(Path.Combine(appFolder, "BounceSignatures.xml"));

            foreach (XmlElement signature in doc.GetElementsByTagName("signature"))
            {
                try
                {
                    // The loop stops at the first signature with any match, so the carried level
                    // is 0 on every pass that runs; the later comparison keeps the higher of the
                    // two.
                    var level = bounceStatus.Level;
                    bounceStatus.Level = 0;

                    // check in sender field that contains "MAILER DAEMON" or something
                    if (signature.GetAttribute("from").Trim() != "" && message.From.ToString().IndexOf(signature.GetAttribute("from")) != -1)
                        bounceStatus.Level = bounceStatus.Level + 1;

                    // null pointer fix
                    if (message.Subject != null && signature.GetAttribute("subject").Trim() != "" && message.Subject.IndexOf(signature.GetAttribute("subject")) != -1)
                        bounceStatus.Level = bounceStatus.Level + 1;

                    if (message.TextBody != null && signature.GetAttribute("body").Trim() != "" && message.TextBody.IndexOf(signature.GetAttribute("body")) != -1)
                        bounceStatus.Level = bounceStatus.Level + 1;

                    if (bounceStatus.Level < level)
                        bounceStatus.Level = level;

                    // The first signature matching at least one attribute wins; later signatures
                    // are not examined.
                    if (bounceStatus.Level > 0)
                    {
                        var start = 0;
                        var body = message.TextBody ?? string.Empty;

                        // if we can find the <string> section
                        if (signature.GetAttribute("body") != string.Empty)
                            start = body.IndexOf(signature.GetAttribute("body"));

                        if (start < 0)
                            start = 0;

                        // Takes the first address-shaped token from the start position; if none is
                        // found, Email keeps its empty default while Level still reports the
                        // match.
                        var regex = new Regex("\\w+([-+.]\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*");
                        if (regex.IsMatch(body, start))
                        {
                            var match = regex.Match(body, start);
                            bounceStatus.Email = match.Value;
                        }

                        break;
                    }
                }
                catch
                {
                    return false;
                }
            }

            // Also reached when no signature matched, leaving Level 0 and Email empty.
            return true;
        }

        /// <summary>
        /// Treats a DKIM-Signature header whose value contains the selector tag s=bounce; as a
        /// level 3 bounce; only the first such header is examined.
        /// </summary>
        private static bool CheckDkimHeader(MimeMessage message, out BounceStatus bounceStatus)
        {
            var signatureHeader = message.Headers.FirstOrDefault(header => header.Field == "DKIM-Signature");

            if (signatureHeader != null)
            {
                var isBounceSignature = signatureHeader.Value.Contains("s=bounce;");
                
                if (isBounceSignature)
                {
                    bounceStatus = new BounceStatus
                    {
                        Level = 3
                    };
                    return true;
                }
            }

            bounceStatus = new BounceStatus();
            return false;
        }
    }
}
