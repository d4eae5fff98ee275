using System;
using DevExpress.XtraReports.UI;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.HR
{
    public class Rpt_Warning_Contract_Exp : XtraReport
    {
        public Rpt_Warning_Contract_Exp(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
        {
            throw new NotImplementedException();
        }
    }

    public class Rpt_Alarm_Maternity_Leave : XtraReport
    {
        public Rpt_Alarm_Maternity_Leave(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
        {
            throw new NotImplementedException();
        }
    }

    public class Rpt_Hr_Edit_Position : XtraReport
    {
        public Rpt_Hr_Edit_Position(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
        {
            throw new NotImplementedException();
        }
    }
}
