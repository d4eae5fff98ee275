/*
 * Three table wrappers over BusinessBase, each saved by ID. Hr_Employee_Leave loads leave rows
 * (the whole table, groups chosen by a condition, or rows by plan key) and gives the loaded
 * DataTable a separate in-memory key for lookups. The other two classes each run one set-based
 * UPDATE: one approves pending permission rows, the other ends trips.
 */
using System;
using System.Data;
using System.Data.Common;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.HR
{
    // Leave rows, keyed in DataTable by (EMPLOYEE_ID, FDATE, LOT_HR_STATUS).
    public class Hr_Employee_Leave : BusinessBase
    {
        /// <summary>
        /// With isLoad false no table is created, so LoadData or LoadDataByFrkey has to run before
        /// AddNew.
        /// </summary>
        public Hr_Employee_Leave(GARRERIAMain mainSystem, bool isLoad) : this(mainSystem, false, isLoad)
        {
        }

        // isNew: start from an empty table for AddNew; isLoad: load the rows of Condittion.
        public Hr_Employee_Leave(GARRERIAMain mainSystem, bool isNew, bool isLoad) : base(mainSystem, "HR_EMPLOYEE_LEAVE", "ID")
        {
            // The non-loading base constructor is used so that every load goes through Load and
            // gets the in-memory key. A load here runs before Condittion can be set, so it reads
            // the whole table; isLoad wins over isNew.
            if (isLoad)
            {
                LoadData();
            }
            else if (isNew)
            {
                Load(EmptyCommand());
            }
        }

        /// <summary>
        /// Text placed after HAVING. Rows are grouped by employee, status, start and end; the
        /// groups meeting Condittion are kept, and all rows of those groups are returned ordered by
        /// ID. Null selects the whole table.
        /// </summary>
        public string Condittion { get; set; }
        /// <summary>
        /// Read only by LoadDataByFrkey, so set it before calling that method.
        /// </summary>
        public string Employee_id { get; set; }

        // Condittion may hold aggregates (MAX(NGAY_APPLY)): it picks whole applications (employee, status, period).
        protected override string SelectCommandText
        {
            get
            {
                return Condittion == null ? base.SelectCommandText :
                    "SELECT * FROM HR_EMPLOYEE_LEAVE WHERE (EMPLOYEE_ID, LEAVE_STATUS, DAY_START, DAY_END) IN" +
                    " (SELECT EMPLOYEE_ID, LEAVE_STATUS, DAY_START, DAY_END FROM HR_EMPLOYEE_LEAVE" +
                    " GROUP BY EMPLOYEE_ID, LEAVE_STATUS, DAY_START, DAY_END HAVING " + Condittion + ") ORDER BY ID";
            }
        }

        public override void LoadData()
        {
            Load(mainSystem.DbMain.GetSqlStringCommand(SelectCommandText));
        }

        // The rows made for Employee_id from the leave plan key.
        public void LoadDataByFrkey(object key)
        {
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand(
                "SELECT * FROM HR_EMPLOYEE_LEAVE WHERE FR_KEY = :FR_KEY AND EMPLOYEE_ID = :EMPLOYEE_ID");
            mainSystem.DbMain.AddInParameter(command, "FR_KEY", DbType.Int32, key);
            mainSystem.DbMain.AddInParameter(command, "EMPLOYEE_ID", DbType.String, Employee_id);
            Load(command);
        }

        private void Load(DbCommand command)
        {
            LoadData(command);
            // This key is separate from KeyColumns (ID), which UpdateData uses. It serves
            // Rows.Find and rejects two rows with the same employee, day and status, and setting
            // it throws if loaded rows already repeat a triple.
            DataTable.PrimaryKey = new DataColumn[] { DataTable.Columns["EMPLOYEE_ID"], DataTable.Columns["FDATE"], DataTable.Columns["LOT_HR_STATUS"] };
            // AddNew puts the row in the table before its key is filled.
            foreach (DataColumn column in DataTable.PrimaryKey)
            {
                column.AllowDBNull = true;
            }
        }
    }

    public class Hr_Employee_Permission_Approval : BusinessBase
    {
        public Hr_Employee_Permission_Approval(GARRERIAMain mainSystem, bool isLoad) : base(mainSystem, isLoad, "HR_EMPLOYEE_PERMISSION_APPROVAL", "ID")
        {
        }

        public DateTime Day_Start { get; set; }
        public DateTime Day_End { get; set; }
        public string Employee_Id { get; set; }
        public string Type_Permission { get; set; }
        public string Type_Table { get; set; }
        public string Status_Id { get; set; }
        public string Pr_Organization_Id { get; set; }
        public string Comments { get; set; }

        // Gives Status_Id to the pending Type_Permission rows of the employees in Employee_Id ("a,b") starting in Day_Start..Day_End.
        public void EmployeePremissionApprove_SP(ref string message)
        {
            // Employee_Id "E01,E02" becomes the array {E01,E02}; spaces are kept, so "E01, E02"
            // would not match E02. The date cast drops the time, so a row starting late on Day_End
            // still counts. COALESCE treats a null STATUS_ID as pending, and only pending rows
            // change, so a second run leaves decided rows alone.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand(
                "UPDATE HR_EMPLOYEE_PERMISSION_APPROVAL SET STATUS_ID = :STATUS_ID, COMMENTS = :COMMENTS, APPROVED_DATE = LOCALTIMESTAMP" +
                " WHERE EMPLOYEE_ID = ANY (STRING_TO_ARRAY(:EMPLOYEE_ID, ',')) AND CAST(DAY_START AS DATE) BETWEEN :DAY_START AND :DAY_END" +
                " AND TYPE_PERMISSION = :TYPE_PERMISSION AND COALESCE(STATUS_ID, :PENDING) = :PENDING");
            mainSystem.DbMain.AddInParameter(command, "STATUS_ID", DbType.String, Status_Id);
            mainSystem.DbMain.AddInParameter(command, "COMMENTS", DbType.String, Comments);
            mainSystem.DbMain.AddInParameter(command, "EMPLOYEE_ID", DbType.String, Employee_Id);
            mainSystem.DbMain.AddInParameter(command, "DAY_START", DbType.Date, Day_Start);
            mainSystem.DbMain.AddInParameter(command, "DAY_END", DbType.Date, Day_End);
            mainSystem.DbMain.AddInParameter(command, "TYPE_PERMISSION", DbType.String, Type_Permission);
            mainSystem.DbMain.AddInParameter(command, "PENDING", DbType.String, GARRERIA.ShareBusiness.HR.Dm_Type_Premission_Approval.Pending);
            try
            {
                message = "Đã duyệt " + mainSystem.DbMain.ExecuteNonQuery(command) + " dòng";
            }
            catch (Exception ex)
            {
                message = "Lỗi: " + ex.Message;
                // The message is set before the rethrow, so the caller's ref string holds the
                // error text even though the exception still propagates.
                throw;
            }
        }
    }

    public class Hr_Employee_Travel_Bussiness_Detail : BusinessBase
    {
        public Hr_Employee_Travel_Bussiness_Detail(GARRERIAMain mainSystem, bool isLoad) : base(mainSystem, isLoad, "HR_EMPLOYEE_TRAVEL_BUSSINESS_DETAIL", "ID")
        {
        }

        // Ends the open trips whose DAY_END falls in start..end; true when any was ended.
        public bool AutoUpdateEndDateTravel(DateTime start, DateTime end)
        {
            // Only open trips (IS_END = 0) change. BETWEEN is inclusive and keeps the time part:
            // with end at midnight, a trip whose DAY_END is at 10:00 that same day stays open.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand("UPDATE HR_EMPLOYEE_TRAVEL_BUSSINESS_DETAIL SET IS_END = 1, END_DATE = LOCALTIMESTAMP" +
                " WHERE IS_END = 0 AND DAY_END BETWEEN :P_START AND :P_END");
            mainSystem.DbMain.AddInParameter(command, "P_START", DbType.DateTime2, start);
            mainSystem.DbMain.AddInParameter(command, "P_END", DbType.DateTime2, end);
            return mainSystem.DbMain.ExecuteNonQuery(command) > 0;
        }
    }
}
