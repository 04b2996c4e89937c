/*
 * Test-side access to the PostgreSQL test database through Npgsql, opening a new connection for
 * each statement with the application's configured connection string. Insert and Execute both go
 * through Scalar. Reset empties every public table and restarts identities, so ids start again at
 * 1.
 */
using System;
using System.Linq;
using Npgsql;

namespace TrackIt.Application.Web.SelfService.Tests
{
    /// <summary>
    /// The test database, which the test command made from the schema.
    /// </summary>
    public static class Database
    {
        public static void Reset()
        {
            // Builds one TRUNCATE over every table in the public schema inside a DO block; CASCADE
            // covers foreign keys and RESTART IDENTITY resets the sequences.
            Execute("DO $$ BEGIN EXECUTE (SELECT 'TRUNCATE ' || string_agg(quote_ident(tablename), ', ') || ' RESTART IDENTITY CASCADE' FROM pg_tables WHERE schemaname = 'public'); END $$");
        }

        /// <summary>
        /// Inserts a row whose columns are the values' properties and returns its id.
        /// </summary>
        public static int Insert(string table, object values, string keyColumn = "id")
        {
            var properties = values.GetType().GetProperties();
            // Columns and parameters both come from property names: new { name = "x" } on table t
            // gives INSERT INTO t (name) VALUES (@name) RETURNING id.
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2}) RETURNING {3}", table, string.Join(", ", properties.Select(p => p.Name)), string.Join(", ", properties.Select(p => "@" + p.Name)), keyColumn);
            // Null properties are sent as DBNull; the cast needs the key column to come back as an
            // integer.
            return (int)Scalar(sql, properties.Select(p => new NpgsqlParameter(p.Name, p.GetValue(values, null) ?? DBNull.Value)).ToArray());
        }

        public static object Scalar(string sql, params NpgsqlParameter[] parameters)
        {
            using (var connection = new NpgsqlConnection(TrackIt.DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Default.ConnectionString))
            {
                connection.Open();
                var command = new NpgsqlCommand(sql, connection);
                command.Parameters.AddRange(parameters);
                return command.ExecuteScalar();
            }
        }

        public static void Execute(string sql, params NpgsqlParameter[] parameters)
        {
            // Runs the statement through Scalar and drops the result.
            Scalar(sql, parameters);
        }
    }
}
