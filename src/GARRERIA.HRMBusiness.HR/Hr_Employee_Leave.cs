using System;
using System.Data;
using System.Data.Common;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.HR
{
    public class Hr_Employee_Leave
    {
        public Hr_Employee_Leave(GARRERIAMain mainSystem, bool isLoad)
        {
            throw new NotImplementedException();
        }

        public Hr_Employee_Leave(GARRERIAMain mainSystem, bool isLoad, bool b)
        {
            throw new NotImplementedException();
        }

        public string Condittion { get; set; }
        public string Employee_id { get; set; }
        public DataTable DataTable { get; private set; }

        public void LoadData()
        {
            throw new NotImplementedException();
        }

        public void LoadDataByFrkey(object key)
        {
            throw new NotImplementedException();
        }

        public DataRow AddNew()
        {
            throw new NotImplementedException();
        }

        public void UpdateData()
        {
            throw new NotImplementedException();
        }

        public void UpdateData(DbTransaction transaction)
        {
            throw new NotImplementedException();
        }
    }

    public class Hr_Employee_Permission_Approval
    {
        public Hr_Employee_Permission_Approval(GARRERIAMain mainSystem, bool isLoad)
        {
            throw new NotImplementedException();
        }

        public DateTime Day_Start { get; set; }
        public DateTime Day_End { get; set; }
        public string Employee_Id { get; set; }
        public string Type_Permission { get; set; }
        public string Type_Table { get; set; }
        public string Status_Id { get; set; }
        public string Pr_Organization_Id { get; set; }
        public string Comments { get; set; }

        public void EmployeePremissionApprove_SP(ref string message)
        {
            throw new NotImplementedException();
        }
    }

    public class Hr_Employee_Travel_Bussiness_Detail
    {
        public Hr_Employee_Travel_Bussiness_Detail(GARRERIAMain mainSystem, bool isLoad)
        {
            throw new NotImplementedException();
        }

        public bool AutoUpdateEndDateTravel(DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }
    }
}
