/*
 * Reads Paradox tables from the unZip folder under the application base directory through the ODBC
 * Paradox driver and returns a query's rows as a DataSet.
 */
using System;
using System.Data;
using System.Data.Odbc;

namespace CALRIDEX.PRIVELIX.Application.DAL
{
    public class ParadoxDataProvider
    {
        private OdbcConnection odbcConn;
        private string connString;
        public ParadoxDataProvider()
        {
            // The trailing backslash matters because this folder serves as both DefaultDir and
            // Dbq, so unqualified table names in queries are looked up there.
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "unZip\\";

            connString = @"Driver={Microsoft Paradox Driver (*.db )}; DriverID=538; Fil=Paradox 5.X;  DefaultDir=" + filePath + " ; Dbq=" + filePath + "; CollatingSequence=ASCII"; ////连接字符串
        }

        /// <summary>
        /// Opens a new connection on each call, fills a fresh DataSet from strSelect, and closes
        /// the connection before returning; the query text goes to the driver unchanged.
        /// </summary>
        public DataSet GetZtDataSet(string strSelect)
        {
            OdbcConnection conn = new OdbcConnection(connString);
            conn.Open();  //打开连接

            OdbcDataAdapter odda = new OdbcDataAdapter(strSelect, conn);
            DataSet ds = new DataSet();
            odda.Fill(ds);  //得到资料集保存到了ds里
            conn.Close();
            return ds;
        }
    }
}
