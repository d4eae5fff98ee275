/*
 * Drives the service's notification sending end to end: employees, notification configs, report
 * layouts and earlier log rows go into the database, then Send_Notification or a scheduled
 * NOTIFICATION run is triggered. The results are checked in three places: the mails an SmtpSink
 * records, the rows in HR_NOTIFICATIONS_LOG, and, for Zalo, the calls a local Python stub writes
 * to a file. xUnit builds a new instance for each test, so the constructor and Dispose wrap every
 * test. Both delete the same rows, so a test that stopped halfway leaves nothing behind for the
 * next one. The helpers at the end build the inserts from column and value pairs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MimeKit;
using Xunit;

namespace HrmTimeService.Tests
{
    // The NOTIFICATION job: only the employees of the filter code NT take part (system variable Employee_Filter_List).
    public class NotificationTests : IDisposable
    {
        /// <summary>
        /// Taken from the database server's clock rather than the local one, so dates stay
        /// consistent with what the service computes, including on the faketime server.
        /// </summary>
        private readonly DateTime today;

        public NotificationTests()
        {
            // Clears anything a failed earlier test left before setting this test's filter code.
            Dispose();
            Db.SetSystemVariable("Employee_Filter_List", "NT");
            today = Db.Now().Date;
        }

        public void Dispose()
        {
            // Layout file rows are kept to IDs 9900 to 9999, the range Layout is called with, so
            // other TBL_COMMON_FILE rows survive.
            Db.Exec("DELETE FROM HR_EMPLOYEE WHERE EMPLOYEE_FILTER_CODE = 'NT'; DELETE FROM HR_NOTIFICATIONS_CONFIG; DELETE FROM HR_NOTIFICATIONS_LOG;"
                + " DELETE FROM DM_SEND_NOTIFICATION_AUTO; DELETE FROM HR_ZALO_USER; DELETE FROM TBL_COMMON_FILE WHERE ID BETWEEN 9900 AND 9999");
            // Restores the default filter code and a Zalo URL, since the Zalo test points that
            // variable at its own stub port.
            Db.SetSystemVariable("Employee_Filter_List", "NV");
            Db.SetSystemVariable("Zalo_Oa_Url", "http://127.0.0.1:2700");
        }

        [Fact]
        public void Notification_job_mails_the_birthday_and_the_contract_expiry_once()
        {
            Employee("NT01", "Nguyễn Văn An", "BIRTHDAY", today.AddYears(-30));
            Employee("NT02", "Trần Thị Bình", "CONTRACT_TYPE_CODE", "XDTH", "CONTRACT_TO_DATE", today.AddDays(10));
            // NT00's contract ends 60 days out; the test expects it to appear in no mail.
            Employee("NT00", "Lê Văn Cường", "CONTRACT_TYPE_CODE", "XDTH", "CONTRACT_TO_DATE", today.AddDays(60));
            Layout(9901, "<b>Hợp đồng sắp hết hạn</b>");
            Insert("HR_NOTIFICATIONS_CONFIG", "NOTIFICATIONS_CONFIG", "BIRTHDAY", "SUBJECT_NOTI", "Sinh nhật",
                "SENDEMAIL_CONTENT", "Chúc mừng sinh nhật {Fullname}, ngày {Birthday}!");
            // INTERVAL_LOG 30 plus the log rows written by the first run are what stop the second
            // run from mailing anyone again.
            Insert("HR_NOTIFICATIONS_CONFIG", "NOTIFICATIONS_CONFIG", "CONTRACT_EXP", "SUBJECT_NOTI", "Hợp đồng", "IMG_INFO", 9901m,
                "SEND_TO_EMAIL_CC", "hr@localhost", "INTERVAL_LOG", 30);
            using (SmtpSink smtp = new SmtpSink())
            {
                Service service = new Service();
                // RunScheduled puts the type list into the schedule row's REPORT column, separated
                // by semicolons, as a timer tick would read it.
                DataTable run = service.RunScheduled("NOTIFICATION", "REPORT", "BIRTHDAY;CONTRACT_EXP");
                Assert.Equal("NOTIFICATION thành công", run.Rows[0]["RESULT1"]);
                Assert.Contains("Chúc mừng sinh nhật Nguyễn Văn An, ngày " + today.ToString("dd/MM/yyyy") + "!", Mime(smtp.To("nt01@localhost").Single()).HtmlBody);
                string contract = Mime(smtp.To("nt02@localhost").Single()).HtmlBody;
                Assert.Contains("<b>Hợp đồng sắp hết hạn</b>", contract);
                Assert.Contains(today.AddDays(10).ToString("dd/MM/yyyy"), contract);
                Assert.DoesNotContain("NT00", contract);
                // hr@localhost is a CC on the contract mail, not a separate message, which is why
                // the total stays at 2.
                Assert.Single(smtp.To("hr@localhost"));
                Assert.Equal(2, smtp.Messages.Count);
                // Each log line is employee code, type and STATUS_EMAIL, ordered by MANV.
                Assert.Equal("NT01 BIRTHDAY 1|NT02 CONTRACT_EXP 1", Log("MANV || ' ' || NOTIFICATIONS_TYPE || ' ' || STATUS_EMAIL"));

                // The same scheduled run again: both employees are already logged within the
                // interval, so no mail is added and the log still has only two rows.
                run = service.RunScheduled("NOTIFICATION", "REPORT", "BIRTHDAY;CONTRACT_EXP");
                Assert.Equal("NOTIFICATION thành công", run.Rows[0]["RESULT1"]);
                Assert.Equal(2, smtp.Messages.Count);
                Assert.Equal(2, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM HR_NOTIFICATIONS_LOG")));
            }
        }

        [Fact]
        public void Notices_pick_the_employees_due_and_not_yet_told_within_the_log_interval()
        {
            // Birthdays are set N years back, so only the day and month matter; NT12 and NT13 miss
            // today by one day each way.
            Employee("NT11", "Sinh nhật hôm nay", "BIRTHDAY", today.AddYears(-25));
            Employee("NT12", "Sinh nhật hôm qua", "BIRTHDAY", today.AddYears(-25).AddDays(-1));
            Employee("NT13", "Sinh nhật ngày mai", "BIRTHDAY", today.AddYears(-25).AddDays(1));
            // A later EMAIL pair overrides Employee's default address, leaving NT14 with an empty
            // one.
            Employee("NT14", "Không có email", "BIRTHDAY", today.AddYears(-25), "EMAIL", "");
            Employee("NT15", "Đã nghỉ việc", "BIRTHDAY", today.AddYears(-25), "EMPLOYEE_STATUS", "NVIEC");
            Employee("NT21", "Hợp đồng trong hạn báo", "CONTRACT_TO_DATE", today.AddDays(20), "NUM_DAY_WARNING", 30);
            Employee("NT22", "Hợp đồng ngoài hạn báo", "CONTRACT_TO_DATE", today.AddDays(20), "NUM_DAY_WARNING", 10);
            // Overrides the default XDTH contract type; the test expects no notice for KXDTH.
            Employee("NT23", "Hợp đồng không thời hạn", "CONTRACT_TO_DATE", today.AddDays(5), "CONTRACT_TYPE_CODE", "KXDTH");
            Employee("NT24", "Báo 5 ngày trước", "CONTRACT_TO_DATE", today.AddDays(5));
            // NT24 and NT25 share the same expiry. NT24 was last told 5 days ago, which is beyond
            // INTERVAL_LOG 3, so it is told again. NT25 was told yesterday, which is within the
            // interval, so it is skipped.
            Employee("NT25", "Báo hôm qua", "CONTRACT_TO_DATE", today.AddDays(5));
            // RANGE_TIME_FROM 30 for EXP_PASSPORT: 30 days out is included, while 31 days out and
            // an already expired passport are not.
            Employee("NT31", "Hộ chiếu hết hạn sau 30 ngày", "PASSPORT_EXP_DATE", today.AddDays(30));
            Employee("NT32", "Hộ chiếu hết hạn sau 31 ngày", "PASSPORT_EXP_DATE", today.AddDays(31));
            Employee("NT33", "Hộ chiếu đã hết hạn", "PASSPORT_EXP_DATE", today.AddDays(-1));
            Employee("NT16", "Sắp nghỉ việc", "JOIN_DATE", new DateTime(2013, 2, 1), "DATE_OFF", today.AddDays(5));
            // Joining in 3 days falls inside NEW_EMPLOYEE's RANGE_TIME_FROM of 7; NT16 joined long
            // ago and no configured type covers its DATE_OFF.
            Employee("NT17", "Nhân viên mới", "JOIN_DATE", today.AddDays(3));
            Employee("NT99", "Không đến hạn");
            Insert("HR_NOTIFICATIONS_LOG", "MANV", "NT24", "NOTIFICATIONS_TYPE", "CONTRACT_EXP", "TIME_LOG", today.AddDays(-5));
            Insert("HR_NOTIFICATIONS_LOG", "MANV", "NT25", "NOTIFICATIONS_TYPE", "CONTRACT_EXP", "TIME_LOG", today.AddDays(-1));
            // The service check went to everybody today, the last employee too: nobody gets it again and the other notices go on.
            Db.Exec("INSERT INTO HR_NOTIFICATIONS_LOG (MANV, NOTIFICATIONS_TYPE, TIME_LOG) SELECT MANV, 'CHECK_SERVICE_STATUS', @t FROM NOTIFICATIONS_COMMAND", "t", today);
            Insert("HR_NOTIFICATIONS_CONFIG", "NOTIFICATIONS_CONFIG", "CHECK_SERVICE_STATUS", "SENDEMAIL_CONTENT", "Service OK", "SEND_TO_EMAIL", "ops@localhost");
            Insert("HR_NOTIFICATIONS_CONFIG", "NOTIFICATIONS_CONFIG", "BIRTHDAY", "SENDEMAIL_CONTENT", "Sinh nhật {Fullname}");
            Insert("HR_NOTIFICATIONS_CONFIG", "NOTIFICATIONS_CONFIG", "CONTRACT_EXP", "SENDEMAIL_CONTENT", "Hợp đồng {Fullname}", "INTERVAL_LOG", 3);
            Insert("HR_NOTIFICATIONS_CONFIG", "NOTIFICATIONS_CONFIG", "EXP_PASSPORT", "SENDEMAIL_CONTENT", "Hộ chiếu {Fullname}", "RANGE_TIME_FROM", 30);
            Insert("HR_NOTIFICATIONS_CONFIG", "NOTIFICATIONS_CONFIG", "NEW_EMPLOYEE", "SENDEMAIL_CONTENT", "Chào mừng {Fullname}", "RANGE_TIME_FROM", 7);
            using (SmtpSink smtp = new SmtpSink())
            {
                // The test expects an empty string back from Send_Notification for this run.
                Assert.Equal("", new Service().TimeCalculate.Send_Notification("CHECK_SERVICE_STATUS,BIRTHDAY,CONTRACT_EXP,EXP_PASSPORT,NEW_EMPLOYEE"));
                // Recipients are flattened over all messages and sorted, so the check ignores both
                // the send order and how recipients were grouped into messages.
                Assert.Equal("nt11@localhost|nt17@localhost|nt21@localhost|nt24@localhost|nt31@localhost",
                    string.Join("|", smtp.Messages.SelectMany(m => m.Recipients).OrderBy(r => r)));
                // The pre-inserted log rows have no RESULT, so this filter shows only the rows
                // this run wrote.
                Assert.Equal("NT11 BIRTHDAY|NT17 NEW_EMPLOYEE|NT21 CONTRACT_EXP|NT24 CONTRACT_EXP|NT31 EXP_PASSPORT",
                    Log("MANV || ' ' || NOTIFICATIONS_TYPE", "RESULT IS NOT NULL"));
            }
        }

        [Fact]
        public void Birthday_report_image_goes_into_the_mail_in_place_of_dataCid_with_bcc_to_the_admin()
        {
            Employee("NT31", "Phạm Thị Dung", "BIRTHDAY", today.AddYears(-40));
            Employee("NT39", "Không đến hạn");
            Layout(9902, "Chúc mừng sinh nhật");
            Insert("HR_NOTIFICATIONS_CONFIG", "NOTIFICATIONS_CONFIG", "BIRTHDAY", "SUBJECT_NOTI", "Sinh nhật", "IMG_INFO", 9902m,
                "SEND_TO_EMAIL", "boss@localhost", "SEND_TO_EMAIL_ADMIN", "admin@localhost");
            using (SmtpSink smtp = new SmtpSink())
            {
                new Service().TimeCalculate.Send_Notification("BIRTHDAY");
                SmtpSink.Message message = smtp.Messages.Single();
                // Three envelope recipients, but only two in the To header below, which leaves
                // admin@localhost as a blind copy.
                Assert.Equal("admin@localhost|boss@localhost|nt31@localhost", string.Join("|", message.Recipients.OrderBy(r => r)));
                MimeMessage mime = Mime(message);
                Assert.Equal("boss@localhost|nt31@localhost", string.Join("|", mime.To.Mailboxes.Select(m => m.Address).OrderBy(r => r)));
                MimePart image = mime.BodyParts.OfType<MimePart>().Single(p => p.ContentType.MediaType == "image");
                // The HTML must point at the attached image through its Content-ID, with the
                // {{dataCid}} placeholder replaced.
                Assert.Contains("<img src=\"cid:" + image.ContentId + "\"", mime.HtmlBody);
                Assert.DoesNotContain("{{dataCid}}", mime.HtmlBody);
                MemoryStream bytes = new MemoryStream();
                image.Content.DecodeTo(bytes);
                // The decoded image starts with BM, the bitmap file signature, so the layout was
                // rendered to an image rather than attached as text.
                Assert.Equal("BM", Encoding.ASCII.GetString(bytes.ToArray(), 0, 2));
                Assert.Equal("1", Log("STATUS_EMAIL::TEXT"));
            }
        }

        [Fact]
        public void Organisation_pass_mails_the_organisation_address_and_logs_the_sms_failure()
        {
            // NT41 and NT42 share an expiry date, but only ORG9 has a DM_SEND_NOTIFICATION_AUTO
            // row; the test expects mail and a log row for NT41 alone.
            Employee("NT41", "Võ Văn Em", "PR_ORG_ID", "ORG9", "CONTRACT_TO_DATE", today.AddDays(3));
            Employee("NT42", "Đơn vị khác", "PR_ORG_ID", "ORG8", "CONTRACT_TO_DATE", today.AddDays(3));
            Employee("NT43", "Đổi chức vụ 1", "PR_ORG_ID", "ORG9", "UPDATE_JOB", today, "POSITION_OLD_CODE", "NV", "POSITION_CODE", "TP");
            Employee("NT44", "Đổi chức vụ 2", "PR_ORG_ID", "ORG9", "UPDATE_JOB", today, "POSITION_OLD_CODE", "NV", "POSITION_CODE", "PP");
            Employee("NT49", "Không đến hạn", "PR_ORG_ID", "ORG9");
            Layout(9904, "Thay đổi chức vụ");
            Insert("DM_SEND_NOTIFICATION_AUTO", "PRORG_CODE", "ORG9", "SEND_WARNING_EMAIL", "org9@localhost");
            // BYPASS_PROCESS with SEND_MSG: the contract notice goes by mail and also by SMS to
            // the configured phone.
            Insert("HR_NOTIFICATIONS_CONFIG", "NOTIFICATIONS_CONFIG", "CONTRACT_EXP", "BYPASS_PROCESS", true, "SEND_MSG", true,
                "SEND_TO_PHONE", "0909000000", "SUBJECT_NOTI", "Hợp đồng", "SENDEMAIL_CONTENT", "Hợp đồng của {Fullname} hết hạn ngày {Contract_to_date}",
                "MSG_CONTENT", "HD {Employee_Code} het han");
            // Sent as a group: one report of everybody whose position changed.
            Insert("HR_NOTIFICATIONS_CONFIG", "NOTIFICATIONS_CONFIG", "EDIT_POSITION", "BYPASS_PROCESS", true, "SEND_GROUP", true,
                "ADDEMPLOYEEEMAIL", false, "SUBJECT_NOTI", "Chức vụ", "IMG_INFO", 9904m);
            using (SmtpSink smtp = new SmtpSink())
            {
                new Service().TimeCalculate.Send_Notification("CONTRACT_EXP,EDIT_POSITION");
                SmtpSink.Message message = smtp.Messages.First();
                // The first message goes to the employee and to the organisation's address from
                // DM_SEND_NOTIFICATION_AUTO.
                Assert.Equal("nt41@localhost|org9@localhost", string.Join("|", message.Recipients.OrderBy(r => r)));
                Assert.Contains("Hợp đồng của Võ Văn Em hết hạn ngày " + today.AddDays(3).ToString("dd/MM/yyyy"), Mime(message).HtmlBody);
                string positions = Mime(smtp.Messages.Last()).HtmlBody;
                Assert.Equal(2, smtp.Messages.Count);
                Assert.Contains("Thay đổi chức vụ", positions);
                // Both position changes appear as table cells in the single group report, because
                // SEND_GROUP makes one message for all of them.
                Assert.Contains("<td>NT43</td>", positions);
                Assert.Contains("<td>NT44</td>", positions);
                DataRow log = Db.Table("SELECT * FROM HR_NOTIFICATIONS_LOG WHERE NOTIFICATIONS_TYPE = 'CONTRACT_EXP'").Rows.Cast<DataRow>().Single();
                Assert.Equal("NT41", log["MANV"]);
                // The status columns come back as short, and the boxed types must match for
                // Assert.Equal, hence the casts.
                Assert.Equal((short)1, log["STATUS_EMAIL"]);
                Assert.Equal((short)0, log["STATUS_SMS"]);
                // The test expects the SMS to fail while the mail succeeds; RESULT joins the mail
                // outcome True and the SMS error with an underscore.
                Assert.StartsWith("True_Lỗi gửi SMS: ", log["RESULT"].ToString());
            }
        }

        [Fact]
        public void Zalo_message_and_report_file_reach_the_OA_and_an_unknown_follower_is_logged_as_failure()
        {
            Employee("NT51", "Hoàng Văn Giang", "PHONE", "0901000051", "PASSPORT_EXP_DATE", today.AddDays(5));
            // NT52 has a phone number but no HR_ZALO_USER row, so no Zalo user ID can be found for
            // it.
            Employee("NT52", "Chưa theo dõi OA", "PHONE", "0901000052", "PASSPORT_EXP_DATE", today.AddDays(6));
            Employee("NT59", "Không đến hạn", "PHONE", "0901000059");
            Insert("HR_ZALO_USER", "PHONE", "0901000051", "ZALO_USER_ID", "zu51");
            Layout(9903, "Hộ chiếu sắp hết hạn");
            Insert("HR_NOTIFICATIONS_CONFIG", "NOTIFICATIONS_CONFIG", "EXP_PASSPORT", "SEND_EMAIL", false, "SEND_ZALO_OA", true, "RANGE_TIME_FROM", 30,
                "IMG_INFO", 9903m, "SUBJECT_NOTI", "Hộ chiếu", "MSG_CONTENT", "Hộ chiếu của {Fullname} hết hạn ngày {PassportNo_Exp_Date}");
            string record = Path.GetTempFileName();
            // The stub gets a port no other test listens on, is given the record file path, and
            // appends one line per call it receives.
            int port = FreePort();
            Process stub = Process.Start(new ProcessStartInfo("python3", "\"" + StubScript() + "\" " + port + " \"" + record + "\"") { UseShellExecute = false });
            try
            {
                // The script needs time to start, so this waits until the port accepts connections
                // before the service calls it.
                WaitListening(port);
                Db.SetSystemVariable("Zalo_Oa_Url", "http://127.0.0.1:" + port);
                new Service().TimeCalculate.Send_Notification("EXP_PASSPORT");
                string[] calls = File.ReadAllLines(record);
                // Three calls, all for zu51: the text message, the upload of the rendered report,
                // and the file message that reuses the upload's token. NT52 gets none.
                Assert.Equal(3, calls.Length);
                Assert.Contains("\"user_id\": \"zu51\"", calls[0]);
                Assert.Contains("\"text\": \"Hộ chiếu của Hoàng Văn Giang hết hạn ngày " + today.AddDays(5).ToString("dd/MM/yyyy") + "\"", calls[0]);
                Assert.Contains("Hộ chiếu sắp hết hạn", calls[1]);
                Assert.Contains("NT51", calls[1]);
                // The 10 characters skipped are the quoted key plus colon, space and opening
                // quote; the next 32 characters are the token.
                string token = calls[1].Substring(calls[1].IndexOf("\"token\": \"") + 10, 32);
                Assert.Contains("\"user_id\": \"zu51\"", calls[2]);
                Assert.Contains("\"token\": \"" + token + "\"", calls[2]);
                // Each log line holds MANV, STATUS_ZALO and RESULT; NT51 logs status 2 with
                // success, and NT52 logs 0 with the invalid user_id failure.
                Assert.Equal("NT51 2 _0901000051: Success_Hộ chiếu|NT52 0 _Zalo failure: 0901000052: user_id is invalid_Hộ chiếu",
                    Log("MANV || ' ' || STATUS_ZALO || ' ' || RESULT"));
            }
            finally
            {
                // The stub process is killed and awaited even when an assert fails, so it stops
                // holding the port and the record file can be deleted.
                stub.Kill();
                stub.WaitForExit();
                File.Delete(record);
            }
        }

        /// <summary>
        /// Writes an NT employee with defaults for ID, code, email (lower-case code at localhost),
        /// join date, filter code and contract type. The pairs in columnValues go after the
        /// defaults, so per the rule in Insert they override them; for example, "EMAIL", "" empties
        /// the address.
        /// </summary>
        private static void Employee(string id, string name, params object[] columnValues)
        {
            Insert("HR_EMPLOYEE", new object[] { "EMPLOYEE_ID", id, "EMPLOYEE_CODE", id, "FULLNAME", name, "EMAIL", id.ToLower() + "@localhost",
                "JOIN_DATE", new DateTime(2020, 1, 1), "EMPLOYEE_FILTER_CODE", "NT", "CONTRACT_TYPE_CODE", "XDTH" }.Concat(columnValues).ToArray());
        }

        // Later pairs of the same column win.
        private static void Insert(string table, params object[] columnValues)
        {
            // Pairs are name then value, so an odd count throws when value i + 1 is read.
            Dictionary<string, object> values = new Dictionary<string, object>();
            for (int i = 0; i < columnValues.Length; i += 2)
            {
                values[(string)columnValues[i]] = columnValues[i + 1];
            }
            // Table and column names go into the SQL text, and the values go in as parameters
            // named after their columns. Example: Insert("T", "A", 1, "B", 2) runs INSERT INTO T
            // (A, B) VALUES (@A, @B).
            Db.Exec("INSERT INTO " + table + " (" + string.Join(", ", values.Keys) + ") VALUES (@" + string.Join(", @", values.Keys) + ")",
                values.SelectMany(v => new object[] { v.Key, v.Value }).ToArray());
        }

        private static void Layout(int id, string text)
        {
            // The layout text is stored as UTF-8 bytes under a .repx file name, and the config
            // rows point at it through IMG_INFO.
            Insert("TBL_COMMON_FILE", "ID", id, "FILE_NAME", "layout.repx", "FILE_DATA", Encoding.UTF8.GetBytes(text));
        }

        private static string Log(string expression, string filter = "TRUE")
        {
            // Joins the first column of every log row with "|", ordered by MANV then ID so the
            // result is stable; both the expression and the filter are pasted into the SQL.
            return string.Join("|", Db.Table("SELECT " + expression + " FROM HR_NOTIFICATIONS_LOG WHERE " + filter + " ORDER BY MANV, ID")
                .Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        private static MimeMessage Mime(SmtpSink.Message message)
        {
            // Parses the DATA text the sink recorded back into a MIME message, so the tests can
            // read the HTML body, the headers and the parts.
            return MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(message.Data)));
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system choose a free port; the listener is stopped at once
            // so the stub can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void WaitListening(int port)
        {
            // Up to 50 tries 100 ms apart, about five seconds; after that it returns silently and
            // the test goes on to fail at the calls.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static string StubScript()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs from the test output folder to the first ancestor holding the stub script; if
            // none has it, Parent eventually becomes null and the loop throws.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "ZaloOa", "zalo_oa_stub.py")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs", "ZaloOa", "zalo_oa_stub.py");
        }
    }
}
