/*
 * Keeps a connection string and parses its host and database name with Npgsql's builder, so an
 * unreadable string fails at construction.
 */
using Npgsql;

namespace TrackIt.DataAccess
{
    public class ConnectionInformation
    {
        public ConnectionInformation(string connectionString)
        {
            ConnectionString = connectionString;
            var builder = new NpgsqlConnectionStringBuilder(connectionString);
            Server = builder.Host;
            Database = builder.Database;
        }

        public string ConnectionString { get; private set; }

        public string Server { get; private set; }

        public string Database { get; private set; }
    }
}
