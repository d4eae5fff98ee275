/*
 * Integration tests run two scheduled jobs through Service.RunScheduled against the database that
 * Db reaches, with an SmtpSink catching outgoing mail. Each test seeds employees and related rows
 * keyed T6, runs one job and reads the single row of the returned run log. It then checks the
 * resulting rows or the captured messages. The AUTO_CREATE_NEW_EMPLOYEE_PER tests fix the day of
 * the month with Db.UseFakeTimeDay: the job works on the 15th, does nothing on the 16th, and keeps
 * nothing when its procedure reports an error. Cleanup runs in every finally block.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using GARRERIA.HRMBusiness.TimeKeeping;
using Xunit;

namespace HrmTimeService.Tests
{
    public class EmployeePermissionTests
    {
        private static void AddEmployee(string id, DateTime joinDate, string org, string status = "ACTIVE", object dateOff = null)
        {
            Db.Exec("INSERT INTO HR_EMPLOYEE (EMPLOYEE_ID, EMPLOYEE_CODE, FULLNAME, EMAIL, JOIN_DATE, PR_ORG_ID, EMPLOYEE_STATUS, DATE_OFF) " +
                "VALUES (@id, @id, @id, @id || '@localhost', @j, @o, @s, @off)", "id", id, "j", joinDate, "o", org, "s", status, "off", dateOff);
        }

        /// <summary>
        /// Removes the layout file with ID -6 and every row keyed by a T6 value. The seeded
        /// permission with ID -6 goes out with the T6_OLD rows because its EMPLOYEE_ID matches T6%.
        /// Employees are deleted last.
        /// </summary>
        private static void Cleanup()
        {
            Db.Exec("DELETE FROM TBL_COMMON_FILE WHERE ID = -6");
            Db.Exec("DELETE FROM HR_EMPLOYEE_TIME_PERMISSION WHERE EMPLOYEE_ID LIKE 'T6%'");
            Db.Exec("DELETE FROM HR_DEVICE_COMMANDS WHERE SERIAL_NUMBER LIKE 'T6%'");
            Db.Exec("DELETE FROM HR_EMPLOYEE_PWD WHERE DEVICE_TYPE LIKE 'T6%'");
            Db.Exec("DELETE FROM HR_EMPLOYEE WHERE EMPLOYEE_ID LIKE 'T6%'");
        }

        // The HTML body of a received mail, decoded from its transfer encoding.
        private static string Body(SmtpSink.Message mail)
        {
            // Line endings are normalised to LF first, so the header block ends at the first blank
            // line whatever the sender used. The limit of 2 keeps any later blank lines inside the
            // body part.
            string[] parts = mail.Data.Replace("\r\n", "\n").Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
            // The base64 marker is looked for in the whole message, headers included. When it is
            // present, the body's line breaks are stripped and the decoded bytes are read as
            // UTF-8, so the Contains checks work on plain text.
            return mail.Data.Contains("Content-Transfer-Encoding: base64")
                ? Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Replace("\n", "")))
                : parts[1];
        }

        private static DataTable Permissions()
        {
            return Db.Table("SELECT * FROM HR_EMPLOYEE_TIME_PERMISSION WHERE EMPLOYEE_ID LIKE 'T6%' AND ID > 0 ORDER BY EMPLOYEE_ID");
        }

        [Fact]
        public void AutoCreateNewEmployeePer_on_the_15th_creates_the_permissions_and_mails_the_report()
        {
            using (Db.UseFakeTimeDay(15))
            using (SmtpSink smtp = new SmtpSink())
            {
                try
                {
                    DateTime today = Db.Now().Date;
                    // T6_NEW joins five days ahead and should get a permission dated from that
                    // join date. T6_OLD joined 40 days back and must be left out of both the table
                    // and the mail.
                    AddEmployee("T6_NEW", today.AddDays(5), "ORG1");
                    AddEmployee("T6_OLD", today.AddDays(-40), "ORG1");
                    // The first permission made by SYSTEM carries the report layout.
                    Db.Exec("INSERT INTO HR_EMPLOYEE_TIME_PERMISSION (ID, EMPLOYEE_ID, PR_ORG_ID, TYPE_PERMISS, DATE_FROM, DATE_TO, CREATED_USER) " +
                        "VALUES (-6, 'T6_OLD', 'ORG1', 'TK', @d, @d, 'SYSTEM')", "d", today.AddYears(-1));
                    // DOC_ID -6 ties the file to the SYSTEM permission with ID -6, and the
                    // T6-LAYOUT text is what the mail body is later searched for.
                    Db.Exec("INSERT INTO TBL_COMMON_FILE (ID, DOC_ID, FILE_NAME, FILE_DATA) VALUES (-6, -6, 'layout.txt', @f)",
                        "f", Encoding.UTF8.GetBytes("T6-LAYOUT"));
                    Service s = new Service();
                    DataTable log = s.RunScheduled(Hr_Service_Type.AUTO_CREATE_NEW_EMPLOYEE_PER);

                    Assert.Equal("AUTO_CREATE_NEW_EMPLOYEE_PER thành công", ((DataRow)Assert.Single(log.Rows))["RESULT1"]);
                    DataRow per = (DataRow)Assert.Single(Permissions().Rows);
                    Assert.Equal("T6_NEW", per["EMPLOYEE_ID"]);
                    Assert.Equal(today.AddDays(5), per["DATE_FROM"]);
                    Assert.Equal("TK|NEW|SYSTEM|ORG1", per["TYPE_PERMISS"] + "|" + per["STATUS_APPROVE"] + "|" + per["CREATED_USER"] + "|" + per["PR_ORG_ID"]);
                    string body = Body(Assert.Single(smtp.To("T6_NEW@localhost")));
                    Assert.Contains("T6-LAYOUT", body);
                    Assert.Contains("<td>T6_NEW</td>", body);
                    Assert.DoesNotContain("T6_OLD", body);
                    Assert.Empty(smtp.To("T6_OLD@localhost"));
                }
                finally
                {
                    Cleanup();
                }
            }
        }

        [Fact]
        public void AutoCreateNewEmployeePer_on_another_day_creates_nothing()
        {
            using (Db.UseFakeTimeDay(16))
            using (SmtpSink smtp = new SmtpSink())
            {
                try
                {
                    AddEmployee("T6_NEW", Db.Now().Date.AddDays(5), "ORG1");
                    // On the 16th the run still logs success, so the log alone does not prove any
                    // permissions were made; only the empty table and the empty mailbox do.
                    DataTable log = new Service().RunScheduled(Hr_Service_Type.AUTO_CREATE_NEW_EMPLOYEE_PER);

                    Assert.Equal("AUTO_CREATE_NEW_EMPLOYEE_PER thành công", ((DataRow)Assert.Single(log.Rows))["RESULT1"]);
                    Assert.Empty(Permissions().Rows);
                    Assert.Empty(smtp.Messages);
                }
                finally
                {
                    Cleanup();
                }
            }
        }

        [Fact]
        public void AutoCreateNewEmployeePer_procedure_error_keeps_nothing_and_sends_no_mail()
        {
            using (Db.UseFakeTimeDay(15))
            using (SmtpSink smtp = new SmtpSink())
            {
                try
                {
                    DateTime today = Db.Now().Date;
                    AddEmployee("T6_NEW", today.AddDays(5), "ORG1");
                    // A second new employee with no organisation makes the procedure report an
                    // error. T6_NEW then gets no permission either: nothing from the batch is
                    // kept.
                    AddEmployee("T6_NOORG", today.AddDays(6), null);
                    DataTable log = new Service().RunScheduled(Hr_Service_Type.AUTO_CREATE_NEW_EMPLOYEE_PER);

                    // The error comes back in P_SELECT, not as an exception, and goes into the run log.
                    Assert.StartsWith("Lỗi: ", ((DataRow)Assert.Single(log.Rows))["RESULT1"].ToString());
                    Assert.Empty(Permissions().Rows);
                    Assert.Empty(smtp.Messages);
                    // Calls the procedure directly, with T6_NOORG still present, over the range
                    // from today to a year ahead. The call completes and returns error text
                    // starting with "Lỗi: " in P_SELECT.
                    Assert.StartsWith("Lỗi: ", (string)Db.Scalar("SELECT P_SELECT FROM PKG_PRE_PR.PUT_NEW_EMPLOYEE_TIME_PER" +
                        "('', @f::DATE, @t::DATE, 'TK', '', 'NEW', 'VN', 'SYSTEM')", "f", today, "t", today.AddYears(1)));
                }
                finally
                {
                    Cleanup();
                }
            }
        }

        [Fact]
        public void TkAutoDeleteEmployeeNviec_queues_one_delete_command_per_resigned_employee_and_clock()
        {
            try
            {
                DateTime today = Db.Now().Date;
                // With the setting at -2, only T6_A and T6_B, both NVIEC with DATE_OFF two days
                // back, get commands. T6_C left one day back and T6_D is still ACTIVE, so both are
                // skipped.
                Db.SetSystemVariable("NUMBER_OF_DAY_RESIGNED", "-2");
                AddEmployee("T6_A", today.AddYears(-2), "ORG1", "NVIEC", today.AddDays(-2));
                AddEmployee("T6_B", today.AddYears(-2), "ORG1", "NVIEC", today.AddDays(-2));
                AddEmployee("T6_C", today.AddYears(-2), "ORG1", "NVIEC", today.AddDays(-1));
                AddEmployee("T6_D", today.AddYears(-2), "ORG1", "ACTIVE", today.AddDays(-2));
                // Two clock serials are stored in HR_EMPLOYEE_PWD.DEVICE_TYPE. Each selected
                // employee gets one command per clock: 2 employees x 2 clocks = 4 rows.
                Db.Exec("INSERT INTO HR_EMPLOYEE_PWD (DEVICE_TYPE) VALUES ('T6_SN1'), ('T6_SN2')");
                // Command 96000 sets a floor: the check reads only IDs above it, so this INFO row
                // is not counted and the new commands must get higher IDs.
                Db.Exec("INSERT INTO HR_DEVICE_COMMANDS (DEVICE_COMMANDS_ID, SERIAL_NUMBER, COMMANDS) VALUES (96000, 'T6_SN1', 'INFO')");
                DataTable log = new Service().RunScheduled(Hr_Service_Type.TK_AUTO_DELETE_EMPLOYEE_NVIEC);

                Assert.Equal("TK_AUTO_DELETE_EMPLOYEE_NVIEC thành công", ((DataRow)Assert.Single(log.Rows))["RESULT1"]);
                DataTable commands = Db.Table("SELECT * FROM HR_DEVICE_COMMANDS WHERE DEVICE_COMMANDS_ID > 96000 ORDER BY SERIAL_NUMBER, COMMANDS");
                Assert.Equal(new[]
                {
                    "T6_SN1 DATA DELETE USERINFO PIN=T6_A", "T6_SN1 DATA DELETE USERINFO PIN=T6_B",
                    "T6_SN2 DATA DELETE USERINFO PIN=T6_A", "T6_SN2 DATA DELETE USERINFO PIN=T6_B"
                }, commands.Rows.Cast<DataRow>().Select(r => r["SERIAL_NUMBER"] + " " + r["COMMANDS"]).ToArray());
            }
            finally
            {
                Db.SetSystemVariable("NUMBER_OF_DAY_RESIGNED", "-1");
                Cleanup();
            }
        }
    }
}
