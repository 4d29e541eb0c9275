/*
 * Manages ledger sets (帐套) in a local database through ZtDBHelper and, for some count queries,
 * YsZtDBHelper, running each database step as a named statement with a Hashtable or plain value as
 * its parameter. The write methods share one pattern: begin a transaction on the helper, run the
 * statements, commit, and on any exception roll back and rethrow. The ImpXxx methods read a
 * DataSet from ZtOutMgr, copy its first table into an empty table shaped by the matching
 * GetEmptyXxx query, and hand that table to the matching SaveXxx method; ImpDMKM and ImpFZXMXX
 * then run the parent-code updates. ImpPZXX and ImpFZXMYEXX share the static dt_FDetail lookup
 * table, which InitFDetail loads on first use. JgKMYE rolls balances forward for periods 2 to 12,
 * and GetBcPzxx pulls vouchers from a remote service, then SaveBcPzxx posts them into period-12
 * balances at every code-length level.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using CALRIDEX.PRIVELIX.Application.Common;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using CALRIDEX.PRIVELIX.Application.Entity.ZtMgr;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace CALRIDEX.PRIVELIX.Application.BLL.ZtManager
{
    /// <summary>
    /// 套帐管理
    /// </summary>
    ///

    public static class ZtMgr
    {
        /// <summary>
        /// Lookup table read by ImpPZXX and ImpFZXMYEXX to resolve FDETAILID values into
        /// department, customer, supplier, personal and project codes. Only InitFDetail assigns it,
        /// and the importers call InitFDetail only while it is null, so once loaded it stays in
        /// place until InitFDetail is called again.
        /// </summary>
        private static DataTable dt_FDetail;

        #region 帐套

        /// <summary>
        /// Asks the remote service PRIVELIX_DZZL_07 whether a shared ledger exists for the current
        /// user, enterprise and the XMBM entry of AppContext.CurrentTODO, and returns the service's
        /// ReturnValue&lt;bool&gt; unchanged. It makes no local database call.
        /// </summary>
        public static ReturnValue<bool> ExistSharedZT()
        {
            Hashtable ht = new Hashtable();
            ht.Add("USERBM", AppContext.CurrentUser.UserID);
            ht.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
            ht.Add("XMBM", AppContext.CurrentTODO["XMBM"].ToString());
            return Utils.SendPacket<bool>("PRIVELIX_DZZL_07", ht, null);
        }
        /// <summary>
        /// 读取帐套开关状态
        /// </summary>
        /// <returns></returns>
        public static DataTable GetZtxx(int type = 1)
        {
            // Only type 1 reads from ZtDBHelper; every other value, including 0, reads the same
            // getZtxx statement from YsZtDBHelper. The table is returned from inside the using
            // block.
            if (type == 1)
            {
                using (DataTable dt = ZtDBHelper.QueryForDataTable("getZtxx", null))
                {
                    return dt;
                }
            }
            else
            {
                using (DataTable dt = YsZtDBHelper.QueryForDataTable("getZtxx", null))
                {
                    return dt;
                }
            }

        }

        /// <summary>
        /// Runs getZtTable on ZtDBHelper with no parameters and returns the result as it is.
        /// </summary>
        public static DataTable GetZtTable() {
            DataTable dt = ZtDBHelper.QueryForDataTable("getZtTable", null);
            return dt;
        }


        /// <summary>
        /// 取得当前年度企业科目表个数
        /// </summary>
        /// <returns></returns>
        public static DataTable GetQykmNum(int type = 0)
        {
            // The default here is reversed compared with GetZtxx: type 0 (the default) reads
            // YsZtDBHelper, and any other value reads ZtDBHelper. GetKmyeNum, GetPzxxNum,
            // GetFzflNum, GetFzxxNum, GetFzzNum and GetTzNum follow the same rule, each with its
            // own statement name.
            if (type == 0)
            {
                DataTable dt = YsZtDBHelper.QueryForDataTable("getQykmNum", null);
                return dt;
            }
            else
            {
                DataTable dt = ZtDBHelper.QueryForDataTable("getQykmNum", null);
                return dt;
            }
        }

        /// <summary>
        /// 取得当前年度科目余额表个数
        /// </summary>
        /// <returns></returns>
        public static DataTable GetKmyeNum(int type = 0)
        {
            // Same helper choice as GetQykmNum: 0 reads YsZtDBHelper, anything else reads
            // ZtDBHelper.
            if (type == 0)
            {
                DataTable dt = YsZtDBHelper.QueryForDataTable("getKmyeNum", null);
                return dt;
            }
            else
            {
                DataTable dt = ZtDBHelper.QueryForDataTable("getKmyeNum", null);
                return dt;
            }

        }
        /// <summary>
        /// 取得当前年度凭证表个数
        /// </summary>
        /// <returns></returns>
        public static DataTable GetPzxxNum(int type = 0)
        {
            // Same helper choice as GetQykmNum, using the getPzxxNum statement.
            if (type == 0)
            {
                DataTable dt = YsZtDBHelper.QueryForDataTable("getPzxxNum", null);
                return dt;
            }
            else
            {
                DataTable dt = ZtDBHelper.QueryForDataTable("getPzxxNum", null);
                return dt;
            }
        }

        /// <summary>
        /// Same helper choice as GetQykmNum, using the getFzflNum statement.
        /// </summary>
        public static DataTable GetFzflNum(int type = 0)
        {

            if (type == 0)
            {
                DataTable dt = YsZtDBHelper.QueryForDataTable("getFzflNum", null);
                return dt;
            }
            else
            {
                DataTable dt = ZtDBHelper.QueryForDataTable("getFzflNum", null);
                return dt;
            }
        }

        /// <summary>
        /// Same helper choice as GetQykmNum, using the getFzxxNum statement.
        /// </summary>
        public static DataTable GetFzxxNum(int type = 0)
        {

            if (type == 0)
            {
                DataTable dt = YsZtDBHelper.QueryForDataTable("getFzxxNum", null);
                return dt;
            }
            else
            {
                DataTable dt = ZtDBHelper.QueryForDataTable("getFzxxNum", null);
                return dt;
            }
        }

        /// <summary>
        /// Same helper choice as GetQykmNum, using the getFzzNum statement.
        /// </summary>
        public static DataTable GetFzzNum(int type = 0)
        {
            if (type == 0)
            {
                DataTable dt = YsZtDBHelper.QueryForDataTable("getFzzNum", null);
                return dt;
            }
            else
            {
                DataTable dt = ZtDBHelper.QueryForDataTable("getFzzNum", null);
                return dt;
            }
        }

        /// <summary>
        /// Same helper choice as GetQykmNum, using the getTzNum statement.
        /// </summary>
        public static DataTable GetTzNum(int type = 0)
        {
            if (type == 0)
            {
                DataTable dt = YsZtDBHelper.QueryForDataTable("getTzNum", null);
                return dt;
            }
            else
            {
                DataTable dt = ZtDBHelper.QueryForDataTable("getTzNum", null);
                return dt;
            }
        }


        /// <summary>
        ///  获得指定年度帐套数据
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public static int GetNdZtCount(Hashtable ht)
        {
            // Falls back to the chart-of-accounts count when the ledger count is zero. For
            // example, if getNdZtCount returns 0 and getNdQYKMCount returns 35, the method returns
            // 35. A year with chart rows but no ledger record therefore still counts as present.
            int count = ZtDBHelper.QueryForObject<int>("getNdZtCount", ht);
            if (count == 0)
            {
                count = ZtDBHelper.QueryForObject<int>("getNdQYKMCount", ht);
            }
            return count;
        }
        /// <summary>
        /// 删除指定年度帐套
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public static bool DelNdZtxx(Hashtable ht)
        {
            // Removes a whole year's data in one transaction, running the six delete statements in
            // the order shown with the same Hashtable. Any failure rolls all of them back and
            // rethrows, so true is returned only after a commit. Unlike the DataTable overload,
            // this overload does not run delTZ.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {

                ztDBHelper.BeginTransaction();

                ztDBHelper.Delete("delDMQYKM", ht);
                ztDBHelper.Delete("delKMYE", ht);
                ztDBHelper.Delete("delPZXX", ht);
                ztDBHelper.Delete("delFZXMXX", ht);
                ztDBHelper.Delete("delFZZ", ht);
                ztDBHelper.Delete("delZTXX", ht);


                ztDBHelper.CommitTransaction();
                return true;
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 删除指定年度帐套
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static bool DelNdZtxx(DataTable dt)
        {
            IDBHelper ztDBHelper = ZtDBHelper;
            // Each row whose IsCheck text is "True" (the ToString form of a boolean true) is
            // deleted in its own transaction, keyed by lower-case "nd" and "ztbm" taken from the
            // ND and ZTBM columns. Rows committed before a failing row stay deleted; only the
            // failing row is rolled back before the exception propagates. With no checked rows,
            // nothing runs and true is still returned.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if ("True".Equals(dt.Rows[i]["IsCheck"].ToString()))
                {
                    Hashtable ht = new Hashtable(){
                    {"nd" , dt.Rows[i]["ND"].ToString()},
                    {"ztbm",dt.Rows[i]["ZTBM"].ToString()}
                    };

                    try
                    {

                        ztDBHelper.BeginTransaction();
                        ztDBHelper.Delete("delDMQYKM", ht);
                        ztDBHelper.Delete("delKMYE", ht);
                        ztDBHelper.Delete("delPZXX", ht);
                        ztDBHelper.Delete("delFZXMXX", ht);
                        ztDBHelper.Delete("delFZZ", ht);
                        ztDBHelper.Delete("delZTXX", ht);
                        ztDBHelper.Delete("delTZ", ht);
                        ztDBHelper.CommitTransaction();
                    }
                    catch
                    {
                        ztDBHelper.RollbackTransaction();
                        throw;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 根据年度和类型删除数据
        /// </summary>
        /// <param name="nd"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool DelNdZtxx(string nd, int type)
        {
            // Only the year key "nd" is passed, so the delete statements receive no ledger code.
            // Type 0 removes vouchers only; any other type removes the chart and balance rows
            // together and leaves the vouchers.
            IDBHelper ztDBHelper = ZtDBHelper;
            Hashtable ht = new Hashtable();
            ht.Add("nd", nd);

            try
            {

                ztDBHelper.BeginTransaction();
                if (type == 0)
                {
                    ztDBHelper.Delete("delPZXX", ht);
                }
                else
                {
                    ztDBHelper.Delete("delDMQYKM", ht);
                    ztDBHelper.Delete("delKMYE", ht);
                }

                ztDBHelper.CommitTransaction();
                return true;
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 保存企业科目参照表
        /// </summary>
        /// <param name="dt"></param>
        public static void SaveQYKM(DataTable dt)
        {
            // Copies every column of each row into a new Hashtable keyed by column name, so the
            // InsertDMQYKM statement must use the table's column names as parameter names. All
            // rows go in one transaction, so one failing row discards the whole batch.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();

                foreach (DataRowView drv in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        ht[dc.ColumnName] = drv[dc.ColumnName];
                    }

                    ztDBHelper.Insert("InsertDMQYKM", ht);
                }

                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 计算参照表中科目的上级科目代码
        /// </summary>
        public static void UpdateSJKMDM()
        {
            // The two updates run in the order shown inside one transaction. ImpDMKM relies on
            // them to replace the "0" placeholder parent codes it writes.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();

                ztDBHelper.Update("updateSJKMDM", null);
                ztDBHelper.Update("updateSJKMDMYJ", null);

                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Does for the auxiliary-item table what UpdateSJKMDM does for accounts. ImpFZXMXX calls
        /// it after SaveFZXMXX has inserted rows with the placeholder parent "0".
        /// </summary>
        public static void UpdateSJFZXMDM()
        {
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();

              
              
                ztDBHelper.Update("updateSJFZXMDM", null);

                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }
        /// <summary>
        /// 保存科目余额表信息
        /// </summary>
        /// <param name="dt"></param>
        public static void SaveKMYE(DataTable dt)
        {
            // Same column-by-column copy and single transaction as SaveQYKM, using the InsertKMYE
            // statement. JgKMYE and ImpKMYE both end by calling it.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();

                foreach (DataRowView drv in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        ht[dc.ColumnName] = drv[dc.ColumnName];
                    }

                    ztDBHelper.Insert("InsertKMYE", ht);
                }

                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }
        /// <summary>
        /// 保存凭证信息
        /// </summary>
        /// <param name="dt"></param>
        public static void SavePZXX(DataTable dt)
        {
            IDBHelper ztDBHelper = ZtDBHelper;
            // The table is passed to Utils.ListData with 500. Each table it returns is turned into
            // a list by DataObject.ToList and inserted with one InsertPZXX call, so there is one
            // insert call per returned table rather than per row. All of them share one
            // transaction.
            IList<DataTable> list = Utils.ListData(dt, 500);
            try
            {
                ztDBHelper.BeginTransaction();
                foreach (DataTable pzxx in list)
                {
                    var ht = DataObject.ToList(pzxx.DefaultView);
                    ztDBHelper.Insert("InsertPZXX", ht);
                }

                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }
        /// <summary>
        /// 保存凭证信息
        /// </summary>
        /// <param name="dt"></param>
        public static void SavePZXXDT(DataTable dt)
        {
            // Inserts each row separately through InsertPZXXDT using the column-name-to-value
            // copy. ImpPZXX uses this method instead of SavePZXX.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();

                foreach (DataRowView drv in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        ht[dc.ColumnName] = drv[dc.ColumnName];
                    }
                    ztDBHelper.Insert("InsertPZXXDT", ht);
                }
                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 保存凭证信息
        /// </summary>
        /// <param name="dt"></param>
        public static void SaveExcelPZXX(DataTable dt, string ztnd)
        {
            // Imports spreadsheet voucher rows keyed by Chinese column headers. A row is skipped
            // when 日期 is "0", when both 凭证号 and 科目编码 are "0", or when 科目编码 is empty. strPzxx holds
            // a description of the row being processed, so a format error can report which voucher
            // failed.
            IDBHelper ztDBHelper = ZtDBHelper;
            StringBuilder strPzxx = new StringBuilder();
            try
            {
                ztDBHelper.BeginTransaction();

                DateTime date;
                // One Hashtable is reused for every row and cleared before each fill, so no key
                // from an earlier row reaches a later insert.
                Hashtable ht = new Hashtable();
                // pzz and pzh carry over between rows. A row whose 凭证字 and 凭证号 are both "0" reuses
                // the values of the last row that had them.
                string pzz = string.Empty;
                string pzh = string.Empty;
                foreach (DataRowView drv in dt.AsDataView())
                {
                    if (!drv["日期"].ToString().Equals("0"))
                    {
                        if (!drv["凭证号"].ToString().Equals("0") || !drv["科目编码"].ToString().Equals("0"))
                        {
                            if (!string.IsNullOrEmpty(drv["科目编码"].ToString()))
                            {
                                // Built before parsing so that, if parsing throws, the
                                // FormatException handler can append this text to its message. It
                                // is cleared after each successful insert.
                                strPzxx.Append("凭证信息：").Append("日期").Append(drv["日期"])
                                    .Append("凭证字:").Append(drv["凭证字"])
                                    .Append("凭证号：").Append(drv["凭证号"]);
                                ht.Clear();

                                try
                                {
                                    // Three formats are tried in turn: general date text, then an
                                    // OLE Automation serial number read as a double, then exact
                                    // yyyyMMdd text with surrounding white space allowed. If all
                                    // three fail, the exception from the last attempt is rethrown
                                    // and reaches the FormatException handler below.
                                    date = DateTime.Parse(drv["日期"].ToString());
                                }
                                catch
                                {
                                    try
                                    {
                                        date = DateTime.FromOADate(Double.Parse(drv["日期"].ToString()));
                                    }
                                    catch
                                    {
                                        try
                                        {
                                            date = DateTime.ParseExact(drv["日期"].ToString(), "yyyyMMdd", null,
                                            System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                                        }
                                        catch
                                        {
                                            throw;
                                        }

                                    }
                                }

                                ht["ND"] = date.Year;

                                // The voucher year must equal ztnd as text. A mismatch throws a
                                // plain Exception, so it goes to the general handler, which rolls
                                // back every row already inserted in this call.
                                if (!date.Year.ToString().Equals(ztnd))
                                {
                                    throw new Exception(drv["日期"].ToString() + " " + drv["凭证号"].ToString() + "号凭证与当前账套年度不符，请检查");
                                }

                                ht["PZQJ"] = date.Month;
                                ht["PZFSRQ"] = date.Date;

                                // Updates the remembered voucher word and number only when at
                                // least one of them is not "0". Example: a row with word "A" and
                                // number "5" followed by a row with both "0" stores "A"/"5" for
                                // both rows.
                                if (!drv["凭证字"].ToString().Equals("0") || !drv["凭证号"].ToString().Equals("0"))
                                {
                                    pzz = drv["凭证字"].ToString();
                                    pzh = drv["凭证号"].ToString();
                                }

                                ht["PZZ"] = pzz;
                                ht["PZH"] = pzh;
                                ht["ZY"] = drv["摘要"].ToString();
                                ht["KM_DM"] =drv["科目编码"].ToString();
                                // An empty amount is written back into the caller's table as 0
                                // before conversion, so the source DataTable is changed by the
                                // import.
                                if (drv["金额"] == null || string.IsNullOrEmpty(drv["金额"].ToString()))
                                {
                                    drv["金额"] = 0;
                                }

                                // 借 maps to JDFX "J" with the amount in JFJE, and 贷 maps to "D"
                                // with the amount in DFJE. Any other text inserts zero in both
                                // amount columns and leaves JDFX out of the Hashtable.
                                switch (drv["借贷方向"].ToString())
                                {
                                    case "借":
                                        ht["JDFX"] = "J";
                                        ht["JFJE"] = Convert.ToDecimal(drv["金额"]);
                                        ht["DFJE"] = 0;
                                        break;
                                    case "贷":
                                        ht["JDFX"] = "D";
                                        ht["DFJE"] = Convert.ToDecimal(drv["金额"]);
                                        ht["JFJE"] = 0;
                                        break;
                                    default:
                                        ht["DFJE"] = 0;
                                        ht["JFJE"] = 0;
                                        break;
                                }
                                ztDBHelper.Insert("InsertPZXXEX", ht);

                                strPzxx.Clear();
                            }
                        }
                    }
                }

                ztDBHelper.CommitTransaction();
            }
            catch (FormatException)
            {
                // Covers parse failures in the date chain and in Convert.ToDecimal. The new
                // exception's message is the failing row's description followed by the correction
                // prompt, and its original stack trace is not kept.
                ztDBHelper.RollbackTransaction();

                throw new FormatException(strPzxx.Append("存在数据格式错误，请检查修正").ToString());

            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }

        }

        /// <summary>
        /// 保存余额信息
        /// </summary>
        /// <param name="dt"></param>
        public static void SaveExcelYEXX(DataTable dt, string ztnd)
        {
            // Imports spreadsheet balance rows. Rows whose 科目编码 is "0" or empty are skipped, as
            // are rows whose 科目编码 contains 小计, 合计 or 总计; those three strings mark summary lines
            // rather than accounts.
            IDBHelper ztDBHelper = ZtDBHelper;
            string xj = "小计";
            string he = "合计";
            string zj = "总计";
            try
            {
                ztDBHelper.BeginTransaction();

                Hashtable ht = new Hashtable();

                foreach (DataRowView drv in dt.AsDataView())
                {
                    if (!drv["科目编码"].ToString().Equals("0") && !drv["科目编码"].ToString().Contains(xj)
                        && !drv["科目编码"].ToString().Contains(he) && !drv["科目编码"].ToString().Contains(zj)
                        && !string.IsNullOrEmpty(drv["科目编码"].ToString()))
                    {
                        ht.Clear();
                        ht["ND"] = drv["会计年度"].ToString();
                        // Unlike SaveExcelKMXX, an empty 会计年度 is not replaced with ztnd here, so
                        // such a row fails this comparison and the whole import is rolled back.
                        if ( !drv["会计年度"].ToString().Equals(ztnd))
                        {
                            throw new Exception(drv["科目名称"].ToString() + " 存在与当前账套年度不符余额账信息，请检查");
                        }

                        // Every spreadsheet balance row is written as period 12.
                        ht["PZQJ"] = "12";
                        ht["KM_DM"] = drv["科目编码"].ToString();
                        // 借 and 贷 become "J" and "D" for both the opening and the closing
                        // direction. Any other text is copied as it is into both.
                        switch (drv["科目方向"].ToString())
                        {
                            case "借":
                                ht["QCJDBZ"] = "J";
                                ht["QMJDBZ"] = "J";
                                break;
                            case "贷":
                                ht["QCJDBZ"] = "D";
                                ht["QMJDBZ"] = "D";
                                break;
                            default:
                                ht["QCJDBZ"] = drv["科目方向"].ToString();
                                ht["QMJDBZ"] = drv["科目方向"].ToString();
                                break;
                        }

                        // Each of the four amount columns is written back as 0 in the caller's
                        // table when empty, so the Convert.ToDecimal calls below get a number.
                        if (drv["期初金额"] == null || string.IsNullOrEmpty(drv["期初金额"].ToString()))
                        {
                            drv["期初金额"] = 0;
                        }

                        if (drv["本期借方"] == null || string.IsNullOrEmpty(drv["本期借方"].ToString()))
                        {
                            drv["本期借方"] = 0;
                        }
                        if (drv["本期贷方"] == null || string.IsNullOrEmpty(drv["本期贷方"].ToString()))
                        {
                            drv["本期贷方"] = 0;
                        }
                        if (drv["期末金额"] == null || string.IsNullOrEmpty(drv["期末金额"].ToString()))
                        {
                            drv["期末金额"] = 0;
                        }

                        ht["QCJE"] = Convert.ToDecimal(drv["期初金额"]);
                        ht["JFJE"] = Convert.ToDecimal(drv["本期借方"]);
                        ht["DFJE"] = Convert.ToDecimal(drv["本期贷方"]);
                        ht["QMJE"] = Convert.ToDecimal(drv["期末金额"]);

                        // The order matters: the balance insert runs first with the balance keys
                        // only. KM_MC and KMXZ (the opening direction) are then added to the same
                        // Hashtable, and InsertDMQYKMEX receives every balance key as well as
                        // these two.
                        ztDBHelper.Insert("InsertKMYEEX", ht);
                        ht["KM_MC"] = drv["科目名称"].ToString();
                        ht["KMXZ"] = ht["QCJDBZ"];
                        ztDBHelper.Insert("InsertDMQYKMEX", ht);
                    }
                }
                ztDBHelper.CommitTransaction();
            }
            catch 
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }


        /// <summary>
        /// 保存科目信息
        /// </summary>
        /// <param name="dt"></param>
        public static void SaveExcelKMXX(DataTable dt, string ztnd)
        {
            // Imports spreadsheet chart rows. A row is kept only when 科目编码 is non-empty and 科目名称
            // is not "0". An empty 会计年度 defaults to ztnd; any other year that differs from ztnd
            // aborts and rolls back the whole import.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {

                ztDBHelper.BeginTransaction();

                Hashtable ht = new Hashtable();

                foreach (DataRowView drv in dt.AsDataView())
                {
                    if (drv["科目编码"] != null && !string.IsNullOrEmpty(drv["科目编码"].ToString())
                        && !drv["科目名称"].ToString().Equals("0"))
                    {
                        ht.Clear();
                        ht["ND"] = drv["会计年度"].ToString();
                        if (drv["会计年度"] == null || string.IsNullOrEmpty(drv["会计年度"].ToString()))
                        {
                            ht["ND"] = ztnd;
                        }
                        if (!ht["ND"].ToString().Equals(ztnd))
                        {
                            throw new Exception(drv["科目名称"].ToString() + " 存在与当前账套年度不符，请检查");
                        }
                        ht["KM_DM"] = drv["科目编码"].ToString();
                        ht["KM_MC"] = drv["科目名称"].ToString();
                        ht["KMXZ"] = drv["科目性质"].ToString();
                        // 借 and 贷 become "J" and "D"; any other nature text stays as read, because
                        // KMXZ was set before the switch.
                        switch (drv["科目性质"].ToString())
                        {
                            case "借":
                                ht["KMXZ"] = "J";
                                break;
                            case "贷":
                                ht["KMXZ"] = "D";
                                break;
                        }
                        ztDBHelper.Insert("InsertDMQYKMEX", ht);
                    }
                }

                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 保存辅助信息分类
        /// </summary>
        /// <param name="dt"></param>
        public static void SaveFZFLXX(DataTable dt)
        {
            // Inserts through InsertFZFLXX using the same column-name-to-value copy as SaveQYKM,
            // all in one transaction.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();

                foreach (DataRowView drv in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        ht[dc.ColumnName] = drv[dc.ColumnName];
                    }


                    ztDBHelper.Insert("InsertFZFLXX", ht);
                }

                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 保存辅助项目信息
        /// </summary>
        /// <param name="dt"></param>
        public static void SaveFZXMXX(DataTable dt)
        {
            // Inserts through InsertFZXMXX using the same column-name-to-value copy, all in one
            // transaction.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();

                foreach (DataRowView drv in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        ht[dc.ColumnName] = drv[dc.ColumnName];
                    }


                    ztDBHelper.Insert("InsertFZXMXX", ht);
                }

                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 保存辅助项目余额信息
        /// </summary>
        /// <param name="dt"></param>
        public static void SaveFZXMYEXX(DataTable dt)
        {
            // Inserts through InsertFZXMYEXX using the same column-name-to-value copy, all in one
            // transaction.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();

                foreach (DataRowView drv in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        ht[dc.ColumnName] = drv[dc.ColumnName];
                    }


                    ztDBHelper.Insert("InsertFZXMYEXX", ht);
                }

                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 保存帐套
        /// </summary>
        /// <param name="ztxx"></param>
        public static void SaveZtxx(Ztxx ztxx)
        {
            // Inserts one ledger record in its own transaction.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();

                #region 取得要保存的帐套信息
                Hashtable ht = new Hashtable();

                // The entity's ZTBH property is stored under the key ZTBM, and ZTND under ND, so
                // the statement's parameter names differ from the property names.
                ht.Add("ZTBM", ztxx.ZTBH);

                ht.Add("ZTMC", ztxx.ZTMC);
                ht.Add("ND", ztxx.ZTND);
                ht.Add("ZZKMCD", ztxx.ZZKMCD);
                ht.Add("PZLXCD", ztxx.PZLXCD);
                ht.Add("PZHCD", ztxx.PZHCD);
                ht.Add("NDJZBZ", ztxx.NDJZBZ);
                ht.Add("CWRJ", ztxx.CWRJ);
                // DRSJ is the local time when the record is saved. YYBZ is always the char 'N' for
                // a newly saved ledger.
                ht.Add("DRSJ", DateTime.Now);
                ht.Add("YYBZ", 'N');
                #endregion

                ztDBHelper.Insert("InsertZtxx", ht);

                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 取得空的企业科目信息表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetEmptyQYKM()
        {
            // The GetEmptyXxx queries return tables whose columns are used as the schema for the
            // rows the ImpXxx methods build. Those methods write columns by name, so any column
            // they set must exist in the returned table.
            DataTable dt = ZtDBHelper.QueryForDataTable("getEmptyQYKM", null);
            return dt;
        }

        /// <summary>
        /// 取得空的凭证信息表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetEmptyPZXX()
        {
            // Schema source for ImpPZXX. Its columns must include the ones ImpPZXX writes, such as
            // PZQJ, PZFSRQ, BMDM and HL.
            DataTable dt = ZtDBHelper.QueryForDataTable("getEmptyPZXX", null);
            return dt;
        }

        /// <summary>
        /// 取得空的科目余额表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetEmptyKMYE()
        {
            // Schema source for ImpKMYE. Its columns must include QCJDBZ, QMJDBZ, BNLJJF and
            // BNLJDF.
            DataTable dt = ZtDBHelper.QueryForDataTable("getEmptyKMYE", null);
            return dt;
        }
        /// <summary>
        /// 取得空的辅助分类表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetEmptyFZFLXX()
        {
            // Schema source for ImpFZFLXX.
            DataTable dt = ZtDBHelper.QueryForDataTable("getEmptyFZFLXX", null);
            return dt;
        }

        /// <summary>
        /// 取得空的辅助项目表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetEmptyFZXMXX()
        {
            // Schema source for ImpFZXMXX.
            DataTable dt = ZtDBHelper.QueryForDataTable("getEmptyFZXMXX", null);
            return dt;
        }

        /// <summary>
        /// 取得空的辅助项目余额表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetEmptyFZXMYEXX()
        {
            // Schema source for ImpFZXMYEXX, which also writes XMFL and ZL.
            DataTable dt = ZtDBHelper.QueryForDataTable("getEmptyFZXMYEXX", null);
            return dt;
        }

        /// <summary>
        /// 导入代码与科目
        /// </summary>
        public static void ImpDMKM(Ztxx ztxx)
        {
            #region 数据转换

            // The first table of the returned DataSet holds the accounts to import; other tables,
            // if any, are ignored.
            DataSet ds = ZtOutMgr.GetDMKMFromPara();
            //保存数据集中会计科目表中的数据
            DataTable dtQYKMCD = GetEmptyQYKM();

            dtQYKMCD.TableName = "DM_QYKM";
            DataTable dt = ds.Tables[0];

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr;
                dr = dtQYKMCD.NewRow();
                dr["ND"] = ztxx.ZTND;
                dr["KM_DM"] = dt.Rows[i]["KMDM"];
                // The name text is turned into bytes with ISO-8859-1, one byte per character, and
                // those bytes are decoded again with Encoding.Default. This reinterprets the read
                // characters under the process's default code page. The same conversion is used
                // for text columns in the other importers.
                dr["KM_MC"] = System.Text.Encoding.Default.GetString(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(dt.Rows[i]["KMMC"].ToString()));
                dr["KM_QC"] = System.Text.Encoding.Default.GetString(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(dt.Rows[i]["KMMC"].ToString()));
                dr["KMLB"] = dt.Rows[i]["KMLB"];
                dr["KMXZ"] = string.Empty;
                dr["KMJC"] = dt.Rows[i]["KMJB"];
                // Every imported account gets the parent "0", which is the code of the root row
                // added below. UpdateSJKMDM, run after the save, computes the real parents.
                dr["SJ_KM_DM"] = "0";
                // KMMX must convert to a boolean. True marks the account as a leaf ('Y'), which
                // JgKMYE later tests as the text "Y".
                dr["MJBZ"] = Convert.ToBoolean(dt.Rows[i]["KMMX"]) ? 'Y' : 'N';
                dtQYKMCD.Rows.Add(dr);
            }

            //基订企业科目表参照表中会计科目的顶级科目记录
            DataRow drRootQYKM = dtQYKMCD.NewRow();
            drRootQYKM["ND"] = ztxx.ZTND;
            drRootQYKM["KM_DM"] = "0";
            drRootQYKM["KM_MC"] = "会计科目";
            drRootQYKM["KM_QC"] = "会计科目";
            drRootQYKM["KMLB"] = "1";
            drRootQYKM["KMXZ"] = string.Empty;
            drRootQYKM["KMJC"] = 0;
            drRootQYKM["SJ_KM_DM"] = "Root";
            drRootQYKM["MJBZ"] = 'N';
            dtQYKMCD.Rows.Add(drRootQYKM);
            SaveQYKM(dtQYKMCD);

            #endregion
            #region 数据转换公式
            // Must run after SaveQYKM, because it works on the rows just committed.
            UpdateSJKMDM();

            #endregion


        }

        /// <summary>
        /// 初始化辅助数据
        /// </summary>
        public static void InitFDetail()
        {
            // Only the first table is kept. Calling this again replaces the cached table for later
            // imports.
            DataSet ds = ZtOutMgr.GetFDetailFromPara();
            dt_FDetail = ds.Tables[0];
        }
        /// <summary>
        /// 导入科目余额
        /// </summary>
        public static void ImpKMYE(Ztxx ztxx)
        {
            #region 数据转换
            // The converted rows are collected in a table named JZ_KMYE and saved in one SaveKMYE
            // transaction, all as period 1.
            DataSet ds = ZtOutMgr.GetKMYEFromPara();
            DataTable dt_ImpKMYECD = GetEmptyKMYE();
            dt_ImpKMYECD.TableName = "JZ_KMYE";
            DataTable dt = ds.Tables[0];

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr;
                dr = dt_ImpKMYECD.NewRow();
                dr["ND"] = ztxx.ZTND;
                dr["PZQJ"] = 1;
                dr["HBZL"] = dt.Rows[i]["HBDM"];
                dr["KM_DM"] = dt.Rows[i]["KMDM"];
                // The sign of NCYE sets the opening direction, and the amount is stored as its
                // absolute value rounded to two places. Example: NCYE -150.456 gives 贷 and QCJE
                // 150.46; zero gives 平.
                if (Convert.ToDecimal(dt.Rows[i]["NCYE"]) > 0)
                {
                    dr["QCJDBZ"] = "借";
                }
                else if (Convert.ToDecimal(dt.Rows[i]["NCYE"]) < 0)
                {
                    dr["QCJDBZ"] = "贷";
                }
                else
                {
                    dr["QCJDBZ"] = "平";
                }
                dr["QCJE"] = Math.Round(Math.Abs(Convert.ToDecimal(dt.Rows[i]["NCYE"])), 2);
                dr["QCSL"] = dt.Rows[i]["NCSL"];
                dr["JFJE"] = Math.Round(Convert.ToDecimal(dt.Rows[i]["BQJF"]), 2);
                dr["DFJE"] = Math.Round(Convert.ToDecimal(dt.Rows[i]["BQDF"]), 2);
                dr["JFSL"] = dt.Rows[i]["LJJF"];
                dr["DFSL"] = dt.Rows[i]["LJDF"];
                // The closing direction comes from NCYE + BQJF − BQDF, but QMJE itself is NMYE
                // rounded, not this computed value. Example: NCYE -150.456, BQJF 100, BQDF 20
                // gives qmye -70.456 and QMJDBZ 贷, while QMJE is whatever NMYE holds.
                decimal qmye = Convert.ToDecimal(dt.Rows[i]["NCYE"]) + Convert.ToDecimal(dt.Rows[i]["BQJF"]) - Convert.ToDecimal(dt.Rows[i]["BQDF"]);
                if (qmye > 0)
                {
                    dr["QMJDBZ"] = "借";
                }
                else if (qmye < 0)
                {
                    dr["QMJDBZ"] = "贷";
                }
                else
                {
                    dr["QMJDBZ"] = "平";
                }
                // For period 1, the year-to-date debit and credit totals equal the period amounts.
                // JgKMYE builds later periods' totals on top of these.
                dr["BNLJJF"] = dr["JFJE"];
                dr["BNLJDF"] = dr["DFJE"];
                dr["QMJE"] = Math.Round(Convert.ToDecimal(dt.Rows[i]["NMYE"]), 2);
                dr["QMSL"] = 0;

                dt_ImpKMYECD.Rows.Add(dr);
            }

            #endregion

            #region 数据转换公式
            SaveKMYE(dt_ImpKMYECD);
            #endregion
        }

        /// <summary>
        /// 导入凭证信息
        /// </summary>
        public static void ImpPZXX(Ztxx ztxx)
        {
            #region 数据转换
            DataSet ds = ZtOutMgr.GetPZXXFromPara();

            //保存数据集中凭证表中的数据
            DataTable dt_ImpPZXXCD = GetEmptyPZXX();
            dt_ImpPZXXCD.TableName = "JZ_PZXX";
            DataTable dt = ds.Tables[0];

            // The FDetail lookup is loaded once and then reused; ImpFZXMYEXX shares the same
            // cached table.
            if (dt_FDetail == null)
            {
                InitFDetail();
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr;
                dr = dt_ImpPZXXCD.NewRow();
                dr["ND"] = ztxx.ZTND;
                // PZRQ is read by position: characters 0–1 give the period, 2–3 the month and 4–5
                // the day, and the date is built from ZTND and that month and day. Example:
                // "030312" gives period "03" and month "03", day "12" of the ledger year. Text
                // shorter than six characters throws.
                dr["PZQJ"] = dt.Rows[i]["PZRQ"].ToString().Substring(0, 2).Trim();

                dr["PZFSRQ"] = Convert.ToDateTime(ztxx.ZTND + "-" + dt.Rows[i]["PZRQ"].ToString().Substring(2, 2) + "-" + dt.Rows[i]["PZRQ"].ToString().Substring(4, 2));
                dr["JDFX"] = System.Text.Encoding.Default.GetString(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(dt.Rows[i]["JD"].ToString()));
                // After re-decoding, the character at index 1 is the voucher word and the trimmed
                // rest from index 2 is the number. Example: "#A 17" gives PZZ "A" and PZH "17".
                dr["PZZ"] = System.Text.Encoding.Default.GetString(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(dt.Rows[i]["PZH"].ToString())).Substring(1, 1);
                dr["PZH"] = System.Text.Encoding.Default.GetString(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(dt.Rows[i]["PZH"].ToString())).Substring(2).Trim();
                dr["ZY"] = System.Text.Encoding.Default.GetString(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(dt.Rows[i]["ZY"].ToString()));
                dr["KM_DM"] = dt.Rows[i]["KMDM"];
                dr["DFKM"] = dt.Rows[i]["DFKM"];
                dr["HBZL"] = dt.Rows[i]["HBDM"];
                // The amount goes to JFJE only when the decoded direction is exactly 借, and to
                // DFJE only when it is 贷. Any other direction text leaves both at 0.
                if (dr["JDFX"].ToString().Equals("借"))
                {
                    dr["JFJE"] = dt.Rows[i]["PZJE"];
                }
                else
                {
                    dr["JFJE"] = 0;
                }

                if (dr["JDFX"].ToString().Equals("贷"))
                {
                    dr["DFJE"] = dt.Rows[i]["PZJE"];
                }
                else
                {
                    dr["DFJE"] = 0;
                }

                dr["JFSL"] = 0;
                dr["DFSL"] = 0;
                // An empty exchange rate defaults to 1. JgKMYE multiplies voucher amounts by HL,
                // so 1 keeps the amount unchanged.
                if (dt.Rows[i]["HL"] != null && !string.IsNullOrEmpty(dt.Rows[i]["HL"].ToString()))
                {
                    dr["HL"] = dt.Rows[i]["HL"];
                }
                else
                {
                    dr["HL"] = 1;
                }
                dr["TDR"] = System.Text.Encoding.Default.GetString(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(dt.Rows[i]["TDR"].ToString()));
                dr["FJS"] = 0;
                dr["BLBZ"] = string.Empty;

                // With an FDETAILID, the first matching lookup row supplies F0→BMDM, F1→KHDM,
                // F2→GYSDM, F3→GRDM and F807→XMDM, each only when non-empty. If no lookup row
                // matches, these columns keep their default. Without an FDETAILID, BMDM and XMDM
                // come from the source row and the other three are set empty.
                if (dt.Rows[i]["FDETAILID"] != null && !string.IsNullOrEmpty(dt.Rows[i]["FDETAILID"].ToString()))
                {
                    DataRow[] drFDetail = dt_FDetail.Select("FDetailID=" + dt.Rows[i]["FDETAILID"].ToString());
                    if (drFDetail.Length > 0)
                    {
                        for (int j = 0; j < dt_FDetail.Columns.Count; j++)
                        {
                            DataColumn dc = dt_FDetail.Columns[j];
                            if (drFDetail[0]["F0"] != null && !string.IsNullOrEmpty(drFDetail[0]["F0"].ToString()))
                            {
                                dr["BMDM"] = drFDetail[0]["F0"];
                            }

                            if (drFDetail[0]["F1"] != null && !string.IsNullOrEmpty(drFDetail[0]["F1"].ToString()))
                            {
                                dr["KHDM"] = drFDetail[0]["F1"];
                            }

                            if (drFDetail[0]["F2"] != null && !string.IsNullOrEmpty(drFDetail[0]["F2"].ToString()))
                            {
                                dr["GYSDM"] = drFDetail[0]["F2"];
                            }

                            if (drFDetail[0]["F3"] != null && !string.IsNullOrEmpty(drFDetail[0]["F3"].ToString()))
                            {
                                dr["GRDM"] = drFDetail[0]["F3"];
                            }

                            if (drFDetail[0]["F807"] != null && !string.IsNullOrEmpty(drFDetail[0]["F807"].ToString()))
                            {
                                dr["XMDM"] = drFDetail[0]["F807"];
                            }
                        }

                    }
                }
                else
                {
                    dr["BMDM"] = dt.Rows[i]["BMDM"];
                    dr["GRDM"] = string.Empty;
                    dr["KHDM"] = string.Empty;
                    dr["GYSDM"] = string.Empty;
                    dr["XMDM"] = dt.Rows[i]["XMDM"];
                }


                dt_ImpPZXXCD.Rows.Add(dr);
            }


            #endregion

            #region 数据转换公式
            // Saved row by row through SavePZXXDT in one transaction.
            SavePZXXDT(dt_ImpPZXXCD);
            #endregion
        }

        /// <summary>
        /// 导入辅助分类信息
        /// </summary>
        public static void ImpFZFLXX(Ztxx ztxx)
        {
            #region 数据转换

            DataSet ds = ZtOutMgr.GetFZFLXXFromPara();
            DataTable dtFZFL = GetEmptyFZFLXX();

            dtFZFL.TableName = "JZ_FZFLXX";
            DataTable dt = ds.Tables[0];

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr;
                dr = dtFZFL.NewRow();
                // ZTBM is filled from the entity's ZTBH, as in SaveZtxx. This importer is the only
                // one that writes the ledger code into its rows.
                dr["ZTBM"] = ztxx.ZTBH;
                dr["ND"] = ztxx.ZTND;
                dr["FZXM_FLDM"] = dt.Rows[i]["FITEMCLASSID"];
                dr["FZXM_FLMC"] = System.Text.Encoding.Default.GetString(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(dt.Rows[i]["FNAME"].ToString()));
                dr["FZXM_DM"] = dt.Rows[i]["FITEMID"];
                dr["FZXMSL"] = dt.Rows[i]["F_SIZE"];
                dr["FZXM_FLJC"] = string.Empty;
                dr["FZFLDZB"] = string.Empty;
                dr["FZXMDZB"] = string.Empty;
                dr["DYBZ"] = string.Empty;
                dr["GLZJ"] = string.Empty;
                dtFZFL.Rows.Add(dr);
            }

            #endregion

            #region 数据转换公式
            SaveFZFLXX(dtFZFL);
            #endregion
        }

        /// <summary>
        /// 导入辅助项目信息
        /// </summary>
        public static void ImpFZXMXX(Ztxx ztxx)
        {
            #region 数据转换

            DataSet ds = ZtOutMgr.GetFZXMXXFromPara();
            DataTable dtFZXM = GetEmptyFZXMXX();

            dtFZXM.TableName = "DM_FZXX";
            DataTable dt = ds.Tables[0];

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr;
                dr = dtFZXM.NewRow();
                dr["ND"] = ztxx.ZTND;
                dr["FZXX_DM"] = dt.Rows[i]["XMDM"];
                dr["FZXX_MC"] = System.Text.Encoding.Default.GetString(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(dt.Rows[i]["XMMC"].ToString()));
                // All items start under the placeholder parent "0". UpdateSJFZXMDM, run after the
                // save below, computes the real parents.
                dr["SJ_FZXX_DM"] = "0";
                dr["FZXXJC"] = dt.Rows[i]["XMJB"];
                dr["MJBZ"] = string.Empty;
                dtFZXM.Rows.Add(dr);
            }

            #endregion

            #region 数据转换公式

            // Saving must come first, because UpdateSJFZXMDM runs in its own transaction and works
            // on the committed rows.
            SaveFZXMXX(dtFZXM);
            UpdateSJFZXMDM();
            #endregion
        }

        /// <summary>
        /// 导入辅助项目余额信息
        /// </summary>
        public static void ImpFZXMYEXX(Ztxx ztxx)
        {
            #region 数据转换

            DataSet ds = ZtOutMgr.GetFZXMYEXXFromPara();
            DataTable dtFZXMYE = GetEmptyFZXMYEXX();
            dtFZXMYE.TableName = "JZ_FZZ";
            DataTable dt = ds.Tables[0];

            if (dt_FDetail == null)
            {
                InitFDetail();
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr;
                dr = dtFZXMYE.NewRow();
                dr["ND"] = ztxx.ZTND;
                // Every imported auxiliary balance is written as period "1".
                dr["PZQJ"] = "1";
                dr["KM_DM"] = dt.Rows[i]["KMDM"];

                // 取辅助数据中相关数据
                if (dt.Rows[i]["FDETAILID"] != null && !string.IsNullOrEmpty(dt.Rows[i]["FDETAILID"].ToString()))
                {
                    DataRow[] drFDetail = dt_FDetail.Select("FDetailID=" + dt.Rows[i]["FDETAILID"].ToString());
                    if (drFDetail.Length > 0)
                    {
                        for (int j = 0; j < dt_FDetail.Columns.Count; j++)
                        {
                            DataColumn dc = dt_FDetail.Columns[j];
                            if (drFDetail[0]["F0"] != null && !string.IsNullOrEmpty(drFDetail[0]["F0"].ToString()))
                            {
                                dr["BMDM"] = drFDetail[0]["F0"];
                            }

                            if (drFDetail[0]["F1"] != null && !string.IsNullOrEmpty(drFDetail[0]["F1"].ToString()))
                            {
                                dr["KHDM"] = drFDetail[0]["F1"];
                            }

                            if (drFDetail[0]["F2"] != null && !string.IsNullOrEmpty(drFDetail[0]["F2"].ToString()))
                            {
                                dr["GYSDM"] = drFDetail[0]["F2"];
                            }

                            if (drFDetail[0]["F3"] != null && !string.IsNullOrEmpty(drFDetail[0]["F3"].ToString()))
                            {
                                dr["GRDM"] = drFDetail[0]["F3"];
                            }

                            if (drFDetail[0]["F807"] != null && !string.IsNullOrEmpty(drFDetail[0]["F807"].ToString()))
                            {
                                dr["XMDM"] = drFDetail[0]["F807"];
                            }
                        }

                    }
                }
                else
                {
                    dr["BMDM"] = dt.Rows[i]["BMDM"];
                    dr["GRDM"] = string.Empty;
                    dr["KHDM"] = string.Empty;
                    dr["GYSDM"] = string.Empty;
                    dr["XMDM"] = dt.Rows[i]["XMDM"];
                    // XMFL is cleared only when there is no FDETAILID. When the lookup path is
                    // taken, it is left at its default.
                    dr["XMFL"] = string.Empty;
                }


                // The direction comes from the sign of NCYE, but unlike ImpKMYE the amount is
                // stored signed and unrounded.
                if (Convert.ToDecimal(dt.Rows[i]["NCYE"]) > 0)
                {
                    dr["QCJDBZ"] = "借";
                }
                else if (Convert.ToDecimal(dt.Rows[i]["NCYE"]) < 0)
                {
                    dr["QCJDBZ"] = "贷";
                }
                else
                {
                    dr["QCJDBZ"] = "平";
                }

                dr["QCJE"] = dt.Rows[i]["NCYE"];
                dr["QCSL"] = dt.Rows[i]["NCSL"];
                dr["JFJE"] = dt.Rows[i]["JFJE1"];
                dr["DFJE"] = dt.Rows[i]["DFJE1"];
                dr["JFSL"] = dt.Rows[i]["JFSL1"];
                dr["DFSL"] = dt.Rows[i]["DFSL1"];

                // The closing amount is the signed result itself. Example: NCYE 200, JFJE1 50,
                // DFJE1 300 gives qmye -50, QMJDBZ 贷 and QMJE -50.
                decimal qmye = Convert.ToDecimal(dt.Rows[i]["NCYE"]) + Convert.ToDecimal(dt.Rows[i]["JFJE1"]) - Convert.ToDecimal(dt.Rows[i]["DFJE1"]);
                if (qmye > 0)
                {
                    dr["QMJDBZ"] = "借";
                }
                else if (qmye < 0)
                {
                    dr["QMJDBZ"] = "贷";
                }
                else
                {
                    dr["QMJDBZ"] = "平";
                }

                dr["QMJE"] = qmye;
                dr["QMSL"] = 0;
                dr["ZL"] = 1;

                dtFZXMYE.Rows.Add(dr);
            }
            #endregion

            #region 数据转换公式
            SaveFZXMYEXX(dtFZXMYE);
            #endregion
        }

        /// <summary>
        /// 计算科目余额表本年累计借，贷
        /// </summary>
        public static void JgKMYE(string nd, string ztbm)
        {
            // Rebuilds periods 2 to 12 for one year and ledger from the period-1 balances and the
            // vouchers. New rows are collected in dtKMYENEW, a copy of dtKMYE's schema, and each
            // is also imported into dtKMYE, so period i can read the period i-1 row built in the
            // previous pass. Only the new rows are saved at the end, in one SaveKMYE transaction.
            Hashtable ht = new Hashtable()
            {
                {"ND" , nd},
                {"ZTBM",ztbm}
            };
            DataTable dtQYKM = ZtDBHelper.QueryForDataTable("getNDQYKM", ht);
            DataTable dtPZ = ZtDBHelper.QueryForDataTable("getNDPZXX", ht);
            DataTable dtKMYE = ZtDBHelper.QueryForDataTable("getNDKMYE", ht);
            DataTable dtKMYENEW = dtKMYE.Clone();
            dtKMYENEW.Clear();
            DataRow[] drsPZ;
            DataRow[] drsKMYE;
            // 期间从2开始循环

            for (int i = 2; i <= 12; i++)
            {
                // 遍历所有的明细科目
                for (int j = 0; j < dtQYKM.Rows.Count; j++)
                {
                    // Leaf accounts (MJBZ "Y") are summed from vouchers; all other accounts are
                    // summed from their children's rows for the same period.
                    if ("Y".Equals(dtQYKM.Rows[j]["MJBZ"].ToString()))
                    {
                        // 根据月、科目代码查询记录，
                        drsPZ = dtPZ.Select("PZQJ='" + i + "' and KM_DM='" + dtQYKM.Rows[j]["KM_DM"] + "'");
                        if (drsPZ != null && drsPZ.Length > 0)
                        {
                            DataRow drKMYE = dtKMYENEW.NewRow();
                            drKMYE["ND"] = nd;
                            drKMYE["PZQJ"] = i;
                            drKMYE["KM_DM"] = dtQYKM.Rows[j]["KM_DM"];
                            // jf,df加总
                            decimal jf = 0;
                            decimal df = 0;
                            for (int k = 0; k < drsPZ.Length; k++)
                            {
                                // Each voucher line is converted by its rate before summing.
                                // Example: JFJE 100 with HL 6.5 adds 650 to jf.
                                jf = jf + Convert.ToDecimal(drsPZ[k]["JFJE"]) * Convert.ToDecimal(drsPZ[k]["HL"]);
                                df = df + Convert.ToDecimal(drsPZ[k]["DFJE"]) * Convert.ToDecimal(drsPZ[k]["HL"]);
                            }
                            drKMYE["JFJE"] = jf;
                            drKMYE["DFJE"] = df;

                            // 取上一个月的期末金额，方向，作为这个月的期初金额，方向
                            drsKMYE = dtKMYE.Select("PZQJ='" + (i - 1) + "' and KM_DM='" + dtQYKM.Rows[j]["KM_DM"] + "'");
                            
                            // The previous period's closing amount becomes this period's opening
                            // amount, and its sign sets the opening direction. The closing
                            // direction is copied from the previous row, not recalculated.
                            // Example: previous QMJE 1000, BNLJJF 300, BNLJDF 100, this period jf
                            // 200 and df 50 gives QCJE 1000 借, BNLJJF 500, BNLJDF 150 and QMJE
                            // 1150.
                            if (drsKMYE != null && drsKMYE.Length > 0)
                            {
                                drKMYE["QCJE"] = drsKMYE[0]["QMJE"];
                                drKMYE["HBZL"] = drsKMYE[0]["HBZL"];
                                if (Convert.ToDecimal(drKMYE["QCJE"]) > 0)
                                {
                                    drKMYE["QCJDBZ"] = "借";
                                }
                                else if (Convert.ToDecimal(drKMYE["QCJE"]) < 0)
                                {
                                    drKMYE["QCJDBZ"] = "贷";
                                }
                                else
                                {
                                    drKMYE["QCJDBZ"] = "平";
                                }

                                drKMYE["QMJDBZ"] = drsKMYE[0]["QMJDBZ"];
                                drKMYE["BNLJJF"] = Convert.ToDecimal(drsKMYE[0]["BNLJJF"]) + jf;
                                drKMYE["BNLJDF"] = Convert.ToDecimal(drsKMYE[0]["BNLJDF"]) + df;
                                drKMYE["QMJE"] = Convert.ToDecimal(drKMYE["QCJE"]) + jf - df;

                            }
                            dtKMYENEW.Rows.Add(drKMYE);
                            dtKMYE.ImportRow(drKMYE);
                        }
                        else
                        {
                            // A leaf with no vouchers in the period still gets a row with zero
                            // movement, so the balance carries forward into the next period.
                            DataRow drKMYE = dtKMYENEW.NewRow();
                            drKMYE["ND"] = nd;
                            drKMYE["PZQJ"] = i;
                            drKMYE["KM_DM"] = dtQYKM.Rows[j]["KM_DM"];
                            decimal jf = 0;
                            decimal df = 0;
                            drKMYE["JFJE"] = jf;
                            drKMYE["DFJE"] = df;
                            // 取上一个月的期末金额，方向，作为这个月的期初金额，方向
                            drsKMYE = dtKMYE.Select("PZQJ='" + (i - 1) + "' and KM_DM='" + dtQYKM.Rows[j]["KM_DM"] + "'");
                            if (drsKMYE != null && drsKMYE.Length > 0)
                            {
                                drKMYE["QCJE"] = drsKMYE[0]["QMJE"];
                                drKMYE["HBZL"] = drsKMYE[0]["HBZL"];
                                if (Convert.ToDecimal(drKMYE["QCJE"]) > 0)
                                {
                                    drKMYE["QCJDBZ"] = "借";
                                }
                                else if (Convert.ToDecimal(drKMYE["QCJE"]) < 0)
                                {
                                    drKMYE["QCJDBZ"] = "贷";
                                }
                                else
                                {
                                    drKMYE["QCJDBZ"] = "平";
                                }
                                drKMYE["QMJDBZ"] = drsKMYE[0]["QMJDBZ"];
                                drKMYE["BNLJJF"] = Convert.ToDecimal(drsKMYE[0]["BNLJJF"]) + jf;
                                drKMYE["BNLJDF"] = Convert.ToDecimal(drsKMYE[0]["BNLJDF"]) + df;
                                drKMYE["QMJE"] = Convert.ToDecimal(drKMYE["QCJE"]) + jf - df;
                            }
                            dtKMYENEW.Rows.Add(drKMYE);
                            dtKMYE.ImportRow(drKMYE);
                        }

                    }
                    else
                    {
                        DataRow drKMYE = dtKMYENEW.NewRow();
                        drKMYE["ND"] = nd;
                        drKMYE["PZQJ"] = i;
                        drKMYE["KM_DM"] = dtQYKM.Rows[j]["KM_DM"];
                        decimal jf = 0;
                        decimal df = 0;

                        // 取下级科目金额汇总值
                        DataRow[] drsKMYETemp = dtQYKM.Select("SJ_KM_DM='" + dtQYKM.Rows[j]["KM_DM"].ToString() + "'");
                        if (drsKMYETemp != null && drsKMYETemp.Count() != 0)
                        {
                            foreach (DataRow drTemp in drsKMYETemp)
                            {
                                drsKMYE = dtKMYE.Select("PZQJ='" + i + "' and KM_DM='" + drTemp["KM_DM"] + "'");
                                if (drsKMYE != null && drsKMYE.Count() != 0)
                                {
                                    drKMYE["HBZL"] = drsKMYE[0]["HBZL"];
                                    foreach (DataRow drdsKMYE in drsKMYE)
                                    {
                                        jf = jf + Convert.ToDecimal(drdsKMYE["JFJE"]);
                                        df = df + Convert.ToDecimal(drdsKMYE["DFJE"]);
                                    }

                                }
                            }
                        }

                        // 取上一个月的期末金额，方向，作为这个月的期初金额，方向
                        drKMYE["JFJE"] = jf;
                        drKMYE["DFJE"] = df;
                        drsKMYE = dtKMYE.Select("PZQJ='" + (i - 1) + "' and KM_DM='" + dtQYKM.Rows[j]["KM_DM"] + "'");
                        if (drsKMYE != null && drsKMYE.Length > 0)
                        {
                            drKMYE["QCJE"] = drsKMYE[0]["QMJE"];
                            if (Convert.ToDecimal(drKMYE["QCJE"]) > 0)
                            {
                                drKMYE["QCJDBZ"] = "借";
                            }
                            else if (Convert.ToDecimal(drKMYE["QCJE"]) < 0)
                            {
                                drKMYE["QCJDBZ"] = "贷";
                            }
                            else
                            {
                                drKMYE["QCJDBZ"] = "平";
                            }

                            drKMYE["QMJDBZ"] = drsKMYE[0]["QMJDBZ"];
                            drKMYE["BNLJJF"] = Convert.ToDecimal(drsKMYE[0]["BNLJJF"]) + jf;
                            drKMYE["BNLJDF"] = Convert.ToDecimal(drsKMYE[0]["BNLJDF"]) + df;
                            drKMYE["QMJE"] = Convert.ToDecimal(drKMYE["QCJE"]) + jf - df;

                        }
                        else
                        {
                            drKMYE["QCJE"] = 0;
                            drKMYE["QCJDBZ"] = "平";
                            drKMYE["QMJDBZ"] = "平";
                            drKMYE["BNLJJF"] = jf;
                            drKMYE["BNLJDF"] = df;
                            drKMYE["QMJE"] = Convert.ToDecimal(drKMYE["QCJE"]) + jf - df;
                        }
                        dtKMYENEW.Rows.Add(drKMYE);
                        dtKMYE.ImportRow(drKMYE);
                    }
                }

            }

            SaveKMYE(dtKMYENEW);
        }


        /// <summary>
        /// 从其它系统取得金证基础中凭证
        /// </summary>
        public static void GetBcPzxx()
        {

            // The last sync time for business type BCPZS is read locally and sent to the service.
            // It is empty on the first sync.
            string SCTBSJ = string.Empty;
            object objTbsj = ZtDBHelper.QueryForObject("getSJTBSJ", "BCPZS");
            if (objTbsj != null)
            {
                SCTBSJ = objTbsj.ToString();
            }
            Hashtable ht = new Hashtable()
            {
                {"USERBM" , AppContext.CurrentUser.UserID},
                {"XMBM" ,AppContext.CurrentTODO["XMBM"]},
                {"YWLX" , "BCPZS"},
                {"SCTBSJ" , SCTBSJ}
            };

            var rv = Utils.SendPacket<DataSet>("PRIVELIX_SJTB_01", ht, null);
            // Nothing is saved unless the call succeeded and AttachMsg's first row carries a
            // non-empty TBSJ. The sync time is written only after SaveBcPzxx returns, so an
            // exception during the save leaves the stored time unchanged and the same range is
            // requested again next time.
            if (rv.Success && !string.IsNullOrEmpty(rv.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString()))
            {
                if (rv.Data.Tables["ITEM"] != null)
                {
                    SaveBcPzxx(rv.Data.Tables["ITEM"]);
                }
                else
                {
                    // Passing null still posts the local pending vouchers from getBcpz, because
                    // MargBcpz returns them unchanged.
                    SaveBcPzxx(null);
                }

                // 保存同步时间
                if (string.IsNullOrEmpty(SCTBSJ))
                {
                    // The first sync inserts the time record; later syncs update it.
                    UpdateTbsj(rv.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString(), "BCPZS",false);
                }
                else
                {
                    UpdateTbsj(rv.Data.Tables["AttachMsg"].Rows[0]["TBSJ"].ToString(), "BCPZS");
                }
            }
        }

        public static bool SaveBcPzxx(DataTable dt)
        {

            #region 数据转换

            #region 操作

            // The pending local vouchers (getBcpz) are merged with the incoming ones, which
            // MargBcpz tags TYPE "I". Every merged row is then inserted or removed, and the
            // period-12 balance of each code prefix is adjusted, all in one transaction.
            IDBHelper ztDBHelper = ZtDBHelper;
            DataTable dtl = ztDBHelper.QueryForDataTable("getBcpz", null);
            DataTable dt_PZLC = MargBcpz(dtl, dt);

            // The rows returned give the code length of each level in the CD column. The loops
            // below stop at the first length longer than the code, so the lengths must be in
            // ascending order.
            DataTable dt_QYKMCD = GetQYKMCD();
            #endregion

            string kmdm = string.Empty;
            string jdfx = string.Empty;
            string tableName = string.Empty;
            StringBuilder sql = new StringBuilder();
            Hashtable param = new Hashtable();
            Hashtable param1 = new Hashtable();
            try
            {

                ztDBHelper.BeginTransaction();
                foreach (DataRowView drv in dt_PZLC.AsDataView())
                {
                    // The balance table is re-queried for each voucher row rather than read once
                    // before the loop.
                    DataTable dtKmyebcpz = ztDBHelper.QueryForDataTable("getNMKMYE", null);
                    kmdm = drv["KM_DM"].ToString();
                    jdfx = drv["JDFX"].ToString();
                    // TYPE "I" inserts the voucher and adds its amount to the balances. Any other
                    // TYPE deletes the voucher by PZXH and reverses the amount.
                    if ("I".Equals(drv["TYPE"]))
                    {
                        param1.Clear();
                        foreach (DataColumn dc in dt_PZLC.Columns)
                        {
                            param1[dc.ColumnName] = drv[dc.ColumnName];
                        }

                        ztDBHelper.Insert("InsertBCPZXX", param1);

                        // 保存余额
                        for (int i = 0; i < dt_QYKMCD.Rows.Count; i++)
                        {
                            sql.Clear();
                            int cd = Convert.ToInt16(dt_QYKMCD.Rows[i]["CD"]);
                            // 如果当前代码长度小于级次下的代码长度，则不循环
                            if (cd > kmdm.Length)
                            {
                                break;
                            }
                            // Each level's prefix of the code is posted separately. Example: code
                            // "100201" with level lengths 4, 6 and 8 posts to "1002" and "100201",
                            // then stops at 8.
                            tableName = kmdm.Substring(0, cd);
                            // 如果是借方业务插入一条金额为借方金额，贷方金额为0的记录
                            if ("J".Equals(jdfx))
                            {

                                DataRow[] drYe = dtKmyebcpz.Select("KM_DM='" + tableName + "'");
                                // A missing balance row is created for period 12 with opening
                                // direction 'P', the debit amount in both JFJE and QMJE, and the
                                // closing direction equal to the voucher's direction.
                                if (drYe == null || drYe.Length == 0)
                                {
                                    sql = sql.Clear();
                                    sql.Append("insert into JZ_KMYE (ND,PZQJ,HBZL,KM_DM,QCJDBZ,QCJE,JFJE,DFJE,QMJDBZ,QMJE) VALUES ");
                                    sql.Append("('" + SqlEscape(drv["ND"]) + "',12,'RMB','" + SqlEscape(tableName) + "','P',0,'" + SqlEscape(drv["JFJE"]) + "',0,'" + SqlEscape(jdfx) + "','" + SqlEscape(drv["JFJE"]) + "')");
                                    param.Clear();
                                    param.Add("sql", sql.ToString());
                                    ztDBHelper.Insert("InsertKMYEBCPZ", param);

                                }
                                else
                                {
                                    sql.Append("update JZ_KMYE set ");
                                    sql.Append(" jfje=jfje+" + Convert.ToDecimal(drv["JFJE"]));
                                    // A debit on a debit balance grows it. A debit on a credit
                                    // balance shrinks it and turns it to J if it goes below zero.
                                    // Example: a D balance of 100 with a 150 debit becomes qmje 50
                                    // with QMJDBZ 'J'. A balance in any other direction simply
                                    // adds the amount and becomes J.
                                    if ("J".Equals(drYe[0]["QMJDBZ"].ToString()))
                                    {
                                        sql.Append(QmjeSet(Convert.ToDecimal(drYe[0]["QMJE"]) + Convert.ToDecimal(drv["JFJE"]), "D"));
                                    }
                                    else if ("D".Equals(drYe[0]["QMJDBZ"].ToString()))
                                    {
                                        sql.Append(QmjeSet(Convert.ToDecimal(drYe[0]["QMJE"]) - Convert.ToDecimal(drv["JFJE"]), "J"));
                                    }
                                    else
                                    {
                                        sql.Append(", qmje=qmje+" + Convert.ToDecimal(drv["JFJE"]) + ", QMJDBZ='J'");
                                    }

                                    sql.Append("  where km_dm='" + SqlEscape(tableName) + "' and nd='" + SqlEscape(drv["ND"]) + "' and PZQJ='12'");
                                    param.Clear();
                                    param.Add("sql", sql.ToString());
                                    ztDBHelper.Update("UPDATEKMYEBCPZ", param);
                                }

                            }
                            else
                            {
                                DataRow[] drYe = dtKmyebcpz.Select("KM_DM='" + tableName + "'");
                                if (drYe == null || drYe.Length == 0)
                                {
                                    sql = sql.Clear();
                                    sql.Append("insert into JZ_KMYE (ND,PZQJ,HBZL,KM_DM,QCJDBZ,QCJE,JFJE,DFJE,QMJDBZ,QMJE) VALUES ");
                                    sql.Append("('" + SqlEscape(drv["ND"]) + "',12,'RMB','" + SqlEscape(tableName) + "','P',0,0,'" + SqlEscape(drv["DFJE"]) + "','" + SqlEscape(jdfx) + "','" + SqlEscape(drv["DFJE"]) + "')");
                                    param.Clear();
                                    param.Add("sql", sql.ToString());
                                    ztDBHelper.Insert("InsertKMYEBCPZ", param);
                                }
                                else
                                {
                                    sql.Append("update JZ_KMYE set ");
                                    sql.Append(" dfje=dfje+" + Convert.ToDecimal(drv["DFJE"]));
                                    // This mirrors the debit case: a credit grows a D balance and
                                    // shrinks a J balance, turning it to D if it goes below zero.
                                    if ("D".Equals(drYe[0]["QMJDBZ"].ToString()))
                                    {
                                        sql.Append(QmjeSet(Convert.ToDecimal(drYe[0]["QMJE"]) + Convert.ToDecimal(drv["DFJE"]), "J"));
                                    }
                                    else if ("J".Equals(drYe[0]["QMJDBZ"].ToString()))
                                    {
                                        sql.Append(QmjeSet(Convert.ToDecimal(drYe[0]["QMJE"]) - Convert.ToDecimal(drv["DFJE"]), "D"));
                                    }
                                    else
                                    {
                                        sql.Append(", qmje=qmje+" + Convert.ToDecimal(drv["DFJE"]) + ", QMJDBZ='D'");
                                    }

                                    sql.Append("  where km_dm='" + SqlEscape(tableName) + "' and nd='" + SqlEscape(drv["ND"]) + "' and PZQJ='12'");
                                    param.Clear();
                                    param.Add("sql", sql.ToString());
                                    ztDBHelper.Update("UPDATEKMYEBCPZ", param);
                                }
                            }
                        }
                    }
                    else
                    {
                        param1.Clear();
                        param1["PZXH"] = drv["PZXH"];
                        ztDBHelper.Delete("DeleteBCPZXX", param1);

                        // 保存余额
                        for (int i = 0; i < dt_QYKMCD.Rows.Count; i++)
                        {
                            sql.Clear();
                            int cd = Convert.ToInt16(dt_QYKMCD.Rows[i]["CD"]);
                            // 如果当前代码长度小于级次下的代码长度，则不循环
                            if (cd > kmdm.Length)
                            {
                                break;
                            }
                            tableName = kmdm.Substring(0, cd);
                            // Reversal only touches balance rows that already exist; prefixes with
                            // no row are skipped.
                            DataRow[] drYe = dtKmyebcpz.Select("KM_DM='" + tableName + "'");
                            if (drYe != null && drYe.Length != 0)
                            {
                                if ("J".Equals(jdfx))
                                {
                                    sql.Append("update JZ_KMYE set ");
                                    sql.Append(" jfje=jfje-" + Convert.ToDecimal(drv["JFJE"]));
                                    // Removing a debit from a J balance lowers it. Example: a J
                                    // balance of 100 minus 30 leaves qmje 70 still J; minus 130
                                    // gives 30 and D.
                                    if ("J".Equals(drYe[0]["QMJDBZ"].ToString()))
                                    {
                                        sql.Append(QmjeSet(Convert.ToDecimal(drYe[0]["QMJE"]) - Convert.ToDecimal(drv["JFJE"]), "D"));
                                    }
                                    else if ("D".Equals(drYe[0]["QMJDBZ"].ToString()))
                                    {
                                        sql.Append(QmjeSet(Convert.ToDecimal(drYe[0]["QMJE"]) + Convert.ToDecimal(drv["JFJE"]), "J"));
                                    }
                                    else
                                    {
                                        sql.Append(", qmje=qmje+" + Convert.ToDecimal(drv["JFJE"]) + ", QMJDBZ='D'");
                                    }

                                    sql.Append("  where km_dm='" + SqlEscape(tableName) + "' and nd='" + SqlEscape(drv["ND"]) + "' and PZQJ='12'");
                                    param.Clear();
                                    param.Add("sql", sql.ToString());
                                    ztDBHelper.Update("UPDATEKMYEBCPZ", param);
                                }
                                else
                                {
                                    sql.Append("update JZ_KMYE set ");
                                    sql.Append(" dfje=dfje-" + Convert.ToDecimal(drv["DFJE"]));
                                    if ("D".Equals(drYe[0]["QMJDBZ"].ToString()))
                                    {
                                        sql.Append(QmjeSet(Convert.ToDecimal(drYe[0]["QMJE"]) - Convert.ToDecimal(drv["DFJE"]), "J"));
                                    }
                                    else if ("J".Equals(drYe[0]["QMJDBZ"].ToString()))
                                    {
                                        sql.Append(QmjeSet(Convert.ToDecimal(drYe[0]["QMJE"]) + Convert.ToDecimal(drv["DFJE"]), "D"));
                                    }
                                    else
                                    {
                                        sql.Append(", qmje=qmje+" + Convert.ToDecimal(drv["DFJE"]) + ", QMJDBZ='J'");
                                    }
                                    sql.Append("  where km_dm='" + SqlEscape(tableName) + "' and nd='" + SqlEscape(drv["ND"]) + "' and PZQJ='12'");
                                    param.Clear();
                                    param.Add("sql", sql.ToString());
                                    ztDBHelper.Update("UPDATEKMYEBCPZ", param);
                                }
                            }
                        }
                    }
                }

                ztDBHelper.CommitTransaction();
                return true;
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
            #endregion
        }

        /// <summary>
        /// 期末金额的更新：为正时方向不变，为负时取绝对值并转为 turned 方向，为零时方向为 P
        /// </summary>
        private static string QmjeSet(decimal qmje, string turned)
        {
            // Builds the SQL fragment appended to the update. A positive value keeps the current
            // direction, a negative value is stored as its absolute value with the turned
            // direction, and zero sets 'P'. Example: -20 with "J" gives ", qmje=20,QMJDBZ='J'".
            if (qmje > 0)
            {
                return ", qmje=" + qmje;
            }
            return qmje < 0 ? ", qmje=" + Math.Abs(qmje) + ",QMJDBZ='" + turned + "'" : ", qmje=" + qmje + ",QMJDBZ='P'";
        }

        private static string SqlEscape(object value)
        {
            // null becomes an empty string, and each single quote is doubled for use inside a
            // quoted SQL literal. Example: a'b becomes a''b.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        // PZ表转换为PZLC表
        public static DataTable ConvertBcpz(DataTable dtl, DataTable dtn)
        {

            // Appends to dtl in place and returns the same instance. KMXZ becomes JDFX, and JE
            // goes to JFJE for "J" or to DFJE for any other value. Each row is marked BLBZ "Y" and
            // TYPE "I", so SaveBcPzxx inserts it.
            for (int i = 0; i < dtn.Rows.Count; i++)
            {
                DataRow dr = dtl.NewRow();
                dr["ND"] = dtn.Rows[i]["ND"];
                dr["PZQJ"] = dtn.Rows[i]["PZQJ"];
                dr["PZFSRQ"] = dtn.Rows[i]["PZFSRQ"];
                dr["JDFX"] = dtn.Rows[i]["KMXZ"];
                dr["PZZ"] = dtn.Rows[i]["PZZ"];
                dr["PZH"] = dtn.Rows[i]["PZH"];
                dr["ZY"] = dtn.Rows[i]["ZY"];
                dr["KM_DM"] = dtn.Rows[i]["KM_DM"];
                dr["DKKM"] = "";
                dr["HBZL"] = "RMB";
                if ("J".Equals(dtn.Rows[i]["KMXZ"].ToString()))
                {
                    dr["JFJE"] = dtn.Rows[i]["JE"];
                    dr["DFJE"] = 0;
                }
                else
                {
                    dr["JFJE"] = 0;
                    dr["DFJE"] = dtn.Rows[i]["JE"];
                }
                dr["BLBZ"] = "Y";
                dr["TYPE"] = "I";

                dtl.Rows.Add(dr);
            }

            return dtl;

        }


        /// <summary>
        /// Same mapping as ConvertBcpz, except that DFKM is copied instead of writing an empty
        /// DKKM. A null dtn returns dto unchanged. The direction test compares the column object
        /// with "J", so only a string value "J" counts as a debit.
        /// </summary>
        private static DataTable MargBcpz(DataTable dto, DataTable dtn)
        {
            if (dtn == null)
            {
                return dto;
            }
            for (int i = 0; i < dtn.Rows.Count; i++)
            {
                DataRow dr = dto.NewRow();
                dr["ND"] = dtn.Rows[i]["ND"];
                dr["PZQJ"] = dtn.Rows[i]["PZQJ"];
                dr["PZFSRQ"] = dtn.Rows[i]["PZFSRQ"];
                dr["JDFX"] = dtn.Rows[i]["KMXZ"];
                dr["PZZ"] = dtn.Rows[i]["PZZ"];
                dr["PZH"] = dtn.Rows[i]["PZH"];
                dr["ZY"] = dtn.Rows[i]["ZY"];
                dr["KM_DM"] = dtn.Rows[i]["KM_DM"];
                dr["DFKM"] = dtn.Rows[i]["DFKM"];

                dr["HBZL"] = "RMB";
                if ("J".Equals(dr["JDFX"]))
                {
                    dr["JFJE"] = dtn.Rows[i]["JE"];
                    dr["DFJE"] = 0;
                }
                else
                {
                    dr["JFJE"] = 0;
                    dr["DFJE"] = dtn.Rows[i]["JE"];
                }
                dr["BLBZ"] = "Y";
                dr["TYPE"] = "I";

                dto.Rows.Add(dr);
            }

            return dto;

        }


        /// <summary>
        /// 保存凭证，SJTBSJ更改同步时间
        /// </summary>
        /// <param name="tbsj"></param>
        public static void UpdateBcPzTbsj(string tbsj)
        {
            // Always updates the BCPZS sync record, so the record must already exist; UpdateTbsj
            // handles the first insert.
            Hashtable htSjTb = new Hashtable();

            htSjTb.Add("ywlx", "BCPZS");
            htSjTb.Add("sctbsj", tbsj);

            ZtDBHelper.Update("updateSJTBSJC", htSjTb);
        }


        /// <summary>
        /// 保存，SJTBSJ更改同步时间
        /// </summary>
        /// <param name="tbsj"></param>
        /// <param name="ywlx"></param>
        /// <param name="type"></param>
        private static void UpdateTbsj(string tbsj,string ywlx, bool type = true)
        {
            // type true updates the record for ywlx; false inserts it. GetBcPzxx passes false only
            // when no earlier sync time was found.
            Hashtable htSjTb = new Hashtable();
            htSjTb.Add("ywlx", ywlx);
            htSjTb.Add("sctbsj", tbsj);
            if (type)
            {
                ZtDBHelper.Update("updateSJTBSJC", htSjTb);
            }
            else
            {
                ZtDBHelper.Insert("saveSJTBSJC", htSjTb);
            }
        }

        /// <summary>
        /// 创建xt_km表
        /// </summary>
        public static void CreateDM_XTKM()
        {
            // This and the following CreateXxx methods run one named statement each through
            // Update, with no parameters and no transaction.
            ZtDBHelper.Update("createDM_XTKM", null);
        }

        /// <summary>
        /// 创建JZ_XTKM_QYKM表
        /// </summary>
        public static void CreateJZ_XTKM_QYKM()
        {
            ZtDBHelper.Update("createJZ_XTKM_QYKM", null);
        }
        /// <summary>
        /// 创建JZ_SJJC表
        /// </summary>
        public static void CreateJZ_SJJC() {
            ZtDBHelper.Update("createJZ_SJJC",null);
        }
        /// <summary>
        /// 创建sjtbsj表
        /// </summary>
        public static void CreateJZ_SJTBSJC()
        {
            ZtDBHelper.Update("createJZ_SJTBSJC", null);
        }
        /// <summary>
        /// 创建PZTZ表
        /// </summary>
        public static void CreateJZ_PZTZ()
        {
            ZtDBHelper.Update("createJZ_PZTZ", null);
        }

        /// <summary>
        /// 创建CELL_DATA表
        /// </summary>
        public static void CreateJZ_CELL_DATA()
        {
            ZtDBHelper.Update("createJZ_CELL_DATA", null);
        }

        public static void CreateDM_KMLB()
        {
            ZtDBHelper.Update("createDM_KMLB", null);
        }

        public static void CreateJZ_PLQM() {
            ZtDBHelper.Update("createJZ_PLQM", null);
        }
        public static void CreateXT_VERSION()
        {
            ZtDBHelper.Update("createXT_VERSION", null);
        }

        /// <summary>
        /// 更新DM_QYKM表
        /// </summary>
        public static void UpdateDM_QYKM()
        {
            ZtDBHelper.Update("UpdateDM_QYKM", null);
        }
        /// <summary>
        /// 增加企业科目表根节点
        /// </summary>
        public static void InsertDM_QYKM_ROOT(string nd)
        {
            // The year string itself is passed as the statement parameter, not wrapped in a
            // Hashtable.
            ZtDBHelper.Insert("InsertDM_QYKM_ROOT", nd);
        }

        public static void UpdateJZ_PZRQ()
        {
            ZtDBHelper.Update("UpdateJZ_PZRQ", null);
        }
        /// <summary>
        /// Runs UpdateDM_FZXX_ROOT with no parameters and outside any transaction.
        /// </summary>
        public static void UpdateDM_FZXX_ROOT() {

            ZtDBHelper.Update("UpdateDM_FZXX_ROOT", null);
        }
        public static void InitDM_XTKM(List<string> sqls)
        {
            // Each string is wrapped in a Hashtable under the key "sql" and passed to
            // InsertDM_XTKM. All of them share one transaction, so one failure discards the whole
            // list.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();
                foreach (string sql in sqls)
                {

                    Hashtable item = new Hashtable();
                    item.Add("sql", sql);
                    ztDBHelper.Insert("InsertDM_XTKM", item);
                }
                ztDBHelper.CommitTransaction();
            }
            catch (Exception ex)
            {
                ztDBHelper.RollbackTransaction();
                throw ex;
            }
        }
        public static void ExcuteSqls(List<string> sqls)
        {
            // Unlike the InitXxx methods, each string goes straight to ExecuteSQL rather than
            // through a named statement. All of them share one transaction.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();
                foreach (string sql in sqls)
                {
                    ztDBHelper.ExecuteSQL(sql);
                }
                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        public static void InitXT_VERSION(List<string> sqls)
        {
            // Same pattern as InitDM_XTKM, using the InsertXT_VERSION statement.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();
                foreach (string sql in sqls)
                {

                    Hashtable item = new Hashtable();
                    item.Add("sql", sql);
                    ztDBHelper.Insert("InsertXT_VERSION", item);
                }
                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }
        /// <summary>
        /// 将sql插入到科目类别表中
        /// </summary>
        /// <param name="sqls"></param>
        public static void InitDM_KMLB(List<string> sqls)
        {
            // Same pattern as InitDM_XTKM, using the InsertDM_KMLB statement.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {

                ztDBHelper.BeginTransaction();
                foreach (string sql in sqls)
                {

                    Hashtable item = new Hashtable();
                    item.Add("sql", sql);
                    ztDBHelper.Insert("InsertDM_KMLB", item);
                }
                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 插入JZ_SJJC表
        /// </summary>
        public static void InsertJZ_SJJC(List<string> sqls)
        {
            // Same pattern as InitDM_XTKM, using the InsertJZ_SJJC statement.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();
                foreach (string sql in sqls)
                {

                    Hashtable item = new Hashtable();
                    item.Add("sql", sql);
                    ztDBHelper.Insert("InsertJZ_SJJC", item);
                }
                ztDBHelper.CommitTransaction();
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// 取得df(dbf)和字段列表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetDRDZXX()
        {
            // The table name "JZ_PZXX" is the statement parameter, so only that table's mappings
            // are returned.
            return ZtDBHelper.QueryForDataTable("getDRDZXX", "JZ_PZXX");
        }
        /// <summary>
        /// 保存对应关系
        /// </summary>
        /// <returns></returns>
        public static bool SaveDRDZXX(DataTable dt)
        {
            // Runs updateDRDZ once per row, with the same column-name-to-value copy as SaveQYKM,
            // in one transaction. It returns true only after the commit.
            IDBHelper ztDBHelper = ZtDBHelper;
            try
            {
                ztDBHelper.BeginTransaction();
                foreach (DataRowView drv in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        ht[dc.ColumnName] = drv[dc.ColumnName];
                    }


                    ztDBHelper.Update("updateDRDZ", ht);
                }
                ztDBHelper.CommitTransaction();
                return true;
            }
            catch
            {
                ztDBHelper.RollbackTransaction();
                throw;
            }
        }



        /// <summary>
        /// 取得空的凭证信息表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetEmptyPZXXN()
        {
            return ZtDBHelper.QueryForDataTable("getEmptyPZXXN", null);
        }

        /// <summary>
        /// 取得会计凭证与模块的对应关系
        /// </summary>
        public static IDictionary<string,string> GetDRDZ(string tname)
        {
           // Maps each TCOLUMN value to its FZBDS value for the given table name.
           return ZtDBHelper.QueryForDictionary<string, string>("getDRDZXX", tname, "TCOLUMN", "FZBDS");
        }


        /// <summary>
        /// 取得企业科目层级
        /// </summary>
        /// <returns></returns>
        public static DataTable GetQYKMCD()
        {
            // SaveBcPzxx reads the CD column of this table as the code length of each level.
            DataTable dt = ZtDBHelper.QueryForDataTable("getQYKMCD", null);
            return dt;
        }

        /// <summary>
        /// 取得企业科目表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetQYKM()
        {
            // Runs the same getQYKMCD statement as GetQYKMCD, so it returns the same table.
            DataTable dt = ZtDBHelper.QueryForDataTable("getQYKMCD", null);
            return dt;
        }


        /// <summary>
        /// 更新企业科目表
        /// </summary>
        public static void UpdateKMJC(Hashtable ht)
        {
             ZtDBHelper.Update("updateQYKMJC", ht);
        }
        /// <summary>
        /// Passes the caller's Hashtable to updateSJKMDME and runs outside any transaction.
        /// </summary>
        public static void UpdateSJKMDME(Hashtable ht)
        {
            ZtDBHelper.Update("updateSJKMDME", ht);
        }

        /// <summary>
        /// 刷新企业科目表的明细标示(根据当前余额发生情况)
        /// </summary>
        public static void UpdateQYKMMJBZ(Hashtable ht)
        {
           ZtDBHelper.Update("updateQYKMMJBZ2", ht);
        }


        /// <summary>
        ///  根据当前企业科目表的明细标识刷新余额表的明细标志
        /// </summary>
        public static void UpdateQYKMMJBZ1()
        {
            ZtDBHelper.Update("updateQYKMMJBZ1", null);
        }

        /// <summary>
        /// 刷新汇率表(根据定义企业科目表明细标志和余额方向填补未录入的数据)
        /// </summary>
        public static void UpdateQYKMQC( )
        {
            // The two updates run in the order shown, without a transaction, so a failure in the
            // second leaves the first applied.
            ZtDBHelper.Update("updateQYKMQC1", null);
            ZtDBHelper.Update("updateQYKMQC2", null);
        }


        /// <summary>
        ///  增加帐套信息
        /// </summary>
        /// <returns></returns>
        public static bool InsertZTXXEX(Hashtable ht)
        {
            // The return value says whether the year already had a ledger record. true means one
            // was found and nothing was inserted; false means a new record was just inserted.
            DataTable dt = ZtDBHelper.QueryForDataTable("getNDZtxx", ht["ND"]);

            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }

            ZtDBHelper.Insert("InsertZtxx", ht);

            return false;
        }

        /// <summary>
        ///  更新对方科目
        /// </summary>
        public static void UpdateDFKM(IDBHelper ztDBHelper, Hashtable ht)
        {
            // Uses the helper passed in rather than ZtDBHelper, so it runs on whatever transaction
            // the caller has begun on that helper.
            ztDBHelper.Update("updateDFKM", ht);
        }


        /// <summary>
        /// Sets KMXZ on the given row and returns the same row; null returns null. The tests run in
        /// order: only a credit opening amount gives D, only a debit opening amount gives J, then
        /// the closing amounts are tested the same way. If none of these decide, a code starting
        /// with "1" gives J and any other code gives D. Example: QCJF 0, QCDF 500 gives D; all four
        /// zero with code "2202" gives D.
        /// </summary>
        public static DataRow CumputeKMXZ(DataRow dr)
        {
            if (dr == null)
            {
                return null;
            }

            if (Convert.ToDecimal(dr["QCJF"]) == 0 && Convert.ToDecimal(dr["QCDF"]) != 0)
            {
                dr["KMXZ"] = "D";
            }
            else if (Convert.ToDecimal(dr["QCDF"]) == 0 && Convert.ToDecimal(dr["QCJF"]) != 0) {
                dr["KMXZ"] = "J";
            }else if (Convert.ToDecimal(dr["QMDF"]) == 0 && Convert.ToDecimal(dr["QMJF"]) != 0)
            {
                dr["KMXZ"] = "J";
            }
            else if (Convert.ToDecimal(dr["QMJF"]) == 0 && Convert.ToDecimal(dr["QMDF"]) != 0)
            {
                dr["KMXZ"] = "D";
            }
            else {
                if (dr["KM_DM"].ToString().StartsWith("1"))
                {
                    dr["KMXZ"] = "J";
                }
                else
                {
                    dr["KMXZ"] = "D";
                }
            }

            return dr;

        }


        /// <summary>
        /// 根据年度查询企业科目表是否存在信息
        /// </summary>
        /// <param name="nd"></param>
        /// <returns></returns>
        public static bool QykmSfdr(string nd) {

            // null gives false. Otherwise the value's text must parse as an int, and any count
            // above zero gives true; non-numeric text throws.
            object obj = ZtDBHelper.QueryForObject("getSFDRKMB", nd);
            if (obj != null)
            {
                if (int.Parse(obj.ToString())>0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// 根据年度查询凭证信息是否存在信息
        /// </summary>
        /// <param name="nd"></param>
        /// <returns></returns>
        public static bool PzxxSfdr(string nd)
        {

            // Same rule as QykmSfdr: null or a count of 0 gives false, and a positive count gives
            // true.
            object obj = ZtDBHelper.QueryForObject("getSFDRPZXX", nd);
            if (obj != null)
            {
                if (int.Parse(obj.ToString()) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// 根据年度查询科目余额表
        /// </summary>
        /// <param name="nd"></param>
        /// <returns></returns>
        public static bool KmyebSfdr(string nd)
        {

            // Same rule as QykmSfdr, using the getSFDRPKMYEB statement.
            object obj = ZtDBHelper.QueryForObject("getSFDRPKMYEB", nd);
            if (obj != null)
            {
                if (int.Parse(obj.ToString()) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// 取得当前年度企业科目数据
        /// </summary>
        /// <param name="nd">年度</param>
        /// <returns></returns>
        public static DataTable GetQykmData(string nd)
        {
            // The year string is passed directly as the statement parameter.
            return ZtDBHelper.QueryForDataTable("getQykmData", nd);
        }

        /// <summary>
        /// 取得科目余额凭证数量
        /// </summary>
        /// <param name="nd">年度</param>
        /// <returns></returns>
        public static DataTable GetImportDataCount(string nd)
        {
            // The year string is passed directly as the statement parameter.
            return ZtDBHelper.QueryForDataTable("getImportDataCount", nd);
        }

        public static void UpdateJC()
        {
            // UpdateKMJC runs only when getSFTYJC returns a value whose text is exactly "1"; null
            // or any other value leaves the table unchanged.
            object obj = ZtDBHelper.QueryForObject("getSFTYJC", null);
            if (obj!=null) {
                if (obj.ToString() == "1") {
                    ZtDBHelper.Update("UpdateKMJC", null);
                }
            }
        }
    }

    #endregion
}
