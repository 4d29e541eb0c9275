/*
 * Wraps an IBatisNet ISqlMapper built from a SQL map file and runs mapped statements, data-set
 * queries and raw SQL through it. Helpers whose connection string ends up the same share one lock
 * object and one AutoResetEvent, held in static dictionaries, so calls made through any of them
 * run one at a time across the process. BeginTransaction waits on the shared event, and
 * CommitTransaction or RollbackTransaction signals it again, so only one transaction per
 * connection string is open at a time. QueryForDataTable goes through QueryForDataSet, which
 * builds its command with GetDbCommand and fills a DataSet through a data adapter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;

using IBatisNet.Common;
using IBatisNet.DataMapper;
using IBatisNet.DataMapper.Configuration;
using IBatisNet.DataMapper.Configuration.Statements;
using IBatisNet.DataMapper.MappedStatements;
using IBatisNet.DataMapper.Scope;

namespace CALRIDEX.PRIRORIO.Core.DBHelper.IBatisNet
{
    public class DBHelper : IDBHelper
    {
        /// <summary>
        /// Built in the static constructor with the parameterless constructor, so the "SqlMapFile"
        /// setting is read on first use of the type, and any exception while building the mapper
        /// surfaces as a TypeInitializationException.
        /// </summary>
        private static readonly DBHelper _default;

        public static DBHelper Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Keyed by connection string plus "transevent"; each event is shared by every helper using
        /// that connection string.
        /// </summary>
        private static readonly Dictionary<string, AutoResetEvent> dicAutoResetEvent;
        /// <summary>
        /// Keyed by connection string plus "syncobj"; each object is the monitor shared by every
        /// helper using that connection string.
        /// </summary>
        private static readonly Dictionary<string, object> dicSyncObj;

        /// <summary>
        /// Stays null when the mapper is built from the default configuration; otherwise it is the
        /// map file name resolved against the application base directory, although Configure itself
        /// receives the name as given.
        /// </summary>
        private string sqlMapFile;
        protected string SqlMapFile
        {
            get { return this.sqlMapFile; }
        }

        private ISqlMapper mapper;
        protected ISqlMapper SqlMapper
        {
            get { return this.mapper; }
        }

        private AutoResetEvent transDone;
        private object syncObj;

        static DBHelper()
        {
            // The dictionaries must exist before _default is built, because its constructor calls
            // InitLock, which reads them.
            dicSyncObj = new Dictionary<string, object>();
            dicAutoResetEvent = new Dictionary<string, AutoResetEvent>();
            _default = new DBHelper();
        }

        /// <summary>
        /// When the setting is missing or blank, the other constructor falls back to the builder's
        /// default configuration.
        /// </summary>
        public DBHelper() : this(System.Configuration.ConfigurationManager.AppSettings["SqlMapFile"])
        {
        }

        public DBHelper(string sqlMapFile, string connectionString = null)
        {
            var builder = new DomSqlMapBuilder();
            if (string.IsNullOrWhiteSpace(sqlMapFile))
                this.mapper = builder.Configure();
            else
            {
                this.mapper = builder.Configure(sqlMapFile);
                this.sqlMapFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sqlMapFile);
            }

            // The override is applied before InitLock, so the lock keys follow the final
            // connection string, and two helpers built from one map with different connection
            // strings get separate locks.
            if (!string.IsNullOrWhiteSpace(connectionString))
                this.mapper.DataSource.ConnectionString = connectionString;

            InitLock();
        }

        public void BeginTransaction()
        {
            // The event starts signaled, so the first caller passes and the event resets. Any
            // later BeginTransaction on a helper sharing this connection string blocks until a
            // commit or rollback sets it again, including a second call from the same thread.
            this.transDone.WaitOne();
            try
            {
                this.mapper.BeginTransaction();
            }
            catch
            {
                // Re-signals the event when the mapper cannot start the transaction, so waiting
                // callers are not blocked, then rethrows.
                this.transDone.Set();
                throw;
            }
        }

        public void CommitTransaction()
        {
            try
            {
                this.mapper.CommitTransaction();
            }
            finally
            {
                // Runs in finally so the event is released even when the commit throws.
                this.transDone.Set();
            }
        }

        public void RollbackTransaction()
        {
            try
            {
                this.mapper.RollBackTransaction();
            }
            finally
            {
                this.transDone.Set();
            }
        }

        private void InitLock()
        {
            // Example: a connection string "X" gives the keys "Xsyncobj" and "Xtransevent".
            string connString = this.mapper.DataSource.ConnectionString;
            string sqlsyncobj = connString + "syncobj";
            string transevent = connString + "transevent";
            // The first lookup is made without a lock. The check is repeated inside the lock so
            // that two threads adding the same new key both end up holding the same event.
            if (dicAutoResetEvent.ContainsKey(transevent))
                this.transDone = dicAutoResetEvent[transevent];
            else
                lock (dicAutoResetEvent)
                {
                    if (!dicAutoResetEvent.ContainsKey(transevent))
                    {
                        this.transDone = new AutoResetEvent(true);
                        dicAutoResetEvent.Add(transevent, this.transDone);
                    }
                    else
                        this.transDone = dicAutoResetEvent[transevent];
                }

            if (dicSyncObj.ContainsKey(sqlsyncobj))
                this.syncObj = dicSyncObj[sqlsyncobj];
            else
                lock (dicSyncObj)
                {
                    if (!dicSyncObj.ContainsKey(sqlsyncobj))
                    {
                        this.syncObj = new object();
                        dicSyncObj.Add(sqlsyncobj, this.syncObj);
                    }
                    else
                        this.syncObj = dicSyncObj[sqlsyncobj];
                }
        }

        public object Insert(string statementName, object parameterObject)
        {
            // Holding the shared monitor serializes this call with every other locked call made
            // through helpers that share the connection string.
            lock (this.syncObj)
            {
                return this.mapper.Insert(statementName, parameterObject);
            }
        }

        public int Update(string statementName, object parameterObject)
        {
            lock (this.syncObj)
            {
                return this.mapper.Update(statementName, parameterObject);
            }
        }

        public int Delete(string statementName, object parameterObject)
        {
            lock (this.syncObj)
            {
                return this.mapper.Delete(statementName, parameterObject);
            }
        }

        public object QueryForObject(string statementName, object parameterObject)
        {
            lock (this.syncObj)
            {
                return this.mapper.QueryForObject(statementName, parameterObject);
            }
        }

        public T QueryForObject<T>(string statementName, object parameterObject)
        {
            lock (this.syncObj)
            {
                return this.mapper.QueryForObject<T>(statementName, parameterObject);
            }
        }

        public IList QueryForList(string statementName, object parameterObject)
        {
            lock (this.syncObj)
            {
                return this.mapper.QueryForList(statementName, parameterObject);
            }
        }

        public IList<T> QueryForList<T>(string statementName, object parameterObject)
        {
            return this.mapper.QueryForList<T>(statementName, parameterObject);
        }

        public IDictionary QueryForDictionary(string statementName, object parameterObject, string keyProperty)
        {
            lock (this.syncObj)
            {
                return this.mapper.QueryForDictionary(statementName, parameterObject, keyProperty);
            }
        }

        public IDictionary<K, V> QueryForDictionary<K, V>(string statementName, object parameterObject, string keyProperty)
        {
            lock (this.syncObj)
            {
                return this.mapper.QueryForDictionary<K, V>(statementName, parameterObject, keyProperty);
            }
        }

        public IDictionary QueryForDictionary(string statementName, object parameterObject, string keyProperty, string valueProperty)
        {
            lock (this.syncObj)
            {
                return this.mapper.QueryForDictionary(statementName, parameterObject, keyProperty, valueProperty);
            }
        }

        public IDictionary<K, V> QueryForDictionary<K, V>(string statementName, object parameterObject, string keyProperty, string valueProperty)
        {
            lock (this.syncObj)
            {
                return this.mapper.QueryForDictionary<K, V>(statementName, parameterObject, keyProperty, valueProperty);
            }
        }

        /// <summary>
        /// Takes the same monitor that QueryForDataSet takes again; monitors are re-entrant, so the
        /// nested lock does not block. Returns the first table, or null when the result has no
        /// tables.
        /// </summary>
        public DataTable QueryForDataTable(string statementName, object parameterObject)
        {
            lock (this.syncObj)
            {
                DataSet dataset = QueryForDataSet(statementName, parameterObject);
                if (dataset == null || dataset.Tables.Count == 0)
                    return null;
                else
                    return dataset.Tables[0];
            }
        }

        public DataSet QueryForDataSet(string statementName, object parameterObject)
        {
            lock (this.syncObj)
            {
                DataSet dataset = new DataSet();
                bool localTrans = false;
                // A local session that already exists on the mapper, as after BeginTransaction, is
                // used and left open. Otherwise a new session is created and closed in finally.
                ISqlMapSession session = this.mapper.LocalSession;
                if (session == null)
                {
                    session = this.mapper.CreateSqlMapSession();
                    localTrans = true;
                }
                IDbCommand dbCommand = GetDbCommand(session, statementName, parameterObject);
                try
                {
                    IDataAdapter dAdapter = session.CreateDataAdapter(dbCommand);
                    // The command and the adapter are disposed once Fill returns; the adapter is
                    // cast because IDataAdapter does not itself extend IDisposable.
                    using (dbCommand)
                    using ((IDisposable)dAdapter)
                        dAdapter.Fill(dataset);
                }
                finally
                {
                    if (localTrans)
                        session.CloseConnection();
                }
                return dataset;
            }
        }

        public void ExecuteSQL(string sql)
        {
            lock (this.syncObj)
            {
                bool localTrans = false;
                // Same session rule as QueryForDataSet, but a new session's connection is opened
                // here, since ExecuteNonQuery needs an open connection.
                IDalSession session = this.mapper.LocalSession;
                if (session == null)
                {
                    session = this.mapper.CreateSqlMapSession();
                    session.OpenConnection();
                    localTrans = true;
                }
                try
                {
                    IDbCommand dbCommand = session.CreateCommand(CommandType.Text);
                    // The text runs as given, without a mapped statement or parameters.
                    dbCommand.CommandText = sql;
                    using (dbCommand)
                        dbCommand.ExecuteNonQuery();
                }
                finally
                {
                    if (localTrans)
                        session.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Looks up the mapped statement and builds a request scope from the parameter object and
        /// session. The prepared command then fills the scope's IDbCommand, which is returned for
        /// the caller to dispose. Marked virtual so subclasses can change how commands are built.
        /// </summary>
        protected virtual IDbCommand GetDbCommand(ISqlMapSession session, string statementName, object parameterObject)
        {
            IStatement statement = this.mapper.GetMappedStatement(statementName).Statement;
            IMappedStatement mappedStatement = this.mapper.GetMappedStatement(statementName);
            RequestScope scope = statement.Sql.GetRequestScope(mappedStatement, parameterObject, session);
            var preparedCommand = mappedStatement.PreparedCommand;
            preparedCommand.Create(scope, session, statement, parameterObject);
            return scope.IDbCommand;
        }
    }
}
