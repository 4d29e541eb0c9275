/*
 * Reads an account set stored as Paradox tables and returns each table as a DataSet, reshaped to
 * the column names used elsewhere. Every method takes the shared ParadoxDataProvider singleton and
 * runs one fixed SELECT through GetZtDataSet, so the calls are independent and need no particular
 * order.
 */
using CALRIDEX.PRIRORIO.Core.Utility;
using CALRIDEX.PRIVELIX.Application.DAL;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using System.Data;
using CALRIDEX.PRIRORIO.Core;

namespace CALRIDEX.PRIVELIX.Application.BLL.ZtManager
{
    public class ZtOutMgr
    {
        /// <summary>
        /// 获取定额科目数据
        /// </summary>
        /// <returns>定额科目结果集Dataset</returns>
        public static DataSet GetDMKMFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            // ZYGS is aliased to KMLB, and the constants 'N' for MJBZ and 'RMB' for HBDM are
            // supplied on every row.
            string sql = "SELECT KMDM,KMMC,ZYGS AS KMLB,KMJB,KMDM_JD,KMMX,'N' AS MJBZ,'RMB' AS HBDM FROM KM.DB";
            return paradox.GetZtDataSet(sql);
        }

        /// <summary>
        /// 获取科目余额数据
        /// </summary>
        /// <returns>科目余额结果集Dataset</returns>
        public static DataSet GetKMYEFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            // YPERIOD is fixed to '1', and NMYE is computed in the query as opening balance plus
            // period debit minus period credit, e.g. 1000 + 300 - 200 = 1100. LJJF and LJDF are
            // taken from the quantity columns JFSL1 and DFSL1.
            string sql = "SELECT '1' as YPERIOD,  KMDM,'RMB' AS HBDM,NCYE,NCSL,JFJE1 AS BQJF,DFJE1 AS BQDF,JFSL1 AS LJJF,DFSL1 AS LJDF,(NCYE + JFJE1 - DFJE1) AS NMYE FROM KMYE.DB";
            return paradox.GetZtDataSet(sql);
        }

        /// <summary>
        /// 获取会计凭证数据
        /// </summary>
        /// <returns>会计凭证结果集Dataset</returns>
        public static DataSet GetPZXXFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            // SR, SH and RMB are renamed to TDR, JCR and PZJE, and a constant 'RMB' currency code
            // is added. FDETAILID is kept under its own name.
            string sql = "SELECT PZH,PZRQ,JD,KMDM,'RMB' AS HBDM,BMDM,XMDM,ZY,SR AS TDR,JZR ,SH AS JCR,DFKM,RMB AS PZJE,HL,FDETAILID FROM JZPZ.DB";
            return paradox.GetZtDataSet(sql);
        }

        /// <summary>
        /// 获取辅助项目分类数据
        /// </summary>
        /// <returns>辅助项目分类结果集Dataset</returns>
        public static DataSet GetFZFLXXFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            string sql = "SELECT FITEMCLASSID,FNAME,FITEMID,F_SIZE FROM T_ITEMCLASS.DB";
            return paradox.GetZtDataSet(sql);
        }

        /// <summary>
        /// 获取辅助项目数据
        /// </summary>
        /// <returns>辅助项目项目结果集Dataset</returns>
        public static DataSet GetFZXMXXFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            string sql = "SELECT XMDM, XMMC, XMMX, XMJB, XMDM_JD FROM XM.DB";
            return paradox.GetZtDataSet(sql);
        }

        /// <summary>
        /// 获取辅助项目余额数据
        /// </summary>
        /// <returns>辅助项目余额结果集Dataset</returns>
        public static DataSet GetFZXMYEXXFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            // Columns come back under their source names, including the direction flag YEFX, with
            // nothing derived.
            string sql = "SELECT KMDM,FDETAILID,YEFX,NCYE,NCSL,JFJE1,DFJE1,JFSL1,DFSL1 FROM T_FZYE.DB";
            return paradox.GetZtDataSet(sql);
        }

        /// <summary>
        /// 获取辅助核算数据
        /// </summary>
        /// <returns>辅助核算结果集Dataset</returns>
        public static DataSet GetFDetailFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            // Returns every column of T_ItemDetail as stored, so the shape of the result depends
            // on that table.
            string sql = "SELECT * FROM T_ItemDetail.DB";
            return paradox.GetZtDataSet(sql);
        }

     }
}
