using System;
using System.Data;

namespace GARRERIA.HRMUI.TimeKeeping
{
    public partial class FrmOption_Send_TimeSheet_Print
    {
        public string Send_Email_TimeKeeping(DataRow scheduleRow)
        {
            throw new NotImplementedException();
        }
    }

    public partial class FrmOption_Send_TimeSheet_V4_Print
    {
        public string Send_Email_Service_TimeKeeping(DataRow scheduleRow)
        {
            throw new NotImplementedException();
        }
    }
}
