/*
 * Notification support for the service. Hr_Notifications_Config sends mail through Sys_SendMail,
 * sends SMS to a gateway, and checks a loaded log table for earlier notices. Hr_Notifications_Log
 * loads log rows by type and day range and adds a row per send through Logging. The static helpers
 * read system variables, and Hr_Zalo_Oa posts messages and files to a Zalo OA endpoint.
 * Dm_Send_Notification_Auto lists the organisations that have a warning address of their own. The
 * mail senders return "True" on success while SendSMS returns "", so the two success values
 * differ.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;
using GARRERIA.ShareBusiness.HR;

namespace GARRERIA.HRMBusiness.HR
{
    // The notification configuration (HR_NOTIFICATIONS_CONFIG), loaded on construction, and the senders of the notices.
    public class Hr_Notifications_Config : BusinessBase
    {
        public Hr_Notifications_Config(GARRERIAMain mainSystem) : base(mainSystem, true, "HR_NOTIFICATIONS_CONFIG", "ID")
        {
        }

        protected override string SelectCommandText
        {
            get { return "SELECT * FROM HR_NOTIFICATIONS_CONFIG ORDER BY ID"; }
        }

        // Image of the next mail with an AlternateView: it replaces cid:{{dataCid}} of the HTML content.
        public byte[] bytesImg { get; set; }

        public string GetFile(decimal fileId)
        {
            return GARRERIA.Base.Forms.FrmTranPrint.GetFile(mainSystem, fileId);
        }

        // Whether the loaded log already holds a notice of this type to this employee, written up to time.
        public bool check_had_log(DataTable logTable, string notificationType, string maNV, DateTime time)
        {
            // Scans only the rows in memory and queries nothing, so how far back the check reaches
            // depends on what the table holds. Rows deleted but not yet saved are skipped. Any
            // matching row with TIME_LOG at or before time counts.
            foreach (DataRow row in logTable.Rows)
            {
                if (row.RowState != DataRowState.Deleted && row["NOTIFICATIONS_TYPE"].ToString() == notificationType
                    && row["MANV"].ToString() == maNV && Convert.ToDateTime(row["TIME_LOG"]) <= time)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When bytesImg is set, the view passed in is replaced by one built from htmlContent.
        /// Without bytesImg, that view is sent unchanged.
        /// </summary>
        public string SendEmail(List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc, string subject, AlternateView view, bool b,
            string serverIP, string serverPort, string password, int enableSsl, int timeout, bool startTLS, string replyAddress, string htmlContent)
        {
            if (bytesImg != null)
            {
                string contentId = Guid.NewGuid().ToString();
                // Example: with contentId g, src="cid:{{dataCid}}" becomes src="cid:g", which
                // matches the ContentId of the JPEG resource below.
                view = AlternateView.CreateAlternateViewFromString(htmlContent.Replace("{{dataCid}}", contentId), null, MediaTypeNames.Text.Html);
                view.LinkedResources.Add(new LinkedResource(new MemoryStream(bytesImg), MediaTypeNames.Image.Jpeg) { ContentId = contentId });
                // Cleared before sending, so the image goes with this one call even when the send
                // fails.
                bytesImg = null;
            }
            // htmlBody is passed as null, so Sys_SendMail sets an empty body and the content
            // travels only in the view.
            return SendResult(Sys_SendMail.SendEmail(to, cc, bcc, subject, null, view, serverIP, serverPort, password, enableSsl, timeout, startTLS, replyAddress));
        }

        public string SendEmail(List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc, string subject, string body, bool b,
            string serverIP, string serverPort, string password, int enableSsl, int timeout, bool startTLS, string replyAddress)
        {
            // Plain body with no alternate view. bytesImg is neither used nor cleared here.
            return SendResult(Sys_SendMail.SendEmail(to, cc, bcc, subject, body, null, serverIP, serverPort, password, enableSsl, timeout, startTLS, replyAddress));
        }

        private static string SendResult(string error)
        {
            // Sys_SendMail signals success with ""; this turns it into "True" and passes any other
            // text through as the error.
            return error.Length == 0 ? "True" : error;
        }

        // Posts the message to the SMS gateway; "" when the gateway took it, else the failure text.
        public string SendSMS(string apiUrl, string userName, string apiKey, string password, string brandName, string phone, string text, string extra)
        {
            try
            {
                // UploadValues POSTs the fields form-urlencoded and the response body is ignored.
                // An HTTP error status throws WebException into the catch, and any other answer
                // counts as accepted.
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.UploadValues(new Uri(apiUrl), new NameValueCollection
                    {
                        { "UserName", userName }, { "ApiKey", apiKey }, { "Password", password }, { "Brandname", brandName },
                        { "Phone", phone }, { "Content", text }, { "RequestId", extra }
                    });
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Logs the failure with the phone number, then returns a failure text instead of
                // throwing.
                mainSystem.WriteToFile("SendSMS " + phone + ": " + ex.Message);
                return "Lỗi gửi SMS: " + ex.Message;
            }
        }

        // Alert mail (e.g. a time clock that cannot be reached) to the address of the system variable Email_Alert_Device.
        public static string SendEmail_Status(GARRERIAMain mainSystem, string subject, string body)
        {
            // Email_Alert_Device may hold several addresses separated by ';' or ','. The variable
            // must exist, because ToString is called on it outside Sys_SendMail's catch.
            string result = Sys_SendMail.SendEmail(mainSystem, Sys_SendMail.ToAddressList(mainSystem.SystemVars["Email_Alert_Device"].ToString()),
                null, null, subject, body, null);
            // Success returns a fixed confirmation text rather than "".
            return result.Length == 0 ? "Đã gửi email cảnh báo" : result;
        }
    }

    // The notification log (HR_NOTIFICATIONS_LOG): LoadData reads the rows of Notifications_type from Start_day to End_day.
    public class Hr_Notifications_Log : BusinessBase
    {
        /// <summary>
        /// Passes false, so nothing is read until LoadData runs after the three properties are set.
        /// </summary>
        public Hr_Notifications_Log(GARRERIAMain mainSystem) : base(mainSystem, false, "HR_NOTIFICATIONS_LOG", "ID")
        {
        }

        public DateTime Start_day { get; set; }
        public DateTime End_day { get; set; }
        public string Notifications_type { get; set; }

        public override void LoadData()
        {
            // Days are whole: START_DAY is midnight of Start_day, END_DAY is midnight after
            // End_day, and the < keeps the end exclusive. Example: Start_day D at 15:00 and
            // End_day E at 08:00 read TIME_LOG from D 00:00 up to, but not including, (E+1) 00:00.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand("SELECT * FROM HR_NOTIFICATIONS_LOG WHERE NOTIFICATIONS_TYPE = :TYPE"
                + " AND TIME_LOG >= :START_DAY AND TIME_LOG < :END_DAY ORDER BY ID");
            mainSystem.DbMain.AddInParameter(command, "TYPE", DbType.String, Notifications_type);
            mainSystem.DbMain.AddInParameter(command, "START_DAY", DbType.DateTime2, Start_day.Date);
            mainSystem.DbMain.AddInParameter(command, "END_DAY", DbType.DateTime2, End_day.Date.AddDays(1));
            LoadData(command);
        }

        public void Logging(DateTime time, string machineName, string ipAddress, string maNV, string employeeName, string notificationType, string result,
            List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc, short statusEmail, short statusSms, short statusZalo, Guid mailGuid)
        {
            DataRow row = AddNew();
            row["TIME_LOG"] = time;
            row["MACHINE_NAME"] = machineName;
            row["IP_ADDRESS"] = ipAddress;
            row["MANV"] = maNV;
            row["EMPLOYEE_NAME"] = employeeName;
            row["NOTIFICATIONS_TYPE"] = notificationType;
            row["RESULT"] = result;
            // string.Join uses MailAddress.ToString, so display names are kept. to, cc and bcc
            // must not be null.
            row["SEND_TO"] = string.Join(";", to);
            row["SEND_CC"] = string.Join(";", cc);
            row["SEND_BCC"] = string.Join(";", bcc);
            row["STATUS_EMAIL"] = statusEmail;
            row["STATUS_SMS"] = statusSms;
            row["STATUS_ZALO"] = statusZalo;
            row["MAIL_ID"] = mailGuid;
            row.EndEdit();
        }

        public void Logging(DateTime time, string machineName, string ipAddress, string maNV, string employeeName, string notificationType, string result,
            List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc, short statusEmail, short statusSms, Guid mailGuid)
        {
            // Overload without a Zalo status; it records 0 in STATUS_ZALO.
            Logging(time, machineName, ipAddress, maNV, employeeName, notificationType, result, to, cc, bcc, statusEmail, statusSms, 0, mailGuid);
        }
    }

    public static class Hr_Default_Values
    {
        // Status code of a working employee (system variable Employee_Status_Default).
        public static string GetEmployee_Status_Default(GARRERIAMain mainSystem)
        {
            // The variable must exist, because ToString is called on the lookup result.
            return mainSystem.SystemVars["Employee_Status_Default"].ToString();
        }
    }

    public static class Hr_Employee_Status
    {
        // query (system variable Query_employees_labor_contract) counts the employee (:EMPLOYEE_ID) stopping work by :END_DAY.
        public static bool IS_Employee_Status_WorkOff(GARRERIAMain mainSystem, string employeeCode, DateTime endDay, string query)
        {
            // The query runs as given, with EMPLOYEE_ID and END_DAY bound, and must return one
            // number. If it returns no row, ExecuteScalar gives null, Convert.ToInt32 makes that 0
            // and the result is false.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand(query);
            mainSystem.DbMain.AddInParameter(command, "EMPLOYEE_ID", DbType.String, employeeCode);
            mainSystem.DbMain.AddInParameter(command, "END_DAY", DbType.Date, endDay);
            return Convert.ToInt32(mainSystem.DbMain.ExecuteScalar(command)) > 0;
        }
    }

    // Messages through the Zalo OA API at the address of the system variable Zalo_Oa_Url, with Zalo_Oa_Access_Token.
    public class Hr_Zalo_Oa
    {
        private readonly string apiUrl;
        private readonly string accessToken;

        public Hr_Zalo_Oa(GARRERIAMain mainSystem)
        {
            // TrimEnd('/') lets the paths below, which start with '/', be appended without a
            // double slash. A missing variable becomes "" through Convert.ToString and fails the
            // check below.
            apiUrl = Convert.ToString(mainSystem.SystemVars["Zalo_Oa_Url"]).TrimEnd('/');
            accessToken = Convert.ToString(mainSystem.SystemVars["Zalo_Oa_Access_Token"]);
            if (apiUrl.Length == 0 || accessToken.Length == 0)
            {
                throw new GARRERIAException("Chưa cấu hình Zalo OA (Zalo_Oa_Url, Zalo_Oa_Access_Token)");
            }
        }

        // Sends content (with the image of an URL filePath) and then the local file filePath; result = the API's answer.
        public bool SendMsgZaloBoolean(string zaloUserId, string phone, string content, string filePath, out string result)
        {
            result = string.Empty;
            try
            {
                // Shared JSON prefix. Each message appends its own object and closes the outer
                // braces with }}.
                string recipient = "{\"recipient\":{\"user_id\":\"" + Json(zaloUserId) + "\"},\"message\":";
                bool localFile = File.Exists(filePath);
                bool sent = true;
                // With an existing local file, a text message goes first only when content is
                // non-empty, and the file follows. Otherwise exactly one text message is sent,
                // even with empty content. A non-empty filePath that is not a local file is then
                // attached as an image URL.
                if (content.Length > 0 || !localFile)
                {
                    string media = localFile || string.IsNullOrEmpty(filePath) ? string.Empty
                        : ",\"attachment\":{\"type\":\"template\",\"payload\":{\"template_type\":\"media\",\"elements\":[{\"media_type\":\"image\",\"url\":\"" + Json(filePath) + "\"}]}}";
                    sent = Answer(Post("/v3.0/oa/message/cs", recipient + "{\"text\":\"" + Json(content) + "\"" + media + "}}"), phone, out result);
                }
                // The file is sent only when the text step succeeded or was skipped.
                if (sent && localFile)
                {
                    string upload;
                    using (WebClient client = Client())
                    {
                        // UploadFile POSTs the file as multipart/form-data. The JSON answer
                        // carries the token that the next message refers to.
                        upload = Encoding.UTF8.GetString(client.UploadFile(new Uri(apiUrl + "/v2.0/oa/upload/file"), filePath));
                    }
                    // && stops after a failed upload, leaving result with the upload's message;
                    // otherwise result ends as the second message's answer. If the regex finds no
                    // token, an empty token is sent.
                    sent = Answer(upload, phone, out result) && Answer(Post("/v3.0/oa/message/cs", recipient + "{\"attachment\":{\"type\":\"file\",\"payload\":{\"token\":\""
                        + Regex.Match(upload, "\"token\"\\s*:\\s*\"([^\"]*)\"").Groups[1].Value + "\"}}}}"), phone, out result);
                }
                return sent;
            }
            catch (Exception ex)
            {
                // WebClient throws on HTTP error statuses, so network and HTTP failures end here
                // with the exception text instead of an API message.
                result = phone + ": " + ex.Message;
                return false;
            }
        }

        private WebClient Client()
        {
            WebClient client = new WebClient { Encoding = Encoding.UTF8 };
            // Every request made through Client() carries the token in an access_token header.
            client.Headers["access_token"] = accessToken;
            return client;
        }

        private string Post(string path, string json)
        {
            using (WebClient client = Client())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // UploadString POSTs by default and returns the response body, which Answer then
                // parses.
                return client.UploadString(new Uri(apiUrl + path), json);
            }
        }

        // The API answers {"error": 0, "message": "Success", ...}; error != 0 is a failure.
        private static bool Answer(string json, string phone, out string result)
        {
            result = phone + ": " + Regex.Unescape(Regex.Match(json, "\"message\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"").Groups[1].Value);
            return Regex.Match(json, "\"error\"\\s*:\\s*(-?\\d+)").Groups[1].Value == "0";
        }

        private static string Json(string text)
        {
            StringBuilder json = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                if (c == '"' || c == '\\')
                {
                    json.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    json.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    json.Append(c);
                }
            }
            return json.ToString();
        }
    }

    // Organisations whose notices go to their own addresses (DM_SEND_NOTIFICATION_AUTO).
    public class Dm_Send_Notification_Auto : BusinessBase
    {
        public Dm_Send_Notification_Auto(GARRERIAMain mainSystem, bool isLoad) : base(mainSystem, isLoad, "DM_SEND_NOTIFICATION_AUTO", "ID")
        {
        }

        protected override string SelectCommandText
        {
            // NULL values of SEND_WARNING_EMAIL also fail <> '' in SQL, so those rows are dropped
            // as well.
            get { return "SELECT * FROM DM_SEND_NOTIFICATION_AUTO WHERE SEND_WARNING_EMAIL <> '' ORDER BY ID"; }
        }

        // The organisations (PrOrg_Code) that have an address to warn (Send_Warning_Email).
        public DataTable GetListPrOrgSendNotice()
        {
            return DataTable;
        }
    }
}
