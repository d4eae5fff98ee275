using System;
using System.Data;
using System.Data.Common;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    // Day sheets (HR_TIME_WORK), calculation V3.
    public class Hr_Time_Work_V3 : BusinessBase
    {
        public Hr_Time_Work_V3(GARRERIAMain mainSystem, bool isLoad) : base(mainSystem, "HR_TIME_WORK", "EMPLOYEE_ID", "WORK_DATE")
        {
            Day_Start = DateTime.Today;
            Day_End = DateTime.Today;
            if (isLoad)
            {
                LoadData();
            }
        }

        public Hr_Time_Work_V3(GARRERIAMain mainSystem, DateTime dayStart, DateTime dayEnd) : base(mainSystem, "HR_TIME_WORK", "EMPLOYEE_ID", "WORK_DATE")
        {
            Day_Start = dayStart;
            Day_End = dayEnd;
        }

        public DateTime Day_Start { get; set; }
        public DateTime Day_End { get; set; }
        public string error { get; set; }
        public bool Is_diff_row { get; set; }
        public bool ReloadShift_oneMonth { get; set; }

        public override void LoadData()
        {
            LoadData(Hr_Time_Work_V4.SelectRange(mainSystem, Day_Start, Day_End));
        }

        public bool GetAllDataLogTimeAndCalculate(bool isService, DataTable employees, ref string message)
        {
            throw new NotImplementedException();
        }

        public bool Run_SQL_Scripts(string script, ref string message)
        {
            throw new NotImplementedException();
        }
    }

    // Day sheets (HR_TIME_WORK), calculation V4.
    public class Hr_Time_Work_V4 : BusinessBase
    {
        public Hr_Time_Work_V4(GARRERIAMain mainSystem, DateTime dayStart, DateTime dayEnd) : base(mainSystem, "HR_TIME_WORK", "EMPLOYEE_ID", "WORK_DATE")
        {
            Day_Start = dayStart;
            Day_End = dayEnd;
        }

        public DateTime Day_Start { get; set; }
        public DateTime Day_End { get; set; }
        public string TimeWorkTypeId { get; set; }

        public override void LoadData()
        {
            LoadData(SelectRange(mainSystem, Day_Start, Day_End));
        }

        // The day sheets of [dayStart, dayEnd].
        internal static DbCommand SelectRange(GARRERIAMain mainSystem, DateTime dayStart, DateTime dayEnd)
        {
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand(
                "SELECT * FROM HR_TIME_WORK WHERE WORK_DATE BETWEEN :Day_Start AND :Day_End ORDER BY WORK_DATE, EMPLOYEE_ID");
            mainSystem.DbMain.AddInParameter(command, "Day_Start", DbType.Date, dayStart.Date);
            mainSystem.DbMain.AddInParameter(command, "Day_End", DbType.Date, dayEnd.Date);
            return command;
        }

        public static void ServiceCalculateTimeWork(GARRERIAMain mainSystem, DateTime date, string timeWorkTypeId, string listEmployeeId,
            ref string result, string s2, string s3)
        {
            throw new NotImplementedException();
        }
    }
}
