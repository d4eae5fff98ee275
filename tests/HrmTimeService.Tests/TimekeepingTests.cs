using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using GARRERIA.HRMBusiness.TimeKeeping;
using TimeDevice;
using Xunit;

namespace HrmTimeService.Tests
{
    public class TimekeepingTests
    {
        private static readonly DateTime RuleDay = new DateTime(2020, 1, 15);

        private static void Employees(string shift, params string[] idOrgs)
        {
            Db.Exec("DELETE FROM HR_EMPLOYEE WHERE EMPLOYEE_ID LIKE 'TK%'");
            for (int i = 0; i < idOrgs.Length; i += 2)
            {
                Db.Exec("INSERT INTO HR_EMPLOYEE (EMPLOYEE_ID, FULLNAME, EMAIL, SHIFT_ID, PR_ORG_ID) VALUES (@id, @id, lower(@id) || '@localhost', @shift, @org)",
                    "id", idOrgs[i], "org", idOrgs[i + 1], "shift", shift);
            }
        }

        private static void Punches(DateTime day, params string[] idTimes)
        {
            for (int i = 0; i < idTimes.Length; i += 2)
            {
                Db.Exec("INSERT INTO HR_TIME_LOG (EMPLOYEE_ID, TIME_LOG) VALUES (@id, @t)", "id", idTimes[i], "t", day + TimeSpan.Parse(idTimes[i + 1]));
            }
        }

        // Two time clocks (9101 PL, 9102 attendance) whose files hold today's punches of TK1 (late) and TK2 (early, one punch on both);
        // TKM is their manager, without punches.
        private static DateTime Devices(string folder)
        {
            DateTime today = Db.Now().Date;
            Employees("HC", "TKM", "O1", "TK1", "O1", "TK2", "O1");
            Db.Exec("UPDATE HR_EMPLOYEE SET MANAGER_ID = 'TKM' WHERE EMPLOYEE_ID IN ('TK1', 'TK2')");
            Db.Exec("INSERT INTO DM_TIME_DEVICE (SERIESID, SERIAL_NUMBER, MODEL, IPADDRESS) VALUES (9101, 'SN1', 'PL', '10.9.9.1'), (9102, 'SN2', '', '10.9.9.2')");
            Directory.CreateDirectory(folder);
            TimeDeviceSdk.Folder = folder;
            string d = today.ToString("yyyy-MM-dd "), y = today.AddDays(-1).ToString("yyyy-MM-dd ");
            File.WriteAllText(Path.Combine(folder, "10.9.9.1.txt"), "TK1," + d + "08:10:00\nTK2," + d + "07:55:00\nTK1," + y + "09:00:00\n");
            File.WriteAllText(Path.Combine(folder, "10.9.9.2.txt"), "TK1," + d + "17:30:00\nTK2," + d + "16:30:00\nTK2," + d + "07:55:00\n");
            return today;
        }

        private static void Assert_Sheets(DateTime today, int lateMinutes = 10)
        {
            DataRow late = Sheet("TK1", today);
            Assert.Equal(today.AddHours(8).AddMinutes(10), late["TIME_IN"]);
            Assert.Equal(today.AddHours(17).AddMinutes(30), late["TIME_OUT"]);
            Assert.Equal(lateMinutes, late["LATE_MINUTES"]);
            Assert.Equal(8.83m, late["WORK_HOURS"]);
            DataRow early = Sheet("TK2", today);
            Assert.Equal(today.AddHours(7).AddMinutes(55), early["TIME_IN"]);
            Assert.Equal(30, early["EARLY_MINUTES"]);
            Assert.Equal(8.5m, early["WORK_HOURS"]);
            Assert.Equal(1, Sheet("TKM", today)["IS_ABSENT"]);
        }

        private static string Body(SmtpSink.Message message)
        {
            string data = message.Data.Replace("\r\n", "\n");
            string body = data.Substring(data.IndexOf("\n\n") + 2);
            return data.Contains("Content-Transfer-Encoding: base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\n", ""))) : body;
        }

        private static void Clean()
        {
            TimeDeviceSdk.Folder = System.Configuration.ConfigurationManager.AppSettings["TimeDeviceFolder"];
            Db.Exec("DELETE FROM DM_TIME_DEVICE WHERE SERIESID BETWEEN 9100 AND 9199");
            Db.Exec("DELETE FROM HR_TIME_WORK_SCRIPT WHERE SCRIPT_NAME LIKE 'TK%'");
            Db.SetSystemVariable("OPTION_DELETE_EVENT_TIME_DEVICE", "False");
            Db.SetSystemVariable("SEND_EMAIL_TIMEKEEPING_YESTERDAY", "True");
            Db.SetSystemVariable("SEND_EMAIL_TIMEKEEPING_TODAY", "False");
            Db.SetSystemVariable("TIMEKEEPING_V4", "False");
            Db.Exec("DELETE FROM HR_TIME_LOG WHERE EMPLOYEE_ID LIKE 'TK%'");
            Db.Exec("DELETE FROM HR_TIME_WORK WHERE EMPLOYEE_ID LIKE 'TK%'");
            Db.Exec("DELETE FROM HR_EMPLOYEE WHERE EMPLOYEE_ID LIKE 'TK%'");
        }

        private static DataRow Sheet(string id, DateTime day)
        {
            DataTable table = Db.Table("SELECT * FROM HR_TIME_WORK WHERE EMPLOYEE_ID = @id AND WORK_DATE = @d", "id", id, "d", day);
            return table.Rows.Count == 1 ? table.Rows[0] : null;
        }

        [Fact]
        public void Timekeeping_downloads_both_clocks_once_and_calculates_V3()
        {
            string folder = Path.Combine(Path.GetTempPath(), "hrm_devices_" + Guid.NewGuid().ToString("N"));
            try
            {
                DateTime today = Devices(folder);
                Db.SetSystemVariable("OPTION_DELETE_EVENT_TIME_DEVICE", "True");
                Db.Exec("INSERT INTO HR_TIME_WORK_SCRIPT (SCRIPT_NAME, SQL_TEXT, IS_ACTIVE) VALUES ('TK_FORGIVE', 'UPDATE HR_TIME_WORK SET LATE_MINUTES = 0" +
                    " WHERE LATE_MINUTES < 15 AND EMPLOYEE_ID LIKE ''TK%'' AND WORK_DATE BETWEEN :Day_Start AND :Day_End', 1), ('TK_OFF', 'DELETE FROM HR_TIME_WORK', 0)");
                Service service = new Service();
                service.Main.fMain.AppSettings.Settings["BPRO_MAPQUEUE"].Value = "1";
                DataTable log = service.RunScheduled("TIMEKEEPING");

                Assert.Equal(4, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM HR_TIME_LOG WHERE EMPLOYEE_ID LIKE 'TK%'")));
                Assert.Equal(9101, Db.Scalar("SELECT SERIESID FROM HR_TIME_LOG WHERE EMPLOYEE_ID = 'TK1' AND TIME_LOG = @t", "t", today.AddHours(8).AddMinutes(10)));
                Assert_Sheets(today, 0);
                Assert.Contains(log.Rows.Cast<DataRow>(), r => r["RESULT1"].ToString() == "TK_FORGIVE: Thành công; ");
                string devices = log.Rows[0]["RESULT2"].ToString();
                Assert.Contains("9101-SN1 => Kết quả: Thành công: đọc 2 dòng, thêm mới 2 dòng, đã xóa trên máy - Tổng số dòng đã tải về: 2", devices);
                Assert.Contains("9102-SN2 => Kết quả: Thành công: đọc 3 dòng, thêm mới 2 dòng, đã xóa trên máy", devices);
                Assert.Equal(new[] { "TK1," + today.AddDays(-1).ToString("yyyy-MM-dd") + " 09:00:00" }, File.ReadAllLines(Path.Combine(folder, "10.9.9.1.txt")));
                Assert.Empty(File.ReadAllLines(Path.Combine(folder, "10.9.9.2.txt")));
            }
            finally
            {
                Clean();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Calc_and_send_timecheck_mails_each_employee_the_manager_and_the_whole_sheet()
        {
            string folder = Path.Combine(Path.GetTempPath(), "hrm_devices_" + Guid.NewGuid().ToString("N"));
            try
            {
                DateTime today = Devices(folder);
                Db.SetSystemVariable("SEND_EMAIL_TIMEKEEPING_YESTERDAY", "False");
                Db.SetSystemVariable("SEND_EMAIL_TIMEKEEPING_TODAY", "True");
                using (SmtpSink smtp = new SmtpSink())
                {
                    Service service = new Service();
                    service.Main.fMain.AppSettings.Settings["BPRO_MAPQUEUE"].Value = "1";
                    DataTable log = service.RunScheduled("CALC_AND_SEND_TIMECHECK", "SEND_EMPLOYEE", true, "SEND_MANAGER", true,
                        "EMAIL", "timekeeping@localhost", "EMAIL_TO", "hr-sheet@localhost");

                    Assert_Sheets(today);
                    string mine = Body(Assert.Single(smtp.To("tk1@localhost")));
                    Assert.Contains("<td>TK1</td><td>" + today.ToString("dd/MM/yyyy") + "</td><td>HC</td><td>08:10</td><td>17:30</td><td>10</td><td>0</td><td>8.83</td><td>0</td>", mine);
                    Assert.DoesNotContain("TK2", mine);
                    Assert.Contains("<td>30</td><td>8.50</td>", Body(Assert.Single(smtp.To("tk2@localhost"))));
                    Assert.Equal(2, smtp.To("tkm@localhost").Count);
                    Assert.Contains(smtp.To("tkm@localhost"), m => Body(m).Contains("<td>TK1</td>") && Body(m).Contains("<td>TK2</td>") && !Body(m).Contains("<td>TKM</td>"));
                    SmtpSink.Message sheet = Assert.Single(smtp.To("hr-sheet@localhost"));
                    Assert.Contains("From: timekeeping@localhost", sheet.Data);
                    Assert.Contains("<td>TKM</td>", Body(sheet));
                    Assert.Contains("<td>TK2</td>", Body(sheet));
                    Assert.Contains(log.Rows.Cast<DataRow>(), r => r["RESULT4"].ToString().StartsWith("Gửi hôm nay: ") && r["RESULT4"].ToString().Contains("hr-sheet@localhost"));
                }
            }
            finally
            {
                Clean();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Timekeeping_V4_path_calculates_the_same_figures_and_sends_to_hr_admin_only()
        {
            string folder = Path.Combine(Path.GetTempPath(), "hrm_devices_" + Guid.NewGuid().ToString("N"));
            try
            {
                DateTime today = Devices(folder);
                Db.SetSystemVariable("TIMEKEEPING_V4", "True");
                Db.SetSystemVariable("SEND_EMAIL_TIMEKEEPING_TODAY", "True");
                using (SmtpSink smtp = new SmtpSink())
                {
                    Service service = new Service();
                    service.Main.fMain.AppSettings.Settings["BPRO_MAPQUEUE"].Value = "1";
                    DataTable log = service.RunScheduled("CALC_AND_SEND_TIMECHECK", "SEND_HR_ADMIN", true, "EMAIL_TO", "hr-sheet@localhost");

                    Assert_Sheets(today);
                    Assert.Contains(log.Rows.Cast<DataRow>(), r => r["RESULT1"].ToString().Contains("Đã tính công ngày " + today.ToString("dd/MM/yyyy")));
                    Assert.Equal(2, smtp.To("hr-sheet@localhost").Count);
                    Assert.Contains(smtp.To("hr-sheet@localhost"), m => Body(m).Contains("<td>TK1</td><td>" + today.ToString("dd/MM/yyyy") + "</td><td>HC</td><td>08:10</td>"));
                    Assert.Empty(smtp.To("tk1@localhost"));
                    Assert.Equal(3, File.ReadAllLines(Path.Combine(folder, "10.9.9.2.txt")).Length);
                }
            }
            finally
            {
                Clean();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Unreachable_time_clock_logs_the_failure_and_mails_an_alert()
        {
            string folder = Path.Combine(Path.GetTempPath(), "hrm_devices_" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(folder);
                TimeDeviceSdk.Folder = folder;
                Db.Exec("INSERT INTO DM_TIME_DEVICE (SERIESID, SERIAL_NUMBER, MODEL, IPADDRESS) VALUES (9103, 'SN3', 'PL', '10.9.9.3'), (9104, 'SN4', '', '10.9.9.4')");
                using (SmtpSink smtp = new SmtpSink())
                {
                    DataTable log = new Service().RunScheduled("TIMEKEEPING");

                    string devices = log.Rows[0]["RESULT2"].ToString();
                    Assert.Contains("9103-SN3 => Kết quả: Lỗi: Không kết nối được thiết bị 10.9.9.3:4370 Đã gửi email cảnh báo", devices);
                    Assert.Contains("9104-SN4 => Kết quả: Lỗi: Không kết nối được thiết bị 10.9.9.4:4370 Đã gửi email cảnh báo", devices);
                    Assert.Equal(2, smtp.To("hr-admin@localhost").Count);
                    Assert.Contains("10.9.9.3", Body(smtp.To("hr-admin@localhost")[0]));
                }
            }
            finally
            {
                Clean();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Day_sheet_rule_late_early_absent_single_punch_and_organisations()
        {
            try
            {
                Employees("HC", "TK1", "O1", "TK2", "O1", "TK3", "O1", "TK4", "O2", "TK6", "O2");
                Db.Exec("UPDATE HR_EMPLOYEE SET EMPLOYEE_STATUS = 'NVIEC' WHERE EMPLOYEE_ID = 'TK4'");
                Db.Exec("INSERT INTO HR_EMPLOYEE (EMPLOYEE_ID, SHIFT_ID, PR_ORG_ID) VALUES ('TK5', 'HC', 'O2')");
                Punches(RuleDay, "TK1", "08:10", "TK1", "12:00", "TK1", "17:30", "TK2", "07:55", "TK2", "16:30", "TK3", "09:00", "TK4", "08:00", "TK6", "09:00",
                    "TK5", "08:00", "TK5", "17:00");
                Service service = new Service();
                string result = "";
                service.Main.UserInfo.ListOrganizationID = "O1";
                Hr_Time_Work_V4.ServiceCalculateTimeWork(service.Main, RuleDay, "ALL", "", ref result, "", "");
                Assert.Null(Sheet("TK5", RuleDay));
                service.Main.UserInfo.ListOrganizationID = "-1";
                Db.Exec("INSERT INTO HR_TIME_LOG (EMPLOYEE_ID, TIME_LOG) VALUES ('TK2', @t)", "t", RuleDay.AddHours(16).AddMinutes(39).AddSeconds(30));
                Db.Exec("DELETE FROM HR_TIME_LOG WHERE EMPLOYEE_ID = 'TK3'");
                Hr_Time_Work_V4.ServiceCalculateTimeWork(service.Main, RuleDay, "ALL", "", ref result, "", "");
                Hr_Time_Work_V4.ServiceCalculateTimeWork(service.Main, RuleDay, "ALL", "", ref result, "", "");

                Assert.Equal(5, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM HR_TIME_WORK WHERE EMPLOYEE_ID LIKE 'TK%'")));
                DataRow late = Sheet("TK1", RuleDay);
                Assert.Equal(RuleDay.AddHours(8).AddMinutes(10), late["TIME_IN"]);
                Assert.Equal(RuleDay.AddHours(17).AddMinutes(30), late["TIME_OUT"]);
                Assert.Equal(10, late["LATE_MINUTES"]);
                Assert.Equal(0, late["EARLY_MINUTES"]);
                Assert.Equal(8.83m, late["WORK_HOURS"]);
                DataRow early = Sheet("TK2", RuleDay);
                Assert.Equal(0, early["LATE_MINUTES"]);
                Assert.Equal(20, early["EARLY_MINUTES"]);
                Assert.Equal(8.66m, early["WORK_HOURS"]);
                DataRow absent = Sheet("TK3", RuleDay);
                Assert.Equal(1, absent["IS_ABSENT"]);
                Assert.Equal(DBNull.Value, absent["TIME_IN"]);
                Assert.Equal(0m, absent["WORK_HOURS"]);
                Assert.Null(Sheet("TK4", RuleDay));
                DataRow single = Sheet("TK6", RuleDay);
                Assert.Equal(single["TIME_IN"], single["TIME_OUT"]);
                Assert.Equal(60, single["LATE_MINUTES"]);
                Assert.Equal(480, single["EARLY_MINUTES"]);
                Assert.Equal(0m, single["WORK_HOURS"]);
                Assert.Equal(0, single["IS_ABSENT"]);
                Assert.Equal(0, Sheet("TK5", RuleDay)["IS_ABSENT"]);
            }
            finally
            {
                Clean();
            }
        }
    }
}
