/*
 * Calculates day sheets in HR_TIME_WORK, one row per employee and WORK_DATE, from punches in
 * HR_TIME_LOG and shift times in HR_SHIFT. Hr_Time_Work_V4 holds the shared static steps:
 * SelectRange loads the sheets of a range, LoadEmployees and LoadShifts fetch the inputs, and
 * Calculate rewrites or adds sheet rows in memory. Hr_Time_Work_V3 keeps a cached shift table,
 * runs Calculate on its own DataTable, can skip rows whose figures did not change, and runs stored
 * SQL scripts afterwards. In both classes the sheets must be loaded before Calculate, and saving
 * goes through BusinessBase with key (EMPLOYEE_ID, WORK_DATE).
 */
using System;
using System.Data;
using System.Data.Common;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;
using HrmTimeService;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    // Day sheets (HR_TIME_WORK), calculation V3.
    public class Hr_Time_Work_V3 : BusinessBase
    {
        /// <summary>
        /// Cached HR_SHIFT table keyed by SHIFT_ID. It is read at the first LoadData and then kept,
        /// unless ReloadShift_oneMonth asks for a fresh read.
        /// </summary>
        private DataTable shifts;

        /// <summary>
        /// The non-loading base constructor is used so that Day_Start and Day_End are set before
        /// LoadData reads them.
        /// </summary>
        public Hr_Time_Work_V3(GARRERIAMain mainSystem, bool isLoad) : base(mainSystem, "HR_TIME_WORK", "EMPLOYEE_ID", "WORK_DATE")
        {
            Day_Start = DateTime.Today;
            Day_End = DateTime.Today;
            if (isLoad)
            {
                LoadData();
            }
        }

        /// <summary>
        /// Loads nothing, so LoadData must run before GetAllDataLogTimeAndCalculate, which needs
        /// both DataTable and the shift table.
        /// </summary>
        public Hr_Time_Work_V3(GARRERIAMain mainSystem, DateTime dayStart, DateTime dayEnd) : base(mainSystem, "HR_TIME_WORK", "EMPLOYEE_ID", "WORK_DATE")
        {
            Day_Start = dayStart;
            Day_End = dayEnd;
        }

        public DateTime Day_Start { get; set; }
        public DateTime Day_End { get; set; }
        // Problems met by the calculation and the scripts since it was last cleared.
        public string error { get; set; }
        // UpdateData writes only the rows whose figures differ from the loaded ones.
        public bool Is_diff_row { get; set; }
        /// <summary>
        /// When true, every LoadData reads the shifts again.
        /// </summary>
        public bool ReloadShift_oneMonth { get; set; }

        public override void LoadData()
        {
            LoadData(Hr_Time_Work_V4.SelectRange(mainSystem, Day_Start, Day_End));
            if (shifts == null || ReloadShift_oneMonth)
            {
                shifts = Hr_Time_Work_V4.LoadShifts(mainSystem);
            }
        }

        // employees: EMPLOYEE_ID, SHIFT_ID of the employees to calculate; null = every active employee.
        public bool GetAllDataLogTimeAndCalculate(bool isService, DataTable employees, ref string message)
        {
            string problems = string.Empty;
            // A null employee table means every active employee, with no filter. The count is
            // employees times days: 10 employees over 3 days give 30, absent days included.
            int count = Hr_Time_Work_V4.Calculate(mainSystem, DataTable, employees ?? Hr_Time_Work_V4.LoadEmployees(mainSystem, "", "", ""),
                shifts, Day_Start, Day_End, ref problems);
            // Problems pile up across calls, because nothing here clears error.
            error = error + problems;
            message = count == 0 ? "Không có nhân viên để tính công" : "Đã tính công " + count + " dòng" + problems;
            return count > 0;
        }

        /// <summary>
        /// Declared with new rather than override, so this filter runs only when the call is made
        /// through a Hr_Time_Work_V3 reference; a call through BusinessBase skips it.
        /// </summary>
        public new void UpdateData()
        {
            if (Is_diff_row)
            {
                foreach (DataRow row in DataTable.Rows)
                {
                    // Calculate rewrites every figure, which marks a row Modified even when the
                    // values are the same. AcceptChanges makes such a row Unchanged, so no UPDATE
                    // is sent for it.
                    if (row.RowState == DataRowState.Modified && !Is_Changed(row))
                    {
                        row.AcceptChanges();
                    }
                }
            }
            base.UpdateData();
        }

        /// <summary>
        /// Compares each column's Original and current values. Both are stored in the column's
        /// type, so a rewritten 5 equals the loaded 5, and DBNull equals DBNull.
        /// </summary>
        private static bool Is_Changed(DataRow row)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                if (!row[column, DataRowVersion.Original].Equals(row[column]))
                {
                    return true;
                }
            }
            return false;
        }

        // Runs the active post-calculation scripts (only the one named script when given) for the range,
        // then reloads the day sheets they changed. False when none ran.
        public bool Run_SQL_Scripts(string script, ref string message)
        {
            // An empty script runs every active script, while a name runs only that active script,
            // in ID order.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand(
                "SELECT SCRIPT_NAME, SQL_TEXT FROM HR_TIME_WORK_SCRIPT WHERE IS_ACTIVE = 1 AND (:Script = '' OR SCRIPT_NAME = :Script) ORDER BY ID");
            mainSystem.DbMain.AddInParameter(command, "Script", DbType.String, script);
            DataTable scripts = mainSystem.DbMain.LoadDataTable(command, "HR_TIME_WORK_SCRIPT");
            foreach (DataRow row in scripts.Rows)
            {
                // SQL_TEXT runs as stored, with Day_Start and Day_End offered as date parameters.
                // Each script is its own command, so a failure is recorded in message and error
                // and the next script still runs.
                DbCommand run = mainSystem.DbMain.GetSqlStringCommand(row["SQL_TEXT"].ToString());
                mainSystem.DbMain.AddInParameter(run, "Day_Start", DbType.Date, Day_Start.Date);
                mainSystem.DbMain.AddInParameter(run, "Day_End", DbType.Date, Day_End.Date);
                try
                {
                    mainSystem.DbMain.ExecuteNonQuery(run);
                    message = message + row["SCRIPT_NAME"] + ": Thành công; ";
                }
                catch (Exception ex)
                {
                    message = message + row["SCRIPT_NAME"] + ": Lỗi: " + ex.Message + "; ";
                    error = error + row["SCRIPT_NAME"] + ": " + ex.Message + "; ";
                }
            }
            if (scripts.Rows.Count > 0)
            {
                // The reload replaces DataTable, so calculated rows not yet saved by UpdateData
                // are no longer held; save them before running scripts.
                LoadData();
            }
            return scripts.Rows.Count > 0;
        }
    }

    // Day sheets (HR_TIME_WORK), calculation V4.
    public class Hr_Time_Work_V4 : BusinessBase
    {
        public Hr_Time_Work_V4(GARRERIAMain mainSystem, DateTime dayStart, DateTime dayEnd) : base(mainSystem, "HR_TIME_WORK", "EMPLOYEE_ID", "WORK_DATE")
        {
            Day_Start = dayStart;
            Day_End = dayEnd;
            // Starts at the all-shifts value, so LoadData adds no shift filter until
            // TimeWorkTypeId is changed.
            TimeWorkTypeId = StringTable.ReadString(2510);
        }

        public DateTime Day_Start { get; set; }
        public DateTime Day_End { get; set; }
        // The shift (SHIFT_ID) whose day sheets are loaded; StringTable 2510 = all shifts.
        public string TimeWorkTypeId { get; set; }

        public override void LoadData()
        {
            DbCommand command = SelectRange(mainSystem, Day_Start, Day_End);
            if (TimeWorkTypeId != StringTable.ReadString(2510))
            {
                // Inserts the filter before SelectRange's ORDER BY, giving ... BETWEEN :Day_Start
                // AND :Day_End AND SHIFT_ID = :Shift_Id ORDER BY WORK_DATE, EMPLOYEE_ID. It relies
                // on that exact " ORDER BY" text.
                command.CommandText = command.CommandText.Replace(" ORDER BY", " AND SHIFT_ID = :Shift_Id ORDER BY");
                mainSystem.DbMain.AddInParameter(command, "Shift_Id", DbType.String, TimeWorkTypeId);
            }
            LoadData(command);
        }

        // The day sheets of [dayStart, dayEnd].
        internal static DbCommand SelectRange(GARRERIAMain mainSystem, DateTime dayStart, DateTime dayEnd)
        {
            // Both ends are inclusive and times are dropped, so a one-day range loads exactly that
            // day's sheets.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand(
                "SELECT * FROM HR_TIME_WORK WHERE WORK_DATE BETWEEN :Day_Start AND :Day_End ORDER BY WORK_DATE, EMPLOYEE_ID");
            mainSystem.DbMain.AddInParameter(command, "Day_Start", DbType.Date, dayStart.Date);
            mainSystem.DbMain.AddInParameter(command, "Day_End", DbType.Date, dayEnd.Date);
            return command;
        }

        // Calculates and saves the day sheets of date: the employees of UserInfo.ListOrganizationID (PR_ORG_ID list,
        // StringTable 2505 = all), of the shift timeWorkTypeId (StringTable 2510 = all), of listEmployeeId ("" = all).
        public static void ServiceCalculateTimeWork(GARRERIAMain mainSystem, DateTime date, string timeWorkTypeId, string listEmployeeId,
            ref string result, string s2, string s3)
        {
            string organizations = mainSystem.UserInfo.ListOrganizationID;
            Hr_Time_Work_V4 timeWork = new Hr_Time_Work_V4(mainSystem, date, date);
            // Sheets of every shift for the day are loaded, but Calculate touches only the rows of
            // the filtered employees; the rest stay Unchanged and are not written.
            timeWork.LoadData();
            // A null organization list, or the all value, gives no organization filter; a null
            // employee list and the all-shifts value also become empty filters.
            DataTable employees = LoadEmployees(mainSystem, organizations == null || organizations == StringTable.ReadString(2505) ? "" : organizations,
                listEmployeeId ?? "", timeWorkTypeId == StringTable.ReadString(2510) ? "" : timeWorkTypeId);
            string problems = string.Empty;
            int count = Calculate(mainSystem, timeWork.DataTable, employees, LoadShifts(mainSystem), date, date, ref problems);
            // There is no diff filter here, so every calculated row is sent: as an INSERT when it
            // was added and as an UPDATE otherwise.
            timeWork.UpdateData();
            result = result + "Đã tính công ngày " + date.ToString("dd/MM/yyyy") + ": " + count + " dòng" + problems + "; ";
        }

        // Active employees with their shift; each filter is a comma list, "" = no filter.
        internal static DataTable LoadEmployees(GARRERIAMain mainSystem, string organizations, string employeeIds, string shiftId)
        {
            // Each filter is a comma list split by string_to_array, and an empty string switches
            // it off. Example: Orgs O1,O2 keeps employees of O1 or O2; spaces are kept, so O1, O2
            // would not match O2.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand("SELECT EMPLOYEE_ID, SHIFT_ID FROM HR_EMPLOYEE WHERE EMPLOYEE_STATUS = 'ACTIVE'" +
                " AND (:Orgs = '' OR PR_ORG_ID = ANY(string_to_array(:Orgs, ','))) AND (:Ids = '' OR EMPLOYEE_ID = ANY(string_to_array(:Ids, ',')))" +
                " AND (:Shift_Id = '' OR SHIFT_ID = :Shift_Id) ORDER BY EMPLOYEE_ID");
            mainSystem.DbMain.AddInParameter(command, "Orgs", DbType.String, organizations);
            mainSystem.DbMain.AddInParameter(command, "Ids", DbType.String, employeeIds);
            mainSystem.DbMain.AddInParameter(command, "Shift_Id", DbType.String, shiftId);
            return mainSystem.DbMain.LoadDataTable(command, "HR_EMPLOYEE");
        }

        internal static DataTable LoadShifts(GARRERIAMain mainSystem)
        {
            DataTable shifts = mainSystem.DbMain.LoadDataTable(mainSystem.DbMain.GetSqlStringCommand("SELECT * FROM HR_SHIFT"), "HR_SHIFT");
            // Keyed so that Calculate can find a shift with Rows.Find.
            shifts.PrimaryKey = new DataColumn[] { shifts.Columns["SHIFT_ID"] };
            return shifts;
        }

        // The one day-sheet rule of V3 and V4, for each employee and day of [dayStart, dayEnd]: TIME_IN / TIME_OUT = first / last
        // punch; against the shift: late = in after start, early = out before end, hours = from max(in, start) to min(out, end);
        // no punch = absent. Updates the day's row of sheets or adds it; returns the number of rows calculated.
        internal static int Calculate(GARRERIAMain mainSystem, DataTable sheets, DataTable employees, DataTable shifts,
            DateTime dayStart, DateTime dayEnd, ref string error)
        {
            // Groups the punches per employee and calendar day, taking the earliest as TIME_IN and
            // the latest as TIME_OUT, so a single punch gives equal in and out times.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand("SELECT EMPLOYEE_ID, CAST(TIME_LOG AS DATE) AS WORK_DATE, MIN(TIME_LOG) AS TIME_IN," +
                " MAX(TIME_LOG) AS TIME_OUT FROM HR_TIME_LOG WHERE TIME_LOG >= :Day_Start AND TIME_LOG < :Day_End GROUP BY EMPLOYEE_ID, CAST(TIME_LOG AS DATE)");
            mainSystem.DbMain.AddInParameter(command, "Day_Start", DbType.Date, dayStart.Date);
            // The range is half-open: for one day D the query takes TIME_LOG from D 00:00 up to
            // but not including D+1 00:00, so the whole last day counts.
            mainSystem.DbMain.AddInParameter(command, "Day_End", DbType.Date, dayEnd.Date.AddDays(1));
            DataTable punches = mainSystem.DbMain.LoadDataTable(command, "HR_TIME_LOG");
            punches.PrimaryKey = new DataColumn[] { punches.Columns["EMPLOYEE_ID"], punches.Columns["WORK_DATE"] };
            // Sets the key of the caller's table so Find works, and throws if the sheets hold two
            // rows for one employee and day.
            sheets.PrimaryKey = new DataColumn[] { sheets.Columns["EMPLOYEE_ID"], sheets.Columns["WORK_DATE"] };
            int count = 0;
            for (DateTime day = dayStart.Date; day <= dayEnd.Date; day = day.AddDays(1))
            {
                foreach (DataRow employee in employees.Rows)
                {
                    object[] key = new object[] { employee["EMPLOYEE_ID"], day };
                    DataRow punch = punches.Rows.Find(key);
                    // An employee with no shift, or whose shift id is missing from HR_SHIFT, gets
                    // null here and is measured against their own punches.
                    DataRow shift = employee["SHIFT_ID"] == DBNull.Value ? null : shifts.Rows.Find(employee["SHIFT_ID"]);
                    DataRow row = sheets.Rows.Find(key);
                    // A missing sheet is added, so UpdateData later INSERTs it; a found sheet is
                    // overwritten and becomes Modified.
                    if (row == null)
                    {
                        row = sheets.NewRow();
                        row["EMPLOYEE_ID"] = key[0];
                        row["WORK_DATE"] = day;
                        sheets.Rows.Add(row);
                    }
                    row["SHIFT_ID"] = employee["SHIFT_ID"];
                    // All figures are reset first, so a day whose punches are gone turns absent,
                    // with zero minutes and zero hours.
                    row["TIME_IN"] = punch == null ? DBNull.Value : punch["TIME_IN"];
                    row["TIME_OUT"] = punch == null ? DBNull.Value : punch["TIME_OUT"];
                    row["IS_ABSENT"] = punch == null ? 1 : 0;
                    row["LATE_MINUTES"] = 0;
                    row["EARLY_MINUTES"] = 0;
                    row["WORK_HOURS"] = 0m;
                    if (punch != null)
                    {
                        DateTime timeIn = (DateTime)punch["TIME_IN"];
                        DateTime timeOut = (DateTime)punch["TIME_OUT"];
                        // Shift times are TimeSpans added to the day. Without a shift, start and
                        // end are the punches themselves, giving zero late and early minutes and
                        // hours from in to out.
                        DateTime start = shift == null ? timeIn : day + (TimeSpan)shift["START_TIME"];
                        DateTime end = shift == null ? timeOut : day + (TimeSpan)shift["END_TIME"];
                        if (shift == null)
                        {
                            error = error + "; NV " + key[0] + " không có ca";
                        }
                        // Example: shift 08:00 to 17:00, in 08:12, out 16:45 gives late 12, early
                        // 15 and hours from 08:12 to 16:45, which is 8.55. Arriving at 07:50 gives
                        // late 0, with hours counted from 08:00. The int cast cuts partial
                        // minutes, so 12.9 becomes 12.
                        row["LATE_MINUTES"] = Math.Max(0, (int)(timeIn - start).TotalMinutes);
                        row["EARLY_MINUTES"] = Math.Max(0, (int)(end - timeOut).TotalMinutes);
                        row["WORK_HOURS"] = Math.Round((decimal)Math.Max(0, ((timeOut < end ? timeOut : end) - (timeIn > start ? timeIn : start)).TotalHours), 2);
                    }
                    // Every employee-day counts, absent ones included.
                    count++;
                }
            }
            return count;
        }
    }
}
