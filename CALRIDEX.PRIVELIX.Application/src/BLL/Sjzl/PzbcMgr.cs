/*
 * Reads and writes voucher data for the current project. GetFzflData, GetFzxmData, GetQykmList and
 * GetDictionaryNameById run named statements through ZtDBHelper, and the first three throw
 * ArgumentNullException for an empty key they check. SaveBcpz, GetBcpzData and DeleteBcpzData
 * instead send a Hashtable packet under a named code through Utils.SendPacket. Save and delete
 * first add the current user's UserID and EnterpriseID, the current XMBM and nd, and turn a failed
 * reply into a ReturnValue carrying its MessageCode and Message.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.Common;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using CALRIDEX.PRIVELIX.Application.Entity.Project;
using CALRIDEX.PRIVELIX.Application.Entity.Sjzl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Transactions;

namespace CALRIDEX.PRIVELIX.Application.BLL.Sjzl
{
    public static class PzbcMgr
    {
        public static DataTable GetFzflData(string nd, string ztbm)
        {
            if (string.IsNullOrEmpty(nd))
            {
                throw new ArgumentNullException("nd");
            }
            if (string.IsNullOrEmpty(ztbm))
            {
                throw new ArgumentNullException("ztbm");
            }

            Hashtable parameterObject = new Hashtable();
            parameterObject.Add("ND", nd);
            parameterObject.Add("ZTBM", ztbm);

            DataTable dt = null;
            using (TransactionScope scope = new TransactionScope())
            {
                dt = ZtDBHelper.QueryForDataTable("getFZFLXX", parameterObject);
            }

            return dt;
        }
        /// <summary>
        /// fzxmDm is not checked and goes into FZXM_DM as given.
        /// </summary>
        public static DataTable GetFzxmData(string nd, string ztbm, string fzxmDm)
        {
            if (string.IsNullOrEmpty("nd"))
            {
                throw new ArgumentNullException("nd");
            }
            if (string.IsNullOrEmpty(ztbm))
            {
                throw new ArgumentNullException("ztbm");
            }

            Hashtable parameterObject = new Hashtable();
            parameterObject.Add("ND", nd);
            parameterObject.Add("ZTBM", ztbm);
            parameterObject.Add("FZXM_DM", fzxmDm);
            DataTable dt = null;
            using (TransactionScope scope = new TransactionScope())
            {
                dt = ZtDBHelper.QueryForDataTable("getFZXMXX", parameterObject);
            }

            return dt;
        }
        /// <summary>
        /// 获取科目列表
        /// </summary>
        public static IList<DMCommonTree> GetQykmList(string nd)
        {
            if (string.IsNullOrEmpty(nd))
            {
                throw new ArgumentNullException("nd");
            }
            // Here nd itself is the statement's parameter, not a Hashtable.
            return ZtDBHelper.QueryForList<DMCommonTree>("getQYKM", nd);
        }

        /// <summary>
        /// 根据指定ID从指定字典表中查询名称
        /// </summary>
        /// <param name="nd">年度</param>
        /// <param name="tableName">字典表名称</param>
        /// <param name="nameColumn">名称栏位</param>
        /// <param name="idColumn">Id栏位</param>
        /// <param name="id">Id</param>
        /// <returns>名称</returns>
        public static string GetDictionaryNameById(string nd, string tableName, string nameColumn, string idColumn, string id)
        {
            // Stays empty when the query returns null, so a missing id and an empty name give the
            // same result.
            string ret = "";
            Hashtable parameterObject = new Hashtable();
            parameterObject.Add("ND", nd);
            parameterObject.Add("TABLENAME", tableName);
            parameterObject.Add("NAMECOLUMN", nameColumn);
            parameterObject.Add("IDCOLUMN", idColumn);
            parameterObject.Add("ID", id);
            using (TransactionScope scope = new TransactionScope())
            {
                object name = ZtDBHelper.QueryForObject("queryDictionaryNameById", parameterObject);
                if (name != null)
                {
                    ret = name.ToString();
                }
            }
            return ret;
        }
        /// <summary>
        /// 保存凭证
        /// </summary>
        /// <param name="list"></param>
        /// <param name="nd"></param>
        /// <returns></returns>
        public static ReturnValue SaveBcpz(List<Bcpz> list, string nd)
        {
            ReturnValue result = new ReturnValue();
            result.Success = true;
            Hashtable htArgs = new Hashtable();
            // These header fields apply to every line in PZS and are read from AppContext at call
            // time.
            htArgs.Add("USERBM", AppContext.CurrentUser.UserID);
            htArgs.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
            htArgs.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            htArgs.Add("ND", nd);
            List<Hashtable> args = new List<Hashtable>();
            string dfkm = string.Empty;
            string jfkm = string.Empty;
            foreach (Bcpz item in list)
            {
                Hashtable ht = new Hashtable();
                ht.Add("PZZ", item.Pzz);
                ht.Add("PZH", item.Pzh);
                // Without a date, PZFSRQ and PZQJ are left out of that line's map; with one,
                // DateTime.Parse reads it under the current culture, throws FormatException on
                // text it cannot read, and PZQJ gets the month without a leading zero, e.g. 3 for
                // March.
                if (item.Pzfsrq != null)
                {
                    ht.Add("PZFSRQ", DateTime.Parse(item.Pzfsrq).ToString("yyyy-MM-dd").ToString());
                    ht.Add("PZQJ", DateTime.Parse(item.Pzfsrq).Month.ToString());
                }
                ht.Add("KM_DM", item.KmDm);
                ht.Add("ZY", item.Zy);
                ht.Add("KMXZ", item.Pzzl);
                // Only J goes to jfkm; any other Pzzl value counts as the other side.
                if (item.Pzzl == "J")
                {
                    jfkm += item.Kmmc + "|";
                }
                else
                {
                    dfkm += item.Kmmc + "|";
                }
                ht.Add("JE", item.Je);
                ht.Add("FZFL_DM", item.FzflId);
                ht.Add("FZXM_DM", item.FzxmId);
                args.Add(ht);
            }
            // A second pass is needed because a side's name list is complete only after all lines
            // are read; e.g. J lines named A and B and one other line C give each J line DFKM C
            // and line C DFKM A|B.
            foreach (Hashtable ht in args)
            {
                if (ht["KMXZ"].ToString() == "J")
                {
                    // When the opposite side has no lines, the string is empty and is passed as is.
                    ht.Add("DFKM", dfkm.Length > 0 ? dfkm.Substring(0, dfkm.Length - 1) : dfkm);
                }
                else
                {
                    ht.Add("DFKM", jfkm.Length > 0 ? jfkm.Substring(0, jfkm.Length - 1) : jfkm);
                }
            }
            htArgs.Add("PZS", args);
            // The reply's DataTable is not used; only Success, MessageCode and Message are read.
            ReturnValue<DataTable> rtn = Utils.SendPacket<DataTable>("PRIVELIX_BCPZ_02", htArgs, null);
            if (!rtn.Success)
            {
                result.Success = false;
                result.MessageCode = rtn.MessageCode;
                result.Message = rtn.Message;
            }

            return result;
        }
        /// <summary>
        /// 取凭证数据
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static ReturnValue<DataTable> GetBcpzData(Hashtable param)
        {
            // param is sent unchanged, with none of the user, enterprise, project or year fields
            // that the save and delete methods add.
            ReturnValue<DataTable> rtn = Utils.SendPacket<DataTable>("PRIVELIX_BCPZ_01", param, null);
            return rtn;
        }
        /// <summary>
        /// 删除原始凭证数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="nd"></param>
        /// <returns></returns>
        public static ReturnValue DeleteBcpzData(List<Bcpz> list, string nd)
        {
            ReturnValue result = new ReturnValue();
            result.Success = true;
            Hashtable htArgs = new Hashtable();
            htArgs.Add("USERBM", AppContext.CurrentUser.UserID);
            htArgs.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
            htArgs.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            htArgs.Add("ND", nd);
            List<Hashtable> args = new List<Hashtable>();
            foreach (Bcpz item in list)
            {
                Hashtable ht = new Hashtable();
                // Only each item's Id is sent, as XH; the other Bcpz fields are ignored.
                ht.Add("XH", item.Id);
                args.Add(ht);
            }
            htArgs.Add("PZS", args);
            ReturnValue<DataTable> rtn = Utils.SendPacket<DataTable>("PRIVELIX_BCPZ_03", htArgs, null);
            if (!rtn.Success)
            {
                result.Success = false;
                result.MessageCode = rtn.MessageCode;
                result.Message = rtn.Message;
            }

            return result;
        }
    }
}
