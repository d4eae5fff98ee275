/*
 * Runs one scheduled pass of the background time service. It scans the schedule table held by
 * calculator for a row whose day list, hour and minute match the server clock, keeps that row in
 * the dataRow field, and then dispatches on its MENU_REPORT_ID to one job. The jobs cover
 * timesheet and notification e-mails, time-device log reads followed by V4 or V3 work-time
 * calculation and mailing, leave and permission auto-approval, travel end dates and device delete
 * commands. Most jobs record their outcome through an Hr_Calculate_Timer_Log entry and write a
 * line to the exception manager's error log. The fields lastRunDate, serviceType, dataRow,
 * timeDevice and calculatorLog are shared with the rest of the partial class and are overwritten
 * here, and isCalculating is cleared on every exit.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Global.Validation;
using GARRERIA.Base.Systems;
using GARRERIA.Base.Forms;
using GARRERIA.ShareBusiness.Base;
using GARRERIA.ShareBusiness.Core;
using GARRERIA.ShareBusiness.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using GARRERIA.HRMBusiness.Common;
using GARRERIA.HRMBusiness.HR;
using GARRERIA.HRMBusiness.JobOfferManagement;
using GARRERIA.HRMBusiness.TimeKeeping;
using GARRERIA.HRMBusiness.TimeKeeping.Sdk;
using GARRERIA.HRMUI.TimeKeeping;
using HrmTimeService;


namespace GARRERIA.HrmTimeCalculate
{
    public partial class TimeCalculate : ServiceBase
    {
        /// <summary>
        /// Takes no arguments and returns nothing. All input comes from the calculator schedule
        /// table, app settings, system variables and the database. All output goes to the timer
        /// log, notifications, e-mail and data updates. At most one schedule row runs per call,
        /// because the scan stops at the first row that matches the current minute. Jobs turn their
        /// own failures into log text. An exception reaches the outer catch only when it is raised
        /// outside a job's try blocks, such as in the flag reads of the timekeeping job.
        /// </summary>
        public void CalculateTimekeeping()
        {
            try
            {
                // Holds the device ids whose logs are read. An empty value lets every device with
                // the right status qualify, as the status test in the device loop shows. It stays
                // empty when fMain is null or when reading the setting fails.
                string LIST_TIME_DEVICE_TYPE_CHAMCONG = string.Empty;
                // Controls whether work-time calculation and mailing follow the device reads in
                // the timekeeping job. It defaults to true, so a missing or unreadable setting
                // leaves calculation on.
                bool BPRO_MAPQUEUE = true;
                try
                {
                    // The settings are read only when the main form object exists; otherwise all
                    // three keep their defaults for this pass.
                    if (mainSystem.fMain != null)
                    {
                        try
                        {
                            // The three keys are read in order inside one try. If reading one of
                            // them throws, the keys after it are skipped and keep their defaults.
                            LIST_TIME_DEVICE_TYPE_CHAMCONG = mainSystem.fMain.AppSettings.Settings["LIST_TIME_DEVICE_TYPE_CHAMCONG"].Value;
                            string listTypeTimeDevice = mainSystem.fMain.AppSettings.Settings["LIST_TYPE_LIST_TIME_DEVICE"].Value;
                            // The setting is parsed as an integer and then converted. So "0" gives
                            // false and any other integer gives true. Text such as "true" fails in
                            // ToInt32 and lands in the catch, leaving the default of true.
                            BPRO_MAPQUEUE = Convert.ToBoolean(Convert.ToInt32(mainSystem.fMain.AppSettings.Settings["BPRO_MAPQUEUE"].Value));
                        }
                        catch (Exception ex)
                        {
                            // Setting errors are reported but not rethrown, so the pass continues
                            // with whatever values were read before the failure.
                            mainSystem.ExceptionManager.BackgroundProcessException(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures in reaching fMain itself, for example when mainSystem is
                    // not set; the pass then carries on with the defaults.
                    mainSystem.ExceptionManager.BackgroundProcessException(ex);
                }
                bool bPRO_AUTO_CALCULATE_TIMEKEEP = true;
                // Hour and minute of the matched schedule row. Every job rebuilds its log start
                // time from these on the current server date.
                int hourService = 0;
                int minuteService = 0;
                // dataRow is a class field. Clearing it first means a row picked on an earlier
                // call cannot start a job when no schedule row matches now.
                dataRow = null;
                // Sender and recipients taken from the matched schedule row. They are passed to
                // the timesheet mail calls of the timekeeping job.
                string Email_From = string.Empty;
                string Email_To = string.Empty;

                // With no calculator loaded, no row is chosen and dataRow stays null, so the
                // method only clears isCalculating.
                if (calculator != null)
                {
                    // Server time, not the local clock, is the reference for schedule matching and
                    // is the starting value of every log time below.
                    lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                    // The schedule rows are viewed through a DataView filtered with a condition
                    // read from the string table; rows hidden by the filter are never considered.
                    DataView dvSchedule = new DataView(calculator.DataTable);
                    dvSchedule.RowFilter = StringTable.ReadString(370);
                    // Holds the current schedule row; it is only read when the day and time tests
                    // pass.
                    DataRow dr_Schedule = null;
                    foreach (DataRowView drvSchedule in dvSchedule)
                    {
                        dr_Schedule = drvSchedule.Row;
                        // Deleted rows are skipped because reading the current values of a deleted
                        // DataRow throws.
                        if (dr_Schedule.RowState != DataRowState.Deleted)
                        {
                            // A REPORT_DAY shorter than three characters after trimming places no
                            // day restriction on the row. Otherwise, the English day name of the
                            // server date, such as Monday, must be in the list after the same text
                            // replacement that ReportDays gets in the timekeeping job.
                            if (dr_Schedule["REPORT_DAY"].ToString().Trim().Length >= 3)
                            {
                                if (!Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(lastRunDate.DayOfWeek.ToString(),
                                    dr_Schedule["REPORT_DAY"].ToString().Trim().Replace(StringTable.ReadString(506), StringTable.ReadString(509))))
                                {
                                    continue;
                                }
                            }
                            // Only the hour and minute of REPORT_TIME are compared with the server
                            // clock; the date part and the seconds are ignored. A row set to 07:30
                            // therefore matches at any second of 07:30 on an allowed day. A
                            // REPORT_TIME that is not a date throws here and ends the pass in the
                            // outer catch.
                            DateTime time_Schedule = Convert.ToDateTime(dr_Schedule["REPORT_TIME"]);
                            if (time_Schedule.Hour == lastRunDate.Hour)
                            {
                                if (time_Schedule.Minute == lastRunDate.Minute)
                                {
                                    bPRO_AUTO_CALCULATE_TIMEKEEP = true;
                                    Email_From = dr_Schedule["EMAIL"].ToString();
                                    Email_To = dr_Schedule["EMAIL_TO"].ToString();
                                    // The first matching row wins. Its e-mail fields, hour and
                                    // minute are kept, a notification is sent, and the loop
                                    // breaks, so later rows due at the same minute are not run on
                                    // this call.
                                    dataRow = dr_Schedule;
                                    hourService = time_Schedule.Hour;
                                    minuteService = time_Schedule.Minute;
                                    mainSystem.SendNotificationMessage(StringTable.ReadString(715) + Email_From + StringTable.ReadString(758) + Email_To + time_Schedule.ToShortTimeString());
                                    break;
                                }
                            }
                        }
                    }
                }
                // Nothing below runs unless a schedule row matched this minute.
                if (dataRow != null)
                {
                    if (bPRO_AUTO_CALCULATE_TIMEKEEP)
                    {
                        // serviceType is a class field. The id is upper-cased before it is
                        // compared with the Hr_Service_Type values, and exactly one branch below
                        // runs for a matching id. An id that matches none of them does nothing.
                        serviceType = dataRow["MENU_REPORT_ID"].ToString().ToUpper();
                        #region "Function Notification_Report_Email"
                        if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                Hr_Service_Type.NOTIFICATION_REPORT_EMAIL))
                        {
                            string Result_send_email2 = string.Empty;
                            // In this job the send result goes into the first log text, and the
                            // other three texts hold a fixed string-table value.
                            string Result_send_email1 = StringTable.ReadString(786);
                            string Result_send_email3 = StringTable.ReadString(786);
                            string Result_send_email4 = StringTable.ReadString(786);

                            try
                            {
                                // System variables are reloaded at the start of the job, before
                                // the mail code runs, as in the other jobs that use them.
                                mainSystem.SystemVars.LoadData();
                                // The whole schedule row is handed to the sender, which takes what
                                // it needs from its columns.
                                Result_send_email2 = new FrmOption_Send_TimeSheet_Print(mainSystem).Send_Email_TimeKeeping(dataRow);
                            }
                            catch (Exception ex)
                            {
                                // On failure, the full exception text replaces the result. It is
                                // written to the error log at once and is stored in the timer log
                                // below.
                                Result_send_email2 = ex.ToString();
                                mainSystem.ExceptionManager.LogError(Result_send_email2);
                            }
                            finally
                            {
                                // A new Hr_Calculate_Timer_Log replaces the calculatorLog field.
                                // Jobs that use the field without creating an instance, such as
                                // SYNC_MCC, later pick up this one.
                                calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                // The log start time is the scheduled hour and minute on the
                                // current server date, and lastRunDate, just refreshed, is the end
                                // time.
                                DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                                // An empty send result is replaced by a default text from the
                                // string table, so the log never stores a blank first text for
                                // this job.
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email2, string.Empty))
                                {
                                    Result_send_email2 = StringTable.ReadString(811);
                                }
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                    Result_send_email2, Result_send_email1, Result_send_email3, Result_send_email4);
                                calculatorLog.UpdateData();
                                // Besides the timer log, the result is repeated with a
                                // string-table prefix in the exception manager's error log.
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(884) + Result_send_email2);
                                Result_send_email2 = string.Empty;
                            }
                        }
                        #endregion

                        #region "Function SYNC_MCC"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                            Hr_Service_Type.SYNC_MCC))
                        {
                            // Device listing job. It reads the time-device table and builds one
                            // text line for each device whose SYC_TYPE is INPUT_NEW, then one for
                            // each SYNC_AUTO device. No device is contacted in this branch.
                            string Result_send_email1 = "";
                            string Result_send_email2 = "";
                            // Timework uses lastRunDate from the schedule scan, taken before the
                            // job starts, unlike the jobs that refresh it before building their
                            // start time.
                            DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                            try
                            {
                                mainSystem.SystemVars.LoadData();
                                // timeDevice is a class field. It is replaced with a newly loaded
                                // device table on each run of this job and again by the
                                // timekeeping job.
                                timeDevice = new Dm_Time_Device(mainSystem);
                                int Seriesid = 0;
                                string Serial_Number = "";
                                #region "INPUT_NEW_EMPLOYEE"
                                // Both SYC_TYPE and the constant are upper-cased, so the type
                                // matches whatever its letter case in the table.
                                foreach (DataRow drType in timeDevice.DataTable.Rows)
                                {
                                    if (drType.RowState != DataRowState.Deleted)
                                    {
                                        if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(
                                                drType["SYC_TYPE"].ToString().ToUpper(),
                                                Device_Sync_Type.INPUT_NEW.ToUpper()))
                                        {
                                            // A row whose SERIESID is not numeric throws in
                                            // Convert.ToInt32 before its text is appended. The
                                            // empty catch then drops that device from the list,
                                            // and the loop moves on.
                                            try
                                            {
                                                Seriesid = Convert.ToInt32(drType["SERIESID"]);
                                                Serial_Number = drType["SERIAL_NUMBER"].ToString();
                                                // Each line is string-table text around the serial
                                                // number and series id, appended to the growing list
                                                // in table order.
                                                Result_send_email2 = Result_send_email2 + StringTable.ReadString(1042) +
                                                        Serial_Number + StringTable.ReadString(1071) +
                                                        Seriesid.ToString() +
                                                        StringTable.ReadString(1086);
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                #endregion
                                #region "AUTO_SYC"
                                // A second pass over the same rows picks up the SYNC_AUTO devices.
                                // Their lines therefore follow all INPUT_NEW lines, whatever the
                                // order in the table.
                                foreach (DataRow drType in timeDevice.DataTable.Rows)
                                {
                                    if (drType.RowState != DataRowState.Deleted)
                                    {
                                        if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(drType["SYC_TYPE"].ToString().ToUpper(),
                                                Device_Sync_Type.SYNC_AUTO.ToUpper()))
                                        {
                                            try
                                            {
                                                // Seriesid and Serial_Number are shared by both
                                                // passes but only feed the text built for the same
                                                // row.
                                                Seriesid = Convert.ToInt32(drType["SERIESID"]);
                                                Serial_Number = drType["SERIAL_NUMBER"].ToString();
                                                Result_send_email2 = Result_send_email2 + StringTable.ReadString(1091) +
                                                                Serial_Number + StringTable.ReadString(1071) +
                                                                Seriesid.ToString() +
                                                                StringTable.ReadString(1086);
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                // Only the message, not the stack trace, is kept. It goes into the
                                // first log text while the device list stays in the second.
                                Result_send_email1 = ex.Message;
                            }
                            finally
                            {
                                // lastRunDate is refreshed so that the log's end time is when the
                                // listing finished.
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email1, string.Empty))
                                {
                                    // A clean run logs a default string-table text as its first
                                    // result.
                                    Result_send_email1 = StringTable.ReadString(1112);
                                }
                                // calculatorLog is not created in this branch, so the field must
                                // already hold an instance from an earlier job or call. If it is
                                // null, this call throws and the outer catch reports it.
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName,
                                    mainSystem.UserInfo.ClientIP, Result_send_email1, Result_send_email2, StringTable.ReadString(1213), StringTable.ReadString(1260));

                                Result_send_email1 = string.Empty;
                                calculatorLog.UpdateData();
                            }
                        }
                        #endregion

                        #region "BPRO_TIMEKEEP"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                    Hr_Service_Type.TIMEKEEPING) ||
                            Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                    Hr_Service_Type.CALC_AND_SEND_TIMECHECK))
                        {
                            // Shared branch for TIMEKEEPING and CALC_AND_SEND_TIMECHECK. It reads
                            // logs from each qualifying device. When BPRO_MAPQUEUE is on, it then
                            // calculates work time through Hr_Time_Work_V4 or Hr_Time_Work_V3,
                            // chosen by a system variable. Timesheet mail goes out only in the
                            // CALC_AND_SEND case. List_Sheet carries stage text and is cleared
                            // after each log write, and List_Employee collects one summary per
                            // device.
                            string List_Sheet = string.Empty;
                            string List_Employee = string.Empty;
                            string Result_send_email3 = string.Empty;
                            string Result_send_email4 = string.Empty;
                            // Device connection values start from EmbeddedData defaults and are
                            // overwritten from each device row in the loop below.
                            int deviceId = EmbeddedData.ReadInt32(168);
                            string Serial_Number = "";
                            string SdkType = "";
                            string IPAddress = string.Empty;
                            // ComPort, TimeOut and Record_Count are passed to the PL download
                            // call. Only ComPort and Record_Count are refreshed per device;
                            // TimeOut keeps its embedded value.
                            int ComPort = EmbeddedData.ReadInt32(172);
                            string CommKey = "";
                            int TimeOut = EmbeddedData.ReadInt32(176);
                            int Record_Count = EmbeddedData.ReadInt32(180);
                            // The four flags below come from system variables whose text must
                            // parse as a boolean. These reads are outside this job's try blocks,
                            // so a value that does not parse is handled by the method's outer
                            // catch. That skips the rest of the job without any timer log entry.
                            mainSystem.SystemVars.LoadData();
                            // OptionDeleteEvent is passed only to GetAttLogPeriod, that is, only
                            // for devices whose SDK type is not PL.
                            bool OptionDeleteEvent = Convert.ToBoolean(mainSystem.SystemVars.GetValueByKeyField_SystemVariable(StringTable.ReadString(1404)).ToString());
                            bool SendMailPreviousDay = Convert.ToBoolean(mainSystem.SystemVars.GetValueByKeyField_SystemVariable(StringTable.ReadString(1467)).ToString());
                            bool SendMailToday = Convert.ToBoolean(mainSystem.SystemVars.GetValueByKeyField_SystemVariable(StringTable.ReadString(1532)).ToString());
                            bool CalculateFromMonthStart = Convert.ToBoolean(mainSystem.SystemVars.GetValueByKeyField_SystemVariable(StringTable.ReadString(1589)).ToString());
                            // Each recipient flag starts from an embedded default and is replaced
                            // by the schedule row's own column when that column exists and
                            // converts. A missing column or a DBNull value throws, and the empty
                            // catch keeps the default.
                            bool SendEmployee = EmbeddedData.ReadInt32(184) != 0;
                            try
                            {
                                SendEmployee = Convert.ToBoolean(dataRow[StringTable.ReadString(1644)]);
                            }
                            catch { }
                            // Same fallback rule as SendEmployee, for the manager flag.
                            bool SendManager = EmbeddedData.ReadInt32(188) != 0;
                            try
                            {
                                SendManager = Convert.ToBoolean(dataRow[StringTable.ReadString(1671)]);
                            }
                            catch { }
                            // SendHrAdmin is used only by the V4 mail calls; the V3 mail calls
                            // take no HR-admin flag.
                            bool SendHrAdmin = EmbeddedData.ReadInt32(192) != 0;
                            try
                            {
                                SendHrAdmin = Convert.ToBoolean(dataRow[StringTable.ReadString(1696)]);
                            }
                            catch { }
                            // ReportDays gets the same text replacement as the schedule filter. It
                            // is matched against English day names when the mail date is chosen
                            // below.
                            string ReportDays = dataRow["REPORT_DAY"].ToString();
                            ReportDays = ReportDays.Replace(StringTable.ReadString(506), StringTable.ReadString(509));
                            // IsCalcAndSend compares the raw MENU_REPORT_ID, not the upper-cased
                            // serviceType. It is true only for CALC_AND_SEND_TIMECHECK and gates
                            // all e-mail sending in this branch.
                            bool IsCalcAndSend = false;
                            if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(dataRow["MENU_REPORT_ID"].ToString(),
                                                    Hr_Service_Type.CALC_AND_SEND_TIMECHECK))
                            {
                                IsCalcAndSend = true;
                            }
                            // Today_Date is the server date at midnight and the base for every
                            // calculation and send date. Ti_start is today at the scheduled time
                            // and is the start time in every log row of this job.
                            DateTime Today_Date = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day);
                            DateTime Ti_start = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                            try
                            {
                                try
                                {
                                    // The log object is reused if one exists and created only when
                                    // the field is null, so this job can add to the instance left
                                    // by an earlier job.
                                    if (calculatorLog == null)
                                    {
                                        calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                    }
                                    try
                                    {
                                        // The device table is reloaded on each run, and a
                                        // notification announces how many rows were loaded and
                                        // when.
                                        timeDevice = new Dm_Time_Device(mainSystem);
                                        mainSystem.SendNotificationMessage(StringTable.ReadString(1723) + timeDevice.DataTable.Rows.Count.ToString().Trim() +
                                            StringTable.ReadString(1778) + DateTime.Now.ToLongTimeString());
                                        foreach (DataRow rowItem in timeDevice.DataTable.Rows)
                                        {
                                            // value collects this device's read message or error
                                            // and is reset for each row.
                                            string value = "";
                                            if (rowItem.RowState != DataRowState.Deleted)
                                            {
                                                try
                                                {
                                                    try
                                                    {
                                                        // The connection values of the current row overwrite
                                                        // the defaults, and of the previous device, before
                                                        // this row is tested.
                                                        deviceId = Convert.ToInt32(rowItem["SERIESID"]);
                                                        Serial_Number = rowItem["SERIAL_NUMBER"].ToString();
                                                        SdkType = rowItem[StringTable.ReadString(1793)].ToString();
                                                        IPAddress = rowItem["IPADDRESS"].ToString();
                                                        // COM_PORT goes through ToInt16, so a missing value
                                                        // or one outside the short range throws. The device
                                                        // is then reported with that error text.
                                                        ComPort = Convert.ToInt16(rowItem["COM_PORT"]);
                                                        CommKey = "";
                                                        // CommKey stays empty unless the key number is
                                                        // greater than an embedded threshold; in that case
                                                        // its decimal text is used.
                                                        int keyNumber = Convert.ToInt32(rowItem[StringTable.ReadString(1840)]);
                                                        if (keyNumber > EmbeddedData.ReadInt32(216))
                                                        {
                                                            CommKey = keyNumber.ToString();
                                                        }
                                                        // Record_Count is reset for each device. Only the PL
                                                        // call receives it by ref, so for other SDK types
                                                        // the summary shows the reset value.
                                                        Record_Count = EmbeddedData.ReadInt32(220);
                                                        mainSystem.SendNotificationMessage(StringTable.ReadString(1859) + deviceId.ToString() +
                                                            StringTable.ReadString(1880) + IPAddress +
                                                            StringTable.ReadString(1893) + rowItem["STATUS"].ToString() +
                                                            StringTable.ReadString(1778) + DateTime.Now.ToLongTimeString());
                                                        // A device is read only when its STATUS equals an
                                                        // embedded constant and the device list setting is
                                                        // either empty or contains this device id. Other
                                                        // devices get a fixed resource message instead of a
                                                        // read.
                                                        if (Convert.ToInt16(rowItem["STATUS"]) == EmbeddedData.ReadInt32(260) &&
                                                            (LIST_TIME_DEVICE_TYPE_CHAMCONG.Length == 0 ||
                                                            Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(
                                                                    deviceId.ToString(),
                                                                    LIST_TIME_DEVICE_TYPE_CHAMCONG)))
                                                        {
                                                            bool Downloaded = false;
                                                            // SDK types are compared upper-cased. PL devices use
                                                            // GetZkAccess_TimeLog with the server date,
                                                            // Today_Date.
                                                            if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(
                                                                SdkType.ToUpper(),
                                                                Device_Sdk_Type.PL.ToUpper()))
                                                            {
                                                                Downloaded = timeDevice.GetZkAccess_TimeLog(deviceId,
                                                                    IPAddress, ComPort, CommKey, TimeOut,
                                                                    EmbeddedData.ReadInt32(268) != 0,
                                                                    Today_Date, EmbeddedData.ReadInt32(272) != 0,
                                                                    ref value, ref Record_Count);
                                                            }
                                                            else
                                                            {
                                                                // Every other SDK type reads the period from
                                                                // DateTime.Today to DateTime.Today. That is the
                                                                // local machine's date, not the server date used
                                                                // elsewhere in this job.
                                                                Downloaded = ConnectDeviceNew_SDK.GetAttLogPeriod(mainSystem, rowItem,
                                                                         DateTime.Today, DateTime.Today,
                                                                         ref value,
                                                                         EmbeddedData.ReadInt32(276) != 0,
                                                                         OptionDeleteEvent);
                                                            }

                                                            // A failed read is reported in three ways: a
                                                            // notification, an e-mail through
                                                            // Hr_Notifications_Config.SendEmail_Status, and the
                                                            // mail status appended to value so that it reaches
                                                            // the device summary.
                                                            if (!Downloaded)
                                                            {
                                                                // The error text names the device id, serial number
                                                                // and IP address, and ends with the message the read
                                                                // call left in value.
                                                                string errorText = mainSystem.ResourceManager.GetString(StringTable.ReadString(1927), StringTable.ReadString(1948)) +
                                                                    deviceId.ToString() + StringTable.ReadString(1975) +
                                                                    Serial_Number + StringTable.ReadString(1978) +
                                                                    rowItem["IPADDRESS"].ToString() +
                                                                    mainSystem.ResourceManager.GetString(StringTable.ReadString(1991), StringTable.ReadString(2026)) +
                                                                    value;
                                                                mainSystem.SendNotificationMessage(StringTable.ReadString(2053) + errorText);
                                                                string mailStatus = Hr_Notifications_Config.SendEmail_Status(mainSystem,
                                                                    mainSystem.ResourceManager.GetString(StringTable.ReadString(2064), StringTable.ReadString(2133)), errorText);
                                                                value = value + StringTable.ReadString(2240) + mailStatus;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A skipped device still gets a summary line; value
                                                            // then holds the resource message instead of a read
                                                            // result.
                                                            value = mainSystem.ResourceManager.GetString(StringTable.ReadString(2243), StringTable.ReadString(2272));
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Exceptions while reading the row or calling the
                                                        // device are appended to value and do not stop the
                                                        // loop, so the next device is still processed.
                                                        value = value + ex.Message;
                                                    }
                                                }
                                                finally
                                                {
                                                    // Runs for every non-deleted device, success or
                                                    // failure, and adds a summary with the device id,
                                                    // serial number, value and record count. If the row
                                                    // failed before deviceId or Serial_Number was set,
                                                    // the summary shows the values left from the
                                                    // previous device, or the embedded defaults for the
                                                    // first one.
                                                    List_Employee = List_Employee +
                                                        mainSystem.ResourceManager.GetString(StringTable.ReadString(1927), StringTable.ReadString(2303)) +
                                                        deviceId.ToString() + StringTable.ReadString(1975) +
                                                        Serial_Number +
                                                        mainSystem.ResourceManager.GetString(StringTable.ReadString(1991), StringTable.ReadString(2026)) +
                                                        value +
                                                        mainSystem.ResourceManager.GetString(StringTable.ReadString(2330), StringTable.ReadString(2353)) +
                                                        Record_Count.ToString() + StringTable.ReadString(2408);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Reached only by failures outside the per-device try,
                                        // such as loading the device table; the message then fills
                                        // the otherwise empty List_Sheet.
                                        List_Sheet = ex.Message;
                                    }
                                    finally
                                    {
                                        // The read stage ends with one log row. Its end time is
                                        // the refreshed server time, its first text is List_Sheet
                                        // or a default, and its second text holds the joined
                                        // device summaries.
                                        lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                        if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(List_Sheet, string.Empty))
                                        {
                                            List_Sheet = StringTable.ReadString(2415);
                                        }
                                        calculatorLog.Logging(Ti_start, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP, List_Sheet, List_Employee, "", "");
                                        // List_Sheet is cleared so that the calculation stage
                                        // starts from empty text.
                                        List_Sheet = string.Empty;
                                        calculatorLog.UpdateData();
                                    }
                                    // With BPRO_MAPQUEUE off, the job ends after the device reads:
                                    // no work time is calculated and no mail is sent.
                                    if (BPRO_MAPQUEUE)
                                    {
                                        // A system variable, converted with Convert.ToBoolean,
                                        // picks the V4 path when true and the V3 path in the else
                                        // branch when false.
                                        if (Convert.ToBoolean(mainSystem.SystemVars.GetValueByKeyField_SystemVariable(StringTable.ReadString(2476))))
                                        {
                                            try
                                            {
                                                try
                                                {
                                                    // These two assignments change the shared
                                                    // mainSystem.UserInfo, and nothing in this method
                                                    // restores them. The cleared ListPrOrganizationID
                                                    // is, for example, what AUTO_CREATE_NEW_EMPLOYEE_PER
                                                    // later sends as LIST_PR_ORG_ID.
                                                    mainSystem.UserInfo.ListOrganizationID = StringTable.ReadString(2505);
                                                    mainSystem.UserInfo.ListPrOrganizationID = "";
                                                    string Result_Calculate = "";
                                                    // The day at an embedded offset from Today_Date is
                                                    // calculated first, then Today_Date itself. Both
                                                    // calls share Result_Calculate by ref, so the second
                                                    // call starts from the text the first one left.
                                                    Hr_Time_Work_V4.ServiceCalculateTimeWork(mainSystem, Today_Date.AddDays(EmbeddedData.ReadDouble(360)), StringTable.ReadString(2510), "", ref Result_Calculate, "", "");
                                                    Hr_Time_Work_V4.ServiceCalculateTimeWork(mainSystem, Today_Date, StringTable.ReadString(2510), "", ref Result_Calculate, "", "");
                                                    // The final calculation text is copied into
                                                    // List_Sheet so that the first log row of this path
                                                    // carries it.
                                                    List_Sheet = Result_Calculate;
                                                    #region "Send previous day V4"
                                                    try
                                                    {
                                                        try
                                                        {
                                                            try
                                                            {
                                                                // Time_Work is loaded for the day at an embedded
                                                                // offset. The first mail choice below reuses it,
                                                                // while the others load their own.
                                                                DateTime Date_Send = Today_Date.AddDays(EmbeddedData.ReadDouble(368));
                                                                Hr_Time_Work_V4 Time_Work = new Hr_Time_Work_V4(mainSystem, Date_Send, Date_Send);
                                                                Time_Work.TimeWorkTypeId = StringTable.ReadString(2510);
                                                                Time_Work.LoadData();
                                                                // The non-short-circuit & evaluates both flags. Mail
                                                                // is sent only when the job is
                                                                // CALC_AND_SEND_TIMECHECK and the previous-day mail
                                                                // option is on; otherwise Result_send_email4 records
                                                                // both flag values.
                                                                if (IsCalcAndSend & SendMailPreviousDay)
                                                                {
                                                                    // Result_send_email4 starts with a string-table
                                                                    // heading and then gathers the count, list and mail
                                                                    // result of the send that runs.
                                                                    Result_send_email4 = StringTable.ReadString(2517);
                                                                    Date_Send = Today_Date.AddDays(EmbeddedData.ReadDouble(376));
                                                                    // A ReportDays text no longer than an embedded limit
                                                                    // places no restriction, and the mail goes for
                                                                    // Date_Send. Otherwise mail is sent only if today is
                                                                    // a report day. The send date is then the first of
                                                                    // three offset days, tried in order, whose day name
                                                                    // is also in ReportDays; if none is, nothing is
                                                                    // sent.
                                                                    if (ReportDays.Trim().Length <= EmbeddedData.ReadInt32(384))
                                                                    {
                                                                        string Result_Mail = string.Empty;
                                                                        string Result_List = string.Empty;
                                                                        int Result_Count = EmbeddedData.ReadInt32(388);
                                                                        // Result_List and Result_Count are filled by the
                                                                        // mail call through ref and are appended to the text
                                                                        // together with the returned mail result.
                                                                        Result_Mail = new FrmOption_Send_TimeSheet_V4_Print(mainSystem, Time_Work).Sent_Email(ref Result_List, ref Result_Count, Time_Work, Date_Send,
                                                                            SendEmployee, SendManager, SendHrAdmin, Email_From, Email_To, EmbeddedData.ReadInt32(392) != 0);
                                                                        Result_send_email4 = Result_send_email4 + StringTable.ReadString(2550) + Result_Count.ToString() +
                                                                            StringTable.ReadString(2408) + Result_List + Result_Mail;
                                                                    }
                                                                    else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(Today_Date.DayOfWeek.ToString().Trim(), ReportDays))
                                                                    {
                                                                        // The first offset day that is a report day is sent
                                                                        // with the already loaded Time_Work, even though
                                                                        // Date_Send is now set from a different offset.
                                                                        if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(Today_Date.AddDays(EmbeddedData.ReadDouble(424)).DayOfWeek.ToString().Trim(), ReportDays))
                                                                        {
                                                                            Date_Send = Today_Date.AddDays(EmbeddedData.ReadDouble(432));
                                                                            string Result_Mail = string.Empty;
                                                                            string Result_List = string.Empty;
                                                                            int Result_Count = EmbeddedData.ReadInt32(440);
                                                                            Result_Mail = new FrmOption_Send_TimeSheet_V4_Print(mainSystem, Time_Work).Sent_Email(ref Result_List, ref Result_Count, Time_Work, Date_Send,
                                                                                SendEmployee, SendManager, SendHrAdmin, Email_From, Email_To, EmbeddedData.ReadInt32(444) != 0);
                                                                            Result_send_email4 = Result_send_email4 + StringTable.ReadString(2550) + Result_Count.ToString() +
                                                                                StringTable.ReadString(2408) + Result_List + Result_Mail;
                                                                        }
                                                                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(Today_Date.AddDays(EmbeddedData.ReadDouble(476)).DayOfWeek.ToString().Trim(), ReportDays))
                                                                        {
                                                                            Date_Send = Today_Date.AddDays(EmbeddedData.ReadDouble(484));
                                                                            string Result_Mail = string.Empty;
                                                                            string Result_List = string.Empty;
                                                                            int Result_Count = EmbeddedData.ReadInt32(492);
                                                                            // The second and third choices build and load a new
                                                                            // Hr_Time_Work_V4 for their own Date_Send before
                                                                            // sending.
                                                                            Time_Work = new Hr_Time_Work_V4(mainSystem, Date_Send, Date_Send);
                                                                            Time_Work.TimeWorkTypeId = StringTable.ReadString(2510);
                                                                            Time_Work.LoadData();
                                                                            Result_Mail = new FrmOption_Send_TimeSheet_V4_Print(mainSystem, Time_Work).Sent_Email(ref Result_List, ref Result_Count, Time_Work, Date_Send,
                                                                                SendEmployee, SendManager, SendHrAdmin, Email_From, Email_To, EmbeddedData.ReadInt32(496) != 0);
                                                                            Result_send_email4 = Result_send_email4 + StringTable.ReadString(2550) + Result_Count.ToString() +
                                                                                StringTable.ReadString(2408) + Result_List + Result_Mail;
                                                                        }
                                                                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(Today_Date.AddDays(EmbeddedData.ReadDouble(528)).DayOfWeek.ToString().Trim(), ReportDays))
                                                                        {
                                                                            Date_Send = Today_Date.AddDays(EmbeddedData.ReadDouble(536));
                                                                            string Result_Mail = string.Empty;
                                                                            string Result_List = string.Empty;
                                                                            int Result_Count = EmbeddedData.ReadInt32(544);
                                                                            Time_Work = new Hr_Time_Work_V4(mainSystem, Date_Send, Date_Send);
                                                                            Time_Work.TimeWorkTypeId = StringTable.ReadString(2510);
                                                                            Time_Work.LoadData();
                                                                            Result_Mail = new FrmOption_Send_TimeSheet_V4_Print(mainSystem, Time_Work).Sent_Email(ref Result_List, ref Result_Count, Time_Work, Date_Send,
                                                                                SendEmployee, SendManager, SendHrAdmin, Email_From, Email_To, EmbeddedData.ReadInt32(548) != 0);
                                                                            Result_send_email4 = Result_send_email4 + StringTable.ReadString(2550) + Result_Count.ToString() +
                                                                                StringTable.ReadString(2408) + Result_List + Result_Mail;
                                                                        }
                                                                    }
                                                                    if (Result_send_email4.Trim().Length == 0)
                                                                    {
                                                                        // Only a blank Result_send_email4 gets the default
                                                                        // no-send text with Date_Send.
                                                                        Result_send_email4 = StringTable.ReadString(2579) + Date_Send.ToShortDateString();
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // When sending is off, the log text shows Date_Send
                                                                    // and the values of IsCalcAndSend and
                                                                    // SendMailPreviousDay, so the reason for not sending
                                                                    // can be read from the log.
                                                                    Result_send_email4 = StringTable.ReadString(2630) + Date_Send.ToShortDateString() + IsCalcAndSend.ToString() +
                                                                        StringTable.ReadString(758) + SendMailPreviousDay.ToString();
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // The full exception text replaces the calculation
                                                                // result in List_Sheet, so the log row below shows
                                                                // the error instead.
                                                                List_Sheet = ex.ToString();
                                                            }
                                                        }
                                                        finally
                                                        {
                                                            // At this point List_Sheet still holds the
                                                            // calculation result copied above, unless an error
                                                            // replaced it, so this log row carries it. Clearing
                                                            // it afterwards keeps it out of the later rows.
                                                            lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                                            if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(List_Sheet, string.Empty))
                                                            {
                                                                List_Sheet = StringTable.ReadString(2695) + Today_Date.ToShortDateString();
                                                            }
                                                            calculatorLog.Logging(Ti_start, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP, List_Sheet, "", Result_send_email3, Result_send_email4);
                                                            List_Sheet = string.Empty;
                                                            calculatorLog.UpdateData();
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failure in this section or its logging is
                                                        // reported, and the today section below still runs.
                                                        mainSystem.ExceptionManager.BackgroundProcessException(ex);
                                                    }
                                                    #endregion
                                                    #region "Send today V4"
                                                    try
                                                    {
                                                        try
                                                        {
                                                            try
                                                            {
                                                                // Today's rows are loaded fresh through
                                                                // Hr_Time_Work_V4 for a single day, with the same
                                                                // work type id as the calculation calls.
                                                                Hr_Time_Work_V4 Time_Work_Today = new Hr_Time_Work_V4(mainSystem, Today_Date, Today_Date);
                                                                Time_Work_Today.TimeWorkTypeId = StringTable.ReadString(2510);
                                                                Time_Work_Today.LoadData();
                                                                if (IsCalcAndSend & SendMailToday)
                                                                {
                                                                    string Result_Mail = string.Empty;
                                                                    string Result_List = string.Empty;
                                                                    int Result_Count = EmbeddedData.ReadInt32(604);
                                                                    // With CALC_AND_SEND and the today option on,
                                                                    // today's rows are mailed. Result_send_email4 is
                                                                    // then overwritten, not appended to, so the
                                                                    // previous-day text is no longer in it.
                                                                    Result_Mail = new FrmOption_Send_TimeSheet_V4_Print(mainSystem, Time_Work_Today).Sent_Email(ref Result_List, ref Result_Count, Time_Work_Today, Today_Date,
                                                                        SendEmployee, SendManager, SendHrAdmin, Email_From, Email_To, EmbeddedData.ReadInt32(608) != 0);
                                                                    Result_send_email4 = StringTable.ReadString(2752) + Result_Count.ToString() +
                                                                        StringTable.ReadString(2408) + Result_List + Result_Mail;
                                                                }
                                                                else
                                                                {
                                                                    // With sending off, the text records both gating
                                                                    // flags, as in the previous-day case.
                                                                    Result_send_email4 = StringTable.ReadString(2779) + IsCalcAndSend.ToString() + StringTable.ReadString(758) + SendMailToday.ToString();
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                List_Sheet = ex.ToString();
                                                            }
                                                        }
                                                        finally
                                                        {
                                                            lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                                            if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(List_Sheet, string.Empty))
                                                            {
                                                                // List_Sheet is empty here unless the today section
                                                                // failed, so the log normally shows the default text
                                                                // with today's date.
                                                                List_Sheet = StringTable.ReadString(2695) + Today_Date.ToShortDateString();
                                                            }
                                                            calculatorLog.Logging(Ti_start, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP, List_Sheet, "", Result_send_email3, Result_send_email4);
                                                            List_Sheet = string.Empty;
                                                            calculatorLog.UpdateData();
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        mainSystem.ExceptionManager.BackgroundProcessException(ex);
                                                    }
                                                    #endregion
                                                }
                                                catch (Exception ex)
                                                {
                                                    List_Sheet = ex.ToString();
                                                }
                                            }
                                            finally
                                            {
                                                // This third log row of the V4 path is written even
                                                // after full success. List_Sheet is then empty, so
                                                // the string-table text with today's date is logged
                                                // together with the last Result_send_email4.
                                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(List_Sheet, string.Empty))
                                                {
                                                    List_Sheet = StringTable.ReadString(2830) + Today_Date.ToShortDateString();
                                                }
                                                calculatorLog.Logging(Ti_start, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP, List_Sheet, "", Result_send_email3, Result_send_email4);
                                                List_Sheet = string.Empty;
                                                calculatorLog.UpdateData();
                                            }
                                        }
                                        else
                                        {
                                            #region "Recalculate from month start V3"
                                            // V3 path. Month_Start is the current server month at
                                            // an embedded day number. new DateTime throws if that
                                            // day does not exist in the month, and the job's catch
                                            // turns this into List_Sheet text.
                                            DateTime Month_Start = new DateTime(lastRunDate.Year, lastRunDate.Month, EmbeddedData.ReadInt32(636));
                                            // Days_Span runs from Month_Start to Today_Date moved
                                            // by an embedded number of days. Both ends are at
                                            // midnight, so Days_Span.Days is the exact count of
                                            // days between them.
                                            TimeSpan Days_Span = Today_Date.AddDays(EmbeddedData.ReadDouble(640)).Subtract(Month_Start);
                                            DateTime Date_Calc = Month_Start;
                                            // Recalculation from the month start happens only when
                                            // the system variable is on and the span exceeds an
                                            // embedded minimum number of days.
                                            if (CalculateFromMonthStart)
                                            {
                                                if (Days_Span.Days > EmbeddedData.ReadInt32(648))
                                                {
                                                    // One Hr_Time_Work_V3 object is reused for every
                                                    // day; its Day_Start, Day_End and error are reset on
                                                    // each pass.
                                                    Hr_Time_Work_V3 Time_Work_Month = new Hr_Time_Work_V3(mainSystem, EmbeddedData.ReadInt32(652) != 0);
                                                    // Current_Month starts from an embedded value and
                                                    // then follows the month of the day being handled.
                                                    int Current_Month = EmbeddedData.ReadInt32(656);
                                                    string Result_Month = string.Empty;
                                                    try
                                                    {
                                                        try
                                                        {
                                                            // Loops over day offsets from Month_Start, from an
                                                            // embedded start through Days_Span.Days inclusive,
                                                            // by an embedded step. The last date handled is
                                                            // therefore at most Month_Start plus Days_Span.Days.
                                                            for (int i = EmbeddedData.ReadInt32(660); i <= Days_Span.Days; i += EmbeddedData.ReadInt32(732))
                                                            {
                                                                // Each pass narrows the object to one day, so the
                                                                // calculation and saves below work on that day only.
                                                                Date_Calc = Month_Start.AddDays(i);
                                                                Time_Work_Month.Day_Start = Date_Calc;
                                                                Time_Work_Month.Day_End = Date_Calc;
                                                                Time_Work_Month.error = "";
                                                                Time_Work_Month.Is_diff_row = EmbeddedData.ReadInt32(664) != 0;
                                                                // ReloadShift_oneMonth is true only on passes whose
                                                                // date falls in a different month from the previous
                                                                // pass, and false on all others.
                                                                if (Current_Month != Date_Calc.Month)
                                                                {
                                                                    Current_Month = Date_Calc.Month;
                                                                    Time_Work_Month.ReloadShift_oneMonth = true;
                                                                }
                                                                else
                                                                {
                                                                    Time_Work_Month.ReloadShift_oneMonth = false;
                                                                }
                                                                // For each day, the order is LoadData,
                                                                // GetAllDataLogTimeAndCalculate, UpdateData, then
                                                                // Run_SQL_Scripts. A second UpdateData runs only if
                                                                // the scripts report success. Is_diff_row is set
                                                                // from embedded flags around each call.
                                                                Time_Work_Month.LoadData();
                                                                Time_Work_Month.Is_diff_row = EmbeddedData.ReadInt32(676) != 0;
                                                                // A false result from the calculation skips both
                                                                // saves and the scripts for that day, but the loop
                                                                // goes on to the next day.
                                                                if (Time_Work_Month.GetAllDataLogTimeAndCalculate(EmbeddedData.ReadInt32(680) != 0, null, ref Result_send_email3))
                                                                {
                                                                    Time_Work_Month.Is_diff_row = EmbeddedData.ReadInt32(684) != 0;
                                                                    Time_Work_Month.UpdateData();
                                                                    Time_Work_Month.Is_diff_row = EmbeddedData.ReadInt32(688) != 0;
                                                                    // Run_SQL_Scripts writes into List_Sheet by ref, so
                                                                    // its text builds up across days and ends up in the
                                                                    // log row below.
                                                                    if (Time_Work_Month.Run_SQL_Scripts(string.Empty, ref List_Sheet))
                                                                    {
                                                                        Time_Work_Month.Is_diff_row = EmbeddedData.ReadInt32(692) != 0;
                                                                        Time_Work_Month.UpdateData();
                                                                        Time_Work_Month.Is_diff_row = EmbeddedData.ReadInt32(696) != 0;
                                                                    }
                                                                }
                                                                // Result_Month gathers one line per day: the date in
                                                                // a string-table format, then the current
                                                                // Result_send_email3 and List_Sheet. Both are passed
                                                                // by ref and carry over from day to day.
                                                                Result_Month = Result_Month + Date_Calc.ToString(StringTable.ReadString(2893)) + StringTable.ReadString(2914) +
                                                                    Result_send_email3 + StringTable.ReadString(2937) + List_Sheet + StringTable.ReadString(2962);
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // An exception stops the remaining days. List_Sheet
                                                            // gets a message with the range and the current
                                                            // time, and the exception text joins Result_Month.
                                                            List_Sheet = StringTable.ReadString(2967) + Month_Start.ToShortDateString() + StringTable.ReadString(3036) +
                                                                Today_Date.AddDays(EmbeddedData.ReadDouble(756)).ToShortDateString() + StringTable.ReadString(3051) +
                                                                DateTime.Now.ToShortTimeString();
                                                            Result_Month = Result_Month + ex.ToString();
                                                        }
                                                    }
                                                    finally
                                                    {
                                                        // The month log row is written whether or not the
                                                        // loop failed. After success, List_Sheet holds what
                                                        // Run_SQL_Scripts left in it, and only an empty one
                                                        // is replaced by the range text.
                                                        lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                                        if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(List_Sheet, string.Empty))
                                                        {
                                                            List_Sheet = StringTable.ReadString(3060) + Month_Start.ToShortDateString() + StringTable.ReadString(3036) +
                                                                Today_Date.AddDays(EmbeddedData.ReadDouble(772)).ToShortDateString();
                                                        }
                                                        calculatorLog.Logging(Ti_start, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP, List_Sheet, "", Result_send_email3, Result_send_email4);
                                                        List_Sheet = string.Empty;
                                                        calculatorLog.UpdateData();
                                                    }
                                                }
                                            }
                                            #endregion
                                            #region "Calculate and send previous day V3"
                                            // Previous-day V3 section. Unlike V4, the day is
                                            // recalculated from device logs here before any mail,
                                            // and mail goes out only if that calculation returns
                                            // true.
                                            try
                                            {
                                                // Date_Send is declared outside the inner try so
                                                // that the finally can put it into the default log
                                                // text.
                                                DateTime Date_Send = Today_Date.AddDays(EmbeddedData.ReadDouble(780));
                                                try
                                                {
                                                    try
                                                    {
                                                        // The object covers the single day Date_Send, and
                                                        // LoadData must run before the calculation that
                                                        // reads its rows.
                                                        Hr_Time_Work_V3 Time_Work = new Hr_Time_Work_V3(mainSystem, Date_Send, Date_Send);
                                                        Time_Work.Is_diff_row = EmbeddedData.ReadInt32(788) != 0;
                                                        Time_Work.LoadData();
                                                        Time_Work.Is_diff_row = EmbeddedData.ReadInt32(792) != 0;
                                                        if (Time_Work.GetAllDataLogTimeAndCalculate(EmbeddedData.ReadInt32(796) != 0, null, ref Result_send_email3))
                                                        {
                                                            Time_Work.Is_diff_row = EmbeddedData.ReadInt32(800) != 0;
                                                            Time_Work.UpdateData();
                                                            Time_Work.Is_diff_row = EmbeddedData.ReadInt32(804) != 0;
                                                            // The saves and scripts follow the same order as in
                                                            // the month loop, so the previous day is stored
                                                            // before any mail is built from it.
                                                            if (Time_Work.Run_SQL_Scripts(string.Empty, ref List_Sheet))
                                                            {
                                                                Time_Work.Is_diff_row = EmbeddedData.ReadInt32(808) != 0;
                                                                Time_Work.UpdateData();
                                                                Time_Work.Is_diff_row = EmbeddedData.ReadInt32(812) != 0;
                                                            }
                                                            // Same send rules as the V4 previous-day section,
                                                            // but through FrmOption_Send_TimeSheet_Print, which
                                                            // takes no SendHrAdmin flag.
                                                            if (IsCalcAndSend & SendMailPreviousDay)
                                                            {
                                                                Result_send_email4 = StringTable.ReadString(2517);
                                                                Date_Send = Today_Date.AddDays(EmbeddedData.ReadDouble(816));
                                                                if (ReportDays.Trim().Length <= EmbeddedData.ReadInt32(824))
                                                                {
                                                                    string Result_Mail = string.Empty;
                                                                    string Result_List = string.Empty;
                                                                    int Result_Count = EmbeddedData.ReadInt32(828);
                                                                    // The first choice mails the object that was just
                                                                    // recalculated.
                                                                    Result_Mail = new FrmOption_Send_TimeSheet_Print(mainSystem, Time_Work).Sent_Email(ref Result_List, ref Result_Count, Time_Work, Date_Send,
                                                                        SendEmployee, SendManager, Email_From, Email_To, EmbeddedData.ReadInt32(832) != 0);
                                                                    Result_send_email4 = Result_send_email4 + StringTable.ReadString(2550) + Result_Count.ToString() +
                                                                        StringTable.ReadString(2408) + Result_List + Result_Mail;
                                                                }
                                                                else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(Today_Date.DayOfWeek.ToString().Trim(), ReportDays))
                                                                {
                                                                    if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(Today_Date.AddDays(EmbeddedData.ReadDouble(864)).DayOfWeek.ToString().Trim(), ReportDays))
                                                                    {
                                                                        Date_Send = Today_Date.AddDays(EmbeddedData.ReadDouble(872));
                                                                        string Result_Mail = string.Empty;
                                                                        string Result_List = string.Empty;
                                                                        int Result_Count = EmbeddedData.ReadInt32(880);
                                                                        Result_Mail = new FrmOption_Send_TimeSheet_Print(mainSystem, Time_Work).Sent_Email(ref Result_List, ref Result_Count, Time_Work, Date_Send,
                                                                            SendEmployee, SendManager, Email_From, Email_To, EmbeddedData.ReadInt32(884) != 0);
                                                                        Result_send_email4 = Result_send_email4 + StringTable.ReadString(2550) + Result_Count.ToString() +
                                                                            StringTable.ReadString(2408) + Result_List + Result_Mail;
                                                                    }
                                                                    else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(Today_Date.AddDays(EmbeddedData.ReadDouble(916)).DayOfWeek.ToString().Trim(), ReportDays))
                                                                    {
                                                                        Date_Send = Today_Date.AddDays(EmbeddedData.ReadDouble(924));
                                                                        string Result_Mail = string.Empty;
                                                                        string Result_List = string.Empty;
                                                                        int Result_Count = EmbeddedData.ReadInt32(932);
                                                                        // The later two choices load a new V3 object for
                                                                        // their own date but, unlike the first object, do
                                                                        // not recalculate it before mailing.
                                                                        Time_Work = new Hr_Time_Work_V3(mainSystem, Date_Send, Date_Send);
                                                                        Time_Work.Is_diff_row = EmbeddedData.ReadInt32(936) != 0;
                                                                        Time_Work.LoadData();
                                                                        Time_Work.Is_diff_row = EmbeddedData.ReadInt32(940) != 0;
                                                                        Result_Mail = new FrmOption_Send_TimeSheet_Print(mainSystem, Time_Work).Sent_Email(ref Result_List, ref Result_Count, Time_Work, Date_Send,
                                                                            SendEmployee, SendManager, Email_From, Email_To, EmbeddedData.ReadInt32(944) != 0);
                                                                        Result_send_email4 = Result_send_email4 + StringTable.ReadString(2550) + Result_Count.ToString() +
                                                                            StringTable.ReadString(2408) + Result_List + Result_Mail;
                                                                    }
                                                                    else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(Today_Date.AddDays(EmbeddedData.ReadDouble(976)).DayOfWeek.ToString().Trim(), ReportDays))
                                                                    {
                                                                        Date_Send = Today_Date.AddDays(EmbeddedData.ReadDouble(984));
                                                                        string Result_Mail = string.Empty;
                                                                        string Result_List = string.Empty;
                                                                        int Result_Count = EmbeddedData.ReadInt32(992);
                                                                        Time_Work = new Hr_Time_Work_V3(mainSystem, Date_Send, Date_Send);
                                                                        Time_Work.Is_diff_row = EmbeddedData.ReadInt32(996) != 0;
                                                                        Time_Work.LoadData();
                                                                        Time_Work.Is_diff_row = EmbeddedData.ReadInt32(1000) != 0;
                                                                        Result_Mail = new FrmOption_Send_TimeSheet_Print(mainSystem, Time_Work).Sent_Email(ref Result_List, ref Result_Count, Time_Work, Date_Send,
                                                                            SendEmployee, SendManager, Email_From, Email_To, EmbeddedData.ReadInt32(1004) != 0);
                                                                        Result_send_email4 = Result_send_email4 + StringTable.ReadString(2550) + Result_Count.ToString() +
                                                                            StringTable.ReadString(2408) + Result_List + Result_Mail;
                                                                    }
                                                                }
                                                                if (Result_send_email4.Trim().Length == 0)
                                                                {
                                                                    Result_send_email4 = StringTable.ReadString(2579) + Date_Send.ToShortDateString();
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // The no-send text records Date_Send and both gating
                                                                // flags.
                                                                Result_send_email4 = StringTable.ReadString(2630) + Date_Send.ToShortDateString() + IsCalcAndSend.ToString() +
                                                                    StringTable.ReadString(758) + SendMailPreviousDay.ToString();
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // An exception leaves Result_send_email4 at whatever
                                                        // it held before and puts the full trace in
                                                        // List_Sheet for the log row below.
                                                        List_Sheet = ex.ToString();
                                                    }
                                                }
                                                finally
                                                {
                                                    lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                                    if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(List_Sheet, string.Empty))
                                                    {
                                                        // The default text uses Date_Send, which by now may
                                                        // be the chosen mail date rather than the day that
                                                        // was calculated.
                                                        List_Sheet = StringTable.ReadString(3111) + Date_Send.ToShortDateString();
                                                    }
                                                    calculatorLog.Logging(Ti_start, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP, List_Sheet, "", Result_send_email3, Result_send_email4);
                                                    List_Sheet = string.Empty;
                                                    calculatorLog.UpdateData();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                mainSystem.ExceptionManager.BackgroundProcessException(ex);
                                            }
                                            #endregion
                                            #region "Calculate and send today V3"
                                            // Today V3 section: recalculate today, save, run the
                                            // scripts, then mail only if the recalculation
                                            // succeeded and CALC_AND_SEND with the today option
                                            // applies.
                                            try
                                            {
                                                try
                                                {
                                                    try
                                                    {
                                                        Hr_Time_Work_V3 Time_Work_Today = new Hr_Time_Work_V3(mainSystem, Today_Date, Today_Date);
                                                        Time_Work_Today.Is_diff_row = EmbeddedData.ReadInt32(1060) != 0;
                                                        Time_Work_Today.LoadData();
                                                        Time_Work_Today.Is_diff_row = EmbeddedData.ReadInt32(1064) != 0;
                                                        if (Time_Work_Today.GetAllDataLogTimeAndCalculate(EmbeddedData.ReadInt32(1068) != 0, null, ref Result_send_email3))
                                                        {
                                                            Time_Work_Today.Is_diff_row = EmbeddedData.ReadInt32(1072) != 0;
                                                            Time_Work_Today.UpdateData();
                                                            Time_Work_Today.Is_diff_row = EmbeddedData.ReadInt32(1076) != 0;
                                                            // Script output goes into List_Sheet, so a
                                                            // successful run usually logs that text rather than
                                                            // the default.
                                                            if (Time_Work_Today.Run_SQL_Scripts(string.Empty, ref List_Sheet))
                                                            {
                                                                Time_Work_Today.Is_diff_row = EmbeddedData.ReadInt32(1080) != 0;
                                                                Time_Work_Today.UpdateData();
                                                                Time_Work_Today.Is_diff_row = EmbeddedData.ReadInt32(1084) != 0;
                                                            }
                                                            if (IsCalcAndSend & SendMailToday)
                                                            {
                                                                string Result_Mail = string.Empty;
                                                                string Result_List = string.Empty;
                                                                int Result_Count = EmbeddedData.ReadInt32(1088);
                                                                Result_Mail = new FrmOption_Send_TimeSheet_Print(mainSystem, Time_Work_Today).Sent_Email(ref Result_List, ref Result_Count, Time_Work_Today, Today_Date,
                                                                    SendEmployee, SendManager, Email_From, Email_To, EmbeddedData.ReadInt32(1092) != 0);
                                                                // Overwrites Result_send_email4, so the today log
                                                                // row shows only the today send.
                                                                Result_send_email4 = StringTable.ReadString(2752) + Result_Count.ToString() +
                                                                    StringTable.ReadString(2408) + Result_List + Result_Mail;
                                                            }
                                                            else
                                                            {
                                                                // When the calculation succeeds but sending is off,
                                                                // the text records both flags. When the calculation
                                                                // returns false, Result_send_email4 keeps its
                                                                // earlier value.
                                                                Result_send_email4 = StringTable.ReadString(2779) + IsCalcAndSend.ToString() + StringTable.ReadString(758) + SendMailToday.ToString();
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        List_Sheet = ex.ToString();
                                                    }
                                                }
                                                finally
                                                {
                                                    // The log row for today's calculation is written
                                                    // even when it failed, or when the calculation
                                                    // returned false and nothing was sent.
                                                    lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                                    if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(List_Sheet, string.Empty))
                                                    {
                                                        List_Sheet = StringTable.ReadString(2695) + Today_Date.ToShortDateString();
                                                    }
                                                    calculatorLog.Logging(Ti_start, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP, List_Sheet, "", Result_send_email3, Result_send_email4);
                                                    List_Sheet = string.Empty;
                                                    calculatorLog.UpdateData();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Catches only failures of the logging above. The
                                                // text lands in List_Sheet and reaches the error log
                                                // through the job's final finally.
                                                List_Sheet = ex.ToString();
                                            }
                                            #endregion
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure not caught deeper, including in the V4
                                    // organization settings or the V3 month-start date, ends the
                                    // job here with its trace in List_Sheet.
                                    List_Sheet = ex.ToString();
                                }
                            }
                            finally
                            {
                                // Runs at every end of the job and writes one line to the error
                                // log: the last List_Sheet, or a default when it was cleared after
                                // the last log row.
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(List_Sheet, string.Empty))
                                {
                                    List_Sheet = StringTable.ReadString(3176);
                                }
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(3197) + List_Sheet);
                                List_Sheet = string.Empty;
                            }
                        }
                        #endregion

                        #region "Function NOTIFICATION"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType, Hr_Service_Type.NOTIFICATION))
                        {
                            // Notification job. The first log text receives the send result, and
                            // the other three hold a fixed string-table value.
                            string Result_send_email1 = string.Empty;
                            string Result_send_email2 = StringTable.ReadString(786);
                            string Result_send_email3 = StringTable.ReadString(786);
                            string Result_send_email4 = StringTable.ReadString(786);

                            try
                            {
                                mainSystem.SystemVars.LoadData();
                                // Send_Notification receives the schedule row's REPORT column
                                // after the same text replacement used for REPORT_DAY.
                                string result = Send_Notification(dataRow["REPORT"].ToString().Trim().Replace(StringTable.ReadString(506), StringTable.ReadString(509)));
                                if (!Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(result, String.Empty))
                                {
                                    // Only a non-empty return is kept; an empty one leaves the
                                    // text empty, so the default below is logged.
                                    Result_send_email1 = result;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception's full text is logged immediately and is also
                                // stored as the first log text.
                                Result_send_email1 = ex.ToString();
                                mainSystem.ExceptionManager.LogError(Result_send_email1);
                            }
                            finally
                            {
                                // As in the other notification jobs, the log object is recreated,
                                // the end time refreshed and the start time set to today at the
                                // scheduled minute.
                                calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email1, string.Empty))
                                {
                                    Result_send_email1 = StringTable.ReadString(3270);
                                }
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                    Result_send_email1, Result_send_email2, Result_send_email3, Result_send_email4);
                                calculatorLog.UpdateData();
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(3317) + Result_send_email1);
                                Result_send_email1 = string.Empty;
                            }
                        }
                        #endregion
                        #region "Function NOTIFICATION_LATE_EARLY_EVERYDAY"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                       Hr_Service_Type.NOTIFICATION_LATE_EARLY_EVERYDAY))
                        {
                            // Late/early every-day job. It makes the same call with the whole
                            // schedule row as the first-of-week job below; the two differ only in
                            // their log and error-log texts.
                            string Result_send_email1 = string.Empty;
                            string Result_send_email2 = StringTable.ReadString(786);
                            string Result_send_email3 = StringTable.ReadString(786);
                            string Result_send_email4 = StringTable.ReadString(786);

                            try
                            {
                                mainSystem.SystemVars.LoadData();
                                Result_send_email1 = new FrmOption_Send_TimeSheet_V4_Print(mainSystem).Send_Email_Service_TimeKeeping(dataRow);
                            }
                            catch (Exception ex)
                            {
                                Result_send_email1 = ex.ToString();
                                mainSystem.ExceptionManager.LogError(Result_send_email1);
                            }
                            finally
                            {
                                calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email1, string.Empty))
                                {
                                    Result_send_email1 = StringTable.ReadString(3388);
                                }
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                    Result_send_email1, Result_send_email2, Result_send_email3, Result_send_email4);
                                calculatorLog.UpdateData();
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(3475) + Result_send_email1);
                                Result_send_email1 = string.Empty;
                            }
                        }
                        #endregion
                        #region "Function NOTIFICATION_LATE_EARLY_FIRST_OF_WEEK"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                       Hr_Service_Type.NOTIFICATION_LATE_EARLY_FIRST_OF_WEEK))
                        {
                            // Same call as the every-day job, with its own default text and
                            // error-log prefix.
                            string Result_send_email1 = string.Empty;
                            string Result_send_email2 = StringTable.ReadString(786);
                            string Result_send_email3 = StringTable.ReadString(786);
                            string Result_send_email4 = StringTable.ReadString(786);

                            try
                            {
                                mainSystem.SystemVars.LoadData();
                                Result_send_email1 = new FrmOption_Send_TimeSheet_V4_Print(mainSystem).Send_Email_Service_TimeKeeping(dataRow);
                            }
                            catch (Exception ex)
                            {
                                Result_send_email1 = ex.ToString();
                                mainSystem.ExceptionManager.LogError(Result_send_email1);
                            }
                            finally
                            {
                                calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email1, string.Empty))
                                {
                                    Result_send_email1 = StringTable.ReadString(3586);
                                }
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                    Result_send_email1, Result_send_email2, Result_send_email3, Result_send_email4);
                                calculatorLog.UpdateData();
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(3683) + Result_send_email1);
                                Result_send_email1 = string.Empty;
                            }
                        }
                        #endregion
                        #region "AUTO_APPROVED_LEAVE_ABOUT"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                        Hr_Service_Type.AUTO_APPROVED_LEAVE_ABOUT))
                        {
                            // Auto-approval of waiting leave. Leaves that cover the day N days
                            // from the server date are approved, and V4 work time is recalculated
                            // for that day inside one database transaction.
                            string Result_send_email1 = string.Empty;
                            string Result_send_email2 = "";
                            string Result_send_email3 = "";
                            string Result_send_email4 = "";

                            string result = string.Empty;
                            try
                            {
                                DbTransaction dbTran = null;
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                // N comes from the NUMBER_DAY_APPROVED_LEAVE_ABOUT system variable
                                // through Convert.ToInt16, so it must be an integer in the short
                                // range; zero or a negative value is allowed. With N = 2 and a run
                                // on the 10th, DateTime_Start is the 12th at midnight.
                                int Number_Day_Approved = Convert.ToInt16(mainSystem.SystemVars.GetValueByKeyField_SystemVariable("NUMBER_DAY_APPROVED_LEAVE_ABOUT"));
                                DateTime DateTime_Start = lastRunDate.AddDays(Number_Day_Approved);
                                DateTime_Start = DateTime_Start.Date;
                                Hr_Employee_Leave dtLeaveApproved = new Hr_Employee_Leave(mainSystem, EmbeddedData.ReadInt32(1144) != 0);
                                // The filter selects leaves with status Wait whose day_start to
                                // day_end range contains DateTime_Start. The date is passed to the
                                // database as dd/MM/yyyy text and parsed back with TO_DATE.
                                dtLeaveApproved.Condittion = "LEAVE_STATUS = '" + Hr_Employee_Leave_Status.Wait + "'" +
                                                " and TO_DATE('" + DateTime_Start.ToString("dd/MM/yyyy") + "','dd/MM/yyyy')" +
                                                " between day_start and day_end";
                                // The leave rows are loaded before the connection below is opened,
                                // so the status change applies to this loaded set.
                                dtLeaveApproved.LoadData();
                                // The using block disposes the connection however the block ends,
                                // including after a rollback.
                                using (DbConnection conn = mainSystem.DbMain.CreateConnection())
                                {
                                    try
                                    {
                                        conn.Open();
                                        // The transaction covers the status update. It is
                                        // committed when the block finishes without an exception,
                                        // even when no leave row matched.
                                        dbTran = conn.BeginTransaction();
                                        if (dtLeaveApproved.DataTable.Rows.Count > 0)
                                        {
                                            foreach (DataRow rowLeave in dtLeaveApproved.DataTable.Rows)
                                            {
                                                // Each loaded row is set to OK, and EndEdit closes
                                                // its edit before UpdateData writes them through
                                                // dbTran.
                                                rowLeave["LEAVE_STATUS"] = Hr_Employee_Leave_Status.OK;
                                                rowLeave.EndEdit();
                                            }
                                            dtLeaveApproved.UpdateData(dbTran);
                                            // Recalculation runs once for DateTime_Start, after
                                            // the status update and before the commit, and only
                                            // when at least one leave was approved.
                                            Hr_Time_Work_V4.ServiceCalculateTimeWork(mainSystem, DateTime_Start, StringTable.ReadString(2510), "", ref result, "", "");
                                        }
                                        if (dbTran != null)
                                        {
                                            dbTran.Commit();
                                        }
                                    }
                                    catch (GARRERIAException ex)
                                    {
                                        // Both catches do the same thing: keep the exception text
                                        // for the log and roll back the status update.
                                        Result_send_email1 = ex.ToString();
                                        if (dbTran != null)
                                        {
                                            dbTran.Rollback();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Result_send_email1 = ex.ToString();
                                        if (dbTran != null)
                                        {
                                            dbTran.Rollback();
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Reached by failures before the transaction, such as a
                                // non-integer system variable or a failed leave load.
                                Result_send_email1 = ex.ToString();
                            }
                            finally
                            {
                                calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email1, string.Empty))
                                {
                                    Result_send_email1 = StringTable.ReadString(4075);
                                }
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                    Result_send_email1, Result_send_email2, Result_send_email3, Result_send_email4);
                                calculatorLog.UpdateData();
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(4136) + Result_send_email1);
                                Result_send_email1 = string.Empty;
                            }
                        }
                        #endregion
                        #region "AUTO_APPROVED_LEAVE_ABOUT_DX"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                        Hr_Service_Type.AUTO_APPROVED_LEAVE_ABOUT_DX))
                        {
                            string Result_send_email1 = string.Empty;
                            string Result_send_email2 = "";
                            string Result_send_email3 = "";
                            string Result_send_email4 = "";

                            string result = string.Empty;
                            try
                            {
                                DbTransaction dbTran = null;
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                // N comes from NUMBER_DAY_APPROVED_LEAVE_ABOUT_DX, also through
                                // Convert.ToInt16.
                                int Number_Day_Approved = Convert.ToInt16(mainSystem.SystemVars.GetValueByKeyField_SystemVariable("NUMBER_DAY_APPROVED_LEAVE_ABOUT_DX"));
                                Hr_Employee_Leave dtLeaveApproved = new Hr_Employee_Leave(mainSystem, EmbeddedData.ReadInt32(1184) != 0);
                                // Unlike the job above, this filter selects waiting leaves by
                                // application date: MAX(NGAY_APPLY) must fall within the last N
                                // days of the database's sysdate.
                                dtLeaveApproved.Condittion = String.Format("LEAVE_STATUS = N'{0}' and MAX(NGAY_APPLY) >= (select sysdate - {1} from dual)", Hr_Employee_Leave_Status.Wait, Number_Day_Approved);
                                dtLeaveApproved.LoadData();
                                Job_Transaction jobTransaction = new Job_Transaction(mainSystem, EmbeddedData.ReadInt32(1188) != 0);
                                using (DbConnection conn = mainSystem.DbMain.CreateConnection())
                                {
                                    try
                                    {
                                        conn.Open();
                                        dbTran = conn.BeginTransaction();
                                        // As above, the transaction is committed even when no row
                                        // matched, and it is rolled back by either catch.
                                        if (dtLeaveApproved.DataTable.Rows.Count > 0)
                                        {
                                            foreach (DataRow rowLeave in dtLeaveApproved.DataTable.Rows)
                                            {
                                                rowLeave["LEAVE_STATUS"] = Hr_Employee_Leave_Status.OK;
                                                rowLeave.EndEdit();
                                            }
                                            dtLeaveApproved.UpdateData(dbTran);

                                            // After the status update, work time is recalculated
                                            // once per approved row, for the date in the row's
                                            // column named by the string table. Two rows on the
                                            // same date recalculate that date twice.
                                            foreach (DataRow rowLeave in dtLeaveApproved.DataTable.Rows)
                                            {
                                                Hr_Time_Work_V4.ServiceCalculateTimeWork(
                                                        mainSystem, Convert.ToDateTime(rowLeave[StringTable.ReadString(5020)]).Date, StringTable.ReadString(2510), "", ref result, "", "");
                                            }
                                        }
                                        if (dbTran != null)
                                        {
                                            dbTran.Commit();
                                        }
                                    }
                                    catch (GARRERIAException ex)
                                    {
                                        Result_send_email1 = ex.ToString();
                                        if (dbTran != null)
                                        {
                                            dbTran.Rollback();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Result_send_email1 = ex.ToString();
                                        if (dbTran != null)
                                        {
                                            dbTran.Rollback();
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Result_send_email1 = ex.ToString();
                            }
                            finally
                            {
                                calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email1, string.Empty))
                                {
                                    Result_send_email1 = StringTable.ReadString(4075);
                                }
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                    Result_send_email1, Result_send_email2, Result_send_email3, Result_send_email4);
                                calculatorLog.UpdateData();
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(4136) + Result_send_email1);
                                Result_send_email1 = string.Empty;
                            }
                        }
                        #endregion
                        #region "AUTO_CREATE_NEW_EMPLOYEE_PER"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                        Hr_Service_Type.AUTO_CREATE_NEW_EMPLOYEE_PER))
                        {
                            // Result_send_email6 receives the stored procedure's P_SELECT output.
                            // It decides both whether the report mail is sent and what is logged.
                            string Result_send_email1 = string.Empty;
                            string Result_send_email2 = "";
                            string Result_send_email3 = "";
                            string Result_send_email4 = "";
                            string Result_send_email6 = string.Empty;

                            try
                            {
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                // This job only does its work on day 15 of a month. On other days,
                                // return leaves the branch, but the finally below still runs. A
                                // log row with the default text is therefore written on every
                                // scheduled day, and the method's outer finally clears
                                // isCalculating.
                                if (lastRunDate.Day != 15)
                                {
                                    return;
                                }

                                DateTime dtStart = lastRunDate;
                                // Worked case: on day 15 the shift is -15 + 16 = +1, so dtStart is
                                // day 16 of the current month. dtEnd is day 16 of the previous
                                // month plus 365 days. That is day 16 of the previous month one
                                // year on, or day 15 when a 29 February falls in between.
                                dtStart = dtStart.AddDays(-lastRunDate.Day + 16);
                                DateTime dtEnd = dtStart.AddMonths(-1);
                                dtEnd = dtEnd.AddDays(365);

                                // The procedure name is given to GetSqlStringCommand, but
                                // CommandType is then set to StoredProcedure, so it runs as a
                                // procedure call with the parameters below.
                                string Sql_Insert_Employee_Per = "PKG_PRE_PR.PUT_NEW_EMPLOYEE_TIME_PER";
                                var dbComm = mainSystem.DbMain.GetSqlStringCommand(Sql_Insert_Employee_Per);
                                dbComm.CommandType = CommandType.StoredProcedure;
                                // A null ListPrOrganizationID is sent as an empty string; the V4
                                // timekeeping path sets it to empty on this same shared UserInfo.
                                mainSystem.DbMain.AddInParameter(dbComm, "LIST_PR_ORG_ID", DbType.String, mainSystem.UserInfo.ListPrOrganizationID == null ? string.Empty : mainSystem.UserInfo.ListPrOrganizationID);
                                mainSystem.DbMain.AddInParameter(dbComm, "P_DATE_FROM", DbType.Date, dtStart.Date);
                                mainSystem.DbMain.AddInParameter(dbComm, "P_DATE_TO", DbType.Date, dtEnd.Date);
                                mainSystem.DbMain.AddInParameter(dbComm, StringTable.ReadString(5175), DbType.String, StringTable.ReadString(5204));
                                mainSystem.DbMain.AddInParameter(dbComm, StringTable.ReadString(5209), DbType.String, string.Empty);
                                mainSystem.DbMain.AddInParameter(dbComm, StringTable.ReadString(5224), DbType.String, StringTable.ReadString(5257));
                                mainSystem.DbMain.AddInParameter(dbComm, StringTable.ReadString(5264), DbType.String, StringTable.ReadString(5295));
                                mainSystem.DbMain.AddInParameter(dbComm, "P_USERID", DbType.String, mainSystem.UserInfo.UserID);
                                // P_SELECT is an Int32 output parameter, read after LoadDataTable
                                // has run the procedure.
                                mainSystem.DbMain.AddOutParameter(dbComm, "P_SELECT", DbType.Int32, 0);
                                DataTable dt = mainSystem.DbMain.LoadDataTable(dbComm, "DATATABLE1");
                                // A DBNull output turns into an empty string through ToString. A
                                // returned number, even 0, gives non-empty text.
                                Result_send_email6 = dbComm.Parameters["P_SELECT"].Value.ToString();

                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email6, string.Empty))
                                {
                                    // The report mail is built only when P_SELECT came back null
                                    // and the procedure returned at least one row; any numeric
                                    // P_SELECT skips it.
                                    if (dt.Rows.Count > 0)
                                    {
                                        string layoutFile = string.Empty;
                                        DevExpress.XtraReports.UI.XtraReport rp = mainSystem.ReportTemplate;
                                        // Looks up the file attached to the first temporary
                                        // permission row created by SYSTEM. With no such row,
                                        // ExecuteScalar gives null and the report is built with an
                                        // empty layout file name.
                                        string vsql = "SELECT ID FROM TBL_COMMON_FILE F WHERE F.DOC_ID = (SELECT ID FROM TMP_HR_EMPLOYEE_PERMISSION T WHERE T.CREATED_USER ='SYSTEM' AND ROWNUM <= 1)";
                                        DbCommand layoutCommand = mainSystem.DbMain.GetSqlStringCommand(vsql);
                                        object layoutFileId = mainSystem.DbMain.ExecuteScalar(layoutCommand);
                                        if (layoutFileId != null)
                                        {
                                            layoutFile = GARRERIA.Base.Forms.FrmTranPrint.GetFile(mainSystem, Convert.ToDecimal(layoutFileId));
                                        }

                                        // The report covers dtStart to dtEnd for the SYSTEM user
                                        // and replaces the ReportTemplate instance held in rp.
                                        rp = new Rpt_Hr_Employee_Permission(mainSystem, "SYSTEM",
                                            layoutFile, 1, dtStart, dtEnd, "");
                                        string reportHtml = string.Empty;
                                        if (rp != null)
                                        {
                                            MemoryStream ms = new MemoryStream();
                                            try
                                            {
                                                // The report is exported to HTML with images
                                                // embedded in the markup. The stream is rewound to
                                                // its start and read back into a string that becomes
                                                // the mail body.
                                                rp.ExportToHtml(ms, new DevExpress.XtraPrinting.HtmlExportOptions { EmbedImagesInHTML = true });
                                                ms.Seek(0, SeekOrigin.Begin);
                                                reportHtml = new StreamReader(ms).ReadToEnd();
                                            }
                                            catch (GARRERIAException ex) { throw ex; } finally { ms.Close(); ms.Flush(); }
                                        }
                                        GARRERIA.ShareBusiness.HR.Sys_SendMail sendmail = new GARRERIA.ShareBusiness.HR.Sys_SendMail(mainSystem);
                                        sendmail.htmlBody = reportHtml;
                                        // The subject is taken from the report's own e-mail export
                                        // options.
                                        sendmail.subject_mail = rp.ExportOptions.Email.Subject;
                                        // Recipients are the EMAIL values of all returned rows
                                        // joined with semicolons. Empty or duplicate addresses are
                                        // passed on unchanged.
                                        sendmail.list_to = String.Join(";", dt.Rows.Cast<DataRow>().Select(r => r["EMAIL"].ToString()));
                                        sendmail.Send_Mail(false);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure in the procedure call, report export or sending is
                                // stored as full exception text.
                                Result_send_email1 = ex.ToString();
                            }
                            finally
                            {
                                calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                                // Worked cases: P_SELECT = 0 gives "0" (length 1), and the default
                                // text is logged. P_SELECT = 25 gives "25" (length 2), and that
                                // number replaces the first log text even when an exception text
                                // was stored. A null P_SELECT with no error also logs the default.
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email1, string.Empty) && Result_send_email6.Length <= 1)
                                {
                                    Result_send_email1 = StringTable.ReadString(5614);
                                }
                                else if (Result_send_email6.Length > 1)
                                {
                                    Result_send_email1 = Result_send_email6;
                                }
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                    Result_send_email1, Result_send_email2, Result_send_email3, Result_send_email4);
                                calculatorLog.UpdateData();
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(5693) + Result_send_email1);
                                Result_send_email1 = string.Empty;
                            }
                        }
                        #endregion
                        #region "AUTO_APPROVED_HR_PERMISSION"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                        Hr_Service_Type.AUTO_APPROVED_HR_PERMISSION))
                        {
                            string Result_send_email1 = string.Empty;
                            string Result_send_email2 = "";
                            string Result_send_email3 = "";
                            string Result_send_email4 = "";
                            string Result_send_email6 = string.Empty;
                            string employeeIds = string.Empty;

                            try
                            {
                                // Does its work only on day 1 of a month. On other days, the
                                // return still passes through the finally, which logs the default
                                // text.
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                if (lastRunDate.Day != 1)
                                {
                                    return;
                                }

                                // Worked case: on the 1st, AddDays(-1 + 1) keeps the same day and
                                // AddMonths(-1) gives the 1st of the previous month. dtEnd is the
                                // 1st of the current month minus one day, the last day of the
                                // previous month. The range is therefore the whole previous month.
                                DateTime dtStart = lastRunDate.AddDays(-lastRunDate.Day + 1);
                                dtStart = dtStart.AddMonths(-1);
                                DateTime dtEnd = dtStart.AddMonths(1);
                                dtEnd = dtEnd.AddDays(-1);

                                // The SQL is assembled from string-table pieces, the two dates as
                                // dd/MM/yyyy text and the Pending approval status. Its result must
                                // have an Employee_Id column, which is read below.
                                string vSql = StringTable.ReadString(5806) + dtStart.ToString("dd/MM/yyyy") +
                                    StringTable.ReadString(6036) + dtEnd.ToString("dd/MM/yyyy") +
                                    StringTable.ReadString(6071) + GARRERIA.ShareBusiness.HR.Dm_Type_Premission_Approval.Pending +
                                    StringTable.ReadString(6211);
                                var dbCommand = mainSystem.DbMain.GetSqlStringCommand(vSql);
                                DataTable dt1 = mainSystem.DbMain.LoadDataTable(dbCommand, "SYSTEM");
                                foreach (DataRow rw in dt1.Rows)
                                {
                                    // Each id is prefixed with the same string-table text, so the
                                    // list begins with that text before the first id.
                                    employeeIds = employeeIds + StringTable.ReadString(509) + rw["Employee_Id"].ToString();
                                }
                                // Approval runs only when the built list is longer than three
                                // characters. An empty result leaves the list empty and skips the
                                // call.
                                if (employeeIds.Length > 3)
                                {
                                    // Remove(0, 1) takes off the first character of the list,
                                    // where the prefix of the first id begins.
                                    employeeIds = employeeIds.Remove(0, 1);
                                    // EmployeePremissionApprove_SP is called for the listed
                                    // employees over the whole previous month, with the TK
                                    // permission type, All_Table and Approve status set below. It
                                    // writes its message into Result_send_email6.
                                    new Hr_Employee_Permission_Approval(mainSystem, EmbeddedData.ReadInt32(1372) != 0)
                                    {
                                        Day_Start = dtStart.Date,
                                        Day_End = dtEnd.Date,
                                        Employee_Id = employeeIds,
                                        Type_Permission = GARRERIA.ShareBusiness.HR.Dm_Type_Premission_Approval.TK_Premission,
                                        Type_Table = GARRERIA.ShareBusiness.HR.Dm_Type_Premission_Approval.All_Table,
                                        Status_Id = GARRERIA.ShareBusiness.HR.Dm_Type_Premission_Approval.Approve,
                                        Pr_Organization_Id = string.Empty,
                                        Comments = string.Empty
                                    }.EmployeePremissionApprove_SP(ref Result_send_email6);
                                }
                            }
                            catch (Exception ex)
                            {
                                Result_send_email1 = ex.ToString();
                            }
                            finally
                            {
                                calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                                // Here Result_send_email6 replaces the log text only when an
                                // exception text is also present. After a clean run the default is
                                // logged, whatever the procedure returned.
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email1, string.Empty))
                                {
                                    Result_send_email1 = StringTable.ReadString(6237);
                                }
                                else if (Result_send_email6.Length > 1)
                                {
                                    Result_send_email1 = Result_send_email6;
                                }
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                    Result_send_email1, Result_send_email2, Result_send_email3, Result_send_email4);
                                calculatorLog.UpdateData();
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(6314) + Result_send_email1);
                                Result_send_email1 = string.Empty;
                            }
                        }
                        #endregion
                        #region "AUTO_END_HR_TRAVEL_BUSSINESS_TIMEKEEPING"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                        Hr_Service_Type.AUTO_END_HR_TRAVEL_BUSSINESS_TIMEKEEPING))
                        {
                            string Result_send_email1 = string.Empty;
                            string Result_send_email2 = "";
                            string Result_send_email3 = "";
                            string Result_send_email4 = "";
                            string Result_send_email6 = string.Empty;

                            try
                            {
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                // The range is today on the server date, from 00:00:00 to
                                // 23:59:59, and is passed to AutoUpdateEndDateTravel.
                                DateTime dtStart = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, 0, 0, 0);
                                DateTime dtEnd = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, 23, 59, 59);
                                new Hr_Employee_Travel_Bussiness_Detail(mainSystem, false).AutoUpdateEndDateTravel(dtStart, dtEnd);
                            }
                            catch (Exception ex)
                            {
                                Result_send_email1 = ex.ToString();
                            }
                            finally
                            {
                                calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email1, string.Empty))
                                {
                                    // Result_send_email6 is never set in this branch, so the log
                                    // shows either the default or the exception text.
                                    Result_send_email1 = StringTable.ReadString(6409);
                                }
                                else if (Result_send_email6.Length > 1)
                                {
                                    Result_send_email1 = Result_send_email6;
                                }
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                    Result_send_email1, Result_send_email2, Result_send_email3, Result_send_email4);
                                calculatorLog.UpdateData();
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(6482) + Result_send_email1);
                                Result_send_email1 = string.Empty;
                            }
                        }
                        #endregion
                        #region "AUTO_APPROVED_HR_EMPLOYEE_LEAVE"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                        Hr_Service_Type.AUTO_APPROVED_HR_EMPLOYEE_LEAVE))
                        {
                            string Result_send_email1 = string.Empty;
                            string Result_send_email2 = "";
                            string Result_send_email3 = "";
                            string Result_send_email4 = "";
                            string Result_send_email6 = string.Empty;

                            try
                            {
                                // Loads today's leave plan details. For each detail, it adds the
                                // missing leave rows for the LOT1 and/or LOT2 part of the day,
                                // then saves both tables.
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime dtStart = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day);

                                DateTime dtEnd = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day);
                                GARRERIA.HRMBusiness.Hr.Hr_Employee_Leave_Plan_Detail dt_Plan_Detail = new GARRERIA.HRMBusiness.Hr.Hr_Employee_Leave_Plan_Detail(mainSystem, false);
                                dt_Plan_Detail.Start = dtStart;
                                dt_Plan_Detail.End = dtEnd;
                                dt_Plan_Detail.LoadDataByPeriodPlan();
                                // A day with no plan rows is reported as an exception with the
                                // ERR:NoPlanDetail text, which is what the log shows on such days.
                                if (dt_Plan_Detail.DataTable == null || dt_Plan_Detail.DataTable.Rows.Count == 0) throw new Exception("ERR:NoPlanDetail");
                                foreach (DataRow rowDetail in dt_Plan_Detail.DataTable.Rows)
                                {
                                    Hr_Employee_Leave dtLeaveStatus = null;
                                    // The working-days system variable is read and processed again
                                    // for every plan row. A value longer than seven characters
                                    // loses its first character before it is split on a character
                                    // code from EmbeddedData.
                                    string str = (mainSystem.SystemVars.GetValueByKeyField_SystemVariable("WORK_ON_DAYS_IN_WEEK")).ToString();
                                    str = str.Replace(StringTable.ReadString(506), StringTable.ReadString(509));
                                    if (str.Length > 7)
                                    {
                                        str = str.Substring(1, str.Length - 1).Trim();
                                    }
                                    // arrstr[0] fills the LOT1 rows and arrstr[1] the LOT2 rows.
                                    // With fewer than two parts, a LOT2 insert throws
                                    // IndexOutOfRangeException and ends the job through the catch.
                                    string[] arrstr = str.Split(new[] { (char)EmbeddedData.ReadInt32(1452) });

                                    // Split returns at least one element, even for an empty
                                    // string, so this block runs for each plan row.
                                    if (arrstr.Any())
                                    {
                                        if (dtLeaveStatus == null)
                                        {
                                            dtLeaveStatus = new Hr_Employee_Leave(mainSystem, true, false);
                                            dtLeaveStatus.Employee_id = rowDetail["Employee_Id"].ToString();
                                            // The employee's existing leave rows are loaded by
                                            // plan id, so the Find calls below can skip lots that
                                            // already exist.
                                            dtLeaveStatus.LoadDataByFrkey(rowDetail["NVIEC_PLAN_ID"]);
                                        }

                                        #region
                                        // Case where OVER_TIME equals an embedded constant: LOT1
                                        // and LOT2 rows for FDATE are added when each is missing
                                        // and NOON is 0. Only the LOT1 insert marks the plan row
                                        // approved.
                                        if (Convert.ToInt16(rowDetail["OVER_TIME"]) == EmbeddedData.ReadInt32(1464))
                                        {
                                            DataRowCollection drCollection = dtLeaveStatus.DataTable.Rows;
                                            // DataRowCollection.Find needs a three-column primary
                                            // key matching the employee id, FDATE and lot status;
                                            // without one it throws MissingPrimaryKeyException.
                                            // The string cast needs Employee_Id to be stored as
                                            // text, or InvalidCastException ends the job.
                                            if (drCollection.Find(new object[] { (string)rowDetail["Employee_Id"],
                                                    rowDetail["FDATE"], GARRERIA.ShareBusiness.HR.Hr_LOT_Status.LOT1 }) == null)
                                            {
                                                #region List Lot
                                                if (Convert.ToInt16(rowDetail["NOON"]) == 0)
                                                {
                                                    DataRow row = dtLeaveStatus.AddNew();
                                                    // The new row takes FDATE, the lot, the employee,
                                                    // the matching working-day part, a constant from
                                                    // EmbeddedData and the plan id. EndEdit closes the
                                                    // edit before the table is saved.
                                                    row[StringTable.ReadString(5020)] = rowDetail["FDATE"];
                                                    row["LOT_HR_STATUS"] = GARRERIA.ShareBusiness.HR.Hr_LOT_Status.LOT1;
                                                    row["Employee_Id"] = rowDetail["Employee_Id"].ToString();
                                                    row[StringTable.ReadString(6765)] = arrstr[0];
                                                    row[StringTable.ReadString(6796)] = EmbeddedData.ReadDouble(1488);
                                                    row[StringTable.ReadString(6823)] = rowDetail["NVIEC_PLAN_ID"];
                                                    row.EndEdit();
                                                    // Marking the plan row approved changes
                                                    // dt_Plan_Detail, which is saved right after the
                                                    // leave rows for this plan row.
                                                    rowDetail[StringTable.ReadString(6836)] = Job_Tran_Status.APPROVED;
                                                }
                                                #endregion
                                            }
                                            // The lookup is repeated on the rows that may now
                                            // include the LOT1 row just added; only LOT2 is
                                            // searched this time.
                                            drCollection = dtLeaveStatus.DataTable.Rows;
                                            if (drCollection.Find(new object[] { (string)rowDetail["Employee_Id"],
                                                rowDetail["FDATE"], GARRERIA.ShareBusiness.HR.Hr_LOT_Status.LOT2 }) == null)
                                            {
                                                #region List Lot 2
                                                if (Convert.ToInt16(rowDetail["NOON"]) == 0)
                                                {
                                                    DataRow row = dtLeaveStatus.AddNew();
                                                    row[StringTable.ReadString(5020)] = rowDetail["FDATE"];
                                                    row["LOT_HR_STATUS"] = GARRERIA.ShareBusiness.HR.Hr_LOT_Status.LOT2;
                                                    row["Employee_Id"] = rowDetail["Employee_Id"].ToString();
                                                    row[StringTable.ReadString(6765)] = arrstr[1];
                                                    row[StringTable.ReadString(6796)] = EmbeddedData.ReadDouble(1516);
                                                    row[StringTable.ReadString(6823)] = rowDetail["NVIEC_PLAN_ID"];
                                                    row.EndEdit();
                                                }
                                                #endregion
                                            }

                                        }
                                        #endregion
                                        #region
                                        else if (Convert.ToInt16(rowDetail["NOON"]) == EmbeddedData.ReadInt32(1524))
                                        {
                                            // Case where NOON equals an embedded constant: only a
                                            // missing LOT1 row is added, and the plan row is
                                            // marked approved.
                                            DataRowCollection drCollection = dtLeaveStatus.DataTable.Rows;
                                            if (drCollection.Find(new object[] { (string)rowDetail["Employee_Id"],
                                                    rowDetail["FDATE"], GARRERIA.ShareBusiness.HR.Hr_LOT_Status.LOT1 }) == null)
                                            {
                                                DataRow row = dtLeaveStatus.AddNew();
                                                row[StringTable.ReadString(5020)] = rowDetail["FDATE"];
                                                row["LOT_HR_STATUS"] = GARRERIA.ShareBusiness.HR.Hr_LOT_Status.LOT1;
                                                row["Employee_Id"] = rowDetail["Employee_Id"].ToString();
                                                row[StringTable.ReadString(6765)] = arrstr[0];
                                                row[StringTable.ReadString(6796)] = EmbeddedData.ReadDouble(1548);
                                                row[StringTable.ReadString(6823)] = rowDetail["NVIEC_PLAN_ID"];
                                                row.EndEdit();
                                                rowDetail[StringTable.ReadString(6836)] = Job_Tran_Status.APPROVED;
                                            }

                                            drCollection = dtLeaveStatus.DataTable.Rows;
                                            var drFind = drCollection.Find(new object[] { (string)rowDetail["Employee_Id"],
                                                    rowDetail["FDATE"], GARRERIA.ShareBusiness.HR.Hr_LOT_Status.LOT2 });
                                        }
                                        #endregion
                                        #region
                                        else if (Convert.ToInt16(rowDetail[StringTable.ReadString(6849)]) == EmbeddedData.ReadInt32(1572))
                                        {
                                            #region List Lot 2
                                            // Third case, where a column named in the string table
                                            // equals an embedded constant: only a missing LOT2 row
                                            // is added, using arrstr[1], and the plan row is
                                            // marked approved.
                                            DataRowCollection drCollection = dtLeaveStatus.DataTable.Rows;
                                            if (drCollection.Find(new object[] { (string)rowDetail["Employee_Id"],
                                                    rowDetail["FDATE"], GARRERIA.ShareBusiness.HR.Hr_LOT_Status.LOT2 }) == null)
                                            {
                                                DataRow row = dtLeaveStatus.AddNew();
                                                row[StringTable.ReadString(5020)] = rowDetail["FDATE"];
                                                row["LOT_HR_STATUS"] = GARRERIA.ShareBusiness.HR.Hr_LOT_Status.LOT2;
                                                row["Employee_Id"] = rowDetail["Employee_Id"].ToString();
                                                row[StringTable.ReadString(6765)] = arrstr[1];
                                                row[StringTable.ReadString(6796)] = EmbeddedData.ReadDouble(1596);
                                                row[StringTable.ReadString(6823)] = rowDetail["NVIEC_PLAN_ID"];
                                                row.EndEdit();
                                                rowDetail[StringTable.ReadString(6836)] = Job_Tran_Status.APPROVED;
                                            }
                                            #endregion
                                        }
                                        #endregion
                                        // UpdateData runs on both tables once per plan row, inside
                                        // the loop. Work for earlier rows has therefore already
                                        // gone through UpdateData when a later row fails.
                                        dtLeaveStatus.UpdateData();
                                        dt_Plan_Detail.UpdateData();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Both the no-data exception and real failures end up here as full
                                // exception text.
                                Result_send_email1 = ex.ToString();
                            }
                            finally
                            {
                                calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email1, string.Empty))
                                {
                                    Result_send_email1 = StringTable.ReadString(6858);
                                }
                                else if (Result_send_email6.Length > 1)
                                {
                                    Result_send_email1 = Result_send_email6;
                                }
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                    Result_send_email1, Result_send_email2, Result_send_email3, Result_send_email4);
                                calculatorLog.UpdateData();
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(6931) + Result_send_email1);
                                Result_send_email1 = string.Empty;
                            }
                        }
                        #endregion
                        #region "TK_AUTO_DELETE_EMPLOYEE_NVIEC"
                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(serviceType,
                                                        Hr_Service_Type.TK_AUTO_DELETE_EMPLOYEE_NVIEC))
                        {
                            string Result_send_email1 = string.Empty;
                            string Result_send_email2 = "";
                            string Result_send_email3 = "";
                            string Result_send_email4 = "";
                            string Result_send_email6 = string.Empty;

                            try
                            {
                                // N comes from NUMBER_OF_DAY_RESIGNED through Convert.ToInt32. The
                                // cut-off date is the server date moved by N days, at midnight.
                                var numberDateToDelete = Convert.ToInt32(mainSystem.SystemVars.GetValueByKeyField_SystemVariable("NUMBER_OF_DAY_RESIGNED"));
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime dtDelete_DATE = lastRunDate.AddDays(numberDateToDelete);
                                dtDelete_DATE = dtDelete_DATE.Date;
                                DateTime dtEffective_DATE = dtDelete_DATE;
                                // The query is string-table text around the NVIEC status value,
                                // and the same cut-off date is bound to both date parameters. The
                                // loop below reads the EMPLOYEE_ID column of its result.
                                var sql_del = StringTable.ReadString(7099) + Dm_Employee_Status.NVIEC + StringTable.ReadString(8195);
                                var dbStoreSQL_del = mainSystem.DbMain.GetSqlStringCommand(sql_del);
                                mainSystem.DbMain.AddInParameter(dbStoreSQL_del, "DeleteDate", DbType.Date, dtDelete_DATE);
                                mainSystem.DbMain.AddInParameter(dbStoreSQL_del, StringTable.ReadString(8654), DbType.Date, dtEffective_DATE);
                                DataTable dtEmployee = mainSystem.DbMain.LoadDataTable(dbStoreSQL_del, "Employee");

                                // All rows of HR_EMPLOYEE_PWD are read with no filter. Only
                                // DEVICE_TYPE is used, as the target serial number of each
                                // command.
                                string sql_pwd = "SELECT p.Standard, p.MDSD, p.DEVICE_TYPE " +
                                    "FROM HR_EMPLOYEE_PWD p";
                                var dbStoreSQL_pwd = mainSystem.DbMain.GetSqlStringCommand(sql_pwd);
                                DataTable dtPasswords = mainSystem.DbMain.LoadDataTable(dbStoreSQL_pwd, "Password");

                                // Either table being empty is reported through an exception text,
                                // so no command is queued and the log shows that text.
                                if (dtEmployee == null || dtEmployee.Rows.Count == 0) throw new Exception("ERR:NoDataNVIEC");
                                if (dtPasswords == null || dtPasswords.Rows.Count == 0) throw new Exception("ERR:NoDataPassword");
                                Hr_Device_Commands HrDeviceCommand = new Hr_Device_Commands(mainSystem, EmbeddedData.ReadInt32(1624) != 0);
                                // The first command id comes from Load_Device_commands_id with an
                                // embedded argument. Inside the loop, each command takes the
                                // current id, and the call with that id gives the id for the next
                                // command.
                                int HrDeviceCommand_id = HrDeviceCommand.Load_Device_commands_id(EmbeddedData.ReadInt32(1628));

                                // One DELETE_USERINFO command is queued per employee and per
                                // password row. For example, 3 employees and 4 password rows queue
                                // 12 commands, with repeats when rows share a DEVICE_TYPE.
                                foreach (DataRow row in dtEmployee.Rows)
                                {
                                    foreach (DataRow drEmployeePWD in dtPasswords.Rows)
                                    {
                                        HrDeviceCommand.Device_commands_id = HrDeviceCommand_id;
                                        HrDeviceCommand_id = HrDeviceCommand.Load_Device_commands_id(HrDeviceCommand_id);
                                        HrDeviceCommand.SerialNumber = drEmployeePWD["DEVICE_TYPE"].ToString();
                                        // Only the employee id is filled in the command; the other
                                        // arguments are empty strings or zero.
                                        HrDeviceCommand.Commands = HrDeviceCommand.Command_Str(Dm_Conmands_List.DELETE_USERINFO, row["EMPLOYEE_ID"].ToString(), "", "", "", "", "", 0, "", "");
                                        HrDeviceCommand.AddNew();
                                    }
                                }
                                // UpdateData runs once, after both loops.
                                HrDeviceCommand.UpdateData();
                            }
                            catch (Exception ex)
                            {
                                Result_send_email1 = ex.ToString();
                            }
                            finally
                            {
                                calculatorLog = new Hr_Calculate_Timer_Log(mainSystem, false);
                                lastRunDate = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(mainSystem);
                                DateTime Timework = new DateTime(lastRunDate.Year, lastRunDate.Month, lastRunDate.Day, hourService, minuteService, 0);
                                if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.Equals(Result_send_email1, string.Empty))
                                {
                                    Result_send_email1 = StringTable.ReadString(9441);
                                }
                                else if (Result_send_email6.Length > 1)
                                {
                                    Result_send_email1 = Result_send_email6;
                                }
                                calculatorLog.Logging(Timework, lastRunDate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                    Result_send_email1, Result_send_email2, Result_send_email3, Result_send_email4);
                                calculatorLog.UpdateData();
                                mainSystem.ExceptionManager.LogError(StringTable.ReadString(9522) + Result_send_email1);
                                Result_send_email1 = string.Empty;
                            }
                        }
                        #endregion
                    }
                }
                // isCalculating is cleared on normal completion, in the catch and again in the
                // finally, so it ends false on every path, including the day-gated returns.
                isCalculating = false;
            }
            catch (Exception ex)
            {
                isCalculating = false;
                // Reports failures outside the jobs' own handlers, such as a REPORT_TIME that is
                // not a date or a timekeeping flag that does not parse. No timer log row is
                // written for them.
                mainSystem.ExceptionManager.BackgroundProcessException(ex);
            }
            finally
            {
                isCalculating = false;
            }
        }
    }
}
