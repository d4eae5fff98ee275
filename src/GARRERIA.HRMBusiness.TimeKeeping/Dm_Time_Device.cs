/*
 * Reads punches from time clocks through the TimeDevice SDK and stores them in HR_TIME_LOG.
 * GetZkAccess_TimeLog reads the delete-after-read switch from a system variable, picks the date
 * range and hands over to Download. Download connects, reads, and inserts all punches in one
 * transaction. It then clears the device if asked and disconnects in a finally. Results come back
 * through the ref arguments value and records alongside the bool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;
using HrmTimeService;
using TimeDevice;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    // The time clocks.
    public class Dm_Time_Device : BusinessBase
    {
        public Dm_Time_Device(GARRERIAMain mainSystem) : base(mainSystem, true, "DM_TIME_DEVICE", "SERIESID")
        {
        }

        protected override string SelectCommandText
        {
            get { return "SELECT * FROM DM_TIME_DEVICE ORDER BY SERIESID"; }
        }

        // PL (access-control) devices: the punches of date, or all of them when readAll.
        public bool GetZkAccess_TimeLog(int deviceId, string ipAddress, int comPort, string commKey, int timeOut, bool readAll,
            DateTime date, bool isService, ref string value, ref int records)
        {
            // The key comes from StringTable.ReadString(1404). The value's text must parse as a
            // boolean, otherwise this throws before any contact with the device.
            bool deleteEvent = Convert.ToBoolean(mainSystem.SystemVars.GetValueByKeyField_SystemVariable(StringTable.ReadString(1404)).ToString());
            // readAll passes DateTime.MinValue as the start, so the range runs from the earliest
            // date up to date; otherwise only the single day date is read.
            return Download(mainSystem, deviceId, ipAddress, comPort, commKey, readAll ? DateTime.MinValue : date, date, deleteEvent, ref value, ref records);
        }

        // Both kinds of device: reads the punches of the days fromDate..toDate, keeps the new ones in HR_TIME_LOG and clears
        // them on the device when deleteEvent. value = what happened, records = the number of punches read.
        internal static bool Download(GARRERIAMain mainSystem, int deviceId, string ipAddress, int port, string commKey, DateTime fromDate,
            DateTime toDate, bool deleteEvent, ref string value, ref int records)
        {
            TimeDeviceSdk device = new TimeDeviceSdk();
            // A failed connect returns before the try, so the finally and Disconnect do not run
            // for it.
            if (!device.Connect(ipAddress, port, commKey))
            {
                value = "Lỗi: " + device.LastError;
                return false;
            }
            try
            {
                List<TimeDeviceLog> logs = device.ReadTimeLog(fromDate, toDate);
                int added = 0;
                using (DbConnection connection = mainSystem.DbMain.CreateConnection())
                {
                    connection.Open();
                    using (DbTransaction transaction = connection.BeginTransaction())
                    {
                        foreach (TimeDeviceLog log in logs)
                        {
                            // ON CONFLICT DO NOTHING keeps re-read punches from doubling, because
                            // a punch already stored for the same employee and time makes
                            // ExecuteNonQuery return 0. Example: 10 punches read with 4 already
                            // stored gives added = 6.
                            DbCommand command = mainSystem.DbMain.GetSqlStringCommand("INSERT INTO HR_TIME_LOG (EMPLOYEE_ID, TIME_LOG, SERIESID)" +
                                " VALUES (:Employee_Id, :Time_Log, :SeriesId) ON CONFLICT (EMPLOYEE_ID, TIME_LOG) DO NOTHING");
                            mainSystem.DbMain.AddInParameter(command, "Employee_Id", DbType.String, log.EnrollNumber);
                            mainSystem.DbMain.AddInParameter(command, "Time_Log", DbType.DateTime2, log.Time);
                            mainSystem.DbMain.AddInParameter(command, "SeriesId", DbType.Int32, deviceId);
                            added += mainSystem.DbMain.ExecuteNonQuery(command, transaction);
                        }
                        // All inserts commit together. An exception before this line disposes the
                        // transaction uncommitted, which rolls back every insert, and the device
                        // is not cleared.
                        transaction.Commit();
                    }
                }
                if (deleteEvent)
                {
                    // Runs only after the commit, so punches are removed from the device only once
                    // they are stored.
                    device.DeleteTimeLog(fromDate, toDate);
                }
                // records is set only on success and otherwise keeps the caller's value.
                records = logs.Count;
                value = "Thành công: đọc " + logs.Count + " dòng, thêm mới " + added + " dòng" + (deleteEvent ? ", đã xóa trên máy" : "");
                return true;
            }
            catch (Exception ex)
            {
                value = "Lỗi: " + ex.Message;
                return false;
            }
            finally
            {
                device.Disconnect();
            }
        }
    }
}
