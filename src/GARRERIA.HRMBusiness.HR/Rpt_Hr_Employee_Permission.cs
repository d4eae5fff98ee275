using System;
using DevExpress.XtraReports.UI;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.HR
{
    public class Rpt_Hr_Employee_Permission : XtraReport
    {
        public Rpt_Hr_Employee_Permission(GARRERIAMain mainSystem, string createdUser, string layoutFile, int n, DateTime fromDate, DateTime toDate, string s)
        {
            throw new NotImplementedException();
        }
    }
}
