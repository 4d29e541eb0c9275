// Stand-in for the IBatisNet.Common members the program calls: the data source (its connection
// string) and the data-access session that opens a connection and makes commands.
using System.Data;

namespace IBatisNet.Common
{
    /// <summary>
    /// A named database: the provider and the connection string from the sqlMapConfig file.
    /// </summary>
    public interface IDataSource
    {
        string Name { get; set; }
        string ConnectionString { get; set; }
    }

    public class DataSource : IDataSource
    {
        public string Name { get; set; }
        public string ConnectionString { get; set; }
        /// <summary>Provider name from the config; only SQLite providers are served.</summary>
        public string ProviderName { get; set; }
    }

    /// <summary>
    /// One connection (and at most one transaction on it).
    /// </summary>
    public interface IDalSession
    {
        IDataSource DataSource { get; }
        IDbConnection Connection { get; }
        IDbTransaction Transaction { get; }
        bool IsTransactionStart { get; }
        void OpenConnection();
        void CloseConnection();
        void BeginTransaction();
        void CommitTransaction();
        void RollBackTransaction();
        IDbCommand CreateCommand(CommandType commandType);
        IDbDataAdapter CreateDataAdapter(IDbCommand command);
    }
}
