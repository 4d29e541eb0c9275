/*
 * Manages the mapping between enterprise accounting subjects and standard system subjects for a
 * year (ND). It loads both subject lists and a colon-separated rule file. It writes the mapping
 * table through insertKmdyJg in several ways: replacing the whole year from a list or from the
 * getKmdy_AutoMapping suggestions, replacing single enterprise-subject entries, or appending rows
 * imported from other enterprises. Other methods send the local mappings to the server or fetch
 * mappings from it through SendPacket. All database work goes through the shared ZtDBHelper.
 * Multi-row writes are wrapped in a transaction that is rolled back and rethrown on failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.Entity.Sjzl;
using CALRIDEX.PRIVELIX.Application.Common;
using System.Data;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using System.IO;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIRORIO.Common;

namespace CALRIDEX.PRIVELIX.Application.BLL.Sjzl
{
    public static class KmdyMgr
    {
        /// <summary>
        /// hs is passed to getQYKMO as is and must also hold ND, which becomes each subject's Year.
        /// </summary>
        public static List<SubjectInfo> LoadEnterpriseSubjects(Hashtable hs)
        {
            List<SubjectInfo> list = new List<SubjectInfo>();
            if (hs == null)
            {
                throw new ArgumentNullException("企业科目查询参数为空");
            }
            DataTable dt = ZtDBHelper.QueryForDataTable("getQYKMO",hs);
            foreach (DataRow row in dt.Rows)
            {
                SubjectInfo subj = new SubjectInfo();
                subj.Number = row["KM_DM"].ToString();
                subj.ParentNumber = row["SJ_KM_DM"].ToString();
                // Rows whose parent is root are skipped, compared case-insensitively so ROOT also
                // matches. Rows with a blank full name are skipped as well.
                if (subj.ParentNumber.ToLowerInvariant() == "root")
                {
                    continue;
                }
                subj.Name = row["KM_QC"].ToString();
                if (string.IsNullOrWhiteSpace(subj.Name))
                {
                    continue;
                }
                subj.Type = row["KMLB"].ToString();
                subj.Year = hs["ND"].ToString();
                int level = 0;
                // A KMJC that does not parse leaves the level at 0.
                int.TryParse(row["KMJC"].ToString(),out level);
                subj.Level = level;
                list.Add(subj);
            }
            return list;
        }

        /// <summary>
        /// 获取所有的系统科目信息
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static List<SubjectInfo> LoadStandardSubjects(Hashtable hs)
        {
            List<SubjectInfo> list = new List<SubjectInfo>();
            if (hs == null)
            {
                throw new ArgumentNullException("系统科目查询参数为空");
            }
            DataTable dt = ZtDBHelper.QueryForDataTable("getXTKM", hs);
            foreach (DataRow row in dt.Rows)
            {
                SubjectInfo subj = new SubjectInfo();
                // The displayed code is used as Number, not SJ_XTKM_DM's counterpart. DBNull
                // values in these columns become empty strings through ToString.
                subj.Number = row["DISPLAY_XTKM_DM"].ToString();
                subj.ParentNumber = row["SJ_XTKM_DM"].ToString();
                subj.Name = row["XTKM_MC"].ToString();
                subj.Type = row["KMLB_DM"].ToString();
                subj.Year = hs["ND"].ToString();
                subj.State = row["KMXZ"].ToString();
                int level = 0;
                int.TryParse(row["KMJC"].ToString(), out level);
                subj.Level = level;
                subj.KeyWord = row["KEYWORDS"].ToString();
                subj.Category = row["Category"] == DBNull.Value ? "" : row["Category"].ToString();
                list.Add(subj);
            }
            return list;
        }

        /// <summary>
        /// 读取规则文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static List<SubjectInfo> LoadRules(string path)
        {
            List<SubjectInfo> list = new List<SubjectInfo>();
            // A missing file is not an error; it gives an empty list.
            if (!File.Exists(path))
            {
                return list;
            }
            // The file is decoded with Encoding.Default, so it must be saved in that encoding.
            string[] rules = File.ReadAllLines(path, Encoding.Default);
            foreach (string ruleTolk in rules)
            {
                string rule = ruleTolk.Trim();
                if (string.IsNullOrWhiteSpace(rule))
                {
                    continue;
                }
                SubjectInfo info = new SubjectInfo();
                // Fields are split on either an ASCII or a full-width colon. RemoveEmptyEntries
                // drops empty fields, which shifts later positions left. A line left with fewer
                // than six fields throws IndexOutOfRangeException. For example,
                // 1001:Cash:abc:x:Red:0.5 gives Number 1001, Name Cash, Rule abc, Color Red and
                // Opacity 0.5.
                string[] cls = rule.Split(new char[] { ':', '：' }, StringSplitOptions.RemoveEmptyEntries);
                info.Number = cls[0].Trim();
                info.Name = cls[1].Trim();
                info.Rule = cls[2].Trim();
                info.Color = cls[4].Trim();
                double opacity = 0.0;
                // A value that does not parse gives an opacity of 0.
                double.TryParse(cls[5].Trim(), out opacity);
                info.Opacity = opacity;
                list.Add(info);
            }
            return list;
        }

        /// <summary>
        /// 保存科目对照关系
        /// </summary>
        /// <param name="hs"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool SaveRuleMappings(Hashtable hs, List<SubjectInfo> list)
        {
            bool flag = false;
            if (hs == null)
            {
                throw new ArgumentNullException("科目自动对照参数为空");
            }
            // Existing mappings are replaced only if the supplied list has entries; otherwise nothing is
            // deleted or inserted, and the method still returns true.
            var Idb = ZtDBHelper;
            try
            {
                Idb.BeginTransaction();
                if (list != null && list.Count > 0)
                {
                    // The delete uses hs, so it covers the same year as the rows inserted below.
                    Idb.Delete("deleteAllDyjg", hs);
                    // Each item links its standard subject (Number) to the enterprise subject
                    // fields. The year comes from hs, not from the item.
                    foreach (SubjectInfo info in list)
                    {
                        Hashtable h = new Hashtable();
                        h.Add("ND", hs["ND"]);
                        h.Add("XTKM_DM", info.Number);
                        h.Add("QYKM_DM", info.NumberEnterprise);
                        h.Add("QYKM_MC", info.NameEnterprise);
                        h.Add("QYKMLB", info.TypeEnterprise);
                        h.Add("KMXZ", info.State);
                        h.Add("COLOR", info.Color);
                        h.Add("OPACITY", info.Opacity);
                        Idb.Insert("insertKmdyJg", h);
                    }
                }
                Idb.CommitTransaction();
                flag = true;
            }
            catch
            {
                // flag is set only after the commit, and any exception is rethrown. The method
                // therefore returns true or throws.
                Idb.RollbackTransaction();
                throw;
            }
            return flag;
        }

        /// <summary>
        /// This and the following lookup methods only check their argument and pass it to the named
        /// query.
        /// </summary>
        public static DataTable GetKmlb(string kjzdDM)
        {
            if (string.IsNullOrEmpty(kjzdDM))
            {
                throw new ArgumentNullException("企业执行会计准则为空");
            }
            DataTable dt = ZtDBHelper.QueryForDataTable("getXTKMLB",kjzdDM);
            return dt;
        }

        public static DataTable GetQykm(Hashtable hs)
        {
            if (hs == null)
            {
                throw new ArgumentNullException("企业科目查询参数为空");
            }
            DataTable dt = ZtDBHelper.QueryForDataTable("getKmdy_Qykm", hs);
            return dt;
        }

        public static DataTable GetXtkm(Hashtable hs)
        {
            if (hs == null)
            {
                throw new ArgumentNullException("系统科目查询参数为空");
            }
            DataTable dt = ZtDBHelper.QueryForDataTable("getKmdy_Xtkm", hs);
            return dt;
        }

        public static DataTable GetXtkmDzjg(Hashtable hs)
        {
            if (hs == null)
            {
                throw new ArgumentNullException("系统科目对照结果明细查询参数为空");
            }
            DataTable dt = ZtDBHelper.QueryForDataTable("getKmdy_XtkmDetail", hs);
            return dt;
        }

        public static DataTable GetQykmDzjg(Hashtable hs)
        {
            if (hs == null)
            {
                throw new ArgumentNullException("企业科目对照结果明细查询参数为空");
            }
            DataTable dt = ZtDBHelper.QueryForDataTable("getKmdy_QykmDetail", hs);
            return dt;
        }

        /// <summary>
        /// 根据会计科目代码删除对照关系
        /// </summary>
        /// <param name="hs">参数</param>
        /// <returns>删除条目数</returns>
        public static int DeleteDzjgByKmDm(Hashtable hs)
        {
            if (hs == null)
            {
                throw new ArgumentNullException("删除科目对照结果参数为空");
            }
            return ZtDBHelper.Delete("deleteDyjgByKmDm", hs);
        }

        /// <summary>
        /// 重置所有科目对照结果
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static int ResetDyjg(Hashtable hs)
        {
            if (hs == null)
            {
                throw new ArgumentNullException("重置科目对照结果参数为空");
            }
            return ZtDBHelper.Delete("deleteAllDyjg", hs);
        }

        public static void DeleteSJTBSJC(string ywlx)
        {
            ZtDBHelper.Delete("deleSJTBSJC", ywlx);
        }
        /// <summary>
        /// Suggestions are read before the transaction starts. When there are none, the current
        /// mapping is kept and true is returned. Otherwise all mappings for the year are replaced
        /// by the suggested rows. COLOR and OPACITY are not set for these rows.
        /// </summary>
        public static bool AutoMapping(Hashtable hs)
        {
            bool flag = false;
            if (hs == null)
            {
                throw new ArgumentNullException("科目自动对照参数为空");
            }
            var mappingData = ZtDBHelper.QueryForDataTable("getKmdy_AutoMapping", hs);
            var Idb = ZtDBHelper;
            try
            {
                Idb.BeginTransaction();
                if (mappingData != null && mappingData.Rows.Count > 0)
                {
                    Idb.Delete("deleteAllDyjg", hs);
                    foreach (DataRow row in mappingData.Rows)
                    {
                        Hashtable h = new Hashtable();
                        h.Add("ND", hs["ND"]);
                        h.Add("XTKM_DM", row["XTKM_DM"]);
                        h.Add("QYKM_DM", row["QYKM_DM"]);
                        h.Add("QYKM_MC", row["QYKM_MC"]);
                        h.Add("QYKMLB", row["QYKMLB"]);
                        h.Add("KMXZ", row["KMXZ"]);
                        Idb.Insert("insertKmdyJg", h);
                    }
                }
                Idb.CommitTransaction();
                flag = true;
            }
            catch
            {
                Idb.RollbackTransaction();
                throw;
            }
            return flag;
        }

        /// <summary>
        /// 科目对照整体保存
        /// </summary>
        /// <param name="hsList">每个科目对照关系项参数有
        /// "ND", hs["ND"]
        /// "XTKM_DM", 系统科目代码
        /// "QYKM_DM", 企业科目代码
        /// "QYKM_MC", 企业科目名称
        /// "QYKMLB", 企业科目代码类别
        /// "KMXZ", 科目性质</param>
        /// <returns></returns>
        public static bool Mapping(List<Hashtable> hsList)
        {
            // An empty list is rejected in the same way as null.
            if (hsList == null || hsList.Count == 0)
            {
                throw new ArgumentNullException("参数为空");
            }
            bool flag = false;
            var oDAO = ZtDBHelper;
            try
            {
                oDAO.BeginTransaction();
                // Each entry first deletes the mapping of its enterprise subject and then inserts
                // the new one. Re-mapping a subject therefore replaces its earlier link, and all
                // entries commit or roll back together.
                foreach (Hashtable hs in hsList)
                {
                    oDAO.Delete("deleteDyjgByQykm", hs);
                    oDAO.Insert("insertKmdyJg", hs);
                }
                oDAO.CommitTransaction();
                flag = true;
            }
            catch
            {
                oDAO.RollbackTransaction();
                throw;
            }
            return flag;
        }
        /// <summary>
        /// 根据系统科目代码删除对照关系
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static bool DeleteDzjgByXtkm(Hashtable hs)
        {
            var oDAO = ZtDBHelper;
            
            // hs is not checked here. The result is true when at least one row was deleted.
            if (oDAO.Delete("deleteDyjgByXtkm", hs) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 根据企业科目代码删除对照关系
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static bool DeleteDzjgByQykm(Hashtable hs)
        {
            var oDAO = ZtDBHelper;
            // The transaction is committed in both branches. The return value only reports whether
            // any row matched.
            oDAO.BeginTransaction();
            if (oDAO.Delete("deleteDyjgByQykm", hs) > 0)
            {
                oDAO.CommitTransaction();
                return true;
            }
            oDAO.CommitTransaction();
            return false;
        }
        /// <summary>
        /// This and the other packet methods return the server's ReturnValue unchanged.
        /// </summary>
        public static ReturnValue<DataTable> GetKmdyData(Hashtable param)
        {
            return Common.Utils.SendPacket<DataTable>("PRIVELIX_KMDY_01", param, null);
        }
        public static ReturnValue<DataTable> GetOtherEnterpriseMapping()
        {
            Hashtable item = new Hashtable();
            // Only the current project code is sent.
            item.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            return Common.Utils.SendPacket<DataTable>("PRIVELIX_KMDY_05", item, null);
        }

        /// <summary>
        /// 上传科目对照关系
        /// </summary>
        /// <param name="nd"></param>
        /// <returns></returns>
        public static ReturnValue UploadData(string nd)
        {
            ReturnValue rvalue = new ReturnValue();
            rvalue.Success = true;
            // Every local mapping row is read. The result starts as a success and changes only on
            // an empty read or a server failure.
            DataTable dtFy = ZtDBHelper.QueryForDataTable("getQykm_Xtkm", null);
            if (dtFy != null && dtFy.Rows.Count > 0)
            {
                Hashtable grmx = new Hashtable();
                grmx.Add("USERBM", AppContext.CurrentUser.UserID);        //当前登录人UserId
                grmx.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);       //当前登录事务所ID
                grmx.Add("XMBM", AppContext.CurrentTODO["XMBM"]);             //当前项目编码
                grmx.Add("ZTBM", "");
                grmx.Add("ND", nd);

                // 表类型 KJKMS DyjList
                List<Hashtable> qList = new List<Hashtable>();
                foreach (DataRow row in dtFy.Rows)
                {
                    Hashtable h = new Hashtable();
                    h.Add("XTKM_DM", row["XTKM_DM"]);
                    h.Add("QYKM_DM", row["QYKM_DM"]);
                    // NUL characters are removed from enterprise subject names before sending.
                    h.Add("QYKM_MC", row["QYKM_MC"].ToString().Replace("\0", ""));
                    h.Add("QYKMLB", row["QYKMLB"]);
                    h.Add("KMXZ", row["KMXZ"]);
                    h.Add("YYCJ", "");
                    // A missing or empty colour is sent as Transparent, and a missing opacity as
                    // 1.
                    h.Add("COLOR", row["Color"] == DBNull.Value || row["Color"].ToString() == string.Empty ? "Transparent" : row["Color"]);
                    h.Add("OPACITY", row["Opacity"] == DBNull.Value ? 1 : row["Opacity"]);
                    qList.Add(h);
                }
                grmx.Add("KJKMS", qList);

                // On failure the server's code and message are copied into the result. On success
                // the result keeps the default values set above.
                ReturnValue<DataTable> rs = Common.Utils.SendPacket<DataTable>("PRIVELIX_KMDY_02", grmx, null);        //跨平台交换数据
                if (!rs.Success)
                {
                    rvalue.Success = false;
                    rvalue.MessageCode = rs.MessageCode;
                    rvalue.Message = rs.Message;
                }
            }
            else
            {
                // With no mapping rows there is nothing to upload, and failure is returned with a
                // message asking the user to finish mapping first.
                rvalue.Message = "没有要上传的数据，请对应完科目后重试！";
                rvalue.Success = false;
            }
            return rvalue;
        }

        /// <summary>
        /// 判断科目是否已经完全对应
        /// </summary>
        /// <returns>true-是；false-否</returns>
        public static bool ShiFouDuiYing()
        {
            // Returns true when the query returns at least one row. This is the same check
            // UploadData uses before uploading.
            DataTable dtFy = ZtDBHelper.QueryForDataTable("getQykm_Xtkm", null);
            if (dtFy != null && dtFy.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///获取其他企业的对应关系
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static ReturnValue<DataTable> GetQynKmdy(Hashtable param)
        {
            return Common.Utils.SendPacket<DataTable>("PRIVELIX_KMDY_04", param, null);
        }

        /// <summary>
        ///保存其他企业对应关系
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="nd"></param>
        public static void BaoCunDuiZhaoGuanXi(DataTable dt, string nd)
        {
            var oDAO = ZtDBHelper;
            try
            {
                // Rows are added to whatever mapping already exists for nd, because nothing is
                // deleted first. A null or empty table commits an empty transaction.
                oDAO.BeginTransaction();
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach(DataRow row in dt.Rows)
                    {
                        Hashtable h = new Hashtable();
                        h.Add("ND", nd);
                        h.Add("XTKM_DM", row["XTKM_DM"]);
                        h.Add("QYKM_DM", row["QYKM_DM"]);
                        h.Add("QYKM_MC", row["QYKM_MC"]);
                        h.Add("QYKMLB", row["QYKMLB"]);
                        h.Add("KMXZ", row["KMXZ"]);
                        h.Add("Color", row["Color"]);
                        h.Add("Opacity", row["Opacity"]);
                        oDAO.Insert("insertKmdyJg",h);
                    }
                }
                oDAO.CommitTransaction();
            }
            catch
            {
                // The rollback discards any rows inserted so far, and the exception then reaches
                // the caller.
                oDAO.RollbackTransaction();
                throw;
            }
        }
    }
}
