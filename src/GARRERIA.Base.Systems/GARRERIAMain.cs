/*
 * Holds the shared context of the service. RunHrmService reads the configuration of this assembly,
 * sets the log file and the timer interval, and builds the PostgreSQL DbMain from the HrmDatabase
 * connection string. It then loads the system variables and resource texts through DbMain. DbMain,
 * SystemVars and ResourceManager stay null until RunHrmService has run, while ExceptionManager and
 * UserInfo exist from construction. SystemVariables and ResourceManager each keep a table keyed on
 * its first column and answer lookups from memory. All logging ends in WriteLine, which appends
 * timestamped lines under a lock.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GARRERIA.Base.Database;
using Npgsql;

namespace GARRERIA.Base.Systems
{
    public class GARRERIAMain
    {
        public const string ConnectionStringName = "HrmDatabase";

        public Configuration fMain { get; private set; }
        public DbMain DbMain { get; private set; }
        public SystemVariables SystemVars { get; private set; }
        public UserInformation UserInfo { get; private set; }
        public ExceptionManager ExceptionManager { get; private set; }
        public ResourceManager ResourceManager { get; private set; }
        /// <summary>
        /// Starts at 60000 and is replaced by the Time_service_Calculate app setting when
        /// RunHrmService reads one.
        /// </summary>
        public double Time_service_Calculate { get; private set; }
        public string LogFile { get; private set; }

        public GARRERIAMain()
        {
            ExceptionManager = new ExceptionManager(this);
            UserInfo = new UserInformation();
            Time_service_Calculate = 60000;
        }

        public void RunHrmService()
        {
            // Opens the .config of the assembly holding this class, not of the host executable.
            // GetAppSetting reads from this object, so until this line runs it returns only its
            // defaults.
            fMain = ConfigurationManager.OpenExeConfiguration(typeof(GARRERIAMain).Assembly.Location);
            // Set before the try so failures inside it are logged to the configured file. The
            // default log sits beside the config file.
            LogFile = GetAppSetting("LogFile", Path.Combine(Path.GetDirectoryName(fMain.FilePath), "HrmTimeService.log"));
            try
            {
                Time_service_Calculate = Convert.ToDouble(GetAppSetting("Time_service_Calculate", Time_service_Calculate.ToString()));
                ConnectionStringSettings connection = fMain.ConnectionStrings.ConnectionStrings[ConnectionStringName];
                if (connection == null)
                {
                    throw new GARRERIAException("Không có chuỗi kết nối " + ConnectionStringName + " trong " + fMain.FilePath);
                }
                DbMain = new DbMain(connection.ConnectionString, NpgsqlFactory.Instance);
                // Order matters: SystemVariables and ResourceManager query through DbMain, so
                // DbMain must exist first. ResourceManager loads its table inside its constructor.
                SystemVars = new SystemVariables(this);
                SystemVars.LoadData();
                ResourceManager = new ResourceManager(this);
                UserInfo.ClientMachineName = Environment.MachineName;
                UserInfo.ClientIP = GetLocalIPv4();
                UserInfo.UserID = GetAppSetting("ServiceUserId", "SYSTEM");
                WriteToFile("RunHrmService: " + UserInfo.ClientMachineName + " - " + UserInfo.ClientIP);
            }
            catch (Exception ex)
            {
                // Logs the message, then rethrows so the caller still sees the failure.
                WriteToFile("RunHrmService --> " + ex.Message);
                throw;
            }
        }

        public string GetAppSetting(string key, string defaultValue)
        {
            KeyValueConfigurationElement element = fMain == null ? null : fMain.AppSettings.Settings[key];
            // A missing key and an empty value both yield defaultValue.
            return element == null || element.Value.Length == 0 ? defaultValue : element.Value;
        }

        private static string GetLocalIPv4()
        {
            foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                {
                    return address.ToString();
                }
            }
            return IPAddress.Loopback.ToString();
        }

        public DevExpress.XtraReports.UI.XtraReport ReportTemplate
        {
            // Each read builds a new, blank report instance.
            get { return new DevExpress.XtraReports.UI.XtraReport(); }
        }

        public string BuildParameterName(string name)
        {
            // Prefixes the ':' marker used by the named parameters in these queries, e.g.
            // EMPLOYEE_ID becomes :EMPLOYEE_ID.
            return ":" + name;
        }

        public void WriteToFile(string text)
        {
            WriteLine(LogFile, text);
        }

        public void SendNotificationMessage(string text)
        {
            // Only writes to the log file, the same as WriteToFile.
            WriteLine(LogFile, text);
        }

        /// <summary>
        /// Static, so writes from every instance and thread in this process are serialized.
        /// </summary>
        private static readonly object logLock = new object();

        public static void WriteLine(string logFile, string text)
        {
            if (string.IsNullOrEmpty(logFile))
            {
                // Fallback for writes made while LogFile is still unset, for example before
                // RunHrmService.
                logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HrmTimeService.log");
            }
            lock (logLock)
            {
                // Each entry is one line: local time as yyyy-MM-dd HH:mm:ss, a space, then the
                // text.
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// Key/value settings from SYS_VARIABLES, held in memory. LoadData must run before any lookup,
    /// since dataTable is null until then.
    /// </summary>
    public class SystemVariables
    {
        private readonly GARRERIAMain mainSystem;
        private DataTable dataTable;

        public SystemVariables(GARRERIAMain mainSystem)
        {
            this.mainSystem = mainSystem;
        }

        public void LoadData()
        {
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand("SELECT KEY_FIELD, VALUE_FIELD FROM SYS_VARIABLES");
            DataTable table = mainSystem.DbMain.LoadDataTable(command, "SYS_VARIABLES");
            // Makes KEY_FIELD the primary key so Rows.Find can search by it. Duplicate keys make
            // this assignment throw.
            table.PrimaryKey = new DataColumn[] { table.Columns[0] };
            // The table is swapped in only after loading succeeds, so a failed reload keeps the
            // previous values.
            dataTable = table;
        }

        public void PopulateSystemVars()
        {
            LoadData();
        }

        public object this[string key]
        {
            get { return GetValueByKeyField_SystemVariable(key); }
        }

        public object GetValueByKeyField_SystemVariable(string key)
        {
            // Returns VALUE_FIELD as stored (possibly DBNull), or null for an unknown key. Callers
            // that call ToString on the result therefore need the key to exist.
            DataRow row = dataTable.Rows.Find(key);
            return row == null ? null : row[1];
        }
    }

    public class UserInformation
    {
        public string ClientMachineName { get; set; }
        public string ClientIP { get; set; }
        public string UserID { get; set; }
        public string ListOrganizationID { get; set; }
        public string ListPrOrganizationID { get; set; }
    }

    /// <summary>
    /// Sends error reports to the service log. BackgroundProcessException writes the exception's
    /// full ToString, stack trace included.
    /// </summary>
    public class ExceptionManager
    {
        private readonly GARRERIAMain mainSystem;

        public ExceptionManager(GARRERIAMain mainSystem)
        {
            this.mainSystem = mainSystem;
        }

        public void LogError(string message)
        {
            mainSystem.WriteToFile(message);
        }

        public void BackgroundProcessException(Exception ex)
        {
            mainSystem.WriteToFile("Error: " + ex);
        }
    }

    /// <summary>
    /// Text resources from SYS_RESOURCES, loaded once in the constructor. GetString falls back to
    /// defaultText for an unknown name.
    /// </summary>
    public class ResourceManager
    {
        private readonly DataTable dataTable;

        public ResourceManager(GARRERIAMain mainSystem)
        {
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand("SELECT RESOURCE_KEY, RESOURCE_TEXT FROM SYS_RESOURCES");
            dataTable = mainSystem.DbMain.LoadDataTable(command, "SYS_RESOURCES");
            dataTable.PrimaryKey = new DataColumn[] { dataTable.Columns[0] };
        }

        public string GetString(string name, string defaultText)
        {
            DataRow row = dataTable.Rows.Find(name);
            // A DBNull RESOURCE_TEXT gives an empty string, not defaultText.
            return row == null ? defaultText : row[1].ToString();
        }
    }
}
