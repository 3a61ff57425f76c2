/*
 * Gathers a report's text in memory and sends it in one HTTP POST. AddInfo appends titled texts in
 * order. ToString lays out a header (product and build, OS, time, e-mail, comment) followed by one
 * titled section per attachment. Submit encodes that text as UTF-8, posts it as plain text and
 * logs the status code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Galvilix.Utility;

namespace Galvilix.BMU
{
    /// <summary>
    /// A feedback or error report: the user's comment and e-mail, and the attached texts (plans,
    /// rules, log). Submit posts its text to the branding's feedback address ("URL.Feedback").
    /// </summary>
    public class ErrorReport
    {
        /// <summary>
        /// A list of pairs rather than a dictionary, so titles may repeat and sections keep the
        /// order in which they were added.
        /// </summary>
        private List<KeyValuePair<string, string>> mInfo = new List<KeyValuePair<string, string>>();

        internal string Comment = string.Empty;
        internal string Email = string.Empty;

        internal void AddInfo(string title, string text)
        {
            mInfo.Add(new KeyValuePair<string, string>(title, text));
        }

        /// <summary>Sends the report; throws when there is no address or the server does not take it.</summary>
        public void Submit()
        {
            string url = Branding.Instance.FeedbackUrl;
            if (url == null)
            {
                throw new InvalidOperationException("No feedback address (URL.Feedback) in " + Branding.BrandingFile);
            }
            // ContentLength below must be the encoded byte count, not the character count, because
            // non-ASCII text takes more than one byte.
            byte[] body = Encoding.UTF8.GetBytes(ToString());
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/plain; charset=utf-8";
            request.ContentLength = body.Length;
            // Applies to both GetRequestStream and GetResponse; a timeout surfaces as a
            // WebException from either call.
            request.Timeout = 30000;
            using (Stream s = request.GetRequestStream())
            {
                s.Write(body, 0, body.Length);
            }
            // GetResponse throws WebException for error status codes, so only a success status
            // reaches the log line.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                DBG.INFO("ErrorReport::Submit() - " + url + " " + (int)response.StatusCode);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Product: " + Branding.Instance.GetName(Branding.NameType.Application) + " " + VersionInfo.GetBuildVersion());
            sb.AppendLine("OS: " + Environment.OSVersion.VersionString);
            // Uses the sortable "u" pattern, taken from the local clock.
            sb.AppendLine("Date: " + DateTime.Now.ToString("u"));
            sb.AppendLine("E-mail: " + Email);
            sb.AppendLine("Comment:");
            sb.AppendLine(Comment);
            foreach (KeyValuePair<string, string> info in mInfo)
            {
                sb.AppendLine();
                sb.AppendLine("===== " + info.Key + " =====");
                sb.AppendLine(info.Value);
            }
            return sb.ToString();
        }
    }
}
