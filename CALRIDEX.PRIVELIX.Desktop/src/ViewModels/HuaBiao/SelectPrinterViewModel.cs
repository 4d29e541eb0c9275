/*
 * Drives a dialog where the user ticks tables from the export-and-print menu and picks a printer.
 * Init loads the menu tree from HbMgr, filtered by the current project's FQRQ and CURRENTDATE. It
 * also fills the printer list and preselects the system default printer. OkCommand keeps the
 * dialog open until something is ticked, then stores the printer name and the ticked tables in
 * Result before closing; CloseCommand closes without setting Result. ProjectMainViewModel reads
 * Result when this window closes and prints the tables.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.HuaBiao;
using CALRIDEX.PRIVELIX.Application.Entity.HuaBiao;
using Microsoft.Practices.Prism.Commands;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.HuaBiao
{
    /// <summary>
    /// 打印机选择窗口ViewModel：勾选要导出或打印的表格并选择打印机。
    /// 确定后 Result 为 Hashtable{PRINTER: 打印机名称, MENUS: 勾选的表格}
    /// </summary>
    public class SelectPrinterViewModel : ViewModelBase
    {
        /// <summary>
        /// Tree of menu nodes built by SelectMenuViewModel.BuildMenus; the tick state lives on
        /// these nodes and OkCommand reads it back from here.
        /// </summary>
        private List<HuaBiaoMenu> menus = new List<HuaBiaoMenu>();
        private List<string> printers = new List<string>();
        /// <summary>
        /// Init sets this to the printer name of a new PrinterSettings, which is the system default
        /// printer.
        /// </summary>
        private string selectedPrinter;
        private ICommand okCommand;
        private ICommand closeCommand;

        /// <summary>
        /// 可导出和打印的表格
        /// </summary>
        public List<HuaBiaoMenu> Menus
        {
            get { return menus; }
            private set
            {
                menus = value;
                RaisePropertyChanged("Menus");
            }
        }

        /// <summary>
        /// 已安装的打印机
        /// </summary>
        public List<string> Printers
        {
            get { return printers; }
            private set
            {
                printers = value;
                RaisePropertyChanged("Printers");
            }
        }

        /// <summary>
        /// 选中的打印机
        /// </summary>
        public string SelectedPrinter
        {
            get { return selectedPrinter; }
            set
            {
                selectedPrinter = value;
                RaisePropertyChanged("SelectedPrinter");
            }
        }

        /// <summary>
        /// 确定命令
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new DelegateCommand(() =>
                    {
                        var checkedList = new List<HuaBiaoMenu>();
                        // CollectChecked fills the empty checkedList from the menu tree; if it
                        // adds nothing, a warning is shown and the dialog stays open.
                        SelectMenuViewModel.CollectChecked(menus, checkedList);
                        if (checkedList.Count == 0)
                        {
                            ShowDialogRequest.Raise(new MessageBoxNotification
                            {
                                Content = "请选择表格！",
                                Icon = MessageBoxImage.Warning,
                                ParentWindow = Window
                            });
                            return;
                        }
                        // The keys and value types must match what the main window's Closed
                        // handler casts: PRINTER as string and MENUS as List<HuaBiaoMenu>.
                        Result = new Hashtable { { "PRINTER", selectedPrinter }, { "MENUS", checkedList } };
                        Window.Close();
                    });
                }
                return okCommand;
            }
        }

        /// <summary>
        /// 关闭命令
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new DelegateCommand(() => Window.Close());
                }
                return closeCommand;
            }
        }

        public SelectPrinterViewModel()
        {
            Title = "打印机选择";
        }

        public override void Init()
        {
            base.Init();
            var pi = AppContext.CurrentProjectInfo;
            DataTable dt = HbMgr.GetHuaBiaoExportAndPrintMenu(new Hashtable { { "FQRQ", pi.FQRQ }, { "CURRENT_DATE", pi.CURRENTDATE } });
            Menus = SelectMenuViewModel.BuildMenus(dt);
            // InstalledPrinters yields plain printer names, so they are cast to string for the
            // list.
            Printers = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            SelectedPrinter = new PrinterSettings().PrinterName;
        }
    }
}
