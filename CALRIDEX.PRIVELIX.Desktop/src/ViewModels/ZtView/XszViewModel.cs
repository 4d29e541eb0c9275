/*
 * Drives a detail-ledger query by subject. Init loads a subject tree into Root, the year list and
 * the two period lists, then sets default selections. ClickKM and CxClick each collect the year,
 * period range, voucher date range, amount range, TDR and summary text into a Hashtable for
 * ZtViewMgr.GetXszJcxx, and show the returned table through Dt_Zzxx. CzClick clears the text
 * filters, and Click opens the voucher of the selected row Drv in a modal window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CALRIDEX.PRIVELIX.Application.BLL;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.MyCommands;
using Microsoft.Practices.Prism.Commands;
using System.Data;
using System.Windows;
using System.Collections.ObjectModel;

using CALRIDEX.PRIRORIO.WPF.MVVM;

using CALRIDEX.PRIVELIX.Desktop;
using CALRIDEX.PRIVELIX.Desktop.Views.ZtView;



namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView
{
    public class XszViewModel : ViewModelBase
    {
        /// <summary>
        /// 企业科目代码的数据集
        /// </summary>
        DataSet ds_qykm;
        /// <summary>
        /// 企业科目代码的数据表
        /// </summary>
        DataTable dt_qykm;
        /// <summary>
        /// The public field and the property share storage. Writing the field directly raises no
        /// PropertyChanged, while assigning Root does.
        /// </summary>
        public DataView root;
        public DataView Root
        {
            get { return root; }
            set
            {
                root = value;
                RaisePropertyChanged("Root");
            }
        }


        /// <summary>
        /// 选中的行
        /// </summary>
        public DataRowView Drv { get; set; }

        /// <summary>
        /// Result grid source, replaced whole by each ClickKM and CxClick.
        /// </summary>
        private DataTable dt_Zzxx;
        public DataTable Dt_Zzxx
        {
            get { return dt_Zzxx; }
            set
            {
                dt_Zzxx = value;
                RaisePropertyChanged("Dt_Zzxx");
            }
        }

        /// <summary>
        /// Years from GetKJND. This view keeps the full list, and Init defaults SelectKJND to its
        /// first row.
        /// </summary>
        private DataTable dt_kjnd;
        public DataTable Dt_kjnd
        {
            get { return dt_kjnd; }
            set
            {
                dt_kjnd = value;
                RaisePropertyChanged("Dt_kjnd");
            }
        }
        /// <summary>
        /// Start and end periods, sent as kjqjq and kjqjz. They stay 0 until Init sets them to 1
        /// and 12.
        /// </summary>
        private int selkjqja;
        private int selkjqjb;
        /// <summary>
        /// 选择的会计起止
        /// </summary>
        public int Selkjqja
        {
            get { return selkjqja; }
            set
            {
                selkjqja = value;
                RaisePropertyChanged("Selkjqja");
            }
        }
        /// <summary>
        /// 选择的会计起止
        /// </summary>
        public int Selkjqjb
        {
            get { return selkjqjb; }
            set
            {
                selkjqjb = value;
                RaisePropertyChanged("Selkjqjb");
            }
        }

        /// <summary>
        /// 可选的会计期间起止
        /// </summary>
        public ObservableCollection<int> kjqja = new ObservableCollection<int>();
        /// <summary>
        /// Filled by InitKjqj: kjqja runs 1 to 12 and kjqjb runs 12 to 1, so the first entries give
        /// the full-year default.
        /// </summary>
        public ObservableCollection<int> kjqjb = new ObservableCollection<int>();
        public ObservableCollection<int> KJQJA
        {
            get { return kjqja; }
            set
            {
                kjqja = value;
            }
        }
        /// <summary>
        /// 可选的会计期间起止
        /// </summary>
        public ObservableCollection<int> KJQJB
        {
            get { return kjqjb; }
            set
            {
                kjqjb = value;
            }
        }

        /// <summary>
        /// 基本信息
        /// </summary>
        public DataTable dt_jcxx { get; set; }

        public DataRowView SelectKJND
        {
            get { return selectKJND; }
            set
            {
                selectKJND = value;
                RaisePropertyChanged("SelectKJND");
            }
        }



        private MyDelegateCommand textBlockCommand;
        private DataRowView selectKJND;

        private string currentOption;
        public string CurrentOption
        {
            get { return currentOption; }
            set
            {
                // Null is ignored, so a binding that clears its selection leaves the last option
                // in place. No change notification is raised.
                if (value != null)
                {
                    currentOption = value;
                }
            }
        }



        /// <summary>
        /// Voucher date range as typed text. Queries parse each bound with DateTime.Parse using the
        /// current culture and send it as yyyy-MM-dd; text that can't be read makes Parse throw
        /// FormatException.
        /// </summary>
        private string pzrqs;
        public string PZRQS
        {
            get { return pzrqs; }
            set
            {
                pzrqs = value;
                RaisePropertyChanged("PZRQS");
            }
        }
        private string pzrqe;
        public string PZRQE
        {
            get { return pzrqe; }
            set
            {
                pzrqe = value;
                RaisePropertyChanged("PZRQE");
            }
        }
        /// <summary>
        /// Amount bounds, sent as raw strings, including null until set; nothing here parses them.
        /// </summary>
        private string pzjes;
        public string PZJES
        {
            get { return pzjes; }
            set
            {
                pzjes = value;
                RaisePropertyChanged("PZJES");
            }
        }
        private string pzjee;
        public string PZJEE
        {
            get { return pzjee; }
            set
            {
                pzjee = value;
                RaisePropertyChanged("PZJEE");
            }
        }
        private string tdr;
        public string TDR
        {
            get { return tdr; }
            set
            {
                tdr = value;
                RaisePropertyChanged("TDR");
            }
        }


        private ICommand clickCommand;
        private ICommand czCommand;
        private ICommand cxCommand;

        private string zy;
        public string ZY
        {
            get { return zy; }
            set
            {
                zy = value;
                RaisePropertyChanged("ZY");
            }
        }
        /// <summary>
        /// 点击科目文字链接命令
        /// </summary>
        public MyDelegateCommand TextBlockCommand
        {
            get
            {
                if (textBlockCommand == null)
                {
                    textBlockCommand = new MyDelegateCommand();
                    textBlockCommand.ExecuteAction = ClickKM;
                }
                return textBlockCommand;
            }
        }



        public ICommand ClickCommand
        {
            get
            {
                if (clickCommand == null)
                    clickCommand = new DelegateCommand(Click);
                return clickCommand;
            }
        }
        public ICommand CzCommand
        {
            get
            {
                if (czCommand == null)
                {
                    czCommand = new DelegateCommand(CzClick);
                }
                return czCommand;
            }
        }
        public ICommand CxCommand
        {
            get
            {
                if (cxCommand == null)
                {
                    cxCommand = new DelegateCommand(CxClick);
                }
                return cxCommand;
            }
        }
        public override void Init()
        {
            base.Init();
            // If the first InitQykm call throws KeyNotFoundException it is called once more; a
            // second exception of that kind propagates out of Init.
            try
            {
                InitQykm();
            }
            catch (KeyNotFoundException)
            {
                InitQykm();
            }
            InitKjnd();
            InitKjqj();
            // With no imported years the user is prompted and the defaults below stay unset, so
            // period bounds remain 0.
            if (dt_kjnd == null || dt_kjnd.Rows.Count == 0)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先进行账套数据导入", ParentWindow = this.Window });
                return;
            }
            Selkjqja = kjqja.FirstOrDefault<int>();
            Selkjqjb = kjqjb.FirstOrDefault<int>();
            SelectKJND = dt_kjnd.DefaultView[0];

            Application.BLL.ZtManager.ZtMgr.GetBcPzxx();
        }

        private void InitQykm()
        {
            ds_qykm = ZtViewMgr.GetDtQykm("2009", "006");
            dt_qykm = ds_qykm.Tables[0];
            // Links each KM_DM to child rows through SJ_KM_DM, with no constraints. Root shows the
            // rows whose parent code is 'Root'.
            ds_qykm.Relations.Add("Parents", dt_qykm.Columns["KM_DM"], dt_qykm.Columns["SJ_KM_DM"], false);
            Root = new DataView(dt_qykm);
            Root.RowFilter = "[SJ_KM_DM]='Root'";
        }
        private void InitKjnd()
        {
            Dt_kjnd = ZtViewMgr.GetKJND();
        }
        private void InitKjqj()
        {
            for (int i = 1; i <= 12; i++)
            {
                kjqja.Add(i);
                kjqjb.Add(13 - i);
            }
        }

        /// <summary>
        /// 点击科目
        /// </summary>
        /// <param name="parameter"></param>
        public void ClickKM(object parameter)
        {
            // An empty or non-string parameter sends no kmdm key.
            string kmdm = parameter as string;
            Hashtable paraHa = new Hashtable();
            if (!string.IsNullOrEmpty(kmdm))
            {
                paraHa.Add("kmdm", kmdm);
            }
            // selectKJND is set only when years exist, so with no imported data no year is sent.
            if (selectKJND != null && !string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                paraHa.Add("kjnd", selectKJND.Row["ND"].ToString());
            }
            // Periods are always sent, as ints.
            paraHa.Add("kjqjq", selkjqja);
            paraHa.Add("kjqjz", selkjqjb);

            // An empty date is sent as an empty string, so both date keys are always present.
            if (!string.IsNullOrEmpty(pzrqs))
            {
                paraHa.Add("pzrqs", DateTime.Parse(pzrqs).ToString("yyyy-MM-dd"));
            }
            else
            {
                paraHa.Add("pzrqs", string.Empty);
            }
            if (!string.IsNullOrEmpty(pzrqe))
            {
                paraHa.Add("pzrqe", DateTime.Parse(pzrqe).ToString("yyyy-MM-dd"));
            }
            else
            {
                paraHa.Add("pzrqe", string.Empty);
            }
            // Amounts, TDR and summary are passed through unchanged, null included.
            paraHa.Add("pzjes", pzjes);
            paraHa.Add("pzjee", pzjee);
            paraHa.Add("tdr", tdr);
            paraHa.Add("zy", zy);
            Dt_Zzxx = ZtViewMgr.GetXszJcxx(paraHa);
        }

        public void Click()
        {
            DataRowView drv = Drv;
            string pzzh = drv.Row["PZZH"].ToString();
            string pzfsrq = drv.Row["PZFSRQ"].ToString();
            // Drv must be non-null. A row with no voucher number makes the click do nothing, with
            // no message.
            if (string.IsNullOrEmpty(pzzh))
            {
                return;
            }
            ShowWindowRequest.Raise(new WindowOption()
            {
                ID = "PzView",
                IsModalWindow = true,
                ParentWindow = this.Window,
                Content = new Hashtable() { { "pzh", pzzh }, { "pzfsrq", pzfsrq } }
            });
        }

        public void CzClick()
        {
            // Clears only the text filters. Year, periods and the grid keep their values, and no
            // query is rerun.
            PZRQS = string.Empty;
            PZRQE = string.Empty;
            TDR = string.Empty;
            PZJES = string.Empty;
            PZJEE = string.Empty;
            ZY = string.Empty;
        }

        public void CxClick()
        {
            // Builds the same parameters as ClickKM but never adds a kmdm key.
            Hashtable paraHa = new Hashtable();
            if (selectKJND != null && !string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                paraHa.Add("kjnd", selectKJND.Row["ND"].ToString());
            }
            paraHa.Add("kjqjq", selkjqja);
            paraHa.Add("kjqjz", selkjqjb);

            if (!string.IsNullOrEmpty(pzrqs))
            {
                paraHa.Add("pzrqs", DateTime.Parse(pzrqs).ToString("yyyy-MM-dd"));
            }
            else
            {
                paraHa.Add("pzrqs", string.Empty);
            }
            if (!string.IsNullOrEmpty(pzrqe))
            {
                paraHa.Add("pzrqe", DateTime.Parse(pzrqe).ToString("yyyy-MM-dd"));
            }
            else
            {
                paraHa.Add("pzrqe", string.Empty);
            }
            paraHa.Add("pzjes", pzjes);
            paraHa.Add("pzjee", pzjee);
            paraHa.Add("tdr", tdr);
            paraHa.Add("zy", zy);
            Dt_Zzxx = ZtViewMgr.GetXszJcxx(paraHa);


        }
    }
}
