/*
 * Lets a user pair the column headers of an Excel workbook with a table of standard fields, then
 * imports every sheet of that workbook into the account-set database. The three data kinds are
 * KJKM, XSZ and YEB, labelled 会计科目, 序时账 and 余额表 in the prompts. Init reads the caller's
 * parameters, picks a default field type and calls autoMappedFields. That method rebuilds the
 * standard, workbook, paired and unpaired lists, which the user can then edit through the pairing
 * commands. ImpExcelData checks the pairing and runs one Save method per sheet inside a single
 * transaction on a BackgroundWorker. After a clean run it starts a per-kind follow-up: Jgqykm,
 * JgDfkm or JgFyyeb, and JgFyyeb finishes through SaveKMYE.
 */
#region Using Directives

using System.Data;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Commands;

using CALRIDEX.PRIVELIX.Seedwork.Utility;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.Entity.ZtMgr;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Windows;
using System.Linq;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Threading;

#endregion

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager
{
    /// <summary>
    /// Holds the pairing state shared by the commands and the import. ZddzjgList, read by every
    /// Save method on the worker thread, decides which workbook column fills which database key.
    /// </summary>
    public class ExcelZddzViewModel : ViewModelBase
    {
        private String title;
        private String gssm;
        private String sjlxContent;
        private Stopwatch _sw = new Stopwatch();
        #region Fileds
        /// <summary>
        /// Excel文件路径
        /// </summary>
        String ExcelFile;
        /// <summary>
        /// 账套年度
        /// </summary>
        String Excelztnd;
        /// <summary>
        /// 账套名称
        /// </summary>
        String Excelztmc;
        /// <summary>
        /// 数据类型
        /// </summary>
        String Sjlx;
        /// <summary>
        /// 数据类型名称
        /// </summary>
        String SjlxName;
        /// <summary>
        /// Excel的列头集合
        /// </summary>
        List<String> ColumnsHeader;
        /// <summary>
        /// 界面初始打开时默认选择的字段类型
        /// </summary>
        String SelectedZdlx;

        #endregion

        #region Ctor.
        /// <summary>
        /// 构造方法
        /// </summary>
        public ExcelZddzViewModel()
        {
            // The five lists are created once here and, within this class, only ever cleared and
            // refilled, never replaced. Views bound to them therefore keep tracking the same
            // instances.
            BzzdList = new ObservableCollection<BZZD>();
            QyzdList = new ObservableCollection<BZZD>();
            ZddzjgList = new ObservableCollection<ZDDZJG>();
            WdzBzzdList = new ObservableCollection<BZZD>();
            WdzQyzdList = new ObservableCollection<BZZD>();
        }

        #endregion

        #region Init
        /// <summary>
        /// 初始化，读取传入的参数并设置界面显示
        /// </summary>
        public override void Init()
        {
            // Base initialisation runs first so that ParamsData and the dialog requests are ready
            // before the parameters are read.
            base.Init();
            // All six keys must be present. A Hashtable returns null for a missing key, and
            // calling ToString on that null throws NullReferenceException.
            Hashtable param = ParamsData as Hashtable;
            ExcelFile = param["FILEPATH"].ToString();
            Excelztnd = param["ND"].ToString();
            Excelztmc = param["MC"].ToString();
            Sjlx = param["SJLX"].ToString();
            SjlxName = param["SJLXNAME"].ToString();
            // HEADERS is read with "as", so a value that is not a List<String> becomes null, and
            // autoMappedFields would then fail in its foreach over ColumnsHeader.
            ColumnsHeader = param["HEADERS"] as List<String>;
            // Sjlx picks which of the three format panels is visible and which field type is
            // selected first. Any value other than KJKM, XSZ or YEB leaves the visibilities unset
            // and SelectedZdlx null.
            if (Sjlx == "KJKM")
            {
                KJKMSfxs = System.Windows.Visibility.Visible;
                XSZSfxs = System.Windows.Visibility.Collapsed;
                YEBSfxs = System.Windows.Visibility.Collapsed;
                // KJKM has a single field type, and no command in this class changes it
                // afterwards.
                SelectedZdlx = "QIYEKEMU";
                GSSM = "格式说明：要导入的会计科目应包含以下数据";
                SjlxContent = "会计科目：科目编码，科目名称及方向";
            }
            else if (Sjlx == "XSZ")
            {
                XSZSfxs = System.Windows.Visibility.Visible;
                YEBSfxs = System.Windows.Visibility.Collapsed;
                KJKMSfxs = System.Windows.Visibility.Collapsed;
                // XSZ starts on the variant with separate debit and credit amounts. XSZ_HFXChecked
                // switches it to the variant with a direction column.
                SelectedZdlx = "XUSHIZHANG_HANJIEDAIFANGJINE";
                GSSM = "格式说明：要导入的序时账应包含以下数据";
                SjlxContent = "含借贷方金额：日期、凭证号、科目编码、科目名称、摘要、借方金额、贷方金额\n含方向：日期、凭证号、科目编码、科目名称、摘要、借贷方向、金额";
            }
            else if (Sjlx == "YEB")
            {
                YEBSfxs = System.Windows.Visibility.Visible;
                KJKMSfxs = System.Windows.Visibility.Collapsed;
                XSZSfxs = System.Windows.Visibility.Collapsed;
                // YEB starts on the variant with separate debit and credit balances.
                // YEB_HFXChecked switches it to the variant with direction columns.
                SelectedZdlx = "YUEBIAO_HANJIEDAIFANGYUE";
                GSSM = "格式说明：要导入的余额表应包含以下数据";
                SjlxContent = "含借贷方余额：科目编码、科目名称、期初借方、期初贷方、本期发生借方、本期发生贷方、期末借方、期末贷方\n含方向：科目编码、科目名称、期初方向、期初余额、本期发生借方、本期发生贷方、期末方向、期末余额";
            }
            Title = "字段对照及导入——" + SjlxName;
            // Must run last, after SelectedZdlx and ColumnsHeader are set, because both feed the
            // automatic pairing.
            autoMappedFields();
        }
        #endregion

        #region ViewModel Properties.
        /// <summary>
        /// 窗体Title属性
        /// </summary>
        public String Title
        {
            get { return this.title; }
            set { this.title = value; this.RaisePropertyChanged("Title"); }
        }
        /// <summary>
        /// 格式说明属性
        /// </summary>
        public String GSSM
        {
            get { return this.gssm; }
            set { this.gssm = value; this.RaisePropertyChanged("GSSM"); }
        }
        /// <summary>
        /// Excel列头属性
        /// </summary>
        public String SjlxContent
        {
            get { return this.sjlxContent; }
            set { this.sjlxContent = value; this.RaisePropertyChanged("SjlxContent"); }
        }
        #region 处理Radio按钮单击事件的命令
        /// <summary>
        /// 序时账 含借贷方金额单击事件
        /// </summary>
        private ICommand xSZ_HJDFJECheckedCommand;
        /// <summary>
        /// 序时账 含借贷方金额单击事件
        /// </summary>
        public ICommand XSZ_HJDFJECheckedCommand
        {
            get
            {
                // Created on first read and cached, so every binding receives the same command
                // instance. The other command properties in this class follow the same pattern.
                if (xSZ_HJDFJECheckedCommand == null)
                {
                    xSZ_HJDFJECheckedCommand = new DelegateCommand(XSZ_HJDFJEChecked);
                }
                return xSZ_HJDFJECheckedCommand;
            }
        }
        /// <summary>
        /// 序时账 含借贷方金额单击事件
        /// </summary>
        private void XSZ_HJDFJEChecked()
        {
            // Changing the field type reloads a different set of standard fields, so every pair
            // made so far, including manual ones, is discarded and rebuilt.
            SelectedZdlx = "XUSHIZHANG_HANJIEDAIFANGJINE";
            autoMappedFields();
        }
        /// <summary>
        /// 序时账 含方向单击事件
        /// </summary>
        private ICommand xSZ_HFXCheckedCommand;
        /// <summary>
        /// 序时账 含方向单击事件
        /// </summary>
        public ICommand XSZ_HFXCheckedCommand
        {
            get
            {
                if (xSZ_HFXCheckedCommand == null)
                {
                    xSZ_HFXCheckedCommand = new DelegateCommand(XSZ_HFXChecked);
                }
                return xSZ_HFXCheckedCommand;
            }
        }
        /// <summary>
        /// 序时账 含方向单击事件
        /// </summary>
        private void XSZ_HFXChecked()
        {
            SelectedZdlx = "XUSHIZHANG_HANFANGXIANG";
            autoMappedFields();
        }
        /// <summary>
        /// 余额表单 含借贷方余额单击事件
        /// </summary>
        private ICommand yEB_HJDFJECheckedCommand;
        /// <summary>
        /// 余额表单 含借贷方余额单击事件
        /// </summary>
        public ICommand YEB_HJDFJECheckedCommand
        {
            get
            {
                if (yEB_HJDFJECheckedCommand == null)
                {
                    yEB_HJDFJECheckedCommand = new DelegateCommand(YEB_HJDFJEChecked);
                }
                return yEB_HJDFJECheckedCommand;
            }
        }
        /// <summary>
        /// 余额表单 含借贷方余额单击事件
        /// </summary>
        private void YEB_HJDFJEChecked()
        {
            // Both YEB formats reuse the automatic pairing; only the SelectedZdlx value differs.
            SelectedZdlx = "YUEBIAO_HANJIEDAIFANGYUE";
            autoMappedFields();
        }
        /// <summary>
        /// 余额表单 含方向单击事件
        /// </summary>
        private ICommand yEB_HFXCheckedCommand;
        /// <summary>
        /// 余额表单 含方向单击事件
        /// </summary>
        public ICommand YEB_HFXCheckedCommand
        {
            get
            {
                if (yEB_HFXCheckedCommand == null)
                {
                    yEB_HFXCheckedCommand = new DelegateCommand(YEB_HFXChecked);
                }
                return yEB_HFXCheckedCommand;
            }
        }
        /// <summary>
        /// 余额表单 含方向单击事件
        /// </summary>
        private void YEB_HFXChecked()
        {
            // ImpExcelData compares this exact string to pick SaveYUEBIAO_HANJIEDAIFANGXIANG and
            // the delKMYE delete, so the two must stay identical.
            SelectedZdlx = "YUEBIAO_HANJIEDAIFANGXIANG";
            autoMappedFields();
        }
        #endregion 处理Radio按钮单击事件的命令

        #region 数据类型三种不同格式界面的显示和隐藏属性
        /// <summary>
        /// 会计科目界面显示S
        /// </summary>
        private System.Windows.Visibility kJKMSfxs;
        /// <summary>
        /// 会计科目界面显示
        /// </summary>
        public System.Windows.Visibility KJKMSfxs
        {
            get { return this.kJKMSfxs; }
            set { this.kJKMSfxs = value; this.RaisePropertyChanged("KJKMSfxs"); }
        }
        /// <summary>
        /// 序时账界面显示
        /// </summary>
        private System.Windows.Visibility xSZSfxs;
        /// <summary>
        /// 序时账界面显示
        /// </summary>
        public System.Windows.Visibility XSZSfxs
        {
            get { return this.xSZSfxs; }
            set { this.xSZSfxs = value; this.RaisePropertyChanged("XSZSfxs"); }
        }
        /// <summary>
        /// 余额表界面显示
        /// </summary>
        private System.Windows.Visibility yEBSfxs;
        /// <summary>
        /// 余额表界面显示
        /// </summary>
        public System.Windows.Visibility YEBSfxs
        {
            get { return this.yEBSfxs; }
            set { this.yEBSfxs = value; this.RaisePropertyChanged("YEBSfxs"); }
        }
        #endregion 数据类型三种不同格式界面的显示和隐藏属性

        #region 处理单击时SelectedZdlx的值
        /// <summary>
        /// 标准字段集合
        /// </summary>
        public ObservableCollection<BZZD> BzzdList
        {
            get;
            set;
        }
        /// <summary>
        /// 企业字段集合
        /// </summary>
        public ObservableCollection<BZZD> QyzdList
        {
            get;
            set;
        }
        /// <summary>
        /// 字段对照结果集合
        /// </summary>
        public ObservableCollection<ZDDZJG> ZddzjgList
        {
            get;
            set;
        }
        /// <summary>
        /// 未对应得标准字段集合
        /// </summary>
        public ObservableCollection<BZZD> WdzBzzdList
        {
            get;
            set;
        }
        /// <summary>
        /// 未对应得企业字段集合
        /// </summary>
        public ObservableCollection<BZZD> WdzQyzdList
        {
            get;
            set;
        }
        #region 撤销对照相关处理
        /// <summary>
        /// 对照结果DataGrid选中项
        /// </summary>
        private ZDDZJG dyjgSelectedItem;
        /// <summary>
        /// 对照结果DataGrid选中项
        /// </summary>
        public ZDDZJG DyjgSelectedItem
        {
            get { return dyjgSelectedItem; }
            set { dyjgSelectedItem = value; this.RaisePropertyChanged("DyjgSelectedItem"); }
        }
        /// <summary>
        /// 重新对照
        /// </summary>
        private ICommand cxDzCommand;
        /// <summary>
        /// 重新对照
        /// </summary>
        public ICommand CxDzCommand
        {
            get
            {
                if (cxDzCommand == null)
                {
                    // Re-pairing means running the automatic match again from scratch. Manual
                    // pairs and undone pairs are lost, and the lists return to what
                    // autoMappedFields derives.
                    cxDzCommand = new DelegateCommand(this.autoMappedFields);
                }
                return cxDzCommand;
            }
        }
        #endregion 撤销对照相关处理

        /// <summary>
        /// 手动对照
        /// </summary>
        private ICommand sdDzCommand;
        /// <summary>
        /// 手动对照
        /// </summary>
        public ICommand SdDzCommand
        {
            get
            {
                if (sdDzCommand == null)
                {
                    sdDzCommand = new DelegateCommand(this.SddzField);
                }
                return sdDzCommand;
            }
        }
        /// <summary>
        /// 列头手动对应
        /// </summary>
        private void SddzField()
        {
            // Both sides must be selected. Each missing side shows its own prompt and stops
            // without changing any list.
            if (QyzdSelectedItem == null)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "请在Excel列头中选中一条要对应的字段！",
                    ParentWindow = Window
                });
                return;
            }
            if (BzzdSelectedItem == null)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "请在标准列头中选中一条要对应的字段！",
                    ParentWindow = Window
                });
                return;
            }

            // Builds the pair the same way autoMappedFields does. DbType comes from the standard
            // field, and both sample fields take the workbook column's sample value.
            ZDDZJG mapedSolution = new ZDDZJG();
            mapedSolution.BzzdName = BzzdSelectedItem.Name;
            mapedSolution.Bzzdzdmc = BzzdSelectedItem.Zdmc;
            mapedSolution.QyzdName = QyzdSelectedItem.Name;
            mapedSolution.DbType = BzzdSelectedItem.DbType;
            mapedSolution.QyzdSjyb = QyzdSelectedItem.Sjyb;
            mapedSolution.BzzdSjyb = QyzdSelectedItem.Sjyb;

            // Adding the pair and removing both fields from the unpaired lists moves them into the
            // result, so neither can be paired a second time by hand.
            ZddzjgList.Add(mapedSolution);
            WdzBzzdList.Remove(BzzdSelectedItem);
            WdzQyzdList.Remove(QyzdSelectedItem);
            // Both selections are cleared and then set to the first item still unpaired, so the
            // user can pair the next fields directly. When a list is empty its selection stays
            // null, and the next call shows the prompt.
            BzzdSelectedItem = null;
            QyzdSelectedItem = null;
            if (WdzBzzdList.Count > 0)
            {
                BzzdSelectedItem = WdzBzzdList[0];
            }
            if (WdzQyzdList.Count > 0)
            {
                QyzdSelectedItem = WdzQyzdList[0];
            }
        }
        /// <summary>
        /// 标准字段选中项
        /// </summary>
        private BZZD bzzdSelectedItem;
        /// <summary>
        /// 标准字段选中项
        /// </summary>
        public BZZD BzzdSelectedItem
        {
            get { return bzzdSelectedItem; }
            set { bzzdSelectedItem = value; this.RaisePropertyChanged("BzzdSelectedItem"); }
        }
        /// <summary>
        /// 企业字段选中项
        /// </summary>
        private BZZD qyzdSelectedItem;
        /// <summary>
        /// 企业字段选中项
        /// </summary>
        public BZZD QyzdSelectedItem
        {
            get { return qyzdSelectedItem; }
            set { qyzdSelectedItem = value; this.RaisePropertyChanged("QyzdSelectedItem"); }
        }
        /// <summary>
        /// 查询对照结果
        /// </summary>
        private ICommand cxCommand;
        /// <summary>
        /// 查询对照结果
        /// </summary>
        public ICommand CxCommand
        {
            get
            {
                if (cxCommand == null)
                {
                    cxCommand = new DelegateCommand(CxDygx);
                }
                return cxCommand;
            }
        }
        /// <summary>
        /// 查询对照结果
        /// </summary>
        private void CxDygx()
        {
            #region 判断
            // Undo needs a selected pair; without one a message is shown and nothing changes.
            if (DyjgSelectedItem == null)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "请选择一条要撤销的对照结果",
                    ParentWindow = Window
                });
                return;
            }
            #endregion 判断

            #region 转移数据
            // The fields are found again by Name in the full lists and returned to the unpaired
            // lists. With duplicate names, FirstOrDefault takes the first one in list order.
            this.WdzBzzdList.Add(this.BzzdList.FirstOrDefault(t => t.Name == this.DyjgSelectedItem.BzzdName));
            this.WdzQyzdList.Add(this.QyzdList.FirstOrDefault(t => t.Name == this.DyjgSelectedItem.QyzdName));
            // The lookups above read DyjgSelectedItem, so they run before the pair is taken out of
            // ZddzjgList.
            this.ZddzjgList.Remove(this.DyjgSelectedItem);
            #endregion 转移数据
        }
        /// <summary>
        /// 自动对照字段,点击会计科目,序时账,余额表单的对照时会自动对照字段
        /// </summary>
        private void autoMappedFields()
        {
            //如果没有选择文件则返回
            if (String.IsNullOrEmpty(this.ExcelFile))
            {
                // Without a file path nothing is rebuilt, and the lists keep their current
                // contents.
                return;
            }
            //清空所有集合
            this.ZddzjgList.Clear();
            // All five lists and both selections are reset so that no pair or field from the
            // previous field type survives the reload.
            this.BzzdList.Clear();
            this.QyzdList.Clear();
            this.WdzQyzdList.Clear();
            this.WdzBzzdList.Clear();
            this.BzzdSelectedItem = null;
            this.QyzdSelectedItem = null;
            //1、获取标准字段进行循环
            DataTable dtBzzd = ExcelImpMgr.GetBzzdByType(SelectedZdlx);
            // Each row of the standard-field table becomes one BZZD. Column mc gives the displayed
            // Name, and zdmc gives the key that the Save methods use in their parameter tables.
            BZZD bzzd = null;
            String key = null;
            String[] keys = null;
            foreach (DataRow dr in dtBzzd.Rows)
            {
                bzzd = new BZZD();
                bzzd.Name = dr["mc"].ToString();
                bzzd.Zdmc = dr["zdmc"].ToString();
                // Boolean.Parse accepts only the text True or False (case-insensitive, surrounding
                // spaces allowed). Any other content in Sfbd throws and stops the rebuild.
                bzzd.Sfbd = Boolean.Parse(dr["Sfbd"].ToString());
                //设置脚本的名称
                if (bzzd.Sfbd)
                {
                    //如果字段为必对字段，则字段的脚本名称有所不同
                    bzzd.Zdqc = bzzd.Name + "<必对>";
                }
                else
                {
                    // Zdqc is the display text. A required field gets the suffix, so the Name 科目编码
                    // would show as 科目编码<必对>.
                    bzzd.Zdqc = bzzd.Name;
                }
                bzzd.IsSelected = false;
                bzzd.DbType = dr["sjlx"].ToString();
                // A DBNull keywords value becomes an empty string and adds no keywords. Otherwise
                // the text is split on the Chinese enumeration comma, so "A、B" yields two
                // keywords.
                key = dr["keywords"] == DBNull.Value ? "" : dr["keywords"].ToString();
                if (!String.IsNullOrEmpty(key))
                {
                    keys = key.Split(new Char[] { '、' });
                    foreach (String k in keys)
                    {
                        bzzd.KeyWordsList.Add(k);
                    }
                }
                BzzdList.Add(bzzd);
            }
            //2、获取企业的字段
            BZZD qybzzd = null;
            // Each header has the form name`sample. The part before the first backtick becomes
            // Name and the part after it becomes Sjyb. A header with no backtick makes index 1
            // fail.
            foreach (String colName in this.ColumnsHeader)
            {
                qybzzd = new BZZD();
                qybzzd.Name = colName.Split(new Char[] { '`' })[0];
                qybzzd.Sjyb = colName.Split(new Char[] { '`' })[1];
                qybzzd.IsSelected = false;
                QyzdList.Add(qybzzd);
            }

            //3、匹配企业字段
            ZDDZJG mapedSolution = null;
            // isExistOfBzzd records whether the current workbook column found any match. mapedflag
            // is false only while the first workbook column is being matched.
            bool isExistOfBzzd = false;
            var mapedflag = false;
            /*用于存储已经被匹配的标准字段*/
            List<String> bzdSet = new List<String>();
            // Standard fields are matched against every workbook column. The column name is
            // trimmed and all spaces are removed, so "科目 编码 " is compared as 科目编码.
            foreach (BZZD qyzd in this.QyzdList)
            {
                if (qyzd == null)
                {
                    continue;
                }
                isExistOfBzzd = false;
                foreach (BZZD bzd in this.BzzdList)
                {
                    /*如果标准字段集合中的字段和当前企业字段集合中的字段相等
                     如果标准字段集合中的字段并不等于当前字段，则判断他的最匹配的脚本集合*/
                    if (StringComparer.OrdinalIgnoreCase.Equals(qyzd.Name.Trim().Replace(" ", ""), bzd.Name) ||
                        bzd.KeyWordsList.Any(t => t == qyzd.Name.Trim().Replace(" ", "")))
                    {
                        isExistOfBzzd = true;
                        // Each match becomes a pair, and the standard Name is recorded in bzdSet
                        // so the field is kept out of the unpaired list. Nothing here stops one
                        // standard field from being paired with more than one column.
                        mapedSolution = new ZDDZJG();
                        mapedSolution.BzzdName = bzd.Name;
                        mapedSolution.Bzzdzdmc = bzd.Zdmc;
                        mapedSolution.QyzdSjyb = qyzd.Sjyb;
                        mapedSolution.QyzdName = qyzd.Name;
                        mapedSolution.BzzdSjyb = qyzd.Sjyb;
                        mapedSolution.DbType = bzd.DbType;
                        this.ZddzjgList.Add(mapedSolution);
                        bzdSet.Add(bzd.Name);
                        // Because mapedflag is still false for the first workbook column, that
                        // column may pair with several standard fields. Every later column stops
                        // at its first match.
                        if (mapedflag)
                        {
                            break;
                        }
                    }
                }
                mapedflag = true;
                //未匹配的企业字段
                if (!isExistOfBzzd)
                {
                    // A workbook column with no match goes to the unpaired list, where it can
                    // still be paired by hand.
                    this.WdzQyzdList.Add(qyzd);
                }
            }
            //所有未对应的标准字段
            foreach (BZZD bzzd1 in this.BzzdList)
            {
                //已匹配集合中不包含标准字段集合中的字段则把它添加进去
                if (!bzdSet.Any(bzd => StringComparer.Ordinal.Equals(bzd, bzzd1.Name)))
                {
                    // Standard fields never matched become unpaired. ImpExcelData refuses to
                    // import while any of these has Sfbd set.
                    this.WdzBzzdList.Add(bzzd1);
                }
            }
        }

        #region 清空对照结果
        /// <summary>
        /// 清空对照结果
        /// </summary>
        private ICommand qbcxCommand;
        /// <summary>
        /// 清空对照结果
        /// </summary>
        public ICommand QbcxCommand
        {
            get
            {
                if (qbcxCommand == null)
                {
                    qbcxCommand = new DelegateCommand(Qbcx);
                }
                return qbcxCommand;
            }
        }
        /// <summary>
        /// 清空对照结果
        /// </summary>
        private void Qbcx()
        {
            // Removes every pair and lists every field as unpaired again, in original order.
            // Unlike CxDzCommand, no automatic matching is redone, and the selections are left as
            // they were.
            this.ZddzjgList.Clear();
            this.WdzQyzdList.Clear();
            this.WdzBzzdList.Clear();
            foreach (BZZD item in this.BzzdList)
            {
                this.WdzBzzdList.Add(item);
            }
            foreach (BZZD item in this.QyzdList)
            {
                this.WdzQyzdList.Add(item);
            }
        }
        #endregion 清空对照结果
        #endregion
        #endregion

        #region 导入EXCEL数据
        /// <summary>
        /// 导入企业数据
        /// </summary>
        private ICommand impExcelDataCommand;
        /// <summary>
        /// 导入企业数据
        /// </summary>
        public ICommand ImpExcelDataCommand
        {
            get
            {
                if (impExcelDataCommand == null)
                {
                    impExcelDataCommand = new DelegateCommand(this.ImpExcelData);
                }
                return impExcelDataCommand;
            }
        }
        /// <summary>
        /// 导入企业数据
        /// </summary>
        private void ImpExcelData()
        {
            // Declared outside the worker lambda and reassigned there once per sheet.
            DataTable dtExcelData = null;

            #region 逻辑校验

            //1、判断excel文件地址中是否为空
            if (string.IsNullOrEmpty(ExcelFile))
            {
                // Without a file path the import stops before any database work.
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "请选择要导入的文件！",
                    ParentWindow = Window
                });
                return;
            }

            //2、判断是否有必对字段未对照
            var i = WdzBzzdList.Where(p => p.Sfbd == true).Count();
            // Any required standard field still unpaired blocks the import. Its Name is listed in
            // the message.
            if (i > 0)
            {
                // Names are joined with a trailing comma each, so A and B give "A,B,". The
                // Substring below then removes the final comma.
                string str = string.Empty;
                foreach (BZZD item in WdzBzzdList)//标准字段
                {
                    if (item.Sfbd)
                        str += item.Name + ",";
                }
                string eMesage = "以下是必须对照的字段您还没有对照：" + str;
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = eMesage.Substring(0, eMesage.Length - 1),
                    ParentWindow = Window
                });
                return;
            }

            // Only YEB depends on accounts already imported for the year Excelztnd. A null or
            // empty account table stops the import here.
            if (Sjlx == "YEB")
            {
                //3.验证余额表数据是否匹配会计科目数据
                DataTable dtqykm = ZtMgr.GetQykmData(Excelztnd);
                if (dtqykm == null || dtqykm.Rows.Count == 0)
                {
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = "未查询到导入的企业科目，请确保企业科目已经导入到系统中！",
                        ParentWindow = Window
                    });
                    return;
                }
            }

            #endregion 逻辑校验

            ExcelHelper excelHelper = null;
            try
            {
                // Only an IOException from opening the workbook is reported to the user; any other
                // exception propagates.
                excelHelper = new ExcelHelper(this.ExcelFile);
            }
            catch (IOException)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "文件读取失败，请检查文件是否正被打开或使用，\n如果文件是由其他软件导出的您可将文件另存为后再进行导入",
                    ParentWindow = Window
                });
                return;
            }
            // Sheet numbers are treated as 1-based in the loop below, which runs from 1 up to this
            // count.
            int sheetNum = excelHelper.GetSheetsNum();

            //帐套中是否已经进行过导入
            Boolean existFlag = false;
            // Asks, per data kind, whether data for this year was already imported. An unknown
            // Sjlx leaves the flag false, and no confirmation is asked.
            switch (Sjlx)
            {
                case "KJKM": existFlag = ZtMgr.QykmSfdr(Excelztnd); break;
                case "XSZ": existFlag = ZtMgr.PzxxSfdr(Excelztnd); break;
                case "YEB": existFlag = ZtMgr.KmyebSfdr(Excelztnd); break;
            }

            //已导入过则确认后清空之前的数据
            if (existFlag)
            {
                string msg = "该企业" + Excelztnd + "的" + SjlxName + "已经导入，重新导入会清空之前的数据，是否继续？";
                MessageBoxNotification cg = new MessageBoxNotification
                {
                    Content = msg,
                    Button = MessageBoxButton.OKCancel,
                    Icon = MessageBoxImage.Question,
                    ParentWindow = Window
                };
                ShowDialogRequest.Raise(cg);
                // Only Cancel aborts. The old data is not deleted here but inside the worker's
                // transaction, so a rolled-back import leaves it in place.
                if (cg.Result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            // Filled by the two XSZ Save methods on the worker thread and read by JgDfkm once the
            // worker has finished. A new list is created for each import.
            List<Dfkm> dfkmList = new List<Dfkm>();

            // The progress bar opens before the worker starts and is closed first thing in
            // RunWorkerCompleted.
            ShowProgressBarRequest.Raise(null);
            #region   交给异步线程

            // DoWork runs on a thread-pool thread. RunWorkerCompleted runs on the thread that
            // called RunWorkerAsync, here the UI thread, which is why the dialogs are raised
            // there.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                // Success starts true and is set to false only when the error list is non-empty.
                ReturnValue returnValue = new ReturnValue();
                returnValue.Success = true;
                // One helper is used for the deletes, every Save call and the account-set record,
                // so all of them go through the same BeginTransaction.
                IDBHelper dbHelper = DB.ZtDBHelper;

                // The old data is deleted and all sheets are written in one transaction: any
                // validation error on any sheet rolls the whole import back, and only a run with
                // no errors commits.
                try
                {
                    dbHelper.BeginTransaction();
                    // The delete is chosen by SelectedZdlx rather than Sjlx. Both YEB formats run
                    // delKMYE and both XSZ formats run delPZXX, always for the year Excelztnd.
                    if (existFlag)
                    {
                        if (SelectedZdlx == "YUEBIAO_HANJIEDAIFANGYUE")
                        {
                            dbHelper.Delete("delKMYE", Excelztnd);
                        }
                        else if (SelectedZdlx == "YUEBIAO_HANJIEDAIFANGXIANG")
                        {
                            dbHelper.Delete("delKMYE", Excelztnd);
                        }
                        else if (SelectedZdlx == "XUSHIZHANG_HANJIEDAIFANGJINE")
                        {
                            dbHelper.Delete("delPZXX", Excelztnd);
                        }
                        else if (SelectedZdlx == "XUSHIZHANG_HANFANGXIANG")
                        {
                            dbHelper.Delete("delPZXX", Excelztnd);
                        }
                        else if (SelectedZdlx == "QIYEKEMU")
                        {
                            dbHelper.Delete("delDMQYKM", Excelztnd);
                        }
                    }

                    List<ErrorMsg> errorList = new List<ErrorMsg>();

                    //总共有多少个sheet页就轮询几次
                    for (int sheet = 1; sheet <= sheetNum; sheet++)
                    {
                        // A sheet that yields null is skipped entirely, including the account-set
                        // record update below.
                        dtExcelData = excelHelper.GetDataTableFromExcel(sheet);
                        if (dtExcelData != null)
                        {
                            // Each Save method validates the rows of one sheet, appends problems
                            // to the shared errorList, and inserts the valid rows at once. Those
                            // inserts are undone later if any sheet produced an error.
                            if (SelectedZdlx == "YUEBIAO_HANJIEDAIFANGYUE")
                            {
                                SaveYUEBIAO_HANJIEDAIFANGYUE(dtExcelData, sheet, dbHelper, errorList);
                            }
                            else if (SelectedZdlx == "YUEBIAO_HANJIEDAIFANGXIANG")
                            {
                                SaveYUEBIAO_HANJIEDAIFANGXIANG(dtExcelData, sheet, dbHelper, errorList);
                            }
                            else if (SelectedZdlx == "XUSHIZHANG_HANJIEDAIFANGJINE")
                            {
                                SaveXUSHIZHANG_HANJIEDAIFANGJINE(dtExcelData, sheet, dbHelper, errorList, dfkmList);
                            }
                            else if (SelectedZdlx == "XUSHIZHANG_HANFANGXIANG")
                            {
                                SaveXUSHIZHANG_HANFANGXIANG(dtExcelData, sheet, dbHelper, errorList, dfkmList);
                            }
                            else if (SelectedZdlx == "QIYEKEMU")
                            {
                                SaveQIYEKEMU(dtExcelData, sheet, dbHelper, errorList);
                            }

                            //导入任何数据，都需要设置已导入的标记
                            dbHelper.Delete("delZTXX", Excelztnd);//删除
                            // The account-set record is deleted and inserted again for every
                            // non-null sheet, each time with the same values from Excelztnd and
                            // Excelztmc.
                            Hashtable ztmcClass = new Hashtable();
                            ztmcClass.Add("ZTMC", Excelztmc);
                            ztmcClass.Add("ND", Excelztnd);
                            ztmcClass.Add("YYBZ", 'Y');
                            ztmcClass.Add("ZTBM", "000");//暂时没有组织编码
                            ztmcClass.Add("CWRJ", "");  //导入默认为空
                            dbHelper.Insert("InsertZtxx", ztmcClass); //插入            
                        }
                    }
                    // Commit happens only when no sheet produced an error. Otherwise the error
                    // list travels back in returnValue.Data, and the rollback also undoes the
                    // earlier delete.
                    if (errorList.Count == 0)
                    {
                        dbHelper.CommitTransaction();
                    }
                    else
                    {
                        returnValue.MessageCode = "1";
                        returnValue.Success = false;
                        returnValue.Data = errorList;
                        dbHelper.RollbackTransaction();
                    }
                }
                catch (Exception)
                {
                    // Any exception rolls back and is rethrown. BackgroundWorker then hands it to
                    // RunWorkerCompleted as e.Error instead of a result.
                    dbHelper.RollbackTransaction();
                    throw;
                }
                e.Result = returnValue;
            };
            bw.RunWorkerCompleted += (sender, e) =>
                {
   
                    CloseProgressBarRequest.Raise(null);
                    if (e.Error != null)
                    {
                        // A worker exception is rethrown on the UI thread after the progress bar
                        // has been closed.
                        throw e.Error;
                    }
                    ReturnValue result = e.Result as ReturnValue;

                    if (result.Success)
                    {

                        // Each follow-up starts its own worker and shows its own success message;
                        // this handler only starts it. YEB, and any Sjlx other than KJKM or XSZ,
                        // goes to JgFyyeb.
                        switch (Sjlx)
                        {
                            case "KJKM": Jgqykm(); break;
                            case "XSZ": JgDfkm(dfkmList); break;
                            default: JgFyyeb(); break;
                        }

                        // The operation log is written as soon as the follow-up has been started,
                        // before it finishes. AppContext.CurrentTODO must contain XMBM, or
                        // ToString on a null fails.
                        OperationMgr.Log(new OperationInfo()
                        {
                            Description = "Excel数据导入成功",
                            Type = 2,
                            UserName = AppContext.CurrentUser.UserID,
                            ProjectNumber = AppContext.CurrentTODO["XMBM"].ToString(),
                            TaxOfficeNumber = AppContext.CurrentUser.EnterpriseID
                        });

                    }
                    else
                    {
                        // Validation errors are shown in the modal ErrorMessageBox window, with
                        // the error list itself as its content.
                        List<ErrorMsg> errorlist = result.Data as List<ErrorMsg>;
                        if (errorlist != null && errorlist.Count > 0)
                        {
                            CloseProgressBarRequest.Raise(null);
                            WindowOption wp = new WindowOption();
                            wp.ID = "ErrorMessageBox";
                            wp.IsModalWindow = true;
                            wp.ParentWindow = Window;
                            wp.Content = errorlist;
                            MVVMHelper.ShowWindow(wp);
                        }
                    }
                };

            bw.RunWorkerAsync();

            #endregion
        }
        #region  非余额表数据处理
        /// <summary>
        /// 修改对方科目
        /// </summary>
        /// <param name="dfkmList"></param>
        private void JgDfkm(List<Dfkm> dfkmList)
        {
            // Runs after the main import has committed, in a separate transaction. Contra-account
            // updates that fail roll back on their own and leave the imported vouchers in place.
            IDBHelper dbHelper = DB.ZtDBHelper;

            ShowProgressBarRequest.Raise(null);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                try
                {
                    dbHelper.BeginTransaction();

                    // Each Dfkm sends one voucher's key parts and its two "|"-joined name lists to
                    // ZtMgr.UpdateDFKM.
                    foreach (Dfkm k in dfkmList)
                    {
                        Hashtable dfkmClass = new Hashtable();
                        dfkmClass["DFKMDAI"] = k.DfkmDai;
                        dfkmClass["DFKMJIE"] = k.DfkmJie;
                        dfkmClass["PZXX"] = k.Pzxx;
                        dfkmClass["PZZ"] = k.Pzz;
                        dfkmClass["PZH"] = k.Pzh;
                        dfkmClass["PZRQ"] = k.Pzrq;
                        ZtMgr.UpdateDFKM(dbHelper, dfkmClass);
                    }

                    dbHelper.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // The exception is kept in e.Result, the transaction is rolled back, and the
                    // exception is rethrown.
                    e.Result = ex;
                    dbHelper.RollbackTransaction();
                    throw;
                }
            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                CloseProgressBarRequest.Raise(null);
                Exception error = e.Result as Exception;
                if (error != null)
                {
                    throw error;
                }
                // Success is reported only after the contra-account update, because this is the
                // last step of an XSZ import.
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = SjlxName + "数据导入成功！",
                    ParentWindow = Window
                });
            };
            bw.RunWorkerAsync();
        }
        /// <summary>
        /// 保存企业科目
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="sheetIndex"></param>
        /// <param name="ztDBhelper"></param>
        /// <param name="errorList"></param>
        private void SaveQIYEKEMU(DataTable dt, int sheetIndex, IDBHelper ztDBhelper, List<ErrorMsg> errorList)
        {
            // Counts spreadsheet rows for the messages. It starts at 2 so that the first data row
            // is reported as row 2, below the header row, and it grows by one for every DataRow,
            // skipped or not.
            int rowNum = 2;//默认是企业字段的数据从第二行开始导入
            //遍历每一行数据
            foreach (DataRow dr in dt.Rows)
            {
                Hashtable paramClass = new Hashtable();
                bool rowFlag = true;
                foreach (ZDDZJG xp in ZddzjgList)
                {
                    // Each pair copies the workbook cell into the standard key Bzzdzdmc, with NUL
                    // characters removed.
                    paramClass[xp.Bzzdzdmc] = dr[xp.QyzdName].ToString().Replace("\0", "");
                    // A non-empty KMXZ must contain 借 or 贷, or the row gets a type 1 error. An
                    // empty KMXZ passes here and is dropped silently by the next check.
                    if (xp.Bzzdzdmc == "KMXZ" && !String.IsNullOrEmpty(paramClass[xp.Bzzdzdmc].ToString()) && !paramClass[xp.Bzzdzdmc].ToString().Contains("借") &&
                            !paramClass[xp.Bzzdzdmc].ToString().Contains("贷"))
                    {
                        rowFlag = false;
                        errorList.Add(new ErrorMsg()
                        {
                            ErrorType = 1,
                            Msg = "会计科目第" + sheetIndex + "个Sheet页的第" + rowNum + "行" + xp.QyzdName + "的值应包含 借 或者 贷 字！\n"
                        });
                    }
                }
                // KM_DM, KM_MC and KMXZ must all be mapped. A missing key gives null, and ToString
                // on it throws. A value that is empty or exactly "0" drops the row without an
                // error.
                if (rowFlag)
                {
                    //判断科目代码，科目名称，科目性质的值有效性,为0代表不符合要求
                    if (paramClass["KM_DM"].ToString() == "0" || string.IsNullOrEmpty(paramClass["KM_DM"].ToString())
                        || paramClass["KM_MC"].ToString() == "0" || string.IsNullOrEmpty(paramClass["KM_MC"].ToString())
                        || paramClass["KMXZ"].ToString() == "0" || string.IsNullOrEmpty(paramClass["KMXZ"].ToString()))
                    {
                        rowNum++;
                        continue;
                    }
                    paramClass["ND"] = Excelztnd;
                    //企业科目性质统一改成J和D
                    if (paramClass["KMXZ"].ToString().Contains("借"))
                    {
                        // Any KMXZ containing 借 becomes J, and everything else becomes D. So 借方
                        // gives J, 贷 gives D, and a value holding both characters gives J.
                        paramClass["KMXZ"] = "J";
                    }
                    else
                    {
                        paramClass["KMXZ"] = "D";
                    }
                    ztDBhelper.Insert("InsertDMQYKMEX", paramClass);
                }
                rowNum++;
            }
        }
        /// <summary>
        /// 保存序时账(含借贷方金额)
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="sheetIndex"></param>
        /// <param name="ztDBhelper"></param>
        private void SaveXUSHIZHANG_HANJIEDAIFANGJINE(DataTable dt, int sheetIndex, IDBHelper ztDBhelper, List<ErrorMsg> errorList, List<Dfkm> dfkmList)
        {
            // Row numbering and the 2 offset work as in SaveQIYEKEMU. pzh, pzz and pzrq carry the
            // last voucher header seen, so a row with an empty PZH joins the voucher above it.
            int rowNum = 2;//默认是企业字段的数据从第二行开始导入
            string pzh = string.Empty;
            string pzz = string.Empty;
            DateTime pzrq = new DateTime();

            // pzxx holds the key "PZH,PZZ,yyyy-MM-dd" of the voucher being collected. jfKMMC and
            // dfKMMC gather its account names, each followed by "|".
            StringBuilder pzxx = new StringBuilder();
            //记录当前的借方科目名称
            StringBuilder jfKMMC = new StringBuilder();
            StringBuilder dfKMMC = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                Hashtable paramClass = new Hashtable();
                bool rowFlag = true;
                // Stays at DateTime's default when RQ is empty. That default has year 1, so a row
                // that starts a voucher without a date fails the year check below.
                DateTime dtime = new DateTime();
                foreach (ZDDZJG xp in ZddzjgList)
                {
                    paramClass[xp.Bzzdzdmc] = dr[xp.QyzdName].ToString().Replace("\0", "");
                    if (xp.Bzzdzdmc == "KM_DM" || xp.Bzzdzdmc == "KMMC")
                    {

                        // An empty or "0" KM_DM or KMMC drops the row without an error. The
                        // continue skips only this pair's remaining checks; the other columns are
                        // still read.
                        if (String.IsNullOrEmpty(paramClass[xp.Bzzdzdmc].ToString()) || paramClass[xp.Bzzdzdmc].ToString() == "0")
                        {
                            rowFlag = false;
                            continue;
                        }
                    }
                    // An empty amount becomes 0. Otherwise Convert.ToDecimal parses it with the
                    // current culture, and only a FormatException is turned into a type 1 error.
                    if (xp.Bzzdzdmc == "JFJE" || xp.Bzzdzdmc == "DFJE")
                    {
                        try
                        {
                            if (String.IsNullOrEmpty(paramClass[xp.Bzzdzdmc].ToString()))
                            {
                                paramClass[xp.Bzzdzdmc] = 0;
                            }
                            else
                            {
                                paramClass[xp.Bzzdzdmc] = Convert.ToDecimal(paramClass[xp.Bzzdzdmc].ToString());
                            }
                        }
                        catch (FormatException)
                        {
                            rowFlag = false;
                            errorList.Add(new ErrorMsg()
                            {
                                ErrorType = 1,
                                Msg = "序时账第" + sheetIndex + "个Sheet页的第" + rowNum + "行" + xp.QyzdName + "的值应为数字格式！\n"
                            });
                        }
                    }
                    // The date is tried first as exact yyyyMMdd text, then as an Excel serial day
                    // number through FromOADate, then by DateTime.Parse. Only when all three fail
                    // is a type 3 error added.
                    if (xp.Bzzdzdmc == "RQ" && !String.IsNullOrEmpty(paramClass[xp.Bzzdzdmc].ToString()))
                    {
                        try
                        {
                            dtime = DateTime.ParseExact(paramClass[xp.Bzzdzdmc].ToString(), "yyyyMMdd", null, DateTimeStyles.AllowWhiteSpaces);
                        }
                        catch
                        {
                            try
                            {
                                dtime = DateTime.FromOADate(double.Parse(paramClass[xp.Bzzdzdmc].ToString()));
                            }
                            catch
                            {
                                try
                                {
                                    dtime = DateTime.Parse(paramClass[xp.Bzzdzdmc].ToString());
                                }
                                catch
                                {
                                    errorList.Add(new ErrorMsg()
                                    {
                                        ErrorType = 3,
                                        Msg = "序时账第" + sheetIndex + "个Sheet页的第" + rowNum + "行" + xp.QyzdName + "的值 " + paramClass[xp.Bzzdzdmc].ToString() + " 不是有效的日期格式！\n"
                                    });
                                    rowFlag = false;
                                }
                            }
                        }
                    }
                }
                //如果表格中的记录,所有的字段都符合规范,则保存到数据库中
                if (rowFlag)
                {
                    // A non-empty PZH starts a voucher header, taking its date from this row. PZZ
                    // is optional and becomes empty when unmapped. Rows with an empty PZH keep the
                    // previous header and ignore their own date.
                    if (!String.IsNullOrEmpty(paramClass["PZH"].ToString()))
                    {
                        pzh = paramClass["PZH"].ToString();
                        pzz = paramClass.ContainsKey("PZZ") ? paramClass["PZZ"].ToString() : "";
                        pzrq = dtime;
                    }
                    int year = pzrq.Year;
                    // The year is compared as text with Excelztnd, so the two must match character
                    // for character. A mismatch adds an error and skips the row, incrementing
                    // rowNum itself because continue bypasses the increment at the loop's end.
                    if (year.ToString() != this.Excelztnd)
                    {
                        errorList.Add(new ErrorMsg()
                        {
                            ErrorType = 3,
                            Msg = "序时账第" + sheetIndex + "个Sheet页的第" + rowNum + "行的值 " + pzrq.Year.ToString() + "与帐套年度" + this.Excelztnd + "不一致！\n"
                        });
                        rowNum++;
                        continue;
                    }
                    paramClass["PZH"] = pzh;
                    paramClass["PZZ"] = pzz;
                    // ND is the voucher year and PZQJ its month (1 to 12). PZFSRQ is the date
                    // formatted as yyyy-MM-dd, which also goes into the voucher key.
                    paramClass["ND"] = pzrq.Year;
                    paramClass["PZQJ"] = pzrq.Month;
                    paramClass["PZFSRQ"] = pzrq.Date.ToString("yyyy-MM-dd");
                    // A non-zero JFJE makes the row a debit and forces DFJE to 0; otherwise it is
                    // a credit with JFJE 0. So JFJE 100 with DFJE 50 is stored as J, 100 and 0.
                    if (decimal.Parse(paramClass["JFJE"].ToString()) != 0)
                    {
                        paramClass["JDFX"] = "J";
                        paramClass["JFJE"] = paramClass["JFJE"];
                        paramClass["DFJE"] = 0;
                    }
                    else
                    {
                        paramClass["JDFX"] = "D";
                        paramClass["JFJE"] = 0;
                        paramClass["DFJE"] = paramClass["DFJE"];
                    }

                    #region 分析对方科目并对原始数据进行修改
                    // The key of this row's voucher, compared with pzxx to detect where one
                    // voucher ends and the next begins.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(paramClass["PZH"].ToString());
                    sb.Append(",");
                    sb.Append(paramClass["PZZ"].ToString());
                    sb.Append(",");
                    sb.Append(paramClass["PZFSRQ"].ToString());
                    // When the key changes, the finished voucher's name lists are saved as a Dfkm,
                    // with the trailing "|" removed. The buffers are then reset and this row's
                    // account starts the new voucher.
                    if (pzxx.ToString() == string.Empty || pzxx.ToString() != sb.ToString())
                    {
                        if (!string.IsNullOrEmpty(pzxx.ToString()))
                        {
                            Dfkm dfkm = new Dfkm();
                            dfkm.Pzxx = pzxx.ToString();
                            dfkm.Pzh = pzxx.ToString().Split(',')[0];
                            dfkm.Pzz = pzxx.ToString().Split(',')[1];
                            dfkm.Pzrq = pzxx.ToString().Split(',')[2];
                            if (jfKMMC.Length > 0)
                            {
                                dfkm.DfkmJie = jfKMMC.ToString().Substring(0, jfKMMC.Length - 1);
                            }
                            else
                            {
                                dfkm.DfkmJie = "";
                            }
                            if (dfKMMC.Length > 0)
                            {
                                dfkm.DfkmDai = dfKMMC.ToString().Substring(0, dfKMMC.Length - 1);
                            }
                            else
                            {
                                dfkm.DfkmDai = "";
                            }
                            dfkmList.Add(dfkm);
                        }

                        pzxx = sb;

                        dfKMMC.Clear();
                        jfKMMC.Clear();

                        //给凭证分课目信息
                        if (paramClass["JDFX"].ToString() == "J")
                        {
                            // A debit row's KMMC goes into dfKMMC and a credit row's into jfKMMC.
                            // JgDfkm later writes dfKMMC as DFKMDAI and jfKMMC as DFKMJIE.
                            if (!dfKMMC.ToString().Contains(paramClass["KMMC"].ToString()))
                            {
                                dfKMMC.Append(paramClass["KMMC"].ToString());
                                dfKMMC.Append("|");
                            }
                        }
                        else
                        {
                            if (!jfKMMC.ToString().Contains(paramClass["KMMC"].ToString()))
                            {
                                jfKMMC.Append(paramClass["KMMC"].ToString());
                                jfKMMC.Append("|");
                            }
                        }
                    }
                    else
                    {
                        if (paramClass["JDFX"].ToString() == "J")
                        {
                            // Duplicates are avoided by a substring test, so a name already
                            // contained in an earlier entry of the same buffer is not appended
                            // again.
                            if (!dfKMMC.ToString().Contains(paramClass["KMMC"].ToString()))
                            {
                                dfKMMC.Append(paramClass["KMMC"].ToString());
                                dfKMMC.Append("|");
                            }
                        }
                        else
                        {
                            if (!jfKMMC.ToString().Contains(paramClass["KMMC"].ToString()))
                            {
                                jfKMMC.Append(paramClass["KMMC"].ToString());
                                jfKMMC.Append("|");
                            }
                        }
                    }

                    //最后一行，要保存
                    if (rowNum == dt.Rows.Count + 1)
                    {
                        Dfkm dfkm = new Dfkm();
                        dfkm.Pzxx = pzxx.ToString();
                        dfkm.Pzh = pzxx.ToString().Split(',')[0];
                        dfkm.Pzz = pzxx.ToString().Split(',')[1];
                        dfkm.Pzrq = pzxx.ToString().Split(',')[2];
                        if (jfKMMC.Length > 0)
                        {
                            dfkm.DfkmJie = jfKMMC.ToString().Substring(0, jfKMMC.Length - 1);
                        }
                        else
                        {
                            dfkm.DfkmJie = "";
                        }
                        if (dfKMMC.Length > 0)
                        {
                            dfkm.DfkmDai = dfKMMC.ToString().Substring(0, dfKMMC.Length - 1);
                        }
                        else
                        {
                            dfkm.DfkmDai = "";
                        }
                        dfkmList.Add(dfkm);
                    }


                    #endregion
                    // The row is inserted at once, before later rows or sheets are checked; the
                    // final commit or rollback decides whether it stays.
                    ztDBhelper.Insert("InsertPZXXEX", paramClass);
                }
                rowNum++;
            }
        }
        /// <summary>
        /// 保存序时账(含方向)
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="sheetIndex"></param>
        /// <param name="ztDBhelper"></param>
        private void SaveXUSHIZHANG_HANFANGXIANG(DataTable dt, int sheetIndex, IDBHelper ztDBhelper, List<ErrorMsg> errorList, List<Dfkm> dfkmList)
        {
            // Same row numbering, voucher carry-over and contra-account collection as
            // SaveXUSHIZHANG_HANJIEDAIFANGJINE. Here one JE amount plus a JDFX direction replaces
            // the two amount columns.
            int rowNum = 2;//默认是企业字段的数据从第二行开始导入
            //用于临时保存当前行的凭证号和凭证字数据
            string pzh = string.Empty;
            string pzz = string.Empty;
            DateTime pzrq = new DateTime();

            StringBuilder pzxx = new StringBuilder();
            //记录当前的借方科目名称
            StringBuilder jfKMMC = new StringBuilder();
            StringBuilder dfKMMC = new StringBuilder();
            //遍历每一行数据
            foreach (DataRow dr in dt.Rows)
            {
                Hashtable paramClass = new Hashtable();
                bool rowFlag = true;
                //dtime用来临时保存当前为导入的表格中了RQ字段的值
                DateTime dtime = new DateTime();
                //遍历当前行的每一个字段
                foreach (ZDDZJG xp in ZddzjgList)
                {
                    paramClass[xp.Bzzdzdmc] = dr[xp.QyzdName].ToString().Replace("\0", "");
                    if (xp.Bzzdzdmc == "KM_DM" || xp.Bzzdzdmc == "KMMC")
                    {
                        if (String.IsNullOrEmpty(paramClass[xp.Bzzdzdmc].ToString()) || paramClass[xp.Bzzdzdmc].ToString() == "0")
                        {
                            rowFlag = false;
                            continue;
                        }
                    }
                    // JE follows the same empty-to-0 and decimal conversion rules as JFJE and DFJE
                    // in the other XSZ format.
                    if (xp.Bzzdzdmc == "JE")
                    {
                        try
                        {
                            if (String.IsNullOrEmpty(paramClass[xp.Bzzdzdmc].ToString()))
                            {
                                paramClass[xp.Bzzdzdmc] = 0;
                            }
                            else
                            {
                                paramClass[xp.Bzzdzdmc] = Convert.ToDecimal(paramClass[xp.Bzzdzdmc].ToString());
                            }
                        }
                        catch (FormatException)
                        {
                            rowFlag = false;
                            errorList.Add(new ErrorMsg()
                            {
                                ErrorType = 1,
                                Msg = "序时账第" + sheetIndex + "个Sheet页的第" + rowNum + "行" + xp.QyzdName + "的值应为数字格式！\n"
                            });
                        }
                    }
                    // JDFX must contain 借, 贷 or 平. An empty direction fails too and adds a type 2
                    // error. This check has no continue, so it still runs after a KM_DM or KMMC
                    // failure.
                    if (xp.Bzzdzdmc == "JDFX" && !paramClass[xp.Bzzdzdmc].ToString().Contains("借") &&
                        !paramClass[xp.Bzzdzdmc].ToString().Contains("贷") && !paramClass[xp.Bzzdzdmc].ToString().Contains("平"))
                    {
                        rowFlag = false;
                        errorList.Add(new ErrorMsg()
                        {
                            ErrorType = 2,
                            Msg = "序时账第" + sheetIndex + "个Sheet页的第" + rowNum + "行" + xp.QyzdName + "的值应包含 借、贷 或者 平 字！\n"
                        });
                    }

                    // The order differs from the other XSZ format: DateTime.Parse first, then the
                    // Excel serial number, then exact yyyyMMdd. Ambiguous text is therefore read
                    // by the general parser first.
                    if (xp.Bzzdzdmc == "RQ" && !String.IsNullOrEmpty(paramClass[xp.Bzzdzdmc].ToString()))
                    {
                        try
                        {
                            dtime = DateTime.Parse(paramClass[xp.Bzzdzdmc].ToString());
                        }
                        catch
                        {
                            try
                            {
                                dtime = DateTime.FromOADate(double.Parse(paramClass[xp.Bzzdzdmc].ToString()));
                            }
                            catch
                            {
                                try
                                {
                                    dtime = DateTime.ParseExact(paramClass[xp.Bzzdzdmc].ToString(), "yyyyMMdd", null, DateTimeStyles.AllowWhiteSpaces);
                                }
                                catch
                                {
                                    errorList.Add(new ErrorMsg()
                                    {
                                        ErrorType = 3,
                                        Msg = "序时账第" + sheetIndex + "个Sheet页的第" + rowNum + "行" + xp.QyzdName + "的值 " + paramClass[xp.Bzzdzdmc].ToString() + " 不是有效的日期格式！\n"
                                    });
                                    rowFlag = false;
                                }
                            }
                        }

                    }
                }

                //如果表格中的记录,所有的字段都符合规范,则保存到数据库中
                if (rowFlag)
                {
                    if (!String.IsNullOrEmpty(paramClass["PZH"].ToString()))
                    {
                        pzh = paramClass["PZH"].ToString();
                        pzz = paramClass.ContainsKey("PZZ") ? paramClass["PZZ"].ToString() : "";
                        pzrq = dtime;
                    }
                    int year = pzrq.Year;
                    // Year mismatches here are reported as type 4, where the other XSZ format uses
                    // type 3.
                    if (year.ToString() != this.Excelztnd)
                    {
                        errorList.Add(new ErrorMsg()
                        {
                            ErrorType = 4,
                            Msg = "序时账第" + sheetIndex + "个Sheet页的第" + rowNum + "行的值 " + pzrq.Year.ToString() + "与帐套年度" + this.Excelztnd + "不一致！\n"
                        });
                        rowNum++;
                        continue;
                    }
                    paramClass["PZH"] = pzh;
                    paramClass["PZZ"] = pzz;
                    paramClass["ND"] = pzrq.Year;
                    paramClass["PZQJ"] = pzrq.Month;
                    paramClass["PZFSRQ"] = pzrq.Date.ToString("yyyy-MM-dd");
                    // Only 借 gives a debit with JE in JFJE. Both 贷 and 平 give D with JE in DFJE.
                    if (paramClass["JDFX"].ToString().Contains("借"))
                    {
                        paramClass["JDFX"] = "J";
                        paramClass["JFJE"] = paramClass["JE"];
                        paramClass["DFJE"] = 0;
                    }
                    else
                    {
                        paramClass["JDFX"] = "D";
                        paramClass["JFJE"] = 0;
                        paramClass["DFJE"] = paramClass["JE"];
                    }

                    #region 分析对方科目并对原始数据进行修改
                    StringBuilder sb = new StringBuilder();
                    sb.Append(paramClass["PZH"].ToString());
                    sb.Append(",");
                    sb.Append(paramClass["PZZ"].ToString());
                    sb.Append(",");
                    sb.Append(paramClass["PZFSRQ"].ToString());
                    if (pzxx.ToString() == string.Empty || pzxx.ToString() != sb.ToString())
                    {
                        if (!string.IsNullOrEmpty(pzxx.ToString()))
                        {
                            Dfkm dfkm = new Dfkm();
                            dfkm.Pzxx = pzxx.ToString();
                            dfkm.Pzh = pzxx.ToString().Split(',')[0];
                            dfkm.Pzz = pzxx.ToString().Split(',')[1];
                            dfkm.Pzrq = pzxx.ToString().Split(',')[2];
                            if (jfKMMC.Length > 0)
                            {
                                dfkm.DfkmJie = jfKMMC.ToString().Substring(0, jfKMMC.Length - 1);
                            }
                            else
                            {
                                dfkm.DfkmJie = "";
                            }
                            if (dfKMMC.Length > 0)
                            {
                                dfkm.DfkmDai = dfKMMC.ToString().Substring(0, dfKMMC.Length - 1);
                            }
                            else
                            {
                                dfkm.DfkmDai = "";
                            }
                            dfkmList.Add(dfkm);
                        }

                        pzxx = sb;

                        dfKMMC.Clear();
                        jfKMMC.Clear();

                        //给凭证分课目信息
                        if (paramClass["JDFX"].ToString() == "J")
                        {
                            if (!dfKMMC.ToString().Contains(paramClass["KMMC"].ToString()))
                            {
                                dfKMMC.Append(paramClass["KMMC"].ToString());
                                dfKMMC.Append("|");
                            }
                        }
                        else
                        {
                            if (!jfKMMC.ToString().Contains(paramClass["KMMC"].ToString()))
                            {
                                jfKMMC.Append(paramClass["KMMC"].ToString());
                                jfKMMC.Append("|");
                            }
                        }
                    }
                    else
                    {
                        if (paramClass["JDFX"].ToString() == "J")
                        {
                            if (!dfKMMC.ToString().Contains(paramClass["KMMC"].ToString()))
                            {
                                dfKMMC.Append(paramClass["KMMC"].ToString());
                                dfKMMC.Append("|");
                            }
                        }
                        else
                        {
                            if (!jfKMMC.ToString().Contains(paramClass["KMMC"].ToString()))
                            {
                                jfKMMC.Append(paramClass["KMMC"].ToString());
                                jfKMMC.Append("|");
                            }
                        }
                    }

                    //最后一行，要保存
                    if (rowNum == dt.Rows.Count + 1)
                    {
                        Dfkm dfkm = new Dfkm();
                        dfkm.Pzxx = pzxx.ToString();
                        dfkm.Pzh = pzxx.ToString().Split(',')[0];
                        dfkm.Pzz = pzxx.ToString().Split(',')[1];
                        dfkm.Pzrq = pzxx.ToString().Split(',')[2];
                        if (jfKMMC.Length > 0)
                        {
                            dfkm.DfkmJie = jfKMMC.ToString().Substring(0, jfKMMC.Length - 1);
                        }
                        else
                        {
                            dfkm.DfkmJie = "";
                        }
                        if (dfKMMC.Length > 0)
                        {
                            dfkm.DfkmDai = dfKMMC.ToString().Substring(0, dfKMMC.Length - 1);
                        }
                        else
                        {
                            dfkm.DfkmDai = "";
                        }
                        dfkmList.Add(dfkm);
                    }


                    #endregion
                    ztDBhelper.Insert("InsertPZXXEX", paramClass);
                }
                rowNum++;
            }
        }
        /// <summary>
        /// 保存余额表(含借贷方余额)
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="sheetIndex"></param>
        /// <param name="ztDBhelper"></param>
        private void SaveYUEBIAO_HANJIEDAIFANGYUE(DataTable dt, int sheetIndex, IDBHelper ztDBhelper, List<ErrorMsg> errorList)
        {
            //1.获取企业科目数据
            DataTable dtqykm = ZtMgr.GetQykmData(Excelztnd);

            // The account table is loaded again for every sheet. inValStr ensures the "not found"
            // heading is added only once per sheet.
            int rowNum = 2;//默认是企业字段的数据从第二行开始导入
            String inValStr = String.Empty;
            //遍历每一行数据
            foreach (DataRow dr in dt.Rows)
            {
                Hashtable table = new Hashtable();
                bool rowFlag = true;
                //获取表体中的'小计','合计','总计'
                string xj = "小计";
                string hj = "合计";
                string zj = "总计";
                //遍历当前行的每一个字段
                foreach (ZDDZJG xp in ZddzjgList)
                {
                    table[xp.Bzzdzdmc] = dr[xp.QyzdName].ToString().Replace("\0", "");
                    if (xp.Bzzdzdmc == "KM_DM" || xp.Bzzdzdmc == "KMMC")
                    {
                        // Rows whose KM_DM or KMMC contains 小计, 合计 or 总计 are subtotal rows and are
                        // dropped without an error.
                        if (((String)table[xp.Bzzdzdmc]).Trim().Contains(xj) || ((String)table[xp.Bzzdzdmc]).Trim().Contains(hj) || ((String)table[xp.Bzzdzdmc]).Trim().Contains(zj))
                        {
                            rowFlag = false;
                            continue;
                        }
                    }
                    // Each of the six balance columns that is mapped becomes a decimal, with an
                    // empty cell read as 0. Bad text adds a type 1 error.
                    if (xp.Bzzdzdmc == "QCJF" || xp.Bzzdzdmc == "QCDF" || xp.Bzzdzdmc == "JFJE" || xp.Bzzdzdmc == "DFJE" || xp.Bzzdzdmc == "QMJF" || xp.Bzzdzdmc == "QMDF")
                    {
                        try
                        {
                            if (String.IsNullOrEmpty(table[xp.Bzzdzdmc].ToString()))
                            {
                                table[xp.Bzzdzdmc] = 0;
                            }
                            else
                            {
                                table[xp.Bzzdzdmc] = Convert.ToDecimal(table[xp.Bzzdzdmc].ToString());
                            }
                        }
                        catch (FormatException)
                        {
                            rowFlag = false;
                            errorList.Add(new ErrorMsg()
                            {
                                ErrorType = 1,
                                Msg = "余额账第" + sheetIndex + "个Sheet页的第" + rowNum + "行" + xp.QyzdName + "的值应为数字格式！\n"
                            });
                        }
                    }
                    // ND is checked only when it is mapped. Its text must equal Excelztnd, or a
                    // type 2 error is added.
                    if (xp.Bzzdzdmc == "ND" && table["ND"].ToString() != Excelztnd)
                    {
                        rowFlag = false;
                        errorList.Add(new ErrorMsg()
                        {
                            ErrorType = 2,
                            Msg = "余额账第" + sheetIndex + "个Sheet页的第" + rowNum + "行列头为" +
                               xp.QyzdName + "的值" + dr[xp.QyzdName] + "与帐套年度" + this.Excelztnd + "不一致！\n"
                        });
                    }
                }

                //如果表格中的记录,所有的字段都符合规范,则保存到数据库中
                if (rowFlag)
                {
                    //从数据库的企业科目表中添加一些余额数据中没有的属性字段
                    DataView dv = dtqykm.AsDataView();
                    // Single quotes are doubled so the code can sit inside the filter literal; O'1
                    // becomes km_dm='O''1'. A code missing from the account table adds type 3
                    // errors, and those force a rollback.
                    dv.RowFilter = "km_dm='" + table["KM_DM"].ToString().Replace("'", "''") + "'";
                    if (dv == null || dv.Count == 0)
                    {
                        if (String.IsNullOrEmpty(inValStr))
                        {
                            inValStr = "\n以下科目在企业科目表中未找到：\n";
                            errorList.Add(new ErrorMsg()
                            {
                                ErrorType = 3,
                                Msg = inValStr
                            });
                        }
                        errorList.Add(new ErrorMsg()
                        {
                            ErrorType = 3,
                            Msg = "科目代码： " + table["KM_DM"] + "\t科目名称： " + table["KMMC"] + "\n"
                        });
                        rowNum++;
                        continue;
                    }
                    // Every imported balance is stored under period 12. ND falls back to the
                    // account-set year when the workbook has no ND column.
                    table["PZQJ"] = "12";
                    if (!table.ContainsKey("ND"))
                    {
                        table["ND"] = Excelztnd;
                    }
                    // KMXZ of the matching account sets the sign. J means opening = QCJF − QCDF,
                    // so 500 and 200 give QCJE 300. Any other value uses QCDF − QCJF. QCJF, QCDF,
                    // QMJF and QMDF must all be mapped.
                    string kmxz = dv[0]["KMXZ"].ToString();
                    //如果科目性质为J
                    if (kmxz == "J")
                    {
                        table["QCJDBZ"] = "J";
                        table["QCJE"] = decimal.Parse(table["QCJF"].ToString()) - decimal.Parse(table["QCDF"].ToString());
                        table["QMJDBZ"] = "J";
                        table["QMJE"] = decimal.Parse(table["QMJF"].ToString()) - decimal.Parse(table["QMDF"].ToString());
                    }
                    //否则科目性质为D
                    else
                    {
                        table["QCJDBZ"] = "D";
                        table["QCJE"] = decimal.Parse(table["QCDF"].ToString()) - decimal.Parse(table["QCJF"].ToString());
                        table["QMJDBZ"] = "D";
                        table["QMJE"] = decimal.Parse(table["QMDF"].ToString()) - decimal.Parse(table["QMJF"].ToString());
                    }
                    ztDBhelper.Insert("InsertKMYEEX", table);
                }
                rowNum++;
            }
        }
        /// <summary>
        /// 保存余额表(含方向)
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="sheetIndex"></param>
        /// <param name="ztDBhelper"></param>
        private void SaveYUEBIAO_HANJIEDAIFANGXIANG(DataTable dt, int sheetIndex, IDBHelper ztDBhelper, List<ErrorMsg> errorList)
        {
            //1.获取企业科目数据
            DataTable dtqykm = ZtMgr.GetQykmData(Excelztnd);
            int rowNum = 2;//默认是企业字段的数据从第二行开始导入
            String inValStr = String.Empty;
            foreach (DataRow dr in dt.Rows)
            {
                Hashtable table = new Hashtable();
                bool rowFlag = true;
                string xj = "小计";
                string hj = "合计";
                string zj = "总计";
                // Same subtotal filter, amount conversion, ND check and account lookup as
                // SaveYUEBIAO_HANJIEDAIFANGYUE. The amounts are QCYE, JFJE, DFJE and QMYE, and the
                // sign comes from direction columns.
                foreach (ZDDZJG xp in ZddzjgList)
                {
                    table[xp.Bzzdzdmc] = dr[xp.QyzdName].ToString().Replace("\0", "");
                    if (xp.Bzzdzdmc == "KM_DM" || xp.Bzzdzdmc == "KMMC")
                    {
                        if (table[xp.Bzzdzdmc].ToString().Contains(xj) || table[xp.Bzzdzdmc].ToString().Contains(hj) || table[xp.Bzzdzdmc].ToString().Contains(zj))
                        {
                            rowFlag = false;
                            continue;
                        }
                    }
                    if (xp.Bzzdzdmc == "QCYE" || xp.Bzzdzdmc == "JFJE" || xp.Bzzdzdmc == "DFJE" || xp.Bzzdzdmc == "QMYE")
                    {
                        try
                        {
                            if (String.IsNullOrEmpty(table[xp.Bzzdzdmc].ToString()))
                            {
                                table[xp.Bzzdzdmc] = 0;
                            }
                            else
                            {
                                table[xp.Bzzdzdmc] = Convert.ToDecimal(table[xp.Bzzdzdmc].ToString());
                            }
                        }
                        catch (FormatException)
                        {
                            rowFlag = false;
                            errorList.Add(new ErrorMsg()
                            {
                                ErrorType = 1,
                                Msg = "余额账第" + sheetIndex + "个Sheet页的第" + rowNum + "行" + xp.QyzdName + "的值应为数字格式！\n"
                            });
                        }

                    }
                    // Direction columns must contain 借, 贷 or 平; anything else adds a type 2 error
                    // and drops the row.
                    if (xp.Bzzdzdmc == "QCFX" || xp.Bzzdzdmc == "QMFX")
                    {
                        if (!table[xp.Bzzdzdmc].ToString().Contains("借") && !table[xp.Bzzdzdmc].ToString().Contains("贷") && !table[xp.Bzzdzdmc].ToString().Contains("平"))
                        {
                            rowFlag = false;
                            errorList.Add(new ErrorMsg()
                            {
                                ErrorType = 2,
                                Msg = "余额账第" + sheetIndex + "个Sheet页的第" + rowNum + "行" + xp.QyzdName + "的值应包含 借、贷 或者 平 字！\n"
                            });
                        }
                    }
                    if (xp.Bzzdzdmc == "ND" && table["ND"].ToString() != Excelztnd)
                    {
                        rowFlag = false;
                        errorList.Add(new ErrorMsg()
                        {
                            ErrorType = 4,
                            Msg = "余额账第" + sheetIndex + "个Sheet页的第" + rowNum + "行列头为" +
                          xp.QyzdName + "的值" + dr[xp.QyzdName] + "与帐套年度" + this.Excelztnd + "不一致！\n"
                        });
                    }
                }
                if (rowFlag)
                {
                    DataView dv = dtqykm.AsDataView();
                    dv.RowFilter = "km_dm='" + table["KM_DM"].ToString().Replace("'", "''") + "'";
                    if (dv == null || dv.Count == 0)
                    {
                        if (String.IsNullOrEmpty(inValStr))
                        {
                            inValStr = "\n以下科目在企业科目表中未找到：\n";
                            errorList.Add(new ErrorMsg()
                            {
                                ErrorType = 3,
                                Msg = inValStr
                            });
                        }
                        errorList.Add(new ErrorMsg()
                        {
                            ErrorType = 3,
                            Msg = "科目代码： " + table["KM_DM"] + "\t科目名称： " + table["KMMC"] + "\n"
                        });
                        rowNum++;
                        continue;
                    }
                    if (!table.ContainsKey("ND"))
                    {
                        table["ND"] = Excelztnd;
                    }
                    // As in the other YEB format, all rows go to period 12. Here the account table
                    // is only used to check that the code exists.
                    table["PZQJ"] = "12";

                    // 借 gives J and 贷 gives D, with QCYE stored as text. Any other direction, in
                    // practice 平, gives P with an amount of 0.
                    if (table["QCFX"].ToString().Contains("借"))
                    {
                        table["QCJDBZ"] = "J";
                        table["QCJE"] = table["QCYE"].ToString();
                    }
                    else if (table["QCFX"].ToString().Contains("贷"))
                    {
                        table["QCJDBZ"] = "D";
                        table["QCJE"] = table["QCYE"].ToString();
                    }
                    else
                    {
                        table["QCJDBZ"] = "P";
                        table["QCJE"] = 0d;
                    }

                    // When the workbook has no QMFX column, the closing direction is copied from
                    // the opening one.
                    if (!table.Contains("QMFX"))
                    {
                        table["QMFX"] = table["QCFX"];
                    }

                    if (table["QMFX"].ToString().Contains("借"))
                    {
                        table["QMJDBZ"] = "J";
                        table["QMJE"] = table["QMYE"].ToString();
                    }
                    else if (table["QMFX"].ToString().Contains("贷"))
                    {
                        table["QMJDBZ"] = "D";
                        table["QMJE"] = table["QMYE"].ToString();
                    }
                    else
                    {
                        table["QMJDBZ"] = "P";
                        table["QMJE"] = 0d;
                    }
                    ztDBhelper.Insert("InsertKMYEEX", table);
                }
                rowNum++;
            }
        }
        /// <summary>
        /// 导入企业科目后整理科目级次、上级科目、末级标志等信息
        /// </summary>
        private void Jgqykm()
        {
            // One Hashtable is reused for every call and cleared before each pass, so no key leaks
            // between rows.
            Hashtable param = new Hashtable();

            ShowProgressBarRequest.Raise(null);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                try
                {

                    // Row m of this table is given level number JC = m + 1 with its CD value. From
                    // the second row on, the previous row's CD is also passed as LT to
                    // UpdateSJKMDME.
                    DataTable dt = ZtMgr.GetQYKMCD();
                    for (int m = 0; m < dt.Rows.Count; m++)
                    {
                        param.Clear();
                        param.Add("JC", m + 1);
                        param.Add("CD", dt.Rows[m]["CD"]);
                        ZtMgr.UpdateKMJC(param);
                        //长度不为1
                        if (m > 0)
                        {
                            param.Add("LT", dt.Rows[m - 1]["CD"]);
                            ZtMgr.UpdateSJKMDME(param);
                        }
                    }
                    // The second pass runs from the last row down to index 1, passing each row's
                    // JC and CD with the preceding row's CD as LT. Row 0 gets no UpdateQYKMMJBZ
                    // call.
                    for (int y = dt.Rows.Count - 1; y >= 0; y--)
                    {
                        param.Clear();
                        param.Add("JC", y + 1);
                        param.Add("CD", dt.Rows[y]["CD"]);
                        if (y != 0)
                        {
                            param.Add("LT", dt.Rows[y - 1]["CD"]);
                            ZtMgr.UpdateQYKMMJBZ(param);
                        }
                    }
                    // The remaining ZtMgr updates run in this fixed order after both passes. The
                    // root node is inserted for the account-set year Excelztnd.
                    ZtMgr.UpdateQYKMMJBZ1();
                    ZtMgr.UpdateQYKMQC();
                    ZtMgr.UpdateDM_QYKM();
                    ZtMgr.InsertDM_QYKM_ROOT(Excelztnd);//单独为会计科目表建立根节点
                    ZtMgr.UpdateJZ_PZRQ();
                }
                catch (Exception ex)
                {
                    // Exceptions are caught and parked in e.Result, not rethrown. The completed
                    // handler closes the progress bar and then rethrows them on the UI thread.
                    e.Result = ex;
                }

            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                CloseProgressBarRequest.Raise(null);
                Exception error = e.Result as Exception;
                if (error != null)
                {
                    throw error;
                }

                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = SjlxName + "数据导入成功！",
                    ParentWindow = Window
                });
            };
            bw.RunWorkerAsync();
        }
        /// <summary>
        /// 非余额表数据处理
        /// </summary>
        public void JgFyyeb()
        {
            // ND is the only query parameter. All three tables below are read for the account-set
            // year.
            Hashtable ht = new Hashtable();
            ht.Add("ND", Excelztnd);
            DataTable dt_qykm = null;
            DataTable dt_pzxx = null;
            DataTable dt_kmye = null;
            DataTable dt_kmyeNew = null;

            ShowProgressBarRequest.Raise(null);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                dt_qykm = DB.ZtDBHelper.QueryForDataTable("getNDQYKM", ht);
                dt_pzxx = DB.ZtDBHelper.QueryForDataTable("getNDPZXX", ht);
                dt_kmye = DB.ZtDBHelper.QueryForDataTable("getNDKMYE", ht);
                // Clone copies only the schema. The key PZQJ + KM_DM allows one row per account
                // and period, so adding a second row with the same key throws.
                dt_kmyeNew = dt_kmye.Clone();
                dt_kmyeNew.PrimaryKey = new DataColumn[] { dt_kmyeNew.Columns["PZQJ"], dt_kmyeNew.Columns["KM_DM"] };
                // Every account gets twelve period rows. sumJf and sumDf are reset per account, so
                // they accumulate only across that account's periods.
                for (int m = 0; m < dt_qykm.Rows.Count; m++)
                {
                    decimal sumJf = 0;
                    decimal sumDf = 0;
                    for (int n = 1; n <= 12; n++)
                    {
                        decimal jf = 0;
                        decimal df = 0;
                        string km_dm = dt_qykm.Rows[m]["KM_DM"].ToString();
                        // The row is built on dt_kmye but added to dt_kmyeNew through ItemArray,
                        // because a DataRow belongs to one table. The two tables share a schema,
                        // so the values line up.
                        DataRow dr = dt_kmye.NewRow();
                        dr["ND"] = Excelztnd;
                        dr["QCJDBZ"] = dt_qykm.Rows[m]["KMXZ"].ToString();
                        dr["QMJDBZ"] = dt_qykm.Rows[m]["KMXZ"].ToString();
                        dr["PZQJ"] = n.ToString();
                        dr["KM_DM"] = km_dm;
                        dr["QCJE"] = 0d;
                        dr["QMJE"] = 0d;
                        // Period 1 opens with the QCJE of this account's first imported balance
                        // row ordered by PZQJ. Without such a row it stays 0.
                        if (n == 1)//计算期初
                        {
                            DataRow[] rows = dt_kmye.Select("KM_DM='" + km_dm + "'", "PZQJ");
                            if (rows.Count() > 0)
                            {
                                dr["QCJE"] = rows[0]["QCJE"];
                            }
                        }
                        else
                        {
                            // Each later period opens with the closing amount just computed for
                            // the previous period of the same account.
                            DataRow[] rows = dt_kmyeNew.Select("PZQJ='" + (n - 1) + "' and KM_DM='" + km_dm + "'");
                            if (rows != null && rows.Count() > 0)
                            {
                                dr["QCJE"] = rows[0]["QMJE"];
                            }
                        }
                        // MJBZ Y marks an account whose amounts come straight from the vouchers:
                        // sums of JFJE and DFJE for that period and code. Compute returns DBNull
                        // when no voucher matches, and that counts as 0.
                        if (dt_qykm.Rows[m]["MJBZ"].ToString() == "Y")
                        {
                            jf = 0;
                            df = 0;
                            object obJf = dt_pzxx.Compute("Sum(JFJE)", "PZQJ='" + n + "' and KM_DM='" + km_dm + "'");
                            if (obJf != DBNull.Value)
                            {
                                jf += decimal.Parse(obJf.ToString());
                            }
                            object obDf = dt_pzxx.Compute("Sum(DFJE)", "PZQJ='" + n + "' and KM_DM='" + km_dm + "'");
                            if (obDf != DBNull.Value)
                            {
                                df += decimal.Parse(obDf.ToString());
                            }
                            dr["JFJE"] = jf;
                            dr["DFJE"] = df;
                            sumJf += jf;
                            sumDf += df;
                        }
                        else
                        {
                            jf = 0;
                            df = 0;
                            // Other accounts sum the period amounts of accounts whose SJ_KM_DM is
                            // this code, read from rows already added. dt_qykm must therefore list
                            // those accounts before this one, or their amounts count as 0.
                            DataRow[] rows = dt_qykm.Select("SJ_KM_DM='" + km_dm + "'");
                            if (rows != null && rows.Count() > 0)
                            {
                                foreach (DataRow dr1 in rows)
                                {
                                    object obJf = dt_kmyeNew.Compute("Sum(JFJE)", "PZQJ='" + n + "' and KM_DM='" + dr1["KM_DM"] + "'");
                                    if (obJf != DBNull.Value)
                                    {
                                        jf += decimal.Parse(obJf.ToString());
                                    }
                                    object obDf = dt_kmyeNew.Compute("Sum(DFJE)", "PZQJ='" + n + "' and KM_DM='" + dr1["KM_DM"] + "'");
                                    if (obDf != DBNull.Value)
                                    {
                                        df += decimal.Parse(obDf.ToString());
                                    }
                                }
                            }
                            dr["JFJE"] = jf;
                            dr["DFJE"] = df;
                            sumJf += jf;
                            sumDf += df;
                        }
                        // J accounts close at opening + debit − credit, so 1000, 300 and 100 give
                        // 1200. Every other KMXZ closes at opening + credit − debit.
                        if (dt_qykm.Rows[m]["KMXZ"].ToString() == "J")
                        {
                            dr["QMJE"] = decimal.Parse(dr["QCJE"].ToString()) + jf - df;
                        }
                        else
                        {
                            dr["QMJE"] = decimal.Parse(dr["QCJE"].ToString()) + df - jf;
                        }
                        // BNLJJF and BNLJDF are year-to-date totals. Period 3 holds the sum of
                        // periods 1 to 3.
                        dr["BNLJJF"] = sumJf;
                        dr["BNLJDF"] = sumDf;
                        dt_kmyeNew.Rows.Add(dr.ItemArray);
                    }
                }
                // The result is a new table sorted by KM_DM, which SaveKMYE receives on the UI
                // thread.
                DataView dv = dt_kmyeNew.DefaultView;
                dv.Sort = "KM_DM";
                e.Result = dv.ToTable();
            };

            bw.RunWorkerCompleted += (sender, e) =>
            {
                try
                {
                    // The bar is closed before rethrowing. The finally block closes it again on
                    // every path, including success.
                    if (e.Error != null)
                    {
                        CloseProgressBarRequest.Raise(null);
                        throw e.Error;
                    }
                    DataTable dt = e.Result as DataTable;
                    this.SaveKMYE(dt);
                    this.ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = SjlxName + "数据导入成功！",
                        ParentWindow = this.Window
                    });
                }
                finally
                {
                    CloseProgressBarRequest.Raise(null);
                }
            };

            bw.RunWorkerAsync();
        }
        /// <summary>
        /// Runs delKMYE for the year and then inserts every computed row, all in one transaction.
        /// The period-12 rows written during the import are therefore replaced by the twelve
        /// computed periods per account.
        /// </summary>
        public void SaveKMYE(DataTable dt)
        {
            IDBHelper ztDBhelper = DB.ZtDBHelper;
            try
            {
                ztDBhelper.BeginTransaction();
                ztDBhelper.Delete("delKMYE", Excelztnd);
                foreach (DataRowView dv in dt.AsDataView())
                {
                    Hashtable ht = new Hashtable();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Every column is copied by name, so the parameter keys of InsertKMYE are
                        // the column names of the getNDKMYE result.
                        ht[dc.ColumnName] = dv[dc.ColumnName];
                    }
                    ztDBhelper.Insert("InsertKMYE", ht);
                }
                ztDBhelper.CommitTransaction();
            }
            catch
            {
                // Any failure rolls back both the delete and the inserts, then rethrows so the
                // caller sees the error.
                ztDBhelper.RollbackTransaction();
                throw;
            }

        }
        #endregion
        /// <summary>
        /// One voucher's contra accounts. Pzxx is the "PZH,PZZ,yyyy-MM-dd" key and Pzh, Pzz and
        /// Pzrq are its three parts. DfkmJie and DfkmDai are "|"-joined account names without a
        /// trailing separator.
        /// </summary>
        private struct Dfkm
        {
            public string Pzxx;
            public string DfkmJie;
            public string DfkmDai;
            public string Pzz;
            public string Pzh;
            public string Pzrq;
        }
        #endregion 导入EXCEL数据
    }
}
