/*
 * Reads a column by name and returns null for DBNull. Any other value is converted with Convert.
 */
using System;
using System.Data;

namespace CALRIDEX.PRIRORIO.Core.Utils
{
    /// <summary>
    /// IDataReader 扩展方法: a column read by name, DBNull as null.
    /// </summary>
    public static class DataReaderExtensions
    {
        public static int? GetNullableInt(this IDataReader reader, string fieldName)
        {
            object value = reader[fieldName];
            // Convert rounds non-integral values to even: a stored 2.5 reads as 2, and 3.5 reads
            // as 4.
            return value == DBNull.Value ? (int?)null : Convert.ToInt32(value);
        }

        public static decimal? GetNullableDecimal(this IDataReader reader, string fieldName)
        {
            object value = reader[fieldName];
            return value == DBNull.Value ? (decimal?)null : Convert.ToDecimal(value);
        }

        public static DateTime? GetNullableDateTime(this IDataReader reader, string fieldName)
        {
            object value = reader[fieldName];
            return value == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(value);
        }
    }
}
