/*
 * Three reports over NOTIFICATIONS_COMMAND that differ only in title, key column and selected
 * columns. The shared base loads an optional layout, pulls the keys out of a quoted filter string
 * and binds them as one array parameter.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using DevExpress.XtraReports.UI;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.HR
{
    // Common part of the notice reports: the NOTIFICATIONS_COMMAND rows whose keyColumn is one of the quoted values
    // of filter ("('E01','E02')"), under the layout of layoutFile.
    public abstract class Rpt_Notification_Base : XtraReport
    {
        protected Rpt_Notification_Base(GARRERIAMain mainSystem, string title, string layoutFile, object filter, string keyColumn, string columns)
        {
            DisplayName = title;
            // The caller deletes the layout file once it has exported a report to a file.
            if (File.Exists(layoutFile))
            {
                LoadLayout(layoutFile);
            }
            List<string> keys = new List<string>();
            // Each quoted value becomes a key, with doubled quotes undone: ('A''B','E02') gives
            // A'B and E02. A filter with no quoted value gives an empty array and so no rows.
            foreach (Match match in Regex.Matches(filter.ToString(), "'((?:[^']|'')*)'"))
            {
                keys.Add(match.Groups[1].Value.Replace("''", "'"));
            }
            // keyColumn and columns go into the SQL text as given, so they must be column names
            // and column lists of NOTIFICATIONS_COMMAND; only the keys travel as a parameter.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand("SELECT " + columns + " FROM NOTIFICATIONS_COMMAND WHERE " + keyColumn + " = ANY(:KEYS) ORDER BY MANV");
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "KEYS";
            parameter.Value = keys.ToArray();
            command.Parameters.Add(parameter);
            // The title doubles as the name of the loaded table.
            DataSource = mainSystem.DbMain.LoadDataTable(command, title);
        }
    }

    public class Rpt_Warning_Contract_Exp : Rpt_Notification_Base
    {
        /// <summary>
        /// The quoted aliases keep the Vietnamese headers as the result's column names.
        /// </summary>
        public Rpt_Warning_Contract_Exp(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
            : base(mainSystem, "Danh sách nhân viên sắp hết hạn hợp đồng", layoutFile, filter, "EMPLOYEE_CODE",
                "EMPLOYEE_CODE AS \"Mã NV\", FULLNAME AS \"Họ tên\", CONTRACT_TYPE_CODE AS \"Loại hợp đồng\", CONTRACT_TO_DATE AS \"Ngày hết hạn\"")
        {
        }
    }

    public class Rpt_Alarm_Maternity_Leave : Rpt_Notification_Base
    {
        public Rpt_Alarm_Maternity_Leave(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
            : base(mainSystem, "Danh sách nhân viên nghỉ thai sản", layoutFile, filter, "MATERNITY_MANV",
                "EMPLOYEE_CODE AS \"Mã NV\", FULLNAME AS \"Họ tên\", ALLOWANCE_START_DATE AS \"Ngày bắt đầu nghỉ\"")
        {
        }
    }

    public class Rpt_Hr_Edit_Position : Rpt_Notification_Base
    {
        public Rpt_Hr_Edit_Position(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
            : base(mainSystem, "Danh sách nhân viên thay đổi chức vụ", layoutFile, filter, "MANV",
                "EMPLOYEE_CODE AS \"Mã NV\", FULLNAME AS \"Họ tên\", POSITION_OLDCODE AS \"Chức vụ cũ\", POSITION_CODE AS \"Chức vụ mới\", UPDATE_JOB AS \"Ngày thay đổi\"")
        {
        }
    }
}
