/*
 * Adds scheduled-service entry points to both timesheet forms, together with the two helpers they
 * share. Load_Employees reads HR_EMPLOYEE keyed by EMPLOYEE_ID; Sheet_Html renders sheet rows as
 * an HTML table, with names taken from that table. Send_Email_TimeKeeping mails yesterday's V3
 * sheets to a schedule row's recipients. Send_Email_Service_TimeKeeping loads V4 sheets for one
 * day or one week and mails each employee who was late or left early their own rows, plus the
 * whole list when the schedule names recipients. It returns a summary of the sends. Dates come
 * from the server clock through Functions.
 */
using System;
using System.Collections.Generic;
using System.Data;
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
        // Mails the day sheets of the previous day (all employees) to the schedule row's EMAIL_TO; "" when sent.
        public string Send_Email_TimeKeeping(DataRow scheduleRow)
        {
            // Yesterday by the server date; it is passed as both the start and the end of the
            // Hr_Time_Work_V3 range.
            DateTime day = Functions.GetShortDateTimeServer(mainSystem).AddDays(-1);
            Hr_Time_Work_V3 sheets = new Hr_Time_Work_V3(mainSystem, day, day);
            sheets.LoadData();
            string subject = "Báo cáo chấm công ngày " + day.ToString("dd/MM/yyyy");
            // Select() with no filter takes every loaded row. The schedule's EMAIL is passed as
            // the sender, which Send_Email_Service_TimeKeeping does not do. A send error comes
            // back as the returned string.
            return Sys_SendMail.SendEmail(mainSystem, Sys_SendMail.ToAddressList(scheduleRow["EMAIL_TO"].ToString()), null, null, subject,
                Sheet_Html(subject, sheets.DataTable.Select(), Load_Employees(mainSystem)), null, scheduleRow["EMAIL"].ToString());
        }

        internal static DataTable Load_Employees(GARRERIAMain mainSystem)
        {
            DataTable employees = mainSystem.DbMain.LoadDataTable(mainSystem.DbMain.GetSqlStringCommand(
                "SELECT EMPLOYEE_ID, FULLNAME, EMAIL, MANAGER_ID FROM HR_EMPLOYEE ORDER BY EMPLOYEE_ID"), "HR_EMPLOYEE");
            // Setting the primary key is what lets Rows.Find work in Send_Sheet and Sheet_Html;
            // without a primary key, Find throws MissingPrimaryKeyException.
            employees.PrimaryKey = new DataColumn[] { employees.Columns["EMPLOYEE_ID"] };
            return employees;
        }

        // The day sheets as an HTML table: date, employee, in, out, late, early, hours.
        internal static string Sheet_Html(string title, DataRow[] sheets, DataTable employees)
        {
            // Only the title and the employee text are HTML-encoded; the cells from Cell are added
            // as formatted.
            StringBuilder html = new StringBuilder("<html><body><h3>" + WebUtility.HtmlEncode(title) + "</h3>" +
                "<table border=\"1\" cellspacing=\"0\" cellpadding=\"4\"><tr><th>Ngày</th><th>Nhân viên</th><th>Giờ vào</th>" +
                "<th>Giờ ra</th><th>Đi trễ (phút)</th><th>Về sớm (phút)</th><th>Giờ công</th></tr>");
            foreach (DataRow sheet in sheets)
            {
                // When EMPLOYEE_ID is not in HR_EMPLOYEE, the cell shows only the id, without " -
                // name".
                DataRow employee = employees.Rows.Find(sheet["EMPLOYEE_ID"]);
                html.Append("<tr>" + Cell(sheet["WORK_DATE"], "dd/MM/yyyy") + "<td>" + WebUtility.HtmlEncode(sheet["EMPLOYEE_ID"] +
                    (employee == null ? "" : " - " + employee["FULLNAME"])) + "</td>" + Cell(sheet["TIME_IN"], "HH:mm") +
                    Cell(sheet["TIME_OUT"], "HH:mm") + Cell(sheet["LATE_MINUTES"], "0") + Cell(sheet["EARLY_MINUTES"], "0") +
                    Cell(sheet["WORK_HOURS"], "0.##") + "</tr>");
            }
            return html.Append("</table></body></html>").ToString();
        }

        private static string Cell(object value, string format)
        {
            // DBNull gives an empty cell; any other value goes through string.Format. For example,
            // "HH:mm" on 08:05 gives "08:05", "0" on 12.0 gives "12", and "0.##" on 7.5 gives
            // "7.5".
            return "<td>" + (value == DBNull.Value ? "" : string.Format("{0:" + format + "}", value)) + "</td>";
        }
    }

    public partial class FrmOption_Send_TimeSheet_V4_Print
    {
        // The late / early notice to each employee late or early on the previous day (NOTIFICATION_LATE_EARLY_EVERYDAY)
        // or in the previous week, Monday to Sunday (NOTIFICATION_LATE_EARLY_FIRST_OF_WEEK); the whole list to EMAIL_TO when set.
        public string Send_Email_Service_TimeKeeping(DataRow scheduleRow)
        {
            DateTime today = Functions.GetShortDateTimeServer(mainSystem);
            DateTime dayStart = today.AddDays(-1);
            DateTime dayEnd = dayStart;
            string subject = "Thông báo đi trễ / về sớm ngày " + dayStart.ToString("dd/MM/yyyy");
            // The schedule's MENU_REPORT_ID is upper-cased before the check. Any value other than
            // the weekly type keeps the one-day range of yesterday.
            if (scheduleRow["MENU_REPORT_ID"].ToString().ToUpper() == Hr_Service_Type.NOTIFICATION_LATE_EARLY_FIRST_OF_WEEK)
            {
                // (DayOfWeek + 6) % 7 counts days since Monday, with Sunday giving 6. On a
                // Wednesday that is 2, so the start is today minus 9 days, the Monday of the
                // previous week, and dayEnd is the Sunday after it.
                dayStart = today.AddDays(-7 - ((int)today.DayOfWeek + 6) % 7);
                dayEnd = dayStart.AddDays(6);
                subject = "Thông báo đi trễ / về sớm từ " + dayStart.ToString("dd/MM/yyyy") + " đến " + dayEnd.ToString("dd/MM/yyyy");
            }
            Hr_Time_Work_V4 sheets = new Hr_Time_Work_V4(mainSystem, dayStart, dayEnd);
            sheets.LoadData();
            // Keeps rows with late or early minutes and sorts them by employee, then date, so each
            // mail lists its days in order.
            DataRow[] lateEarly = sheets.DataTable.Select("LATE_MINUTES > 0 OR EARLY_MINUTES > 0", "EMPLOYEE_ID, WORK_DATE");
            DataTable employees = FrmOption_Send_TimeSheet_Print.Load_Employees(mainSystem);
            List<string> sent = new List<string>();
            List<string> failed = new List<string>();
            // The local function captures subject and employees. An exception is turned into a
            // failure entry instead of ending the run.
            void Send(string name, string to, DataRow[] rows)
            {
                string result;
                try
                {
                    result = Sys_SendMail.SendEmail(mainSystem, Sys_SendMail.ToAddressList(to), null, null, subject,
                        FrmOption_Send_TimeSheet_Print.Sheet_Html(subject, rows, employees), null);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
                if (result.Length == 0)
                {
                    sent.Add(name);
                }
                else
                {
                    failed.Add(name + ": " + result);
                }
            }
            foreach (DataRow employee in employees.Rows)
            {
                // Ids are compared with Equals on boxed values, so both columns must hold the same
                // type; an Int32 and an Int64 with equal values do not match.
                DataRow[] rows = Array.FindAll(lateEarly, row => row["EMPLOYEE_ID"].Equals(employee["EMPLOYEE_ID"]));
                if (rows.Length > 0)
                {
                    // The summary names each employee by EMPLOYEE_ID, not by FULLNAME.
                    Send(employee["EMPLOYEE_ID"].ToString(), employee["EMAIL"].ToString(), rows);
                }
            }
            if (scheduleRow["EMAIL_TO"].ToString().Trim().Length > 0)
            {
                // The full list is sent even when no one was late or early; that mail is a table
                // with headers only.
                Send(scheduleRow["EMAIL_TO"].ToString(), scheduleRow["EMAIL_TO"].ToString(), lateEarly);
            }
            // With two sends to employees 12 and 15 and one failure for employee 20, this gives
            // "Đã gửi 2 email: 12, 15 - Lỗi: 20: " followed by the error message.
            return "Đã gửi " + sent.Count + " email: " + string.Join(", ", sent) + (failed.Count == 0 ? "" : " - Lỗi: " + string.Join("; ", failed));
        }
    }
}
