using System;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMUI.Systems
{
    public class HRM_Send_Email_Log
    {
        public HRM_Send_Email_Log(GARRERIAMain mainSystem)
        {
            throw new NotImplementedException();
        }

        public void Send(int dayCount)
        {
            throw new NotImplementedException();
        }
    }
}
