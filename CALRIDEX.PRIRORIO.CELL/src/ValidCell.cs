/*
 * Loads a report's formula rows, keeps per-row state objects (ReportRow) in the grid's row tags,
 * and turns the sheet into save data and back. After a sheet load resets the template snapshot and
 * the loaded flag, OpenReport reads the formulas once, inserts the added rows that the incoming
 * data needs, writes the values, recalculates unless calculation is manual, and records a text
 * baseline. BuildSaveData and GetCurrentReporSaveData compare against that baseline to report
 * changes. The add, delete and current-row paths all end in NotifyRowState, which tells the host
 * which row buttons apply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CALRIDEX.PRIRORIO.CELL.Entities;

namespace CALRIDEX.PRIRORIO.CELL
{
    /// <summary>
    /// 报表控件：在表格控件上加入报表模板、单元格数据、动态行和扩展函数
    /// </summary>
    /// <remarks>
    /// The cells of a report are described by its formula rows (FtbUsModalReportFormula, read
    /// from CellDB.DBHelper with "getReportFormulaByReportCode"): data path, hint, rule. A hint
    /// "FIXn" marks a dynamic row: rows can be added below it, and their cells are saved with
    /// the flags FIXn, ADDn and, for the last added row, ADDLASTn.
    /// </remarks>
    public class ValidCell : AxCELL50Lib.AxCell
    {
        /// <summary>
        /// The formula functions live in a part that itself uses this one, so they are found by
        /// name at run time.
        /// </summary>
        private const string ExtFunctionsType = "CALRIDEX.PRIVELIX.CellFunctions.CellAssicatFunc, CALRIDEX.PRIVELIX.CellFunctions";

        /// <summary>
        /// Cleared on every sheet load, so formulas are read once per loaded sheet rather than on
        /// every OpenReport.
        /// </summary>
        private bool formulasLoaded;
        private string reportName;
        /// <summary>
        /// Text form of the save data from the last non-extracted open. While it is null, every
        /// save counts as a change.
        /// </summary>
        private string baseline;
        /// <summary>
        /// Cell strings captured at sheet load, keyed by Key(row, col). When no formula rows
        /// describe the report, only cells that differ from this snapshot are saved.
        /// </summary>
        private Dictionary<long, string> templateValues = new Dictionary<long, string>();
        private ToolTip validTip;

        /// <summary>
        /// 行状态信息：随行一起插入、删除
        /// </summary>
        private class ReportRow
        {
            public bool Dynamic;
            public bool Added;
            /// <summary>
            /// An added row is given the same dictionary object as its dynamic row, so both save
            /// and validate the same columns.
            /// </summary>
            public Dictionary<int, FtbUsModalReportFormula> Formulas = new Dictionary<int, FtbUsModalReportFormula>();
        }

        /// <summary>
        /// 报表代码
        /// </summary>
        public string ReportCode { get; set; }

        /// <summary>
        /// 报表模板
        /// </summary>
        public FtbUsModalReport report { get; set; }

        /// <summary>
        /// OpenReport 时填入表格的单元格数据
        /// </summary>
        public FtclCellData[] cellDatas { get; set; }

        /// <summary>
        /// 输入时按单元格规则（CValid，正则表达式）校验
        /// </summary>
        public bool ValidEnable { get; set; }

        /// <summary>
        /// 校验不通过时在单元格旁提示 CValidError
        /// </summary>
        public bool ValidRuleEnable { get; set; }

        /// <summary>
        /// 手工计算：为 true 时 D/S 写入后不重算
        /// </summary>
        public bool CalcManaually { get; set; }

        /// <summary>
        /// Called with RowState of the current row, always on the UI thread.
        /// </summary>
        public NotifyEditButtonEnableHandler NotifyEditButtonEnable { get; set; }

        /// <summary>
        /// 报表名称（导出文件名），未设置时取模板名称
        /// </summary>
        public string ReportName
        {
            get
            {
                if (!string.IsNullOrEmpty(reportName))
                {
                    return reportName;
                }
                // Falls back to the template name, then to the report code.
                return report != null && !string.IsNullOrEmpty(report.CRepName) ? report.CRepName : ReportCode;
            }
            set { reportName = value; }
        }

        protected override void OnSheetLoaded()
        {
            formulasLoaded = false;
            // Only sheet 0 is captured, as in every other loop over rows and columns here.
            templateValues = new Dictionary<long, string>();
            for (int r = 0; r < GetRows(0); r++)
            {
                for (int c = 0; c < GetCols(0); c++)
                {
                    templateValues[Key(r, c)] = GetCellString(c, r, 0);
                }
            }
        }

        /// <summary>
        /// 打开报表：读入报表公式，插入数据需要的动态行，填入 cellDatas，自动计算时计算公式
        /// </summary>
        public void OpenReport(string repCode)
        {
            OpenReport(repCode, false);
        }

        /// <summary>
        /// 打开报表；extracted 为 true 表示数据来自提取：表格记为已修改，变化标志仍与上次打开时的数据比较
        /// </summary>
        public void OpenReport(string repCode, bool extracted)
        {
            if (repCode != ReportCode)
            {
                // Clears the baseline when the report code changes, so data is never compared with
                // another report's data. An extracted open of a new code therefore always reports
                // a change.
                baseline = null;
            }
            ReportCode = repCode;
            if (!formulasLoaded)
            {
                LoadFormulas(repCode);
            }
            if (cellDatas != null)
            {
                // Sorting by row lets added rows be inserted from the top down. For example, with
                // FIX row 4 and ADD data at rows 5 and 6, row 5 is inserted first, so FixRowOf(5)
                // later walks from added row 5 up to 4 and row 6 is inserted too. Processed in the
                // other order, FixRowOf(5) would meet an ordinary row and row 6 would be skipped.
                PlaceData(cellDatas.OrderBy(t => t.IRow).ThenBy(t => t.ICol).ToArray());
            }
            if (!CalcManaually)
            {
                CalculateAll();
            }
            if (extracted)
            {
                // The baseline is kept, so the extracted data is compared with the data of the
                // previous open.
                Changed = true;
            }
            else
            {
                // Taken after recalculation, so computed values do not count as user changes.
                baseline = SaveDataText(BuildSaveData());
                Changed = false;
            }
            NotifyRowState();
        }

        private void LoadFormulas(string repCode)
        {
            // Set before the checks, so a missing DBHelper or an empty result is not retried until
            // the next sheet load.
            formulasLoaded = true;
            if (CellDB.DBHelper == null)
            {
                return;
            }
            IList<FtbUsModalReportFormula> formulas = CellDB.DBHelper.QueryForList<FtbUsModalReportFormula>("getReportFormulaByReportCode", repCode);
            if (formulas == null)
            {
                return;
            }
            foreach (FtbUsModalReportFormula f in formulas)
            {
                // Formula rows that point outside sheet 0 are ignored.
                if (f.IRow < 0 || f.IRow >= GetRows(0) || f.ICol < 0 || f.ICol >= GetCols(0))
                {
                    continue;
                }
                ReportRow info = GetRowTag(f.IRow) as ReportRow;
                if (info == null)
                {
                    info = new ReportRow();
                    SetRowTag(f.IRow, info);
                }
                info.Formulas[f.ICol] = f;
                if (FixSuffix(f) != null)
                {
                    info.Dynamic = true;
                }
                // A formula already in the template wins; only empty cells get the stored formula.
                if (!string.IsNullOrEmpty(f.CFormula) && GetFormula(f.ICol, f.IRow, 0) == "")
                {
                    SetFormula(f.ICol, f.IRow, 0, f.CFormula);
                }
            }
        }

        private void PlaceData(FtclCellData[] datas)
        {
            foreach (FtclCellData d in datas)
            {
                // The first pass handles only cells flagged ADD or ADDLAST (case-insensitive). FIX
                // rows already exist in the template.
                if (d.CFlag == null || !d.CFlag.StartsWith("ADD", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                ReportRow here = GetRowTag(d.IRow) as ReportRow;
                // Several cells of one added row arrive together; the first one inserts the row
                // and the rest skip it.
                if (here != null && here.Added)
                {
                    continue;
                }
                // The block is looked up from the row above, because an added row always sits
                // directly below its dynamic row or below another added row.
                int fix = FixRowOf(d.IRow - 1);
                if (fix >= 0)
                {
                    InsertAddedRow(d.IRow, fix);
                }
            }
            foreach (FtclCellData d in datas)
            {
                // Values are written only after all rows exist, so the saved row numbers line up
                // again.
                SetCellValueText(d.ICol, d.IRow, d.CValue);
            }
        }

        /// <summary>
        /// The dynamic row whose block the given row belongs to, or -1.
        /// </summary>
        private int FixRowOf(int row)
        {
            while (row >= 0)
            {
                // Walks up through added rows. The first non-added row decides: it is returned if
                // dynamic, otherwise the result is -1; a row without a tag ends the search. With
                // FIX row 4 and added rows 5 and 6, FixRowOf(6) returns 4.
                ReportRow info = GetRowTag(row) as ReportRow;
                if (info == null)
                {
                    return -1;
                }
                if (!info.Added)
                {
                    return info.Dynamic ? row : -1;
                }
                row--;
            }
            return -1;
        }

        private void InsertAddedRow(int at, int fixRow)
        {
            // Callers pass a row that FixRowOf returned, so the tag is always a ReportRow.
            ReportRow fix = (ReportRow)GetRowTag(fixRow);
            InsertRowCopy(at, fixRow);
            ReportRow added = new ReportRow();
            added.Dynamic = true;
            added.Added = true;
            added.Formulas = fix.Formulas;
            SetRowTag(at, added);
        }

        private bool IsAdded(int row)
        {
            ReportRow info = GetRowTag(row) as ReportRow;
            return info != null && info.Added;
        }

        /// <summary>
        /// 增加一行：在指定行（-1 为当前行）下方插入一行动态行；不在动态行区域时不插入
        /// </summary>
        public void AddNewActiveRow(int startRow)
        {
            int row = startRow < 0 ? GetCurrentRow() : startRow;
            int fix = FixRowOf(row);
            if (fix < 0)
            {
                return;
            }
            // Works from the dynamic row or from any added row in its block; the new row goes
            // directly below.
            InsertAddedRow(row + 1, fix);
            MoveToCell(GetCurrentCol(), row + 1);
            NotifyRowState();
        }

        /// <summary>
        /// 删除当前行：只删除增加的动态行
        /// </summary>
        public void DeleteCurrentRow()
        {
            int row = GetCurrentRow();
            // Only added rows can be deleted. The dynamic row and ordinary rows stay.
            if (!IsAdded(row))
            {
                return;
            }
            DeleteRow(row, 0);
            NotifyRowState();
        }

        protected override void OnCurrentRowChanged()
        {
            NotifyRowState();
        }

        private void NotifyRowState()
        {
            // The host's buttons belong to the UI thread; reports may be opened on a worker.
            if (InvokeRequired)
            {
                // BeginInvoke does not wait, so the host is notified after the worker call
                // returns.
                BeginInvoke(new MethodInvoker(NotifyRowState));
                return;
            }
            if (NotifyEditButtonEnable != null)
            {
                NotifyEditButtonEnable(RowState(GetCurrentRow()));
            }
        }

        /// <summary>
        /// 0 dynamic row alone, 2 dynamic row with added rows, 1 added row, 3 last added row, -1 other.
        /// </summary>
        private int RowState(int row)
        {
            ReportRow info = GetRowTag(row) as ReportRow;
            if (info == null || !info.Dynamic)
            {
                // Example: with FIX row 4 and added rows 5 and 6, row 4 gives 2, row 5 gives 1 and
                // row 6 gives 3. Once rows 5 and 6 are deleted, row 4 gives 0.
                return -1;
            }
            if (!info.Added)
            {
                return IsAdded(row + 1) ? 2 : 0;
            }
            return IsAdded(row + 1) ? 1 : 3;
        }

        /// <summary>
        /// 提交正在编辑的单元格
        /// </summary>
        public void SaveEdit()
        {
            CommitEdit();
        }

        /// <summary>
        /// 取得要保存的单元格数据；isChange 表示与打开时的数据相比是否有变化
        /// </summary>
        public FtclCellData[] GetCurrentReporSaveData(out bool isChange)
        {
            FtclCellData[] datas = BuildSaveData();
            // Change is judged only by the text form, so equal text means unchanged.
            isChange = baseline == null || baseline != SaveDataText(datas);
            return datas;
        }

        private FtclCellData[] BuildSaveData()
        {
            List<FtclCellData> list = new List<FtclCellData>();
            bool described = false;
            // Save mode: if any row carries formula rows, only the cells described by formulas are
            // saved; otherwise the template-diff mode below is used.
            for (int r = 0; r < GetRows(0) && !described; r++)
            {
                ReportRow info = GetRowTag(r) as ReportRow;
                described = info != null && info.Formulas.Count > 0;
            }
            for (int r = 0; r < GetRows(0); r++)
            {
                if (described)
                {
                    ReportRow info = GetRowTag(r) as ReportRow;
                    if (info == null)
                    {
                        continue;
                    }
                    // Rows ascend and columns are sorted, so the same sheet always yields the same
                    // SaveDataText.
                    foreach (KeyValuePair<int, FtbUsModalReportFormula> kv in info.Formulas.OrderBy(t => t.Key))
                    {
                        FtbUsModalReportFormula f = kv.Value;
                        FtclCellData d = NewData(r, kv.Key);
                        d.Velocity = f.Velocity;
                        d.CValid = f.CValid;
                        d.CHint = f.CHint;
                        // BSave "N" cells are still returned, but marked with BudOrder "SKIP".
                        d.BudOrder = f.BSave == "N" ? "SKIP" : null;
                        string suffix = FixSuffix(f);
                        if (suffix != null)
                        {
                            // With CHint "FIX2", the dynamic row's cells get FIX2, an added row
                            // followed by another added row gets ADD2, and the block's last added
                            // row gets ADDLAST2. PlaceData reads these ADD flags back.
                            d.CFlag = (!info.Added ? "FIX" : IsAdded(r + 1) ? "ADD" : "ADDLAST") + suffix;
                        }
                        list.Add(d);
                    }
                }
                else
                {
                    for (int c = 0; c < GetCols(0); c++)
                    {
                        string template;
                        templateValues.TryGetValue(Key(r, c), out template);
                        // Cells with data type 0 are left out. A cell without a snapshot entry,
                        // such as one in a row inserted later, is compared with null.
                        if (GetCellDataType(c, r, 0) != 0 && GetCellString(c, r, 0) != template)
                        {
                            list.Add(NewData(r, c));
                        }
                    }
                }
            }
            return list.ToArray();
        }

        private FtclCellData NewData(int row, int col)
        {
            FtclCellData d = new FtclCellData();
            d.CRepCode = ReportCode;
            d.IRow = row;
            d.ICol = col;
            d.CValue = GetCellString2(col, row, 0);
            return d;
        }

        private static string SaveDataText(FtclCellData[] datas)
        {
            StringBuilder sb = new StringBuilder();
            foreach (FtclCellData d in datas)
            {
                // Only row, column, flag and value enter the comparison; the other fields, such as
                // CHint or BudOrder, do not.
                sb.Append(d.IRow).Append(',').Append(d.ICol).Append(',').Append(d.CFlag).Append('=').Append(d.CValue).Append('\n');
            }
            return sb.ToString();
        }

        private static string FixSuffix(FtbUsModalReportFormula f)
        {
            if (f.CHint != null && f.CHint.StartsWith("FIX", StringComparison.OrdinalIgnoreCase))
            {
                // Case-insensitive: "FIX12" and "fix12" both give "12".
                return f.CHint.Substring(3);
            }
            return null;
        }

        private static long Key(int row, int col)
        {
            // Row goes in the high 32 bits and column in the low 32. The uint cast stops a column
            // from sign-extending over the row; row 2, column 3 gives 0x0000000200000003.
            return ((long)row << 32) | (uint)col;
        }

        /// <summary>
        /// 初始化下拉单元格：name 为模板中的列表名，选中以 value 开头的项并触发下拉选择事件
        /// </summary>
        public void InitDropCell(int col, int row, string name, string value)
        {
            // The template list is bound only if one by that name exists; otherwise the cell's
            // current items are used.
            if (CurrentSheet.Lists.ContainsKey(name))
            {
                SetDroplistCell(col, row, 0, name, 0);
            }
            string[] items = GetDropListItems(col, row);
            // An exact match is preferred; otherwise the first item starting with value is taken,
            // so value "01" picks "01 A".
            string pick = items.FirstOrDefault(t => t == value) ?? items.FirstOrDefault(t => t.StartsWith(value));
            if (pick == null)
            {
                return;
            }
            SetCellString(col, row, 0, pick);
            // Raised after the text is set, so listeners see the same state as after a user's
            // choice.
            RaiseDropCellSelected(col, row);
        }

        /// <summary>
        /// 注册扩展函数：公式函数类的每个 object F(params object[]) 方法
        /// </summary>
        public void LoadIEDPExtFunctions()
        {
            // Passing false means an unavailable type returns null instead of throwing, and
            // nothing is registered.
            Type t = Type.GetType(ExtFunctionsType, false);
            if (t == null)
            {
                return;
            }
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                ParameterInfo[] ps = m.GetParameters();
                // Only public static methods returning object and taking a single object[] are
                // used.
                if (m.ReturnType != typeof(object) || ps.Length != 1 || ps[0].ParameterType != typeof(object[]))
                {
                    continue;
                }
                // Each is declared as returning Double, with one String parameter "opnd", under
                // the method's own name.
                IEDPExtFunction fn = new IEDPExtFunction(m.Name, "Double", m.Name);
                fn.AddParameter("opnd", "String", true);
                AddExtFunction(fn.ToString(), (Func<object[], object>)Delegate.CreateDelegate(typeof(Func<object[], object>), m));
            }
        }

        /// <summary>
        /// 写入数值，自动计算时重算公式
        /// </summary>
        public void D(int col, int row, int sheet, double val)
        {
            SetCellDouble(col, row, sheet, val);
            if (!CalcManaually)
            {
                // Every single write triggers a full recalculation unless CalcManaually is set.
                CalculateAll();
            }
        }

        /// <summary>
        /// 写入文本（数值单元格按数值），自动计算时重算公式
        /// </summary>
        public void S(int col, int row, int sheet, string val)
        {
            SetCellValueText(col, row, val);
            if (!CalcManaually)
            {
                CalculateAll();
            }
        }

        public string GetCellString2(int col, int row, int sheet)
        {
            return GetCellString(col, row, sheet);
        }

        /// <summary>
        /// 数值；文本单元格按数字解析，不是数字时为 0
        /// </summary>
        public double GetCellDouble2(int col, int row, int sheet)
        {
            // Type 2 is read directly as a number; all other types are parsed from their text.
            if (GetCellDataType(col, row, sheet) == 2)
            {
                return GetCellDouble(col, row, sheet);
            }
            double d;
            string s = GetCellString(col, row, sheet);
            // Parsing uses the invariant culture with thousands separators, so "1,234.5" gives
            // 1234.5.
            if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
            {
                return d;
            }
            return 0;
        }

        protected override void Dispose(bool disposing)
        {
            // The tooltip is created lazily in ValidateInput, so it may still be null here.
            if (disposing && validTip != null)
            {
                validTip.Dispose();
                validTip = null;
            }
            base.Dispose(disposing);
        }

        protected override bool ValidateInput(int col, int row, string text)
        {
            ReportRow info = GetRowTag(row) as ReportRow;
            FtbUsModalReportFormula f;
            // Input passes when validation is off or the cell has no rule.
            if (!ValidEnable || info == null || !info.Formulas.TryGetValue(col, out f) || string.IsNullOrEmpty(f.CValid))
            {
                return true;
            }
            bool ok;
            try
            {
                // The rule is grouped and anchored, so it must match the whole text. The rule
                // "\d+|x" becomes ^(?:\d+|x)$, and "12a" fails instead of matching on its prefix.
                ok = Regex.IsMatch(text, "^(?:" + f.CValid + ")$");
            }
            catch (ArgumentException)
            {
                // A rule that is not a valid pattern accepts the input.
                ok = true;
            }
            if (!ok && ValidRuleEnable && IsHandleCreated && !string.IsNullOrEmpty(f.CValidError))
            {
                if (validTip == null)
                {
                    validTip = new ToolTip();
                }
                // The error message is shown at the control's corner for 3000 ms.
                validTip.Show(f.CValidError, this, 0, 0, 3000);
            }
            return ok;
        }
    }
}
