/*
 * Builds a report of time-permission rows joined to employee code and name, filtered by creator
 * and by start date. It has an optional layout and a title that also becomes the email subject.
 */
using System;
using System.Data;
using System.Data.Common;
using DevExpress.XtraReports.UI;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.HR
{
    // The time permissions createdUser made for the employees who join from fromDate to toDate.
    public class Rpt_Hr_Employee_Permission : XtraReport
    {
        public Rpt_Hr_Employee_Permission(GARRERIAMain mainSystem, string createdUser, string layoutFile, int n, DateTime fromDate, DateTime toDate, string s)
        {
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand(
                "SELECT E.EMPLOYEE_CODE, E.FULLNAME, P.PR_ORG_ID, P.TYPE_PERMISS, P.DATE_FROM, P.DATE_TO, P.STATUS_APPROVE " +
                "FROM HR_EMPLOYEE_TIME_PERMISSION P JOIN HR_EMPLOYEE E ON E.EMPLOYEE_ID = P.EMPLOYEE_ID " +
                "WHERE P.CREATED_USER = :CREATED_USER AND P.DATE_FROM BETWEEN :DATE_FROM AND :DATE_TO ORDER BY E.EMPLOYEE_CODE");
            mainSystem.DbMain.AddInParameter(command, "CREATED_USER", DbType.String, createdUser);
            // Times are dropped and BETWEEN is inclusive, so rows starting on either end day are
            // kept.
            mainSystem.DbMain.AddInParameter(command, "DATE_FROM", DbType.Date, fromDate.Date);
            mainSystem.DbMain.AddInParameter(command, "DATE_TO", DbType.Date, toDate.Date);
            DataSource = mainSystem.DbMain.LoadDataTable(command, "TMP_HR_EMPLOYEE_PERMISSION");
            // Only a non-empty path loads a layout.
            if (layoutFile != string.Empty)
            {
                LoadLayout(layoutFile);
            }
            // The title shows both dates as day/month/year.
            DisplayName = "Phân quyền chấm công nhân viên mới từ " + fromDate.ToString("dd/MM/yyyy") + " đến " + toDate.ToString("dd/MM/yyyy");
            ExportOptions.Email.Subject = DisplayName;
        }
    }
}
