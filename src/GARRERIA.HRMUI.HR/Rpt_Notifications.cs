using System;
using DevExpress.XtraReports.UI;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMUI.HR
{
    public class Rpt_Alarm_Employee_Birthday : XtraReport
    {
        public Rpt_Alarm_Employee_Birthday(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
        {
            throw new NotImplementedException();
        }
    }

    public class Rpt_Hr_Position_Exp : XtraReport
    {
        public Rpt_Hr_Position_Exp(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
        {
            throw new NotImplementedException();
        }
    }

    public class Rpt_Retirement_Age : XtraReport
    {
        public Rpt_Retirement_Age(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
        {
            throw new NotImplementedException();
        }
    }
}
