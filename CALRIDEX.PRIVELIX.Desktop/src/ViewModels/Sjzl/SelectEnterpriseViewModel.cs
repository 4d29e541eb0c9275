/*
 * Lets the user pick one enterprise from those whose project numbers were passed in as a
 * List<string> through ParamsData, and hands back the chosen number as Result. InitList keeps only
 * those entries from OffsetSummaryMgr.GetOtherEnterpises whose NumberProject appears in the
 * received list. It keys them by project number with the company name as the value and preselects
 * the first one. OK stores the selected key and closes the window, while Cancel closes without
 * setting Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.Zwtz;
using CALRIDEX.PRIVELIX.Application.Entity.Zwtz;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Sjzl
{
    public class SelectEnterpriseViewModel : ViewModelBase
    {
        private ICommand okCommand;
        public ICommand OKCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new DelegateCommand(OK);
                }
                return okCommand;
            }
        }
        private void OK()
        {
            // If the list was empty, nothing was preselected, so SelectedEnterprise is the default
            // pair and Result becomes null.
            this.Result = SelectedEnterprise.Key;
            this.Window.Close();
        }

        private ICommand cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new DelegateCommand(Cancel);
                }
                return cancelCommand;
            }
        }
        private void Cancel()
        {
            this.Window.Close();
        }
        //存储其他企业列表
        public Dictionary<string, string> EnterpriseList { get; set; }
        private KeyValuePair<string, string> selectedEnterprise;
        //当前选中的企业
        public KeyValuePair<string, string> SelectedEnterprise
        {
            get
            {
                return selectedEnterprise;
            }
            set
            {
                selectedEnterprise = value;
                RaisePropertyChanged("SelectedEnterprise");
            }
        }

        public SelectEnterpriseViewModel()
        {
            EnterpriseList = new Dictionary<string, string>();
        }

        public override void Init()
        {
            base.Init();
            InitList();
        }

        private void InitList()
        {
            List<string> receivedList = this.ParamsData as List<string>;
            // A ParamsData that is not a List<string>, or an empty list, leaves EnterpriseList
            // empty without querying enterprises.
            if (receivedList == null || receivedList.Count == 0)
                return;
            List<EnterpriseInfo> enterpriseList = OffsetSummaryMgr.GetOtherEnterpises();
            foreach (var enterprise in enterpriseList)
            {
                if(receivedList.Contains(enterprise.NumberProject))
                {
                    // Dictionary.Add throws if two returned enterprises share a NumberProject.
                    EnterpriseList.Add(enterprise.NumberProject, enterprise.CompanyName);
                }
            }
            if(EnterpriseList.Count>0)
            {
                // Preselects the first entry in the dictionary's enumeration, so OK works without
                // an explicit choice.
                SelectedEnterprise = EnterpriseList.First();
            }
        }
    }
}
