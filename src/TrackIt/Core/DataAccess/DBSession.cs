using System;
using System.Data;
using Npgsql;
using TrackIt.Core.Credential;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A database session of one client. Connect opens the connection and returns the session,
    /// whose Dispose ends that connect; the connection closes when the last connect ends or Close
    /// is called. Changes go in a transaction, begun by the first change, that SaveChanges or
    /// CommitTransaction commits; closing rolls back what was not committed.
    /// </summary>
    public class DBSession : IDisposable
    {
        private NpgsqlConnection _connection;
        private NpgsqlTransaction _transaction;
        private int _connectCount;

        private DBSession(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        public SecurityCredentials Credentials { get; private set; }

        public static DBSession OpenNew(SecurityCredentials credentials)
        {
            return new DBSession(credentials);
        }

        public DBSession Connect()
        {
            if (_connectCount++ == 0)
            {
                _connection = new NpgsqlConnection(TrackIt.DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Default.ConnectionString);
                _connection.Open();
            }
            return this;
        }

        public void Dispose()
        {
            if (_connectCount > 0 && --_connectCount == 0)
            {
                Close();
            }
        }

        /// <summary>
        /// May be called again on a closed session.
        /// </summary>
        public void Close()
        {
            _connectCount = 0;
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
                _transaction = null;
            }
        }

        public void BeginTransaction()
        {
            if (_transaction == null)
            {
                _transaction = _connection.BeginTransaction();
            }
        }

        public void CommitTransaction()
        {
            if (_transaction != null)
            {
                _transaction.Commit();
                _transaction = null;
            }
        }

        public void RollbackTransaction()
        {
            if (_transaction != null)
            {
                _transaction.Rollback();
                _transaction = null;
            }
        }

        public void SaveChanges()
        {
            CommitTransaction();
        }

        /// <summary>
        /// The activity that changes to work orders record while it is begun.
        /// </summary>
        internal int? AutoLogActivity { get; private set; }

        public void BeginAutoLogActivity(int activity)
        {
            AutoLogActivity = activity;
        }

        public void EndAutoLogActivity()
        {
            AutoLogActivity = null;
        }

        /// <summary>
        /// Runs at once, inside the open transaction if there is one, and returns the first value
        /// of the answer.
        /// </summary>
        internal object Execute(string sql, params object[] values)
        {
            return CreateCommand(sql, values).ExecuteScalar();
        }

        internal object ExecuteChange(string sql, params object[] values)
        {
            BeginTransaction();
            return Execute(sql, values);
        }

        internal DataTable Query(string sql, params object[] values)
        {
            var table = new DataTable();
            using (NpgsqlDataReader reader = CreateCommand(sql, values).ExecuteReader())
            {
                table.Load(reader);
            }
            return table;
        }

        /// <summary>
        /// The first row that the query of the one key (@p0) answers; ObjectNotFoundException,
        /// naming the object, when it answers none.
        /// </summary>
        internal DataRow QueryRow(string sql, object key, string objectName)
        {
            DataTable rows = Query(sql, key);
            if (rows.Rows.Count == 0)
            {
                throw new ObjectNotFoundException(objectName, key);
            }
            return rows.Rows[0];
        }

        /// <summary>
        /// The values are the parameters @p0, @p1, ... of the SQL text.
        /// </summary>
        private NpgsqlCommand CreateCommand(string sql, object[] values)
        {
            var command = new NpgsqlCommand(sql, _connection, _transaction);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}
