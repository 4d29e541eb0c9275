/*
 * Holds one account set's details for the account-set center screen (name, year, number,
 * supervisor, bookkeeper, creation time and a DataTable of subject detail) plus a file type and
 * file path. Each notifying setter stores the new value and then raises PropertyChanged with its
 * property name so bound controls reread it. No setter compares old and new values, so assigning
 * the same value still raises the event.
 */
using System.Data;
using System.ComponentModel;

namespace CALRIDEX.PRIVELIX.Application.Entity.ZtMgr
{
    public class Ztxx : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until some listener subscribes, which is why every setter tests it before raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;//通知接口

        /// <summary>
        /// 左侧科目树不可编辑
        /// </summary>
        public string ZZKMCD { get; set; }//左侧科目树不可编辑
        /// <summary>
        /// 凭证类型不可编辑
        /// </summary>
        public string PZLXCD { get; set; }//凭证类型不可编辑
        /// <summary>
        /// 凭证号不可编辑
        /// </summary>
        public string PZHCD { get; set; }//凭证号不可编辑        
        /// <summary>
        /// 是否年度结账，1：年度结账。
        /// </summary>
        public char NDJZBZ { get; set; }//是否年度结账，1：年度结账。

        /// <summary>
        /// FileStye is a plain store whose setter raises nothing, as are the four auto-properties
        /// above, so a bound view keeps showing the old value after code changes it.
        /// </summary>
        private string fileStye;
        public string FileStye
        {
            get { return fileStye; }
            set
            {
                fileStye = value;
            }
        }
        private string filePath;
        public string FilePath
        {
            get { return filePath; }
            set
            { 
                filePath = value;
                if (PropertyChanged != null)
                {
                    // The name passed must match the property name exactly, since binding finds
                    // the changed property by this string.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("FilePath"));
                }
            }
        }

        #region 账套中心界面
        private string ztmc ;//账套名称
        /// <summary>
        /// 账套名称
        /// </summary>
        public string ZTMC
        {
            get { return ztmc; }
            set 
            { 
                ztmc = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ZTMC"));
                }
            }
        }
        
        private string ztnd;//账套年度
        public string ZTND 
        {
            get { return ztnd; }
            set 
            {
                ztnd = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ZTND"));
                }
            }
        }

        private string ztbh;//账套编号
        public string ZTBH 
        {
            get { return ztbh; }
            set
            {
                ztbh = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ZTBH"));
                }
            }
        }

        private string cwzg;//会计主管
        public string CWZG 
        {
            get { return cwzg; }
            set 
            {
                cwzg = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CWZG"));
                }
            }
        }

        private string cwrj;//记账人
        public string CWRJ
        {
            get { return cwrj; }
            set
            {
                cwrj = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CWRJ"));
                }
            }
        }

        /// <summary>
        /// Creation time is kept as a string, so no date parsing or format check happens here.
        /// </summary>
        private string cjsj;//创建时间
        public string CJSJ 
        {
            get { return cjsj; }
            set 
            {
                cjsj = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CJSJ"));
                }
            }
        }

        private DataTable ztmx;//账套科目明细表
        /// <summary>
        /// 账套
        /// </summary>
        public DataTable ZTMX
        {
            get { return ztmx; }
            set
            {
                // Only swapping in a different table reference passes through here; edits to rows
                // or columns inside the current DataTable raise no event from this class.
                ztmx = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ZTMX"));
                }
            }
        }
        #endregion
                                                            
    }
}
