/*
 * Handles the service lifecycle. Start and stop each read the server time, try to send a notice,
 * write one log row and save it with UpdateData; start then creates the calculator and runs
 * scheduleTimer repeatedly. RestartService stops and restarts a named service within one shared
 * time budget, and the designer region sets the service name and disposes components.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using GARRERIA.Base;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;
using GARRERIA.Base.Utilities;
using GARRERIA.HRMBusiness.TimeKeeping;

namespace GARRERIA.HrmTimeCalculate
{
    public partial class TimeCalculate : ServiceBase
    {
        // Start the Windows service.
        protected override void OnStart(string[] args)
        {
			#region ghi log vao log
			// Failures in logging go to ExceptionManager, so the calculator and timer below still
			// start even if the server time, the notice or the database write fails.
			try
			{
				calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, true);
				lastRunDate = Functions.GetDateTimeServer(mainSystem);
				// Drops seconds and smaller parts, so 08:15:42.7 becomes 08:15:00; this rounded
				// value and the exact time are both passed to Logging.
				DateTime timeWork = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, lastRunDate.Hour, lastRunDate.Minute, 0);
				string noticeResult = "Thành công"; 
				// A failed notice does not stop logging: the exception message is recorded as the
				// result instead.
				try
				{
					noticeResult = this.calculatorLog.Sent_Email_Notice_Service("Start", mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP, lastRunDate);
				}
				catch (Exception ex)
				{
					noticeResult = ex.Message;
				}
				calculatorLog.Logging(timeWork, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP, "Start", "", "", noticeResult);
				calculatorLog.UpdateData();
			}
			catch (Exception ex)
			{
				this.mainSystem.ExceptionManager.BackgroundProcessException(ex);
			}
			#endregion
			#region gọi tính giờ công
			// The calculator is created before the timer is enabled.
			calculator = new Hr_Calculate_Timer(mainSystem);
            // AutoReset makes the timer fire again after each interval instead of only once.
            scheduleTimer.AutoReset = true;
            scheduleTimer.Enabled = true;
            scheduleTimer.Start();
			#endregion

		}

		// Stop the Windows service.
		protected override void OnStop()
		{
			#region ghi log vao log
			// Unlike OnStart, no outer try/catch wraps these steps, so an error here leaves
			// OnStop.
			calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, true);
			lastRunDate = Functions.GetDateTimeServer(mainSystem);
			DateTime timeWork = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, lastRunDate.Hour, lastRunDate.Minute, 0);
			string noticeResult = "Thành công";
			try
			{
				noticeResult = this.calculatorLog.Sent_Email_Notice_Service("Stop", mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP, lastRunDate);
			}
			catch (Exception ex)
			{
				noticeResult = ex.Message;
			}
			calculatorLog.Logging(timeWork, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP, "Stop", "", "", noticeResult);
			calculatorLog.UpdateData();
			#endregion
		}

		protected override void OnPause()
		{
			base.OnPause();
			Thread.Sleep(300);
		}
		public static void RestartService(string serviceName, int timeoutMilliseconds)
		{
			ServiceController service = new ServiceController(serviceName);
			try
			{
				// TickCount is sampled before and after the stop so that both waits share one
				// budget.
				int millisec1 = Environment.TickCount;
				TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

				service.Stop();
				service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

				// count the rest of the timeout
				int millisec2 = Environment.TickCount;
				// With a 30000 ms budget and a stop that took 12000 ms, the start may wait up to
				// 18000 ms.
				timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (millisec2 - millisec1));

				service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running, timeout);
			}
			catch
			{
			}
			finally
			{
				service.Close();
			}
		}

		#region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "GARRERIACalculateService";
        }
        #endregion
    }
}
