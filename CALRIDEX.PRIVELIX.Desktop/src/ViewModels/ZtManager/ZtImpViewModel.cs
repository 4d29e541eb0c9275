/*
 * Drives a WPF screen that brings one year's ledger data into the current project by three routes:
 * a zip archive, separate voucher, balance and subject Excel files, and Excel files whose columns
 * are mapped in a separate window. Each long step runs on a BackgroundWorker between
 * ShowProgressBarRequest and CloseProgressBarRequest. Its completion handler then runs on the UI
 * thread and either shows the result or rethrows the error. In the zip route, LoadFile must unpack
 * the archive, fill ztxx and set drbz before ImpData copies the database and runs the embedded SQL
 * scripts. The separate-file route keeps success flags that CmpDataFun checks, and the mapping
 * route requires subjects, then journal, then balances before each header list reaches the mapping
 * window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Utility;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using CALRIDEX.PRIVELIX.Application.Entity.ZtMgr;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using System.Runtime.InteropServices;
using CALRIDEX.PRIRORIO.Core.Logging;
using System.Diagnostics;
using System.Windows.Forms;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager
{
    public class ZtImpViewModel : ViewModelBase
    {
        /// <summary>
        /// Win32 INI reader used by loadZtData. It writes the value of key in section into retval,
        /// up to size characters, or writes def when the key is absent.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retval, int size, string filePath);

        /// <summary>
        /// Import mode read by LoadFile: "0" takes the zip route and any other value opens the
        /// Excel window. Init resets it to "0" each time the screen opens.
        /// </summary>
        private string currentOption = "0";

        /// <summary>
        /// Backs FilePath. Inside ReadExcelHeades the same name refers to that method's parameter,
        /// not to this field.
        /// </summary>
        private string filePath;

        private ICommand impCommand;
        private ICommand choiceCommand;
        private ICommand loadCommand;
        private ICommand cupCommand;
        /// <summary>
        /// Fixed extraction folder under the application base directory. LoadFile empties and
        /// refills it, and ImpData and loadZtData later read XM.DB and Ztsjbf.Ini from it, so a
        /// load must finish before an import uses it.
        /// </summary>
        private string unZipDestPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "unZip");

        //账套数据
        private Ztxx ztxx = new Ztxx();

        /// <summary>
        /// 是否是读取状态
        /// </summary>
        private bool drbz = false;

        /// <summary>
        /// Visibility given as a string name; Init sets "Collapsed" when the screen opens for an
        /// existing ledger.
        /// </summary>
        public string IsShow { get { return isShow; } set { isShow = value; this.RaisePropertyChanged("IsShow"); } }
        private string isShow = "Collapsed";

        private int tabSelectedIndex;

        /// <summary>
        /// The setter ignores null, so LoadFile's CurrentOption.Equals call always has a value to
        /// work on. It raises no change notification, so a value set in code does not refresh
        /// bindings.
        /// </summary>
        public string CurrentOption
        {
            get { return currentOption; }
            set
            {
                if (value != null)
                {
                    currentOption = value;
                }
            }
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public Ztxx ZTXX
        {
            get { return ztxx; }
            set { ztxx = value; }
        }

        public DataTable dt_ZTXX { get; set; }

        public int TabSelectedIndex
        {
            get { return tabSelectedIndex; }
            set
            {
                tabSelectedIndex = value;
                this.RaisePropertyChanged("TabSelectedIndex");
            }
        }

        /// <summary>
        /// Set true by Init when the screen opens with a DataRow; the setter raises OnlyRead so
        /// bound controls can lock.
        /// </summary>
        private bool onlyRead = false;

        /// <summary>
        /// Each command property creates its DelegateCommand on first read and caches it, so every
        /// binding gets the same instance.
        /// </summary>
        public ICommand ImpCommand
        {
            get
            {
                if (impCommand == null)
                {
                    impCommand = new DelegateCommand(ImpData);
                }
                return impCommand;
            }
        }

        public ICommand CupCommand
        {
            get
            {
                if (cupCommand == null)
                {
                    cupCommand = new DelegateCommand(CupData);
                }
                return cupCommand;
            }
        }

        public ICommand ChoiceCommand
        {
            get
            {
                if (choiceCommand == null)
                {
                    choiceCommand = new DelegateCommand(choiceFile);
                }
                return choiceCommand;
            }
        }

        public ICommand LoadCommand
        {
            get
            {
                if (loadCommand == null)
                {
                    loadCommand = new DelegateCommand(LoadFile);
                }
                return loadCommand;
            }
        }

        /// <summary>
        /// Prepares the screen on each open. The ParamsData branch switches it from a new import to
        /// an existing ledger.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Instruction text for the Excel route, reassigned on every Init so the bound text is
            // always present.
            DRSM = "注意： excel账套文件指鉴证年度所有科目的完整账套信息，并非某个月或某个科目的帐套信息。 \r\n           1.科目表、序时账、余额表各表的标题行只能包含一行，不允许合并单元格； \r\n           2.科目表、余额表必须包含所有科目并且是一至最末级明细；\r\n           3.科目表、余额表的科目方向包含“借”或“贷”字，不能为“平”； \r\n           4.科目表、余额表的科目代码与科目名称必须分布在两列。";
            currentOption = "0";
            // A DataRow in ParamsData means an existing ledger. Its ZTMC and ND fill both the
            // separate-file fields and the mapping fields, and tab 1 is selected.
            DataRow dr = this.ParamsData as DataRow;
            if (dr != null)
            {
                IsShow = "Collapsed";
                this.TabSelectedIndex = 1;
                Eztmc = dr["ZTMC"].ToString();
                Eztnd = dr["ND"].ToString();
                Excelztmc = dr["ZTMC"].ToString();
                Excelztnd = dr["ND"].ToString();
                // Must run after Excelztnd is assigned, because GetImportCountNums reads the
                // backing field excelZtnd.
                this.GetImportCountNums();
                OnlyRead = true;
            }
        }

        public bool OnlyRead { get { return onlyRead; } set { onlyRead = value; this.RaisePropertyChanged("OnlyRead"); } }

        /// <summary>
        /// Imports the ledger unpacked by LoadFile. It checks the load flag and the project's year,
        /// then copies XM.DB into the project data folder and runs the setup scripts and updates on
        /// a worker.
        /// </summary>
        public void ImpData()
        {
            // drbz is true only after LoadFile's worker has finished with Success, so an import
            // without a completed load is refused here.
            if (!drbz)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先载入要导入的账套数据", ParentWindow = this.Window });
                return;
            }
            else
            {
                // The year is compared as text. qsrq.Year.ToString() gives digits only, so a ZTND
                // read from the INI with any extra character, such as a trailing space, fails this
                // check. A missing QSRQ_Q blocks the import here, unlike the separate-file
                // imports.
                if (AppContext.CurrentProjectInfo.QSRQ_Q != null)
                {
                    var qsrq = AppContext.CurrentProjectInfo.QSRQ_Q.Value;
                    if (!qsrq.Year.ToString().Equals(ztxx.ZTND))
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "系统检测到当前账套数据与清算日期不符,清算年度" + qsrq.Year.ToString() + "账套年度" + ztxx.ZTND + "，请重新导入", ParentWindow = this.Window });
                        return;
                    }
                }
                else
                {
                    this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先设置项目清算日期", ParentWindow = this.Window });
                    return;
                }
            }
            // Opened here and closed only in RunWorkerCompleted, which runs whether DoWork
            // finishes or throws.
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                //文件复制
                string zipFile = Path.Combine(unZipDestPath, "XM.DB");
                string newFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data\\projects\\" + AppContext.CurrentTODO["XMBM"].ToString() + "ZT.db");
                // The hash is taken from the extracted file before copying and compared with the
                // copy afterwards. A mismatch throws IOException, which ends DoWork before any
                // script runs and reaches the completion handler as e.Error.
                string mmd5 = MD5Helper.GetMd5Hash(zipFile);
                File.Copy(zipFile, newFile, true);
                if (!MD5Helper.CompareFileMd5(newFile, mmd5))
                {

                    throw new IOException("账套数据导入失败,请再试一次");
                }
                // The table is created before InitDM_XTKM fills it from the script below; the same
                // create-then-fill order is kept for JZ_SJJC.
                ZtMgr.CreateDM_XTKM();

                // Each embedded script is read line by line into this list, one element per line.
                // The list is cleared after every ZtMgr call, so each call receives only its own
                // script's lines.
                List<string> sqlSb = new List<string>();
                using (StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream("CALRIDEX.PRIVELIX.Desktop.Sqls.DM_XTKM.sql")))
                {
                    while (!sr.EndOfStream)
                    {
                        sqlSb.Add(sr.ReadLine());
                    }
                }
                ZtMgr.InitDM_XTKM(sqlSb);
                sqlSb.Clear();

                //添加附加数据表
                using (StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream("CALRIDEX.PRIVELIX.Desktop.Sqls.Additional_Tables.sql")))
                {
                    while (!sr.EndOfStream)
                    {
                        sqlSb.Add(sr.ReadLine());
                    }
                }
                ZtMgr.ExcuteSqls(sqlSb);
                sqlSb.Clear();
                //更新XT_VERSION
                using (StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream("CALRIDEX.PRIVELIX.Desktop.Sqls.XT_VERSION.sql")))
                {
                    while (!sr.EndOfStream)
                    {
                        sqlSb.Add(sr.ReadLine());
                    }
                }
                ZtMgr.InitXT_VERSION(sqlSb);
                sqlSb.Clear();

                using (StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream("CALRIDEX.PRIVELIX.Desktop.Sqls.DM_KMLB.sql")))
                {
                    while (!sr.EndOfStream)
                    {
                        sqlSb.Add(sr.ReadLine());
                    }
                }
                ZtMgr.InitDM_KMLB(sqlSb);
                sqlSb.Clear();
                ZtMgr.CreateJZ_SJJC();
                using (StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream("CALRIDEX.PRIVELIX.Desktop.Sqls.JZ_SJJC.sql")))
                {
                    while (!sr.EndOfStream)
                    {
                        sqlSb.Add(sr.ReadLine());
                    }
                }
                ZtMgr.InsertJZ_SJJC(sqlSb);
                sqlSb.Clear();
                // These updates run only after all scripts are loaded. InsertDM_QYKM_ROOT takes
                // the year that LoadFile read into ztxx.ZTND.
                ZtMgr.UpdateJC();
                ZtMgr.UpdateDM_QYKM();
                ZtMgr.InsertDM_QYKM_ROOT(ztxx.ZTND);
                ZtMgr.UpdateJZ_PZRQ();
                ZtMgr.UpdateDM_FZXX_ROOT();
            };
            // Runs on the UI thread. A DoWork exception is rethrown here, which skips the success
            // message and the operation log.
            worker.RunWorkerCompleted += (sender, e) =>
            {
                //隐藏等待进度框
                this.CloseProgressBarRequest.Raise(null);
                if (e.Error != null)
                {
                    throw e.Error;
                }
                //提示导入完成
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "账套数据导入成功", ParentWindow = this.Window });
                // Records the import as a Type 1 operation with the current user, project number
                // and enterprise ID.
                OperationMgr.Log(new OperationInfo() { Description = "Zip账套数据导入成功", Type = 1, UserName = AppContext.CurrentUser.UserID, ProjectNumber = AppContext.CurrentTODO["XMBM"].ToString(), TaxOfficeNumber = AppContext.CurrentUser.EnterpriseID });
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 文件选择
        /// </summary>
        public void choiceFile()
        {
            //文件选择
            OpenFileDialog dialog = new OpenFileDialog();
            // The filter only limits what the dialog lists; the extension is still checked below.
            dialog.Filter = "账套|*.zip";
            dialog.ShowDialog();
            // Assigned before the cancel check. Cancelling the dialog therefore clears a
            // previously chosen path, and a later LoadFile reports that no file is selected.
            ztxx.FilePath = dialog.FileName;
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }
            // Takes the text after the last dot and lowercases it, so "Backup.ZIP" gives "zip". A
            // path without a dot makes LastIndexOf return -1, so the whole path is compared and
            // rejected.
            String FileExt = ztxx.FilePath.Substring(ztxx.FilePath.LastIndexOf('.') + 1).ToLower();
            if (!FileExt.Equals("zip"))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "文件格式不正确", ParentWindow = this.Window });
                return;
            }
            // A valid selection starts loading at once, without a separate load step.
            LoadFile();
        }

        /// <summary>
        /// Runs synchronously on the UI thread with the year and ledger number from the last load.
        /// If JgKMYE throws, the completion message is not shown.
        /// </summary>
        public void CupData()
        {
            ZtMgr.JgKMYE(ztxx.ZTND, ztxx.ZTBH);
            this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "年度科目余额数据计算完成", ParentWindow = this.Window });
        }

        /// <summary>
        /// 加载账套文件
        /// </summary>
        public void LoadFile()
        {
            // An empty or whitespace path only shows a prompt. Otherwise CurrentOption picks the
            // zip worker or the Excel window.
            if (!string.IsNullOrWhiteSpace(ztxx.FilePath))
            {
                if (CurrentOption.Equals("0"))
                {
                    this.ShowProgressBarRequest.Raise(null);
                    var worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        // The result starts as success. The catch below turns any failure into
                        // Success false with a fixed message, so e.Error normally stays null and
                        // the completion handler reads e.Result.
                        ReturnValue result = new ReturnValue();
                        result.Success = true;
                        try
                        {
                            // Deleting and recreating the folder keeps files from an earlier
                            // archive, such as an old Ztsjbf.Ini, from being taken as part of this
                            // one.
                            if (Directory.Exists(unZipDestPath))
                            {
                                Directory.Delete(unZipDestPath, true);
                            }
                            Directory.CreateDirectory(unZipDestPath);
                            // Unpacks the chosen archive into the fresh folder, passing the string
                            // from GetString as ZipHelper.UnZip's third argument.
                            ZipHelper.UnZip(ztxx.FilePath, unZipDestPath, GetString());
                            // The presence of Ztsjbf.Ini picks where the ledger header comes from:
                            // the INI file, or else the first row of ZtMgr.GetZtxx(0). An empty
                            // result throws at Rows[0] and ends in the catch.
                            if (File.Exists(Path.Combine(unZipDestPath, "Ztsjbf.Ini")))
                            {
                                loadZtData(unZipDestPath);
                            }
                            else
                            {
                                DataTable dt1 = ZtMgr.GetZtxx(0);
                                ztxx.ZTMC = dt1.Rows[0]["ZTMC"].ToString();
                                ztxx.ZTND = dt1.Rows[0]["ND"].ToString();
                                ztxx.ZTBH = dt1.Rows[0]["ZTBM"].ToString();
                                ztxx.CWRJ = dt1.Rows[0]["CWRJ"].ToString();
                                ztxx.CJSJ = dt1.Rows[0]["DRSJ"].ToString();
                                // Replaces ztxx.ZTMX with the count summary, whereas the INI
                                // branch fills it with the table list from loadZtData.
                                this.GetTableNums();
                            }
                        }
                        catch (Exception ex)
                        {
                            result.Success = false;
                            result.Message = "账套加载失败，请重试！";
                            // Only the fixed message reaches the user; the exception text and
                            // stack trace go to the "exception" logger.
                            LoggerFactory.Create("exception").LogError("账套加载失败：{0}{1}{2}", ex.Message, System.Environment.NewLine, ex.StackTrace);
                        }
                        e.Result = result;
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        this.CloseProgressBarRequest.Raise(null);
                        if (e.Error != null)
                        {
                            throw e.Error;
                        }
                        var result = e.Result as ReturnValue;
                        // drbz takes the worker's outcome, so a failed load keeps ImpData refusing
                        // until a later load succeeds.
                        drbz = result.Success;
                        if (result.Success)
                        {

                            this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "加载完成，请核对账套信息，点击“导入数据”进行账套导入", ParentWindow = this.Window });
                        }
                        else
                        {
                            this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = result.Message, Icon = MessageBoxImage.Error, ParentWindow = this.Window });
                        }
                    };
                    worker.RunWorkerAsync();
                    // Runs as soon as the worker starts, before its completion handler. ImpData is
                    // therefore refused while the load is in progress, and the completion handler
                    // then sets the final value.
                    drbz = false;
                }
                else
                {
                    // Non-zip mode: opens the modal ZtExcelDzView with the selected path as its
                    // content, and nothing is unpacked here.
                    WindowOption wo = new WindowOption() { ID = "ZtExcelDzView", IsModalWindow = true, ParentWindow = this.Window, Content = ztxx.FilePath };
                    this.ShowWindowRequest.Raise(wo);
                }
            }
            else
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请选择要载入的账套文件", ParentWindow = this.Window });
            }
        }

        /// <summary>
        /// Fills ztxx from the [备份] section of Ztsjbf.Ini. The path is built from the base
        /// directory and "unZip", the same folder as unZipDestPath.
        /// </summary>
        private void loadZtData(string dbpath)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "unZip";
            // One buffer is reused for every key, and each call overwrites it. Its capacity of 255
            // matches the size argument, so longer values come back truncated.
            StringBuilder temp = new StringBuilder(255);
            string section = @"备份";
            //读取Ini文件
            GetPrivateProfileString(section, "帐套名称", "无法读取", temp, 255, path + "\\Ztsjbf.Ini");
            ztxx.ZTMC = temp.ToString();
            GetPrivateProfileString(section, "帐套年度", "无法读取", temp, 255, path + "\\Ztsjbf.Ini");
            ztxx.ZTND = temp.ToString();
            GetPrivateProfileString(section, "帐套编号", "无法读取", temp, 255, path + "\\Ztsjbf.Ini");
            ztxx.ZTBH = temp.ToString();
            GetPrivateProfileString(section, "会计主管", "无法读取", temp, 255, path + "\\Ztsjbf.Ini");
            ztxx.CWZG = temp.ToString();
            GetPrivateProfileString(section, "挂接类型", "无法读取", temp, 255, path + "\\Ztsjbf.Ini");
            ztxx.CWRJ = temp.ToString();
            GetPrivateProfileString(section, "挂接时间", "无法读取", temp, 255, path + "\\Ztsjbf.Ini");
            ztxx.CJSJ = temp.ToString();
            GetPrivateProfileString(section, "总帐科目位数", "无法读取", temp, 255, path + "\\Ztsjbf.Ini");
            ztxx.ZZKMCD = temp.ToString();
            GetPrivateProfileString(section, "凭证类型长度", "无法读取", temp, 255, path + "\\Ztsjbf.Ini");
            ztxx.PZLXCD = temp.ToString();
            GetPrivateProfileString(section, "凭证号长度", "无法读取", temp, 255, path + "\\Ztsjbf.Ini");
            ztxx.PZHCD = temp.ToString();
            GetPrivateProfileString(section, "是否年度结帐", "无法读取", temp, 255, path + "\\Ztsjbf.Ini");
            // Only the exact text "1" gives 'Y'. "0", the default text or any other value gives
            // 'N'.
            ztxx.NDJZBZ = (temp.ToString().Equals("1") ? 'Y' : 'N');


            // Adds an IsBh column to the ZtMgr.GetZtTable rows. A row whose BM value is X gets 是
            // when X.db exists in the extraction folder and 否 otherwise.
            DataTable dt = ZtMgr.GetZtTable();
            dt.Columns.Add("IsBh", Type.GetType("System.String"));

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (File.Exists(path + "\\" + dt.Rows[i]["BM"] + ".db"))
                {
                    dt.Rows[i]["IsBh"] = "是";
                }
                else
                {
                    dt.Rows[i]["IsBh"] = "否";
                }
            }
            ztxx.ZTMX = dt;
        }

        /// <summary>
        /// 获取账套数据信息
        /// </summary>
        private void GetTableNums()
        {
            // Builds a two-column summary (MS, NUM) from seven count queries, each called with 0
            // and each contributing its first row. Any query that returns no rows throws at
            // Rows[0]. GetTableNumsE is the same with argument 1.
            DataTable dt = new DataTable();
            dt.Columns.Add("MS", typeof(string));
            dt.Columns.Add("NUM", typeof(int));
            dt.ImportRow(ZtMgr.GetQykmNum(0).Rows[0]);
            dt.ImportRow(ZtMgr.GetPzxxNum(0).Rows[0]);
            dt.ImportRow(ZtMgr.GetKmyeNum(0).Rows[0]);
            dt.ImportRow(ZtMgr.GetFzflNum(0).Rows[0]);
            dt.ImportRow(ZtMgr.GetFzxxNum(0).Rows[0]);
            dt.ImportRow(ZtMgr.GetFzzNum(0).Rows[0]);
            dt.ImportRow(ZtMgr.GetTzNum(0).Rows[0]);
            ztxx.ZTMX = dt;
        }

        /// <summary>
        /// Returns the string passed to ZipHelper.UnZip in LoadFile. The ASCII round trip leaves
        /// ASCII text unchanged and would turn any other character into '?'.
        /// </summary>
        private static string GetString()
        {
            byte[] byStr = System.Text.Encoding.ASCII.GetBytes("ZIP_PASSWORD_PLACEHOLDER");
            return System.Text.Encoding.ASCII.GetString(byStr);
        }

        /// <summary>
        /// DRSM, Eztmc, Eztnd, PzFile, YeFile, KmFile and the table properties below raise
        /// PropertyChanged on set, so values assigned in code reach the bound controls.
        /// </summary>
        private string drsm;
        public string DRSM
        {
            get
            {
                return drsm;
            }
            set
            {
                drsm = value;
                this.RaisePropertyChanged("DRSM");
            }
        }

        private string eztmc;
        public string Eztmc
        {
            get
            {
                return eztmc;
            }
            set
            {
                eztmc = value;
                this.RaisePropertyChanged("Eztmc");
            }
        }

        private string eztnd;
        public string Eztnd
        {
            get
            {
                return eztnd;
            }
            set
            {
                eztnd = value;
                this.RaisePropertyChanged("Eztnd");
            }
        }


        /// <summary>
        /// Eztbm, Ecwzg, Ecwrj and Ecjsj are plain auto-properties with no notification. ImpPzFun
        /// and ImpYeFun replace an empty Eztbm with "000" and an empty Ecwrj with "", but ImpKmFun
        /// passes them as they are.
        /// </summary>
        public string Eztbm { get; set; }

        public string Ecwzg { get; set; }

        public string Ecwrj { get; set; }

        public string Ecjsj { get; set; }

        /// <summary>
        /// Set by chPzFileFun and cleared again when the picked file is not .xls or .xlsx. ImpPzFun
        /// reads it on the UI thread and again inside its worker.
        /// </summary>
        private string pzFile;

        public string PzFile
        {
            get
            {
                return pzFile;
            }
            set
            {
                pzFile = value;
                this.RaisePropertyChanged("PzFile");
            }
        }

        private string yeFile;

        public string YeFile
        {
            get
            {
                return yeFile;
            }
            set
            {
                yeFile = value;
                this.RaisePropertyChanged("YeFile");
            }
        }

        private string kmFile;

        public string KmFile
        {
            get
            {
                return kmFile;
            }
            set
            {
                kmFile = value;
                this.RaisePropertyChanged("KmFile");
            }
        }

        private DataTable dt_ztnums;

        /// <summary>
        /// Count summary for the separate-file route, refreshed by GetTableNumsE after CmpDataFun
        /// succeeds.
        /// </summary>
        public DataTable Dt_ztnums
        {
            get
            {
                return dt_ztnums;
            }
            set
            {
                dt_ztnums = value;
                this.RaisePropertyChanged("Dt_ztnums");
            }
        }

        DataTable dt_excelztnums;
        /// <summary>
        /// Import counts for the mapping route, refreshed from GetImportCountNums after each
        /// mapping window and in Init.
        /// </summary>
        public DataTable Dt_ExcelZtnums
        {
            get
            {
                return dt_excelztnums;
            }
            set
            {
                dt_excelztnums = value;
                this.RaisePropertyChanged("Dt_ExcelZtnums");
            }
        }

        private ObservableCollection<String> mlist = new ObservableCollection<string>();

        public ObservableCollection<String> MsgList
        {
            get
            {
                return mlist;
            }
            set
            {
                mlist = value;
                this.RaisePropertyChanged("MsgList");
            }
        }
        #region

        /// <summary>
        /// Commands for the separate-file route: pick a file, import it, post-process with
        /// CmpDataFun, or open the template download.
        /// </summary>
        private ICommand chPzFileCommand;
        private ICommand chYeFileCommand;
        private ICommand chKmFileCommand;
        private ICommand impPzCommand;
        private ICommand impYeCommand;
        private ICommand impKmCommand;
        private ICommand cmpDataCommand;
        private ICommand downCommand;

        public ICommand ChPzFileCommand
        {
            get
            {
                if (chPzFileCommand == null)
                {
                    chPzFileCommand = new DelegateCommand(chPzFileFun);
                }
                return chPzFileCommand;
            }
        }

        public ICommand ChYeFileCommand
        {
            get
            {
                if (chYeFileCommand == null)
                {
                    chYeFileCommand = new DelegateCommand(chYeFileFun);
                }
                return chYeFileCommand;
            }
        }

        public ICommand ChKmFileCommand
        {
            get
            {
                if (chKmFileCommand == null)
                {
                    chKmFileCommand = new DelegateCommand(chKmFileFun);
                }
                return chKmFileCommand;
            }
        }

        public ICommand ImpPzCommand
        {
            get
            {
                if (impPzCommand == null)
                {
                    impPzCommand = new DelegateCommand(ImpPzFun);
                }
                return impPzCommand;
            }
        }

        public ICommand ImpYeCommand
        {
            get
            {
                if (impYeCommand == null)
                {
                    impYeCommand = new DelegateCommand(ImpYeFun);
                }
                return impYeCommand;
            }
        }

        public ICommand ImpKmCommand
        {
            get
            {
                if (impKmCommand == null)
                {
                    impKmCommand = new DelegateCommand(ImpKmFun);
                }
                return impKmCommand;
            }
        }

        public ICommand CmpDataCommand
        {
            get
            {
                if (cmpDataCommand == null)
                {
                    cmpDataCommand = new DelegateCommand(CmpDataFun);
                }
                return cmpDataCommand;
            }
        }

        public ICommand DownCommand
        {
            get
            {
                if (downCommand == null)
                {
                    downCommand = new DelegateCommand(DownFun);
                }
                return downCommand;
            }
        }


        /// <summary>
        /// The dialog has no filter, so any file can be picked. The path is assigned first and
        /// cleared if the lowercased text after the last dot is neither "xlsx" nor "xls": "Pz.XLS"
        /// is kept, "Pz.csv" becomes empty.
        /// </summary>
        private void chPzFileFun()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.ShowDialog();
            // Cancelling the dialog leaves FileName empty, so the previous PzFile stays unchanged;
            // choiceFile differs here.
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }
            this.PzFile = dialog.FileName;

            String FileExt = this.PzFile.Substring(this.PzFile.LastIndexOf('.') + 1).ToLower();

            if (!(FileExt.Equals("xlsx") || FileExt.Equals("xls")))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "文件格式不正确", ParentWindow = this.Window });
                this.PzFile = string.Empty;
            }
        }

        /// <summary>
        /// Same pick-then-validate steps as chPzFileFun, for the balance file in YeFile.
        /// </summary>
        private void chYeFileFun()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.ShowDialog();
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }
            this.YeFile = dialog.FileName;

            String FileExt = this.YeFile.Substring(this.YeFile.LastIndexOf('.') + 1).ToLower();
            if (!(FileExt.Equals("xlsx") || FileExt.Equals("xls")))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "文件格式不正确", ParentWindow = this.Window });
                this.YeFile = string.Empty;
            }
        }

        /// <summary>
        /// Same pick-then-validate steps as chPzFileFun, for the subject file in KmFile.
        /// </summary>
        private void chKmFileFun()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.ShowDialog();
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }
            this.KmFile = dialog.FileName;

            String FileExt = this.KmFile.Substring(this.KmFile.LastIndexOf('.') + 1).ToLower();
            if (!(FileExt.Equals("xlsx") || FileExt.Equals("xls")))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "文件格式不正确", ParentWindow = this.Window });
                this.KmFile = string.Empty;
            }
        }

        /// <summary>
        /// Imports the voucher workbook. It validates the ledger name and year, registers the
        /// ledger record, asks before replacing existing data for the year, and then saves every
        /// non-empty sheet on a worker.
        /// </summary>
        private void ImpPzFun()
        {
            Hashtable ht = new Hashtable();
            // Name and year are required because both go into the ledger record and the year
            // scopes every save below.
            if (string.IsNullOrEmpty(Eztnd) || string.IsNullOrEmpty(Eztmc))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请填写账套信息,如账套名称和年度", ParentWindow = this.Window });
                return;
            }

            // Unlike ImpData, a project with no QSRQ_Q skips the year check instead of blocking
            // the import.
            if (AppContext.CurrentProjectInfo.QSRQ_Q != null)
            {
                var qsrq = AppContext.CurrentProjectInfo.QSRQ_Q.Value;
                if (!qsrq.Year.ToString().Equals(Eztnd))
                {
                    this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "系统检测到当前账套数据与清算日期不符,清算年度" + qsrq.Year.ToString() + "账套年度" + Eztnd + "，请重新导入", ParentWindow = this.Window });
                    return;
                }
            }
            // Empty ZTBM and CWRJ are replaced with "000" and "" before the record is built; DRSJ
            // and the 'Y' flag are passed as they are.
            if (!string.IsNullOrEmpty(Eztbm))
            {
                ht.Add("ZTBM", Eztbm);
            }
            else
            {
                ht.Add("ZTBM", "000");
            }
            ht.Add("ZTMC", Eztmc);
            ht.Add("ND", Eztnd);
            if (!string.IsNullOrEmpty(Ecwrj))
            {
                ht.Add("CWRJ", Ecwrj);
            }
            else
            {
                ht.Add("CWRJ", "");
            }
            ht.Add("DRSJ", Ecjsj);
            ht.Add("YYBZ", 'Y');
            // The prompt below treats a true result as data for this year already existing. Cancel
            // returns before anything is deleted, and OK calls DelNdZtxx with the year and 0
            // before the new file is read.
            bool issave = ZtMgr.InsertZTXXEX(ht);
            if (issave)
            {
                string msg = "该企业" + Eztnd + "年度的序时账数据已经存在，重新导入会覆盖之前的数据，是否继续？";
                MessageBoxNotification notification = new MessageBoxNotification() { Content = msg, Button = MessageBoxButton.OKCancel, Icon = MessageBoxImage.Question, ParentWindow = this.Window };
                this.ShowDialogRequest.Raise(notification);
                if (notification.Result == MessageBoxResult.Cancel)
                {
                    return;
                }
                ZtMgr.DelNdZtxx(Eztnd, 0);
            }

            if (!string.IsNullOrEmpty(PzFile))
            {
                this.ShowProgressBarRequest.Raise(null);
                var worker = new BackgroundWorker();

                // Exceptions are caught and stored in e.Result instead of being thrown, so e.Error
                // stays null and the completion handler checks e.Result. An IOException is
                // replaced with a message asking the user to close or re-save the file.
                worker.DoWork += (sender, e) =>
                {
                    ExcelHelper excel = null;
                    try
                    {
                        excel = new ExcelHelper(PzFile);
                        // Sheets are read with 1-based indices from 1 to sheetNum, and empty
                        // sheets are skipped. If one sheet fails, the earlier sheets have already
                        // been passed to SaveExcelPZXX.
                        int sheetNum = excel.GetSheetsNum();
                        //sheetNum 表示 页签数量
                        for (int i = 1; i <= sheetNum; i++)
                        {
                            DataTable dt = excel.ExportExcelToDataTable(i);
                            if (dt != null && dt.Rows.Count != 0)
                            {
                                ZtMgr.SaveExcelPZXX(dt, this.Eztnd);
                            }
                        }
                    }
                    catch (IOException)
                    {
                        e.Result = new IOException("文件读取失败，请检查文件是否正被打开或使用，\n如果文件是由其他软件导出的您可将文件另存为后再进行导入");
                    }
                    catch (Exception ex)
                    {
                        e.Result = ex;
                    }
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    this.CloseProgressBarRequest.Raise(null);
                    Exception ex = e.Result as Exception;
                    if (ex != null)
                    {
                        // A failure sets pzdrzt false so CmpDataFun refuses later. The exception
                        // is then rethrown on the UI thread, and nothing in this class catches it.
                        pzdrzt = false;
                        throw ex;
                    }
                    pzdrzt = true;
                    this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "凭证导入完成", ParentWindow = this.Window });
                };
                worker.RunWorkerAsync();
            }
            else
            {
                // Trying to import with no file chosen also sets pzdrzt false, which blocks
                // CmpDataFun as a failed import does.
                pzdrzt = false;
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先选择待导入的凭证Excle文件", ParentWindow = this.Window });
            }
        }
        /// <summary>
        /// Imports the balance workbook with the same checks as ImpPzFun. When InsertZTXXEX returns
        /// true it calls DelNdZtxx with the year and 1 at once, without asking.
        /// </summary>
        private void ImpYeFun()
        {
            Hashtable ht = new Hashtable();
            if (string.IsNullOrEmpty(Eztnd) || string.IsNullOrEmpty(Eztmc))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请填写账套信息,如账套名称和年度", ParentWindow = this.Window });
                return;
            }

            if (AppContext.CurrentProjectInfo.QSRQ_Q != null)
            {
                var qsrq = AppContext.CurrentProjectInfo.QSRQ_Q.Value;
                if (!qsrq.Year.ToString().Equals(Eztnd))
                {
                    this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "系统检测到当前账套数据与清算日期不符,清算年度" + qsrq.Year.ToString() + "账套年度" + Eztnd + "，请重新导入", ParentWindow = this.Window });
                    return;
                }
            }
            if (!string.IsNullOrEmpty(Eztbm))
            {
                ht.Add("ZTBM", Eztbm);
            }
            else
            {
                ht.Add("ZTBM", "000");
            }
            ht.Add("ZTMC", Eztmc);
            ht.Add("ND", Eztnd);
            if (!string.IsNullOrEmpty(Ecwrj))
            {
                ht.Add("CWRJ", Ecwrj);
            }
            else
            {
                ht.Add("CWRJ", "");
            }
            ht.Add("DRSJ", Ecjsj);
            ht.Add("YYBZ", 'Y');
            bool issave = ZtMgr.InsertZTXXEX(ht);
            if (issave)
            {
                ZtMgr.DelNdZtxx(Eztnd, 1);
            }
            if (!string.IsNullOrEmpty(YeFile))
            {
                this.ShowProgressBarRequest.Raise(null);
                var worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    // This DoWork has no try block, so exceptions reach e.Error rather than
                    // e.Result; the check below reads both.
                    ExcelHelper excel = new ExcelHelper(YeFile);

                    // Same 1-based sheet loop as the voucher import, saving each non-empty sheet
                    // with SaveExcelYEXX.
                    int sheetNum = excel.GetSheetsNum();
                    //sheetNum 表示 页签数量
                    for (int i = 1; i <= sheetNum; i++)
                    {
                        DataTable dt = excel.ExportExcelToDataTable(i);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            ZtMgr.SaveExcelYEXX(dt, this.Eztnd);
                        }
                    }

                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    this.CloseProgressBarRequest.Raise(null);

                    Exception ex = e.Error ?? e.Result as Exception;
                    if (ex != null)
                    {
                        yedrzt = false;
                        throw ex;
                    }
                    // Success sets yedrzt true, so CmpDataFun no longer reports a balance import
                    // error.
                    yedrzt = true;
                    this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "余额账导入完成，请点击数据加工", ParentWindow = this.Window });
                };
                worker.RunWorkerAsync();

            }
            else
            {
                yedrzt = false;
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先选择待导入的余额账Excle文件", ParentWindow = this.Window });
            }
        }
        /// <summary>
        /// Imports the subject workbook. The ledger record is built from the raw properties without
        /// defaults, and the InsertZTXXEX result is not checked.
        /// </summary>
        private void ImpKmFun()
        {
            Hashtable ht = new Hashtable();
            if (string.IsNullOrEmpty(Eztnd) || string.IsNullOrEmpty(Eztmc))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请填写账套信息,如账套名称和年度", ParentWindow = this.Window });
                return;
            }

            if (AppContext.CurrentProjectInfo.QSRQ_Q != null)
            {
                var qsrq = AppContext.CurrentProjectInfo.QSRQ_Q.Value;
                if (!qsrq.Year.ToString().Equals(Eztnd))
                {
                    this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "系统检测到当前账套数据与清算日期不符,清算年度" + qsrq.Year.ToString() + "账套年度" + Eztnd + "，请重新导入", ParentWindow = this.Window });
                    return;
                }
            }
            ht.Add("ZTBM", Eztbm);
            ht.Add("ZTMC", Eztmc);
            ht.Add("ND", Eztnd);
            ht.Add("CWRJ", Ecwrj);
            ht.Add("DRSJ", Ecjsj);
            ht.Add("YYBZ", 'Y');
            ZtMgr.InsertZTXXEX(ht);
            if (!string.IsNullOrEmpty(KmFile))
            {
                this.ShowProgressBarRequest.Raise(null);
                var worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        ExcelHelper excel = new ExcelHelper(KmFile);
                        int sheetNum = excel.GetSheetsNum();
                        // The captured ht is reused. It is cleared and given only "nd" for the
                        // delete, which runs after the workbook has opened and its sheet count has
                        // been read, so a file that cannot be opened leaves the year's existing
                        // subjects in place.
                        ht.Clear();
                        ht.Add("nd", this.Eztnd);
                        ZtDBHelper.Delete("delDMQYKM", ht);
                        ht.Clear();
                        for (int i = 1; i <= sheetNum; i++)
                        {
                            DataTable dt = excel.ExportExcelToDataTable(i);
                            if (dt != null && dt.Rows.Count != 0)
                            {
                                ZtMgr.SaveExcelKMXX(dt, this.Eztnd);
                            }
                        }
                    }
                    catch (IOException)
                    {
                        e.Result = new IOException("文件读取失败，请检查文件是否正被打开或使用，\n如果文件是由其他软件导出的您可将文件另存为后再进行导入");
                    }
                    catch (Exception ex)
                    {
                        e.Result = ex;
                    }
                };

                worker.RunWorkerCompleted += (sender, e) =>
                {
                    this.CloseProgressBarRequest.Raise(null);
                    Exception ex = e.Result as Exception;
                    if (ex != null)
                    {
                        // This handler sets yedrzt, the flag that ImpYeFun also sets, so after a
                        // failed subject import CmpDataFun refuses with its balance-import
                        // message.
                        yedrzt = false;
                        throw ex;
                    }
                    yedrzt = true;
                    this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "企业科目表导入完成，请点击数据加工", ParentWindow = this.Window });
                };
                worker.RunWorkerAsync();
            }
            else
            {
                yedrzt = false;
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先选择待导入的企业科目表Excle文件", ParentWindow = this.Window });
            }
        }

        /// <summary>
        /// Both flags start true, so CmpDataFun runs even when nothing has been imported in this
        /// session. Only a failed attempt, or an attempt with no file, sets a flag false.
        /// </summary>
        bool pzdrzt = true;

        bool yedrzt = true;
        /// <summary>
        /// Post-processes the imported subjects on a worker. It refuses while either import flag is
        /// false, and after success it shows the new counts through GetTableNumsE.
        /// </summary>
        public void CmpDataFun()
        {
            Hashtable ht = new Hashtable();
            if (!pzdrzt)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "序时账信息导入存在错误，请删除账套后重新导入", ParentWindow = this.Window });
                return;
            }
            if (!yedrzt)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "余额账信息导入存在错误，请删除账套后重新导入", ParentWindow = this.Window });
                return;
            }
            this.ShowProgressBarRequest.Raise(null);
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    // First pass, in the row order of GetQYKMCD: each row gets JC = i + 1 with its
                    // CD. From the second row on, the previous row's CD is added as LT. With CD
                    // values 4, 6, 8 the calls are (1,4), (2,6,LT 4) and (3,8,LT 6).
                    DataTable dt = ZtMgr.GetQYKMCD();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // One Hashtable serves both calls in an iteration. The LT key is added
                        // after UpdateKMJC returns, so only UpdateSJKMDME receives it.
                        ht.Clear();
                        ht.Add("JC", i + 1);
                        ht.Add("CD", dt.Rows[i]["CD"]);
                        ZtMgr.UpdateKMJC(ht);
                        if (i > 0)
                        {
                            ht.Add("LT", dt.Rows[i - 1]["CD"]);
                            ZtMgr.UpdateSJKMDME(ht);
                        }
                    }
                    // Second pass, backwards, skipping row 0. For CD values 4, 6, 8 it calls
                    // UpdateQYKMMJBZ with (3,8,LT 6) and then (2,6,LT 4).
                    for (int i = dt.Rows.Count - 1; i >= 0; i--)
                    {
                        ht.Clear();
                        ht.Add("JC", i + 1);
                        ht.Add("CD", dt.Rows[i]["CD"]);
                        if (i != 0)
                        {
                            ht.Add("LT", dt.Rows[i - 1]["CD"]);
                            ZtMgr.UpdateQYKMMJBZ(ht);
                        }
                    }

                    // The final updates run after both passes. InsertDM_QYKM_ROOT uses Eztnd from
                    // this route, whereas ImpData passes ztxx.ZTND.
                    ZtMgr.UpdateQYKMMJBZ1();
                    ZtMgr.UpdateQYKMQC();
                    ZtMgr.UpdateDM_QYKM();
                    ZtMgr.InsertDM_QYKM_ROOT(Eztnd);
                    ZtMgr.UpdateJZ_PZRQ();
                }
                catch (Exception ex)
                {
                    e.Result = ex;
                }
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                this.CloseProgressBarRequest.Raise(null);
                Exception ex = e.Result as Exception;
                if (ex != null)
                {
                    throw ex;
                }
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "数据加工完成", ParentWindow = this.Window });
                // Runs only when e.Result holds no exception, and refreshes Dt_ztnums from the
                // counts for argument 1.
                GetTableNumsE();
            };
            worker.RunWorkerAsync();
        }

        public void DownFun()
        {
            // Opens the configured template address through the shell's default handler.
            Process.Start(NetParamsMgr.NetParams.DownloadExcelZTMBUrl);
        }

        /// <summary>
        /// Builds the same seven-row MS/NUM summary as GetTableNums, using argument 1, and
        /// publishes it through Dt_ztnums so the bound grid refreshes.
        /// </summary>
        private void GetTableNumsE()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("MS", typeof(string));
            dt.Columns.Add("NUM", typeof(int));
            dt.ImportRow(ZtMgr.GetQykmNum(1).Rows[0]);
            dt.ImportRow(ZtMgr.GetPzxxNum(1).Rows[0]);
            dt.ImportRow(ZtMgr.GetKmyeNum(1).Rows[0]);
            dt.ImportRow(ZtMgr.GetFzflNum(1).Rows[0]);
            dt.ImportRow(ZtMgr.GetFzxxNum(1).Rows[0]);
            dt.ImportRow(ZtMgr.GetFzzNum(1).Rows[0]);
            dt.ImportRow(ZtMgr.GetTzNum(1).Rows[0]);
            Dt_ztnums = dt;
        }

        #endregion
        #region 导入Excel账套文件
        /// <summary>
        /// Year and name for the mapping route, filled by the user or by Init. Each file picker
        /// below requires both, and each mapping window receives them as ND and MC.
        /// </summary>
        private string excelZtnd = string.Empty;
        private string excelZtmc = string.Empty;

        public string Excelztnd
        {
            get
            {
                return excelZtnd;
            }
            set
            {
                excelZtnd = value;
                this.RaisePropertyChanged("Excelztnd");
            }
        }

        public string Excelztmc
        {
            get
            {
                return excelZtmc;
            }
            set
            {
                excelZtmc = value;
                this.RaisePropertyChanged("Excelztmc");
            }
        }

        string excelFile = string.Empty;
        /// <summary>
        /// Excle文件
        /// </summary>
        public string ExcelFile
        {
            get { return excelFile; }
            set
            {
                excelFile = value;
                this.RaisePropertyChanged("ExcelFile");
            }
        }

        string xszExcelFile = string.Empty;
        /// <summary>
        /// 序时账Excle文件
        /// </summary>
        public string XszExcelFile
        {
            get { return xszExcelFile; }
            set
            {
                xszExcelFile = value;
                this.RaisePropertyChanged("XszExcelFile");
            }
        }

        string yebExcelFile = string.Empty;

        /// <summary>
        /// 余额表Excle文件
        /// </summary>
        public string YebExcelFile
        {
            get { return yebExcelFile; }
            set
            {
                yebExcelFile = value;
                this.RaisePropertyChanged("YebExcelFile");
            }
        }

        private ICommand fileSelectedCommand;
        private ICommand xszfileSelectedCommand;
        private ICommand yebfileSelectedCommand;

        /// <summary>
        /// Picker commands for the mapping route. Each validates the earlier steps, picks a file
        /// and goes straight to reading its header.
        /// </summary>
        public ICommand FileSelectedCommand
        {
            get
            {
                if (fileSelectedCommand == null)
                {
                    fileSelectedCommand = new DelegateCommand(ReadFile);
                }
                return fileSelectedCommand;
            }
        }

        public ICommand XszFileSelectedCommand
        {
            get
            {
                if (xszfileSelectedCommand == null)
                {
                    xszfileSelectedCommand = new DelegateCommand(XszReadFile);
                }
                return xszfileSelectedCommand;
            }
        }

        public ICommand YebFileSelectedCommand
        {
            get
            {
                if (yebfileSelectedCommand == null)
                {
                    yebfileSelectedCommand = new DelegateCommand(YebReadFile);
                }
                return yebfileSelectedCommand;
            }
        }

        /// <summary>
        /// 科目表文件读取
        /// </summary>
        private void ReadFile()
        {
            // Subjects are the first step, so only the ledger name and year are needed before
            // picking the file.
            if (string.IsNullOrEmpty(Excelztmc) || string.IsNullOrEmpty(Excelztnd))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先填写账套信息！", ParentWindow = this.Window });
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog();
            // The dialog lists only .xlsx and .xls, so no separate extension check follows.
            dialog.Filter = "Excel|*.xlsx;*.xls";
            dialog.ShowDialog();
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }
            ExcelFile = dialog.FileName;
            // Header reading starts as soon as a file is chosen; cancelling leaves ExcelFile
            // unchanged.
            LoadKjkm();
        }

        /// <summary>
        /// 序时账文件读取
        /// </summary>
        private void XszReadFile()
        {
            if (string.IsNullOrEmpty(Excelztmc) || string.IsNullOrEmpty(Excelztnd))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先填写账套信息！", ParentWindow = this.Window });
                return;
            }
            // Journal import needs the year's subjects already imported, as ZtMgr.QykmSfdr
            // reports.
            if (!ZtMgr.QykmSfdr(Excelztnd))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先导入" + Excelztnd + "年的企业科目再进行序时账的导入！", ParentWindow = this.Window });
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Excel|*.xlsx;*.xls";
            dialog.ShowDialog();
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }
            XszExcelFile = dialog.FileName;
            LoadXsz();
        }
        /// <summary>
        /// 余额表文件读取
        /// </summary>
        private void YebReadFile()
        {
            if (string.IsNullOrEmpty(Excelztmc) || string.IsNullOrEmpty(Excelztnd))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先填写账套信息！", ParentWindow = this.Window });
                return;
            }
            // Balance import needs both the subjects and the journal for the year. The checks run
            // in that order, so the first missing step is the one reported.
            if (!ZtMgr.QykmSfdr(Excelztnd))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先导入" + Excelztnd + "年的企业科目再进行余额表的导入！", ParentWindow = this.Window });
                return;
            }
            if (!ZtMgr.PzxxSfdr(Excelztnd))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先导入" + Excelztnd + "年的序时账再进行余额表的导入！", ParentWindow = this.Window });
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Excel|*.xlsx;*.xls";
            dialog.ShowDialog();
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }
            YebExcelFile = dialog.FileName;
            LoadYeb();
        }

        #region 科目表导入

        private ICommand loadKjkmCommand;

        public ICommand LoadKjkmCommand
        {
            get
            {
                if (loadKjkmCommand == null)
                {
                    loadKjkmCommand = new DelegateCommand(LoadKjkm);
                }
                return loadKjkmCommand;
            }
        }

        /// <summary>
        /// 科目文件加载
        /// </summary>
        private void LoadKjkm()
        {
            // Reads the subject file's header; on success ReadExcelHeades opens the subject
            // mapping window.
            ReadExcelHeades(ExcelFile, "KJKM");
        }

        /// <summary>
        /// 加载导入数据统计
        /// </summary>
        private void GetImportCountNums()
        {
            // Reads the backing field, so a value written straight to excelZtnd is used even
            // though it raised no notification.
            Dt_ExcelZtnums = ZtMgr.GetImportDataCount(excelZtnd);
        }
        #endregion
        #region 科目表字段对照

        /// <summary>
        /// 显示科目字段对照
        /// </summary>
        private void KjkmZddz()
        {
            // Packs everything the mapping window needs into one Hashtable: year, name, data type
            // code and label, the header list from ReadExcelHeades, and the file path.
            Hashtable ht = new Hashtable();
            ht.Add("ND", excelZtnd);
            ht.Add("MC", excelZtmc);
            ht.Add("SJLX", "KJKM");
            ht.Add("SJLXNAME", "会计科目");
            ht.Add("HEADERS", ColumnsHeader);
            ht.Add("FILEPATH", ExcelFile);
            WindowOption wo = new WindowOption() { ID = "ExcelZddzView", IsModalWindow = true, ParentWindow = this.Window, Content = ht };
            this.ShowWindowRequest.Raise(wo);
            // Runs after Raise returns, so the counts include whatever the mapping window
            // imported.
            this.GetImportCountNums();
        }
        #endregion
        #region 序时账导入

        private ICommand loadXszCommand;

        public ICommand LoadXszCommand
        {
            get
            {
                if (loadXszCommand == null)
                {
                    loadXszCommand = new DelegateCommand(LoadXsz);
                }
                return loadXszCommand;
            }
        }

        /// <summary>
        /// 序时账文件加载
        /// </summary>
        private void LoadXsz()
        {
            // Reads the journal file's header; on success the journal mapping window opens.
            ReadExcelHeades(XszExcelFile, "XSZ");
        }

        /// <summary>
        /// 显示序时账字段对照
        /// </summary>
        private void XszZddz()
        {
            // Same payload as KjkmZddz, but with type XSZ and the journal file.
            Hashtable ht = new Hashtable();
            ht.Add("ND", excelZtnd);
            ht.Add("MC", excelZtmc);
            ht.Add("SJLX", "XSZ");
            ht.Add("SJLXNAME", "序时账");
            ht.Add("HEADERS", ColumnsHeader);
            ht.Add("FILEPATH", XszExcelFile);
            WindowOption wo = new WindowOption() { ID = "ExcelZddzView", IsModalWindow = true, ParentWindow = this.Window, Content = ht };
            this.ShowWindowRequest.Raise(wo);
            this.GetImportCountNums();
        }
        #endregion
        #region 余额表导入

        private ICommand loadYebCommand;

        public ICommand LoadYebCommand
        {
            get
            {
                if (loadYebCommand == null)
                {
                    loadYebCommand = new DelegateCommand(LoadYeb);
                }
                return loadYebCommand;
            }
        }

        /// <summary>
        /// 余额文件加载
        /// </summary>
        private void LoadYeb()
        {
            // Reads the balance file's header; on success the balance mapping window opens.
            ReadExcelHeades(YebExcelFile, "YEB");

        }

        /// <summary>
        /// 显示余额表字段对照
        /// </summary>
        private void YebZddz()
        {
            // Same payload as KjkmZddz, but with type YEB and the balance file.
            Hashtable ht = new Hashtable();
            ht.Add("ND", excelZtnd);
            ht.Add("MC", excelZtmc);
            ht.Add("SJLX", "YEB");
            ht.Add("SJLXNAME", "余额表");
            ht.Add("HEADERS", ColumnsHeader);
            ht.Add("FILEPATH", YebExcelFile);
            WindowOption wo = new WindowOption() { ID = "ExcelZddzView", IsModalWindow = true, ParentWindow = this.Window, Content = ht };
            this.ShowWindowRequest.Raise(wo);
            this.GetImportCountNums();
        }
        #endregion
        /// <summary>
        /// 获取表头
        /// </summary>
        public List<string> ColumnsHeader { get; set; }

        /// <summary>
        /// 从Excel文件中获取表头并根据类型进行类型判断
        /// </summary>
        private void ReadExcelHeades(string filePath, string Sjlx)
        {
            // An empty path only prompts. Otherwise the worker returns a Hashtable with HEADER,
            // MSG or Exception keys, and the completion handler opens the mapping window for Sjlx.
            if (string.IsNullOrEmpty(filePath))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请先选择要导入的文件！", ParentWindow = this.Window });
                return;
            }
            if (!string.IsNullOrEmpty(filePath))
            {
                this.ShowProgressBarRequest.Raise(null);
                var worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    Hashtable ht = new Hashtable();
                    ExcelHelper excel = null;
                    try
                    {
                        excel = new ExcelHelper(filePath);
                        int sheetNum = excel.GetSheetsNum();
                        // A single sheet uses its header at sheet 0, row 0 with no comparison.
                        // Sheet indices here start at 0, unlike the 1-based loops around
                        // ExportExcelToDataTable.
                        if (sheetNum == 1)
                        {
                            List<string> header = excel.GetExcelHeader(0, 0);
                            ht.Add("HEADER", header);
                        }
                        else
                        {
                            string _oldColumnHeader = string.Empty;
                            List<string> tempHeader = null;
                            for (int i = 0; i < sheetNum; i++)
                            {
                                // The first sheet that yields a non-empty joined header becomes
                                // the reference. A sheet with a null or blank header leaves the
                                // text empty, so the next sheet is tried as the reference.
                                if (string.IsNullOrEmpty(_oldColumnHeader))
                                {
                                    tempHeader = excel.GetExcelHeader(i, 0);
                                    if (tempHeader != null)
                                    {
                                        for (int j = 0; j < tempHeader.Count; j++)
                                        {
                                            // Only the part before the first backtick of each cell
                                            // counts. Cells "A`x" and "B`y" join to "AB", so two
                                            // sheets with the same leading parts match.
                                            _oldColumnHeader += tempHeader[j].Split('`')[0];
                                        }
                                    }
                                }
                                else
                                {
                                    string _newColumnHeader = string.Empty;
                                    List<string> header = excel.GetExcelHeader(i, 0);
                                    if (header != null)
                                    {
                                        for (int j = 0; j < header.Count; j++)
                                        {
                                            _newColumnHeader += header[j].Split('`')[0];
                                        }
                                        // The first later sheet whose joined text differs adds MSG
                                        // and stops the scan. Only one MSG is ever added.
                                        if (_newColumnHeader != _oldColumnHeader)
                                        {
                                            ht.Add("MSG", "选择的文件中的工作表的表头不一致，请确保每张工作表的表头一致！");
                                            break;
                                        }
                                    }
                                }
                            }
                            // HEADER is the reference sheet's full list, backtick parts included.
                            // It is null when no sheet gave a header, which includes sheetNum 0.
                            ht.Add("HEADER", tempHeader);
                        }
                    }
                    catch (IOException)
                    {
                        // Both catches store text under Exception, so the completion handler shows
                        // it without rethrowing.
                        ht.Add("Exception", "文件读取失败，请检查文件是否正被打开或使用，\n如果文件是由其他软件导出的您可将文件另存为后再进行导入");
                    }
                    catch (Exception ex)
                    {
                        ht.Add("Exception", ex.Message);
                    }
                    e.Result = ht;
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    this.CloseProgressBarRequest.Raise(null);
                    // Checks run in order: Exception, then MSG, then a missing or empty header.
                    // Each shows a message and stops before any mapping window opens.
                    Hashtable ht = e.Result as Hashtable;

                    if (ht.ContainsKey("Exception"))
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = ht["Exception"], ParentWindow = this.Window });
                        filePath = string.Empty;
                        return;
                    }
                    if (ht.ContainsKey("MSG"))
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = ht["MSG"], ParentWindow = this.Window });
                        filePath = string.Empty;
                        return;
                    }
                    ColumnsHeader = ht["HEADER"] as List<string>;
                    if (ColumnsHeader == null || ColumnsHeader.Count <= 0)
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "没有读取到文件的表头，请确保每张工作表的第一行为表头信息！", ParentWindow = this.Window });
                        filePath = string.Empty;
                        return;
                    }
                    // Sjlx picks the mapping window. A value other than KJKM, XSZ or YEB stores
                    // ColumnsHeader and opens nothing.
                    if (Sjlx == "KJKM")
                    {
                        KjkmZddz();
                        return;
                    }
                    if (Sjlx == "XSZ")
                    {
                        XszZddz();
                        return;
                    }
                    if (Sjlx == "YEB")
                    {
                        YebZddz();
                        return;
                    }
                };
                worker.RunWorkerAsync();
            }
        }
        #endregion
    }
}
