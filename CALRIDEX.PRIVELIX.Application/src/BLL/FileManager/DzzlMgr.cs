using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Seedwork.Utility;

namespace CALRIDEX.PRIVELIX.Application.BLL.FileManager
{
    /// <summary>
    /// 电子资料管理: the project's working folder, the local file list (JZ_DZZL_LOCAL), the list of
    /// files on the server kept in the project database (JZ_DZZL_REMOTE), the difference between the
    /// two, and file transfers. Paths in the lists are relative to the working folder and start with
    /// "/"; ID and FATHER are text, the root's children have FATHER "0".
    /// </summary>
    public static class DzzlMgr
    {
        /// <summary>
        /// 文件上传服务
        /// </summary>
        private const string SERVICEID_UPLOAD = "PRIVELIX_DZZL_02";

        /// <summary>
        /// 文件下载服务
        /// </summary>
        private const string SERVICEID_DOWNLOAD = "PRIVELIX_DZZL_03";

        private const string remSeparator = "/";

        /// <summary>
        /// 清单列 (JC is a number, the others text)
        /// </summary>
        private static readonly string[] listColumns = { "ID", "DIR", "PATH", "TYPE", "TIME", "JC", "FATHER", "QYBZ", "MD5" };

        #region 工作目录

        /// <summary>
        /// 当前项目的电子资料根目录 (columns QYMC, XMBM, PATH)
        /// </summary>
        public static DataTable GetWorkPath()
        {
            return DB.DBHelper.QueryForDataTable("getWorkPath", new Hashtable { { "XMBM", AppContext.CurrentTODO["XMBM"].ToString() } });
        }

        /// <summary>
        /// 修改电子资料根目录 {QYMC, XMBM, PATH}
        /// </summary>
        public static void UpdateWorkPath(Hashtable parm)
        {
            DB.DBHelper.Update("updateWorkPath", parm);
        }

        /// <summary>
        /// 保存电子资料根目录 {QYMC, XMBM, PATH}
        /// </summary>
        public static void InsertWorkPath(Hashtable parm)
        {
            DB.DBHelper.Insert("insertWorkPath", parm);
        }

        #endregion

        #region 本地电子资料清单

        /// <summary>
        /// 空的电子资料清单
        /// </summary>
        public static DataTable GetLocalEmptyTable()
        {
            DataTable dt = new DataTable("DZZL");
            foreach (string column in listColumns)
            {
                dt.Columns.Add(column, column == "JC" ? typeof(int) : typeof(string));
            }
            return dt;
        }

        /// <summary>
        /// 写入本地电子资料清单 (the caller empties the list first)
        /// </summary>
        public static void SaveLocalNewZlqd(DataTable dt)
        {
            InTransaction(helper =>
            {
                foreach (DataRow dr in dt.Rows)
                {
                    helper.Insert("insertLocalDzzl", ToArgs(dr));
                }
            });
        }

        /// <summary>
        /// 本地电子资料清单
        /// </summary>
        public static DataSet GetLocalDzzl()
        {
            return ToDataSet(DB.DBHelper.QueryForDataTable("getLocalDzzl", null));
        }

        /// <summary>
        /// 计算本地文件的MD5并写入清单
        /// </summary>
        /// <param name="localroot">根目录，以"/"分隔</param>
        public static void SaveLocFileMd5(string localroot)
        {
            DataTable dt = GetLocalDzzl().Tables[0];
            InTransaction(helper =>
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string file = localroot + dr["PATH"].ToString();
                    if (dr["TYPE"].ToString() == "1" && File.Exists(file))
                    {
                        helper.Update("updateLocalDzzlMd5", new Hashtable { { "PATH", dr["PATH"].ToString() }, { "MD5", MD5Helper.GetMd5Hash(file) } });
                    }
                }
            });
        }

        /// <summary>
        /// 从电子资料清单中去除一个文件或目录（连同其下内容）
        /// </summary>
        /// <param name="fullPath">本地完整路径</param>
        public static void DeleteSignDzzl(string fullPath)
        {
            DataTable workPath = GetWorkPath();
            string root = workPath.Rows.Count > 0 ? workPath.Rows[0]["PATH"].ToString() : string.Empty;
            string path = (root.Length > 0 ? fullPath.Replace(root, "") : fullPath).Replace("\\", remSeparator);
            DB.DBHelper.Delete("delLocalDzzlByPath", new Hashtable { { "PATH", path } });
        }

        #endregion

        #region 服务器电子资料清单

        /// <summary>
        /// 从服务器读取电子资料清单 (null when the request fails)
        /// </summary>
        public static DataTable GetDzzlQd()
        {
            var result = Utils.SendPacket<DataTable>("PRIVELIX_DZZL_01", ProjectArgs());
            if (!result.Success)
            {
                return null;
            }
            // A reply without ITEM means the server holds no file of this project.
            return result.Data ?? GetLocalEmptyTable();
        }

        /// <summary>
        /// 保存服务器电子资料清单
        /// </summary>
        /// <param name="dt">清单</param>
        /// <param name="type">0: 以服务器清单替换; 1: 上传成功的条目，按路径替换或加入</param>
        public static void SaveRemoteDir(DataTable dt, int type)
        {
            if (dt == null)
            {
                return;
            }
            InTransaction(helper =>
            {
                if (type == 0)
                {
                    helper.Delete("delRemoteDzzl", null);
                }
                foreach (DataRow dr in dt.Rows)
                {
                    if (type != 0)
                    {
                        helper.Delete("delRemoteDzzlByPath", new Hashtable { { "PATH", dr["PATH"].ToString() } });
                    }
                    helper.Insert("insertRemoteDzzl", ToArgs(dr));
                }
            });
        }

        /// <summary>
        /// 服务器电子资料清单 (plus IsDeleted, 1 for entries no longer in use, and IsChecked)
        /// </summary>
        public static DataSet GetRemoteDzzl()
        {
            DataSet ds = ToDataSet(DB.DBHelper.QueryForDataTable("getRemoteDzzl", null));
            DataTable dt = ds.Tables[0];
            dt.Columns.Add("IsDeleted", typeof(int));
            dt.Columns.Add("IsChecked", typeof(bool));
            foreach (DataRow dr in dt.Rows)
            {
                dr["IsDeleted"] = dr["QYBZ"].ToString() == "N" ? 1 : 0;
                dr["IsChecked"] = false;
            }
            return ds;
        }

        /// <summary>
        /// 差异目录
        /// </summary>
        /// <param name="type">1: 下载（服务器有而本地没有或内容不同）; 2: 上传（本地有而服务器没有或内容不同）</param>
        /// <returns>differing entries with an IsSelected column</returns>
        public static DataSet GetCYDirectoryxx(int type)
        {
            DataTable local = GetLocalDzzl().Tables[0];
            DataTable remote = GetRemoteDzzl().Tables[0];
            DataTable source = type == 1 ? remote : local;
            Dictionary<string, DataRow> other = new Dictionary<string, DataRow>();
            foreach (DataRow dr in (type == 1 ? local : remote).Rows)
            {
                if (type == 2 && dr["QYBZ"].ToString() == "N")
                {
                    continue;
                }
                other[dr["PATH"].ToString()] = dr;
            }

            DataTable dt = GetLocalEmptyTable();
            dt.Columns.Add("IsSelected", typeof(bool)).DefaultValue = false;
            foreach (DataRow dr in source.Rows)
            {
                if (type == 1 && dr["QYBZ"].ToString() == "N")
                {
                    continue;
                }
                DataRow match;
                bool differs = !other.TryGetValue(dr["PATH"].ToString(), out match)
                    || (dr["TYPE"].ToString() == "1" && !string.Equals(dr["MD5"].ToString(), match["MD5"].ToString(), StringComparison.OrdinalIgnoreCase));
                if (differs)
                {
                    dt.ImportRow(dr);
                }
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>
        /// 删除服务器上的文件或目录
        /// </summary>
        /// <param name="relativePath">相对路径，以"/"开头</param>
        public static void DelRemoteDir(string relativePath)
        {
            Hashtable args = ProjectArgs();
            args["PATH"] = relativePath;
            var result = Utils.SendPacket<object>("PRIVELIX_DZZL_04", args);
            if (result.Success)
            {
                DB.DBHelper.Delete("delRemoteDzzlTree", new Hashtable { { "PATH", relativePath } });
            }
        }

        #endregion

        #region 文件传输

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="remotefilepath">相对路径</param>
        /// <param name="localfilepath">本地文件</param>
        public static ReturnValue DownloadFile(string remotefilepath, string localfilepath)
        {
            return Utils.DownloadFile(SERVICEID_DOWNLOAD, localfilepath, TransferArgs(remotefilepath));
        }

        /// <summary>
        /// 在服务器上创建目录
        /// </summary>
        public static ReturnValue UploadDirectory(string remotefilepath, string localfilepath)
        {
            var result = Utils.UploadDirectory(SERVICEID_UPLOAD, TransferArgs(remotefilepath));
            return new ReturnValue { Success = result.Success, MessageCode = result.MessageCode, Message = result.Message };
        }

        /// <summary>
        /// 上传文件; Data holds AttachMsg with the MD5 the server computed.
        /// </summary>
        public static ReturnValue<DataSet> UploadFile(string remotefilepath, string localfilepath)
        {
            return Utils.UploadFile(SERVICEID_UPLOAD, localfilepath, TransferArgs(remotefilepath));
        }

        #endregion

        private static Hashtable ProjectArgs()
        {
            return new Hashtable
            {
                { "USERBM", AppContext.CurrentUser.UserID },
                { "SWSBM", AppContext.CurrentUser.EnterpriseID },
                { "XMBM", AppContext.CurrentTODO["XMBM"].ToString() }
            };
        }

        private static IDictionary<string, string> TransferArgs(string remotefilepath)
        {
            return new Dictionary<string, string>
            {
                { "USERBM", AppContext.CurrentUser.UserID },
                { "SWSBM", AppContext.CurrentUser.EnterpriseID },
                { "XMBM", AppContext.CurrentTODO["XMBM"].ToString() },
                { "PATH", remotefilepath }
            };
        }

        /// <summary>
        /// Runs the writes in one transaction of the project database.
        /// </summary>
        private static void InTransaction(Action<IDBHelper> writes)
        {
            var helper = DB.DBHelper;
            helper.BeginTransaction();
            try
            {
                writes(helper);
                helper.CommitTransaction();
            }
            catch
            {
                helper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// The list columns of a row; missing ones are null.
        /// </summary>
        private static Hashtable ToArgs(DataRow dr)
        {
            Hashtable args = new Hashtable();
            foreach (string column in listColumns)
            {
                args[column] = dr.Table.Columns.Contains(column) && dr[column] != DBNull.Value ? dr[column].ToString() : null;
            }
            return args;
        }

        /// <summary>
        /// The rows in a list table, in a DataSet: the list's column types convert ID/FATHER to
        /// text (so the ID→FATHER relation can be made) and JC to a number.
        /// </summary>
        private static DataSet ToDataSet(DataTable source)
        {
            DataTable dt = GetLocalEmptyTable();
            foreach (DataRow dr in source.Rows)
            {
                dt.ImportRow(dr);
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            return ds;
        }
    }
}
