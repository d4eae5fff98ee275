/*
 * Shared plumbing for the service tests, which all use one database, one SMTP port, a fixed temp
 * config file and the static Db.Port; the assembly attribute therefore runs the tests one at a
 * time. Db opens a fresh Npgsql connection for each call, using the service's own connection
 * string with the port swapped, and UseFakeTimeDay moves the tests onto the faketime server.
 * Service wraps a TimeCalculate and calls its private members through reflection. RunScheduled
 * imitates one timer tick for a single schedule row. SmtpSink is a minimal SMTP server that
 * records the envelope recipients, the DATA text and the login of each message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using GARRERIA.Base.Systems;
using GARRERIA.HrmTimeCalculate;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HrmTimeService.Tests
{
    // The test database: the one the service's App.config names, or the same database on the PostgreSQL server
    // that runs under faketime (port 5433), whose date a test can move.
    public static class Db
    {
        public const int FakeTimePort = 5433;
        public const string FakeTimeFile = "/tmp/hrm_faketime";
        /// <summary>
        /// The default server port, replaced by FakeTimePort while a UseFakeTimeDay scope is open;
        /// it is read again on every connection.
        /// </summary>
        public static int Port = 5432;

        public static string ConnectionString
        {
            get
            {
                // Opens the config file that belongs to the service assembly, not the test host's
                // config, and reads its HrmDatabase connection string.
                NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(System.Configuration.ConfigurationManager
                    .OpenExeConfiguration(typeof(TimeCalculate).Assembly.Location).ConnectionStrings.ConnectionStrings["HrmDatabase"].ConnectionString);
                builder.Port = Port;
                return builder.ConnectionString;
            }
        }

        // Moves the faketime server's clock to the next day whose day of month is day, and the tests to that server.
        public static IDisposable UseFakeTimeDay(int day)
        {
            Port = FakeTimePort;
            // The offset is reset to zero first, so that Now below reads the server's real date
            // before the new offset is counted.
            File.WriteAllText(FakeTimeFile, "+0d");
            DateTime today = Now().Date;
            int offset = 0;
            // Counts days forward until the day of the month matches, with 0 if today already
            // matches. Example: on 28 January with day 2, the offset is 5 and the file gets +5d. A
            // day that never occurs, such as 32, never ends the loop.
            while (today.AddDays(offset).Day != day)
            {
                offset++;
            }
            File.WriteAllText(FakeTimeFile, "+" + offset + "d");
            // Disposing the returned object resets the offset and sends the tests back to port
            // 5432.
            return new Restore(() => { File.WriteAllText(FakeTimeFile, "+0d"); Port = 5432; });
        }

        private class Restore : IDisposable
        {
            private readonly Action action;

            public Restore(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                action();
            }
        }

        /// <summary>
        /// Each call opens and disposes its own connection, so no state or transaction is carried
        /// from one call to the next.
        /// </summary>
        public static void Exec(string sql, params object[] nameValues)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, nameValues))
            {
                command.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] nameValues)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, nameValues))
            {
                return command.ExecuteScalar();
            }
        }

        public static DataTable Table(string sql, params object[] nameValues)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, nameValues))
            {
                DataTable table = new DataTable();
                new NpgsqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        public static void SetSystemVariable(string key, string value)
        {
            // Upserts on KEY_FIELD; PostgreSQL's ON CONFLICT needs a unique constraint on that
            // column.
            Exec("INSERT INTO SYS_VARIABLES (KEY_FIELD, VALUE_FIELD) VALUES (@k, @v) ON CONFLICT (KEY_FIELD) DO UPDATE SET VALUE_FIELD = @v", "k", key, "v", value);
        }

        public static DateTime Now()
        {
            // The database server's time, which on the faketime server carries the day offset.
            return (DateTime)Scalar("SELECT LOCALTIMESTAMP");
        }

        private static NpgsqlConnection Open()
        {
            NpgsqlConnection connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] nameValues)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                // Pairs are parameter name then value; a null value becomes DBNull, so it binds as
                // SQL NULL.
                command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            }
            return command;
        }
    }

    // The service as ServiceLauncher builds it, with its GARRERIAMain; on the faketime server when Db.Port says so.
    public class Service
    {
        public readonly TimeCalculate TimeCalculate = new TimeCalculate();

        public Service()
        {
            // Only on the faketime server: the database handle of the main object is replaced with
            // one on that port, then the system variables and the calculator's data are reloaded
            // from it.
            if (Db.Port != 5432)
            {
                typeof(GARRERIAMain).GetProperty("DbMain").SetValue(Main, new GARRERIA.Base.Database.DbMain(Db.ConnectionString, NpgsqlFactory.Instance));
                Main.SystemVars.LoadData();
                ((GARRERIA.HRMBusiness.TimeKeeping.Hr_Calculate_Timer)Field("calculator")).LoadDataForServiceCalculate();
            }
        }

        public GARRERIAMain Main
        {
            get { return (GARRERIAMain)Field("mainSystem"); }
        }

        public object Field(string name)
        {
            // Reads a private instance field of TimeCalculate by name.
            return typeof(TimeCalculate).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TimeCalculate);
        }

        // OnStart as the service host calls it; the test then drives the ticks itself.
        public void Start()
        {
            // The empty string array is wrapped in an object array so it reaches OnStart as its
            // single argument rather than being spread as params.
            Invoke("OnStart", new object[] { new string[0] });
            ((System.Timers.Timer)Field("scheduleTimer")).Stop();
        }

        public void Invoke(string method, params object[] args)
        {
            try
            {
                typeof(TimeCalculate).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(TimeCalculate, args);
            }
            catch (TargetInvocationException ex)
            {
                // The real exception from the private method is rethrown in place of the
                // reflection wrapper, so asserts and test output show it; its original stack trace
                // is replaced.
                throw ex.InnerException;
            }
        }

        // Puts one schedule row at the database server's current minute (other columns set through "COLUMN", value pairs),
        // runs CalculateTimekeeping as a timer tick does, and removes the row again. Returns the run-log rows it wrote.
        public DataTable RunScheduled(string menuReportId, params object[] columnValues)
        {
            DateTime now = Db.Now();
            // The row's time and the tick must fall in the same minute. From second 55 on, the
            // method waits into the next minute: at second 57 it sleeps 4 seconds and resumes at
            // second 1.
            if (now.Second >= 55)
            {
                Thread.Sleep((61 - now.Second) * 1000);
            }
            int lastLogId = Convert.ToInt32(Db.Scalar("SELECT COALESCE(MAX(ID), 0) FROM HR_CALCULATE_TIMER_LOG"));
            // All schedule rows are removed first, so this row is the only one the tick can run.
            Db.Exec("DELETE FROM HR_CALCULATE_TIMER");
            object id = Db.Scalar("INSERT INTO HR_CALCULATE_TIMER (MENU_REPORT_ID, REPORT_TIME) VALUES (@menu, LOCALTIMESTAMP) RETURNING ID", "menu", menuReportId);
            for (int i = 0; i < columnValues.Length; i += 2)
            {
                // Column names go into the SQL text, and the values go in as parameters.
                Db.Exec("UPDATE HR_CALCULATE_TIMER SET " + columnValues[i] + " = @v WHERE ID = @id", "v", columnValues[i + 1], "id", id);
            }
            try
            {
                ((GARRERIA.HRMBusiness.TimeKeeping.Hr_Calculate_Timer)Field("calculator")).LoadDataForServiceCalculate();
                TimeCalculate.CalculateTimekeeping();
            }
            finally
            {
                // The row is removed even when the calculation throws, so no schedule row is left
                // for a later test.
                Db.Exec("DELETE FROM HR_CALCULATE_TIMER");
            }
            // Only log rows newer than the ID read before the run come back; an empty table means
            // the tick ran nothing.
            return Db.Table("SELECT * FROM HR_CALCULATE_TIMER_LOG WHERE ID > @id ORDER BY ID", "id", lastLogId);
        }
    }

    // A local SMTP server on the port of the system variable MailServerPort; keeps every message it receives,
    // with the user that logged in (AUTH LOGIN).
    public class SmtpSink : IDisposable
    {
        public class Message
        {
            public List<string> Recipients = new List<string>();
            public string Data = string.Empty;
            public string Login = string.Empty;
        }

        private readonly TcpListener listener;
        private readonly Thread thread;
        public readonly List<Message> Messages = new List<Message>();

        public SmtpSink()
        {
            // Listens on the same port the service reads from MailServerPort, so the service's
            // mails reach this sink.
            int port = Convert.ToInt32(Db.Scalar("SELECT VALUE_FIELD FROM SYS_VARIABLES WHERE KEY_FIELD = 'MailServerPort'"));
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // A background thread does not keep the test process alive once the tests end.
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public List<Message> To(string address)
        {
            lock (Messages)
            {
                // The lock is needed because the serve thread adds messages while the test thread
                // reads them; addresses are compared without regard to case.
                return Messages.FindAll(m => m.Recipients.Exists(r => r.Equals(address, StringComparison.OrdinalIgnoreCase)));
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Clients are handled one at a time. The loop ends only when Dispose stops the
                    // listener, which makes AcceptTcpClient throw one of the exceptions caught
                    // below.
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        Session(client);
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Session(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            writer.WriteLine("220 localhost ready");
            Message message = new Message();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // The command verb is the first four characters in upper case, so "rcpt to:" and
                // "RCPT TO:" are handled alike.
                string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                if (verb == "EHLO")
                {
                    writer.WriteLine("250-localhost");
                    writer.WriteLine("250 AUTH LOGIN");
                }
                else if (verb == "AUTH")
                {
                    string[] words = line.Split(' ');
                    // With only "AUTH LOGIN", the client sends the user name on its own line after
                    // this prompt; with three words, the user name is the third word.
                    if (words.Length < 3)
                    {
                        writer.WriteLine("334 VXNlcm5hbWU6");
                    }
                    message.Login = Encoding.UTF8.GetString(Convert.FromBase64String(words.Length < 3 ? reader.ReadLine() : words[2]));
                    writer.WriteLine("334 UGFzc3dvcmQ6");
                    // The password line is read and discarded, and every login is accepted.
                    reader.ReadLine();
                    writer.WriteLine("235 OK");
                }
                else if (verb == "RCPT")
                {
                    // Keeps the text after the colon without its angle brackets: RCPT
                    // TO:<a@localhost> becomes a@localhost. Because this is the envelope, blind
                    // copies are recorded here too.
                    message.Recipients.Add(line.Substring(line.IndexOf(':') + 1).Trim().Trim('<', '>'));
                    writer.WriteLine("250 OK");
                }
                else if (verb == "DATA")
                {
                    writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                    StringBuilder data = new StringBuilder();
                    // Lines are collected until a line that holds only a dot, and the DATA text is
                    // kept as the client sent it.
                    while ((line = reader.ReadLine()) != null && line != ".")
                    {
                        data.AppendLine(line);
                    }
                    message.Data = data.ToString();
                    lock (Messages)
                    {
                        Messages.Add(message);
                    }
                    // A fresh message for the next DATA in the same session, carrying over the
                    // login.
                    message = new Message { Login = message.Login };
                    writer.WriteLine("250 OK");
                }
                else if (verb == "QUIT")
                {
                    writer.WriteLine("221 Bye");
                    return;
                }
                else
                {
                    // Every other command, such as MAIL FROM or RSET, is accepted without being
                    // recorded.
                    writer.WriteLine("250 OK");
                }
            }
        }

        public void Dispose()
        {
            // Stopping the listener ends the serve loop and frees the port for the next sink.
            listener.Stop();
        }
    }
}
