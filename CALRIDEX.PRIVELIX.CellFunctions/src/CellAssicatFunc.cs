/*
 * Supplies static functions that report cells call with a params object array to fill in signer
 * names, dates, period values, ledger amounts by account code, other report cells and client
 * details. Most of them read shared state from AppContext: CurrentBBZLDM picks the report type,
 * CurrentProjectInfo holds the start and end dates whose first four characters give the year, and
 * CurrentTODO and CurrentKHXX hold the client record. Most amount functions sum a column of the
 * preloaded FormulaDataSources table by account code prefix, and run a named ZtDBHelper query only
 * when that table is null. Text comes back as strings and amounts as decimals, with an empty
 * string or 0 when nothing is found.
 */
using System;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using CALRIDEX.PRIVELIX.Application;
using System.Collections;
using System.Data;

namespace CALRIDEX.PRIVELIX.CellFunctions
{
    /// <summary>
    /// 项目相关函数定义
    /// </summary>
    public class CellAssicatFunc
    {
        /// <summary>
        /// 取得制表人名称
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetBzr(params  object[] opnd)
        {
            // The report type code in the shared context is the only key the stored signer lookup
            // receives, so the result depends on which report is current when the cell is
            // evaluated.
            string bbzl_dm = CALRIDEX.PRIVELIX.Application.AppContext.CurrentBBZLDM;
            object bzr = ZtDBHelper.QueryForObject("GetBZRbyBBZL_DM",bbzl_dm);
            // A null or empty stored preparer falls back to the logged-in user's real name, so a
            // report that has no saved preparer still shows who is filling it in.
            if (bzr != null && bzr.ToString() != "")
            {
                return bzr.ToString();
            }
            else
            {
                return CALRIDEX.PRIVELIX.Application.AppContext.CurrentUser .RealName;
            }
        }

        /// <summary>
        /// 取得复核人名称
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetFhr(params object[] opnd)
        {
            // Reads the reviewer for the current report type in the same way as GetBzr, using the
            // GetFHRbyBBZL_DM statement.
            string bbzl_dm = CALRIDEX.PRIVELIX.Application.AppContext.CurrentBBZLDM;
            object bzr = ZtDBHelper.QueryForObject("GetFHRbyBBZL_DM", bbzl_dm);
            // When no reviewer is stored, the XMFZR field of the current task record is used
            // instead of the logged-in user.
            if (bzr != null && bzr.ToString() != "")
            {
                return bzr.ToString();
            }
            else
            {
                return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["XMFZR"].ToString();
            }
        }

        /// <summary>
        /// 取得制表日期
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetBzrq(params  object[] opnd)
        {
            string bbzl_dm = CALRIDEX.PRIVELIX.Application.AppContext.CurrentBBZLDM;
            // The stored preparation date is read for the current report type and then reformatted
            // rather than returned raw.
            object bzrq = ZtDBHelper.QueryForObject("GetBZRQbyBBZL_DM", bbzl_dm);
            if (bzrq != null && bzrq.ToString() != "")
            {
                // Parsing and reprinting makes every stored form come out as yyyy-MM-dd; a value
                // that parses to 5 March 2023 is returned as "2023-03-05".
                DateTime strNow = DateTime.Parse(bzrq.ToString());
                return strNow.ToString("yyyy-MM-dd");
            }
            else
            {
                // With no stored date, today's date in the same format is shown, so the cell
                // changes from day to day until a date is saved.
                return DateTime.Now.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// 取得复核日期
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetFhrq(params  object[] opnd)
        {
            string bbzl_dm = CALRIDEX.PRIVELIX.Application.AppContext.CurrentBBZLDM;
            // Same steps as GetBzrq, but against the stored review date query.
            object fhrq = ZtDBHelper.QueryForObject("GetFHRQbyBBZL_DM", bbzl_dm);
            if (fhrq != null && fhrq.ToString() != "")
            {
                DateTime strNow = DateTime.Parse(fhrq.ToString());
                return strNow.ToString("yyyy-MM-dd");
            }
            else
            {
                return DateTime.Now.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// 取得结账年度
        /// </summary>
        /// <returns></returns>
        public static object GetJznd( params object[]opnd )
        {
            // Returns 0 when there is no current project or it has no start date, so callers must
            // treat 0 as "year unknown".
            int jznd = 0;
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo != null)
            {
                if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo .QSRQ_Q .HasValue )
                {
                    // The year is the first four characters of the start date's string form,
                    // parsed as an integer; a string beginning "2023" yields 2023.
                    jznd = int.Parse(CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
                }
            }
            return jznd;
        }

        /// <summary>
        /// 取得起始日期
        /// </summary>
        /// <returns></returns>
        public static object GetSssqQ( params object[]opnd )
        {
            // An empty string is returned when there is no project or no start date.
            string qsrq = "";
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo != null)
            {
                if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.HasValue)
                {
                    // The nullable start date is turned into a string and parsed back only so it
                    // can be printed as yyyy-MM-dd.
                    qsrq = DateTime.Parse(CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString()).ToString("yyyy-MM-dd");
                }
            }
            return qsrq;
        }

        /// <summary>
        /// 取得截至日期
        /// </summary>
        /// <returns></returns>
        public static object GetSssqZ(params object[] opnd)
        {
            string jzrq = "";
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo != null)
            {
                // Uses the end date QSRQ_Z rather than the start date, with the same empty-string
                // result when it is missing.
                if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Z.HasValue)
                {
                    jzrq = DateTime.Parse(CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Z.ToString()).ToString("yyyy-MM-dd");
                }
            }
            return jzrq;
        }

        /// <summary>
        /// 取企业名称
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetBshdwmc(params  object[] opnd)
        {
            // The company name comes straight from the BJZR_MC field of the current task record;
            // GetQyjbxx("BJZR_MC") returns the same value.
            return  CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["BJZR_MC"].ToString();
        }

        /// <summary>
        /// 根据会计科目代码取得文书数
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetWss(params  object[] opnd)
        {
            // The year string stays empty when there is no start date; it is used only by the
            // database query below, not by the in-memory table.
            string nd = "";
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo != null)
            {
                if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.HasValue)
                {
                    nd = CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
            }
            // The first operand is the account code and is required; every amount function below
            // reads it the same way.
            string XTKM_DM = opnd[0].ToString();
            decimal wss =0.00M;
            if (CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources != null)
            {
                DataTable dt = CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources;
                // LIKE with a trailing % matches by prefix, so code "6603" sums WSS over "660301",
                // "660302" and any other child code. Single quotes are doubled so a code
                // containing a quote does not break the filter expression.
                object obj1 = dt.Compute("Sum(WSS)", "xtkm_dm like '" + XTKM_DM.Replace("'", "''") + "%'");
                // DataTable.Compute returns DBNull when no row matches, and the amount then stays
                // 0.
                if (obj1 != DBNull.Value)
                { wss = decimal.Parse(obj1.ToString());}
            }
            else
            {
                // Query parameters are the year, the account code and KJZD_DM, which takes the
                // accounting system code from SydKjzz.
                Hashtable hb = new Hashtable();
                hb.Add("ND", nd);
                hb.Add("XTKM_DM", XTKM_DM);
                hb.Add("KJZD_DM", CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.SydKjzz);
                object obj = ZtDBHelper.QueryForObject("getWss", hb);
                if (obj != null)
                {
                    wss = decimal.Parse(obj.ToString());

                    // Only on the database path and only for the exact code "660302", a zero or
                    // positive result has its sign flipped, so 1500 becomes -1500; a negative
                    // result is kept. The in-memory path returns the sum unchanged.
                    if (opnd[0].ToString()=="660302" && wss>=0)
                    {
                        wss = -wss;
                    }
                }
            }
            return wss;
        }

        /// <summary>
        /// 预算费用执行表  文书数
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetFYWss(params  object[] opnd)
        {
            string nd = "";
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo != null)
            {
                if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.HasValue)
                {
                    nd = CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
            }
            // The parameter table is built before the branch and carries year, account code and
            // period but no KJZD_DM; both the getWss and getFYWss queries below receive it.
            Hashtable hb = new Hashtable();
            hb.Add("ND", nd);
            string XTKM_DM = opnd[0].ToString();
            // The second operand is the period, compared as text, so only the exact string "12"
            // counts as the last period.
            string PZQJ = opnd[1].ToString();
            hb.Add("XTKM_DM", XTKM_DM);
            hb.Add("PZQJ", PZQJ);
            decimal wss = 0.00M;
            // When XMLXFL is "01", only period "12" returns a figure, read from the yearly WSS
            // column. Every other period returns 0 and no query runs. When FormulaDataSources is
            // not loaded, the stored query is used instead.
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["XMLXFL"].ToString() == "01")
            {
                if (PZQJ == "12")
                {
                    if (CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources != null)
                    {
                        DataTable dt = CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources;
                        // For period "12" the yearly WSS total for the account prefix is taken
                        // from the same table that GetWss uses, without the sign flip that GetWss
                        // applies.
                        object obj1 = dt.Compute("Sum(WSS)", "xtkm_dm like '" + XTKM_DM.Replace("'", "''") + "%'");
                        if (obj1 != DBNull.Value)
                        { wss = decimal.Parse(obj1.ToString()); }
                    }
                    else
                    {
                        object obj = ZtDBHelper.QueryForObject("getWss", hb);
                        if (obj != null)
                        {
                            wss = decimal.Parse(obj.ToString());
                        }
                    }
                }
            }
            else
            {
                if (CALRIDEX.PRIVELIX.Application.AppContext.FYWssFormulaDataSources != null)
                {
                    DataTable dt = CALRIDEX.PRIVELIX.Application.AppContext.FYWssFormulaDataSources;
                    // For other project kinds JE is summed from the separate
                    // FYWssFormulaDataSources table, filtered by account prefix and exact period;
                    // code "6601" with period "03" sums JE of every row whose code starts with
                    // 6601 and whose PZQJ is "03".
                    object obj1 = dt.Compute("Sum(JE)", "xtkm_dm like '" + XTKM_DM.Replace("'", "''") + "%' AND PZQJ='" + PZQJ.Replace("'", "''") + "'");
                    if (obj1 != DBNull.Value)
                    { wss = decimal.Parse(obj1.ToString()); }
                }
                else
                {
                    // When that table is not loaded, the getFYWss statement computes the same
                    // figure in the database.
                    object obj = ZtDBHelper.QueryForObject("getFYWss", hb);
                    if (obj != null)
                    {
                        wss = decimal.Parse(obj.ToString());
                    }
                }
            }
            return wss;
        }

        /// <summary>
        ///  根据会计科目代码取得投资数
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetTzs(params  object[] opnd)
        {
            string nd = "";
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo != null)
            {
                if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.HasValue)
                {
                    nd = CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
            }
            // Same layout as GetWss, summing the TZS column instead, with no sign adjustment for
            // any account code.
            string XTKM_DM = opnd[0].ToString();
            decimal tzs = 0.00M;
            if (CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources != null)
            {
                DataTable dt = CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources;
                object obj1 = dt.Compute("Sum(TZS)", "xtkm_dm like '" + XTKM_DM.Replace("'", "''") + "%'");
                if (obj1 != DBNull.Value)
                { tzs = decimal.Parse(obj1.ToString());}
            }
            else
            {
                // The database fallback passes the same three parameters as GetWss, to the getTzs
                // statement.
                Hashtable hb = new Hashtable();
                hb.Add("ND", nd);
                hb.Add("XTKM_DM", XTKM_DM);
                hb.Add("KJZD_DM", CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.SydKjzz);
                object obj = ZtDBHelper.QueryForObject("getTzs", hb);
                if (obj != null)
                {
                    tzs = decimal.Parse(obj.ToString());
                }
            }
            return tzs;
        }

        /// <summary>
        ///  根据会计科目代码取得投资数借贷方金额
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetTzsJDFJE(params  object[] opnd)
        {
            string nd = "";
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo != null)
            {
                if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.HasValue)
                {
                    nd = CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
            }
            string XTKM_DM = opnd[0].ToString();
            string type = opnd[1].ToString();//借方J，贷方D
            decimal tzs = 0.00M;
            // Unlike the other amount functions, this one never reads a preloaded table and always
            // queries the database, and it passes no KJZD_DM.
            Hashtable hb = new Hashtable();
            hb.Add("ND", nd);
            hb.Add("XTKM_DM", XTKM_DM);
            object obj = null;
            // Only the exact string "J" selects the debit query; "D" and any other value,
            // including a lower-case "j", select the credit query.
            if (type == "J")
            {
                obj = ZtDBHelper.QueryForObject("getTzsJFJE", hb);
            }
            else
            {
                obj = ZtDBHelper.QueryForObject("getTzsDFJE", hb);
            }
            if (obj != null)
            {
                // A null result leaves 0; otherwise the returned value is parsed as a decimal.
                tzs = decimal.Parse(obj.ToString());
            }
            return tzs;
        }

        /// <summary>
        ///  根据会计科目代码取得期初余额
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetQcye(params  object[] opnd)
        {
            string nd = "";
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo != null)
            {
                if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.HasValue)
                {
                    nd = CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
            }
            string XTKM_DM = opnd[0].ToString();
            decimal qcye = 0.00M;
            // Opening balances come from the QCYE column of the shared table, summed over the
            // account code prefix.
            if (CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources != null)
            {
                DataTable dt = CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources;
                object obj1 = dt.Compute("Sum(QCYE)", "xtkm_dm like '" + XTKM_DM.Replace("'", "''") + "%'");
                if (obj1 != DBNull.Value)
                { qcye = decimal.Parse(obj1.ToString());}
            }
            else
            {
                Hashtable hb = new Hashtable();
                hb.Add("ND", nd);
                hb.Add("XTKM_DM", XTKM_DM);
                hb.Add("KJZD_DM", CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.SydKjzz);
                // The fallback runs the getQcye statement with year, account code and accounting
                // system code.
                object obj = ZtDBHelper.QueryForObject("getQcye", hb);
                if (obj != null)
                {
                    qcye = decimal.Parse(obj.ToString());
                }
            }
            return qcye;
        }

        /// <summary>
        /// 根据会计科目代码取得本期借方金额
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetBqjf(params  object[] opnd)
        {
            string nd = "";
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo != null)
            {
                if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.HasValue)
                {
                    nd = CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
            }
            string XTKM_DM = opnd[0].ToString();
            decimal bqjf = 0.00M;
            if (CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources != null)
            {
                DataTable dt = CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources;
                // Current-period debit amounts come from the JFJE column, summed over the account
                // code prefix.
                object obj1 = dt.Compute("Sum(JFJE)", "xtkm_dm like '" + XTKM_DM.Replace("'", "''") + "%'");
                if (obj1 != DBNull.Value)
                { bqjf = decimal.Parse(obj1.ToString());}
            }
            else
            {
                Hashtable hb = new Hashtable();
                hb.Add("ND", nd);
                hb.Add("XTKM_DM", XTKM_DM);
                hb.Add("KJZD_DM", CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.SydKjzz);
                // The fallback runs the getBqjf statement with the same three parameters.
                object obj = ZtDBHelper.QueryForObject("getBqjf", hb);
                if (obj != null)
                {
                    bqjf = decimal.Parse(obj.ToString());
                }
            }
            return bqjf;
        }

        /// <summary>
        /// 根据会计科目代码取得本期贷金额
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetBqdf(params  object[] opnd)
        {
            string nd = "";
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo != null)
            {
                if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.HasValue)
                {
                    nd = CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
            }
            string XTKM_DM = opnd[0].ToString();
            decimal bqdf = 0.00M;
            if (CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources != null)
            {
                DataTable dt = CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources;
                // Current-period credit amounts come from the DFJE column, summed over the account
                // code prefix.
                object obj1 = dt.Compute("Sum(DFJE)", "xtkm_dm like '" + XTKM_DM.Replace("'", "''") + "%'");
                if (obj1 != DBNull.Value)
                { bqdf = decimal.Parse(obj1.ToString()); }
            }
            else
            {
                Hashtable hb = new Hashtable();
                hb.Add("ND", nd);
                hb.Add("XTKM_DM", XTKM_DM);
                hb.Add("KJZD_DM", CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.SydKjzz);
                // The fallback runs the getBqdf statement with the same three parameters.
                object obj = ZtDBHelper.QueryForObject("getBqdf", hb);
                if (obj != null)
                {
                    bqdf = decimal.Parse(obj.ToString());
                }
            }
            return bqdf;
        }

        /// <summary>
        /// 根据会计科目代码取得期末余额
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetQmye(params  object[] opnd)
        {
            string nd = "";
            if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo != null)
            {
                if (CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.HasValue)
                {
                    nd = CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
            }
            string XTKM_DM = opnd[0].ToString();
            decimal qmye = 0.00M;
            if (CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources != null)
            {
                DataTable dt = CALRIDEX.PRIVELIX.Application.AppContext.FormulaDataSources;
                // Closing balances come from the QMYE column, summed over the account code prefix.
                object obj1 = dt.Compute("Sum(QMYE)", "xtkm_dm like '" + XTKM_DM.Replace("'", "''") + "%'");
                if (obj1 != DBNull.Value)
                { qmye = decimal.Parse(obj1.ToString());}
            }
            else
            {
                Hashtable hb = new Hashtable();
                hb.Add("ND", nd);
                hb.Add("XTKM_DM", XTKM_DM);
                hb.Add("KJZD_DM", CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.SydKjzz);
                // The fallback runs the getQmye statement with the same three parameters.
                object obj = ZtDBHelper.QueryForObject("getQmye", hb);
                if (obj != null)
                {
                    qmye = decimal.Parse(obj.ToString());
                }
            }
            return qmye;
        }


        /// <summary>
        /// 取得指定表格的制定单元格
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetCellString(params  object[] opnd)
        {
            // Operands are the report code, then the row and column indexes; int.Parse throws if
            // either index is not a whole number, before any query runs.
            string reportcode = opnd[0].ToString();
            int IROW = int.Parse(opnd[1].ToString());
            int ICOL = int.Parse(opnd[2].ToString());
            Hashtable hb = new Hashtable();
            hb.Add("REPORTCODE",reportcode);
            hb.Add("IROW",IROW);
            hb.Add("ICOL",ICOL);
            // getCellsEx reads the stored content of one cell of another report, which lets one
            // report's formulas refer to another's values.
            object obj = ZtDBHelper.QueryForObject("getCellsEx", hb);
            if (obj != null)
            {
                return obj.ToString();
            }
            // A missing cell gives an empty string rather than null, so callers can concatenate
            // the result directly.
            return string.Empty;
        }

        /// <summary>
        /// 取得指定表格的制定单元格
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetCellDouble(params  object[] opnd)
        {
            string reportcode = opnd[0].ToString();
            int IROW = int.Parse(opnd[1].ToString());
            int ICOL = int.Parse(opnd[2].ToString());
            Hashtable hb = new Hashtable();
            hb.Add("REPORTCODE", reportcode);
            hb.Add("IROW", IROW);
            hb.Add("ICOL", ICOL);
            // Same lookup as GetCellString, with the result parsed as a decimal; a missing cell
            // gives 0 instead of an empty string.
            object obj = ZtDBHelper.QueryForObject("getCellsEx", hb);
            if (obj != null)
            {
                return decimal.Parse(obj.ToString());
            }
            return 0.00M;
        }

        /// <summary>
        /// 取得指定表格单JE元格Flag列的合计值
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetDthjCellsEX(params  object[] opnd)
        {
            // Operands are the report code and a flag value passed to the query as FLAG.
            string reportcode = opnd[0].ToString();
            string flag= opnd[1].ToString();
            Hashtable hb = new Hashtable();
            hb.Add("REPORTCODE", reportcode);
            hb.Add("FLAG", flag);
            // getDthjCellsEx returns one total for the report and flag, which is parsed as a
            // decimal, with 0 when no row comes back.
            object obj = ZtDBHelper.QueryForObject("getDthjCellsEx", hb);
            if (obj != null)
            {
                return decimal.Parse(obj.ToString());
            }
            return 0.00M;
        }

        /// <summary>
        /// 将日期格式化
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object DateToString(params  object[] opnd)
        {
            string strValue = opnd[0].ToString();
            // The operand is read as an OLE Automation date serial number and only its year is
            // returned; 45000 is 15 March 2023 and yields "2023".
            return DateTime.FromOADate(double.Parse(strValue)).ToString("yyyy");
        }

        /// <summary>
        /// 取得企业基本信息
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetQyjbxx(params  object[] opnd)
        {
            string fieldName = opnd[0].ToString();
            // Each supported field name maps to one column; most come from the current task
            // record, DJZCLX_MC and PZCLZJHM come from the client record, and SWSMC comes from the
            // logged-in user's enterprise name.
            switch (fieldName)
            {
                case "YWLX_MC":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["YWLX_MC"].ToString();
                case "BJZR_MC":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["BJZR_MC"].ToString();
                case "BJZR_ZCDZ":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["BJZR_ZCDZ"].ToString();
                case "BJZR_NSRSBH":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["BJZR_NSRSBH"].ToString();
                case "BGBS_SWJG_MC":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["BGBS_SWJG_MC"].ToString();
                case "BJZR_FRDBR":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["BJZR_FRDBR"].ToString();
                case "BJZR_LXR":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["BJZR_LXR"].ToString();
                case "BJZR_DH":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["BJZR_DH"].ToString();
                case "STF_MC":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["STF_MC"].ToString();
                case "XMFZR":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["XMFZR"].ToString();
                case "STF_FRDBR":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["STF_FRDBR"].ToString();
                case "DJZCLX_MC":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentKHXX["DJZCLX_MC"].ToString();
                case "BJZR_HY_DM":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["BJZR_HY_DM"].ToString();
                case "PZCLZJHM":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentKHXX["PZCLZJHM"].ToString();
                case "SWSMC":
                    return CALRIDEX.PRIVELIX.Application.AppContext.CurrentUser.EnterpriseName;
                // Any other field name returns an empty string rather than failing, so a misspelt
                // name shows up as a blank cell.
                default:
                    return "";
            }
        }

        /// <summary>
        /// 取得企业基本信息中的注册资本
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetQyjbxx_ZCZB(params  object[] opnd)
        {
            // The registered capital field is converted to text first; an empty value gives 0 and
            // text such as "500.00" gives 500.00.
            object zczb = CALRIDEX.PRIVELIX.Application.AppContext.CurrentTODO["BJZR_ZCZB"].ToString();
            if (zczb != null && zczb.ToString() != "")
            {
                return decimal.Parse(zczb.ToString());
            }
            else
            {
                return 0.00M;
            }
        }

        /// <summary>
        /// 取得企业基本信息中的资产总额
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetQyjbxx_ZZC(params  object[] opnd)
        {
            // Total assets are read from the client record instead of the task record, with the
            // same empty-to-zero rule.
            object zzc = CALRIDEX.PRIVELIX.Application.AppContext.CurrentKHXX["ZZC"].ToString();
            if (zzc != null && zzc.ToString() != "")
            {
                return decimal.Parse(zzc.ToString());
            }
            else
            {
                return 0.00M;
            }
        }

        /// <summary>
        /// 取得企业基本信息中的从业人数
        /// </summary>
        /// <param name="opnd"></param>
        /// <returns></returns>
        public static object GetQyjbxx_CYRS(params  object[] opnd)
        {
            // Headcount is read from the client record and returned as a decimal like the other
            // amounts, so "120" becomes 120 and an empty value becomes 0.
            object cyrs = CALRIDEX.PRIVELIX.Application.AppContext.CurrentKHXX["CYRS"].ToString();
            if (cyrs != null && cyrs.ToString() != "")
            {
                return decimal.Parse(cyrs.ToString());
            }
            else
            {
                return 0.00M;
            }

        }


    }
}
