/*
 * Pulls one business type's data (ywlx) from the server and mirrors it into local tables. Tbsj
 * sends the last stored sync time for the type, the current user, the project code and the year
 * from GetJznd. If the server replies with a non-empty TBSJ, one of the Save methods replaces the
 * local rows for that type, or a delete empties them. The new TBSJ is then stored through
 * UpdateTbsj. Every Save method does its delete and its inserts inside one ZtDBHelper transaction.
 * If that transaction fails, it is rolled back and the exception propagates, so the sync time is
 * not advanced.
 */
using System;
using System.Collections;
using System.Data;
using CALRIDEX.PRIRORIO.Core;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIRORIO.Core.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Sjtb
{
    public static class SjtbMgr
    {
        public static void Tbsj(string ywlx)
        {
            string sctbsj = string.Empty;
            // The stored last sync time for this type is sent as SCTBSJ. When the lookup returns
            // null, an empty string is sent instead.
            object temper = ZtDBHelper.QueryForObject("getSJTBSJ",ywlx);
            if (temper != null)
            {
                sctbsj = temper.ToString();
            }
            // ND comes from GetJznd and is an empty string when no project or start date is set.
            // CurrentTODO must hold XMBM.
            Hashtable grmx = new Hashtable()
                        {
                            {"USERBM",AppContext.CurrentUser.UserID},
                            {"XMBM", AppContext.CurrentTODO["XMBM"]},
                            {"YWLX",ywlx},
                            {"SCTBSJ",sctbsj},
                            {"ND",GetJznd()}
                        };
            ReturnValue<DataSet> rss = Common.Utils.SendPacket<DataSet>("PRIVELIX_SJTB_01", grmx, null);
            // Nothing is written when the call fails or TBSJ is empty, and the stored time is left
            // as it was. The next call therefore sends the same SCTBSJ again. A successful reply
            // is expected to carry an AttachMsg table with at least one row.
            if (rss.Success && !string.IsNullOrEmpty(rss.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString()))
            {
                // For BCPZS, and for any type not matched below, only the new sync time is saved.
                if (ywlx != "BCPZS")
                {
                    if (ywlx == "PZTZS")
                    {
                        // The DataSet table indexer returns null when the reply has no ITEM table.
                        // In that case the local rows for the type are deleted instead of
                        // replaced.
                        if (rss.Data.Tables["ITEM"] == null)
                        {
                            ZtDBHelper.Delete("delPztz", null);
                        }
                        else
                        {
                            SavePztz(rss.Data.Tables["ITEM"]);
                        }

                    }
                    else if (ywlx == "KJKMS")
                    {
                        if (rss.Data.Tables["ITEM"] == null)
                        {
                            ZtDBHelper.Delete("deleteAllDyjg", GetJznd());
                        }
                        else
                        {
                            SaveKjkms(rss.Data.Tables["ITEM"]);
                        }

                    }
                    else if (ywlx == "PLQM")
                    {
                        if (rss.Data.Tables["ITEM"] == null)
                        {
                            ZtDBHelper.Delete("deletePLQM", null);
                        }
                        else
                        {
                            SavePLQM(rss.Data.Tables["ITEM"]);
                        }

                    }
                    else if (ywlx == "OFFSET")
                    {
                        if (rss.Data.Tables["ITEM"] == null)
                        {
                            ZtDBHelper.Delete("deleteSubjectOffset", null);
                        }
                        else
                        {
                            SaveSubjectOffset(rss.Data.Tables["ITEM"]);
                        }

                    }
                }
                //保存同步时间
                UpdateTbsj(rss.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString(), ywlx);
            }
        }

        /// <summary>
        /// 更新时间同步
        /// </summary>
        /// <param name="tbsj"></param>
        private static void UpdateTbsj(string tbsj, string ywlx)
        {
            // Works as an upsert. existSJTBSJC returns a count for the type; a count above zero
            // updates the existing record, otherwise a new one is inserted.
            Hashtable hs = new Hashtable();
            hs.Add("ywlx", ywlx);
            hs.Add("sctbsj", tbsj);
            if (ZtDBHelper.QueryForObject("existSJTBSJC", hs) != null && int.Parse(ZtDBHelper.QueryForObject("existSJTBSJC", hs).ToString()) > 0)
            {
                ZtDBHelper.Update("updateSJTBSJC", hs);
            }
            else
            {
                ZtDBHelper.Insert("saveSJTBSJC", hs);
            }
        }
        /// <summary>
        /// 保存凭证置示
        /// </summary>
        /// <param name="dt"></param>
        private static void SavePztz(DataTable dt)
        {
            //处理数据的过程
            var Idb = ZtDBHelper;
            try
            {
                // The delete and all inserts share one transaction. On any failure the rollback
                // keeps the previous rows and the rethrow stops Tbsj before UpdateTbsj runs.
                Idb.BeginTransaction();
                Idb.Delete("delPztz", null);
                foreach (DataRowView Row in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    // Every column is copied under its own name, so the insert statement receives
                    // whatever columns the server sent.
                    foreach (DataColumn column in dt.Columns)
                    {
                        ht[column.ColumnName] = Row[column.ColumnName];
                    }
                    Idb.Insert("InsertPztz", ht);
                }
                Idb.CommitTransaction();
            }
            catch
            {
                Idb.RollbackTransaction();
                throw;
            }
        }
        /// <summary>
        /// 保存会计科目抵销
        /// </summary>
        /// <param name="dt"></param>
        private static void SaveSubjectOffset(DataTable dt)
        {
            //处理数据的过程
            var Idb = ZtDBHelper;
            try
            {
                Idb.BeginTransaction();
                Idb.Delete("deleteSubjectOffset", GetJznd());
                foreach (DataRowView Row in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    // Server column names are renamed to the parameter names that
                    // insertSubjectOffset reads, for example XTKMDM becomes CodingStandard.
                    ht["CodingStandard"] = Row["XTKMDM"];
                    ht["AmountOffsetDebtor"] = Row["JFDXJE"];
                    ht["AmountOffsetCreditor"] = Row["DFDXJE"];
                    ht["AmountDirection"] = Row["JDFX"];
                    Idb.Insert("insertSubjectOffset", ht);
                }
                Idb.CommitTransaction();
            }
            catch
            {
                Idb.RollbackTransaction();
                throw;
            }
        }
        /// <summary>
        /// 保存会计科目
        /// </summary>
        /// <param name="dt"></param>
        private static void SaveKjkms(DataTable dt)
        {
            //处理数据的过程
            var Idb = ZtDBHelper;

            try
            {
                Idb.BeginTransaction();
                // The year-scoped delete is the same one Tbsj runs when ITEM is missing. Rows are
                // then written with insertKmdyJg, the statement KmdyMgr uses for its mapping
                // saves.
                Idb.Delete("deleteAllDyjg", GetJznd());
                foreach (DataRowView Row in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    foreach (DataColumn column in dt.Columns)
                    {
                        ht[column.ColumnName] = Row[column.ColumnName];
                    }
                    Idb.Insert("insertKmdyJg", ht);
                }
                Idb.CommitTransaction();
            }
            catch
            {
                Idb.RollbackTransaction();
                throw;
            }
        }
        /// <summary>
        /// 保存报表签名
        /// </summary>
        /// <param name="dt"></param>
        private static void SavePLQM(DataTable dt)
        {
            //处理数据的过程
            var Idb = ZtDBHelper;
            try
            {
                Idb.BeginTransaction();
                Idb.Delete("deletePLQM", GetJznd());
                foreach (DataRowView Row in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    ht["BBZL_DM"] = Row["BBZL_DM"];
                    ht["BZR"] = Row["BZR"];
                    // A blank date is stored as null, not as an empty string. DBNull counts as
                    // blank here, because its ToString is empty.
                    ht["BZRQ"] = string.IsNullOrWhiteSpace(Row["BZRQ"].ToString()) ? null : Row["BZRQ"];
                    ht["FHR"] = Row["FHR"];
                    ht["FHRQ"] = string.IsNullOrWhiteSpace(Row["FHRQ"].ToString()) ? null : Row["FHRQ"];
                    Idb.Insert("inserPLQM", ht);
                }
                Idb.CommitTransaction();
            }
            catch
            {
                Idb.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Returns the year of QSRQ_Q, or an empty string when there is no project or no start date.
        /// For example, 2023-01-01 gives "2023".
        /// </summary>
        private static string GetJznd()
        {
            string jzrq = "";
            if (AppContext.CurrentProjectInfo != null)
            {
                if (AppContext.CurrentProjectInfo.QSRQ_Q != null)
                {
                    jzrq = AppContext.CurrentProjectInfo.QSRQ_Q.Value.Year.ToString();
                }

            }
            return jzrq;
        }
    }
}
