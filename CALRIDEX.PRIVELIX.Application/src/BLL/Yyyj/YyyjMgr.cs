/*
 * Sends seal-management requests as named packets through Utils.SendPacket. The two lookups pass
 * either a project code or a caller-supplied condition table. The save call flattens two
 * DataTables into a nested Hashtable payload. No state is kept between calls, and the save reads
 * the current user, enterprise and project from AppContext at the moment it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data;
using System.Collections;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIRORIO.Core;

namespace CALRIDEX.PRIVELIX.Application.BLL.Yyyj
{
    /// <summary>
    /// 用印印鉴管理BLL
    /// </summary>
    public class YyyjMgr
    {
        #region 查询数据
        /// <summary>
        /// 查询业务下合同
        /// </summary>
        /// <param name="xmbm">项目编码</param>
        /// <returns></returns>
        public static ReturnValue<DataTable> GetYyyjByXmbm(string xmbm)
        {
            // The project code goes in under key "XMBM"; the request name "PRIVELIX_YYYJ_03" and this
            // key must match what the receiving side expects.
            Hashtable conditions = new Hashtable();
            conditions.Add("XMBM", xmbm);
            return Utils.SendPacket<DataTable>("PRIVELIX_YYYJ_03", conditions);
        }

        /// <summary>
        /// 查询印章/合同关联关系数据
        /// </summary>
        /// <param name="param">查询条件</param>
        /// <returns></returns>
        public static ReturnValue<string> GetYyyjData(Hashtable param)
        {
            // The caller's Hashtable is forwarded unchanged, so its keys must already be the ones
            // request PRIVELIX_YYYJ_01 expects.
            return Utils.SendPacket<string>("PRIVELIX_YYYJ_01", param);
        }
        #endregion 查询数据

        /// <summary>
        /// 保存用印印鉴信息
        /// </summary>
        /// <param name="yybm">印章编码</param>
        /// <param name="dt_yyfg">印章-法规关系</param>
        /// <param name="dt_yyzl">印章-对照资料关系</param>
        /// <param name="strbz">备注</param>
        public static ReturnValue SaveYyyj(string yybm, DataTable dt_yyfg, DataTable dt_yyzl, string strbz)
        {
            // Starts as success and is flipped only when the packet call fails. The DataTable that
            // call returns is never read, so only the outcome, MessageCode and Message reach the
            // caller.
            ReturnValue retValue = new ReturnValue();
            retValue.Success = true;

            Hashtable ht = new Hashtable();
            ht.Add("USERBM", AppContext.CurrentUser.UserID);
            ht.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
            // The project code is read from AppContext.CurrentTODO rather than a parameter, so it
            // reflects whatever item is current when the save runs.
            ht.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            ht.Add("YYBM", yybm);

            Hashtable yys = new Hashtable();

            //印章-法规关系
            List<Hashtable> fgs = new List<Hashtable>();
            Hashtable yyfg;
            // Each row becomes its own Hashtable holding only FGBM and YYDZ, and other columns are
            // dropped. An empty table still adds an empty FGS list, and a null table throws when
            // Rows is read.
            foreach (DataRow yyfgRow in dt_yyfg.Rows)
            {
                yyfg = new Hashtable();
                yyfg.Add("FGBM", yyfgRow["FGBM"]);
                yyfg.Add("YYDZ", yyfgRow["YYDZ"]);
                fgs.Add(yyfg);
            }
            yys.Add("FGS", fgs);
            //印章-对照资料关系
            List<Hashtable> dzzlss = new List<Hashtable>();
            // Only DZZLBM is taken from each row. Both lists and the remark are nested under YYS,
            // beside the user, enterprise, project and seal keys at the top level.
            foreach (DataRow yyzlRow in dt_yyzl.Rows)
            {
                Hashtable yyzl = new Hashtable();
                yyzl.Add("DZZLBM", yyzlRow["DZZLBM"]);
                
                dzzlss.Add(yyzl);
               
            }
            yys.Add("DZZLS", dzzlss);
            yys.Add("BZ", strbz);
            ht.Add("YYS", yys);

            ReturnValue<DataTable> rv = Utils.SendPacket<DataTable>("PRIVELIX_YYYJ_02", ht);

            if (!rv.Success)
            {
                retValue.Success = false;
                retValue.MessageCode = rv.MessageCode;
                retValue.Message = rv.Message;
            }

            return retValue;
        }
    }
}
