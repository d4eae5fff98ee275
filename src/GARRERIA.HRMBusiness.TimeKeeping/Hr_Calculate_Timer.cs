using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    // The service's schedule: one row per task (MENU_REPORT_ID) with its time and days.
    public class Hr_Calculate_Timer : BusinessBase
    {
        public Hr_Calculate_Timer(GARRERIAMain mainSystem) : base(mainSystem, true, "HR_CALCULATE_TIMER", "ID")
        {
        }

        public void LoadDataForServiceCalculate()
        {
            LoadData();
        }
    }
}
