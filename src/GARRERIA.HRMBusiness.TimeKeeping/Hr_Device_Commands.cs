using System;
using System.Data;
using GARRERIA.Base.Classes;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    // The queue of commands for the time clocks. isLoad: load the queue in the constructor; else start from an empty table.
    public class Hr_Device_Commands : BusinessBase
    {
        public Hr_Device_Commands(GARRERIAMain mainSystem, bool isLoad) : base(mainSystem, isLoad, "HR_DEVICE_COMMANDS", "DEVICE_COMMANDS_ID")
        {
        }

        public int Device_commands_id { get; set; }
        public string SerialNumber { get; set; }
        public string Commands { get; set; }

        // The next free command id after id and after every id already in the queue.
        public int Load_Device_commands_id(int id)
        {
            // MAX covers only rows saved in the database, not rows added in memory. An empty table
            // gives DBNull, taken as 0. For example, id 5 with max 3 gives 6, and id 2 with max 7
            // gives 8.
            object maxId = mainSystem.DbMain.ExecuteScalar(mainSystem.DbMain.GetSqlStringCommand("SELECT MAX(DEVICE_COMMANDS_ID) FROM HR_DEVICE_COMMANDS"));
            return Math.Max(id, maxId == null || maxId == DBNull.Value ? 0 : Convert.ToInt32(maxId)) + 1;
        }

        // command is a Dm_Conmands_List text with the places {0} = employee id, {1}..{9} = the other arguments.
        public string Command_Str(string command, string employeeId, string a, string b, string c, string d, string e, int n, string f, string g)
        {
            // string.Format gets nine values for {0}..{8}, with n as an int. A placeholder past
            // {8} throws FormatException.
            return string.Format(command, employeeId, a, b, c, d, e, n, f, g);
        }

        /// <summary>
        /// Hides the base AddNew, so set Device_commands_id, SerialNumber and Commands first. A
        /// call through a BusinessBase reference gets the base method without these fields.
        /// </summary>
        public new DataRow AddNew()
        {
            DataRow row = base.AddNew();
            row["DEVICE_COMMANDS_ID"] = Device_commands_id;
            row["SERIAL_NUMBER"] = SerialNumber;
            row["COMMANDS"] = Commands;
            return row;
        }
    }
}
