/*
 * Supplies SQLite database helpers for the application. The static constructor builds two shared
 * helpers once. Other helpers are built on each call, with a file name taken from the current
 * project code AppContext.CurrentTODO["XMBM"]. Every connection string sets Version=3, WAL journal
 * mode and the password from GetNewString, and the account-set (ZT) variants also set Cache
 * Size=20000. GenProjectDB and GenProjectZTDB create a project's files by copying a template and
 * checking the copy's MD5; call them before DBHelper or ZtDBHelper for a new project, because
 * those properties do not check that the file exists. Encrypt and ChangeDbPwd open a given file
 * directly through System.Data.SQLite to set or move its password.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Text;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using CALRIDEX.PRIRORIO.Core.DBHelper.IBatisNet;
using CALRIDEX.PRIRORIO.Core.Domain;
using CALRIDEX.PRIRORIO.Core.Logging;
using System.Data;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
namespace CALRIDEX.PRIVELIX.Application.Common
{
    /// <summary>
    /// 数据库
    /// </summary>
    public static class DB
    {
        //总应用数据库
        private static IDBHelper _default;
        //智图检查数据库
        private static IDBHelper ysztDBHelper;

        /// <summary>
        /// Runs once, before any DB member is first used, so both shared helpers stay fixed for the
        /// life of the process; the application database is data\sys\app.db and the checking
        /// database is unZip\xm.db, both below the application base directory.
        /// </summary>
        static DB()
        {
            _default = new DBHelper(ConfigurationManager.AppSettings["SqlMapFile"],
                "Data Source=" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data\\sys\\app.db") + ";Version=3;Journal Mode=WAL;Password=" + GetNewString() + ";"
                );

            // The checking database uses ProjectSqlMapFile, the same map as the per-project
            // helpers, but it always points at unZip\xm.db rather than at a project file.
            ysztDBHelper = new DBHelper(ConfigurationManager.AppSettings["ProjectSqlMapFile"],
              "Data Source=" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "unZip\\xm.db") + ";Version=3;Journal Mode=WAL;Password=" + GetNewString() + ";"
              );
        }
        /// <summary>
        /// 应用系统数据库
        /// </summary>
        public static IDBHelper Default
        {
            // Returns the one instance built in the static constructor, so every caller shares it
            // instead of getting a fresh helper.
            get
            {
                return _default;
            }
        }

        /// <summary>
        /// 得到新的数据库连接
        /// </summary>
        public static IDBHelper DBHelper
        {
            // Builds a new helper on every read and reads the project code at that moment, so a
            // change to AppContext.CurrentTODO redirects later reads; for XMBM "P001" the file is
            // data\projects\P001.db.
            get
            {
                return new DBHelper(ConfigurationManager.AppSettings["ProjectSqlMapFile"],
               "Data Source=" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data\\projects\\" + AppContext.CurrentTODO["XMBM"].ToString() + ".db") + ";Version=3;Journal Mode=WAL;Password=" + GetNewString() + ";"
               );
            }
        }

        /// <summary>
        /// 账套数据库
        /// </summary>
        public static IDBHelper ZtDBHelper
        {
            // Works like DBHelper but targets the account-set file with a ZT suffix (XMBM "P001"
            // gives data\projects\P001ZT.db) and a cache size of 20000; it builds a new helper on
            // every read and does not check that the file exists.
            get
            {
                return new DBHelper(ConfigurationManager.AppSettings["ProjectSqlMapFile"],
              "Data Source=" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data\\projects\\" + AppContext.CurrentTODO["XMBM"].ToString() + "ZT.db") + ";Cache Size=20000;Version=3;Journal Mode=WAL;Password=" + GetNewString() + ";"
              );
            }
        }

        /// <summary>
        /// Works like ZtDBHelper but takes an explicit project number instead of the current
        /// project. It returns null for a null, empty or whitespace number and for a file that does
        /// not exist, so callers must check for null; otherwise the connection string matches
        /// ZtDBHelper's.
        /// </summary>
        public static IDBHelper ZtDBHelperByNumber(string projectNubmer)
        {
            if (string.IsNullOrWhiteSpace(projectNubmer))
            {
                return null;
            }
            var path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data\\projects\\" + projectNubmer + "ZT.db");

            if (!File.Exists(path))
            {
                return null;
            }

            return new DBHelper(ConfigurationManager.AppSettings["ProjectSqlMapFile"],
          "Data Source=" + path + ";Cache Size=20000;Version=3;Journal Mode=WAL;Password=" + GetNewString() + ";"
          );
        }

        /// <summary>
        /// 智图检查数据库
        /// </summary>
        public static IDBHelper YsZtDBHelper
        {
            // Returns the shared checking-database helper built in the static constructor.
            get
            {
                return ysztDBHelper;
            }
        }

        /// <summary>
        /// 将报表底稿模板生成对应项目数据库
        /// </summary>
        /// <returns></returns>
        public static ReturnValue GenProjectDB()
        { 
            // Starts as success so that the early return for an existing file reports success
            // without copying; an existing project file is never overwritten or checked against
            // the template.
            ReturnValue rvValue = new ReturnValue();
            rvValue.Success = true;

            string path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data\\projects\\" + AppContext.CurrentTODO["XMBM"].ToString() + ".db");
            if (File.Exists(path))
            {
                return rvValue;
            }

            // The template path is fixed under data\template; a missing template gives a failure
            // result with a message, not an exception.
            string from = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data\\template\\template.db");

            if (!File.Exists(from))
            {
                rvValue.Success = false;
                rvValue.Message = "项目模板数据库不存在";
                return rvValue;
            }

            try
            {
                // Only DirectoryNotFoundException is caught below, so other copy errors, such as
                // an IOException when the target has appeared since the existence check, propagate
                // to the caller.
                File.Copy(from, path);
                // Compares the copy's MD5 with the template's. On a mismatch the copy is deleted
                // so the next call does not take the early-success path with a bad file, and
                // delete errors are swallowed so the failure result is still returned.
                if (!MD5Helper.CompareFileMd5(path,MD5Helper.GetMd5Hash(from)))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch
                    {
                    }
                    rvValue.Success = false;
                    rvValue.Message = "创建项目数据库失败，请重试!";
                    return rvValue;
                }
            }
            catch (DirectoryNotFoundException dirNotFound)
            {
                // A missing data\projects directory ends up here; the error and stack trace go to
                // the "exception" logger, and the caller gets a failure result instead of the
                // exception.
                LoggerFactory.Create("exception").LogError("{0}{1}{2}", dirNotFound.Message, Environment.NewLine, dirNotFound.StackTrace);
                rvValue.Success = false;
                rvValue.Message = "创建项目数据库失败";
                return rvValue;
            }
            return rvValue;
        }

        /// <summary>
        /// 将账套模板生成对应项目数据库
        /// </summary>
        /// <returns></returns>
        public static ReturnValue GenProjectZTDB()
        {

            ReturnValue rvValue = new ReturnValue();
            rvValue.Success = true;
            // Mirrors GenProjectDB for the account-set file: the target is
            // data\projects\{XMBM}ZT.db and the template is data\template\templatezt.db, with the
            // same existence, MD5 and error handling.
            string path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data\\projects\\" + AppContext.CurrentTODO["XMBM"].ToString() + "ZT.db");
            if (File.Exists(path))
            {
                return rvValue;
            }

            string from = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data\\template\\templatezt.db");

            if (!File.Exists(from))
            {
                rvValue.Success = false;
                rvValue.Message = "项目账套模板数据库不存在";
                return rvValue;
            }

            try
            {
                File.Copy(from, path);
                // As in GenProjectDB, a failed hash check removes the copy so that a retry starts
                // from nothing.
                if(!MD5Helper.CompareFileMd5(path,MD5Helper.GetMd5Hash(from)))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch
                    {
                    }
                    rvValue.Success = false;
                    rvValue.Message = "创建项目账套数据库失败，请重试!";
                    return rvValue;
                }
            }
            catch (DirectoryNotFoundException dirNotFound)
            {
                LoggerFactory.Create("exception").LogError("{0}{1}{2}", dirNotFound.Message, Environment.NewLine, dirNotFound.StackTrace);
                rvValue.Success = false;
                rvValue.Message = "创建项目账套数据库失败";
                return rvValue;
            }
            return rvValue;
        }


        /// <summary>
        /// Opens the file with no password and sets its password to GetString's value, the one
        /// ChangeDbPwd treats as the old password, so ChangeDbPwd can later move the file to the
        /// current password. Open or ChangePassword errors propagate after the connection is
        /// closed.
        /// </summary>
        public static void Encrypt(string filePath)
        {
            using (var connection = new System.Data.SQLite.SQLiteConnection())
            {
                connection.ConnectionString = "Data Source=" + filePath;
                try
                {
                    connection.Open();
                    connection.ChangePassword(GetString());
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Brings a file to the current password. If opening with GetNewString succeeds, nothing is
        /// changed; if Open throws SQLiteException, the file is reopened with GetString and rekeyed
        /// to GetNewString. The method relies on Open throwing when the password does not match,
        /// and if the old password also fails, that exception propagates after the connection is
        /// closed.
        /// </summary>
        public static void ChangeDbPwd(string filePath )
        {
            using (var connection = new System.Data.SQLite.SQLiteConnection())
            {
                connection.ConnectionString = "Data Source=" + filePath + ";Version=3;Journal Mode=WAL;Password=" + GetNewString();
                try
                {
                    connection.Open();
                } 
                catch(System.Data.SQLite.SQLiteException )
                {
                    connection.ConnectionString = "Data Source=" + filePath + ";Version=3;Journal Mode=WAL;Password=" + GetString();
                    connection.Open();
                    connection.ChangePassword(GetNewString());
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns the older password string. The bytes make a round trip through ASCII, so any
        /// non-ASCII character would come back as '?'.
        /// </summary>
        private static string GetString()
        {
            byte[] bs = System.Text.ASCIIEncoding.ASCII.GetBytes("OLD_DB_PASSWORD_PLACEHOLDER");

            return System.Text.ASCIIEncoding.ASCII.GetString(bs);
        }

        /// <summary>
        /// Returns the current password, which every connection string in this class uses and which
        /// ChangeDbPwd rekeys to; it makes the same ASCII round trip as GetString.
        /// </summary>
        private static string GetNewString()
        {
            byte[] bs = System.Text.ASCIIEncoding.ASCII.GetBytes("DB_PASSWORD_PLACEHOLDER");

            return System.Text.ASCIIEncoding.ASCII.GetString(bs);
        }

    }
}
