/*
 * Wraps one database table in an in-memory DataTable and writes its changes back as generated SQL.
 * A subclass passes the table name and its key columns. LoadData fills DataTable from
 * SelectCommandText or from any command, and AddNew and edits mark rows. UpdateData turns Added,
 * Modified and Deleted rows into INSERT ... RETURNING, UPDATE and DELETE statements, with :v_
 * parameters for values and :k_ parameters for keys. DataTable stays null until a load runs, so
 * AddNew and UpdateData need one first.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using GARRERIA.Base.Systems;

namespace GARRERIA.Base.Classes
{
    // Common base of the classes that wrap one table: LoadData fills DataTable, AddNew adds a row,
    // UpdateData writes the added, changed and deleted rows back, keyed by KeyColumns.
    public abstract class BusinessBase
    {
        protected readonly GARRERIAMain mainSystem;
        protected readonly string TableName;
        protected readonly string[] KeyColumns;

        protected BusinessBase(GARRERIAMain mainSystem, string tableName, params string[] keyColumns)
        {
            this.mainSystem = mainSystem;
            TableName = tableName;
            KeyColumns = keyColumns;
        }

        // isLoad: load the rows in the constructor; else start from an empty table.
        protected BusinessBase(GARRERIAMain mainSystem, bool isLoad, string tableName, params string[] keyColumns)
            : this(mainSystem, tableName, keyColumns)
        {
            // SelectCommandText is virtual and is read here, inside the base constructor, before
            // the subclass constructor body runs. An override used with isLoad true must therefore
            // not depend on fields or properties that the subclass constructor sets.
            LoadData(isLoad ? mainSystem.DbMain.GetSqlStringCommand(SelectCommandText) : EmptyCommand());
        }

        public DataTable DataTable { get; protected set; }

        protected virtual string SelectCommandText
        {
            get { return "SELECT * FROM " + TableName; }
        }

        /// <summary>
        /// Assigns a newly loaded table to DataTable, so unsaved changes held by the previous table
        /// are not written by a later UpdateData.
        /// </summary>
        public virtual void LoadData()
        {
            LoadData(mainSystem.DbMain.GetSqlStringCommand(SelectCommandText));
        }

        protected void LoadData(DbCommand command)
        {
            DataTable = mainSystem.DbMain.LoadDataTable(command, TableName);
        }

        // Loads no row: the table's columns only, for AddNew.
        protected DbCommand EmptyCommand()
        {
            // The condition 1 = 0 matches no row but still gives the table's columns.
            return mainSystem.DbMain.GetSqlStringCommand("SELECT * FROM " + TableName + " WHERE 1 = 0");
        }

        /// <summary>
        /// The new row is Added with each column at its default, usually DBNull; Insert leaves
        /// DBNull columns out of the statement, so database defaults fill them.
        /// </summary>
        public DataRow AddNew()
        {
            DataRow row = DataTable.NewRow();
            DataTable.Rows.Add(row);
            return row;
        }

        public void UpdateData()
        {
            using (DbConnection connection = mainSystem.DbMain.CreateConnection())
            {
                connection.Open();
                // All statements share one transaction, and Commit runs only if every row
                // succeeded. On an exception the transaction is disposed without Commit, and the
                // rows keep their states for another try.
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    UpdateData(transaction);
                    transaction.Commit();
                }
            }
            // Runs only after the commit: Added and Modified rows become Unchanged and Deleted
            // rows leave the table, so the next UpdateData does not write them again.
            DataTable.AcceptChanges();
        }

        /// <summary>
        /// Lets a caller write several tables in its own transaction. It does not call
        /// AcceptChanges, so after committing the caller has to accept the changes, or the same
        /// rows would be written again.
        /// </summary>
        public void UpdateData(DbTransaction transaction)
        {
            // Deleted rows remain in Rows until AcceptChanges, which is why this loop can still
            // see them and delete them.
            foreach (DataRow row in DataTable.Rows)
            {
                if (row.RowState == DataRowState.Added)
                {
                    Insert(row, transaction);
                }
                else if (row.RowState == DataRowState.Modified)
                {
                    // Every column is set, keys included, and the WHERE uses the original key
                    // values, so an edited key is changed in the database too.
                    Execute(row, "UPDATE " + TableName + " SET " + string.Join(", ", Assignments(row)) + KeyFilter(), transaction);
                }
                else if (row.RowState == DataRowState.Deleted)
                {
                    Execute(row, "DELETE FROM " + TableName + KeyFilter(), transaction);
                }
            }
        }

        private void Insert(DataRow row, DbTransaction transaction)
        {
            List<string> columns = new List<string>();
            // The text is set after the loop, once the non-null columns are known.
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand(string.Empty);
            foreach (DataColumn column in DataTable.Columns)
            {
                if (row[column] != System.DBNull.Value)
                {
                    columns.Add(column.ColumnName);
                    AddParameter(command, "v_" + column.ColumnName, row[column]);
                }
            }
            // Example: columns ID, NAME and NOTE with only NAME set, and KeyColumns ID, give
            // INSERT INTO T (NAME) VALUES (:v_NAME) RETURNING ID.
            command.CommandText = "INSERT INTO " + TableName + " (" + string.Join(", ", columns) + ") VALUES (:v_" +
                string.Join(", :v_", columns) + ") RETURNING " + string.Join(", ", KeyColumns);
            command.Connection = transaction.Connection;
            command.Transaction = transaction;
            using (DbDataReader reader = command.ExecuteReader())
            {
                // The returned values are copied into the key columns in KeyColumns order, so a
                // key generated by the database reaches the DataRow.
                if (reader.Read())
                {
                    for (int i = 0; i < KeyColumns.Length; i++)
                    {
                        row[KeyColumns[i]] = reader.GetValue(i);
                    }
                }
            }
        }

        /// <summary>
        /// Yields NAME = :v_NAME for each column; the :v_ names match the parameters that Execute
        /// adds.
        /// </summary>
        private IEnumerable<string> Assignments(DataRow row)
        {
            foreach (DataColumn column in DataTable.Columns)
            {
                yield return column.ColumnName + " = :v_" + column.ColumnName;
            }
        }

        /// <summary>
        /// Example: keys EMPLOYEE_ID and WORK_DATE give WHERE EMPLOYEE_ID = :k_EMPLOYEE_ID AND
        /// WORK_DATE = :k_WORK_DATE. The k_ prefix keeps key parameters apart from the v_
        /// parameters of the same columns.
        /// </summary>
        private string KeyFilter()
        {
            List<string> filter = new List<string>();
            foreach (string key in KeyColumns)
            {
                filter.Add(key + " = :k_" + key);
            }
            return " WHERE " + string.Join(" AND ", filter);
        }

        private void Execute(DataRow row, string sql, DbTransaction transaction)
        {
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand(sql);
            // A Deleted row has no current values and reading them throws, so DELETE gets only key
            // parameters.
            if (row.RowState != DataRowState.Deleted)
            {
                foreach (DataColumn column in DataTable.Columns)
                {
                    AddParameter(command, "v_" + column.ColumnName, row[column]);
                }
            }
            foreach (string key in KeyColumns)
            {
                // The Original version holds the values as loaded, so the WHERE finds the stored
                // row even after its key was edited. For a deleted row it is the only version
                // left.
                AddParameter(command, "k_" + key, row[key, DataRowVersion.Original]);
            }
            mainSystem.DbMain.ExecuteNonQuery(command, transaction);
        }

        /// <summary>
        /// Only the name and value are set; no DbType is given.
        /// </summary>
        private void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
