/*
 * Hosts a ValidCell spreadsheet grid under a toolbar and a formula-memo strip, acting as the input
 * form for a DeclarationForm. The constructor only stores the database helper in the static
 * CellDB.DBHelper. InitForm builds the controls and hands this control to the form's
 * OnBeforeInputFormOpen, so the form can fill and configure cells through the row/column methods
 * here; it then raises OnOpenForm and picks which buttons show from the form's settings. Most
 * toolbar buttons raise events whose CellControlEventArgs carries the grid, while add, delete and
 * print act on the grid directly. Clicking a cell shows its memo from FormulaMemoTable, and
 * dropdown selections go back to the form.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CALRIDEX.PRIRORIO.CELL;
using CALRIDEX.PRIRORIO.CELL.Entities;
using CALRIDEX.PRIRORIO.Core.DBHelper;
namespace CALRIDEX.PRIRORIO.CELL.Controls
{
    /// <summary>
    /// 报表输入控件
    /// </summary>
    public class CellControl : UserControl, IDeclarationFormInputForm
    {
        /// <summary>
        /// The form passed to InitForm; the dropdown handler forwards selections to it.
        /// </summary>
        private DeclarationForm _declareinfo;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnTiQu;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDel;
        private System.Windows.Forms.ToolStripButton btnExport;
        private System.Windows.Forms.ToolStripButton btnPrint;
        private System.Windows.Forms.ToolStripButton btnShuXin;
        private System.Windows.Forms.ToolStripButton btnCp;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// The grid that every cell method and raised event works on; it is created in
        /// InitializeComponent, so it is null until InitForm has run.
        /// </summary>
        private ValidCell Cell1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TextBox txtShuoMing;
        private System.Windows.Forms.ToolStripComboBox cmbNum;
        private System.Windows.Forms.ToolStripLabel lblHang;

        /// <summary>
        /// The UI is not built here, because InitializeComponent runs in InitForm, so every control
        /// field stays null until InitForm is called. CellDB.DBHelper is static, so each new
        /// instance replaces the helper for all others.
        /// </summary>
        public CellControl(CALRIDEX.PRIRORIO.Core.DBHelper.IDBHelper dbHelper)
        {
            CellDB.DBHelper = dbHelper;
        }

        /// <summary>
        /// 初始化表单
        /// </summary>
        public void InitForm(DeclarationForm declareinfo)
        {
            InitializeComponent();

            // Selecting the first item ("1") up front keeps cmbNum.SelectedItem non-null, which
            // btnAdd_Click parses.
            cmbNum.SelectedIndex = 0;
            this.Cell1.Login("CELL_LOGIN_NAME", "CELL_SERIAL_NUMBER", "CELL_LICENSE_KEY");
            this.Cell1.LocalizeControl(2052);
            // The grid calls SetBtnState back through this delegate to enable or disable the add
            // and delete buttons.
            Cell1.NotifyEditButtonEnable = new NotifyEditButtonEnableHandler(SetBtnState);
            //设置下拉框
            this.Cell1.DropCellSelected += new AxCELL50Lib._DCell2000Events_DropCellSelectedEventHandler(Cell1_DropCellSelected);
            _declareinfo = declareinfo;
            // The field is assigned first so the form's callback, which receives this control, can
            // already use the cell methods; any button visibility it sets may be overridden by the
            // checks that follow.
            _declareinfo.OnBeforeInputFormOpen(this);
            if (_declareinfo.BbzlDm == "200005")//资产负债表附表
            {
                // Panel1MinSize (18 from InitializeComponent) must drop to 0 before the splitter
                // can move to 0, since SplitterDistance may not go below it; this collapses the
                // memo strip.
                splitContainer1.Panel1MinSize = 0;
                splitContainer1.SplitterDistance = 0;
            }
            else
            {
                // 20 still respects the minimum of 18 set for the memo panel.
                splitContainer1.SplitterDistance = 20;
            }
            Cell1.LoadIEDPExtFunctions();
            // Handlers must be attached to OnOpenForm before InitForm is called, because this is
            // the only place it is raised.
            if (OnOpenForm != null)//界面初始化后发出初始化后事件
            {
                CellControlEventArgs ex = new CellControlEventArgs();
                ex.cell = Cell1;
                this.OnOpenForm(this, ex);
            }
            // Only the exact string "Y" shows btnCp; null, "y" or any other value hides it.
            if (_declareinfo.ShowBtnCp == "Y")
            {
                btnCp.Visible = true;
            }
            else
            {
                btnCp.Visible = false;
            }
            if (!declareinfo.CanAddRow)//不可以增加行（删除和增加行是一起的）
            {
                btnAdd.Visible = false;
                cmbNum.Visible = false;
                lblHang.Visible = false;
                btnDel.Visible = false;
            }
            if (string.IsNullOrEmpty(declareinfo.SaveServicesId))//表单保存url为空的情况下没有 保存 按钮
            {
                btnSave.Visible = false;
            }
            // Unlike ShowBtnCp, a null or empty value counts as showing, and the comparison
            // ignores case, so "y" also shows btnTiQu.
            if (string.IsNullOrEmpty(declareinfo.ShowBtnTq) || declareinfo.ShowBtnTq.ToUpper() == "Y")
            {
                btnTiQu.Visible = true;
            }
            else
            {
                btnTiQu.Visible = false;
            }
            // For other codes btnShuXin keeps its initial visible state.
            if (declareinfo.BbzlDm == "100005" || declareinfo.BbzlDm == "100006")
            {
                btnShuXin.Visible = false;
            }
            this.Text = _declareinfo.Title;
        }

        /// <summary>
        /// Searched by its IROW and ICOL columns on each cell click to show the CFORMULAMEMO
        /// column; when null or empty, every click clears the memo box.
        /// </summary>
        public DataTable FormulaMemoTable { get; set; }

        /// <summary>
        /// 核准以后按钮状态
        /// </summary>
        public void HzBtnState()
        {

            // Only these two buttons change; the others keep what InitForm or SetReadOnly left.
            btnTiQu.Visible = true;

            btnCp.Visible = false;
        }
        /// <summary>
        /// 控件设置按钮状态
        /// </summary>
        private void SetBtnState(int btnst)
        {
            // Values 1 and 3 enable both buttons, 0 and 2 enable add only, and -1 disables both;
            // any other value leaves Enabled as it is. Only Enabled changes, so a button hidden in
            // InitForm stays hidden.
            switch (btnst)
            {
                case 1://删除 增加 是启用的
                case 3:
                    btnAdd.Enabled = true;
                    btnDel.Enabled = true;
                    break;
                case 0://增加 行不能删除
                case 2:
                    btnAdd.Enabled = true;
                    btnDel.Enabled = false;
                    break;
                case -1://全部放灰色
                    btnAdd.Enabled = false;
                    btnDel.Enabled = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 下拉框选择时更改附件表中的值
        /// </summary>
        private void Cell1_DropCellSelected(object sender, AxCELL50Lib._DCell2000Events_DropCellSelectedEvent e)
        {
            // The column comes before the row here, matching the form's OnDropSelectChanged
            // signature.
            _declareinfo.OnDropSelectChanged(this, e.col, e.row);
        }

        /// <summary>
        /// Each event is raised only by its toolbar button (OnOpenForm only by InitForm) and only
        /// when a handler is attached; the args carry Cell1 so the handlers do the work on the
        /// grid.
        /// </summary>
        public event OpenFormEventHandler OnOpenForm;
        public event TiQuShuJuEventHandler OnTiQuShuJu;
        public event BaoCunShuJuEventHandler OnBaoCunShuJu;
        public event ShuaXinEventHandler OnShuaXin;
        public event ChouPingEventHandler OnChouPing;
        public event ExportToExcelEventHandler OnExportToExcel;
        public delegate void OpenFormEventHandler(object sender, CellControlEventArgs e);
        public delegate void TiQuShuJuEventHandler(object sender, CellControlEventArgs e);
        public delegate void BaoCunShuJuEventHandler(object sender, CellControlEventArgs e);
        public delegate void ShuaXinEventHandler(object sender, CellControlEventArgs e);
        public delegate void ChouPingEventHandler(object sender, CellControlEventArgs e);
        public delegate void ExportToExcelEventHandler(object sender, CellControlEventArgs e);

        #region IDeclarationForm 成员

        /// <summary>
        /// These interface methods take row before column while the grid calls take column first,
        /// so the order is swapped in every method below except SetCellInput, which already
        /// receives column first.
        /// </summary>
        public void SetCellValue(int row, int col, string val)
        {
            Cell1.SetCellString(col, row, 0, val);
        }

        public void SetDroplistCell(int row, int col, string list, int option)
        {
            Cell1.SetDroplistCell(col, row, 0, list, option);
        }

        public void SetCellValueS(int row, int col, double val)
        {
            Cell1.D(col, row, 0, val);
        }

        public void SetCellValueS(int row, int col, string val)
        {
            Cell1.S(col, row, 0, val);
        }

        /// <summary>
        /// Enabling clears manual mode and recalculates everything, so cells written while
        /// calculation was off get their formula results; disabling only switches to manual mode.
        /// </summary>
        public void EnableFormulaCalc(bool bEnable)
        {
            if (bEnable)
            {
                Cell1.CalcManaually = false;
                Cell1.CalculateAll();
            }
            else
                Cell1.CalcManaually = true;
        }

        /// <summary>
        /// 将界面设置为只读
        /// </summary>
        public void SetReadOnly()
        {
            // Hides the row and editing controls; export, print and btnShuXin keep their current
            // visibility.
            this.btnAdd.Visible = false;
            this.cmbNum.Visible = false;
            this.lblHang.Visible = false;
            this.btnDel.Visible = false;
            this.btnCp.Visible = false;
            this.btnTiQu.Visible = false;
            this.btnSave.Visible = false;
        }

        public void SetCellInput(int col, int row, int para)
        {
            Cell1.SetCellInput(col, row, 0, para);
        }

        public void SetAddDeleteBtn()
        {
            // Hides the same row controls that InitForm hides when CanAddRow is false.
            this.btnAdd.Visible = false;
            this.cmbNum.Visible = false;
            this.lblHang.Visible = false;
            this.btnDel.Visible = false;
        }

        public void SetCellValue(int row, int col, double val)
        {
            Cell1.SetCellDouble(col, row, 0, val);
        }

        public void AddNewActiveRow(int startRow)
        {
            Cell1.AddNewActiveRow(startRow);
        }

        public void SetRowHeight(int row, int height)
        {
            this.Cell1.SetRowHeight(1, height, row, 0);
        }

        public int GetRowHeight(int row)
        {
           return this.Cell1.GetRowHeight(1, row, 0);
        }

        public object GetCellValue(int row, int col)
        {
            object o;
            // A data type of 2 yields a boxed double from GetCellDouble2, and every other type is
            // read as a string, so callers must check the returned type.
            int dataType = this.Cell1.GetCellDataType(col, row, 0);
            if (dataType == 2)
                o = Cell1.GetCellDouble2(col, row, 0);
            else
            {
                o = Cell1.GetCellString2(col, row, 0);
            }

            return o;
        }

        public double GetCellValueDouble(int row, int col)
        {
            return Cell1.GetCellDouble2(col, row, 0);
        }

        public string GetCellValueString(int row, int col)
        {
            return Cell1.GetCellString2(col, row, 0);
        }
        #endregion

        #region 事件处理多播

        #region

        private void btnTiQu_Click(object sender, EventArgs e)
        {
            if (OnTiQuShuJu != null)
            {
                CellControlEventArgs ex = new CellControlEventArgs();
                ex.cell = Cell1;
                this.OnTiQuShuJu(this, ex);
            }
        }


        private void btnSave_Click(object sender, EventArgs e)
        {
            if (OnBaoCunShuJu != null)
            {
                CellControlEventArgs ex = new CellControlEventArgs();
                ex.cell = Cell1;
                this.OnBaoCunShuJu(this, ex);
            }
        }

        /// <summary>
        /// 保存Cell表单文件
        /// </summary>
        public void SaveFile(string fileName)
        {
            Cell1.SaveFile(fileName, 0);
        }

        /// <summary>
        /// Cell表单转换为Excel文件格式
        /// </summary>
        public bool CllFileToExcel(string fileName, string excleName)
        {
            // Loads fileName into the grid, then exports only if the user confirms the dialog; a
            // cancelled dialog or an export result of 0 both return false.
            bool flag = false;
            Cell1.OpenFile(fileName, "");
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.FileName = excleName + DateTime.Now.ToString("yyyyMMddhhmmss"); ;
            saveFile.RestoreDirectory = true;
            saveFile.Filter = "Excel文件|*.xls";
            if (saveFile.ShowDialog() == DialogResult.OK)
            {
                if (Cell1.ExportExcelFileEx(saveFile.FileName, -1) == 0)
                {
                    flag = false;
                }
                else
                {
                    flag = true;
                }
            }
            return flag;
        }


        private void btnShuaXin_Click(object sender, EventArgs e)
        {
            if (OnShuaXin != null)
            {
                CellControlEventArgs ex = new CellControlEventArgs();
                ex.cell = Cell1;
                this.OnShuaXin(this, ex);
            }
        }


        private void btnAdd_Click(object sender, EventArgs e)
        {
            Cell1.Changed = true;
            // cmbNum is a drop-down list of "1" to "10", so the parse succeeds; for example,
            // choosing "3" calls AddNewActiveRow(-1) three times.
            int num1 = int.Parse(cmbNum.SelectedItem.ToString());
            for (int m = 0; m < num1; m++)
            {
                Cell1.AddNewActiveRow(-1);
            }
        }

        private void btnDel_Click(object sender, EventArgs e)
        {
            Cell1.Changed = true;
            Cell1.DeleteCurrentRow();
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            if (OnExportToExcel != null)
            {
                CellControlEventArgs ex = new CellControlEventArgs();
                ex.cell = Cell1;
                this.OnExportToExcel(this, ex);
            }
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            // SetCellWhite is switched on only around the PrintSheet call and set back to false
            // afterwards, here and in PrintReport.
            Cell1.SetCellWhite(true);
            Cell1.PrintSheet(1, Cell1.GetCurSheet());
            Cell1.SetCellWhite(false);
        }

        /// <summary>
        /// 打印报表
        /// </summary>
        public void PrintReport(string printerName)
        {
            // Unlike btnPrint_Click, this selects the named printer first and passes 0 instead of
            // 1 to PrintSheet.
            Cell1.SetCellWhite(true);
            Cell1.SetPrinter(printerName);
            Cell1.PrintSheet(0, Cell1.GetCurSheet());
            Cell1.SetCellWhite(false);
        }
        private void btnCp_Click(object sender, EventArgs e)
        {
            if (OnChouPing != null)
            {
                CellControlEventArgs ex = new CellControlEventArgs();
                ex.cell = Cell1;
                this.OnChouPing(this, ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Cell1 is disposed explicitly together with components only when disposing and
            // components is set; base.Dispose runs in every case.
            if (disposing && (components != null))
            {
                Cell1.Dispose();
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// 取得CELL控件
        /// </summary>
        public CellControlEventArgs GetCell()
        {
            // Each call returns a new args object wrapping the same Cell1, just as the event
            // handlers receive.
            CellControlEventArgs e = new CellControlEventArgs();
            e.cell = Cell1;
            return e;
        }
        /// <summary>
        /// 选中单元格后显示该单元格的公式说明
        /// </summary>
        private void Cell1_MouseLClick(object sender, AxCELL50Lib._DCell2000Events_MouseLClickEvent e)
        {
            // With no table or an empty one, the memo box is simply cleared.
            if (this.FormulaMemoTable != null && this.FormulaMemoTable.Rows.Count > 0)
            {
                DataView dv = this.FormulaMemoTable.DefaultView;
                // DefaultView is refiltered on every click; for example, a click at row 5, column
                // 3 sets "IROW=5 AND ICOL=3" and shows the first match's CFORMULAMEMO, while no
                // match or an empty memo clears the box. The filter stays on DefaultView
                // afterwards.
                dv.RowFilter = "IROW=" + e.row + " AND ICOL=" + e.col;

                if (dv != null && dv.Count > 0)
                {
                    string sFormulaMemo = dv[0]["CFORMULAMEMO"].ToString();
                    if (!string.IsNullOrEmpty(sFormulaMemo))
                    {
                        this.txtShuoMing.Text = sFormulaMemo;
                    }
                    else
                    {
                        this.txtShuoMing.Text = "";
                    }
                }
                else
                {
                    this.txtShuoMing.Text = "";
                }
            }
            else
            {
                this.txtShuoMing.Text = "";
            }
        }
        #endregion

        /// <summary>
        /// Lays out the toolstrip on top and a horizontal split with the memo strip above the grid,
        /// and wires the button clicks and the grid's left-click handler; InitForm must run it
        /// before any control is touched.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CellControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnTiQu = new System.Windows.Forms.ToolStripButton();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnShuXin = new System.Windows.Forms.ToolStripButton();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.cmbNum = new System.Windows.Forms.ToolStripComboBox();
            this.lblHang = new System.Windows.Forms.ToolStripLabel();
            this.btnDel = new System.Windows.Forms.ToolStripButton();
            this.btnExport = new System.Windows.Forms.ToolStripButton();
            this.btnPrint = new System.Windows.Forms.ToolStripButton();
            this.btnCp = new System.Windows.Forms.ToolStripButton();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.txtShuoMing = new System.Windows.Forms.TextBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.Cell1 = new ValidCell();
            this.toolStrip1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Cell1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnTiQu,
            this.btnSave,
            this.btnShuXin,
            this.btnAdd,
            this.cmbNum,
            this.lblHang,
            this.btnDel,
            this.btnExport,
            this.btnPrint,
            this.btnCp});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(771, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnTiQu
            // 
            this.btnTiQu.Image = ((System.Drawing.Image)(resources.GetObject("btnTiQu.Image")));
            this.btnTiQu.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTiQu.Name = "btnTiQu";
            this.btnTiQu.Size = new System.Drawing.Size(52, 22);
            this.btnTiQu.Text = "提取";
            this.btnTiQu.Click += new System.EventHandler(this.btnTiQu_Click);
            // 
            // btnSave
            // 
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(52, 22);
            this.btnSave.Text = "保存";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnShuXin
            // 
            this.btnShuXin.Image = ((System.Drawing.Image)(resources.GetObject("btnShuXin.Image")));
            this.btnShuXin.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnShuXin.Name = "btnShuXin";
            this.btnShuXin.Size = new System.Drawing.Size(52, 22);
            this.btnShuXin.Text = "刷新";
            this.btnShuXin.Click += new System.EventHandler(this.btnShuaXin_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(52, 22);
            this.btnAdd.Text = "增加";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // cmbNum
            // 
            this.cmbNum.AutoSize = false;
            this.cmbNum.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbNum.DropDownWidth = 30;
            this.cmbNum.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
            this.cmbNum.Name = "cmbNum";
            this.cmbNum.Size = new System.Drawing.Size(35, 25);
            // 
            // lblHang
            // 
            this.lblHang.Name = "lblHang";
            this.lblHang.Size = new System.Drawing.Size(20, 22);
            this.lblHang.Text = "行";
            // 
            // btnDel
            // 
            this.btnDel.Image = ((System.Drawing.Image)(resources.GetObject("btnDel.Image")));
            this.btnDel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new System.Drawing.Size(52, 22);
            this.btnDel.Text = "删除";
            this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
            // 
            // btnExport
            // 
            this.btnExport.Image = ((System.Drawing.Image)(resources.GetObject("btnExport.Image")));
            this.btnExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(52, 22);
            this.btnExport.Text = "导出";
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.Image = ((System.Drawing.Image)(resources.GetObject("btnPrint.Image")));
            this.btnPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(52, 22);
            this.btnPrint.Text = "打印";
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnCp
            // 
            this.btnCp.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnCp.Image = ((System.Drawing.Image)(resources.GetObject("btnCp.Image")));
            this.btnCp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCp.Name = "btnCp";
            this.btnCp.Size = new System.Drawing.Size(76, 22);
            this.btnCp.Text = "凭证检查";
            this.btnCp.Click += new System.EventHandler(this.btnCp_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 7F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 93F));
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtShuoMing, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(771, 25);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 24);
            this.label1.TabIndex = 1;
            this.label1.Text = "公式说明:";
            // 
            // txtShuoMing
            // 
            this.txtShuoMing.BackColor = System.Drawing.Color.White;
            this.txtShuoMing.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtShuoMing.Location = new System.Drawing.Point(53, 0);
            this.txtShuoMing.Margin = new System.Windows.Forms.Padding(0);
            this.txtShuoMing.Multiline = true;
            this.txtShuoMing.Name = "txtShuoMing";
            this.txtShuoMing.ReadOnly = true;
            this.txtShuoMing.Size = new System.Drawing.Size(718, 25);
            this.txtShuoMing.TabIndex = 2;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 25);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel1);
            this.splitContainer1.Panel1MinSize = 18;
            this.splitContainer1.Panel2.Controls.Add(this.Cell1);
            this.splitContainer1.Panel2MinSize = 35;
            this.splitContainer1.Size = new System.Drawing.Size(771, 432);
            this.splitContainer1.SplitterDistance = 25;
            this.splitContainer1.SplitterWidth = 3;
            this.splitContainer1.TabIndex = 5;
            // 
            // Cell1
            // 
            this.Cell1.AllowDispFormuBar = false;
            this.Cell1.AllowDrop = true;
            this.Cell1.Changed = false;
            this.Cell1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Cell1.Enabled = true;
            this.Cell1.JymImageFile = null;
            this.Cell1.Location = new System.Drawing.Point(0, 0);
            this.Cell1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.Cell1.Name = "Cell1";
            this.Cell1.NotifyEditButtonEnable = null;
            this.Cell1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("Cell1.OcxState")));
            this.Cell1.ReportCode = null;
            this.Cell1.Size = new System.Drawing.Size(771, 404);
            this.Cell1.TabIndex = 3;
            this.Cell1.ValidEnable = false;
            this.Cell1.ValidRuleEnable = false;
            this.Cell1.MouseLClick += new AxCELL50Lib._DCell2000Events_MouseLClickEventHandler(this.Cell1_MouseLClick);
            // 
            // CellControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "CellControl";
            this.Size = new System.Drawing.Size(771, 457);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Cell1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
