/*
 * Runs ledger balance checks against the current account set's data, fetched through ZtDBHelper,
 * and records the outcomes in the check-item table. Check walks the ticked item rows and sends
 * item ID 1 to the per-voucher debit/credit check and ID 2 to the per-account
 * journal-versus-balance-sheet check. It writes the status, log and date into each of those rows,
 * then saves the table in one transaction. Every check method returns an empty string when
 * balanced, or one CRLF-terminated line per imbalance, and Check uses that emptiness to decide
 * pass or fail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using CALRIDEX.PRIRORIO.Core;
using System.Transactions;

namespace CALRIDEX.PRIVELIX.Application.BLL.ZtManager
{
    /// <summary>
    /// 数据校验
    /// </summary>
    public static class DataCheck
    {
        /// <summary>
        /// 获取数据校验项目
        /// </summary>
        /// <returns></returns>
        public static DataTable GetCheckXm()
        {
            return ZtDBHelper.QueryForDataTable("getSJJC");
        }

        public static void Check(DataTable dt_jcxx)
        {
            // Only rows whose IsCheck column is true are processed. Unticked rows are left as they
            // were.
            DataRow[] drs = dt_jcxx.Select("IsCheck=True");
            string retStr = string.Empty;

            //获取凭证表
            DataTable dt_pzxx = ZtDBHelper.QueryForDataTable("getPZXX");

            // The voucher table loaded just above is fetched even when item 1 is not ticked. IDs
            // are compared as strings, so only exactly "1" and "2" start a check, and any other
            // ticked row stays unchanged.
            for (int i = 0; i < drs.Length; i++)
            {
                if (drs[i]["ID"].ToString().Equals("1"))
                {
                    retStr = CheckPZXX(dt_pzxx);
                    // An empty result means balanced: the log is set to the empty string and the
                    // row is marked as passed. Otherwise the message text becomes the log.
                    if (string.IsNullOrEmpty(retStr))
                    {
                        drs[i]["JCRZ"] = retStr;
                        drs[i]["JCZT"] = "平";
                        drs[i]["JCTS"] = "通过";
                    }
                    else
                    {
                        drs[i]["JCRZ"] = retStr;
                        drs[i]["JCZT"] = "不平";
                        drs[i]["JCTS"] = "不通过";
                    }
                    drs[i]["JCSJ"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                }
                else if (drs[i]["ID"].ToString().Equals("2"))
                {
                    retStr = ChecXszYebWithKM();
                    if (string.IsNullOrEmpty(retStr))
                    {
                        drs[i]["JCRZ"] = retStr;
                        drs[i]["JCZT"] = "平";
                        drs[i]["JCTS"] = "通过";
                    }
                    else
                    {
                        drs[i]["JCRZ"] = retStr;
                        drs[i]["JCZT"] = "不平";
                        drs[i]["JCTS"] = "不通过";
                    }
                    drs[i]["JCSJ"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                }
            }

            // The update runs inside a TransactionScope so all rows are written together. If
            // Update throws, Complete is skipped and disposing the scope rolls the work back.
            IList<Hashtable> hts = DataObject.ToList(dt_jcxx.DefaultView);
            using (TransactionScope ts = new TransactionScope())
            {
                ZtDBHelper.Update("updateSJJC",hts);
                ts.Complete();
            }
        }

        /// <summary>
        /// 检查凭证中的每笔分录借贷金额是否平衡
        /// </summary>
        /// <returns></returns>
        public static string CheckPZXX(DataTable dt)
        {
            StringBuilder errors = new StringBuilder();

            //获取每张凭证
            DataTable dt_pz = ZtDBHelper.QueryForDataTable("getSinglePZXX");
            DataRow[] drs;
            decimal sum = 0M;
            // getSinglePZXX supplies one row per voucher, identified by date, voucher word and
            // number. The entries in dt are then matched on those three keys.
            for (int i = 0; i < dt_pz.Rows.Count; i++)
            {
                // The sum is reset for each voucher. Example: entries (JFJE 100, DFJE 0) and (JFJE
                // 0, DFJE 60) give 100 - 60 = 40, so that voucher is reported. A voucher with no
                // matching entries sums to 0 and passes.
                sum = 0M;
                drs = dt.Select("PZFSRQ='" + dt_pz.Rows[i]["PZFSRQ"] + "' and PZZ='" + dt_pz.Rows[i]["PZZ"] + "' and PZH='" + dt_pz.Rows[i]["PZH"] +"'");
                for (int j = 0; j < drs.Length; j++)
                {
                    sum += Convert.ToDecimal(drs[j]["JFJE"]) - Convert.ToDecimal(drs[j]["DFJE"]);
                }
                if (sum != 0M)
                {
                    errors.Append("凭证发生日期=" + dt_pz.Rows[i]["PZFSRQ"] + " 凭证字=" + dt_pz.Rows[i]["PZZ"] + " 凭证号=" + dt_pz.Rows[i]["PZH"] + "对应凭证金额合计不平" + "\r\n");
                }
            }

            return errors.ToString();
        }

        /// <summary>
        /// 核对序时账余额是否平衡
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string CheckXSZ(DataTable dt)
        {
            StringBuilder errors = new StringBuilder();
            decimal sum_jf = 0M, sum_df = 0M;
            // Rows whose PZZL is 借 contribute their JFJE, and every other row contributes its
            // DFJE, so each row counts on one side only. Example: a 借 row of 500 and another row
            // of 450 leave a difference of 50 and one message line.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["PZZL"].ToString().Equals("借"))
                {
                    sum_jf += Convert.ToDecimal(dt.Rows[i]["JFJE"]);
                }
                else
                {
                    sum_df += Convert.ToDecimal(dt.Rows[i]["DFJE"]);
                }
            }
            decimal result = sum_jf - sum_df;
            if (result != 0M)
            {
                errors.Append("本期借方金额合计=" + sum_jf + " 本期贷方金额合计=" + sum_df + " 本期借贷方发生额差额=" + result + "\r\n");
            }
            return errors.ToString();
        }

        /// <summary>
        /// 核对科目余额是否平衡
        /// </summary>
        /// <returns></returns>
        public static string CheckYEB()
        {
            StringBuilder errors = new StringBuilder();
            //获取余额表
            DataTable dt = ZtDBHelper.QueryForDataTable("getFZXMYE");

            decimal sum_jf = 0M, sum_df = 0M,sum_qcjf=0M,sum_qcdf=0M,sum_qmjf=0M,sum_qmdf=0M;
            // Opening and closing amounts go to the debit or credit total by their direction flag,
            // and rows flagged neither 借 nor 贷 are left out of those totals. Every row adds both
            // its period debit and its period credit.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["QCJDBZ"].ToString().Equals("借"))
                {
                    sum_qcjf += Convert.ToDecimal(dt.Rows[i]["QCJE"]);
                }
                else if (dt.Rows[i]["QCJDBZ"].ToString().Equals("贷"))
                {
                    sum_qcdf += Convert.ToDecimal(dt.Rows[i]["QCJE"]);
                }
                if (dt.Rows[i]["QMJDBZ"].ToString().Equals("借"))
                {
                    sum_qmjf += Convert.ToDecimal(dt.Rows[i]["QMJE"]);
                }
                else if (dt.Rows[i]["QMJDBZ"].ToString().Equals("贷"))
                {
                    sum_qmdf += Convert.ToDecimal(dt.Rows[i]["QMJE"]);
                }
                
                sum_jf += Convert.ToDecimal(dt.Rows[i]["JFJE"]);
                sum_df += Convert.ToDecimal(dt.Rows[i]["DFJE"]);
            }
            // Three independent comparisons follow, for period movement, opening and closing, so
            // the result can carry up to three message lines.
            decimal retvalue = sum_jf - sum_df;
            if (retvalue != 0M)
            {
                errors.Append("本期借方金额合计=" + sum_jf + " 本期贷方金额合计=" + sum_df + " 本期借贷方发生额差额=" + retvalue + "\r\n");
            }
            retvalue = sum_qcjf - sum_qcdf;
            if (retvalue != 0M)
            {
                errors.Append("本期期初借方金额合计=" + sum_qcjf + " 本期期初贷方金额合计=" + sum_qcdf + " 本期期初借贷方发生额差额=" + retvalue + "\r\n");
            }
            retvalue = sum_qmjf - sum_qmdf;
            if (retvalue != 0M)
            {
                errors.Append("本期期末借方金额合计=" + sum_qmjf + " 本期期末贷方金额合计=" + sum_qmdf + " 本期期末借贷方发生额差额=" + retvalue + "\r\n");
            }

            return errors.ToString();
        }

        /// <summary>
        /// 核对序时账余额与余额表余额是否平衡
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ChecXSZYEB(DataTable dt)
        {
            StringBuilder errors = new StringBuilder();
            decimal sum_jf = 0M, sum_df = 0M;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Direction is tested against "J" here, not the 借 flag used in CheckXSZ, so the
                // passed table must use that coding. Rows that are not J count as credit.
                if (dt.Rows[i]["JDFX"].ToString().Equals("J"))
                {
                    sum_jf += Convert.ToDecimal(dt.Rows[i]["JFJE"]);
                }
                else
                {
                    sum_df += Convert.ToDecimal(dt.Rows[i]["DFJE"]);
                }
            }
            // The balance table's period debits and credits are summed over all rows regardless of
            // direction. Each side is then compared with the journal total on its own, so each
            // side can add its own message.
            DataTable dt_yeb = ZtDBHelper.QueryForDataTable("getFZXMYE");
            decimal sum_jf_yeb = 0M, sum_df_yeb = 0M;
            for (int i = 0; i < dt_yeb.Rows.Count; i++)
            {
                sum_jf_yeb += Convert.ToDecimal(dt_yeb.Rows[i]["JFJE"]);
                sum_df_yeb += Convert.ToDecimal(dt_yeb.Rows[i]["DFJE"]);
            }
            decimal result = sum_jf - sum_jf_yeb;
            if (result != 0M)
            {
                errors.Append("序时账本期借方发生额合计=" + sum_jf + "\r\n 余额表本期借方发生额合计=" + sum_jf_yeb + "\r\n 序时账与余额表本期借方发生额差额=" + result + "\r\n");
            }
            result = sum_df - sum_df_yeb;
            if (result != 0M)
            {
                errors.Append("序时账本期贷方发生额合计=" + sum_df + "\r\n 余额表本期贷方发生额合计=" + sum_df_yeb + "\r\n 序时账与余额表本期贷方发生额差额=" + result + "\r\n");
            }
            return errors.ToString();
        }

        /// <summary>
        /// 核对序时账余额与余额表余额是否平衡(与会计科目结合)
        /// </summary>
        /// <returns></returns>
        public static string ChecXszYebWithKM()
        {
            StringBuilder errors = new StringBuilder();

            //凭证科目本期发生额合计
            DataTable dt_xsz = ZtDBHelper.QueryForDataTable("getFZJEHJWITHKM");
            //余额表科目本期发生额
            DataTable dt_yeb = ZtDBHelper.QueryForDataTable("getYEZJEHJWITHKM");
            //科目代码说明
            IDictionary<string, string> id_km = ZtDBHelper.QueryForDictionary<string, string>("getQYKMMCDZ", null, "KM_DM", "KM_MC");

            string km;
            decimal result;
            // The loop is driven by the journal totals and looks up names in the code-to-name map,
            // so an account that appears only in the balance table is never reported.
            for (int i = 0; i < dt_xsz.Rows.Count; i++)
            {
                km = dt_xsz.Rows[i]["KM_DM"].ToString();
                // Only the first matching balance row is compared. If several rows share a code,
                // the rest are ignored.
                DataRow[] drs = dt_yeb.Select("KM_DM='" + km + "'");
                if (drs != null && drs.Length > 0)
                {
                    string kmmc = id_km.ContainsKey(km) ? id_km[km] : string.Empty;
                    // Example: journal JFJEHJ 1200 against balance JFJEHJ 1000 gives 200 and a
                    // debit message. The credit side is checked independently below.
                    result = Convert.ToDecimal(dt_xsz.Rows[i]["JFJEHJ"]) - Convert.ToDecimal(drs[0]["JFJEHJ"]);
                    if (result != 0M)
                    {
                        // The name is added only if the code has one, as in the missing-row
                        // branch.
                        errors.Append("科目=" + km + kmmc + "\r\n 序时账本期借方发生额合计=" + Convert.ToDecimal(dt_xsz.Rows[i]["JFJEHJ"]) + "\r\n 余额表本期借方发生额合计=" + Convert.ToDecimal(drs[0]["JFJEHJ"]) + "\r\n 序时账与余额表本期借方发生额差额=" + result + "\r\n");
                    }
                    result = Convert.ToDecimal(dt_xsz.Rows[i]["DFJEHJ"]) - Convert.ToDecimal(drs[0]["DFJEHJ"]);
                    if (result != 0M)
                    {
                        errors.Append("科目=" + km + kmmc + "\r\n 序时账本期贷方发生额合计=" + Convert.ToDecimal(dt_xsz.Rows[i]["DFJEHJ"]) + "\r\n 余额表本期贷方发生额合计=" + Convert.ToDecimal(drs[0]["DFJEHJ"]) + "\r\n 序时账与余额表本期贷方发生额差额=" + result + "\r\n");
                    }
                }
                else
                {
                    // An account that has vouchers but no balance row is reported as a balance
                    // calculation error, with its name if the map has one.
                    if (id_km.ContainsKey(km))
                    {
                        errors.Append("科目=" + km + id_km[km] + " 存在本期凭证信息但未找到本期余额账信息，账套余额账计算错误" + "\r\n");
                    }
                    else
                    {
                        errors.Append("科目=" + km + " 存在本期凭证信息但未找到本期余额账信息，且未找到对应科目名称，账套余额账计算错误" + "\r\n");
                    }
                }
            }

            return errors.ToString();
        }
    }
}
