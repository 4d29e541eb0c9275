/*
 * Extension methods that send each row of a DataTable to an IDBHelper insert or update statement
 * inside one transaction. Each row of the default view becomes a Hashtable keyed by column name,
 * which is passed as the statement parameter. The transaction commits only after every row
 * succeeds; any exception rolls it back and is rethrown.
 */
using System.Collections;
using System.Data;
/// <summary>
/// 为Ibatis提供增、改的扩展方法。数据源类型为DataTable
/// </summary>
namespace CALRIDEX.PRIRORIO.Core.DBHelper
{
    public static class DBHelperExtension
    {
        /// <summary>
        /// Insert DataTable into Table
        /// </summary>
        /// <param name="statementName"></param>
        /// <param name="dt">DataTable</param>
        public static void InsertWithDataTable(this IDBHelper dbHelper, string statementName, DataTable dt)
        {
            try
            {
                dbHelper.BeginTransaction();
                // DefaultView applies any row filter or sort on the table, so the view decides
                // which rows go out and in what order; an empty view commits an empty transaction.
                foreach (DataRowView dataRow in dt.DefaultView)
                {
                    // A new map per row keeps one row's values from leaking into the next.
                    Hashtable ht = new Hashtable();
                    foreach (DataColumn column in dt.Columns)
                    {
                        ht[column.ColumnName] = dataRow[column.ColumnName];
                    }
                    dbHelper.Insert(statementName, ht);
                }
                dbHelper.CommitTransaction();
            }
            catch
            {
                dbHelper.RollbackTransaction();
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Update Table with DataTable
        /// </summary>
        /// <param name="statementName"></param>
        /// <param name="dt">DataTable</param>
        public static void UpdateWithDataTable(this IDBHelper dbHelper, string statementName, DataTable dt) 
        {
            try
            {
                dbHelper.BeginTransaction();
                // Same row-to-Hashtable path as the insert, but each row goes to Update.
                foreach (DataRowView dataRow in dt.DefaultView)
                {
                    Hashtable ht = new Hashtable();
                    foreach (DataColumn column in dt.Columns)
                    {
                        ht[column.ColumnName] = dataRow[column.ColumnName];
                    }
                    dbHelper.Update(statementName, ht);
                }
                dbHelper.CommitTransaction();
            }
            catch
            {
                dbHelper.RollbackTransaction();
                throw;
            }
        }
    }
}
