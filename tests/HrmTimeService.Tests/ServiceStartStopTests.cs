using System;
using System.Data;
using Xunit;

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
                int lastId = Convert.ToInt32(Db.Scalar("SELECT COALESCE(MAX(ID), 0) FROM HR_CALCULATE_TIMER_LOG"));
                service.Invoke("OnStart", new object[] { new string[0] });
                service.Invoke("OnStop");
                DataTable log = Db.Table("SELECT * FROM HR_CALCULATE_TIMER_LOG WHERE ID > @id ORDER BY ID", "id", lastId);
                Assert.Equal(2, log.Rows.Count);
                Assert.Equal("Start", log.Rows[0]["RESULT1"]);
                Assert.Equal("Stop", log.Rows[1]["RESULT1"]);
                Assert.Equal("Thành công", log.Rows[0]["RESULT4"]);
                Assert.Equal(Environment.MachineName, log.Rows[0]["MACHINE_NAME"]);
                Assert.Equal(2, smtp.To("hr-admin@localhost").Count);
                Assert.Contains("Start", smtp.To("hr-admin@localhost")[0].Data);
            }
        }
    }
}
