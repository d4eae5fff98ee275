/*
 * Wraps the leave plan details and loads those whose FDATE lies in a set period.
 */
using System;
using System.Data;
using System.Data.Common;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.Hr
{
    // Leave plan details: one row per employee and planned day.
    public class Hr_Employee_Leave_Plan_Detail : BusinessBase
    {
        /// <summary>
        /// With isLoad true the whole table is read, before Start and End can be set.
        /// </summary>
        public Hr_Employee_Leave_Plan_Detail(GARRERIAMain mainSystem, bool isLoad) : base(mainSystem, isLoad, "HR_EMPLOYEE_LEAVE_PLAN_DETAIL", "ID")
        {
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        // The details whose day falls in Start..End.
        public void LoadDataByPeriodPlan()
        {
            // Set Start and End first: both default to DateTime.MinValue, and BETWEEN includes the
            // end day.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand(
                "SELECT * FROM HR_EMPLOYEE_LEAVE_PLAN_DETAIL WHERE FDATE BETWEEN :P_START AND :P_END ORDER BY ID");
            mainSystem.DbMain.AddInParameter(command, "P_START", DbType.Date, Start);
            mainSystem.DbMain.AddInParameter(command, "P_END", DbType.Date, End);
            LoadData(command);
        }
    }
}
