/*
 * Names a database statement and passes a parameter object for every read or write. The Begin,
 * Commit and Rollback calls bracket a unit of work across those calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace CALRIDEX.PRIRORIO.Core.DBHelper
{
    /// <summary>
    /// 資料庫存取介面: statements are named in the SqlMap files.
    /// </summary>
    public interface IDBHelper
    {
        /// <summary>
        /// Calls made between this and CommitTransaction or RollbackTransaction belong to one
        /// transaction.
        /// </summary>
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
        object Insert(string statementName, object parameterObject);
        int Update(string statementName, object parameterObject);
        int Delete(string statementName, object parameterObject);
        object QueryForObject(string statementName, object parameterObject);
        T QueryForObject<T>(string statementName, object parameterObject);
        IList QueryForList(string statementName, object parameterObject);
        IList<T> QueryForList<T>(string statementName, object parameterObject);
        /// <summary>
        /// keyProperty names the property of each result whose value becomes the dictionary key.
        /// </summary>
        IDictionary QueryForDictionary(string statementName, object parameterObject, string keyProperty);
        IDictionary<K, V> QueryForDictionary<K, V>(string statementName, object parameterObject, string keyProperty);
        /// <summary>
        /// The valueProperty overloads also name the property whose value is stored in the entry.
        /// </summary>
        IDictionary QueryForDictionary(string statementName, object parameterObject, string keyProperty, string valueProperty);
        IDictionary<K, V> QueryForDictionary<K, V>(string statementName, object parameterObject, string keyProperty, string valueProperty);
        /// <summary>
        /// Here parameterObject may be left out; it defaults to null.
        /// </summary>
        DataTable QueryForDataTable(string statementName, object parameterObject = null);
        DataSet QueryForDataSet(string statementName, object parameterObject);
        void ExecuteSQL(string sql);
    }
}
