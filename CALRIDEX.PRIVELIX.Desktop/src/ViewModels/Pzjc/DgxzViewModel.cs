/*
 * Loads a table from PzjcMgr.getJzzg on Init, links its rows to one another by code, and exposes
 * as Root a bound view showing only the rows whose PARENT_BBZLDM is '06'; DgxzCommand hands a
 * string parameter to selectDgFun.
 */
using System;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using System.Data;
using CALRIDEX.PRIVELIX.Application.BLL.Pzjc;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Pzjc
{
    public class DgxzViewModel : ViewModelBase
    {
        private DataSet ds_dg;
        private DataTable dt_dg;
        private ICommand dgxzCommand;
        public DataView root;

        public DataView Root
        {
            get
            {
                return root;
            }
            set
            {
                this.root = value;
                RaisePropertyChanged("Root");
            }
        }

        public ICommand DgxzCommand
        {
            get
            {
                if (dgxzCommand == null)
                {
                    dgxzCommand = new DelegateCommand<string>(selectDgFun);
                }
                return dgxzCommand;
            }
        }

        public override void Init()
        {
            base.Init();
            InitDg();
        }

        private void InitDg()
        {
            // Only the first table of the returned set is used, and a set with no tables makes
            // Tables[0] throw.
            ds_dg = PzjcMgr.getJzzg();
            dt_dg = ds_dg.Tables[0];
            // The "Parents" relation ties each row's BBZL_DM to the rows whose PARENT_BBZLDM
            // matches it. Passing false creates no constraints, so a parent code with no matching
            // row is not rejected.
            ds_dg.Relations.Add("Parents", dt_dg.Columns["BBZL_DM"], dt_dg.Columns["PARENT_BBZLDM"], false);
            Root = new DataView(dt_dg);
            Root.RowFilter = "[PARENT_BBZLDM]='06'";
        }

        public void selectDgFun(String param)
        {

        }
    }
}
