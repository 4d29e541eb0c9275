/*
 * Maps the rows of an Excel sheet onto voucher records through a stored table of column
 * expressions, and saves them. Init loads that table into Dt_szb through ZtMgr.GetDRDZXX and lists
 * the header cells of the file named by ParamsData as ZTL, so the file path must be set before
 * Init runs. SaveCommand writes the edited Dt_szb back through ZtMgr.SaveDRDZXX. ImpCommand runs
 * ImpZt, which queries the stored mappings again instead of reading Dt_szb, so edits take effect
 * only after they are saved.
 */
using System;
using System.Data;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;

using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Collections.ObjectModel;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager
{
    public class ZtExcelDzViewModel : ViewModelBase
    {
        public DataTable dt_szb;


        public DataTable Dt_szb
        {
            get
            {
                return dt_szb;

            }
            set
            {
                dt_szb = value;

                RaisePropertyChanged("Dt_szb");

            }

        }
        public ICommand saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                if (impCommand == null)
                {
                    impCommand = new DelegateCommand(SaveDzgx);
                }
                return impCommand;
            }
        }

        public ICommand impCommand;
        public ICommand ImpCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    saveCommand = new DelegateCommand(ImpZt);
                }
                return saveCommand;
            }
        }


        public override void Init()
        {
            Dt_szb = ZtMgr.GetDRDZXX();

            GetExcelHeader();

        }

        private void SaveDzgx()
        {
            ZtMgr.SaveDRDZXX(dt_szb);
        }


        ObservableCollection<string> ztl;

        public ObservableCollection<string> ZTL
        {
            get
            {
                return ztl;
            }
            set
            {
                ztl = value;
                RaisePropertyChanged("ZTL");
            }
        }

        private void GetExcelHeader()
        {
            ObservableCollection<string> ztls = new ObservableCollection<string>();

            // 读取Excel文档  
            using (FileStream fs = new FileStream(ParamsData.ToString(), System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                IWorkbook wk = new HSSFWorkbook(fs);
                ISheet sheet = wk.GetSheetAt(0);
                IRow row1 = sheet.GetRow(1);
                ICell cell1 = row1.GetCell(0);

                // Header texts from the second row of the first sheet, the header row that ImpZt reads,
                // become the column choices; empty cells missing from the row are not listed.
                foreach (ICell cell in row1.Cells)
                {
                    ztls.Add(cell.ToString());

                }

                ZTL = ztls;
            }
        }

        public void ImpZt()
        {
            DataTable _pzxx = ZtMgr.GetEmptyPZXXN();



            string strfile = ParamsData.ToString();

            // Each sheet row is mapped through the stored expressions into a new voucher row, dated
            // as the journal import dates its rows, and the rows are saved in one transaction. The header
            // is the second sheet row, as GetExcelHeader lists it.
            DataTable dt = new ExcelHelper(strfile).ExportExcelToDataTable();

            // This dictionary maps each target voucher column (TCOLUMN) to its expression (FZBDS).
            // Every key must be a column of the empty voucher table, or the assignment below
            // throws.
            var t = DB.ZtDBHelper.QueryForDictionary<string, string>("getDRDZXX", "JZ_PZXX", "TCOLUMN", "FZBDS");


            for (int i = 0; i < dt.Rows.Count; i++)
            {

                DataRow _dr = _pzxx.NewRow();

                foreach (var dz in t)
                    _dr[dz.Key] = AnalyzeHelper.FormatFzbds(dz.Value, dt, i);
                // A mapping must fill PZFSRQ with a value that Convert.ToDateTime accepts. Its
                // year and month become ND and PZQJ, so a row dated in month 3 lands in period 3,
                // and the date is then stored back as yyyy-MM-dd text.
                DateTime pzrq = Convert.ToDateTime(_dr["PZFSRQ"]);
                _dr["ND"] = pzrq.Year;
                _dr["PZQJ"] = pzrq.Month;
                _dr["PZFSRQ"] = pzrq.ToString("yyyy-MM-dd");
                _pzxx.Rows.Add(_dr);
            }
            // All rows are saved in one call after the loop, so a row that fails to convert stops
            // the import before anything is saved.
            ZtMgr.SavePZXXDT(_pzxx);

        }
    }

}
