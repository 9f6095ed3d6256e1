/*
 * Holds one SQLite connection, opened in the constructor with the given date format and kind and
 * kept open until Dispose, and runs SQL text through it into DataTables.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// One open connection to a SQLite file, closed on Dispose.
    /// </summary>
    public class SqliteHelper : IDisposable
    {
        private SQLiteConnection connection;

        public SqliteHelper(string file, SQLiteDateFormats dateFormat, DateTimeKind dateKind)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = file;
            builder.DateTimeFormat = dateFormat;
            builder.DateTimeKind = dateKind;
            connection = new SQLiteConnection(builder.ConnectionString);
            // Because the connection opens here, an open failure throws from the constructor
            // before any query runs.
            connection.Open();
        }

        public DataTable ExecuteDataTable(string sql)
        {
            DataTable table = new DataTable();
            // A new command and adapter are made and disposed for each query, while the connection
            // stays open for the next one.
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return table;
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
