using System;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.JobOfferManagement
{
    public class Job_Transaction
    {
        public Job_Transaction(GARRERIAMain mainSystem, bool isLoad)
        {
            throw new NotImplementedException();
        }
    }
}
