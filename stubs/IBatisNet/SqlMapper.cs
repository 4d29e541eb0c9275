// Stand-in for the iBATIS.NET DataMapper entry points the program calls: ISqlMapper with its
// transactions, Insert/Update/Delete/QueryFor*, LocalSession, CreateSqlMapSession and
// GetMappedStatement, and the session (ISqlMapSession) over a System.Data.SQLite connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading;
using IBatisNet.Common;
using IBatisNet.DataMapper.Exceptions;
using IBatisNet.DataMapper.MappedStatements;

namespace IBatisNet.DataMapper
{
    public interface ISqlMapSession : IDalSession
    {
    }

    public interface ISqlMapper
    {
        IDataSource DataSource { get; }
        /// <summary>The session of the transaction open on this thread, or null.</summary>
        ISqlMapSession LocalSession { get; }
        ISqlMapSession CreateSqlMapSession();
        ISqlMapSession BeginTransaction();
        void CommitTransaction();
        void RollBackTransaction();
        IMappedStatement GetMappedStatement(string id);
        object Insert(string statementName, object parameterObject);
        int Update(string statementName, object parameterObject);
        int Delete(string statementName, object parameterObject);
        object QueryForObject(string statementName, object parameterObject);
        T QueryForObject<T>(string statementName, object parameterObject);
        IList QueryForList(string statementName, object parameterObject);
        IList<T> QueryForList<T>(string statementName, object parameterObject);
        IDictionary QueryForDictionary(string statementName, object parameterObject, string keyProperty);
        IDictionary<K, V> QueryForDictionary<K, V>(string statementName, object parameterObject, string keyProperty);
        IDictionary QueryForDictionary(string statementName, object parameterObject, string keyProperty, string valueProperty);
        IDictionary<K, V> QueryForDictionary<K, V>(string statementName, object parameterObject, string keyProperty, string valueProperty);
    }

    /// <summary>
    /// One connection to the data source, opened on demand, with at most one transaction.
    /// </summary>
    public class SqlMapSession : ISqlMapSession
    {
        private readonly SqlMapper mapper;
        private SQLiteConnection connection;
        private SQLiteTransaction transaction;

        public SqlMapSession(SqlMapper mapper)
        {
            this.mapper = mapper;
        }

        public IDbConnection Connection
        {
            get
            {
                if (this.connection == null)
                    this.connection = new SQLiteConnection(this.mapper.DataSource.ConnectionString);
                return this.connection;
            }
        }

        public void OpenConnection()
        {
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
        }

        public void CloseConnection()
        {
            if (this.transaction != null)
            {
                this.transaction.Dispose();
                this.transaction = null;
            }
            if (this.connection != null)
            {
                this.connection.Dispose();
                this.connection = null;
            }
        }

        public void BeginTransaction()
        {
            OpenConnection();
            this.transaction = this.connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            try
            {
                this.transaction.Commit();
            }
            finally
            {
                CloseConnection();
            }
        }

        public void RollBackTransaction()
        {
            try
            {
                this.transaction.Rollback();
            }
            finally
            {
                CloseConnection();
            }
        }

        public IDbCommand CreateCommand(CommandType commandType)
        {
            IDbCommand command = Connection.CreateCommand();
            command.CommandType = commandType;
            command.Transaction = this.transaction;
            return command;
        }

        public IDbDataAdapter CreateDataAdapter(IDbCommand command)
        {
            return new SQLiteDataAdapter((SQLiteCommand)command);
        }
    }

    /// <summary>
    /// A configured mapper: the statements of its sqlMapConfig and one data source. Transactions
    /// belong to the calling thread.
    /// </summary>
    public class SqlMapper : ISqlMapper
    {
        private readonly IDictionary<string, MappedStatement> statements;
        private readonly DataSource dataSource;
        private readonly ThreadLocal<SqlMapSession> localSession = new ThreadLocal<SqlMapSession>();

        internal SqlMapper(DataSource dataSource, IDictionary<string, MappedStatement> statements)
        {
            this.dataSource = dataSource;
            this.statements = statements;
        }

        public IDataSource DataSource { get { return this.dataSource; } }

        public ISqlMapSession LocalSession { get { return this.localSession.Value; } }

        public ISqlMapSession CreateSqlMapSession()
        {
            return new SqlMapSession(this);
        }

        public ISqlMapSession BeginTransaction()
        {
            if (this.localSession.Value != null)
                throw new DataMapperException("SqlMap could not invoke BeginTransaction(). A transaction is already started on this thread.");
            var session = new SqlMapSession(this);
            session.BeginTransaction();
            this.localSession.Value = session;
            return session;
        }

        public void CommitTransaction()
        {
            var session = TakeLocalSession("CommitTransaction");
            session.CommitTransaction();
        }

        public void RollBackTransaction()
        {
            var session = TakeLocalSession("RollBackTransaction");
            session.RollBackTransaction();
        }

        /// <summary>The thread's transaction session, cleared before it is ended so a failed end does not leave it behind.</summary>
        private SqlMapSession TakeLocalSession(string caller)
        {
            var session = this.localSession.Value;
            if (session == null)
                throw new DataMapperException("SqlMap could not invoke " + caller + "(). No transaction was started.");
            this.localSession.Value = null;
            return session;
        }

        public IMappedStatement GetMappedStatement(string id)
        {
            MappedStatement statement;
            if (id == null || !this.statements.TryGetValue(id, out statement))
                throw new DataMapperException("This SQL map does not contain a MappedStatement named " + id);
            return statement;
        }

        /// <summary>
        /// Runs work on the thread's transaction session, or on a connection opened for this call only.
        /// </summary>
        private T Run<T>(string statementName, object parameterObject, Func<MappedStatement, ISqlMapSession, IDbCommand, T> work)
        {
            var statement = (MappedStatement)GetMappedStatement(statementName);
            ISqlMapSession session = LocalSession;
            bool temporary = session == null;
            if (temporary)
                session = CreateSqlMapSession();
            try
            {
                session.OpenConnection();
                var scope = statement.Statement.Sql.GetRequestScope(statement, parameterObject, session);
                statement.PreparedCommand.Create(scope, session, statement.Statement, parameterObject);
                using (scope.IDbCommand)
                    return work(statement, session, scope.IDbCommand);
            }
            catch (DataMapperException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new DataMapperException("Error executing statement '" + statementName + "'. Cause: " + e.Message, e);
            }
            finally
            {
                if (temporary)
                    session.CloseConnection();
            }
        }

        public object Insert(string statementName, object parameterObject)
        {
            // The row id of the inserted row.
            return Run(statementName, parameterObject, (ms, session, command) =>
            {
                command.ExecuteNonQuery();
                // This stub returns SQLite's last inserted row id for every insert, whereas
                // iBATIS.NET's Insert returns the key produced by the statement's selectKey, or
                // null when the statement has none.
                return (object)((SQLiteConnection)session.Connection).LastInsertRowId;
            });
        }

        public int Update(string statementName, object parameterObject)
        {
            return Run(statementName, parameterObject, (ms, session, command) => command.ExecuteNonQuery());
        }

        public int Delete(string statementName, object parameterObject)
        {
            return Update(statementName, parameterObject);
        }

        /// <summary>Reads every row of the statement as objects of resultType (or the statement's resultClass).</summary>
        private List<object> Read(string statementName, object parameterObject, Type fallbackType, bool firstOnly)
        {
            return Run(statementName, parameterObject, (ms, session, command) =>
            {
                Type type = ms.Statement.ResultType ?? fallbackType;
                var rows = new List<object>();
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(ResultMapper.MapRow(reader, type));
                        if (firstOnly)
                            break;
                    }
                }
                return rows;
            });
        }

        public object QueryForObject(string statementName, object parameterObject)
        {
            var rows = Read(statementName, parameterObject, null, true);
            return rows.Count == 0 ? null : rows[0];
        }

        public T QueryForObject<T>(string statementName, object parameterObject)
        {
            var rows = Read(statementName, parameterObject, typeof(T), true);
            return rows.Count == 0 ? default(T) : (T)ResultMapper.ConvertValue(rows[0], typeof(T));
        }

        public IList QueryForList(string statementName, object parameterObject)
        {
            return new ArrayList(Read(statementName, parameterObject, null, false));
        }

        public IList<T> QueryForList<T>(string statementName, object parameterObject)
        {
            var list = new List<T>();
            foreach (object row in Read(statementName, parameterObject, typeof(T), false))
                list.Add((T)ResultMapper.ConvertValue(row, typeof(T)));
            return list;
        }

        public IDictionary QueryForDictionary(string statementName, object parameterObject, string keyProperty)
        {
            return QueryForDictionary(statementName, parameterObject, keyProperty, null);
        }

        public IDictionary QueryForDictionary(string statementName, object parameterObject, string keyProperty, string valueProperty)
        {
            var map = new Hashtable();
            foreach (object row in Read(statementName, parameterObject, null, false))
            {
                object key = ObjectProbe.GetValue(row, keyProperty);
                map[key] = valueProperty == null ? row : ObjectProbe.GetValue(row, valueProperty);
            }
            return map;
        }

        public IDictionary<K, V> QueryForDictionary<K, V>(string statementName, object parameterObject, string keyProperty)
        {
            return QueryForDictionary<K, V>(statementName, parameterObject, keyProperty, null);
        }

        public IDictionary<K, V> QueryForDictionary<K, V>(string statementName, object parameterObject, string keyProperty, string valueProperty)
        {
            var map = new Dictionary<K, V>();
            Type rowType = valueProperty == null ? typeof(V) : null;
            foreach (object row in Read(statementName, parameterObject, rowType, false))
            {
                var key = (K)ResultMapper.ConvertValue(ObjectProbe.GetValue(row, keyProperty), typeof(K));
                object value = valueProperty == null ? row : ObjectProbe.GetValue(row, valueProperty);
                map[key] = (V)ResultMapper.ConvertValue(value, typeof(V));
            }
            return map;
        }
    }
}

namespace IBatisNet.DataMapper.Exceptions
{
    public class DataMapperException : Exception
    {
        public DataMapperException(string message) : base(message)
        {
        }

        public DataMapperException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
