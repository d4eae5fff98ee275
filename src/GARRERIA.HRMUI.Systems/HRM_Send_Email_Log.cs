/*
 * Sends the mails queued in HRM_SEND_EMAIL_LOG, through a BusinessBase bound to that table with
 * key ID. Send loads the recent rows with STATUS 0 into DataTable and tries each one through
 * Sys_SendMail.SendEmail. A success sets STATUS 1 and a server send date; a failure stores the
 * error text. Each row is saved before the next one is tried.
 */
using System;
using System.Data;
using System.Data.Common;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;
using GARRERIA.Base.Utilities;
using GARRERIA.ShareBusiness.HR;

namespace GARRERIA.HRMUI.Systems
{
    // The e-mail log: mails queued by the HR system, sent by the service.
    public class HRM_Send_Email_Log : BusinessBase
    {
        public HRM_Send_Email_Log(GARRERIAMain mainSystem) : base(mainSystem, "HRM_SEND_EMAIL_LOG", "ID")
        {
        }

        // Sends the unsent mails created within the last dayCount days; each row is saved right after its try.
        public void Send(int dayCount)
        {
            // The window is counted back from the database's LOCALTIMESTAMP, so a dayCount of 3
            // takes rows created in the last 72 hours. Rows are sent in ID order.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand("SELECT * FROM HRM_SEND_EMAIL_LOG WHERE STATUS = 0 " +
                "AND CREATED_DATE >= LOCALTIMESTAMP - :DAY_COUNT * INTERVAL '1 day' ORDER BY ID");
            mainSystem.DbMain.AddInParameter(command, "DAY_COUNT", DbType.Int32, dayCount);
            LoadData(command);
            foreach (DataRow row in DataTable.Rows)
            {
                string result;
                try
                {
                    // An exception is turned into its message, so one bad address or mail error
                    // does not stop the loop.
                    result = Sys_SendMail.SendEmail(mainSystem, Sys_SendMail.ToAddressList(row["EMAIL_TO"].ToString()), null, null,
                        row["SUBJECT"].ToString(), row["CONTENT"].ToString(), null);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
                // An empty result string means the mail went. A failed row keeps STATUS 0, so a
                // later call that still covers its CREATED_DATE tries it again.
                if (result.Length == 0)
                {
                    row["STATUS"] = 1;
                    row["SEND_DATE"] = Functions.GetDateTimeServer(mainSystem);
                    row["ERROR_MESSAGE"] = DBNull.Value;
                }
                else
                {
                    row["ERROR_MESSAGE"] = "Lỗi: " + result;
                }
                UpdateData();
            }
        }
    }
}
