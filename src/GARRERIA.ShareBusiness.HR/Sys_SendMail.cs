/*
 * Sends HTML mail over SMTP with System.Net.Mail. The static SendEmail that takes a GARRERIAMain
 * reads the server, port, password, SSL and timeout settings from the system variables. It passes
 * them to the overload that takes them explicitly, which builds and sends the message and returns
 * "" or a failure text instead of throwing. Instances hold a subject, a body and an address string
 * for Send_Mail, which sends one mail to all or one per address and keeps the failure texts in
 * Error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;
using GARRERIA.Base.Systems;
using GARRERIA.Base.Utilities;

namespace GARRERIA.ShareBusiness.HR
{
    // The one mail routine of the service: every class that mails goes through SendEmail.
    public class Sys_SendMail
    {
        private readonly GARRERIAMain mainSystem;

        public Sys_SendMail(GARRERIAMain mainSystem)
        {
            this.mainSystem = mainSystem;
        }

        public string htmlBody { get; set; }
        public string subject_mail { get; set; }
        public string list_to { get; set; }
        public string Error { get; private set; }

        // eachAddress: one mail per address instead of one mail to all of them.
        public bool Send_Mail(bool eachAddress)
        {
            Error = string.Empty;
            // A malformed address in list_to makes ToAddressList throw from here, before any mail
            // is sent.
            List<MailAddress> to = ToAddressList(list_to);
            if (eachAddress)
            {
                foreach (MailAddress address in to)
                {
                    // Failure texts are concatenated without a separator. A failure for one
                    // address does not stop the others.
                    Error = Error + SendEmail(mainSystem, new List<MailAddress> { address }, null, null, subject_mail, htmlBody, null);
                }
            }
            else
            {
                Error = SendEmail(mainSystem, to, null, null, subject_mail, htmlBody, null);
            }
            return Error.Length == 0;
        }

        public static List<MailAddress> ToAddressList(string list)
        {
            List<MailAddress> addresses = new List<MailAddress>();
            // Example: "A; B,," gives two addresses. Entries are trimmed and blanks skipped, and a
            // null list gives an empty list. A malformed entry throws from the MailAddress
            // constructor.
            foreach (string address in (list ?? string.Empty).Split(';', ','))
            {
                if (address.Trim().Length > 0)
                {
                    addresses.Add(new MailAddress(address.Trim()));
                }
            }
            return addresses;
        }

        // Sends with the mail settings of the system variables, logged in as ReplyAddress (from ReplyAddress unless
        // fromAddress is given); returns "" when sent, else the failure text.
        public static string SendEmail(GARRERIAMain mainSystem, List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc,
            string subject, string htmlBody, AlternateView view, string fromAddress = null)
        {
            try
            {
                // Settings are read on every call, so a SystemVars reload takes effect at once.
                // EnableSsl must parse as a 16-bit integer and StartTimeTLS as a boolean. A
                // missing or unparsable variable throws and comes back as its message.
                return SendEmail(to, cc, bcc, subject, htmlBody, view,
                    mainSystem.SystemVars["MailServerIP"].ToString(), mainSystem.SystemVars["MailServerPort"].ToString(),
                    Functions.Decrypt(mainSystem.SystemVars["MailServerPassword"].ToString()),
                    Convert.ToInt16(mainSystem.SystemVars["EnableSsl"].ToString()), Convert.ToInt32(mainSystem.SystemVars["Timeout"].ToString()),
                    Convert.ToBoolean(mainSystem.SystemVars["StartTimeTLS"].ToString()),
                    mainSystem.SystemVars["ReplyAddress"].ToString(), fromAddress);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static string SendEmail(List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc, string subject, string htmlBody,
            AlternateView view, string serverIP, string serverPort, string password, int enableSsl, int timeout, bool startTLS, string replyAddress,
            string fromAddress = null)
        {
            try
            {
                using (MailMessage message = new MailMessage())
                {
                    // The sender is replyAddress unless fromAddress is given, while the login
                    // below always uses replyAddress.
                    message.From = new MailAddress(string.IsNullOrEmpty(fromAddress) ? replyAddress : fromAddress);
                    AddAll(message.To, to);
                    AddAll(message.CC, cc);
                    AddAll(message.Bcc, bcc);
                    // Null lists are skipped by AddAll. With no recipient at all, a fixed text is
                    // returned and nothing is sent.
                    if (message.To.Count + message.CC.Count + message.Bcc.Count == 0)
                    {
                        return "Không có địa chỉ nhận email";
                    }
                    message.Subject = subject;
                    message.SubjectEncoding = Encoding.UTF8;
                    message.BodyEncoding = Encoding.UTF8;
                    message.IsBodyHtml = true;
                    // A null htmlBody becomes an empty body. A given alternate view is added
                    // beside it.
                    message.Body = htmlBody ?? string.Empty;
                    if (view != null)
                    {
                        message.AlternateViews.Add(view);
                    }
                    using (SmtpClient client = new SmtpClient(serverIP, Convert.ToInt32(serverPort)))
                    {
                        // SmtpClient has a single EnableSsl switch, turned on when enableSsl is 1
                        // or startTLS is true.
                        client.EnableSsl = enableSsl == 1 || startTLS;
                        // SmtpClient.Timeout is in milliseconds.
                        client.Timeout = timeout;
                        // An empty password sends without credentials.
                        if (password.Length > 0)
                        {
                            client.Credentials = new NetworkCredential(replyAddress, password);
                        }
                        client.Send(message);
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Appends the inner exception's message, when there is one, after a space.
                return ex.InnerException == null ? ex.Message : ex.Message + " " + ex.InnerException.Message;
            }
        }

        /// <summary>
        /// A null list adds nothing, which is how SendEmail accepts null cc and bcc.
        /// </summary>
        private static void AddAll(MailAddressCollection collection, List<MailAddress> addresses)
        {
            if (addresses != null)
            {
                foreach (MailAddress address in addresses)
                {
                    collection.Add(address);
                }
            }
        }
    }
}
