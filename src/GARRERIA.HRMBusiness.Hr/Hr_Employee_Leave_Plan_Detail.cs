using System;
using System.Data;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.Hr
{
    public class Hr_Employee_Leave_Plan_Detail
    {
        public Hr_Employee_Leave_Plan_Detail(GARRERIAMain mainSystem, bool isLoad)
        {
            throw new NotImplementedException();
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public DataTable DataTable { get; private set; }

        public void LoadDataByPeriodPlan()
        {
            throw new NotImplementedException();
        }

        public void UpdateData()
        {
            throw new NotImplementedException();
        }
    }
}
