/*
 * Queries an account set held in Paradox tables for accounts, account balances, vouchers,
 * auxiliary classes, auxiliary items and their balances, each returned as a DataSet. Each method
 * fetches the ParadoxDataProvider singleton and passes a fixed SELECT to GetZtDataSet. Nothing is
 * cached or shared beyond that provider, so the methods can be called in any order.
 */
using CALRIDEX.PRIVELIX.Application.DAL;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Utility;

namespace InternalServiceManager.Service.BAL
{
    public class ZTDRManager
    {
        #region 查询账套中的信息

        /// <summary>
        /// 查询账套中的科目信息
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataSet GetDMKMFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            // Aliases ZYGS to KMLB and adds the constant columns MJBZ 'N' and HBDM 'RMB'.
            string sql = "SELECT KMDM,KMMC,ZYGS AS KMLB,KMJB,KMDM_JD,KMMX,'N' AS MJBZ,'RMB' AS HBDM FROM KM.DB";
            return paradox.GetZtDataSet(sql);
        }

        /// <summary>
        /// 查询账套中的科目余额表信息
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataSet GetKMYEFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            // NMYE is derived in SQL as NCYE + JFJE1 - DFJE1, so 500, 120 and 20 give 600. The
            // period is always reported as '1'.
            string sql = "SELECT '1' as YPERIOD,  KMDM,'RMB' AS HBDM,NCYE,NCSL,JFJE1 AS BQJF,DFJE1 AS BQDF,JFSL1 AS LJJF,DFSL1 AS LJDF,(NCYE + JFJE1 - DFJE1) AS NMYE FROM KMYE.DB";
            return paradox.GetZtDataSet(sql);
        }

        /// <summary>
        /// 查询账套中的凭证信息
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataSet GetPZXXFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            // Every voucher row gets HBDM 'RMB', and the amount comes from the RMB column renamed
            // to PZJE.
            string sql = "SELECT PZH,PZRQ,JD,KMDM,'RMB' AS HBDM,BMDM,XMDM,ZY,SR AS TDR,JZR ,SH AS JCR,DFKM,RMB AS PZJE,HL,FDETAILID FROM JZPZ.DB";
            return paradox.GetZtDataSet(sql);
        }

        /// <summary>
        /// 查询账套中的辅助分类信息
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataSet GetFZFLXXFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            string sql = "SELECT FITEMCLASSID,FNAME,FITEMID,F_SIZE FROM T_ITEMCLASS.DB";
            return paradox.GetZtDataSet(sql);
        }

        /// <summary>
        /// 查询账套中的辅助项目信息
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataSet GetFZXMXXFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            string sql = "SELECT XMDM, XMMC, XMMX, XMJB, XMDM_JD FROM XM.DB";
            return paradox.GetZtDataSet(sql);
        }

        /// <summary>
        /// 查询账套中的辅助项目余额表信息
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataSet GetFZXMYEXXFromPara()
        {
            ParadoxDataProvider paradox = Singleton<ParadoxDataProvider>.Instance;
            // Columns are returned under their source names, including the direction flag YEFX,
            // with no renaming or derived values.
            string sql = "SELECT KMDM,FDETAILID,YEFX,NCYE,NCSL,JFJE1,DFJE1,JFSL1,DFSL1 FROM T_FZYE.DB";
            return paradox.GetZtDataSet(sql);
        }
        #endregion
    }
}
