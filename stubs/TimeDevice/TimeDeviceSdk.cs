// Stand-in for the time clocks' vendor SDKs (ZKTeco PullSDK "plcommpro" for PL access-control devices and the
// standalone SDK "zkemkeeper" for attendance devices), which only run against real devices on Windows.
// A device is the text file <IP address>.txt in the folder of the app setting TimeDeviceFolder; no file = the device
// cannot be reached. One punch per line: <enroll number>,<yyyy-MM-dd HH:mm:ss>.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TimeDevice
{
    public class TimeDeviceLog
    {
        public string EnrollNumber;
        public DateTime Time;
    }

    public class TimeDeviceSdk
    {
        public static string Folder = ConfigurationManager.AppSettings["TimeDeviceFolder"];

        private string file;

        public string LastError { get; private set; }

        /// <summary>
        /// commKey is ignored here, so any key connects; the vendor SDKs send it to the device as
        /// its communication password.
        /// </summary>
        public bool Connect(string ipAddress, int port, string commKey)
        {
            file = Path.Combine(Folder, ipAddress + ".txt");
            LastError = File.Exists(file) ? string.Empty : "Không kết nối được thiết bị " + ipAddress + ":" + port;
            return LastError.Length == 0;
        }

        // The punches of the days fromDate..toDate.
        public List<TimeDeviceLog> ReadTimeLog(DateTime fromDate, DateTime toDate)
        {
            return Read().Where(l => InRange(l, fromDate, toDate)).ToList();
        }

        // Clears the punches of the days fromDate..toDate on the device.
        public bool DeleteTimeLog(DateTime fromDate, DateTime toDate)
        {
            File.WriteAllLines(file, Read().Where(l => !InRange(l, fromDate, toDate))
                .Select(l => l.EnrollNumber + "," + l.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
            return true;
        }

        private static bool InRange(TimeDeviceLog log, DateTime fromDate, DateTime toDate)
        {
            return log.Time >= fromDate.Date && log.Time < toDate.Date.AddDays(1);
        }

        public void Disconnect()
        {
            file = null;
        }

        private IEnumerable<TimeDeviceLog> Read()
        {
            return File.ReadAllLines(file).Where(l => l.Trim().Length > 0).Select(l => l.Split(',')).Select(p => new TimeDeviceLog
            {
                EnrollNumber = p[0].Trim(),
                Time = DateTime.ParseExact(p[1].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            }).ToList();
        }
    }
}
