/*
 * Runs named ledger queries through ZtDBHelper and reshapes three of the results in memory for
 * display. Most methods pass a Hashtable of parameters, a bare string or null with a statement id
 * and return the DataTable, DataSet or object unchanged. GetZzJcxx wraps each row with an opening
 * row and a year-total row. GetMxzJcxx adds a running balance in YE and inserts day, month and
 * year subtotal rows. GetYezJcxx collapses per-period rows into one row per KM_DM. No state is
 * kept between calls; GetMxzJcxx calls GetMxzYexx with the same parameters to get its opening
 * balance.
 */
using System;
using System.Collections;
using System.Linq;
using System.Data;
using static CALRIDEX.PRIVELIX.Application.Common.DB;

namespace CALRIDEX.PRIVELIX.Application.BLL.ZtView
{
    public static class ZtViewMgr
    {
        #region 查询全业科目

        /// <summary>
        /// Puts nd and ztbm into a Hashtable under the keys "ND" and "ZTBM" and returns the DataSet
        /// from "getQYKMO" as it comes back.
        /// </summary>
        public static DataSet GetDtQykm(string nd, string ztbm)
        {
            Hashtable hs = new Hashtable();
            hs.Add("ND", nd);
            hs.Add("ZTBM", ztbm);
            return ZtDBHelper.QueryForDataSet("getQYKMO", hs);
        }
        #endregion

        #region 查询会计年度
        /// <summary>
        /// 查询会计年度
        /// </summary>
        /// <returns></returns>
        public static DataTable GetKJND()
        {
            // The parameter object is null, so "getKJND" runs with no parameters from the caller.
            return ZtDBHelper.QueryForDataTable("getKJND", null);
        }
        #endregion

        public static DataTable GetFZFL()
        {
            return ZtDBHelper.QueryForDataTable("getFZFL", null);
        }

        /// <summary>
        /// Any non-null fzfldm, including an empty string, is passed as the bare string parameter
        /// of "getFZXM01"; only null switches to "getFZXMNM01" with no parameter.
        /// </summary>
        public static DataSet GetFZXM(string fzfldm)
        {
            if (fzfldm != null)
            {
                return ZtDBHelper.QueryForDataSet("getFZXM01", fzfldm);
            }
            else
            {
                return ZtDBHelper.QueryForDataSet("getFZXMNM01", null);
            }
        }

        #region 总账查询

        /// <summary>
        /// Turns each query row into three rows: a "上期结转" opening row, the row itself, then a
        /// "本年累计" row, so the result has three times as many rows as the query. hs must hold
        /// "xswfs" and "kjnd"; a missing "xswfs" makes ToString throw NullReferenceException.
        /// </summary>
        public static DataTable GetZzJcxx(Hashtable hs)
        {
            DataTable dt;
            // A boolean false stored in hs prints as "False" and selects "getZzxx"; every other
            // value, including the string "false", selects "getZzxxWfs".
            if (hs["xswfs"].ToString().Equals("False"))
            {
                dt = ZtDBHelper.QueryForDataTable("getZzxx", hs);
            }
            else
            {
                dt = ZtDBHelper.QueryForDataTable("getZzxxWfs", hs);
            }
            dt.Columns.Add("PZRQJ", System.Type.GetType("System.String"));
            dt.Columns.Add("PZHQJ", System.Type.GetType("System.String"));
            // Clone copies only the schema, including the two columns just added. PZQJ is then
            // switched to string so that summary rows can hold an empty period, and imported PZQJ
            // values are stored as text.
            DataTable dtReturn = dt.Clone();
            dtReturn.Columns["PZQJ"].DataType = System.Type.GetType("System.String");
            dtReturn.Clear();
            int days;
            string km_dm = string.Empty;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // PZQJ must be a month from 1 to 12 and kjnd a valid year, or DaysInMonth throws
                // ArgumentOutOfRangeException. For PZQJ 2 in a leap year, days is 29 and PZRQJ
                // becomes "01-29".
                days = DateTime.DaysInMonth(Convert.ToInt32(hs["kjnd"]), Convert.ToInt32(dt.Rows[i]["PZQJ"]));
                dt.Rows[i]["PZRQJ"] = "01" + "-" + days;
                //汇总期初余额
                DataRow drQC = dtReturn.NewRow();
                // The opening row carries the row's QCJE in the QMJE column with its QMJDBZ flag,
                // and has no debit or credit amounts.
                drQC["QMJE"] = dt.Rows[i]["QCJE"];
                drQC["ZY"] = "上期结转";
                drQC["QMJDBZ"] = dt.Rows[i]["QMJDBZ"];
                drQC["PZQJ"] = "";
                //汇总期初余额
                //汇总累计
                DataRow drLj = dtReturn.NewRow();
                drLj["ZY"] = "本年累计";
                drLj["JFJE"] = dt.Rows[i]["BNLJJF"];
                drLj["DFJE"] = dt.Rows[i]["BNLJDF"];
                drLj["PZQJ"] = "";
                //汇总累计

                if (i == 0)
                {
                    km_dm = dt.Rows[i]["KM_DM"].ToString();
                }
                else if (dt.Rows[i]["KM_DM"].ToString().Equals(km_dm))
                {
                    // In a run of consecutive rows with the same KM_DM, only the first keeps its
                    // code and name. km_dm still holds the original code, so later rows in the run
                    // still match. Example: KM_DM 1001, 1001, 1002 imports as 1001, blank, 1002.
                    dt.Rows[i]["KM_DM"] = string.Empty;
                    dt.Rows[i]["KM_MC"] = string.Empty;
                }
                else
                {
                    km_dm = dt.Rows[i]["KM_DM"].ToString();
                }
                // Rows are appended as opening, detail, year total. The blanking above happens
                // before ImportRow, so the imported copy carries the empty KM_DM and KM_MC.
                dtReturn.Rows.Add(drQC);
                dtReturn.ImportRow(dt.Rows[i]);
                dtReturn.Rows.Add(drLj);
            }
            return dtReturn;
        }

        /// <summary>
        /// Returns "start-end", where start is the smallest pzhq and end is the largest pzhz across
        /// drs. Zero counts as no value yet, so a 0 is replaced by the next row's value. Example:
        /// rows (5, 9) and (3, 7) give "3-9"; an empty array gives "0-0"; a DBNull field makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public static string GetPZHQJ(DataRow[] drs)
        {
            int start = 0;
            int end = 0;
            int pzhq = 0;
            int pzhz = 0;
            foreach (DataRow dr in drs)
            {
                pzhq = Convert.ToInt32(dr["pzhq"]);
                pzhz = Convert.ToInt32(dr["pzhz"]);
                if (pzhq < start || start == 0)
                {
                    start = pzhq;
                }
                if (pzhz > end || end == 0)
                {
                    end = pzhz;
                }
            }
            return start + "-" + end;
        }
        #endregion

        #region 明细账查询

        /// <summary>
        /// Returns the single object from "getMxzxxzs" without conversion; the caller decides its
        /// type.
        /// </summary>
        public static object GetMxzJcxxCount(Hashtable hs)
        {
            return ZtDBHelper.QueryForObject("getMxzxxzs", hs);
        }

        /// <summary>
        /// Builds a detail ledger: an opening row, then each detail row with a running balance in
        /// YE. "本日合计", "本月合计" and "本年累计" rows are inserted where PZFSRQ or PZQJ changes between
        /// neighbouring rows, and all three are added after the last row. Inserted rows get PZXH
        /// -1. Groups are formed from neighbouring rows only, so rows that share a PZFSRQ are
        /// totalled together only when they are adjacent.
        /// </summary>
        public static DataTable GetMxzJcxx(Hashtable hs)
        {
            DataTable dt = ZtDBHelper.QueryForDataTable("getMxzxx", hs);
            dt.Columns.Add("YE", typeof(decimal));
            // The opening balance comes from GetMxzYexx with the same hs, and only its first row
            // is read.
            DataTable dtQc = GetMxzYexx(hs);
            // The clone is taken after YE is added, so imported rows keep their computed balance.
            DataTable dtRetrun = dt.Clone();
            dtRetrun.Clear();
            if (dt != null && dt.Rows.Count > 0)
            {
                decimal jfje = 0;
                decimal dfje = 0;
                decimal jfjez = 0;
                decimal dfjez = 0;
                decimal jfjejs = 0;
                decimal dfjejs = 0;

                DataRow dr = dt.NewRow();
                // The opening label depends only on whether the first detail row's PZQJ is "1".
                if (dt.Rows[0]["PZQJ"].ToString().Equals("1"))
                {
                    dr["ZY"] = "上年结转";
                }
                else
                {
                    dr["ZY"] = "上期结转";
                }

                if (dtQc != null && dtQc.Rows.Count > 0)
                {
                    dr["JDFX"] = dtQc.Rows[0]["QCJDBZ"];
                    dr["YE"] = dtQc.Rows[0]["QCJE"];
                }
                else
                {
                    dr["JDFX"] = string.Empty;
                    dr["YE"] = 0;
                }
                // Inserting the opening row at index 0 makes it the previous row for the first
                // detail row. The YE formula therefore starts from QCJE, or from 0 when "getMxzye"
                // returns no rows.
                dt.Rows.InsertAt(dr, 0);
                dr["PZXH"] = -1;
                dtRetrun.ImportRow(dr);
                //汇总期初余额
                for (int i = 1; i < dt.Rows.Count; i++)
                {
                    // The first detail row always starts the day sums. When PZFSRQ differs from
                    // the previous row, the previous day's total is emitted with that row's YE and
                    // folded into the month sums, and the current row starts new day sums.
                    if (i == 1 || dt.Rows[i]["PZFSRQ"].ToString().Equals(dt.Rows[i - 1]["PZFSRQ"].ToString()))
                    {
                        jfje = jfje + Convert.ToDecimal(dt.Rows[i]["JFJE"]);
                        dfje = dfje + Convert.ToDecimal(dt.Rows[i]["DFJE"]);
                    }
                    else if (!dt.Rows[i]["PZFSRQ"].ToString().Equals(dt.Rows[i - 1]["PZFSRQ"].ToString()))
                    {
                        dr = dtRetrun.NewRow();
                        dr["ZY"] = "本日合计";
                        dr["JFJE"] = jfje;
                        dr["DFJE"] = dfje;
                        dr["YE"] = dt.Rows[i - 1]["YE"];
                        dr["PZXH"] = -1;
                        dtRetrun.Rows.Add(dr);
                        jfjez = jfjez + jfje;
                        dfjez = dfjez + dfje;
                        jfje = 0;
                        dfje = 0;
                        jfje = jfje + Convert.ToDecimal(dt.Rows[i]["JFJE"]);
                        dfje = dfje + Convert.ToDecimal(dt.Rows[i]["DFJE"]);
                        // The month change is only checked when the date has also changed. It
                        // emits the month total and then the year total. The year total sums only
                        // month totals built from rows in this result, starting from zero.
                        if (!dt.Rows[i]["PZQJ"].ToString().Equals(dt.Rows[i - 1]["PZQJ"].ToString()))
                        {
                            dr = dtRetrun.NewRow();
                            dr["ZY"] = "本月合计";
                            dr["JFJE"] = jfjez;
                            dr["DFJE"] = dfjez;
                            dr["YE"] = dt.Rows[i - 1]["YE"];
                            dr["PZXH"] = -1;
                            dtRetrun.Rows.Add(dr);
                            jfjejs = jfjejs + jfjez;
                            dfjejs = dfjejs + dfjez;
                            jfjez = 0;
                            dfjez = 0;
                            dr = dtRetrun.NewRow();
                            dr["ZY"] = "本年累计";
                            dr["JFJE"] = jfjejs;
                            dr["DFJE"] = dfjejs;
                            dr["YE"] = dt.Rows[i - 1]["YE"];
                            dr["PZXH"] = -1;
                            dtRetrun.Rows.Add(dr);
                        }
                    }
                    // Rows with JDFX "借" add JFJE and subtract DFJE; any other JDFX does the
                    // reverse. Example: a previous YE of 100 with JFJE 30 and DFJE 10 gives 120
                    // for "借" and 80 otherwise. A DBNull amount makes Convert.ToDecimal throw.
                    if ("借".Equals(dt.Rows[i]["JDFX"].ToString()))
                    {
                        dt.Rows[i]["YE"] = Convert.ToDecimal(dt.Rows[i - 1]["YE"]) + Convert.ToDecimal(dt.Rows[i]["JFJE"]) - Convert.ToDecimal(dt.Rows[i]["DFJE"]);
                    }
                    else
                    {
                        dt.Rows[i]["YE"] = Convert.ToDecimal(dt.Rows[i - 1]["YE"]) - Convert.ToDecimal(dt.Rows[i]["JFJE"]) + Convert.ToDecimal(dt.Rows[i]["DFJE"]);
                    }
                    // YE is assigned before ImportRow, so the copied row carries the balance.
                    dtRetrun.ImportRow(dt.Rows[i]);
                    // After the last detail row, the day, month and year totals are emitted
                    // without checking for a change, so the final group always gets all three
                    // rows.
                    if (i == dt.Rows.Count - 1)
                    {
                        dr = dtRetrun.NewRow();
                        dr["ZY"] = "本日合计";
                        dr["JFJE"] = jfje;
                        dr["DFJE"] = dfje;
                        dr["YE"] = dt.Rows[i]["YE"];
                        dr["PZXH"] = -1;
                        dtRetrun.Rows.Add(dr);
                        jfjez = jfjez + jfje;
                        dfjez = dfjez + dfje;
                        dr = dtRetrun.NewRow();
                        dr["ZY"] = "本月合计";
                        dr["JFJE"] = jfjez;
                        dr["DFJE"] = dfjez;
                        dr["YE"] = dt.Rows[i]["YE"];
                        dr["PZXH"] = -1;
                        dtRetrun.Rows.Add(dr);
                        jfjejs = jfjejs + jfjez;
                        dfjejs = dfjejs + dfjez;
                        dr = dtRetrun.NewRow();
                        dr["ZY"] = "本年累计";
                        dr["JFJE"] = jfjejs;
                        dr["DFJE"] = dfjejs;
                        dr["YE"] = dt.Rows[i]["YE"];
                        dr["PZXH"] = -1;
                        dtRetrun.Rows.Add(dr);
                    }
                }
            }
            return dtRetrun;
        }
        #endregion

        #region 辅助账查询
        public static object GetXszJcxxCount(Hashtable hs)
        {
            return ZtDBHelper.QueryForObject("getXszxxzs", hs);
        }

        public static DataTable GetXszJcxx(Hashtable hs)
        {
            DataTable dt = ZtDBHelper.QueryForDataTable("getXszxx", hs);
            return dt;
        }

        public static DataTable GetFzzJcxx(Hashtable hs)
        {
            DataTable dt;
            // "0" selects "getFzzxxFl"; every other value, including an empty string, selects
            // "getFzzxx". A missing "fzxxjc" key throws NullReferenceException.
            if ("0".Equals(hs["fzxxjc"].ToString()))
            {
                dt = ZtDBHelper.QueryForDataTable("getFzzxxFl", hs);
            }
            else 
            {
                dt = ZtDBHelper.QueryForDataTable("getFzzxx", hs);
            }
            return dt;
        }
        public static object GetFzzZs(Hashtable hs)
        {
            return ZtDBHelper.QueryForObject("getFzzxxNewZs", hs);
        }
        public static DataTable GetFzz(Hashtable hs)
        {
            DataTable dt = ZtDBHelper.QueryForDataTable("getFzzxxNew", hs);
            return dt;
        }
        #endregion

        #region 余额表查询
        /// <summary>
        /// Collapses the rows of each KM_DM into one row. The opening amount from the earliest-PZQJ
        /// row is split into QCJF or QCDF, the closing amount from the latest row is split into
        /// QMJF or QMDF, and JFJE and DFJE are summed across all the rows.
        /// </summary>
        public static DataTable GetYezJcxx(Hashtable hs)
        {
            DataTable dt;
            if (hs["xswfs"].ToString().Equals("False"))
            {
                dt = ZtDBHelper.QueryForDataTable("getYezxx", hs);
            }
            else
            {
                dt = ZtDBHelper.QueryForDataTable("getYezxxWfs", hs);
            }
            dt.Columns.Add("NCJF", typeof(decimal));
            dt.Columns.Add("NCDF", typeof(decimal));
            dt.Columns.Add("QCJF", typeof(decimal));
            dt.Columns.Add("QCDF", typeof(decimal));
            dt.Columns.Add("QMJF", typeof(decimal));
            dt.Columns.Add("QMDF", typeof(decimal));
            dt.Columns.Add("NMJF", typeof(decimal));
            dt.Columns.Add("NMDF", typeof(decimal));
            DataTable dtReturn = dt.Clone();
            dtReturn.Clear();
            string km_dm = string.Empty;
            string pzqj = string.Empty;

            decimal jfje = 0;
            decimal dfje = 0;
            if (dt != null && dt.Rows.Count > 0)
            {
                int index = 0;
                while (index < dt.Rows.Count)
                {
                    km_dm = dt.Rows[index]["KM_DM"].ToString();
                    // Single quotes are doubled so that a code containing ' still forms a valid
                    // Select expression. Sorting by PZQJ puts the first period at drs[0] and the
                    // last at the end.
                    DataRow[] drs = dt.Select("KM_DM='" + km_dm.Replace("'", "''") + "'", "PZQJ");
                    if (drs != null)
                    {
                        DataRow drReturn = dtReturn.NewRow();
                        drReturn["KM_DM"] = km_dm;
                        drReturn["KM_MC"] = drs[0]["KM_MC"].ToString();
                        // "借" puts the amount in the debit column and sets the credit column to 0.
                        // Any other flag, including empty, puts it on the credit side.
                        if (drs[0]["QCJDBZ"].ToString().Equals("借"))
                        {
                            drReturn["QCJF"] = Convert.ToDecimal(drs[0]["QCJE"]);
                            drReturn["QCDF"] = 0;
                        }
                        else
                        {
                            drReturn["QCDF"] = Convert.ToDecimal(drs[0]["QCJE"]);
                            drReturn["QCJF"] = 0;
                        }
                        if (drs[drs.Length - 1]["QMJDBZ"].ToString().Equals("借"))
                        {
                            drReturn["QMJF"] = Convert.ToDecimal(drs[drs.Length - 1]["QMJE"]);
                            drReturn["QMDF"] = 0;
                        }
                        else
                        {
                            drReturn["QMDF"] = Convert.ToDecimal(drs[drs.Length - 1]["QMJE"]);
                            drReturn["QMJF"] = 0;
                        }
                        // Example: two periods with JFJE 10 and 20 give JFJE 30. The totals are
                        // reset after each subject so they do not carry over.
                        for (int j = 0; j < drs.Length; j++)
                        {
                            jfje = jfje + Convert.ToDecimal(drs[j]["JFJE"]);
                            dfje = dfje + Convert.ToDecimal(drs[j]["DFJE"]);
                        }
                        drReturn["JFJE"] = jfje;
                        drReturn["DFJE"] = dfje;
                        jfje = 0;
                        dfje = 0;
                        dtReturn.Rows.Add(drReturn);
                    }
                    // index jumps by the group size, which assumes that rows with the same KM_DM
                    // sit next to each other in dt.
                    index = index + drs.Length;
                }
            }
            return dtReturn;
        }
        #endregion

        /// <summary>
        /// Returns the "getMxzye" result unchanged; GetMxzJcxx reads QCJDBZ and QCJE from its first
        /// row.
        /// </summary>
        public static DataTable GetMxzYexx(Hashtable hs)
        {
            DataTable dt = ZtDBHelper.QueryForDataTable("getMxzye", hs);
            return dt;
        }
        #region 凭证查询
        public static DataTable GetPzxx(Hashtable ht)
        {
            DataTable dt = ZtDBHelper.QueryForDataTable("getKzPzxx", ht);
            return dt;
        }
        #endregion
        #region 资产查询
        public static DataTable GetZCFL()
        {
            return ZtDBHelper.QueryForDataTable("getZCFL", null);
        }

        #endregion

        #region 投资明细表查询
        public static DataTable GetTzxx(Hashtable ht)
        {
            return ZtDBHelper.QueryForDataTable("getTZXX", ht);
        }
        public static object GetTzxxCount(Hashtable hs)
        {
            return ZtDBHelper.QueryForObject("getTZXXZS", hs);
        }
        #endregion
    }
}
