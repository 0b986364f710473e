using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace SAS
{
    /// <summary>
    /// Inserts rows into one table of an open SQLite connection. The columns are added in order
    /// with AddParameter, then each Insert binds one row to a statement prepared once. The rows are
    /// written in transactions committed every CommitMax rows; Flush commits the rest and releases
    /// the statement.
    /// </summary>
    public class SQLiteBulkInsert
    {
        private const int CommitMax = 10000;

        private readonly SQLiteConnection connection;
        private readonly string tableName;
        private readonly List<string> columnNames = new List<string>();
        private readonly SQLiteCommand command = new SQLiteCommand();
        private SQLiteTransaction transaction;
        private bool prepared;
        private int pendingRows;

        public SQLiteBulkInsert(SQLiteConnection conn, string table)
        {
            connection = conn;
            tableName = table;
        }

        public void AddParameter(string name, DbType type)
        {
            // Positional names, because column names may hold any character.
            command.Parameters.Add(new SQLiteParameter("@p" + columnNames.Count, type));
            columnNames.Add(name);
        }

        public void Insert(object[] values)
        {
            if (transaction == null)
            {
                transaction = connection.BeginTransaction();
                command.Connection = connection;
                command.Transaction = transaction;
            }

            if (!prepared)
            {
                // The table is quoted as in CsSQL.QuoteName, the columns bracketed as in CreateTABLE.
                command.CommandText = "INSERT INTO \"" + tableName.Replace("\"", "\"\"") + "\" ("
                    + string.Join(", ", columnNames.Select(c => "[" + c + "]")) + ") VALUES ("
                    + string.Join(", ", columnNames.Select((c, i) => "@p" + i)) + ")";
                command.Prepare();
                prepared = true;
            }

            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters[i].Value = values[i] ?? DBNull.Value;
            }
            command.ExecuteNonQuery();

            if (++pendingRows >= CommitMax)
            {
                Commit();
            }
        }

        public void Flush()
        {
            Commit();
            command.Dispose();
        }

        private void Commit()
        {
            if (transaction == null)
                return;

            transaction.Commit();
            transaction.Dispose();
            transaction = null;
            pendingRows = 0;
        }
    }
}
