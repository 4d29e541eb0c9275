/*
 * Loads and saves one customer's basic information for a WPF form, showing a progress bar while
 * background work runs. Init fetches the code lists and the industry and administrative-region
 * trees on a BackgroundWorker, then publishes them and the stored customer record on completion.
 * It maps the record's stored codes to tree nodes to preset the selections. SaveCommand writes the
 * selected nodes' IDs back into the record, validates it, and saves it on another worker. Results
 * and failure messages appear through ShowDialogRequest.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.Customer;
using CALRIDEX.PRIVELIX.Application.BLL.Project;
using CALRIDEX.PRIVELIX.Application.Entity.Customer;
using CALRIDEX.PRIVELIX.Application.Entity.Project;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Win32;
using Application = System.Windows.Application;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Seedwork.Util;
using MessageBox = System.Windows.MessageBox;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Customer
{
    /// <summary>
    /// 客户信息ViewModel
    /// </summary>
    public class CustomerInfoViewModel : ValidatableViewModelBase
    {
        #region 属性

        private int hySelectedIndex;

        /// <summary>
        /// 行业下拉框选中项
        /// </summary>
        public int HYSelectedIndex
        {
            get { return hySelectedIndex; }
            set
            {
                hySelectedIndex = value;
                RaisePropertyChanged("HYSelectedIndex");
            }
        }

        /// <summary>
        /// The one record the form edits; the constructor creates an empty instance so bindings and
        /// Save have an object before Init replaces it with loaded data.
        /// </summary>
        CustomerInfo customerInfo;
        /// <summary>
        /// 基本信息
        /// </summary>
        public CustomerInfo CustomerInfo
        {
            get { return customerInfo; }
            // The setter is private, so the view can only edit fields of the record; it can never
            // swap the whole object.
            private set { customerInfo = value; RaisePropertyChanged("CustomerInfo"); }
        }

        /// <summary>
        /// Each code list below is filled once in Init and only read afterwards.
        /// </summary>
        IList<DMCommon> zclxList;
        /// <summary>
        /// 注册类型列表
        /// </summary>
        public IList<DMCommon> ZCLXList
        {
            get { return zclxList; }
            private set { zclxList = value; RaisePropertyChanged("ZCLXList"); }
        }

        IList<DMCommon> zjlxList;
        /// <summary>
        /// 证件类型列表
        /// </summary>
        public IList<DMCommon> ZJLXList
        {
            get { return zjlxList; }
            private set { zjlxList = value; RaisePropertyChanged("ZJLXList"); }
        }

        IList<DMCommon> zzmcList;
        /// <summary>
        /// 制造名称列表
        /// </summary>
        public IList<DMCommon> ZZMCList
        {
            get { return zzmcList; }
            private set { zzmcList = value; RaisePropertyChanged("ZZMCList"); }
        }

        IList<DMCommon> hsfsList;
        /// <summary>
        /// 核算方式列表
        /// </summary>
        public IList<DMCommon> HSFSList
        {
            get { return hsfsList; }
            private set { hsfsList = value; RaisePropertyChanged("HSFSList"); }
        }

        IList<DMCommon> kjzdList;
        /// <summary>
        /// 会计制度列表
        /// </summary>
        public IList<DMCommon> KJZDList
        {
            get { return kjzdList; }
            private set { kjzdList = value; RaisePropertyChanged("KJZDList"); }
        }

        IList<DMCommon> gdzczjfsList;
        /// <summary>
        /// 固定资产折旧方式列表
        /// </summary>
        public IList<DMCommon> GDZCZJFSList
        {
            get { return gdzczjfsList; }
            private set { gdzczjfsList = value; RaisePropertyChanged("GDZCZJFSList"); }
        }

        IList<DMCommon> dzyhptxfsList;
        /// <summary>
        /// 低值易耗品摊销方式列表
        /// </summary>
        public IList<DMCommon> DZYHPTXFSList
        {
            get { return dzyhptxfsList; }
            private set { dzyhptxfsList = value; RaisePropertyChanged("DZYHPTXFSList"); }
        }

        IList<TreeViewItemModel> hyList;
       /// <summary>
        /// 归属行业列表
        /// </summary>
        public IList<TreeViewItemModel> HYList
        {
            get { return hyList; }
            private set { hyList = value; RaisePropertyChanged("HYList"); }
        }

        /// <summary>
        /// Tree selections are held apart from the record's code fields and are copied into them
        /// only when Save runs.
        /// </summary>
        TreeViewItemModel selectedHY;
        /// <summary>
        /// 选中行业
        /// </summary>
        public TreeViewItemModel SelectedHY
        {
            get { return selectedHY; }
            set
            {
                selectedHY = value;
                RaisePropertyChanged("SelectedHY");
            }
        }

        IList<TreeViewItemModel> scxzqhList;
        /// <summary>
        /// 生产经营地区划列表
        /// </summary>
        public IList<TreeViewItemModel> SCXZQHList
        {
           get { return scxzqhList; }
            set { scxzqhList = value; RaisePropertyChanged("SCXZQHList"); }
        }

        IList<TreeViewItemModel> zcxzqhList;
        /// <summary>
        /// 注册经营地区划列表
        /// </summary>
        public IList<TreeViewItemModel> ZCXZQHList
        {
            get { return zcxzqhList; }
            set { zcxzqhList = value; RaisePropertyChanged("ZCXZQHList"); }
        }

        TreeViewItemModel selectedZCJYXZQH;
        /// <summary>
        /// 选中注册经营地区划
        /// </summary>
        public TreeViewItemModel SelectedZCJYXZQH
        {
            get { return selectedZCJYXZQH; }
            set
            {
                selectedZCJYXZQH = value;
                RaisePropertyChanged("SelectedZCJYXZQH");
            }
        }

        TreeViewItemModel selectedSCJYXZQH;
        /// <summary>
        /// 选中生产经营地区划 
        /// </summary>
        public TreeViewItemModel SelectedSCJYXZQH
        {
            get { return selectedSCJYXZQH; }
            set
            {
                selectedSCJYXZQH = value;
                RaisePropertyChanged("SelectedSCJYXZQH");
            }
        }

        #endregion

        ICommand saveCommand;

        #region 命令

        /// <summary>
        /// 保存命令
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                // The command is created lazily on first access, and that same instance is
                // returned on every later access.
                if (saveCommand == null)
                {
                    saveCommand = new DelegateCommand(() =>
                    {
                        // Only a non-null selection overwrites its code, so an untouched picker
                        // keeps whatever code the record already had.
                        if (selectedHY != null)
                        {
                            customerInfo.HY_DM = selectedHY.ID;
                        }
                        if (selectedSCJYXZQH != null)
                        {
                            customerInfo.SCJY_XZQH_DM = selectedSCJYXZQH.ID;
                        }
                        if (selectedZCJYXZQH != null)
                        {
                            customerInfo.ZCJY_XZQH_DM = selectedZCJYXZQH.ID;
                        }
                        // Validation runs before the progress bar is shown, so invalid input
                        // returns without starting the bar or a worker.
                        if (!customerInfo.ValidateAll().IsValid) return;
                        ShowProgressBarRequest.Raise(null);
                        // SaveCustomerInfo runs off the UI thread; the completed handler is where
                        // results are shown.
                        var bgWorker = new BackgroundWorker();
                        bgWorker.DoWork += (sender, e) =>
                        {
                            e.Result = CustomerMgr.SaveCustomerInfo(customerInfo);
                        };
                        bgWorker.RunWorkerCompleted += (sender, e) =>
                        {
                            // The bar is closed before any error is rethrown or any dialog is
                            // raised, so it does not stay open over either.
                            CloseProgressBarRequest.Raise(null);
                            if (e.Error != null) throw e.Error;
                            var result = e.Result as ReturnValue;
                            // A non-null ReturnValue whose Success is true shows the fixed success
                            // text; every other case shows the result's Message.
                            if (result != null && result.Success)
                            {
                                ShowDialogRequest.Raise(new MessageBoxNotification()
                                {
                                    Content = "保存成功",
                                    ParentWindow = Window
                                });
                            }
                            else
                            {
                                ShowDialogRequest.Raise(new MessageBoxNotification()
                                {
                                    Content = result.Message,
                                    ParentWindow = Window
                                });
                            }
                        };
                        bgWorker.RunWorkerAsync();
                    });
                }
                return saveCommand;
            }
        }

        #endregion
#region 相关方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public CustomerInfoViewModel()
        {
            // A blank record gives the form something to bind to until Init's worker completes.
            customerInfo = new CustomerInfo();
        }

        public override void Init()
        {
            // base.Init runs first, then the lists and record are loaded on a worker.
            base.Init();
            ShowProgressBarRequest.Raise(null);
            var bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (sender, e) =>
            {
                // Backing fields are set directly, so no PropertyChanged is raised from the worker
                // thread; notification is deferred to the completed handler.
                this.zclxList = DMMgr.GetCommonList("ZCLX");
                this.zjlxList = DMMgr.GetCommonList("ZJLX");
                this.zzmcList = DMMgr.GetCommonList("ZZMC");
                this.hsfsList = DMMgr.GetCommonList("HSFS");
                this.kjzdList = DMMgr.GetCommonList("KJZD");
                this.gdzczjfsList = DMMgr.GetCommonList("GDZCZJFS");
                this.dzyhptxfsList = DMMgr.GetCommonList("DZYHPTXFS");
                this.hyList = Utils.ConvertFromNoTree(DMMgr.GetHYDMList());
                this.scxzqhList = Utils.ConvertFromNoTree(DMMgr.GetXZQHDMList());
                // The registration region list comes from DeepClone of the production region list
                // rather than a second fetch, and the two pickers bind to these two fields.
                this.zcxzqhList = scxzqhList.DeepClone();
                // The loaded record is passed as the worker result, not stored in a field, and is
                // unpacked in the completed handler.
                e.Result = CustomerMgr.GetCustomerInfo();
            };
            bgWorker.RunWorkerCompleted += (sender, e) =>
            {
                // On failure the bar is closed and the worker's exception is rethrown in the
                // completed handler.
                if (e.Error != null)
                {
                    CloseProgressBarRequest.Raise(null);
                    throw e.Error;
                }
                // Reassigning each field through its property raises PropertyChanged; the setters
                // do not compare old and new values, so assigning a field to itself still notifies
                // the bindings.
                this.ZCLXList = this.zclxList;
                this.ZJLXList = this.zjlxList;
                this.ZZMCList = this.zzmcList;
                this.HSFSList = this.hsfsList;
                this.KJZDList = this.kjzdList;
                this.GDZCZJFSList = this.gdzczjfsList;
                this.DZYHPTXFSList = this.dzyhptxfsList;
                this.HYList = this.hyList;
                this.SCXZQHList = this.scxzqhList;
                this.ZCXZQHList = this.zcxzqhList;

                var result = e.Result as ReturnValue<CustomerInfo>;
                if (result != null && result.Success)
                {
                    // The record is replaced first because the three lookups below read codes from
                    // the new customerInfo.
                    CustomerInfo = result.Data;

                    // Each stored code is matched against its own tree; a code with no matching
                    // node yields a null selection, which Save then leaves alone.
                    SelectedHY = GetItemByID(this.hyList, customerInfo.HY_DM);
                    SelectedZCJYXZQH = GetItemByID(this.zcxzqhList, customerInfo.ZCJY_XZQH_DM);
                    SelectedSCJYXZQH = GetItemByID(this.scxzqhList, customerInfo.SCJY_XZQH_DM);
                    CloseProgressBarRequest.Raise(null);
                }
                else
                {
                    CloseProgressBarRequest.Raise(null);
                    ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = result.Message,
                        ParentWindow = Window
                    });
                }
            };
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        ///  根据ID递归获取节点元素
        /// </summary>
        private TreeViewItemModel GetItemByID(IList<TreeViewItemModel> treeViewItemModels, string id)
        {
            // Depth-first, pre-order search returning the first node whose ID equals id; a
            // matching parent is returned before its children are checked.
            foreach (var treeViewItemModel in treeViewItemModels)
            {
                if (treeViewItemModel.ID == id)
                {
                    return treeViewItemModel;
                }
                else if (treeViewItemModel.Children != null && treeViewItemModel.Children.Count > 0)
                {
                    // Children are searched only when the list is non-null and non-empty. For
                    // example, searching "11" in a root "1" whose child is "11" skips the root,
                    // recurses into its children, and returns the child.
                    var tempItem = GetItemByID(treeViewItemModel.Children, id);
                    if (tempItem != null) return tempItem;
                }
            }
            // Null is returned when nothing matches, including when the list is empty.
            return null;
        }
#endregion
    }
}
