/*
 * Extends the Enterprise Library Database with LoadDataTable, which fills a DataTable from a
 * command over a connection it opens itself. A stored-procedure command is first rewritten as a
 * query over a function call. Afterwards, the values of non-input parameters are copied back from
 * the result's first row.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace GARRERIA.Base.Database
{
    public class DbMain : Microsoft.Practices.EnterpriseLibrary.Data.Database
    {
        public DbMain(string connectionString, DbProviderFactory dbProviderFactory) : base(connectionString, dbProviderFactory)
        {
        }

        // A stored procedure runs as a set-returning function: SELECT * FROM name(param => :param, ...).
        // Its input and input-output parameters are its arguments; its output and input-output parameters take their
        // values from the result's first row, under their own names.
        public DataTable LoadDataTable(DbCommand command, string tableName)
        {
            DataTable table = new DataTable(tableName);
            DbCommand run = command;
            // For a stored procedure, the text command run is executed in its place. The caller's
            // command keeps its own parameter objects, and the loop after Fill writes output
            // values into those.
            if (command.CommandType == CommandType.StoredProcedure)
            {
                List<string> arguments = new List<string>();
                run = GetSqlStringCommand(string.Empty);
                foreach (DbParameter parameter in command.Parameters)
                {
                    if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput)
                    {
                        // Example: procedure fn with P_ID (Input) and P_OUT (Output) gives SELECT
                        // * FROM fn(P_ID => :P_ID). Output and ReturnValue parameters pass no
                        // argument.
                        arguments.Add(parameter.ParameterName + " => :" + parameter.ParameterName);
                        AddInParameter(run, parameter.ParameterName, parameter.DbType, parameter.Value);
                    }
                }
                run.CommandText = "SELECT * FROM " + command.CommandText + "(" + string.Join(", ", arguments) + ")";
            }
            // The connection lives only for the Fill and is disposed when the using block ends.
            using (DbConnection connection = CreateConnection())
            {
                connection.Open();
                run.Connection = connection;
                DbDataAdapter adapter = DbProviderFactory.CreateDataAdapter();
                adapter.SelectCommand = run;
                adapter.Fill(table);
            }
            // Runs for text commands as well. Every parameter that is not Input (Output,
            // InputOutput or ReturnValue) and matches a column name gets that column's first-row
            // value, or DBNull when no rows came back. The column is then removed, so the returned
            // table holds only the remaining columns.
            foreach (DbParameter parameter in command.Parameters)
            {
                if (parameter.Direction != ParameterDirection.Input && table.Columns.Contains(parameter.ParameterName))
                {
                    DataColumn column = table.Columns[parameter.ParameterName];
                    parameter.Value = table.Rows.Count > 0 ? table.Rows[0][column] : System.DBNull.Value;
                    table.Columns.Remove(column);
                }
            }
            return table;
        }
    }
}
