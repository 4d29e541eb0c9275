/*
 * Shows the enterprise accounts mapped to one system account and lets the user delete a mapping.
 * Init takes a Hashtable from ParamsData, titles the form with its XTKM_MC entry, adds the current
 * project's SydKjzz under KJZD_DM, and fills KmdyjgList from KmdyMgr.GetXtkmDzjg. DeleteCommand
 * works on KmdyjgSelectedItem: confirm, delete by QYKM_DM and XTKM_DM, then remove from the list
 * on success.
 */
using System;
using System.Collections.Generic;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using System.Collections.ObjectModel;
using CALRIDEX.PRIVELIX.Application.Entity.Sjzl;
using System.Collections;
using CALRIDEX.PRIVELIX.Application.BLL.Sjzl;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using System.Data;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Sjzl
{
    public class XtKmdyDetailViewModel : ViewModelBase
    {
        private string formTitle;
        private ICommand deleteCommand;

        public string FormTitle
        {
            get
            {
                return formTitle;
            }
            set
            {
                this.formTitle = value;
                RaisePropertyChanged("FormTitle");
            }
        }

        private KmdyDetail kmdyjgSelectedItem;

        public ICommand DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                {
                    deleteCommand = new DelegateCommand(DeleteDygx);
                }
                return deleteCommand;
            }
        }

        /// <summary>
        /// Returns silently when nothing is selected, so the command can be bound without checking
        /// the selection first.
        /// </summary>
        private void DeleteDygx()
        {
            if (kmdyjgSelectedItem != null)
            {
                MessageBoxNotification messageNotifiaction = new MessageBoxNotification
                {
                    Content = "确定要删除此条对照结果吗？",
                    Button = System.Windows.MessageBoxButton.OKCancel,
                    Icon = System.Windows.MessageBoxImage.Question
                };
                messageNotifiaction.ParentWindow = this.Window;
                ShowDialogRequest.Raise(messageNotifiaction);
                // The dialog's Result is checked right after Raise, so it must be filled in before
                // Raise returns. Cancel or closing the box skips the delete.
                if (messageNotifiaction.Result == System.Windows.MessageBoxResult.OK)
                {
                    // Both codes of the selected pair identify the row to delete. Only a positive
                    // count shows the success message and drops the item from the bound list.
                    int result = KmdyMgr.DeleteDzjgByKmDm(new Hashtable() { { "QYKM_DM", kmdyjgSelectedItem.QykmDm }, { "XTKM_DM", kmdyjgSelectedItem.XtkmDm } });
                    if (result > 0)
                    {
                        ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "删除成功", ParentWindow = this.Window });
                        KmdyjgList.Remove(kmdyjgSelectedItem);
                    }
                }
            }
        }
        //已经对应的企业科目集合
        public ObservableCollection<KmdyDetail> KmdyjgList { get; set; }

        public KmdyDetail KmdyjgSelectedItem
        {
            get
            {
                return kmdyjgSelectedItem;
            }
            set
            {
                kmdyjgSelectedItem = value;
                RaisePropertyChanged("KmdyjgSelectedItem");
            }
        }

        public override void Init()
        {
            base.Init();
            // The parameter must be a Hashtable carrying XTKM_MC. Any other ParamsData gives null
            // here, and the next line throws.
            Hashtable hs = this.ParamsData as Hashtable;
            FormTitle = "系统科目——" + hs["XTKM_MC"];
            InitDzjg(hs);
        }

        public XtKmdyDetailViewModel()
        {
            KmdyjgList = new ObservableCollection<KmdyDetail>();
        }

        private void InitDzjg(Hashtable hs)
        {
            // Writes KJZD_DM into the caller's own table. Hashtable.Add throws if the key is
            // already present, for example when the same table is passed in twice.
            hs.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            DataTable dt = KmdyMgr.GetXtkmDzjg(hs);
            // A null table or one without rows leaves the list empty, and no error is shown.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    KmdyDetail kmdy = new KmdyDetail();
                    kmdy.DisplayXtkmDm = dr["DISPLAY_XTKM_DM"].ToString();
                    kmdy.XtkmDm = dr["XTKM_DM"].ToString();
                    kmdy.QykmDm = dr["QYKM_DM"].ToString();
                    // Unlike the enterprise-side view, each row here carries the enterprise
                    // account's code and name, since the system account is fixed by the title.
                    kmdy.QykmMc = dr["QYKM_MC"].ToString();
                    kmdy.Qxdy = "删除对应关系";
                    kmdy.Kmxz = dr["KMXZ"].ToString();
                    KmdyjgList.Add(kmdy);
                }
            }
        }
    }
}
