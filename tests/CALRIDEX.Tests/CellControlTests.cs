/*
 * Exercises the report control's toolbar over a three-row template: Open builds a CellControl on a
 * FormulaDb, loads the template and saved cells when OnOpenForm fires, then calls InitForm. The
 * formulas make row 1 the dynamic row, its item cell carrying the FIX1 flag, and row 2 the total.
 * The tests check how adding and deleting rows changes the save data and the change flag, and
 * which buttons a form's settings show and what events they raise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CALRIDEX.PRIRORIO.CELL;
using CALRIDEX.PRIRORIO.CELL.Controls;
using CALRIDEX.PRIRORIO.CELL.Entities;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using Xunit;

namespace CALRIDEX.Tests
{
    /// <summary>
    /// The report control's toolbar rules as HuaBiaoView drives it: InitForm with a form definition,
    /// the template and saved cells loaded in OnOpenForm, then the toolbar (the forms' open, save
    /// and recalculation are in FormTests). Needs a display (Xvfb).
    /// </summary>
    public class CellControlTests
    {
        // Row 0 labels, row 1 a dynamic row (name, amount), row 2 the total.
        private const string Template =
            "<cellsheet name='Detail' cols='3' rows='3'>" +
            "<c c='0' r='0' t='s' v='Item' in='0'/><c c='1' r='0' t='s' v='Amount' in='0'/>" +
            "<c c='1' r='1' t='n'/><c c='0' r='2' t='s' v='Total' in='0'/><c c='1' r='2' t='n'/>" +
            "</cellsheet>";

        /// <summary>
        /// Every formula belongs to report R1, the code OpenReport is given and FormulaDb filters
        /// on.
        /// </summary>
        private static FtbUsModalReportFormula Formula(int row, int col, string velocity, string hint)
        {
            return new FtbUsModalReportFormula { CRepCode = "R1", IRow = row, ICol = col, Velocity = velocity, CHint = hint };
        }

        /// <summary>
        /// Row 1 binds the item and amount, FIX1 marking its saved rows as fixed; row 2 binds the
        /// total.
        /// </summary>
        private static readonly FtbUsModalReportFormula[] Formulas =
        {
            Formula(1, 0, "$MX.ITEM.XM", "FIX1"), Formula(1, 1, "$MX.ITEM.JE", null), Formula(2, 1, "$MX.HJ", null)
        };

        /// <summary>
        /// A test passes its own form to set the flags; without one, a default R1 form allows
        /// adding rows and has a save service id. The handler is attached before InitForm, which is
        /// expected to raise OnOpenForm.
        /// </summary>
        private static CellControl Open(FtclCellData[] saved, DeclarationForm form = null)
        {
            CellControl control = new CellControl(new FormulaDb(Formulas));
            control.OnOpenForm += (s, e) =>
            {
                // The template is loaded before the saved cells and OpenReport, so saved rows are
                // laid on the template's layout.
                e.cell.ReadFromBuffer(Encoding.UTF8.GetBytes(Template));
                e.cell.report = new FtbUsModalReport { CRepCode = "R1", CRepName = "Detail" };
                e.cell.cellDatas = saved;
                e.cell.OpenReport("R1");
            };
            if (form == null)
            {
                form = DeclarationService.CreateDeclarationFormInstance("R1");
                form.CanAddRow = true;
                form.SaveServicesId = "SAVE_01";
            }
            control.InitForm(form);
            return control;
        }

        private static FtclCellData Data(int row, int col, string value, string flag = null)
        {
            return new FtclCellData { CRepCode = "R1", IRow = row, ICol = col, CValue = value, CFlag = flag };
        }

        private static ToolStripItem Button(CellControl control, string name)
        {
            // Buttons are found by name on the control's one ToolStrip; Single throws if there is
            // none or more than one.
            return control.Controls.OfType<ToolStrip>().Single().Items[name];
        }

        [Fact]
        public void AddedAndDeletedRowsFollowTheChangeFlag()
        {
            // One saved dynamic row: the item flagged FIX1 and its amount.
            CellControl control = Open(new[] { Data(1, 0, "Cash", "FIX1"), Data(1, 1, "10") });
            ValidCell cell = control.GetCell().cell;
            // On the fixed row adding is allowed but deleting is not.
            cell.MoveToCell(1, 1);
            Assert.True(Button(control, "btnAdd").Enabled);
            Assert.False(Button(control, "btnDel").Enabled);

            Button(control, "btnAdd").PerformClick();
            Assert.True(cell.Changed);
            // The new row goes in after row 1, moving the total from row 2 to row 3.
            Assert.Equal(2, cell.GetCurrentRow());
            Assert.True(Button(control, "btnDel").Enabled);
            Assert.True(cell.InputCell(0, 2, "Bank"));
            Assert.True(cell.InputCell(1, 2, "5"));
            // The amount cell is numeric ('n' in the template), so text is refused.
            Assert.False(cell.InputCell(1, 2, "five"));
            bool isChange;
            FtclCellData[] save = cell.GetCurrentReporSaveData(out isChange);
            Assert.True(isChange);
            // The fixed row keeps FIX1, the added item is flagged ADDLAST1, and the total, now at
            // row 3, is saved empty.
            Assert.Equal(new[] { "1,0,FIX1=Cash", "1,1,=10", "2,0,ADDLAST1=Bank", "2,1,=5", "3,1,=" },
                save.Select(d => d.IRow + "," + d.ICol + "," + d.CFlag + "=" + d.CValue));

            // Saved with its added row, the form opens again with that row in place.
            ValidCell reopened = Open(save).GetCell().cell;
            // Four rows on reopening: labels, fixed row, added row and total.
            Assert.Equal(4, reopened.GetRows(0));
            Assert.Equal("Bank", reopened.GetCellString(0, 2, 0));
            Assert.Equal("Total", reopened.GetCellString(0, 3, 0));

            // Deleting the added row gives back the data as opened; the fixed row stays.
            Button(control, "btnDel").PerformClick();
            cell.GetCurrentReporSaveData(out isChange);
            Assert.False(isChange);
            // Back on the fixed row, delete is refused, so three rows remain.
            cell.MoveToCell(0, 1);
            Button(control, "btnDel").PerformClick();
            Assert.Equal(3, cell.GetRows(0));
        }

        [Fact]
        public void ButtonsAreShownByTheFormFlagsAndRaiseTheirEventsWithTheGrid()
        {
            // A form with no report code, its flags set by hand.
            DeclarationForm bare = DeclarationService.CreateDeclarationFormInstance(null);
            bare.BbzlDm = "100005";
            bare.ShowBtnTq = "n";
            bare.ShowBtnCp = "Y";
            bare.Title = "Cash flow";
            CellControl control = Open(null, bare);
            // Only the copy button shows, as ShowBtnCp is "Y"; the other buttons are hidden.
            Assert.Equal(new[] { false, false, false, false, true, false },
                new[] { "btnAdd", "btnDel", "btnSave", "btnTiQu", "btnCp", "btnShuXin" }.Select(n => Button(control, n).Available));
            Assert.Equal("Cash flow", control.Text);

            // The default form shows every button except copy.
            CellControl full = Open(null);
            Assert.Equal(new[] { true, true, true, true, false, true },
                new[] { "btnAdd", "btnDel", "btnSave", "btnTiQu", "btnCp", "btnShuXin" }.Select(n => Button(full, n).Available));

            var raised = new List<string>();
            // Each handler records whether the event carries the control's own grid.
            full.OnBaoCunShuJu += (s, e) => raised.Add("save:" + (e.cell == full.GetCell().cell));
            full.OnTiQuShuJu += (s, e) => raised.Add("extract:" + (e.cell == full.GetCell().cell));
            Button(full, "btnSave").PerformClick();
            Button(full, "btnTiQu").PerformClick();
            Assert.Equal(new[] { "save:True", "extract:True" }, raised);

            // Read-only mode hides the save button.
            full.SetReadOnly();
            Assert.False(Button(full, "btnSave").Available);
        }

        /// <summary>
        /// Answers the report's formula rows, as app.db does for "getReportFormulaByReportCode".
        /// </summary>
        private class FormulaDb : IDBHelper
        {
            private readonly FtbUsModalReportFormula[] formulas;

            public FormulaDb(FtbUsModalReportFormula[] formulas)
            {
                this.formulas = formulas;
            }

            /// <summary>
            /// Only this statement is expected; any other name fails the test.
            /// </summary>
            public IList<T> QueryForList<T>(string statementName, object parameterObject)
            {
                Assert.Equal("getReportFormulaByReportCode", statementName);
                // The formulas are filtered by the report code passed as the parameter.
                return formulas.Where(f => f.CRepCode == (string)parameterObject).Cast<T>().ToList();
            }

            /// <summary>
            /// Every other member throws, so a call the control was not expected to make shows up
            /// as a failure.
            /// </summary>
            public void BeginTransaction() { throw new NotSupportedException(); }
            public void CommitTransaction() { throw new NotSupportedException(); }
            public void RollbackTransaction() { throw new NotSupportedException(); }
            public object Insert(string s, object p) { throw new NotSupportedException(); }
            public int Update(string s, object p) { throw new NotSupportedException(); }
            public int Delete(string s, object p) { throw new NotSupportedException(); }
            public object QueryForObject(string s, object p) { throw new NotSupportedException(); }
            public T QueryForObject<T>(string s, object p) { throw new NotSupportedException(); }
            public IList QueryForList(string s, object p) { throw new NotSupportedException(); }
            public IDictionary QueryForDictionary(string s, object p, string k) { throw new NotSupportedException(); }
            public IDictionary<K, V> QueryForDictionary<K, V>(string s, object p, string k) { throw new NotSupportedException(); }
            public IDictionary QueryForDictionary(string s, object p, string k, string v) { throw new NotSupportedException(); }
            public IDictionary<K, V> QueryForDictionary<K, V>(string s, object p, string k, string v) { throw new NotSupportedException(); }
            public DataTable QueryForDataTable(string s, object p = null) { throw new NotSupportedException(); }
            public DataSet QueryForDataSet(string s, object p) { throw new NotSupportedException(); }
            public void ExecuteSQL(string sql) { throw new NotSupportedException(); }
        }
    }
}
