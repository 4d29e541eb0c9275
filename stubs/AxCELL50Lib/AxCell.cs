// Stand-in for the spreadsheet ActiveX control's WinForms wrapper (AxCELL50Lib). A plain
// WinForms control that holds one sheet (sheet index 0) of cells, draws it as a grid, edits
// cells in place, runs extension functions named in formulas, exports through NPOI and prints
// through a PrintDocument. Coordinates are (col, row, sheet), all zero-based.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AxCELL50Lib
{
    public partial class AxCell : ScrollableControl, ISupportInitialize
    {
        private Sheet sheet = new Sheet(0, 0);
        private readonly Dictionary<string, Func<object[], object>> extFunctions =
            new Dictionary<string, Func<object[], object>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, Color> palette = new Dictionary<int, Color>();
        private readonly List<KeyValuePair<int, string>> popItems = new List<KeyValuePair<int, string>>();
        private int curCol;
        private int curRow;
        private bool whiteCells;
        private Control editor;
        private int editCol = -1;
        private int editRow = -1;

        public event _DCell2000Events_MouseLClickEventHandler MouseLClick;
        public event _DCell2000Events_MouseRClickEventHandler MouseRClick;
        public event _DCell2000Events_MenuStartEventHandler MenuStart;
        public event _DCell2000Events_MenuCommandEventHandler MenuCommand;
        public event _DCell2000Events_DropCellSelectedEventHandler DropCellSelected;
        /// <summary>Ctrl+S pressed in the grid.</summary>
        public event EventHandler CtrlSClick;

        public AxCell()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
                | ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            AutoScroll = true;
        }

        #region host and licence

        /// <summary>Kept for the designer code; the stand-in has no persisted control state.</summary>
        [Browsable(false)]
        public AxHost.State OcxState { get; set; }

        public bool AllowDispFormuBar { get; set; }

        /// <summary>Set when a cell is edited in the grid; hosts read and clear it.</summary>
        public bool Changed { get; set; }

        /// <summary>When true no cell can be typed into.</summary>
        public bool WorkbookReadonly { get; set; }

        /// <summary>
        /// Empty in this stub, unlike AxHost, whose BeginInit and EndInit bracket designer
        /// initialisation so that the ActiveX control is set up only when EndInit runs; here the
        /// grid is usable straight from the constructor.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// Registration of the control's licence. There is no licence server behind the
        /// stand-in, so every registration is refused (0); the control still works unlicensed.
        /// </summary>
        public int Login(string userName, string serialNumber, string licenseKey)
        {
            return 0;
        }

        public void LocalizeControl(int lcid)
        {
        }

        #endregion

        #region sheet, cells

        /// <summary>The sheet itself, for code that extends the control.</summary>
        protected Sheet CurrentSheet
        {
            get { return sheet; }
        }

        /// <summary>
        /// Loads a template in the control's own format from a buffer; the old sheet is dropped.
        /// </summary>
        public int ReadFromBuffer(byte[] buffer)
        {
            sheet = Sheet.Read(buffer);
            curCol = 0;
            curRow = 0;
            OnSheetLoaded();
            RefreshGrid();
            return 1;
        }

        /// <summary>Writes the sheet in the control's own format.</summary>
        public int SaveFile(string fileName, int fileType)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                sheet.Write(fs);
            }
            return 1;
        }

        /// <summary>Loads a file written by SaveFile; the password is not used by this format.</summary>
        public int OpenFile(string fileName, string password)
        {
            return ReadFromBuffer(File.ReadAllBytes(fileName));
        }

        protected virtual void OnSheetLoaded()
        {
        }

        /// <summary>
        /// The sheetIndex argument is ignored here and in GetRows, because this stub keeps a single
        /// sheet, so any index gives the size of that one sheet; the ActiveX control holds a
        /// workbook of several sheets and counts the columns or rows of the sheet named.
        /// </summary>
        public int GetCols(int sheetIndex)
        {
            return sheet.ColCount;
        }

        public int GetRows(int sheetIndex)
        {
            return sheet.Rows.Count;
        }

        /// <summary>
        /// Always 0 in this stub, which has one sheet; the ActiveX control returns the index of
        /// whichever sheet is active.
        /// </summary>
        public int GetCurSheet()
        {
            return 0;
        }

        public int GetCurrentCol()
        {
            return curCol;
        }

        public int GetCurrentRow()
        {
            return curRow;
        }

        /// <summary>Moves the current cell; the current row's change is reported.</summary>
        public void MoveToCell(int col, int row)
        {
            if (sheet.Cell(col, row) == null)
            {
                return;
            }
            bool rowChanged = row != curRow;
            curCol = col;
            curRow = row;
            if (rowChanged)
            {
                OnCurrentRowChanged();
            }
            RefreshGrid();
        }

        protected virtual void OnCurrentRowChanged()
        {
        }

        public void SetCellString(int col, int row, int sheetIndex, string value)
        {
            SheetCell c = sheet.Cell(col, row);
            if (c == null)
            {
                return;
            }
            c.Text = value;
            c.Number = null;
            RefreshGrid();
        }

        public void SetCellDouble(int col, int row, int sheetIndex, double value)
        {
            SheetCell c = sheet.Cell(col, row);
            if (c == null)
            {
                return;
            }
            c.Number = value;
            c.Text = null;
            RefreshGrid();
        }

        /// <summary>
        /// Places a value given as text: a number in a numeric cell, text otherwise.
        /// </summary>
        public void SetCellValueText(int col, int row, string value)
        {
            SheetCell c = sheet.Cell(col, row);
            if (c == null)
            {
                return;
            }
            double d;
            if (c.NumberCell && !string.IsNullOrEmpty(value)
                && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                SetCellDouble(col, row, 0, d);
            }
            else
            {
                SetCellString(col, row, 0, value);
            }
        }

        /// <summary>The cell's text; a number comes back in invariant form; "" outside the sheet.</summary>
        public string GetCellString(int col, int row, int sheetIndex)
        {
            SheetCell c = sheet.Cell(col, row);
            return c == null ? "" : c.ValueText;
        }

        public double GetCellDouble(int col, int row, int sheetIndex)
        {
            SheetCell c = sheet.Cell(col, row);
            return c != null && c.Number.HasValue ? c.Number.Value : 0;
        }

        /// <summary>0 empty, 1 text, 2 number.</summary>
        public int GetCellDataType(int col, int row, int sheetIndex)
        {
            SheetCell c = sheet.Cell(col, row);
            return c == null ? 0 : c.DataType;
        }

        public string GetCellNote(int col, int row, int sheetIndex)
        {
            SheetCell c = sheet.Cell(col, row);
            return c == null || c.Note == null ? "" : c.Note;
        }

        public string GetFormula(int col, int row, int sheetIndex)
        {
            SheetCell c = sheet.Cell(col, row);
            return c == null || c.Formula == null ? "" : c.Formula;
        }

        public void SetFormula(int col, int row, int sheetIndex, string formula)
        {
            SheetCell c = sheet.Cell(col, row);
            if (c != null)
            {
                c.Formula = string.IsNullOrEmpty(formula) ? null : formula;
            }
        }

        /// <summary>0 locks the cell against typing; any other value allows it.</summary>
        public void SetCellInput(int col, int row, int sheetIndex, int input)
        {
            SheetCell c = sheet.Cell(col, row);
            if (c != null)
            {
                c.Input = input;
            }
        }

        /// <summary>
        /// Makes a drop-down cell. The list is either items separated by '|' or line breaks, or
        /// the name of a list kept in the template.
        /// </summary>
        public void SetDroplistCell(int col, int row, int sheetIndex, string list, int option)
        {
            SheetCell c = sheet.Cell(col, row);
            if (c == null)
            {
                return;
            }
            string items;
            if (list != null && sheet.Lists.TryGetValue(list, out items))
            {
                list = items;
            }
            c.DropList = list == null ? null : string.Join("|", SplitList(list));
        }

        public string[] GetDropListItems(int col, int row)
        {
            SheetCell c = sheet.Cell(col, row);
            return c == null || c.DropList == null ? new string[0] : SplitList(c.DropList);
        }

        private static string[] SplitList(string list)
        {
            return list.Split(new[] { '|', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        protected void RaiseDropCellSelected(int col, int row)
        {
            if (DropCellSelected != null)
            {
                DropCellSelected(this, new _DCell2000Events_DropCellSelectedEvent(col, row));
            }
        }

        /// <summary>Row height in pixels (mode 1: one row).</summary>
        public void SetRowHeight(int mode, int height, int row, int sheetIndex)
        {
            if (row >= 0 && row < sheet.Rows.Count)
            {
                sheet.Rows[row].Height = height;
                RefreshGrid();
            }
        }

        public int GetRowHeight(int mode, int row, int sheetIndex)
        {
            return row >= 0 && row < sheet.Rows.Count ? sheet.Rows[row].Height : 0;
        }

        /// <summary>
        /// Inserts an empty row before the given one with the layout, formulas and notes of
        /// templateRow (counted before the insertion).
        /// </summary>
        public void InsertRowCopy(int row, int templateRow)
        {
            if (row < 0 || row > sheet.Rows.Count)
            {
                return;
            }
            SheetRow src = templateRow >= 0 && templateRow < sheet.Rows.Count ? sheet.Rows[templateRow] : null;
            SheetRow nr = sheet.NewRow();
            if (src != null)
            {
                nr.Height = src.Height;
                for (int i = 0; i < nr.Cells.Count; i++)
                {
                    nr.Cells[i] = src.Cells[i].CopyLayout();
                }
            }
            sheet.Rows.Insert(row, nr);
            if (row <= curRow && curRow + 1 < sheet.Rows.Count)
            {
                curRow++;
            }
            RefreshGrid();
        }

        public void DeleteRow(int row, int sheetIndex)
        {
            if (row < 0 || row >= sheet.Rows.Count)
            {
                return;
            }
            sheet.Rows.RemoveAt(row);
            if (curRow >= sheet.Rows.Count)
            {
                curRow = Math.Max(0, sheet.Rows.Count - 1);
            }
            RefreshGrid();
        }

        public object GetRowTag(int row)
        {
            return row >= 0 && row < sheet.Rows.Count ? sheet.Rows[row].Tag : null;
        }

        public void SetRowTag(int row, object tag)
        {
            if (row >= 0 && row < sheet.Rows.Count)
            {
                sheet.Rows[row].Tag = tag;
            }
        }

        #endregion

        #region style

        /// <summary>Sets palette entry idx to a colour given as a BGR number, e.g. "255" for red.</summary>
        public void SetColorExpr(int idx, string colour)
        {
            int bgr;
            if (int.TryParse(colour, NumberStyles.Integer, CultureInfo.InvariantCulture, out bgr))
            {
                palette[idx] = Color.FromArgb(bgr & 0xFF, (bgr >> 8) & 0xFF, (bgr >> 16) & 0xFF);
            }
        }

        public void SetCellTextColorExpr(int col, int row, int sheetIndex, int idx)
        {
            SheetCell c = sheet.Cell(col, row);
            if (c != null)
            {
                c.TextColor = idx;
                RefreshGrid();
            }
        }

        /// <summary>Font style bits: 2 bold, 4 italic, 8 underline.</summary>
        public void SetCellFontStyle(int col, int row, int sheetIndex, int style)
        {
            SheetCell c = sheet.Cell(col, row);
            if (c != null)
            {
                c.FontStyle = style;
                RefreshGrid();
            }
        }

        /// <summary>White-cell mode: locked cells are drawn without their grey shade (for printing).</summary>
        public void SetCellWhite(bool white)
        {
            whiteCells = white;
            RefreshGrid();
        }

        #endregion

        #region formulas

        private static readonly Regex CallRegex = new Regex(@"^\s*=?\s*([A-Za-z_][A-Za-z0-9_]*)\s*\((.*)\)\s*$", RegexOptions.Singleline);
        private static readonly Regex ArgRegex = new Regex(@"\G\s*(?:""((?:[^""]|"""")*)""|([-+]?\d+(?:\.\d+)?))\s*(,|$)", RegexOptions.Singleline);

        /// <summary>
        /// Registers an extension function from its declaration text, whose name is the word
        /// before the first '(' (e.g. "Double SUM(Double a)").
        /// </summary>
        public void AddExtFunction(string declaration, Func<object[], object> call)
        {
            string head = declaration.Substring(0, declaration.IndexOf('(')).TrimEnd();
            string name = head.Substring(head.LastIndexOfAny(new[] { ' ', '\t', '\n', '"' }) + 1);
            extFunctions[name] = call;
        }

        /// <summary>
        /// Recalculates every formula that calls a registered extension function with literal
        /// arguments (quoted text or numbers); any other formula text is kept and its cell left
        /// as it is.
        /// </summary>
        public void CalculateAll()
        {
            // Unlike the control's own formula engine, which evaluates cell references, operators
            // and built-in functions, this stub computes only a formula that is one call to a
            // function registered through AddExtFunction, with quoted-text or numeric literal
            // arguments. For example, =TOTAL("A01", 2) runs the registered TOTAL delegate with the
            // arguments "A01" and 2.0, and a numeric result is stored as the cell's number. A
            // formula such as =A1+B1 is skipped, and its cell keeps whatever value it had.
            for (int r = 0; r < sheet.Rows.Count; r++)
            {
                for (int col = 0; col < sheet.ColCount; col++)
                {
                    SheetCell c = sheet.Rows[r].Cells[col];
                    if (string.IsNullOrEmpty(c.Formula))
                    {
                        continue;
                    }
                    object[] args;
                    Func<object[], object> fn;
                    if (!ParseCall(c.Formula, out fn, out args))
                    {
                        continue;
                    }
                    object v = fn(args);
                    if (v is double || v is decimal || v is int || v is long || v is float || v is short)
                    {
                        c.Number = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                        c.Text = null;
                    }
                    else
                    {
                        c.Number = null;
                        c.Text = v == null ? "" : v.ToString();
                    }
                }
            }
            RefreshGrid();
        }

        private bool ParseCall(string formula, out Func<object[], object> fn, out object[] args)
        {
            fn = null;
            args = null;
            Match m = CallRegex.Match(formula);
            if (!m.Success || !extFunctions.TryGetValue(m.Groups[1].Value, out fn))
            {
                return false;
            }
            List<object> list = new List<object>();
            string text = m.Groups[2].Value;
            if (text.Trim().Length > 0)
            {
                int pos = 0;
                while (pos < text.Length)
                {
                    Match a = ArgRegex.Match(text, pos);
                    if (!a.Success || a.Length == 0)
                    {
                        return false;
                    }
                    if (a.Groups[1].Success)
                    {
                        list.Add(a.Groups[1].Value.Replace("\"\"", "\""));
                    }
                    else
                    {
                        list.Add(double.Parse(a.Groups[2].Value, CultureInfo.InvariantCulture));
                    }
                    pos = a.Index + a.Length;
                    if (a.Groups[3].Value.Length == 0)
                    {
                        break;
                    }
                }
                if (pos < text.Length)
                {
                    return false;
                }
            }
            args = list.ToArray();
            return true;
        }

        #endregion

        #region pop-up menu

        /// <summary>Adds an item to the pop-up menu being built in a MenuStart handler.</summary>
        public void AddPopMenu(int id, string text, int flags)
        {
            popItems.Add(new KeyValuePair<int, string>(id, text));
        }

        /// <summary>
        /// Runs the right-click sequence for a cell: MouseRClick, MenuStart, then the menu built
        /// from AddPopMenu; returns the items offered.
        /// </summary>
        private List<KeyValuePair<int, string>> RightClickCell(int col, int row)
        {
            MoveToCell(col, row);
            if (MouseRClick != null)
            {
                MouseRClick(this, new _DCell2000Events_MouseRClickEvent(col, row));
            }
            popItems.Clear();
            if (MenuStart != null)
            {
                MenuStart(this, new _DCell2000Events_MenuStartEvent(1));
            }
            return new List<KeyValuePair<int, string>>(popItems);
        }

        /// <summary>Chooses a pop-up menu item.</summary>
        private void ChooseMenuItem(int id)
        {
            if (MenuCommand != null)
            {
                MenuCommand(this, new _DCell2000Events_MenuCommandEvent(id));
            }
        }

        /// <summary>Runs the left-click sequence for a cell.</summary>
        private void LeftClickCell(int col, int row)
        {
            MoveToCell(col, row);
            if (MouseLClick != null)
            {
                MouseLClick(this, new _DCell2000Events_MouseLClickEvent(col, row));
            }
        }

        #endregion

        #region editing

        /// <summary>May refuse typed input for a cell.</summary>
        protected virtual bool ValidateInput(int col, int row, string text)
        {
            return true;
        }

        private bool CanEdit(int col, int row)
        {
            SheetCell c = sheet.Cell(col, row);
            return c != null && !WorkbookReadonly && c.Input != 0 && string.IsNullOrEmpty(c.Formula);
        }

        /// <summary>
        /// Types text into a cell as the in-place editor does: refused for locked and formula
        /// cells, for a read-only book, for non-numbers in a numeric cell and where ValidateInput
        /// says no. Returns whether the value was taken.
        /// </summary>
        public bool InputCell(int col, int row, string text)
        {
            if (!CanEdit(col, row) || !ValidateInput(col, row, text))
            {
                return false;
            }
            SheetCell c = sheet.Cell(col, row);
            double d;
            if (c.NumberCell && text.Trim().Length > 0)
            {
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out d)
                    && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    return false;
                }
                if (!c.Number.HasValue || c.Number.Value != d)
                {
                    SetCellDouble(col, row, 0, d);
                    Changed = true;
                }
                return true;
            }
            if (c.ValueText != text)
            {
                SetCellString(col, row, 0, text);
                Changed = true;
            }
            return true;
        }

        /// <summary>Commits the in-place editor, if one is open.</summary>
        public void CommitEdit()
        {
            Control ed = editor;
            if (ed == null)
            {
                return;
            }
            editor = null;
            int col = editCol, row = editRow;
            string text = ed.Text;
            Controls.Remove(ed);
            ed.Dispose();
            if (InputCell(col, row, text) && sheet.Cell(col, row).DropList != null)
            {
                RaiseDropCellSelected(col, row);
            }
            Focus();
        }

        private void CancelEdit()
        {
            if (editor != null)
            {
                Control ed = editor;
                editor = null;
                Controls.Remove(ed);
                ed.Dispose();
                Focus();
            }
        }

        private void BeginEdit(string initial)
        {
            if (!CanEdit(curCol, curRow))
            {
                return;
            }
            CommitEdit();
            SheetCell c = sheet.Cell(curCol, curRow);
            Rectangle rc = CellRect(curCol, curRow);
            if (c.DropList != null)
            {
                ComboBox cb = new ComboBox();
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
                cb.Items.AddRange(SplitList(c.DropList));
                cb.SelectedItem = c.ValueText;
                cb.SelectionChangeCommitted += (s, e) => CommitEdit();
                editor = cb;
            }
            else
            {
                TextBox tb = new TextBox();
                tb.BorderStyle = BorderStyle.None;
                tb.Text = initial ?? c.ValueText;
                tb.KeyDown += Editor_KeyDown;
                editor = tb;
            }
            editCol = curCol;
            editRow = curRow;
            editor.Bounds = new Rectangle(rc.X + 1, rc.Y + 1, rc.Width - 1, rc.Height - 1);
            editor.Leave += (s, e) => CommitEdit();
            Controls.Add(editor);
            editor.Focus();
            TextBox box = editor as TextBox;
            if (box != null)
            {
                box.SelectionStart = box.Text.Length;
            }
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                CommitEdit();
                MoveToCell(curCol, curRow + 1);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                CancelEdit();
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Control && e.KeyCode == Keys.S)
            {
                CommitEdit();
                if (CtrlSClick != null)
                {
                    CtrlSClick(this, EventArgs.Empty);
                }
                return;
            }
            switch (e.KeyCode)
            {
                case Keys.Up: MoveToCell(curCol, curRow - 1); break;
                case Keys.Down: MoveToCell(curCol, curRow + 1); break;
                case Keys.Left: MoveToCell(curCol - 1, curRow); break;
                case Keys.Right: MoveToCell(curCol + 1, curRow); break;
                case Keys.F2:
                case Keys.Enter: BeginEdit(null); break;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!char.IsControl(e.KeyChar))
            {
                BeginEdit(e.KeyChar.ToString());
                e.Handled = true;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            int col, row;
            if (!HitTest(e.Location, out col, out row))
            {
                return;
            }
            CommitEdit();
            if (e.Button == MouseButtons.Left)
            {
                LeftClickCell(col, row);
            }
            else if (e.Button == MouseButtons.Right)
            {
                List<KeyValuePair<int, string>> items = RightClickCell(col, row);
                if (items.Count > 0)
                {
                    ContextMenuStrip menu = new ContextMenuStrip();
                    foreach (KeyValuePair<int, string> it in items)
                    {
                        int id = it.Key;
                        menu.Items.Add(it.Value, null, (s, a) => ChooseMenuItem(id));
                    }
                    menu.Closed += (s, a) => BeginInvoke(new MethodInvoker(menu.Dispose));
                    menu.Show(this, e.Location);
                }
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            int col, row;
            if (e.Button == MouseButtons.Left && HitTest(e.Location, out col, out row))
            {
                BeginEdit(null);
            }
        }

        #endregion

        #region drawing

        /// <summary>Redraws from any thread; the sheet may be filled off the UI thread.</summary>
        protected void RefreshGrid()
        {
            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(RefreshGrid));
                return;
            }
            AutoScrollMinSize = new Size(SheetWidth() + 1, SheetHeight() + 1);
            Invalidate();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            RefreshGrid();
        }

        private int SheetWidth()
        {
            int w = 0;
            foreach (int cw in sheet.ColWidths)
            {
                w += cw;
            }
            return w;
        }

        private int SheetHeight()
        {
            int h = 0;
            foreach (SheetRow r in sheet.Rows)
            {
                h += r.Height;
            }
            return h;
        }

        private Rectangle CellRect(int col, int row)
        {
            int x = AutoScrollPosition.X, y = AutoScrollPosition.Y;
            for (int i = 0; i < col; i++)
            {
                x += sheet.ColWidths[i];
            }
            for (int i = 0; i < row; i++)
            {
                y += sheet.Rows[i].Height;
            }
            return new Rectangle(x, y, sheet.ColWidths[col], sheet.Rows[row].Height);
        }

        private bool HitTest(Point p, out int col, out int row)
        {
            col = -1;
            row = -1;
            int x = p.X - AutoScrollPosition.X, y = p.Y - AutoScrollPosition.Y;
            for (int i = 0, acc = 0; i < sheet.ColCount; i++)
            {
                acc += sheet.ColWidths[i];
                if (x < acc)
                {
                    col = i;
                    break;
                }
            }
            for (int i = 0, acc = 0; i < sheet.Rows.Count; i++)
            {
                acc += sheet.Rows[i].Height;
                if (y < acc)
                {
                    row = i;
                    break;
                }
            }
            return col >= 0 && row >= 0;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawSheet(e.Graphics, AutoScrollPosition.X, AutoScrollPosition.Y, 0, sheet.Rows.Count, true);
        }

        /// <summary>Draws rows [firstRow, endRow) with the sheet's origin at (x0, y0).</summary>
        private void DrawSheet(Graphics g, int x0, int y0, int firstRow, int endRow, bool showCurrent)
        {
            using (Pen grid = new Pen(Color.Silver))
            using (Brush locked = new SolidBrush(Color.FromArgb(242, 242, 242)))
            using (StringFormat left = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
            using (StringFormat right = new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Far })
            {
                int y = y0;
                for (int r = firstRow; r < endRow; r++)
                {
                    int h = sheet.Rows[r].Height;
                    int x = x0;
                    for (int col = 0; col < sheet.ColCount; col++)
                    {
                        int w = sheet.ColWidths[col];
                        Rectangle rc = new Rectangle(x, y, w, h);
                        SheetCell c = sheet.Rows[r].Cells[col];
                        if (!whiteCells && (c.Input == 0 || !string.IsNullOrEmpty(c.Formula)))
                        {
                            g.FillRectangle(locked, rc);
                        }
                        g.DrawRectangle(grid, rc);
                        string text = c.Number.HasValue ? c.Number.Value.ToString("#,##0.00", CultureInfo.CurrentCulture) : c.Text;
                        if (!string.IsNullOrEmpty(text))
                        {
                            FontStyle fs = System.Drawing.FontStyle.Regular;
                            if ((c.FontStyle & 2) != 0) fs |= System.Drawing.FontStyle.Bold;
                            if ((c.FontStyle & 4) != 0) fs |= System.Drawing.FontStyle.Italic;
                            if ((c.FontStyle & 8) != 0) fs |= System.Drawing.FontStyle.Underline;
                            Color colour;
                            if (c.TextColor < 0 || !palette.TryGetValue(c.TextColor, out colour))
                            {
                                colour = ForeColor;
                            }
                            using (Font f = new Font(Font, fs))
                            using (Brush b = new SolidBrush(colour))
                            {
                                RectangleF tr = new RectangleF(rc.X + 2, rc.Y, rc.Width - 4, rc.Height);
                                g.DrawString(text, f, b, tr, c.Number.HasValue ? right : left);
                            }
                        }
                        if (showCurrent && col == curCol && r == curRow)
                        {
                            using (Pen cur = new Pen(Color.RoyalBlue, 2))
                            {
                                g.DrawRectangle(cur, rc.X + 1, rc.Y + 1, rc.Width - 2, rc.Height - 2);
                            }
                        }
                        x += w;
                    }
                    y += h;
                }
            }
        }

        #endregion
    }
}
