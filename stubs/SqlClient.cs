// Stand-in for System.Data.SqlClient, as no SQL Server can be had here: only the members that
// Program.cs calls, each handing on to Microsoft.Data.Sqlite, which runs the query for real.
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>
    /// The catalog named by Initial Catalog is the SQLite file &lt;catalog&gt;.db in the working
    /// directory. It is opened as the main database, so that the reader's schema fills
    /// AllowDBNull and IsAutoIncrement, and attached again as dbo, SQL Server's default schema.
    /// </summary>
    public class SqlConnection : IDisposable
    {
        internal SqliteConnection Inner;

        public SqlConnection(string connectionString)
        {
            DbConnectionStringBuilder settings = new DbConnectionStringBuilder();
            settings.ConnectionString = connectionString;
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            sqlite.DataSource = settings["Initial Catalog"] + ".db";
            sqlite.Mode = SqliteOpenMode.ReadWrite;
            Inner = new SqliteConnection(sqlite.ToString());
        }

        public void Open()
        {
            Inner.Open();
            SqliteCommand attach = new SqliteCommand("ATTACH DATABASE $file AS dbo;", Inner);
            attach.Parameters.AddWithValue("$file", Inner.DataSource);
            attach.ExecuteNonQuery();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class SqlCommand
    {
        private SqliteCommand inner;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            inner = new SqliteCommand(cmdText, connection.Inner);
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(inner.ExecuteReader());
        }
    }

    public class SqlDataReader
    {
        private SqliteDataReader inner;

        internal SqlDataReader(SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public object this[int i]
        {
            get { return inner[i]; }
        }

        public DataTable GetSchemaTable()
        {
            return inner.GetSchemaTable();
        }

        public bool Read()
        {
            return inner.Read();
        }

        public void Close()
        {
            inner.Close();
        }
    }
}
