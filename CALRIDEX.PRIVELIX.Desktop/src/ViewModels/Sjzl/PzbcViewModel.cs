/*
 * Backs a voucher entry and query screen with two lists: PzbcList holds new voucher lines being
 * typed in, and QueryPzbcList holds lines loaded by a query. The constructor fills the
 * debit/credit dictionary, the subject tree and the auxiliary category list once; the subject tree
 * is left empty when no year can be read from the current project. The tree and category selection
 * commands write into the row held in DataGridSelectedItem, so a grid row must be selected before
 * they fire. Query and save each run their data call on a BackgroundWorker between
 * ShowProgressBarRequest and CloseProgressBarRequest. Delete acts only on checked rows of the
 * query list, and only after the user confirms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CALRIDEX.PRIVELIX.Application.Entity.Sjzl;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Commands;
using CALRIDEX.PRIVELIX.Application.BLL.Sjzl;
using System.Data;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using System.ComponentModel;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIVELIX.Desktop.AppCode;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Sjzl
{
    /// <summary>
    /// 凭证编辑查询表VM
    /// </summary>
    public class PzbcViewModel : CALRIDEX.PRIRORIO.WPF.MVVM.ViewModelBase
    {
        private ICommand addCommand;
        private ICommand delCommand;
        private ICommand saveCommand;
        private ICommand queryCommand;
        private ICommand kmSelectedCommand;
        private ICommand fzflSelectedCommand;
        private ICommand jdfxSelectedCommand;
        private ICommand fzxmSelectedCommand;
        private ICommand allSelectedCommand;
        private ICommand deleteCommand;
        private ICommand selectedSamePzzhCommand;
        /// <summary>
        /// Tracks which way the next SelectAll call toggles. QueryBcpz resets it to false, so the
        /// first click after a new query checks every row.
        /// </summary>
        public bool SelectedFlag = false;
        /// <summary>
        /// Set only by InitQykmTreeData and exposed read-only through QykmList. It stays null when
        /// no year is available.
        /// </summary>
        private IList<TreeViewItemModel> qykmList;
        /// <summary>
        /// Row in the entry grid that the subject, category, item and debit/credit commands write
        /// into. Those commands dereference it without a null check.
        /// </summary>
        private Bcpz dataGridSelectedItem;
        /// <summary>
        /// Row of the query list whose checkbox SelectedSamePzzh copies to matching rows.
        /// </summary>
        private Bcpz pzcxSelectedItem;
        /// <summary>
        /// 凭证编辑查询表列表
        /// </summary>
        public ObservableCollection<Bcpz> PzbcList { get; set; }
        /// <summary>
        /// 借贷方向
        /// </summary>
        public Dictionary<string, string> PzzlList { get; set; }
        /// <summary>
        /// 辅助方类列表
        /// </summary>
        public ObservableCollection<Fzfl> FzflList { get; set; }
        /// <summary>
        /// 企业科目树
        /// </summary>
        public IList<TreeViewItemModel> QykmList
        {
            get
            {
                return qykmList;
            }
        }
        /// <summary>
        /// 凭证生成表选中项
        /// </summary>
        public Bcpz DataGridSelectedItem
        {
            get
            {
                return this.dataGridSelectedItem;
            }
            set
            {
                this.dataGridSelectedItem = value;
                this.RaisePropertyChanged("DataGridSelectedItem");
            }
        }
        /// <summary>
        /// 凭证查询列表选中项
        /// </summary>
        public Bcpz PzcxSelectedItem
        {
            get
            {
                return this.pzcxSelectedItem;
            }
            set
            {
                this.pzcxSelectedItem = value;
                this.RaisePropertyChanged("PzcxSelectedItem");
            }
        }
        /// <summary>
        /// 查询结果集
        /// </summary>
        public ObservableCollection<Bcpz> QueryPzbcList { get; set; }

        /// <summary>
        /// Starts as an empty Bcpz so the query form can bind to its fields at once. QueryBcpz
        /// reads Nd, Kjqj, Pzz, Pzh and Pzfsrq from it.
        /// </summary>
        private Bcpz queryFields = new Bcpz();
        /// <summary>
        /// 查询条件
        /// </summary>
        public Bcpz QueryFields
        {
            get
            {
                return this.queryFields;
            }
            set
            {
                // The setter raises no property-changed notification, so replacing the whole
                // object does not refresh existing bindings.
                this.queryFields = value;
            }
        }
        /// <summary>
        /// 相应主窗体激活事件
        /// </summary>
        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public PzbcViewModel()
        {
            this.PzbcList = new ObservableCollection<Bcpz>();
            this.QueryPzbcList = new ObservableCollection<Bcpz>();
            this.PzzlList = new Dictionary<string, string>();
            // Keys "J" and "D" are the codes Save checks. Save treats Pzzl "J" as debit and any
            // other value as credit.
            this.PzzlList.Add("J", "借");
            this.PzzlList.Add("D", "贷");
            // Needs the project year from GetJznd. With no year it returns early and QykmList
            // stays null.
            this.InitQykmTreeData();
            this.InitFzflData();
        }

        /// <summary>
        /// 加载凭证编辑查询企业科目树结构列表
        /// </summary>
        private void InitQykmTreeData()
        {
            // An empty year means the project has none, and GetJznd has already shown a message
            // when project info exists but has no start date.
            string nd = this.GetJznd();
            if (string.IsNullOrEmpty(nd))
            {
                return;
            }

            // The manager returns a flat subject list for the year, and
            // Utils.ConvertQYKMFromNoTree turns it into the tree bound by QykmList.
            this.qykmList = Utils.ConvertQYKMFromNoTree(PzbcMgr.GetQykmList(nd));

        }
        /// <summary>
        /// 加载辅助现项目列表
        /// </summary>
        private void InitFzxmTreeData(string fzflDm)
        {
            // Rebuilds the item tree of the selected grid row from scratch, so picking another
            // category replaces the earlier items rather than adding to them.
            dataGridSelectedItem.FzxmList.Clear();
            // Only fzflDm varies between calls; the other two arguments are fixed literals.
            DataTable dt = PzbcMgr.GetFzxmData("2008", "006",fzflDm);
            DataView dv = dt.DefaultView;
            // Rows whose parent code is '0' are the top level of the tree. Each of them becomes a
            // root node in FzxmList.
            dv.RowFilter = "SJ_FZXM_DM='0' ";

            foreach (DataRowView drv in dv)
            {
                Fzxm fzxm = new Fzxm();
                fzxm.FzxmDm = drv["FZXM_DM"].ToString();
                fzxm.FzxmMc = drv["FZXM_MC"].ToString();
                fzxm.Sj_Fzxm_Dm = drv["SJ_FZXM_DM"].ToString();

                // Fills the node's children before the node is added to the row's list.
                this.LoadFzxmTreeView(fzxm, dv);
                dataGridSelectedItem.FzxmList.Add(fzxm);
            }
        }
        /// <summary>
        /// 递归加载辅助现项目树
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="dv"></param>
        private void LoadFzxmTreeView(Fzxm parent, DataView dv)
        {
            // Reuses the same DataView and changes its RowFilter, keeping only rows whose parent
            // code is this node's code. Each child then recurses the same way, depth-first, and a
            // node with no matching rows becomes a leaf.
            dv.RowFilter = "SJ_FZXM_DM='" + parent.FzxmDm + "'";
            if (dv.Count > 0)
            {
                foreach (DataRowView drv in dv)
                {
                    Fzxm fzxm = new Fzxm();
                    fzxm.FzxmDm = drv["FZXM_DM"].ToString();
                    fzxm.FzxmMc = drv["FZXM_MC"].ToString();
                    fzxm.Sj_Fzxm_Dm = drv["SJ_FZXM_DM"].ToString();
                    this.LoadFzxmTreeView(fzxm, dv);
                    parent.Items.Add(fzxm);
                }
            }
        }

        /// <summary>
        /// 辅助类列表数据
        /// </summary>
        private void InitFzflData()
        {
            // Builds a new collection each time it is called rather than clearing the old one.
            this.FzflList = new ObservableCollection<Fzfl>();
            Fzfl fzflDefaultItem = new Fzfl();
            // The empty code marks this placeholder entry, and FzflSelected uses the empty code to
            // clear the row's category and items.
            fzflDefaultItem.FzxmDm = "";
            fzflDefaultItem.FzflMc = "--请选择--";
            this.FzflList.Add(fzflDefaultItem);
            // Uses the same fixed arguments as the item lookup in InitFzxmTreeData, so categories
            // and items come from the same source.
            DataTable dt = PzbcMgr.GetFzflData("2008", "006");
            foreach (DataRow dr in dt.Rows)
            {
                Fzfl item = new Fzfl();
                item.FzflMc = dr["FZXM_FLMC"].ToString();
                item.FzxmDm = dr["FZXM_DM"].ToString();
                this.FzflList.Add(item);
            }
        }
        /// <summary>
        /// 获取鉴证年度
        /// </summary>
        /// <returns></returns>
        private string GetJznd()
        {
            // Stays empty when there is no current project, and in that case no message is shown.
            string nd = "";
            if (AppContext.CurrentProjectInfo != null)
            {
                if (AppContext.CurrentProjectInfo.QSRQ_Q.HasValue)
                {
                    // Takes the first four characters of the nullable start date's string form,
                    // which is the year when the current culture writes the year first.
                    nd = AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
                else
                {
                    // Shows the missing-year message and returns an empty string, and callers such
                    // as AddRow and InitQykmTreeData stop on that. Each call to GetJznd can show
                    // the message again.
                    this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "项目基本信息中未设置鉴证年度！", ParentWindow = this.Window });
                }
            }
            return nd;
        }

        #region Delegate Command

        /// <summary>
        /// 相同凭证字号全选命令
        /// </summary>
        public ICommand SelectedSamePzzhCommand
        {
            get
            {
                if (this.selectedSamePzzhCommand == null)
                {
                    this.selectedSamePzzhCommand = new DelegateCommand(this.SelectedSamePzzh);
                }
                return this.selectedSamePzzhCommand;
            }
        }
        /// <summary>
        /// 相同凭证字号全选
        /// </summary>
        private void SelectedSamePzzh()
        {
            // The voucher key is the word (Pzz) and the number (Pzh) joined as strings. For
            // example, Pzz "A" and Pzh "12" give "A12".
            string pzzh = this.pzcxSelectedItem.Pzz + this.pzcxSelectedItem.Pzh;
            foreach (Bcpz item in this.QueryPzbcList)
            {
                if (item.Pzz + item.Pzh == pzzh)
                {
                    // Copies the clicked row's checked state rather than forcing true, so
                    // unchecking one line also unchecks every line of the same voucher.
                    item.IsSelected = this.pzcxSelectedItem.IsSelected;
                }
            }
        }
        /// <summary>
        /// 数据删除命令
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                if (this.deleteCommand == null)
                {
                    this.deleteCommand = new DelegateCommand(this.DeleteBcpz);
                }
                return this.deleteCommand;
            }
        }
        /// <summary>
        /// 数据删除
        /// </summary>
        private void DeleteBcpz()
        {
            // Only checked rows of the query list are deleted; the entry list is never touched
            // here.
            List<Bcpz> delItems = QueryPzbcList.Where(t => t.IsSelected == true).ToList();
            if (delItems.Count() > 0)
            {
                MessageBoxNotification notification = new MessageBoxNotification
                {
                    Content = "确定要删除选择的数据吗？",
                    Button = MessageBoxButton.OKCancel,
                    Icon = MessageBoxImage.Question,
                    ParentWindow = this.Window
                };
                ShowDialogRequest.Raise(notification);
                // Anything but OK, including closing the dialog, leaves the data and the list
                // unchanged.
                if (notification.Result == MessageBoxResult.OK)
                {
                    // The delete call also gets the project year from GetJznd.
                    ReturnValue rtVal = PzbcMgr.DeleteBcpzData(delItems, this.GetJznd());
                    if (rtVal.Success)
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "删除成功", ParentWindow = this.Window });
                        // Rows are removed from the list only after the backend reports success
                        // and the success message has been shown.
                        foreach (Bcpz item in delItems)
                        {
                            QueryPzbcList.Remove(item);
                        }
                    }
                    else
                    {
                        // The failure text is the message followed by the message code, and the
                        // list is kept as it was.
                        this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = rtVal.Message + rtVal.MessageCode, ParentWindow = this.Window });
                        return;
                    }
                }
            }
            else
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "请选择要删除的数据", ParentWindow = this.Window });
            }
        }
        /// <summary>
        /// 数据列表全选命令
        /// </summary>
        public ICommand AllSelectedCommand
        {
            get
            {
                if (this.allSelectedCommand == null)
                {
                    this.allSelectedCommand = new DelegateCommand(this.SelectAll);
                }
                return this.allSelectedCommand;
            }
        }
        /// <summary>
        /// 数据列表全选
        /// </summary>
        private void SelectAll()
        {
            // Works as a toggle rather than following a checkbox value, so SelectedFlag must stay
            // in step with what the user sees.
            if (!SelectedFlag)
            {
                foreach (Bcpz item in this.QueryPzbcList)
                {
                    item.IsSelected = true;
                }
                this.SelectedFlag = true;
            }
            else
            {
                foreach (Bcpz item in this.QueryPzbcList)
                {
                    item.IsSelected = false;
                }
                this.SelectedFlag = false;
            }
        }
        /// <summary>
        /// 查询凭证
        /// </summary>
        public ICommand QueryCommand
        {
            get
            {
                if (this.queryCommand == null)
                {
                    this.queryCommand = new DelegateCommand(this.QueryBcpz);
                }
                return this.queryCommand;
            }
        }
        /// <summary>
        /// 查询凭证
        /// </summary>
        private void QueryBcpz()
        {
            // A new result set starts unchecked, so the toggle is reset to match.
            this.SelectedFlag = false;
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
            {
                // Runs on the worker thread and reads AppContext and queryFields from there. Any
                // exception is passed on through e.Error.
                Hashtable htPara = new Hashtable();
                htPara.Add("USERBM", AppContext.CurrentUser.UserID);
                // AppContext.CurrentTODO must already hold an "XMBM" entry before a query runs.
                htPara.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
                htPara.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
                htPara.Add("ND", this.queryFields.Nd);
                htPara.Add("QJ", this.queryFields.Kjqj);
                htPara.Add("PZZ", this.queryFields.Pzz);
                htPara.Add("PZH", this.queryFields.Pzh);
                // Rewrites the date entered in the form to yyyy-MM-dd, and writes the result back
                // into QueryFields. Text that Convert.ToDateTime cannot parse throws here and
                // reaches the completed handler as e.Error.
                if (!string.IsNullOrEmpty(this.queryFields.Pzfsrq))
                {
                    this.queryFields.Pzfsrq = Convert.ToDateTime(this.queryFields.Pzfsrq).ToString("yyyy-MM-dd").ToString();
                }
                htPara.Add("PZRQ", this.queryFields.Pzfsrq);
                e.Result = PzbcMgr.GetBcpzData(htPara);
            });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
            {
                // Closes the progress bar before rethrowing the worker's exception on the UI
                // thread; otherwise the bar would stay open.
                if (e.Error != null)
                {
                    this.CloseProgressBarRequest.Raise(null);
                    throw e.Error;
                }

                DataTable dt = null;
                // Casts to the generic ReturnValue<DataTable>, which is the result type this
                // handler expects from the query call.
                ReturnValue<DataTable> rtVal = e.Result as ReturnValue<DataTable>;
                if (rtVal.Success)
                {
                    dt = rtVal.Data;
                    // Old results are cleared only after a successful query, so after a failure
                    // the previous results stay on screen.
                    this.QueryPzbcList.Clear();
                }
                else
                {
                    this.CloseProgressBarRequest.Raise(null);
                    this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = rtVal.MessageCode + rtVal.Message, ParentWindow = this.Window });
                }

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        Bcpz item = new Bcpz();
                        item.IsSelected = false;
                        item.Id = dr["XH"].ToString();
                        item.Pzfsrq = dr["PZFSRQ"].ToString();
                        item.Kjqj = dr["PZQJ"].ToString();
                        item.Nd = dr["ND"].ToString();
                        item.Pzz = dr["PZZ"].ToString();
                        item.Pzh = dr["PZH"].ToString();
                        item.KmDm = dr["KM_DM"].ToString();
                        item.Zy = dr["ZY"].ToString();
                        if (!string.IsNullOrEmpty(dr["KMXZ"].ToString()))
                        {
                            // Turns the stored code into display text: "J" becomes 借 and any other
                            // non-empty value becomes 贷. An empty KMXZ leaves Pzzl unset.
                            item.Pzzl = dr["KMXZ"].ToString() == "J" ? "借" : "贷";
                        }
                        // decimal.Parse throws if JE is empty or not a number, and that would stop
                        // the loop partway through filling the list.
                        item.Je = decimal.Parse(dr["JE"].ToString());
                        item.FzflId = dr["FZFL_DM"].ToString();
                        item.FzxmId = dr["FZXM_DM"].ToString();
                        // Looks up the subject's full name once for each row, using that row's own
                        // year.
                        item.Kmmc = PzbcMgr.GetDictionaryNameById(item.Nd, "DM_QYKM", "KM_QC", "KM_DM", item.KmDm);
                        this.QueryPzbcList.Add(item);
                    }
                }
                this.CloseProgressBarRequest.Raise(null);
            });
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// 辅助项目选择命令
        /// </summary>
        public ICommand FzxmSelectedCommand
        {
            get
            {
                if (this.fzxmSelectedCommand == null)
                {
                    this.fzxmSelectedCommand = new DelegateCommand<Fzxm>(this.FzxmSelected);
                }
                return this.fzxmSelectedCommand;
            }
        }
        /// <summary>
        /// 辅助核算项目码选择
        /// </summary>
        private void FzxmSelected(Fzxm item)
        {
            // A null item, such as when the tree selection is cleared, does nothing.
            if (item != null)
            {
                // Only leaf items can be picked. A node with children shows a message and leaves
                // FzxmId unchanged.
                if (item.Items.Count != 0)
                {
                    this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "请选择末级项目", ParentWindow = this.Window });
                    return;
                }
                this.dataGridSelectedItem.FzxmId = item.FzxmDm;
            }
        }
        /// <summary>
        /// 借贷方向选择命令
        /// </summary>
        public ICommand JdfxSelectedCommand
        {
            get
            {
                if (this.jdfxSelectedCommand == null)
                {
                    this.jdfxSelectedCommand = new DelegateCommand<string>(this.JdfxSelected);
                }
                return this.jdfxSelectedCommand;
            }
        }
        /// <summary>
        /// 借贷方向选择
        /// </summary>
        private void JdfxSelected(string jdfx)
        {
            // An empty or null direction is ignored, so the row keeps its earlier value.
            if (!string.IsNullOrEmpty(jdfx))
            {
                this.dataGridSelectedItem.Pzzl = jdfx;
            }
        }
        /// <summary>
        /// 辅助类选择命令
        /// </summary>
        public ICommand FzflSelectedCommand
        {
            get
            {
                if (this.fzflSelectedCommand == null)
                {
                    this.fzflSelectedCommand = new DelegateCommand<Fzfl>(this.FzflSelected);
                }
                return this.fzflSelectedCommand;
            }
        }
        /// <summary>
        /// 辅助核算类代码选择
        /// </summary>
        private void FzflSelected(Fzfl item)
        {
            if (item != null)
            {
                // An empty code means the placeholder entry was picked.
                if (item.FzxmDm != "")
                {
                    this.dataGridSelectedItem.FzflId = item.FzxmDm;
                    // Sets the category code first, then reloads the item tree for that category
                    // into the same row.
                    this.InitFzxmTreeData(item.FzxmDm);
                }
                else
                {
                    // Picking the placeholder clears the category, the item tree and any item
                    // already chosen, so no item is left that does not belong to the category.
                    this.dataGridSelectedItem.FzflId = "";
                    this.dataGridSelectedItem.FzxmList.Clear();
                    this.dataGridSelectedItem.FzxmId = "";
                }
            }
        }
        /// <summary>
        /// 科目选择命令
        /// </summary>
        public ICommand KmSelectedCommand
        {
            get
            {
                if (this.kmSelectedCommand == null)
                {
                    this.kmSelectedCommand = new DelegateCommand<TreeViewItemModel>(this.KmSelected);
                }
                return this.kmSelectedCommand;
            }
        }
        /// <summary>
        /// 科目选择
        /// </summary>
        private void KmSelected(TreeViewItemModel item)
        {
            if (item != null)
            {
                // A node with children is not allowed. The row's KmDm is set to null so that no
                // parent subject stays on the row.
                if (item.Children.Count > 0)
                {
                    this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "请选择末级科目", ParentWindow = this.Window });
                    this.dataGridSelectedItem.KmDm = null;
                }
                else
                {
                    // For a leaf, only the display name Kmmc is set here. The year is cut from the
                    // project start date directly rather than through GetJznd, so a missing date
                    // is not checked on this path.
                    this.dataGridSelectedItem.Kmmc = PzbcMgr.GetDictionaryNameById(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4), "DM_QYKM", "KM_QC", "KM_DM", item.ID);
                }
            }
        }
        /// <summary>
        /// 增加命令
        /// </summary>
        public ICommand AddCommand
        {
            get
            {
                if (this.addCommand == null)
                {
                    this.addCommand = new DelegateCommand(this.AddRow);
                }
                return this.addCommand;
            }
        }
        /// <summary>
        /// 增加数据行
        /// </summary>
        public void AddRow()
        {
            Bcpz item = new Bcpz();
            // No row is added when the year is missing, and GetJznd has already told the user why
            // when project info exists.
            string nd = this.GetJznd();
            if (string.IsNullOrEmpty(nd))
            {
                return;
            }
            // The new row's date defaults to the last day of the project year. For example, year
            // "2019" gives "2019-12-31".
            item.Pzfsrq = nd + "-12-31";
            this.PzbcList.Add(item);
        }
        /// <summary>
        /// 删除命令
        /// </summary>
        public ICommand DelCommand
        {
            get
            {
                if (this.delCommand == null)
                {
                    this.delCommand = new DelegateCommand(this.DelRow);
                }
                return this.delCommand;
            }
        }
        /// <summary>
        /// 删除数据行
        /// </summary>
        private void DelRow()
        {
            // Always removes the last row, not the selected one. An empty list only shows a
            // message.
            if (this.PzbcList.Count > 0)
            {
                this.PzbcList.RemoveAt(this.PzbcList.Count - 1);
            }
            else
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "没有要删除的数据", ParentWindow = this.Window });
            }
        }
        /// <summary>
        /// 保存命令
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (this.saveCommand == null)
                {
                    this.saveCommand = new DelegateCommand(this.Save);
                }
                return this.saveCommand;
            }
        }
        /// <summary>
        /// 保存凭证
        /// </summary>
        private void Save()
        {
            if (this.PzbcList.Count == 0)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "没有要保存的数据", ParentWindow = this.Window });
                return;
            }
            else
            {
                decimal jf = new decimal(0);
                decimal df = new decimal(0);
                // Holds the voucher key of the first row, and every later row must match it
                // because one save writes one voucher.
                string pzh = string.Empty;
                foreach (Bcpz item in this.PzbcList)
                {
                    // Stops at the first row that fails validation without showing a message here,
                    // so nothing is sent.
                    if (!item.ValidateAll().IsValid) return;
                    if (pzh == "")
                    {
                        pzh = item.Pzz + item.Pzh;
                    }
                    else if (pzh != item.Pzz + item.Pzh)
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "同一条凭证的凭证字号应该相同，请修改后再保存！", ParentWindow = this.Window });
                        return;
                    }
                    // Sums debit and credit amounts. For example, rows J 100, D 60 and D 40 give
                    // jf 100 and df 100, so the voucher balances and the save goes ahead.
                    if (item.Pzzl == "J")
                    {
                        jf += item.Je;
                    }
                    else
                    {
                        df += item.Je;
                    }
                }
                // Amounts are compared as exact decimals, so any difference, however small, blocks
                // the save.
                if (jf != df)
                {
                    this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "凭证借贷金额不平衡，请调整后保存！", ParentWindow = this.Window });
                    return;
                }

                this.ShowProgressBarRequest.Raise(null);
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
                {
                    // Sends a copy of the entry list made with ToList, together with the project
                    // year, from the worker thread.
                    e.Result = PzbcMgr.SaveBcpz(this.PzbcList.ToList<Bcpz>(), this.GetJznd());
                });
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
                {
                    // Closed before checking for an error, so the bar is already gone when the
                    // exception is rethrown.
                    this.CloseProgressBarRequest.Raise(null);
                    if (e.Error != null)
                    {
                        throw e.Error;
                    }
                    ReturnValue rtVal = e.Result as ReturnValue;
                    if (rtVal.Success)
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "保存成功", ParentWindow = this.Window });
                        // The entry grid is cleared only after a successful save, so after a
                        // failure the user can still correct the lines and save again.
                        this.PzbcList.Clear();
                    }
                    else
                    {
                        this.CloseProgressBarRequest.Raise(null);
                        this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = rtVal.Message + rtVal.MessageCode, ParentWindow = this.Window });
                    }
                });
                worker.RunWorkerAsync();
            }
        }
        #endregion

    }
}
