/*
 * Mails daily timesheets taken from Hr_Time_Work_V3 or Hr_Time_Work_V4 data. The Sent_Email method
 * of each partial class forwards to the shared static Send_Sheet. Send_Sheet keeps the rows of one
 * date, looks up each employee and manager in the table from Load_Employees (keyed by
 * EMPLOYEE_ID), and groups the rows by recipient. Each group is rendered as HTML by Sheet_Html and
 * sent by Send. Send_Sheet reports successes through the ref count and list and returns a string
 * of failures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GARRERIA.Base.Systems;
using GARRERIA.HRMBusiness.TimeKeeping;
using GARRERIA.ShareBusiness.HR;

namespace GARRERIA.HRMUI.TimeKeeping
{
    public partial class FrmOption_Send_TimeSheet_Print
    {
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

        // Mails the day sheets of date: each employee his own line (sendEmployee), each manager (HR_EMPLOYEE.MANAGER_ID) the lines
        // of his employees (sendManager), the whole sheet to sendTo (sendHrAdmin); from email when set.
        // resultCount / resultList = the mails sent and their recipients; returns the failures, "" when all went.
        internal static string Send_Sheet(GARRERIAMain mainSystem, DataTable sheets, DateTime date, bool sendEmployee, bool sendManager,
            bool sendHrAdmin, string email, string sendTo, ref string resultList, ref int resultCount)
        {
            // Deleted rows are skipped, because reading a field of a deleted DataRow throws.
            // WORK_DATE is compared by date only, so a row stamped 05/03 08:30 matches a date of
            // 05/03 at any time of day. WORK_DATE must be non-null for the cast.
            DataRow[] rows = sheets.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && ((DateTime)r["WORK_DATE"]).Date == date.Date).ToArray();
            DataTable employees = Load_Employees(mainSystem);
            string subject = "Bảng công ngày " + date.ToString("dd/MM/yyyy");
            // find turns a null or DBNull id into null without a lookup. An id that is not in
            // HR_EMPLOYEE also gives null.
            Func<object, DataRow> find = id => id == null || id == DBNull.Value ? null : employees.Rows.Find(id);
            List<Tuple<DataRow, DataRow[]>> mails = new List<Tuple<DataRow, DataRow[]>>();
            if (sendEmployee)
            {
                // One mail per row, so an employee with two rows for the date receives two mails.
                mails.AddRange(rows.Select(r => Tuple.Create(find(r["EMPLOYEE_ID"]), new DataRow[] { r })));
            }
            if (sendManager)
            {
                // Rows are grouped by the manager's own HR_EMPLOYEE row. Find returns the same
                // DataRow object for the same key, so grouping by reference works. Employees who
                // are not found or have no MANAGER_ID fall under a null key, and the filter below
                // drops that group.
                mails.AddRange(rows.GroupBy(r => find(find(r["EMPLOYEE_ID"])?["MANAGER_ID"])).Select(g => Tuple.Create(g.Key, g.ToArray())));
            }
            string failures = string.Empty;
            // Skips any mail whose recipient was not found or has a blank EMAIL.
            foreach (Tuple<DataRow, DataRow[]> mail in mails.Where(m => m.Item1 != null && m.Item1["EMAIL"].ToString().Trim().Length > 0))
            {
                // The heading adds the recipient's FULLNAME, so a manager sees his own name above
                // his team's lines.
                Send(mainSystem, email, mail.Item1["EMAIL"].ToString(), subject, Sheet_Html(subject + " - " + mail.Item1["FULLNAME"], mail.Item2, employees),
                    ref failures, ref resultList, ref resultCount);
            }
            // sendTo must be non-null, because it is trimmed here. No full-sheet mail goes out for
            // a date that has no rows.
            if (sendHrAdmin && sendTo.Trim().Length > 0 && rows.Length > 0)
            {
                Send(mainSystem, email, sendTo, subject, Sheet_Html(subject, rows, employees), ref failures, ref resultList, ref resultCount);
            }
            return failures;
        }

        private static void Send(GARRERIAMain mainSystem, string from, string to, string subject, string body, ref string failures,
            ref string resultList, ref int resultCount)
        {
            // from is trimmed and passed as the sender, so email must be non-null. An exception
            // from SendEmail is not caught here and ends Send_Sheet.
            string result = Sys_SendMail.SendEmail(mainSystem, Sys_SendMail.ToAddressList(to), null, null, subject, body, null, from.Trim());
            if (result.Length == 0)
            {
                resultCount++;
                // Each success appends the address plus "; ". After two successes resultList has
                // two such entries and resultCount has risen by 2.
                resultList = resultList + to + "; ";
            }
            else
            {
                // Failures build up as "address: message; " entries, in send order.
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
            // Unlike the V3 form, which always passes true, this lets the caller choose whether
            // the whole sheet goes to sendTo.
            return FrmOption_Send_TimeSheet_Print.Send_Sheet(mainSystem, timeWork.DataTable, date, sendEmployee, sendManager, sendHrAdmin, email, sendTo,
                ref resultList, ref resultCount);
        }
    }
}
