using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.JobOfferManagement
{
    public class Job_Transaction : BusinessBase
    {
        // isLoad: load the job transactions at once.
        public Job_Transaction(GARRERIAMain mainSystem, bool isLoad) : base(mainSystem, isLoad, "JOB_TRANSACTION", "ID")
        {
        }
    }
}
