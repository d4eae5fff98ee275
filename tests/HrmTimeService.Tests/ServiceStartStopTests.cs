/*
 * Tests the service lifecycle and its schedule through the Service wrapper. OnStart and OnStop
 * each write a row to HR_CALCULATE_TIMER_LOG and mail a notice, and a failed mail is logged
 * without stopping the start. Time clocks are selected for syncing by SYC_TYPE, and a schedule row
 * runs only at its minute, on its listed days, and while active. Each log check first reads the
 * highest existing log ID, so only rows written after that point count. The last test covers the
 * list helpers that the schedule and the notification filter rely on.
 */
using System;
using System.Data;
using System.Reflection;
using GARRERIA.Base.Utilities;
using GARRERIA.HrmTimeCalculate;
using Xunit;
using GlobalFunctions = Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions;

namespace HrmTimeService.Tests
{
    public class ServiceStartStopTests
    {
        [Fact]
        public void OnStart_and_OnStop_log_a_row_and_mail_the_notice()
        {
            using (SmtpSink smtp = new SmtpSink())
            {
                Service service = new Service();
                // COALESCE turns an empty log table into 0, so the query WHERE ID > lastId still
                // returns every new row.
                int lastId = Convert.ToInt32(Db.Scalar("SELECT COALESCE(MAX(ID), 0) FROM HR_CALCULATE_TIMER_LOG"));
                service.Start();
                // Invoke calls the private OnStop directly and rethrows its exception, so a
                // failure surfaces here.
                service.Invoke("OnStop");
                DataTable log = Db.Table("SELECT * FROM HR_CALCULATE_TIMER_LOG WHERE ID > @id ORDER BY ID", "id", lastId);
                Assert.Equal(2, log.Rows.Count);
                Assert.Equal("Start", log.Rows[0]["RESULT1"]);
                Assert.Equal("Stop", log.Rows[1]["RESULT1"]);
                Assert.Equal("Thành công", log.Rows[0]["RESULT4"]);
                Assert.Equal(Environment.MachineName, log.Rows[0]["MACHINE_NAME"]);
                // One notice each for Start and Stop goes to hr-admin@localhost.
                Assert.Equal(2, smtp.To("hr-admin@localhost").Count);
                Assert.Contains("Start", smtp.To("hr-admin@localhost")[0].Data);
            }
        }

        [Fact]
        public void OnStart_without_smtp_server_logs_the_failure_and_keeps_running()
        {
            Service service = new Service();
            int lastId = Convert.ToInt32(Db.Scalar("SELECT COALESCE(MAX(ID), 0) FROM HR_CALCULATE_TIMER_LOG"));
            // No SmtpSink runs in this test, so the notice mail cannot be delivered; the test
            // expects Start to return normally and RESULT4 to carry the error text instead of the
            // success text.
            service.Start();
            DataTable log = Db.Table("SELECT * FROM HR_CALCULATE_TIMER_LOG WHERE ID > @id ORDER BY ID", "id", lastId);
            Assert.Equal("Start", log.Rows[0]["RESULT1"]);
            Assert.NotEqual("Thành công", log.Rows[0]["RESULT4"]);
            Assert.NotEmpty(log.Rows[0]["RESULT4"].ToString());
        }

        [Fact]
        public void Sync_mcc_lists_the_input_new_and_sync_auto_time_clocks()
        {
            Db.Exec("DELETE FROM DM_TIME_DEVICE");
            // Three devices: INPUT_NEW, a lower-case sync_auto, and an empty type. The test
            // expects only the first two in the sync list.
            Db.Exec("INSERT INTO DM_TIME_DEVICE (SERIESID, SERIAL_NUMBER, IPADDRESS, SYC_TYPE) VALUES " +
                "(1, 'SN-NEW', '10.0.0.1', 'INPUT_NEW'), (2, 'SN-AUTO', '10.0.0.2', 'sync_auto'), (3, 'SN-NONE', '10.0.0.3', '')");
            try
            {
                Service service = new Service();
                service.Start();
                DataTable log = service.RunScheduled("SYNC_MCC");
                Assert.Equal(1, log.Rows.Count);
                string devices = log.Rows[0]["RESULT2"].ToString();
                Assert.Contains("SN-NEW - ID: 1", devices);
                Assert.Contains("SN-AUTO - ID: 2", devices);
                Assert.DoesNotContain("SN-NONE", devices);
            }
            finally
            {
                Db.Exec("DELETE FROM DM_TIME_DEVICE");
            }
        }

        [Fact]
        public void A_schedule_row_runs_only_at_its_minute_and_on_its_days()
        {
            Db.Exec("DELETE FROM DM_TIME_DEVICE");
            Service service = new Service();
            service.Start();
            string today = Db.Now().DayOfWeek.ToString();
            string tomorrow = Db.Now().AddDays(1).DayOfWeek.ToString();
            // Day names come from DayOfWeek, such as "Monday", and are read from the database
            // server's clock. A list containing today runs once and writes one log row, even with
            // the menu ID in lower case.
            Assert.Equal(1, service.RunScheduled("sync_mcc", "REPORT_DAY", tomorrow + ";" + today).Rows.Count);
            Assert.Equal(0, service.RunScheduled("SYNC_MCC", "REPORT_DAY", tomorrow).Rows.Count);
            // A row dated one minute back is not due at the current minute, so nothing runs.
            Assert.Equal(0, service.RunScheduled("SYNC_MCC", "REPORT_TIME", Db.Now().AddMinutes(-1)).Rows.Count);
            Assert.Equal(0, service.RunScheduled("SYNC_MCC", "IS_ACTIVE", 0).Rows.Count);

            // A tick while the previous calculation still runs skips it and leaves that calculation marked as running.
            FieldInfo isCalculating = typeof(TimeCalculate).GetField("isCalculating", BindingFlags.NonPublic | BindingFlags.Instance);
            // isCalculating is set through reflection to mimic a calculation still in progress;
            // OnCalculateElapsed gets null sender and arguments, as the test does not need them.
            isCalculating.SetValue(service.TimeCalculate, true);
            service.Invoke("OnCalculateElapsed", null, null);
            Assert.True((bool)service.Field("isCalculating"));
        }

        [Fact]
        public void List_rules_of_the_schedule_and_the_notification_filter()
        {
            // Matching ignores case and the spaces after commas, but compares whole items, so
            // "Mon" does not match "Monday".
            Assert.True(GlobalFunctions.InList("Monday", "Sunday, monday"));
            Assert.False(GlobalFunctions.InList("Mon", "Monday,Tuesday"));
            // Items are trimmed, wrapped in single quotes and have inner quotes doubled; the empty
            // item after the trailing comma is dropped.
            Assert.Equal("'A','B''C'", Functions.PopulateString("A, B'C,"));
        }
    }
}
