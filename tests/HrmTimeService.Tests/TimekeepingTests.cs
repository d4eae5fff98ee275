using System;
using System.Data;
using GARRERIA.HRMBusiness.TimeKeeping;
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

        private static void Clean()
        {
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
