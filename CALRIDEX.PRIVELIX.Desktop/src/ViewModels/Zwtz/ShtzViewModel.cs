/*
 * Backs a voucher entry screen with two lists: PztzList holds the lines being entered or edited,
 * and QueryPztzList holds query results whose IsSelected flags drive the update, delete and
 * select-all commands. Entry lines come from AddPztz, from ReadExcelData via ImpExcel, or from
 * QueryUpdateData when one selected Pzh is loaded for editing. SavePztz checks that the J-side
 * total equals the total of all other lines, saves on a BackgroundWorker through ShtzMgr.SaveShtz,
 * then clears the entry list and reruns QueryData. YyyjBm is shared by the reference window,
 * saving and loading: several paths reset it to empty, and it is filled with a new GUID string
 * when empty. Query, save and import raise ShowProgressBarRequest before starting their worker and
 * CloseProgressBarRequest in its completed handler.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.Zwtz;
using CALRIDEX.PRIVELIX.Application.Entity.Zwtz;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Data;
using System.Windows.Input;
using System.Windows.Forms;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Zwtz
{
    public class ShtzViewModel : ViewModelBase
    {
        /// <summary>
        /// Each command below is created on the first read of its property and then kept, so every
        /// later read returns the same instance.
        /// </summary>
        ICommand addCommand;
        public ICommand AddCommand
        {
            get
            {
                if (addCommand == null)
                    addCommand = new DelegateCommand(AddPztz);
                return addCommand;
            }
        }

        ICommand saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                    saveCommand = new DelegateCommand(SavePztz);
                return saveCommand;
            }
        }

        ICommand impCommand;
        public ICommand ImpCommand
        {
            get
            {
                if (impCommand == null)
                    impCommand = new DelegateCommand(ImpExcel);
                return impCommand;
            }
        }

        ICommand delRowCommand;
        public ICommand DelRowCommand
        {
            get
            {
                if (delRowCommand == null)
                    delRowCommand = new DelegateCommand(DelRow);
                return delRowCommand;
            }
        }

        /// <summary>
        /// The string command parameter is passed straight to KmxzSelected.
        /// </summary>
        ICommand kmxzSelectedCommand;
        public ICommand KmxzSelectedCommand
        {
            get
            {
                if (kmxzSelectedCommand == null)
                    kmxzSelectedCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<string>(KmxzSelected);
                return kmxzSelectedCommand;
            }
        }

        /// <summary>
        /// The command parameter is the tree node the user picked, passed to XtkmSelected.
        /// </summary>
        ICommand kmSelectedCommand;
        public ICommand KmSelectedCommand
        {
            get
            {
                if (kmSelectedCommand == null)
                    kmSelectedCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<TreeViewItemModel>(XtkmSelected);
                return kmSelectedCommand;
            }
        }

        ICommand queryCommand;
        public ICommand QueryCommand
        {
            get
            {
                if (queryCommand == null)
                    queryCommand = new DelegateCommand(QueryData);
                return queryCommand;
            }
        }

        ICommand allSelectedCommand;
        public ICommand AllSelectedCommand
        {
            get
            {
                if (allSelectedCommand == null)
                    allSelectedCommand = new DelegateCommand(SelectAll);
                return allSelectedCommand;
            }
        }

        ICommand deleteDataCommand;
        public ICommand DeleteDataCommand
        {
            get
            {
                if (deleteDataCommand == null)
                    deleteDataCommand = new DelegateCommand(DeleteData);
                return deleteDataCommand;
            }
        }

        ICommand updateDataCommand;
        public ICommand UpdateDataCommand
        {
            get
            {
                if (updateDataCommand == null)
                    updateDataCommand = new DelegateCommand(UpdateData);
                return updateDataCommand;
            }
        }

        ICommand xinZengCommand;
        public ICommand XinZengCommand
        {
            get
            {
                if (xinZengCommand == null)
                    xinZengCommand = new DelegateCommand(XinZeng);
                return xinZengCommand;
            }
        }

        ICommand selectedSamePzzhCommand;
        public ICommand SelectedSamePzzhCommand
        {
            get
            {
                if (selectedSamePzzhCommand == null)
                    selectedSamePzzhCommand = new DelegateCommand(SelectedSamePzzh);
                return selectedSamePzzhCommand;
            }
        }

        /// <summary>
        /// Copies the IsSelected state of PzcxSelectedItem to every query row whose Pzz plus Pzh
        /// string equals that row's. For example, with an empty Pzz and Pzh "12" the key is "12",
        /// and every row with that key follows the clicked row. PzcxSelectedItem is read without a
        /// null check, so it must be set first.
        /// </summary>
        private void SelectedSamePzzh()
        {
            string pzzPzh = pzcxSelectedItem.Pzz + pzcxSelectedItem.Pzh;
            foreach (var item in QueryPztzList)
            {
                if (item.Pzz + item.Pzh == pzzPzh)
                {
                    item.IsSelected = pzcxSelectedItem.IsSelected;
                }
            }
        }

        ICommand yyyjCommand;
        public ICommand YyyjCommand
        {
            get
            {
                if (yyyjCommand == null)
                    yyyjCommand = new DelegateCommand(YyjjFun);
                return yyyjCommand;
            }
        }

        /// <summary>
        /// Key shared by the reference window, SavePztz and QueryUpdateData. Empty means no key
        /// yet. YyjjFun and the save worker fill it with a new GUID string. XinZeng, AddPztz, a
        /// successful save and a finished import reset it to "". QueryUpdateData overwrites it from
        /// the YYBM column.
        /// </summary>
        public string YyyjBm;

        /// <summary>
        /// Makes sure a key exists before the modal window opens, so the window and a later
        /// SavePztz use the same value while nothing resets it in between.
        /// </summary>
        private void YyjjFun()
        {
            if (string.IsNullOrEmpty(YyyjBm))
            {
                YyyjBm = Guid.NewGuid().ToString();
            }

            // The key is handed to the window in a Hashtable under "YYBM", sent as the option's
            // Content.
            Hashtable parameters = new Hashtable();
            parameters.Add("YYBM", YyyjBm);
            WindowOption option = new WindowOption()
            {
                ID = "YyyjView",
                IsModalWindow = true,
                Title = "引用依据",
                ParentWindow = this.Window,
                Content = parameters,
            };
            this.ShowWindowRequest.Raise(option);
        }
        /// <summary>
        /// Starts a new entry: shows the add panel, hides the edit panel, and empties both the
        /// entry lines and the key, so nothing from a previously loaded voucher is carried over.
        /// </summary>
        private void XinZeng()
        {
            YyyjBm = "";
            AddPanelVisibility = Visibility.Visible;
            EditPanelVisibility = Visibility.Collapsed;
            PztzList.Clear();
        }

        /// <summary>
        /// Editing is allowed for exactly one Pzh at a time. The loop takes the first selected
        /// row's Pzh and aborts with a message on the first selected row with a different one. For
        /// example, selected Pzh values "5" and "5" load voucher "5", while "5" and "6" stop here.
        /// Only Pzh is compared, not Pzz.
        /// </summary>
        private void UpdateData()
        {
            var selectData = QueryPztzList.Where(t => t.IsSelected == true).ToList();
            if (selectData.Count() > 0)
            {
                string pzh = "";
                foreach (var item in selectData)
                {
                    if (pzh == "")
                    {
                        pzh = item.Pzh;
                    }
                    else if (item.Pzh != pzh)
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "请选择一笔账调数据进行修改！不允许同时修改多笔账调数据！",
                            ParentWindow = this.Window
                        });
                        return;
                    }
                }

                // The first tab is selected and the edit panel shown only after a single Pzh has
                // been confirmed.
                TabSelectedIndex = 0;
                QueryUpdateData(pzh);
                AddPanelVisibility = Visibility.Collapsed;
                EditPanelVisibility = Visibility.Visible;
            }
            else
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请选择要修改的数据",
                    ParentWindow = this.Window
                });
            }
        }

        /// <summary>
        /// Loads one voucher into PztzList for editing. It uses the same filter keys as QueryData,
        /// with only PZH set. PztzList is cleared only when the call succeeds; on failure the
        /// current entry lines are kept and nothing is added.
        /// </summary>
        private void QueryUpdateData(string pzh)
        {
            // Clearing SelectedFlag makes the next SelectAll select every row instead of clearing
            // them.
            SelectedFlag = false;
            var result = ShtzMgr.GetShtzData(new Hashtable() {
                { "USERBM", AppContext.CurrentUser.UserID},
                { "XMBM", AppContext.CurrentTODO["XMBM"]},
                { "SWSBM", AppContext.CurrentUser.EnterpriseID},
                { "PZH", pzh}
                });
            DataTable dtQueryData = null;
            if (result.Success)
            {
                dtQueryData = result.Data;
                this.PztzList.Clear();
            }
            if (dtQueryData != null && dtQueryData.Rows.Count > 0)
            {
                // The subject table is fetched once per load and scanned for each data row to
                // build KmMc.
                var dtXtkm = ShtzMgr.GetXtkm();
                foreach (DataRow dr in dtQueryData.Rows)
                {
                    Pztz item = new Pztz();
                    item.IsSelected = false;
                    item.Xh = dr["XH"].ToString();
                    item.Pzfsrq = dr["PZFSRQ"].ToString();
                    item.Pzz = dr["PZZ"].ToString();
                    item.Pzh = dr["PZH"].ToString();
                    item.KmDm = dr["KM_DM"].ToString();
                    item.Zy = dr["ZY"].ToString();
                    // Kmxz keeps the raw column value here, unlike QueryData, which turns it into
                    // display text; SavePztz compares it with "J".
                    item.Kmxz = dr["KMXZ"].ToString();
                    // decimal.Parse throws a FormatException on an empty or non-numeric JE value,
                    // and nothing in this method catches it.
                    item.Je = decimal.Parse(dr["JE"].ToString());
                    item.KmMc = "";
                    // This scan has no break, so if several subject rows share the code, the last
                    // match sets KmMc, in the form "(code)short name".
                    foreach (DataRow xtkm in dtXtkm.Rows)
                    {
                        if (xtkm["DISPLAY_XTKM_DM"].ToString() == item.KmDm)
                        {
                            item.KmMc = "(" + xtkm["DISPLAY_XTKM_DM"].ToString() + ")" + xtkm["XTKM_JC"].ToString();
                        }
                    }
                    // Read for every row, including skipped ones, so the YYBM of the last row in
                    // the table is the one kept.
                    YyyjBm = dr["YYBM"].ToString();
                    // Rows whose SFZDJZ is "Y" are left out of the entry list and so are not sent
                    // again by SavePztz.
                    if (dr["SFZDJZ"].ToString() != "Y")
                    {
                        this.PztzList.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Index of the selected tab. It starts at 0 and UpdateData sets it back to 0.
        /// </summary>
        private int tabSelectedIndex;
        public int TabSelectedIndex
        {
            get
            {
                return tabSelectedIndex;
            }
            set
            {
                tabSelectedIndex = value;
                RaisePropertyChanged("TabSelectedIndex");
            }
        }

        /// <summary>
        /// The setters of the add and edit panel visibilities are always called as an opposite
        /// pair: by the constructor and XinZeng for adding, and by UpdateData for editing.
        /// </summary>
        private Visibility addPanelVisibility;
        public Visibility AddPanelVisibility
        {
            get
            {
                return addPanelVisibility;
            }
            set
            {
                addPanelVisibility = value;
                RaisePropertyChanged("AddPanelVisibility");
            }
        }

        private Visibility editPanelVisibility;
        public Visibility EditPanelVisibility
        {
            get
            {
                return editPanelVisibility;
            }
            set
            {
                editPanelVisibility = value;
                RaisePropertyChanged("EditPanelVisibility");
            }
        }

        /// <summary>
        /// Deletes the selected query rows after a confirmation. confirm.Result is read right after
        /// Raise, so the delete runs only if the notification carries OK by then.
        /// </summary>
        private void DeleteData()
        {
            var selectData = QueryPztzList.Where(t => t.IsSelected == true).ToList();
            if (selectData.Count() > 0)
            {
                var confirm = new MessageBoxNotification();
                confirm.Content = "确定要删除选择的数据吗？";
                confirm.Button = MessageBoxButton.OKCancel;
                confirm.Icon = MessageBoxImage.Question;
                confirm.ParentWindow = this.Window;
                this.ShowDialogRequest.Raise(confirm);
                if (confirm.Result == MessageBoxResult.OK)
                {
                    // All selected rows go to ShtzMgr.DeleteData in one call. Only on success are
                    // the same objects removed from QueryPztzList. On failure the list is left as
                    // it was and the message plus message code are shown.
                    var result = ShtzMgr.DeleteData(selectData);
                    if (result.Success)
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "删除成功",
                            ParentWindow = this.Window
                        });
                        foreach (var item in selectData)
                        {
                            QueryPztzList.Remove(item);
                        }
                    }
                    else
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = result.Message + result.MessageCode,
                            ParentWindow = this.Window
                        });
                        return;
                    }
                }
            }
            else
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请选择要删除的数据",
                    ParentWindow = this.Window
                });
            }
        }
        /// <summary>
        /// Toggle state for SelectAll. QueryData and QueryUpdateData reset it to false, so after a
        /// reload the next toggle selects all rows.
        /// </summary>
        private bool selectedFlag;
        public bool SelectedFlag
        {
            get { return selectedFlag; }
            set
            {
                selectedFlag = value;
                RaisePropertyChanged("SelectedFlag");
            }
        }
        /// <summary>
        /// Alternates between two states. When SelectedFlag is false every query row is selected
        /// and the flag is set; when it is true every row is cleared and the flag is reset. Rows
        /// selected one by one do not change the flag.
        /// </summary>
        private void SelectAll()
        {
            if (!SelectedFlag)
            {
                foreach (Pztz item in QueryPztzList)
                {
                    item.IsSelected = true;
                }
                SelectedFlag = true;
            }
            else
            {
                foreach (Pztz item in QueryPztzList)
                {
                    item.IsSelected = false;
                }
                SelectedFlag = false;
            }

        }

        /// <summary>
        /// Filter values for QueryData. The constructor creates them and the view fills them in.
        /// Pzh, KmDm and Zy are sent as filters. The setter raises no change notification.
        /// </summary>
        private Pztz queryFields;
        public Pztz QueryFields
        {
            get { return queryFields; }
            set { queryFields = value; }
        }
        /// <summary>
        /// Runs the query on a BackgroundWorker. DoWork builds the filter table from AppContext and
        /// queryFields, and the completed handler rebuilds QueryPztzList from the returned table.
        /// </summary>
        private void QueryData()
        {
            SelectedFlag = false;
            this.ShowProgressBarRequest.Raise(null);
            var bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                Hashtable data = new Hashtable();
                data.Add("USERBM", AppContext.CurrentUser.UserID);
                data.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
                data.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
                data.Add("PZH", queryFields.Pzh);
                data.Add("KM_DM", queryFields.KmDm);
                data.Add("ZY", queryFields.Zy);
                e.Result = ShtzMgr.GetShtzData(data);
            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                // A worker exception is rethrown from the completed handler, after the progress
                // bar is closed.
                if (e.Error != null)
                {
                    this.CloseProgressBarRequest.Raise(null);
                    throw e.Error;
                }
                DataTable dtQueryData = null;
                var result = e.Result as ReturnValue<DataTable>;
                // The old rows are cleared only on success. On failure or a null result the old
                // rows stay, and because dtQueryData stays null, the no-data message below is
                // shown too.
                if (result != null && result.Success)
                {
                    dtQueryData = result.Data;
                    this.QueryPztzList.Clear();
                }
                else
                {
                    this.CloseProgressBarRequest.Raise(null);
                }
                if (dtQueryData != null && dtQueryData.Rows.Count > 0)
                {
                    var dtXtkm = ShtzMgr.GetXtkm();
                    foreach (DataRow dr in dtQueryData.Rows)
                    {
                        Pztz item = new Pztz();
                        item.IsSelected = false;
                        item.Xh = dr["XH"].ToString();
                        item.Pzfsrq = dr["PZFSRQ"].ToString();
                        item.Pzz = dr["PZZ"].ToString();
                        item.Pzh = dr["PZH"].ToString();
                        item.KmDm = dr["KM_DM"].ToString();
                        item.Zy = dr["ZY"].ToString();
                        // For display, "J" becomes 借 and any other non-empty value becomes 贷. An
                        // empty value leaves Kmxz at the default of the new Pztz.
                        if (!string.IsNullOrEmpty(dr["KMXZ"].ToString()))
                        {
                            item.Kmxz = dr["KMXZ"].ToString() == "J" ? "借" : "贷";
                        }
                        item.Je = decimal.Parse(dr["JE"].ToString());
                        item.KmMc = "";
                        foreach (DataRow xtkm in dtXtkm.Rows)
                        {
                            if (xtkm["DISPLAY_XTKM_DM"].ToString() == item.KmDm)
                            {
                                item.KmMc = "(" + xtkm["DISPLAY_XTKM_DM"].ToString() + ")" + xtkm["XTKM_JC"].ToString();
                                // Unlike QueryUpdateData, this scan stops at the first matching
                                // subject code.
                                break;
                            }
                        }
                        // Sfcyjs and Sfzdjz are kept on the row here, and rows with SFZDJZ "Y" are
                        // listed, not skipped.
                        item.Sfcyjs = dr["SFCYJS"].ToString();
                        item.Sfzdjz = dr["SFZDJZ"].ToString();
                        this.QueryPztzList.Add(item);
                    }
                }
                else
                {
                    this.CloseProgressBarRequest.Raise(null);
                    this.ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = "查询无数据",
                        ParentWindow = this.Window
                    });
                }
                // On the failure and no-data paths the close request is raised more than once in
                // the same run.
                this.CloseProgressBarRequest.Raise(null);
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Removes only the last line of PztzList, whatever row is selected. For example, with
        /// three lines the third is removed.
        /// </summary>
        private void DelRow()
        {
            if (PztzList.Count > 0)
            {
                PztzList.RemoveAt(PztzList.Count - 1);
            }
            else
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "没有要删除的数据",
                    ParentWindow = this.Window
                });
            }
        }

        /// <summary>
        /// Only leaf subjects may be chosen. A node with children shows a message and clears KmDm
        /// on the current grid row, so dataGridSelectedItem must be set in that case. A null node,
        /// or a leaf, changes nothing here.
        /// </summary>
        private void XtkmSelected(TreeViewItemModel item)
        {
            if (item != null && item.Children.Count > 0)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请选择末级科目",
                    ParentWindow = this.Window
                });
                dataGridSelectedItem.KmDm = null;
            }
        }

        /// <summary>
        /// Writes the chosen key ("J" or "D" from KmxzList) to the current grid row. It does
        /// nothing when no row is selected or the key is empty.
        /// </summary>
        private void KmxzSelected(string kmxz)
        {
            if (dataGridSelectedItem != null && !string.IsNullOrEmpty(kmxz))
            {
                dataGridSelectedItem.Kmxz = kmxz;
            }
        }

        /// <summary>
        /// Checks run in order: the list must not be empty, each line must pass ValidateAll, and
        /// the totals must balance. Lines with Kmxz "J" add to one total and every other line adds
        /// to the other. For example, J 100 against D 60 and D 40 gives 100 = 100 and the save goes
        /// ahead; J 100 against D 60 stops with a message.
        /// </summary>
        private void SavePztz()
        {
            if (PztzList.Count == 0)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "没有要保存的数据",
                    ParentWindow = this.Window
                });
                return;
            }
            decimal borrow = 0;
            decimal debit = 0;
            foreach (Pztz item in PztzList)
            {
                var result = item.ValidateAll();
                if (!result.IsValid)
                {
                    // The first invalid line ends the save with no dialog raised from this method.
                    return;
                }
                if (item.Kmxz == "J")
                {
                    borrow += item.Je;
                }
                else
                {
                    debit += item.Je;
                }
            }
            if (borrow != debit)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "凭证借贷金额不平衡，请调整后保存！",
                    ParentWindow = this.Window
                });
                return;
            }
            this.ShowProgressBarRequest.Raise(null);
            var bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                // A new key is generated when none exists, so every save sends a non-empty YyyjBm
                // even if the reference window was never opened.
                if (string.IsNullOrEmpty(YyyjBm))
                {
                    YyyjBm = Guid.NewGuid().ToString();
                }
                // ToList copies the current lines into a new list for the call, taken on the
                // worker thread.
                e.Result = ShtzMgr.SaveShtz(PztzList.ToList(), YyyjBm);
            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    this.CloseProgressBarRequest.Raise(null);
                    throw e.Error;
                }
                var result = e.Result as ReturnValue;
                // After a successful save, the key and entry lines are cleared and QueryData runs
                // again with the current QueryFields.
                if (result.Success)
                {
                    this.CloseProgressBarRequest.Raise(null);
                    this.ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = "保存成功",
                        ParentWindow = this.Window
                    });
                    YyyjBm = "";
                    PztzList.Clear();
                    QueryData();
                }
                else
                {
                    this.CloseProgressBarRequest.Raise(null);
                    this.ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = result.Message + result.MessageCode,
                        ParentWindow = this.Window
                    });
                    return;
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Adds an empty line dated at the end of the audit year. The year is the first four
        /// characters of QSRQ_Q's string form, followed by "-12-31". Without project info the year
        /// stays "", so the date is just "-12-31". With project info but no QSRQ_Q value, a message
        /// is shown and no line is added.
        /// </summary>
        private void AddPztz()
        {
            string pzfsrq = "";
            if (AppContext.CurrentProjectInfo != null)
            {
                if (AppContext.CurrentProjectInfo.QSRQ_Q.HasValue)
                {
                    pzfsrq = AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
                else
                {
                    this.ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = "项目基本信息中未设置鉴证年度！",
                        ParentWindow = this.Window
                    });
                    return;
                }
            }
            // Each added line clears YyyjBm, so a key set before this call is not used by the next
            // save unless the reference window is opened again.
            YyyjBm = "";
            Pztz pztz = new Pztz();
            pztz.Pzfsrq = pzfsrq + "-12-31";
            PztzList.Add(pztz);
        }

        /// <summary>
        /// Only calls the base Init.
        /// </summary>
        public override void Init()
        {
            base.Init();
        }


        #region 构造函数
        /// <summary>
        /// Creates both lists and the filter object before the view binds, loads the subject tree
        /// once, and starts in add mode on the first tab.
        /// </summary>
        public ShtzViewModel()
        {
            this.PztzList = new ObservableCollection<Pztz>();
            this.QueryPztzList = new ObservableCollection<Pztz>();
            this.queryFields = new Pztz();
            InitXtkmList();
            InitKmxzList();
            tabSelectedIndex = 0;
            AddPanelVisibility = Visibility.Visible;
            EditPanelVisibility = Visibility.Collapsed;
        }
        #endregion

        /// <summary>
        /// "J" and "D" are the keys KmxzSelected writes to Kmxz and SavePztz checks; the values are
        /// what the view shows.
        /// </summary>
        private void InitKmxzList()
        {
            this.KmxzList = new Dictionary<string, string>();
            this.KmxzList.Add("J", "借");
            this.KmxzList.Add("D", "贷");
        }

        /// <summary>
        /// Read-only subject tree built once by InitXtkmList and never refreshed afterwards.
        /// </summary>
        private IList<TreeViewItemModel> xtkmList;
        public IList<TreeViewItemModel> XtkmList
        {
            get { return this.xtkmList; }
        }

        public Dictionary<string, string> KmxzList { get; set; }

        /// <summary>
        /// PztzList is the entry grid and QueryPztzList is the query grid. Their setters raise no
        /// change notification; the constructor sets both.
        /// </summary>
        public ObservableCollection<Pztz> PztzList { get; set; }
        public ObservableCollection<Pztz> QueryPztzList { get; set; }

        /// <summary>
        /// Current row of the entry grid, the row changed by KmxzSelected and XtkmSelected.
        /// </summary>
        private Pztz dataGridSelectedItem;
        public Pztz DataGridSelectedItem
        {
            get { return dataGridSelectedItem; }
            set
            {
                dataGridSelectedItem = value;
                RaisePropertyChanged("DataGridSelectedItem");
            }
        }

        /// <summary>
        /// Current row of the query grid, read by SelectedSamePzzh.
        /// </summary>
        private Pztz pzcxSelectedItem;
        public Pztz PzcxSelectedItem
        {
            get { return pzcxSelectedItem; }
            set
            {
                pzcxSelectedItem = value;
                RaisePropertyChanged("PzcxSelectedItem");
            }
        }

        /// <summary>
        /// ShtzMgr.GetXtkmList returns a flat list, and Utils.ConvertXTKMFromNoTree turns it into
        /// the tree behind XtkmList.
        /// </summary>
        private void InitXtkmList()
        {
            xtkmList = Utils.ConvertXTKMFromNoTree(ShtzMgr.GetXtkmList());
        }


        private void ImpExcel()
        {
            // A Windows Forms dialog. When the user cancels, FileName stays empty and the method
            // returns before any work starts.
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel|*.xlsx;*.xls";
            openFileDialog.ShowDialog();
            if (string.IsNullOrEmpty(openFileDialog.FileName))
            {
                return;
            }

            if (!string.IsNullOrEmpty(openFileDialog.FileName))
            {
                this.ShowProgressBarRequest.Raise(null);
                var bw = new BackgroundWorker();
                bw.DoWork += (sender, e) =>
                {
                    try
                    {
                        var exceltool = new ExcelHelper(openFileDialog.FileName);
                        int snum = exceltool.GetSheetsNum();
                        // Sheets are numbered from 1 to snum. A null sheet is skipped, and each
                        // other sheet is checked and added separately, so an error in one sheet
                        // does not stop earlier sheets from being added.
                        for (int i = 1; i <= snum; i++)
                        {
                            DataTable dt = exceltool.GetDataTableFromExcel(i);
                            if (dt == null)
                                continue;
                            ReadExcelData(dt);
                        }
                    }
                    catch (IOException)
                    {
                        // Any IOException is replaced with one carrying a fixed message about the
                        // file being open or needing to be saved again.
                        e.Result = new IOException("文件读取失败，请检查文件是否正被打开或使用，\n如果文件是由其他软件导出的您可将文件另存为后再进行导入");
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are stored in e.Result instead of escaping the worker. The
                        // completed handler closes the progress bar and shows their message.
                        e.Result = ex;
                    }
                };
                bw.RunWorkerCompleted += (sender, e) =>
                {
                    // The progress bar is closed on every completion, and a message is shown only
                    // when DoWork stored an exception.
                    this.CloseProgressBarRequest.Raise(null);
                    if (e.Result is Exception)
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = ((Exception)e.Result).Message,
                            ParentWindow = this.Window
                        });
                    }
                };
                bw.RunWorkerAsync();
            }
        }



        /// <summary>
        /// Checks one sheet row by row and collects every problem with its row number in one text.
        /// Lines are added only if the whole sheet has no error, so one bad row keeps every row of
        /// that sheet out. The first DataRow is reported as row 2.
        /// </summary>
        private void ReadExcelData(DataTable dtPztz)
        {
            //账调数据都是取当前年的数据
            string pzfsrq = AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);

            StringBuilder error = new StringBuilder();
            int lineNum = 2;
            string preXh = string.Empty;//上一个序号
            decimal borrow = 0;
            decimal debit = 0;
            List<Pztz> items = new List<Pztz>();
            foreach (DataRow dr in dtPztz.Rows)
            {
                bool jyp = true;
                Pztz item = new Pztz();
                item.Pzz = "";//凭证字现在可以为空
                // Pzh goes through Convert.ToInt32, so "007" is stored as "7". A value too large
                // for an int throws OverflowException, which is not caught here and ends in
                // ImpExcel's general handler.
                if (string.IsNullOrEmpty(dr["凭证号"].ToString()))
                {
                    jyp = false;
                    error.Append("第" + lineNum + "行，" + "凭证号不能为空。\n");
                }
                else
                {
                    try
                    {
                        item.Pzh = Convert.ToInt32(dr["凭证号"].ToString()).ToString();
                    }
                    catch (FormatException)
                    {
                        jyp = false;
                        error.Append("第" + lineNum + "行，" + "凭证号应为数字格式。\n");
                    }
                }
                item.Pzfsrq = pzfsrq + "-12-31";
                item.Zy = dr["摘要"].ToString();
                // Any cell containing 借 becomes "J"; every other value, including an empty cell,
                // becomes "D".
                item.Kmxz = dr["借贷"].ToString().Contains("借") ? "J" : "D";
                try
                {
                    //金额可以为空时
                    if (string.IsNullOrEmpty(dr["金额"].ToString()))
                    {
                        item.Je = 0;
                    }
                    else
                    {
                        item.Je = Convert.ToDecimal(dr["金额"].ToString());
                    }
                }
                catch (FormatException)
                {
                    jyp = false;
                    error.Append("第" + lineNum + "行，" + "金额应为数字格式。\n");
                }
                if (string.IsNullOrEmpty(dr["科目名称"].ToString()))
                {
                    jyp = false;
                    error.Append("第" + lineNum + "行，" + "科目名称不能为空。\n");
                }
                else
                {
                    item.KmMc = dr["科目名称"].ToString();
                }

                if (string.IsNullOrEmpty(dr["科目编码"].ToString()))
                {
                    jyp = false;
                    error.Append("第" + lineNum + "行，" + "科目编码不能为空。\n");
                }
                else
                {
                    item.KmDm = dr["科目编码"].ToString();
                }
                // Only rows that passed every check are kept and counted in the totals, so an
                // invalid row's amount is left out of its voucher's balance.
                if (jyp)
                {
                    items.Add(item);
                    // Vouchers are grouped by consecutive equal Pzh. When Pzh changes, the
                    // previous group's totals are compared, then reset and started with this row.
                    // For example, rows 1 J 100, 1 D 100, 2 J 50: at the third row voucher 1
                    // balances, voucher 2 starts at 50 to 0 and fails at the end. The same Pzh in
                    // rows that are not next to each other forms separate groups.
                    if (string.IsNullOrEmpty(preXh) || preXh != item.Pzh)
                    {
                        if (!string.IsNullOrEmpty(preXh))
                        {
                            if (borrow != debit)
                            {
                                error.Append("凭证号为 " + preXh + "的凭证借贷金额不平衡。\n");
                            }
                        }
                        preXh = item.Pzh;
                        borrow = 0;
                        debit = 0;
                        if (item.Kmxz == "J")
                        {
                            borrow += item.Je;
                        }
                        else
                        {
                            debit += item.Je;
                        }
                    }
                    else
                    {
                        if (item.Kmxz == "J")
                        {
                            borrow += item.Je;
                        }
                        else
                        {
                            debit += item.Je;
                        }
                    }
                }
                lineNum++;
            }
            // 最后一张凭证在其末行之后检查
            if (!string.IsNullOrEmpty(preXh) && borrow != debit)
            {
                error.Append("凭证号为 " + preXh + "的凭证借贷金额不平衡。\n");
            }
            // Any collected error is shown in one dialog and nothing from this sheet is added.
            if (error.Length > 0)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = error.ToString(),
                    ParentWindow = this.Window
                });
                return;
            }
            // Runs on the import's worker: the lines are added on the screen's thread, as AddPztz does.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The key is cleared and the imported lines are added after any lines already in
                // PztzList.
                YyyjBm = "";
                foreach (Pztz item in items)
                {
                    PztzList.Add(item);
                }
            }));
        }
    }
}
