/*
 * Exercises the service's queued-mail sender against rows written straight into
 * HRM_SEND_EMAIL_LOG. Each test clears the table and queues rows with Queue at a chosen age and
 * status. It then runs either a full service tick through Tick.Run or HRM_Send_Email_Log.Send
 * directly, and reads the rows back with Row. An SmtpSink opened around the run captures whatever
 * reaches SMTP, and running without one makes the send fail. Each test clears the table again at
 * its end; the clear at its start covers an earlier test that stopped on a failed assert and
 * skipped its own cleanup.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using GARRERIA.HrmTimeCalculate;
using GARRERIA.HRMUI.Systems;
using Xunit;

namespace HrmTimeService.Tests
{
    public class MailLogTests
    {
        // The service's tick (SendMailServiceAuto) in an application domain whose config file is this run's with
        // enableSendMail = value (Mono's ConfigurationManager.RefreshSection does not reload appSettings).
        public class Tick : MarshalByRefObject
        {
            public bool Run()
            {
                return TimeCalculate.SendMailServiceAuto(new Service().Main);
            }

            public static bool Run(string enableSendMail)
            {
                // One fixed file name for every call; this works only because the assembly turns
                // off parallel test runs.
                string file = Path.Combine(Path.GetTempPath(), "HrmTimeService.Tests.tick.config");
                File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, file, true);
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file },
                    ConfigurationUserLevel.None);
                // The value is only overwritten, never added, so the copied config must already
                // contain an enableSendMail key.
                config.AppSettings.Settings["enableSendMail"].Value = enableSendMail;
                config.Save();
                AppDomain domain = AppDomain.CreateDomain("tick", null,
                    new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
                try
                {
                    return ((Tick)domain.CreateInstanceAndUnwrap(typeof(Tick).Assembly.FullName, typeof(Tick).FullName)).Run();
                }
                finally
                {
                    // Unloading and deleting in finally also clean up when Run throws, so the next
                    // call starts from a fresh domain and file.
                    AppDomain.Unload(domain);
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Adds one row and returns its ID. The subject and body are built from the address, and
        /// CREATED_DATE lies daysOld days before the server's current time. Example:
        /// Queue("a@localhost", 90, 0) gives an unsent row dated 90 days back with content
        /// &lt;b&gt;Body a@localhost&lt;/b&gt;.
        /// </summary>
        private static int Queue(string to, int daysOld, int status)
        {
            return Convert.ToInt32(Db.Scalar("INSERT INTO HRM_SEND_EMAIL_LOG (EMAIL_TO, SUBJECT, CONTENT, CREATED_DATE, STATUS) VALUES " +
                "(@to, 'Subject ' || @to, '<b>Body ' || @to || '</b>', LOCALTIMESTAMP - @days * INTERVAL '1 day', @status) RETURNING ID",
                "to", to, "days", daysOld, "status", status));
        }

        private static DataRow Row(int id)
        {
            // Rows[0] throws when no row has that ID.
            return Db.Table("SELECT * FROM HRM_SEND_EMAIL_LOG WHERE ID = @id", "id", id).Rows[0];
        }

        [Fact]
        public void Tick_sends_only_the_new_unsent_mail_once_and_marks_it()
        {
            Db.Exec("DELETE FROM HRM_SEND_EMAIL_LOG");
            int fresh = Queue("new@localhost", 1, 0);
            int old = Queue("old@localhost", 90, 0);
            Queue("sent@localhost", 1, 1);
            using (SmtpSink smtp = new SmtpSink())
            {
                Assert.True(Tick.Run("1"));
                // The second tick finds the fresh row already at STATUS 1, so one message in total
                // shows it is not sent again.
                Assert.True(Tick.Run("1"));
                Assert.Single(smtp.Messages);
                Assert.Single(smtp.To("new@localhost"));
                Assert.Equal("<b>Body new@localhost</b>", TimeSheetMailTests.Body(smtp.Messages[0]));
            }
            Assert.Equal(1, Row(fresh)["STATUS"]);
            Assert.NotEqual(DBNull.Value, Row(fresh)["SEND_DATE"]);
            // The 90-day-old unsent row stays at 0 because it falls outside the range a tick
            // reads.
            Assert.Equal(0, Row(old)["STATUS"]);
            Db.Exec("DELETE FROM HRM_SEND_EMAIL_LOG");
        }

        [Fact]
        public void Send_takes_the_mails_within_dayCount_days()
        {
            Db.Exec("DELETE FROM HRM_SEND_EMAIL_LOG");
            Queue("in@localhost", 4, 0);
            int outside = Queue("out@localhost", 6, 0);
            using (SmtpSink smtp = new SmtpSink())
            {
                // With dayCount 5, the row queued 4 days ago is inside the range and the one
                // queued 6 days ago is outside.
                new HRM_Send_Email_Log(new Service().Main).Send(5);
                Assert.Single(smtp.Messages);
                Assert.Single(smtp.To("in@localhost"));
            }
            Assert.Equal(0, Row(outside)["STATUS"]);
            Db.Exec("DELETE FROM HRM_SEND_EMAIL_LOG");
        }

        [Fact]
        public void Failed_mail_keeps_its_error_and_goes_at_a_later_tick()
        {
            Db.Exec("DELETE FROM HRM_SEND_EMAIL_LOG");
            int id = Queue("retry@localhost", 0, 0);
            // No SmtpSink is listening yet, so this tick's send fails and the row keeps STATUS 0
            // with its error text.
            Tick.Run("1");
            Assert.Equal(0, Row(id)["STATUS"]);
            Assert.StartsWith("Lỗi: ", Row(id)["ERROR_MESSAGE"].ToString());
            using (SmtpSink smtp = new SmtpSink())
            {
                Tick.Run("1");
                Assert.Single(smtp.To("retry@localhost"));
            }
            Assert.Equal(1, Row(id)["STATUS"]);
            // A later successful send clears ERROR_MESSAGE back to NULL.
            Assert.Equal(DBNull.Value, Row(id)["ERROR_MESSAGE"]);
            Db.Exec("DELETE FROM HRM_SEND_EMAIL_LOG");
        }

        [Fact]
        public void Nothing_is_sent_when_enableSendMail_is_0()
        {
            Db.Exec("DELETE FROM HRM_SEND_EMAIL_LOG");
            int id = Queue("off@localhost", 0, 0);
            using (SmtpSink smtp = new SmtpSink())
            {
                // With enableSendMail set to 0, the tick returns false and leaves the queued row
                // untouched.
                Assert.False(Tick.Run("0"));
                Assert.Empty(smtp.Messages);
            }
            Assert.Equal(0, Row(id)["STATUS"]);
            Db.Exec("DELETE FROM HRM_SEND_EMAIL_LOG");
        }
    }
}
