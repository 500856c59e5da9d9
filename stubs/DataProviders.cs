// Stand-in for the Nolics ORMapper (served by no registry): its SQL data provider, here over SQLite
// through Mono.Data.Sqlite, since SQL Server is not to be had.
using System.Data;
using Mono.Data.Sqlite;
using Nolics.ORMapper.Base;

namespace Nolics.ORMapper.DataProviders
{
    public class SQLDataProvider : OdbDataProvider
    {
        private readonly string connectionString;

        public SQLDataProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }

        internal override IDbConnection Open()
        {
            SqliteConnection conn = new SqliteConnection(this.connectionString);
            conn.Open();
            return conn;
        }

        public Connection GetConnection()
        {
            return new Connection(Open());
        }

        public void ReleaseConnection(Connection conn)
        {
            conn.Close();
        }
    }

    /// <summary>
    /// An open connection lent by GetConnection until ReleaseConnection.
    /// </summary>
    public class Connection
    {
        private readonly IDbConnection connection;

        internal Connection(IDbConnection connection)
        {
            this.connection = connection;
        }

        public IDbCommand CreateCommand()
        {
            return this.connection.CreateCommand();
        }

        internal void Close()
        {
            this.connection.Dispose();
        }
    }
}
