/*
 * Integration tests run the leave, permission and business-trip jobs through Service.RunScheduled
 * by job name and then inspect the database. Apply seeds one leave application as a row per day,
 * and Count and Db.Scalar read results back. STRING_AGG folds many rows into one string, so a
 * single assertion checks every row and its order. Each test calls Clean before seeding and again
 * in finally, and the trigger and most changed system variables are undone there too. The
 * permission test fixes the day of the month with Db.UseFakeTimeDay to show the job acts only on
 * the 1st.
 */
using System;
using System.Data;
using Xunit;

namespace HrmTimeService.Tests
{
    public class LeaveAutomationTests
    {
        private static void Clean()
        {
            Db.Exec("DELETE FROM HR_EMPLOYEE_LEAVE WHERE EMPLOYEE_ID LIKE 'LV_%'");
            Db.Exec("DELETE FROM HR_EMPLOYEE_LEAVE_PLAN_DETAIL WHERE EMPLOYEE_ID LIKE 'LV_%'");
            Db.Exec("DELETE FROM HR_EMPLOYEE_PERMISSION_APPROVAL WHERE EMPLOYEE_ID LIKE 'LV_%'");
            Db.Exec("DELETE FROM HR_EMPLOYEE_TRAVEL_BUSSINESS_DETAIL WHERE EMPLOYEE_ID LIKE 'LV_%'");
            Db.Exec("DELETE FROM HR_TIME_WORK WHERE EMPLOYEE_ID LIKE 'LV_%'");
            Db.Exec("DELETE FROM HR_EMPLOYEE WHERE EMPLOYEE_ID LIKE 'LV_%'");
        }

        // One leave application: a row per day (morning) from CURRENT_DATE + from to CURRENT_DATE + to, applied `applied` days ago.
        private static void Apply(string employeeId, int from, int to, int applied)
        {
            // GENERATE_SERIES makes one row per day. For example, Apply("LV_A1", 1, 3, 5) gives
            // three WAIT rows with FDATE today+1, +2 and +3; each row carries the whole span
            // today+1..today+3 in DAY_START/DAY_END and an NGAY_APPLY five days back. No
            // HR_EMPLOYEE row is created.
            Db.Exec("INSERT INTO HR_EMPLOYEE_LEAVE (EMPLOYEE_ID, FDATE, LOT_HR_STATUS, DAY_START, DAY_END, NGAY_APPLY, LEAVE_STATUS)" +
                " SELECT @e, D, 'LOT1', CURRENT_DATE + @f, CURRENT_DATE + @t, CURRENT_DATE - @a, 'WAIT'" +
                " FROM GENERATE_SERIES(CURRENT_DATE + @f, CURRENT_DATE + @t, INTERVAL '1 day') D", "e", employeeId, "f", from, "t", to, "a", applied);
        }

        private static long Count(string where, params object[] nameValues)
        {
            // The where argument is the table name plus its filter, placed after FROM. Values are
            // bound through nameValues, and the bigint from COUNT is converted to long.
            return Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM " + where, nameValues));
        }

        [Fact]
        public void Leave_about_approves_the_applications_covering_today_plus_N_days()
        {
            Clean();
            try
            {
                // With N = 2, the applications covering today+2 are approved. LV_A1 (days 1..3)
                // and LV_A2 (day 2) give 3 + 1 = 4 APPROVED rows. LV_A3 (days 3..4) and LV_A4
                // (days 0..1) miss that day and keep 2 + 2 = 4 WAIT rows, regardless of when they
                // were applied.
                Db.SetSystemVariable("NUMBER_DAY_APPROVED_LEAVE_ABOUT", "2");
                Db.Exec("INSERT INTO HR_EMPLOYEE (EMPLOYEE_ID, SHIFT_ID) VALUES ('LV_A1', 'HC')");
                Apply("LV_A1", 1, 3, 5);
                Apply("LV_A2", 2, 2, 5);
                Apply("LV_A3", 3, 4, 0);
                Apply("LV_A4", 0, 1, 0);
                DataTable log = new Service().RunScheduled("AUTO_APPROVED_LEAVE_ABOUT");
                Assert.Equal("AUTO_APPROVED_LEAVE thành công", log.Rows[0]["RESULT1"]);
                Assert.Equal(4, Count("HR_EMPLOYEE_LEAVE WHERE EMPLOYEE_ID IN ('LV_A1', 'LV_A2') AND LEAVE_STATUS = 'APPROVED'"));
                Assert.Equal(4, Count("HR_EMPLOYEE_LEAVE WHERE EMPLOYEE_ID IN ('LV_A3', 'LV_A4') AND LEAVE_STATUS = 'WAIT'"));
                // LV_A1 ends with a single HR_TIME_WORK row, for today+2, not one row per approved
                // day of its three-day application.
                Assert.Equal("2", Db.Scalar("SELECT STRING_AGG(CAST(WORK_DATE - CURRENT_DATE AS TEXT), ',') FROM HR_TIME_WORK WHERE EMPLOYEE_ID = 'LV_A1'"));
            }
            finally
            {
                Db.SetSystemVariable("NUMBER_DAY_APPROVED_LEAVE_ABOUT", "1");
                Clean();
            }
        }

        [Fact]
        public void Leave_about_dx_approves_the_applications_last_applied_within_N_days()
        {
            Clean();
            try
            {
                // With N = 3, an application is approved when its latest NGAY_APPLY is within 3
                // days, with the boundary included. LV_D1 (1 day back) and LV_D2 (latest row at 3
                // days back) give 2 + 2 = 4 APPROVED rows, while LV_D3 (4 days back) keeps its 2
                // WAIT rows.
                Db.SetSystemVariable("NUMBER_DAY_APPROVED_LEAVE_ABOUT_DX", "3");
                Db.Exec("INSERT INTO HR_EMPLOYEE (EMPLOYEE_ID, SHIFT_ID) VALUES ('LV_D1', 'HC')");
                Apply("LV_D1", 5, 6, 1);
                Apply("LV_D2", 10, 11, 10);
                // Only the today+11 row moves to 3 days ago. The today+10 row stays at 10 days
                // back yet is approved along with it, so the whole application follows its most
                // recent apply date.
                Db.Exec("UPDATE HR_EMPLOYEE_LEAVE SET NGAY_APPLY = CURRENT_DATE - 3 WHERE EMPLOYEE_ID = 'LV_D2' AND FDATE = CURRENT_DATE + 11");
                Apply("LV_D3", 5, 6, 4);
                DataTable log = new Service().RunScheduled("AUTO_APPROVED_LEAVE_ABOUT_DX");
                Assert.Equal("AUTO_APPROVED_LEAVE thành công", log.Rows[0]["RESULT1"]);
                Assert.Equal(4, Count("HR_EMPLOYEE_LEAVE WHERE EMPLOYEE_ID IN ('LV_D1', 'LV_D2') AND LEAVE_STATUS = 'APPROVED'"));
                Assert.Equal(2, Count("HR_EMPLOYEE_LEAVE WHERE EMPLOYEE_ID = 'LV_D3' AND LEAVE_STATUS = 'WAIT'"));
                Assert.Equal("5,6,10,11", Db.Scalar("SELECT STRING_AGG(CAST(WORK_DATE - CURRENT_DATE AS TEXT), ',' ORDER BY WORK_DATE) FROM HR_TIME_WORK WHERE EMPLOYEE_ID = 'LV_D1'"));
            }
            finally
            {
                Clean();
            }
        }

        [Fact]
        public void Leave_about_rolls_back_every_row_when_one_update_fails()
        {
            Clean();
            try
            {
                Apply("LV_R1", 0, 2, 0);
                Apply("LV_R2", 1, 1, 0);
                // The trigger fails updates of LV_R2 rows only. LV_FAIL appearing in RESULT1 shows
                // the job reached LV_R2, and LV_R1's rows staying WAIT shows that none of the
                // run's updates were kept.
                Db.Exec("CREATE OR REPLACE FUNCTION LV_FAIL() RETURNS TRIGGER AS $$ BEGIN RAISE EXCEPTION 'LV_FAIL'; END $$ LANGUAGE plpgsql;" +
                    " CREATE TRIGGER LV_FAIL BEFORE UPDATE ON HR_EMPLOYEE_LEAVE FOR EACH ROW WHEN (NEW.EMPLOYEE_ID = 'LV_R2') EXECUTE FUNCTION LV_FAIL()");
                DataTable log = new Service().RunScheduled("AUTO_APPROVED_LEAVE_ABOUT");
                Assert.Contains("LV_FAIL", log.Rows[0]["RESULT1"].ToString());
                Assert.Equal(0, Count("HR_EMPLOYEE_LEAVE WHERE EMPLOYEE_ID LIKE 'LV_R%' AND LEAVE_STATUS <> 'WAIT'"));
            }
            finally
            {
                // The trigger lives in the database, so it is dropped even when an assertion
                // fails.
                Db.Exec("DROP TRIGGER IF EXISTS LV_FAIL ON HR_EMPLOYEE_LEAVE; DROP FUNCTION IF EXISTS LV_FAIL()");
                Clean();
            }
        }

        [Fact]
        public void Employee_leave_turns_todays_plan_details_into_half_day_rows_once()
        {
            Clean();
            try
            {
                Db.SetSystemVariable("WORK_ON_DAYS_IN_WEEK", "PS;PC");
                // Expected outcomes for today's details: LV_P1 (NOON 0, OVER_TIME 1) gets both
                // LOT1 and LOT2 half days, LV_P2 (NOON 1) only LOT1, and LV_P3 (NOON 2) only LOT2.
                // LV_P4 (NOON 0, OVER_TIME 0) and LV_P5 (NOON 1, OVER_TIME 1) get nothing, and
                // neither does LV_P6, whose detail is for tomorrow.
                Db.Exec("INSERT INTO HR_EMPLOYEE_LEAVE_PLAN_DETAIL (NVIEC_PLAN_ID, EMPLOYEE_ID, FDATE, NOON, OVER_TIME) VALUES" +
                    " (71, 'LV_P1', CURRENT_DATE, 0, 1), (71, 'LV_P2', CURRENT_DATE, 1, 0), (72, 'LV_P3', CURRENT_DATE, 2, 0)," +
                    " (72, 'LV_P4', CURRENT_DATE, 0, 0), (72, 'LV_P5', CURRENT_DATE, 1, 1), (73, 'LV_P6', CURRENT_DATE + 1, 1, 0)");
                // An ordinary leave (no FR_KEY) on the afternoon of LV_P3's plan detail does not stop the plan rows.
                Db.Exec("INSERT INTO HR_EMPLOYEE_LEAVE (EMPLOYEE_ID, FDATE, LOT_HR_STATUS) VALUES ('LV_P3', CURRENT_DATE, 'LOT2')");
                // The ordinary LV_P3 row has no type, day count or FR_KEY, so its concatenation is
                // NULL and STRING_AGG skips it. The string therefore lists only the rows the job
                // wrote, each 0.50 day with the plan ID as FR_KEY.
                string expected = "LV_P1 LOT1 PS 0.50 71 APPROVED|LV_P1 LOT2 PC 0.50 71 APPROVED|LV_P2 LOT1 PS 0.50 71 APPROVED|LV_P3 LOT2 PC 0.50 72 APPROVED";
                // A second run with the same expected string checks that re-running adds no
                // duplicate half-day rows.
                for (int run = 0; run < 2; run++)
                {
                    DataTable log = new Service().RunScheduled("AUTO_APPROVED_HR_EMPLOYEE_LEAVE");
                    Assert.Equal("AUTO_APPROVED_HR_EMPLOYEE thành công", log.Rows[0]["RESULT1"]);
                    Assert.Equal(expected, Db.Scalar("SELECT STRING_AGG(L.EMPLOYEE_ID || ' ' || LOT_HR_STATUS || ' ' || LEAVE_TYPE_CODE || ' ' || NUMBER_OF_DAY" +
                        " || ' ' || FR_KEY || ' ' || LEAVE_STATUS, '|' ORDER BY L.EMPLOYEE_ID, LOT_HR_STATUS) FROM HR_EMPLOYEE_LEAVE L WHERE L.EMPLOYEE_ID LIKE 'LV_P%' AND FDATE = CURRENT_DATE"));
                }
                Assert.Equal("LV_P1 LV_P2 LV_P3", Db.Scalar("SELECT STRING_AGG(EMPLOYEE_ID, ' ' ORDER BY EMPLOYEE_ID) FROM HR_EMPLOYEE_LEAVE_PLAN_DETAIL WHERE EMPLOYEE_ID LIKE 'LV_P%' AND STATUS = 'APPROVED'"));
                Assert.Equal(0, Count("HR_EMPLOYEE_LEAVE WHERE EMPLOYEE_ID IN ('LV_P4', 'LV_P5', 'LV_P6')"));
            }
            finally
            {
                Db.SetSystemVariable("WORK_ON_DAYS_IN_WEEK", "P;P");
                Clean();
            }
        }

        // Pending TK permissions on the 2nd and 10th of last month, the 1st of this month and the 1st and last day of last month.
        private static void Permissions()
        {
            Db.Exec("INSERT INTO HR_EMPLOYEE_PERMISSION_APPROVAL (EMPLOYEE_ID, DAY_START, TYPE_PERMISSION, STATUS_ID) VALUES" +
                " ('LV_M1', CURRENT_DATE - INTERVAL '1 month' + INTERVAL '1 day 8 hours', 'TK', 'PENDING')," +
                " ('LV_M1', CURRENT_DATE + INTERVAL '17 hours', 'TK', 'PENDING')," +
                " ('LV_M2', CURRENT_DATE - INTERVAL '1 month' + INTERVAL '9 days', 'TK', 'PENDING')," +
                " ('LV_M1', CURRENT_DATE - INTERVAL '1 month' + INTERVAL '8 hours', 'TK', NULL)," +
                " ('LV_M2', CURRENT_DATE - INTERVAL '1 day' + INTERVAL '8 hours', 'TK', 'PENDING')," +
                " ('LV_M3', CURRENT_DATE - INTERVAL '1 month' + INTERVAL '9 days', 'OT', 'PENDING')");
        }

        [Fact]
        public void Permission_approves_last_months_pending_permissions_on_the_first_only()
        {
            using (Db.UseFakeTimeDay(1))
            {
                Clean();
                try
                {
                    Permissions();
                    DataTable log = new Service().RunScheduled("AUTO_APPROVED_HR_PERMISSION");
                    Assert.Equal("AUTO_APPROVED_HR_PERMISSION thành công", log.Rows[0]["RESULT1"]);
                    // In ID order: the TK row on the 2nd of last month is approved, and today's
                    // row stays PENDING. The 10th is approved, and the NULL-status row on the 1st
                    // of last month is approved like a pending one. The row on the last day of
                    // last month is approved, and the OT row stays PENDING.
                    Assert.Equal("LV_M1 APPROVED|LV_M1 PENDING|LV_M2 APPROVED|LV_M1 APPROVED|LV_M2 APPROVED|LV_M3 PENDING",
                        Db.Scalar("SELECT STRING_AGG(EMPLOYEE_ID || ' ' || STATUS_ID, '|' ORDER BY ID) FROM HR_EMPLOYEE_PERMISSION_APPROVAL WHERE EMPLOYEE_ID LIKE 'LV_%'"));
                }
                finally
                {
                    Clean();
                }
            }
            using (Db.UseFakeTimeDay(2))
            {
                Clean();
                try
                {
                    Permissions();
                    DataTable log = new Service().RunScheduled("AUTO_APPROVED_HR_PERMISSION");
                    Assert.Equal("AUTO_APPROVED_HR_PERMISSION thành công", log.Rows[0]["RESULT1"]);
                    // On the 2nd the same rows stay untouched, although the log still reports
                    // success.
                    Assert.Equal(0, Count("HR_EMPLOYEE_PERMISSION_APPROVAL WHERE EMPLOYEE_ID LIKE 'LV_%' AND STATUS_ID = 'APPROVED'"));
                }
                finally
                {
                    Clean();
                }
            }
        }

        [Fact]
        public void End_travel_closes_the_open_trips_ending_today()
        {
            Clean();
            try
            {
                // LV_T1 ends later today and is still open, LV_T2 ends tomorrow, and LV_T3 ended
                // one second before today began. LV_T4 is already closed with an old END_DATE.
                Db.Exec("INSERT INTO HR_EMPLOYEE_TRAVEL_BUSSINESS_DETAIL (EMPLOYEE_ID, DAY_START, DAY_END, IS_END, END_DATE) VALUES" +
                    " ('LV_T1', CURRENT_DATE - 3, CURRENT_DATE + INTERVAL '17 hours', 0, NULL), ('LV_T2', CURRENT_DATE - 3, CURRENT_DATE + 1, 0, NULL)," +
                    " ('LV_T3', CURRENT_DATE - 3, CURRENT_DATE - INTERVAL '1 second', 0, NULL), ('LV_T4', CURRENT_DATE - 3, CURRENT_DATE, 1, '2020-01-01')");
                DataTable log = new Service().RunScheduled("AUTO_END_HR_TRAVEL_BUSSINESS_TIMEKEEPING");
                Assert.Equal("AUTO_END_TRAVEL_BUSSINESS thành công", log.Rows[0]["RESULT1"]);
                // Only LV_T1 is closed and given an END_DATE of today or later. IS TRUE turns the
                // NULL comparison of the still-open trips into false, so those trips stay in the
                // aggregate. LV_T4's old END_DATE is left unchanged and also prints false.
                Assert.Equal("LV_T1 1 true|LV_T2 0 false|LV_T3 0 false|LV_T4 1 false", Db.Scalar("SELECT STRING_AGG(EMPLOYEE_ID || ' ' || IS_END || ' ' || (END_DATE >= CURRENT_DATE IS TRUE), '|' ORDER BY EMPLOYEE_ID)" +
                    " FROM HR_EMPLOYEE_TRAVEL_BUSSINESS_DETAIL WHERE EMPLOYEE_ID LIKE 'LV_%'"));
            }
            finally
            {
                Clean();
            }
        }
    }
}
