/*
 * Reads the device row's series, address, port and key number, passes them with the period to
 * Dm_Time_Device.Download, and returns its result.
 */
using System;
using System.Data;
using GARRERIA.Base.Systems;
using HrmTimeService;

namespace GARRERIA.HRMBusiness.TimeKeeping.Sdk
{
    public static class ConnectDeviceNew_SDK
    {
        // Attendance devices: the punches of the days fromDate..toDate of the device row.
        public static bool GetAttLogPeriod(GARRERIAMain mainSystem, DataRow deviceRow, DateTime fromDate, DateTime toDate, ref string value,
            bool isService, bool deleteEvent)
        {
            int keyNumber = Convert.ToInt32(deviceRow[StringTable.ReadString(1840)]);
            int records = 0;
            // A key number of zero or less is sent as an empty string, and the record count that
            // Download fills is not passed on.
            return Dm_Time_Device.Download(mainSystem, Convert.ToInt32(deviceRow["SERIESID"]), deviceRow["IPADDRESS"].ToString(),
                Convert.ToInt32(deviceRow["COM_PORT"]), keyNumber > 0 ? keyNumber.ToString() : "", fromDate, toDate, deleteEvent, ref value, ref records);
        }
    }
}
