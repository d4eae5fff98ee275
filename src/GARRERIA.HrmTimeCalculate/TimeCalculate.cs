/*
 * Runs as a Windows service that periodically recalculates timekeeping data and then sends
 * automatic mail. The constructor starts the HRM main system, builds the calculator from it, and
 * attaches a handler to a timer whose interval comes from the main system. On each tick the
 * handler reloads the calculation data. It runs CalculateTimekeeping unless another tick is still
 * calculating, then calls SendMailServiceAuto. Progress and errors go to the main system's file
 * log, but constructor failures go to the Windows event log.
 */
using System;
using System.ServiceProcess;
using GARRERIA.Base.Systems;
using GARRERIA.HRMBusiness.TimeKeeping;
using GARRERIA.Base.Database;
using GARRERIA.Tools;
using System.Data;
using System.Diagnostics;
using GARRERIA.ShareBusiness.Systems;
using GARRERIA.Base.Database.SQL;
using GARRERIA.HRMBusiness.TimeKeeping.Reports;
using GARRERIA.HRMBusiness.Decisions;
using System.Data.SqlClient;
using MimeKit;
using GARRERIA.HRMBusiness.Payroll;
using GARRERIA.HRMBusiness.Payroll.FT;

namespace GARRERIA.HrmTimeCalculate
{
    public partial class TimeCalculate : ServiceBase
    {
        public TimeCalculate()
        {
            try
            {
                // The main system is created and started first because both the calculator and the
                // timer interval read from it.
                mainSystem = new GARRERIAMain();
                mainSystem.RunHrmService();
                InitializeComponent();
                if (calculator == null)
                {
                    calculator = new Hr_Calculate_Timer(mainSystem);
                }
                if (calculator == null)
                {
                    mainSystem.ExceptionManager.LogError("Không tìm thấy Class");
                    return;
                }
                ServiceName = "HrmTimeCalculate";
                scheduleTimer = new System.Timers.Timer();
                // The interval is in milliseconds and must be above zero, otherwise the timer
                // throws, which lands in the catch below and fails construction.
                scheduleTimer.Interval = mainSystem.Time_service_Calculate;
                scheduleTimer.Elapsed += OnCalculateElapsed;
            }
            catch (Exception ex)
            {
                string logName = "Timekeeping";
                // "Timekeeping" is registered as an event source inside the log named by
                // sourceName if it is not a source yet, and the message joins the error text with
                // its stack trace.
                string sourceName = "Zensalio.Timekeeping.Service";
                //Save eventLog ở local khi không có server
                string message = ex.Message + ex.StackTrace;
                if (!EventLog.SourceExists(logName))
                {
                    EventLog.CreateEventSource(logName, sourceName);
                }
                EventLog.WriteEntry(logName, message);
                // The same message is written a second time, as a Warning with event id 56, after
                // the first default Information entry.
                EventLog.WriteEntry(logName, message, EventLogEntryType.Warning, 56);
                // Rethrowing makes construction fail, so the service does not run half-built.
                throw;
            }
        }

        private void OnCalculateElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // isRunner records whether this tick set isCalculating, so only that tick clears the
            // flag in the catch and finally blocks.
            bool isRunner = false;
            try
            {
                if (calculator != null)
                {
                    // Data is reloaded on every tick before the busy check, so a failure here
                    // reaches the outer catch and skips both calculation and mail.
                    calculator.LoadDataForServiceCalculate();
                    if (isCalculating == false)
                    {
                        try
                        {
                            mainSystem.WriteToFile("Start CalculateTimekeeping" + " - " + DateTime.Now.ToLongTimeString());

                            isCalculating = true;
                            isRunner = true;

                            CalculateTimekeeping();
                            mainSystem.WriteToFile("Finish CalculateTimekeeping" + " - " + DateTime.Now.ToLongTimeString());

                            isCalculating = false;

                        }
                        catch (Exception ex)
                        {
                            isCalculating = false;
                            // A calculation error is logged and swallowed here, so the tick still
                            // goes on to send mail.
                            mainSystem.WriteToFile(ex.Message);
                        }

                        isCalculating = true;
                    }
                }
                // Mail is sent on every tick that reaches this line, whether or not a calculation
                // ran.
                SendMailServiceAuto(mainSystem);
                return;
            }
            catch (Exception ex)
            {
                if (isRunner)
                {
                    isCalculating = false;
                }
                mainSystem.WriteToFile(ex.Message);
                return;
            }
            finally
            {
                // For a tick that ran the calculation this resets the flag set just above, so the
                // next tick can calculate again.
                if (isRunner)
                {
                    isCalculating = false;
                }
            }
        }

        private GARRERIAMain mainSystem;
        private System.Timers.Timer scheduleTimer;
        private Hr_Calculate_Timer calculator;
        private Hr_Calculate_Timer_Log calculatorLog;
        private Dm_Time_Device timeDevice;
        private DataRow dataRow;
        private DateTime lastRunDate = DateTime.Today;
        private string serviceType = string.Empty;
        private static bool isEnabled = false;
        /// <summary>
        /// Shared between ticks: it is true while CalculateTimekeeping runs, so a tick firing
        /// meanwhile skips calculation but still sends mail.
        /// </summary>
        private bool isCalculating = false;
        private System.ComponentModel.IContainer components;
    }
}
