using System;
using System.Data;
using GARRERIA.Base.Systems;
using GARRERIA.HRMBusiness.TimeKeeping;

namespace GARRERIA.HRMUI.TimeKeeping
{
    public partial class FrmOption_Send_TimeSheet_Print
    {
        private readonly GARRERIAMain mainSystem;
        private readonly Hr_Time_Work_V3 timeWork;

        public FrmOption_Send_TimeSheet_Print(GARRERIAMain mainSystem)
        {
            this.mainSystem = mainSystem;
        }

        public FrmOption_Send_TimeSheet_Print(GARRERIAMain mainSystem, Hr_Time_Work_V3 timeWork)
        {
            this.mainSystem = mainSystem;
            this.timeWork = timeWork;
        }

        public string Sent_Email(ref string resultList, ref int resultCount, Hr_Time_Work_V3 timeWork, DateTime date, bool sendEmployee,
            bool sendManager, string email, string sendTo, bool isService)
        {
            throw new NotImplementedException();
        }
    }

    public partial class FrmOption_Send_TimeSheet_V4_Print
    {
        private readonly GARRERIAMain mainSystem;
        private readonly Hr_Time_Work_V4 timeWork;

        public FrmOption_Send_TimeSheet_V4_Print(GARRERIAMain mainSystem)
        {
            this.mainSystem = mainSystem;
        }

        public FrmOption_Send_TimeSheet_V4_Print(GARRERIAMain mainSystem, Hr_Time_Work_V4 timeWork)
        {
            this.mainSystem = mainSystem;
            this.timeWork = timeWork;
        }

        public string Sent_Email(ref string resultList, ref int resultCount, Hr_Time_Work_V4 timeWork, DateTime date, bool sendEmployee,
            bool sendManager, bool sendHrAdmin, string email, string sendTo, bool isService)
        {
            throw new NotImplementedException();
        }
    }
}
