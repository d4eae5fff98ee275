/*
 * Tests the scheduled timesheet mail jobs. Insert seeds employees TSM1 to TSM4 and their
 * HR_TIME_WORK rows for yesterday and last week. Each test then runs a job, either through
 * Service.RunScheduled or by calling the form's Send_Email_Service_TimeKeeping directly, inside an
 * SmtpSink. The checks read the captured mails through Body and compare them with the HTML cells
 * that Row rebuilds. Insert starts with Clean, and each test ends with Clean, so the TSM-prefixed
 * rows never outlive a test.
 */
using System;
using System.Data;
using System.Net;
using System.Text;
using GARRERIA.HRMUI.TimeKeeping;
using Xunit;

namespace HrmTimeService.Tests
{
    public class TimeSheetMailTests
    {
        // The body of a received mail (sent Base64-encoded), HTML entities decoded.
        internal static string Body(SmtpSink.Message message)
        {
            // Stripping carriage returns lets the header/body split be found as the first "\n\n".
            // The base64 text is then joined back into one line, decoded as UTF-8, and
            // HTML-decoded, so Vietnamese names compare as plain text.
            string data = message.Data.Replace("\r", "");
            return WebUtility.HtmlDecode(Encoding.UTF8.GetString(Convert.FromBase64String(data.Substring(data.IndexOf("\n\n") + 2).Replace("\n", ""))));
        }

        /// <summary>
        /// Shift times are derived from 08:00 plus late and 17:00 minus early. For example, late 15
        /// gives TIME_IN 08:15, and early 20 gives TIME_OUT 16:40. WORK_HOURS is always 8, whatever
        /// the minutes are.
        /// </summary>
        private static void Sheet(string id, DateTime day, int late, int early)
        {
            Db.Exec("INSERT INTO HR_TIME_WORK (EMPLOYEE_ID, WORK_DATE, SHIFT_ID, TIME_IN, TIME_OUT, LATE_MINUTES, EARLY_MINUTES, WORK_HOURS) " +
                "VALUES (@id, @day, 'HC', @in, @out, @late, @early, 8)", "id", id, "day", day, "in", day.AddHours(8).AddMinutes(late),
                "out", day.AddHours(17).AddMinutes(-early), "late", late, "early", early);
        }

        /// <summary>
        /// Rebuilds the mail's cells in order: date, employee, in, out, late, early and hours. It
        /// uses the same 08:00/17:00 arithmetic as Sheet, so Row(day, x, 0, 20) expects 08:00 and
        /// 16:40 for a row made by Sheet(id, day, 0, 20).
        /// </summary>
        private static string Row(DateTime day, string employee, int late, int early)
        {
            return "<td>" + day.ToString("dd/MM/yyyy") + "</td><td>" + employee + "</td><td>" + day.AddHours(8).AddMinutes(late).ToString("HH:mm") +
                "</td><td>" + day.AddHours(17).AddMinutes(-early).ToString("HH:mm") + "</td><td>" + late + "</td><td>" + early + "</td><td>8</td>";
        }

        /// <summary>
        /// The LIKE 'TSM%' filter limits deletion to rows this class creates.
        /// </summary>
        private static void Clean()
        {
            Db.Exec("DELETE FROM HR_TIME_WORK WHERE EMPLOYEE_ID LIKE 'TSM%'");
            Db.Exec("DELETE FROM HR_EMPLOYEE WHERE EMPLOYEE_ID LIKE 'TSM%'");
        }

        // Yesterday: TSM1 late 15, TSM2 early 20, TSM3 on time, TSM4 (no e-mail) late 5.
        // Last week: TSM1 late 12 on Monday, TSM2 early 7 on Saturday, TSM3 on time on Wednesday.
        private static DateTime Insert(out DateTime lastMonday)
        {
            Clean();
            Db.Exec("INSERT INTO HR_EMPLOYEE (EMPLOYEE_ID, FULLNAME, EMAIL) VALUES ('TSM1', 'Nguyễn Văn A', 'a1@localhost'), " +
                "('TSM2', 'Trần Thị B', 'b2@localhost'), ('TSM3', 'Lê Văn C', 'c3@localhost'), ('TSM4', 'Phạm D', NULL)");
            DateTime yesterday = Db.Now().Date.AddDays(-1);
            // Starts six days before yesterday and steps back to a Monday, which gives the Monday
            // of the week before today's week. If today is Thursday, yesterday - 6 is the previous
            // Thursday, and the loop backs up to that week's Monday. If today is Monday, yesterday
            // - 6 is already that Monday.
            lastMonday = yesterday.AddDays(-6);
            while (lastMonday.DayOfWeek != DayOfWeek.Monday)
            {
                lastMonday = lastMonday.AddDays(-1);
            }
            // Yesterday is at least six days after lastMonday, so the last-week rows (Monday, +2,
            // +5) never share a date with yesterday's rows.
            Sheet("TSM1", yesterday, 15, 0);
            Sheet("TSM2", yesterday, 0, 20);
            Sheet("TSM3", yesterday, 0, 0);
            Sheet("TSM4", yesterday, 5, 0);
            Sheet("TSM1", lastMonday, 12, 0);
            Sheet("TSM2", lastMonday.AddDays(5), 0, 7);
            Sheet("TSM3", lastMonday.AddDays(2), 0, 0);
            return yesterday;
        }

        /// <summary>
        /// Builds a one-row DataTable with the MENU_REPORT_ID and EMAIL_TO columns, so the form's
        /// send method can be called without a scheduler row.
        /// </summary>
        private static DataRow ScheduleRow(string menuReportId, string emailTo)
        {
            return Db.Table("SELECT @m AS MENU_REPORT_ID, @t AS EMAIL_TO", "m", menuReportId, "t", emailTo).Rows[0];
        }

        [Fact]
        public void Report_mail_brings_yesterdays_sheets_to_EMAIL_TO()
        {
            DateTime yesterday = Insert(out DateTime lastMonday);
            // The mail account needs a password: the service logs in as ReplyAddress, and the mail is from EMAIL.
            Db.SetSystemVariable("MailServerPassword", Convert.ToBase64String(Encoding.UTF8.GetBytes("secret")));
            try
            {
                using (SmtpSink smtp = new SmtpSink())
                {
                    DataTable log = new Service().RunScheduled("NOTIFICATION_REPORT_EMAIL", "EMAIL", "hr@localhost", "EMAIL_TO", "boss@localhost");
                    Assert.Equal("NOTIFICATION_REPORT_EMAIL thành công", log.Rows[0]["RESULT1"]);
                    SmtpSink.Message mail = Assert.Single(smtp.To("boss@localhost"));
                    // Login and From differ here: one is the service's own account and the other
                    // is the scheduled EMAIL argument.
                    Assert.Equal("hrm-service@localhost", mail.Login);
                    Assert.Contains("From: hr@localhost", mail.Data);
                    string body = Body(mail);
                    Assert.Contains(Row(yesterday, "TSM1 - Nguyễn Văn A", 15, 0), body);
                    Assert.Contains(Row(yesterday, "TSM2 - Trần Thị B", 0, 20), body);
                    Assert.Contains(Row(yesterday, "TSM3 - Lê Văn C", 0, 0), body);
                    // The absence of last Monday's date shows that the report covers yesterday
                    // only.
                    Assert.DoesNotContain(lastMonday.ToString("dd/MM/yyyy"), body);
                }
            }
            finally
            {
                Db.SetSystemVariable("MailServerPassword", "");
                Clean();
            }
        }

        [Fact]
        public void Daily_notice_goes_to_the_late_and_early_employees_and_the_list_to_EMAIL_TO()
        {
            DateTime yesterday = Insert(out DateTime lastMonday);
            using (SmtpSink smtp = new SmtpSink())
            {
                DataTable log = new Service().RunScheduled("NOTIFICATION_LATE_EARLY_EVERYDAY", "EMAIL_TO", "boss@localhost");
                // The log lists the employees who were mailed, then the EMAIL_TO copy. TSM4 is
                // late but has a NULL EMAIL, so it shows up as an error instead of a recipient.
                Assert.Contains("TSM1, TSM2, boss@localhost - Lỗi: TSM4: Không có địa chỉ nhận email", log.Rows[0]["RESULT1"].ToString());
                Assert.Contains(Row(yesterday, "TSM1 - Nguyễn Văn A", 15, 0), Body(Assert.Single(smtp.To("a1@localhost"))));
                string body = Body(Assert.Single(smtp.To("b2@localhost")));
                Assert.Contains(Row(yesterday, "TSM2 - Trần Thị B", 0, 20), body);
                // Each employee's notice holds only their own rows.
                Assert.DoesNotContain("TSM1", body);
                body = Body(Assert.Single(smtp.To("boss@localhost")));
                Assert.Contains("TSM1 - ", body);
                // The EMAIL_TO list includes TSM4 although TSM4 got no mail. TSM3, who was on
                // time, is left out.
                Assert.Contains("TSM4 - ", body);
                Assert.DoesNotContain("TSM3", body);
                Assert.Empty(smtp.To("c3@localhost"));
            }
            Clean();
        }

        [Fact]
        public void Weekly_notice_lists_each_ones_days_of_last_week()
        {
            DateTime yesterday = Insert(out DateTime lastMonday);
            using (SmtpSink smtp = new SmtpSink())
            {
                DataTable log = new Service().RunScheduled("NOTIFICATION_LATE_EARLY_FIRST_OF_WEEK", "EMAIL_TO", "boss@localhost");
                Assert.Contains("TSM1, TSM2, boss@localhost", log.Rows[0]["RESULT1"].ToString());
                string body = Body(Assert.Single(smtp.To("a1@localhost")));
                Assert.Contains(Row(lastMonday, "TSM1 - Nguyễn Văn A", 12, 0), body);
                // The weekly notice ignores yesterday's sheets and takes only last week's.
                Assert.DoesNotContain(yesterday.ToString("dd/MM/yyyy"), body);
                Assert.Contains(Row(lastMonday.AddDays(5), "TSM2 - Trần Thị B", 0, 7), Body(Assert.Single(smtp.To("b2@localhost"))));
                Assert.Empty(smtp.To("c3@localhost"));
            }
            Clean();
        }

        // Run on a Monday and on a Sunday: the notice covers Monday to Sunday of the week before the current one.
        [Fact]
        public void Weekly_notice_takes_Monday_to_Sunday_of_the_previous_week()
        {
            DateTime today = Db.Now().Date;
            foreach (DayOfWeek weekDay in new[] { DayOfWeek.Monday, DayOfWeek.Sunday })
            {
                // Moves the clock forward to the next Monday or Sunday. It adds (weekDay - today +
                // 7) % 7 days, where Sunday is 0. From a Wednesday (3), that is +5 days to Monday
                // and +4 to Sunday. Only the day of the month is passed, so the next line checks
                // that the fake date really falls on the intended weekday.
                using (Db.UseFakeTimeDay(today.AddDays(((int)weekDay - (int)today.DayOfWeek + 7) % 7).Day))
                {
                    DateTime fakeToday = Db.Now().Date;
                    Assert.Equal(weekDay, fakeToday.DayOfWeek);
                    // The previous week's Monday is 7 days before a Monday and 13 days before a
                    // Sunday, since that Sunday's own week began 6 days earlier.
                    DateTime monday = fakeToday.AddDays(weekDay == DayOfWeek.Monday ? -7 : -13);
                    // Used only for its employee rows. Its sheets are wiped next, so that only
                    // TSM1's boundary rows remain.
                    Insert(out DateTime unused);
                    Db.Exec("DELETE FROM HR_TIME_WORK WHERE EMPLOYEE_ID LIKE 'TSM%'");
                    foreach (int offset in new[] { -1, 0, 6, 7 })
                    {
                        // Offsets -1 and 7 are the Sunday before and the Monday after the week.
                        // Late minutes of 30 + offset (29, 30, 36, 37) make each row unique, so
                        // the two inside rows can be matched exactly and the two outside dates
                        // must be absent.
                        Sheet("TSM1", monday.AddDays(offset), 30 + offset, 0);
                    }
                    using (SmtpSink smtp = new SmtpSink())
                    {
                        new FrmOption_Send_TimeSheet_V4_Print(new Service().Main).Send_Email_Service_TimeKeeping(
                            ScheduleRow("NOTIFICATION_LATE_EARLY_FIRST_OF_WEEK", ""));
                        string body = Body(Assert.Single(smtp.To("a1@localhost")));
                        Assert.Contains(Row(monday, "TSM1 - Nguyễn Văn A", 30, 0), body);
                        Assert.Contains(Row(monday.AddDays(6), "TSM1 - Nguyễn Văn A", 36, 0), body);
                        Assert.DoesNotContain(monday.AddDays(-1).ToString("dd/MM/yyyy"), body);
                        Assert.DoesNotContain(monday.AddDays(7).ToString("dd/MM/yyyy"), body);
                    }
                    Clean();
                }
            }
        }

        [Fact]
        public void Notice_skips_employees_on_time_or_without_address_and_sends_no_copy_without_EMAIL_TO()
        {
            Insert(out DateTime lastMonday);
            using (SmtpSink smtp = new SmtpSink())
            {
                string result = new FrmOption_Send_TimeSheet_V4_Print(new Service().Main).Send_Email_Service_TimeKeeping(
                    ScheduleRow("NOTIFICATION_LATE_EARLY_EVERYDAY", ""));
                // With an empty EMAIL_TO, no copy address follows TSM2. The TSM4 error is still
                // reported.
                Assert.EndsWith("TSM1, TSM2 - Lỗi: TSM4: Không có địa chỉ nhận email", result);
                Assert.Single(smtp.To("a1@localhost"));
                Assert.Empty(smtp.To("c3@localhost"));
            }
            Clean();
        }
    }
}
