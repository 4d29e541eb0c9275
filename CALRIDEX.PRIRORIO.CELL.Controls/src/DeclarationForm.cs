using CALRIDEX.PRIRORIO.CELL.Entities;

namespace CALRIDEX.PRIRORIO.CELL.Controls
{
    /// <summary>
    /// 申报表抽象类
    /// </summary>
    public abstract class DeclarationForm
    {
        /// <summary>
        /// 表单类别代码
        /// </summary>
        public string BbzlDm { get; set; }
        /// <summary>
        /// 报表类别代码
        /// </summary>
        public string BbDm { get; set; }
        /// <summary>
        /// 上级报表类别代码
        /// </summary>
        public string ParentBbzldm { get; set; }
        /// <summary>
        /// 表单标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 是否可以增加行
        /// </summary>
        public bool CanAddRow { get; set; }

        /// <summary>
        /// 保存的WebServices方法路径     
        /// </summary>
        public string SaveServicesId { get; set; }
        /// <summary>
        /// 查询的WebServices方法路径
        /// </summary>
        public string QueryServicesId { get; set; }
        /// <summary>
        /// 提取的WebServices方法路径
        /// </summary>
        public string TiQuServicesId { get; set; }

        /// <summary>
        /// 是否显示凭证检查按钮
        /// </summary>
        public string ShowBtnCp { get; set; }

        /// <summary>
        /// 是否显示提取按钮        -分为保证金附表一三不可提取，附表二可以提取
        /// </summary>
        public string ShowBtnTq { get; set; }

        /// <summary>
        /// 初始话界面时的原始数据
        /// </summary>
        public FtclCellData[] CellDataArray { get; set; }

        /// <summary>
        /// 指标已经占用的科目
        /// </summary>
        public string ZcfzmxKmdm { get; set; }

        /// <summary>
        /// No shown code reads NeedSaveToDB.
        /// </summary>
        public bool NeedSaveToDB { get; set; }

        public string SyncReportCode { get; set; }

        /// <summary>
        /// 用作标记 cell 表格中内容是否发生变化
        /// </summary>
        public bool IsChange { get; set; }

        /// <summary>
        /// 创建表单事件           -抽象类中的抽象事件
        /// </summary>
        public abstract void OnBeforeInputFormOpen(IDeclarationFormInputForm inputForm);
        /// <summary>
        ///                       -抽象类中的抽象事件
        /// </summary>
        public abstract void OnDropSelectChanged(IDeclarationFormInputForm inputForm, int iCol, int iRow);
    }
}
