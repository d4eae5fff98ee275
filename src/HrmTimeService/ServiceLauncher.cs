/*
 * Process entry point: hands one TimeCalculate instance to ServiceBase.Run, and records any
 * exception escaping it through SaveLogError.
 */
using System;
using System.ServiceProcess;
using GARRERIA.Base.Systems;
using GARRERIA.HrmTimeCalculate;

namespace HrmTimeService
{
    static class ServiceLauncher
    {
        static void Main()
        {
            try
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                                new TimeCalculate()
                };
                ServiceBase.Run(ServicesToRun);
            }
            catch (Exception ex)
            {
                GARRERIAException.SaveLogError("Lỗi không xác định service: ", ex);
            }
        }
    }
}
