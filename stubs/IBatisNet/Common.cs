// Stand-in for the IBatisNet.Common members the program calls: the data source (its connection
// string) and the data-access session that opens a connection and makes commands.
using System.Data;

namespace IBatisNet.Common
{
    /// <summary>
    /// The database: the connection string from the sqlMapConfig file.
    /// </summary>
    public interface IDataSource
    {
        string ConnectionString { get; set; }
    }

    public class DataSource : IDataSource
    {
        public string ConnectionString { get; set; }
    }

    /// <summary>
    /// One connection (and at most one transaction on it).
    /// </summary>
    public interface IDalSession
    {
        IDbConnection Connection { get; }
        void OpenConnection();
        void CloseConnection();
        IDbCommand CreateCommand(CommandType commandType);
        IDbDataAdapter CreateDataAdapter(IDbCommand command);
    }
}
