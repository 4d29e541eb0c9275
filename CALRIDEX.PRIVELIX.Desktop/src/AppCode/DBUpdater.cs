/*
 * Brings the current project's database up to the schema version in a bundled SQL script. Update
 * changes the password on the project's two database files, creates and seeds XT_VERSION when it
 * is missing, and reads the stored version via GetDBVersion. GetUpdateSQL then collects every
 * script line after the first version header newer than that version. Update runs those lines in a
 * single transaction and returns true only when they were all executed and committed.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using CALRIDEX.PRIVELIX.Application;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.Common;

namespace CALRIDEX.PRIVELIX.Desktop.AppCode
{
    internal class DBUpdater
    {
        public static bool Update()
        {
            // Two files are touched: "<XMBM>ZT.db" and "<XMBM>.db" under data\projects, both named
            // from the current item's XMBM value.
            string dbFile = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data\\projects\\" + AppContext.CurrentTODO["XMBM"].ToString() + "ZT.db");
            DB.ChangeDbPwd(dbFile);
            dbFile = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data\\projects\\" + AppContext.CurrentTODO["XMBM"].ToString() + ".db");
            DB.ChangeDbPwd(dbFile);

            //判断XT_VERSION表是否存在
            DataTable dvd = DB.ZtDBHelper.QueryForDataTable("XT_VERSIONEXITS", "");
            // An empty result from the named existence query is taken to mean the table is
            // missing. The table is then created and seeded with version 1.0.0.
            if (dvd == null || dvd.Rows.Count <= 0)
            {
                ZtMgr.CreateXT_VERSION();
                DB.ZtDBHelper.ExecuteSQL("INSERT INTO XT_VERSION VALUES ('1.0.0')");
            }

            string appPath = System.AppDomain.CurrentDomain.BaseDirectory;
            string sqlFileName = Path.Combine(appPath, "data\\projects\\updateSql.sql");
            //获取数据库版本
            string dbVer = GetDBVersion();
            if (!File.Exists(sqlFileName)) return false;
            //获取添加大于版本的SQL
            List<string> lists = GetUpdateSQL(sqlFileName, dbVer);
            if (lists.Count == 0) return false;

            IDBHelper idb = DB.ZtDBHelper;
            try
            {
                // All statements share one transaction. Any exception rolls back every statement,
                // is swallowed, and yields false.
                idb.BeginTransaction();
                foreach (string str in lists)
                {
                    idb.ExecuteSQL(str);
                }
                idb.CommitTransaction();
            }
            catch (System.Exception)
            {
                idb.RollbackTransaction();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取添加大于原数据库版本的数据库更新语句
        /// </summary>
        /// <param name="sqlFileName">文件路径</param>
        /// <param name="dbVer">数据库版本</param>
        /// <returns></returns>
        private static List<string> GetUpdateSQL(string sqlFileName, string dbVer)
        {
            List<string> results = new List<string>();
            //比较版本高低
            System.Version dbVersion;
            // Versions are compared segment by segment as integers, e.g. "1.2.10" is older than
            // "1.3.0".
            if (!System.Version.TryParse(dbVer, out dbVersion)) return results;

            // Each non-blank line after the start header is returned as its own statement, so a
            // statement cannot span lines. Example: with stored version 1.1.0 and headers 1.0.5,
            // 1.2.0 and 1.3.0, the lines under 1.2.0 and 1.3.0 are returned. Once canBreak is set,
            // later headers are skipped but not compared again.
            using (StreamReader reader = File.OpenText(sqlFileName))
            {
                string line = null;
                bool canBreak = false;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0) continue;
                    if (line.StartsWith("--Version:", System.StringComparison.OrdinalIgnoreCase))
                    {
                        System.Version fileVersion;
                        // Substring(10) takes the text after the 10-character "--Version:" prefix.
                        // A header whose version does not parse is skipped like an older one.
                        if (canBreak == false && line.Length > 10 && System.Version.TryParse(line.Substring(10), out fileVersion) && fileVersion > dbVersion)
                        {
                            canBreak = true;
                        }
                    }
                    else if (canBreak)
                    {
                        results.Add(line);
                    }
                }
            }
            return results;
        }

        public static string GetDBVersion()
        {
            // Falls back to "1.0.0" when the named query returns no rows.
            DataTable dt = DB.ZtDBHelper.QueryForDataTable("GETDBVERSION", "");
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "1.0.0";
        }
    }
}
