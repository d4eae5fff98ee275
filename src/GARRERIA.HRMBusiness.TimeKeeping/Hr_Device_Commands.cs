using System;
using System.Data;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    public class Hr_Device_Commands
    {
        public Hr_Device_Commands(GARRERIAMain mainSystem, bool isLoad)
        {
            throw new NotImplementedException();
        }

        public int Device_commands_id { get; set; }
        public string SerialNumber { get; set; }
        public string Commands { get; set; }

        public int Load_Device_commands_id(int id)
        {
            throw new NotImplementedException();
        }

        public string Command_Str(string command, string employeeId, string a, string b, string c, string d, string e, int n, string f, string g)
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
    }
}
