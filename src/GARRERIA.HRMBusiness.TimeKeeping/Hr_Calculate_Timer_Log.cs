/*
 * Keeps the service run log. Rows are added in memory by Logging and written later by UpdateData,
 * and start or stop notices are mailed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Net.Mail;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;
using GARRERIA.ShareBusiness.HR;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    // The service run log. isLoad: load today's rows in the constructor; else start from an empty table.
    public class Hr_Calculate_Timer_Log : BusinessBase
    {
        public Hr_Calculate_Timer_Log(GARRERIAMain mainSystem, bool isLoad) : base(mainSystem, isLoad, "HR_CALCULATE_TIMER_LOG", "ID")
        {
        }

        protected override string SelectCommandText
        {
            // CURRENT_DATE is the database server's date, so only rows run since its midnight
            // load. The text depends on no field, which matters because the base constructor reads
            // it.
            get { return "SELECT * FROM HR_CALCULATE_TIMER_LOG WHERE TIME_RUN >= CURRENT_DATE ORDER BY ID"; }
        }

        public void Logging(DateTime timeWork, DateTime timeRun, string machineName, string ipAddress,
            string result1, string result2, string result3, string result4)
        {
            // Nothing reaches the database until UpdateData, and the row's ID comes back from the
            // INSERT's RETURNING.
            DataRow row = AddNew();
            row["TIME_WORK"] = timeWork;
            row["TIME_RUN"] = timeRun;
            row["MACHINE_NAME"] = machineName;
            row["IP_ADDRESS"] = ipAddress;
            row["RESULT1"] = result1;
            row["RESULT2"] = result2;
            row["RESULT3"] = result3;
            row["RESULT4"] = result4;
            row.EndEdit();
        }

        // Mails the start / stop notice to the address of the system variable Email_Notice_Service.
        public string Sent_Email_Notice_Service(string action, string machineName, string ipAddress, DateTime time)
        {
            string subject = "HrmTimeService " + action + " - " + machineName;
            string body = "<html><body>Service: HrmTimeService<br/>Action: " + action + "<br/>Machine: " + machineName +
                "<br/>IP: " + ipAddress + "<br/>Time: " + time.ToString("dd/MM/yyyy HH:mm:ss") + "</body></html>";
            string result = Sys_SendMail.SendEmail(mainSystem, Sys_SendMail.ToAddressList(mainSystem.SystemVars["Email_Notice_Service"].ToString()),
                null, null, subject, body, null);
            // An empty result from SendEmail counts as success; any other text is returned as the
            // error.
            return result.Length == 0 ? "Thành công" : result;
        }
    }
}
