using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using GARRERIA.Base.Systems;
using GARRERIA.ShareBusiness.HR;

namespace GARRERIA.HRMBusiness.HR
{
    public class Hr_Notifications_Config
    {
        private readonly GARRERIAMain mainSystem;

        public Hr_Notifications_Config(GARRERIAMain mainSystem)
        {
            this.mainSystem = mainSystem;
            throw new NotImplementedException();
        }

        public DataTable DataTable { get; private set; }
        public byte[] bytesImg { get; set; }

        public string GetFile(decimal fileId)
        {
            return GARRERIA.Base.Forms.FrmTranPrint.GetFile(mainSystem, fileId);
        }

        public bool check_had_log(DataTable logTable, string notificationType, string maNV, DateTime time)
        {
            throw new NotImplementedException();
        }

        public string SendEmail(List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc, string subject, AlternateView view, bool b,
            string serverIP, string serverPort, string password, int enableSsl, int timeout, bool startTLS, string replyAddress, string htmlContent)
        {
            throw new NotImplementedException();
        }

        public string SendEmail(List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc, string subject, string body, bool b,
            string serverIP, string serverPort, string password, int enableSsl, int timeout, bool startTLS, string replyAddress)
        {
            throw new NotImplementedException();
        }

        public string SendSMS(string apiUrl, string userName, string apiKey, string password, string brandName, string phone, string text, string extra)
        {
            throw new NotImplementedException();
        }

        // Alert mail (e.g. a time clock that cannot be reached) to the address of the system variable Email_Alert_Device.
        public static string SendEmail_Status(GARRERIAMain mainSystem, string subject, string body)
        {
            string result = Sys_SendMail.SendEmail(mainSystem, Sys_SendMail.ToAddressList(mainSystem.SystemVars["Email_Alert_Device"].ToString()),
                null, null, subject, body, null);
            return result.Length == 0 ? "Đã gửi email cảnh báo" : result;
        }
    }

    public class Hr_Notifications_Log
    {
        public Hr_Notifications_Log(GARRERIAMain mainSystem)
        {
            throw new NotImplementedException();
        }

        public DateTime Start_day { get; set; }
        public DateTime End_day { get; set; }
        public string Notifications_type { get; set; }
        public DataTable DataTable { get; private set; }

        public void LoadData()
        {
            throw new NotImplementedException();
        }

        public void UpdateData()
        {
            throw new NotImplementedException();
        }

        public void Logging(DateTime time, string machineName, string ipAddress, string maNV, string employeeName, string notificationType, string result,
            List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc, short statusEmail, short statusSms, short statusZalo, Guid mailGuid)
        {
            throw new NotImplementedException();
        }

        public void Logging(DateTime time, string machineName, string ipAddress, string maNV, string employeeName, string notificationType, string result,
            List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc, short statusEmail, short statusSms, Guid mailGuid)
        {
            throw new NotImplementedException();
        }
    }

    public static class Hr_Default_Values
    {
        public static string GetEmployee_Status_Default(GARRERIAMain mainSystem)
        {
            throw new NotImplementedException();
        }
    }

    public static class Hr_Employee_Status
    {
        public static bool IS_Employee_Status_WorkOff(GARRERIAMain mainSystem, string employeeCode, DateTime endDay, string query)
        {
            throw new NotImplementedException();
        }
    }

    public class Hr_Zalo_Oa
    {
        public Hr_Zalo_Oa(GARRERIAMain mainSystem)
        {
            throw new NotImplementedException();
        }

        public bool SendMsgZaloBoolean(string zaloUserId, string phone, string content, string filePath, out string result)
        {
            throw new NotImplementedException();
        }
    }

    public class Dm_Send_Notification_Auto
    {
        public Dm_Send_Notification_Auto(GARRERIAMain mainSystem, bool isLoad)
        {
            throw new NotImplementedException();
        }

        public DataTable GetListPrOrgSendNotice()
        {
            throw new NotImplementedException();
        }
    }
}
