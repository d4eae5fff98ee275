using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using GARRERIA.Base.Systems;
using GARRERIA.Base.Utilities;
using GARRERIA.HRMBusiness.TimeKeeping;
using GARRERIA.ShareBusiness.HR;

namespace GARRERIA.HRMUI.TimeKeeping
{
    public partial class FrmOption_Send_TimeSheet_Print
    {
        private static readonly string[] SheetColumns = { "EMPLOYEE_ID", "WORK_DATE", "SHIFT_ID", "TIME_IN", "TIME_OUT", "LATE_MINUTES", "EARLY_MINUTES", "WORK_HOURS", "IS_ABSENT" };
        private static readonly string[] SheetHeaders = { "Mã NV", "Ngày", "Ca", "Giờ vào", "Giờ ra", "Đi muộn (phút)", "Về sớm (phút)", "Số giờ công", "Vắng" };

        private readonly GARRERIAMain mainSystem;
        private readonly Hr_Time_Work_V3 timeWork;

        public FrmOption_Send_TimeSheet_Print(GARRERIAMain mainSystem)
        {
            this.mainSystem = mainSystem;
        }

        public FrmOption_Send_TimeSheet_Print(GARRERIAMain mainSystem, Hr_Time_Work_V3 timeWork)
        {
            this.mainSystem = mainSystem;
            this.timeWork = timeWork;
        }

        // SEND_EMPLOYEE / SEND_MANAGER; the whole sheet goes to sendTo whenever it is set.
        public string Sent_Email(ref string resultList, ref int resultCount, Hr_Time_Work_V3 timeWork, DateTime date, bool sendEmployee,
            bool sendManager, string email, string sendTo, bool isService)
        {
            return Send_Sheet(mainSystem, timeWork.DataTable, date, sendEmployee, sendManager, true, email, sendTo, ref resultList, ref resultCount);
        }

        // The day-sheet rows (columns of HR_TIME_WORK) as an HTML table under a title.
        public static string TimeSheet_Html(string title, IEnumerable<DataRow> rows)
        {
            StringBuilder html = new StringBuilder("<html><body><h3>" + WebUtility.HtmlEncode(title) + "</h3><table border=\"1\" cellpadding=\"4\"><tr>");
            foreach (string header in SheetHeaders)
            {
                html.Append("<th>").Append(WebUtility.HtmlEncode(header)).Append("</th>");
            }
            html.Append("</tr>");
            foreach (DataRow row in rows)
            {
                html.Append("<tr>");
                foreach (string column in SheetColumns)
                {
                    object value = row[column];
                    string text = value is DateTime ? ((DateTime)value).ToString(column == "WORK_DATE" ? "dd/MM/yyyy" : "HH:mm")
                        : value is decimal ? ((decimal)value).ToString("0.00", CultureInfo.InvariantCulture) : value.ToString();
                    html.Append("<td>").Append(WebUtility.HtmlEncode(text)).Append("</td>");
                }
                html.Append("</tr>");
            }
            return html.Append("</table></body></html>").ToString();
        }

        // Mails the day sheets of date: each employee his own line (sendEmployee), each manager (HR_EMPLOYEE.MANAGER_ID) the lines
        // of his employees (sendManager), the whole sheet to sendTo (sendHrAdmin); from email when set.
        // resultCount / resultList = the mails sent and their recipients; returns the failures, "" when all went.
        internal static string Send_Sheet(GARRERIAMain mainSystem, DataTable sheets, DateTime date, bool sendEmployee, bool sendManager,
            bool sendHrAdmin, string email, string sendTo, ref string resultList, ref int resultCount)
        {
            DataRow[] rows = sheets.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && ((DateTime)r["WORK_DATE"]).Date == date.Date).ToArray();
            DataTable employees = mainSystem.DbMain.LoadDataTable(
                mainSystem.DbMain.GetSqlStringCommand("SELECT EMPLOYEE_ID, FULLNAME, EMAIL, MANAGER_ID FROM HR_EMPLOYEE"), "HR_EMPLOYEE");
            employees.PrimaryKey = new DataColumn[] { employees.Columns["EMPLOYEE_ID"] };
            string subject = "Bảng công ngày " + date.ToString("dd/MM/yyyy");
            Func<object, DataRow> find = id => id == null || id == DBNull.Value ? null : employees.Rows.Find(id);
            List<Tuple<DataRow, DataRow[]>> mails = new List<Tuple<DataRow, DataRow[]>>();
            if (sendEmployee)
            {
                mails.AddRange(rows.Select(r => Tuple.Create(find(r["EMPLOYEE_ID"]), new DataRow[] { r })));
            }
            if (sendManager)
            {
                mails.AddRange(rows.GroupBy(r => find(find(r["EMPLOYEE_ID"])?["MANAGER_ID"])).Select(g => Tuple.Create(g.Key, g.ToArray())));
            }
            string failures = string.Empty;
            foreach (Tuple<DataRow, DataRow[]> mail in mails.Where(m => m.Item1 != null && m.Item1["EMAIL"].ToString().Trim().Length > 0))
            {
                Send(mainSystem, email, mail.Item1["EMAIL"].ToString(), subject, TimeSheet_Html(subject + " - " + mail.Item1["FULLNAME"], mail.Item2),
                    ref failures, ref resultList, ref resultCount);
            }
            if (sendHrAdmin && sendTo.Trim().Length > 0 && rows.Length > 0)
            {
                Send(mainSystem, email, sendTo, subject, TimeSheet_Html(subject, rows), ref failures, ref resultList, ref resultCount);
            }
            return failures;
        }

        private static void Send(GARRERIAMain mainSystem, string from, string to, string subject, string body, ref string failures,
            ref string resultList, ref int resultCount)
        {
            string result = from.Trim().Length == 0
                ? Sys_SendMail.SendEmail(mainSystem, Sys_SendMail.ToAddressList(to), null, null, subject, body, null)
                : Sys_SendMail.SendEmail(Sys_SendMail.ToAddressList(to), null, null, subject, body, null, mainSystem.SystemVars["MailServerIP"].ToString(),
                    mainSystem.SystemVars["MailServerPort"].ToString(), Functions.Decrypt(mainSystem.SystemVars["MailServerPassword"].ToString()),
                    Convert.ToInt16(mainSystem.SystemVars["EnableSsl"].ToString()), Convert.ToInt32(mainSystem.SystemVars["Timeout"].ToString()),
                    Convert.ToBoolean(mainSystem.SystemVars["StartTimeTLS"].ToString()), from.Trim());
            if (result.Length == 0)
            {
                resultCount++;
                resultList = resultList + to + "; ";
            }
            else
            {
                failures = failures + to + ": " + result + "; ";
            }
        }
    }

    public partial class FrmOption_Send_TimeSheet_V4_Print
    {
        private readonly GARRERIAMain mainSystem;
        private readonly Hr_Time_Work_V4 timeWork;

        public FrmOption_Send_TimeSheet_V4_Print(GARRERIAMain mainSystem)
        {
            this.mainSystem = mainSystem;
        }

        public FrmOption_Send_TimeSheet_V4_Print(GARRERIAMain mainSystem, Hr_Time_Work_V4 timeWork)
        {
            this.mainSystem = mainSystem;
            this.timeWork = timeWork;
        }

        // SEND_EMPLOYEE / SEND_MANAGER / SEND_HR_ADMIN (the whole sheet to sendTo).
        public string Sent_Email(ref string resultList, ref int resultCount, Hr_Time_Work_V4 timeWork, DateTime date, bool sendEmployee,
            bool sendManager, bool sendHrAdmin, string email, string sendTo, bool isService)
        {
            return FrmOption_Send_TimeSheet_Print.Send_Sheet(mainSystem, timeWork.DataTable, date, sendEmployee, sendManager, sendHrAdmin, email, sendTo,
                ref resultList, ref resultCount);
        }
    }
}
