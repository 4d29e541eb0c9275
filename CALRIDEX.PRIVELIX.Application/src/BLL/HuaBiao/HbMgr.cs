/*
 * Business helpers for the table module. Some methods read menus and table info from the local
 * database through DB.Default or DB.ZtDBHelper. Others build Hashtable requests that carry the
 * current user, enterprise and XMBM from AppContext and send them with Utils.SendPacket under a
 * service ID. Tbsj drives the sync path: it reads the last sync time for a code and asks the
 * service for newer data. On a usable reply it passes the ITEM table to SaveSjtbData and then the
 * new time to UpdateTbsj. Service failures reported in a reply are copied into ReturnValue
 * objects.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using CALRIDEX.PRIRORIO.CELL.Entities;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.HuaBiao;

namespace CALRIDEX.PRIVELIX.Application.BLL.HuaBiao
{
    /// <summary>
    /// Holds no state: every method reads the session values from AppContext at call time, so
    /// results depend on the current user and XMBM when the method is called.
    /// </summary>
    public static class HbMgr
    {
        /// <summary>
        /// 获取所有的表种状态(已经填写，未填写)
        /// </summary>
        /// <returns></returns>
        public static List<TableInfo> GetAllTableDataState()
        {
            var resultList = new List<TableInfo>();
            Hashtable hs = new Hashtable();
            hs.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            var ret = Utils.SendPacket<DataTable>("PRIVELIX_BBXX_01", hs);
            // If the reply carries no table, the loop is skipped and the derived checks below find
            // nothing, so an empty list is returned.
            if (ret.Data != null)
            {
                foreach (DataRow dr in ret.Data.Rows)
                {
                    // A DBNull code becomes an empty string instead of failing on ToString.
                    var numberType = dr["BBZL_DM"] == DBNull.Value ? "" : dr["BBZL_DM"].ToString();
                    var ischange = dr["ISCHANGE"] == DBNull.Value ? "" : dr["ISCHANGE"].ToString();
                    // The comparison is case-sensitive: a blank value or exactly "False" gives
                    // false, and any other text, such as "True", "1" or "false", gives true.
                    var isc = string.IsNullOrWhiteSpace(ischange) || ischange == "False" ? false : true;
                    resultList.Add(new TableInfo() { NumberType = numberType, IsChange = isc });
                }
            }


            // Derived state: if any entry with code 100001 or 100003 is changed, a 100005 entry
            // marked changed is appended. For example, rows 100001/false and 100003/true add
            // 100005/true.
            if (resultList.Where(x => x.NumberType == "100001" || x.NumberType == "100003").Any(y => y.IsChange))
            {
                resultList.Add(new TableInfo() { NumberType = "100005", IsChange = true }); 
            }

            // Same rule for the second pair: a changed 100002 or 100004 adds 100006 as changed.
            // The 100005 entry added above matches neither code here, so it cannot trigger this
            // one.
            if (resultList.Where(x => x.NumberType == "100002" || x.NumberType == "100004").Any(y => y.IsChange))
            {
                resultList.Add(new TableInfo() { NumberType = "100006", IsChange = true });
            }
            return resultList;
        }
        /// <summary>
        /// 获取表格菜单
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static DataTable GetHuabiaoMenu(Hashtable hs)
        {
            DataTable dt = null;
            // Hashtable.Add changes the caller's table and throws ArgumentException if it already
            // holds KJZD_DM, so the same Hashtable cannot be passed twice to these methods.
            hs.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            dt = DB.Default.QueryForDataTable("getHuabiaoMenu", hs);
            return dt;
        }

        /// <summary>
        /// 获取表格信息
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static DataTable GetHuaBiaoInfo(Hashtable hs)
        {
            DataTable dt = null;
            // Same precondition as GetHuabiaoMenu: hs must not already contain KJZD_DM, and it
            // keeps the added key afterwards.
            hs.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            dt = DB.Default.QueryForDataTable("getHuabiaoInfo", hs);
            return dt;
        }


        /// <summary>
        /// 获取导出和打印界面的报表
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static DataTable GetHuaBiaoExportAndPrintMenu(Hashtable hs)
        {
            DataTable dt = null;
            // Adds KJZD_DM to the caller's table in the same way, with the same duplicate-key
            // exception.
            hs.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            dt = DB.Default.QueryForDataTable("getExportAndPrintMenu", hs);
            return dt;
        }


        /// <summary>
        /// 获取一级折叠底管按钮信息
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static DataTable GetYJSCDGMenu(Hashtable hs)
        {
            DataTable dt = null;
            // Unlike the three methods above, no KJZD_DM is added, so hs goes to the query exactly
            // as given.
            dt = DB.Default.QueryForDataTable("getYJSCDG", hs);
            return dt;
        }
        
        /// <summary>
        /// 保存表格菜单信息
        /// </summary>
        /// <returns></returns>
        public static ReturnValue Save(List<HuaBiaoMenu> CheckedMenuList, string type)
        {
            var result = new ReturnValue();
            // Starts as success and is only overwritten from a failed reply; nothing from the
            // reply's data is copied.
            result.Success = true;
            Hashtable hs = new Hashtable();
            hs.Add("USERBM", AppContext.CurrentUser.UserID);
            hs.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
            hs.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            List<Hashtable> hsList = new List<Hashtable>();
            // Every menu entry gets the same TYPE. An empty list still sends the request with an
            // empty MENUS list, and a null list throws at the foreach.
            foreach (var m in CheckedMenuList)
            {
                var ht = new Hashtable();
                ht.Add("BBZL", m.BBZL_DM);
                ht.Add("TYPE", type);
                hsList.Add(ht);
            }
            hs.Add("MENUS", hsList);
            var ret = Utils.SendPacket<DataTable>("PRIVELIX_MENUS_02", hs);
            if (!ret.Success)
            {
                result.Success = false;
                result.MessageCode = ret.MessageCode;
                result.Message = ret.Message;
            }
            return result;
        }

        /// <summary>
        /// 保存表格数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="reportCode"></param>
        /// <returns></returns>
        public static ReturnValue<DataSet> SaveHBData(FtclCellData[] data, string reportCode)
        {
            var result = new ReturnValue<DataSet>();
            result.Success = true;
            Hashtable hs = new Hashtable( );
            hs.Add("USERBM", AppContext.CurrentUser.UserID);
            hs.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
            hs.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            // reportCode is sent twice: once as YWLX at the top level and again as REPORTCODE in
            // every row.
            hs.Add("YWLX", reportCode);

            List<Hashtable> hsList=new List<Hashtable>();
            foreach (FtclCellData d in data)
            {
                Hashtable hss = new Hashtable();

                hss.Add("REPORTCODE", reportCode);
                hss.Add("IROW", d.IRow);
                hss.Add("ICOL", d.ICol);
                // The cell value goes out under IVALUE and the flag under FLAG, the same keys
                // SaveSjtbData uses when it writes cells locally.
                hss.Add("IVALUE", d.CValue);
                hss.Add("FLAG", d.CFlag);

                hsList.Add(hss);
            }
            hs.Add("DATAS", hsList);
            var ret = Utils.SendPacket<DataSet>("PRIVELIX_HBDATA_SJTB_02", hs);
            if (!ret.Success)
            {
                result.Success = false;
                result.MessageCode = ret.MessageCode;
                result.Message = ret.Message;
            }
            // Data is copied even when the call failed, so callers must check Success before using
            // it.
            result.Data = ret.Data;
            return result;
        }


        /// <summary>
        /// 数据同步
        /// </summary>
        /// <param name="ywlx"></param>
        public static void Tbsj(string ywlx)
        {
            string sctbsj = string.Empty;

            // The last stored sync time for this ywlx. When no record exists, SCTBSJ is sent as an
            // empty string.
            object obj = DB.ZtDBHelper.QueryForObject("getSJTBSJ", ywlx);
            if (obj != null)
            {
                sctbsj = obj.ToString();
            }
            Hashtable hs = new Hashtable() 
                { 
                { "USERBM", AppContext.CurrentUser.UserID}, { "XMBM", AppContext.CurrentTODO["XMBM"]}, { "YWLX",ywlx}, { "SCTBSJ",sctbsj}
                };
            var ret = Utils.SendPacket<DataSet>("PRIVELIX_HBDATA_SJTB_01", hs);
            // Sync goes ahead only on success with a non-empty TBSJ in the first AttachMsg row.
            // Otherwise local cells and the stored time stay unchanged.
            if (ret.Success && !string.IsNullOrEmpty(ret.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString()))
            {
                // The data is saved before the new time is recorded. If saving throws, UpdateTbsj
                // is not reached, and the next call asks again from the old time.
                SaveSjtbData(ret.Data.Tables["ITEM"], ywlx);
                UpdateTbsj(ret.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString(), ywlx);
            }
        }
        /// <summary>
        /// 保存同步数据到本地
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="bbDm"></param>
        private static void SaveSjtbData(DataTable dt, string bbDm)
        {
            // DataTableCollection also returns null when the reply has no ITEM table. In that case
            // local cells are left untouched, but Tbsj still records the new time afterwards.
            if (dt == null)
            {
                return;
            }
            IDBHelper db = DB.ZtDBHelper;
            try
            {
                // The delete and the inserts share one transaction, so a failure part way rolls
                // back the delete too and the old cells survive.
                db.BeginTransaction();
                // All existing cells for the code are removed first, so an empty table leaves no
                // stored cells for that code.
                db.Delete("delCellData", bbDm);
                Hashtable h;
                foreach (DataRow row in dt.Rows)
                {
                    h = new Hashtable();
                    h.Add("REPORTCODE", bbDm);
                    // Values are stored as strings, and a DBNull column becomes an empty string.
                    h.Add("IROW", row["IROW"].ToString());
                    h.Add("ICOL", row["ICOL"].ToString());
                    h.Add("IVALUE", row["IVALUE"].ToString());
                    h.Add("FLAG", row["FLAG"].ToString());
                    db.Insert("InsertCellData", h);
                }
                db.CommitTransaction();
            }
            catch
            {
                db.RollbackTransaction();
                // A bare throw rethrows the original exception after the rollback, so the caller
                // still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Upserts the sync time per ywlx. It counts existing records with existSJTBSJC, updates
        /// when the count is above zero and inserts otherwise; int.Parse throws if the count is not
        /// an integer string.
        /// </summary>
        public static void UpdateTbsj(string tbsj, string ywlx)
        {
            Hashtable hs = new Hashtable( );
            hs.Add("ywlx", ywlx);
            hs.Add("sctbsj", tbsj);
            if (DB.ZtDBHelper.QueryForObject("existSJTBSJC", hs) != null && (int.Parse(DB.ZtDBHelper.QueryForObject("existSJTBSJC", hs).ToString()) > 0))
            {
                DB.ZtDBHelper.Update("updateSJTBSJC", hs);
            }
            else
            {
                DB.ZtDBHelper.Insert("saveSJTBSJC", hs);
            }
        }
    }
}
