using System;
using System.Data;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.TimeKeeping.Sdk
{
    public static class ConnectDeviceNew_SDK
    {
        public static bool GetAttLogPeriod(GARRERIAMain mainSystem, DataRow deviceRow, DateTime fromDate, DateTime toDate, ref string value,
            bool isService, bool deleteEvent)
        {
            throw new NotImplementedException();
        }
    }
}
