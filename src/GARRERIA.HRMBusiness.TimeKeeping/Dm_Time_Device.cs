using System;
using System.Data;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    // The time clocks.
    public class Dm_Time_Device : BusinessBase
    {
        public Dm_Time_Device(GARRERIAMain mainSystem) : base(mainSystem, "DM_TIME_DEVICE", "SERIESID")
        {
            LoadData();
        }

        protected override string SelectCommandText
        {
            get { return "SELECT * FROM DM_TIME_DEVICE ORDER BY SERIESID"; }
        }

        public bool GetZkAccess_TimeLog(int deviceId, string ipAddress, int comPort, string commKey, int timeOut, bool readAll,
            DateTime date, bool isService, ref string value, ref int globalID)
        {
            throw new NotImplementedException();
        }
    }
}
