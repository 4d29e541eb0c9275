using System;
using System.Data;
using System.Reflection;
using CALRIDEX.PRIVELIX.Application.Entity.Project;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;

namespace CALRIDEX.PRIVELIX.Application
{
    /// <summary>
    /// 应用程序上下文: the state shared by the screens (login user, opened project,
    /// report data sources) and the running program's name and version.
    /// </summary>
    public static class AppContext
    {
        private static DataRowView currentTODO;

        /// <summary>
        /// 当前登录用户
        /// </summary>
        public static User CurrentUser { get; set; }

        /// <summary>
        /// 待办项目列表
        /// </summary>
        public static DataTable TODOList { get; set; }

        /// <summary>
        /// 当前打开的项目 (a row of the to-do list). Setting it also sets CurrentProjectInfo from
        /// the row's columns.
        /// </summary>
        public static DataRowView CurrentTODO
        {
            get { return currentTODO; }
            set
            {
                currentTODO = value;
                CurrentProjectInfo = value == null ? null : ToProjectInfo(value);
            }
        }

        /// <summary>
        /// 当前项目的客户信息
        /// </summary>
        public static DataRowView CurrentKHXX { get; set; }

        /// <summary>
        /// 当前项目信息
        /// </summary>
        public static ProjectInfo CurrentProjectInfo { get; set; }

        /// <summary>
        /// 当前报表种类代码
        /// </summary>
        public static string CurrentBBZLDM { get; set; }

        /// <summary>
        /// 报表公式数据源
        /// </summary>
        public static DataTable FormulaDataSources { get; set; }

        /// <summary>
        /// 分月未审数公式数据源
        /// </summary>
        public static DataTable FYWssFormulaDataSources { get; set; }

        /// <summary>
        /// 启动参数
        /// </summary>
        public static string[] StartupArgs { get; set; }

        /// <summary>
        /// URL调用时的传参信息 (project code)
        /// </summary>
        public static string UrlArg { get; set; }

        /// <summary>
        /// 系统名称: the product name of the running program.
        /// </summary>
        public static string SystemName
        {
            get
            {
                Assembly assembly = ProgramAssembly;
                var product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
                if (product != null && !string.IsNullOrEmpty(product.Product))
                {
                    return product.Product;
                }
                return assembly.GetName().Name;
            }
        }

        /// <summary>
        /// 系统版本: the version of the running program, e.g. "1.0.0.0".
        /// </summary>
        public static string Version
        {
            get { return ProgramAssembly.GetName().Version.ToString(); }
        }

        private static Assembly ProgramAssembly
        {
            get { return Assembly.GetEntryAssembly() ?? typeof(AppContext).Assembly; }
        }

        /// <summary>
        /// Project details carried by a to-do row: the columns named like ProjectInfo's properties,
        /// and BJZR_SYDKJDM for SydKjzz. Absent or empty columns leave the default.
        /// </summary>
        private static ProjectInfo ToProjectInfo(DataRowView row)
        {
            ProjectInfo pi = new ProjectInfo();
            pi.XMBM = Text(row, "XMBM");
            pi.XMMC = Text(row, "XMMC");
            pi.BJZR_HY_DM = Text(row, "BJZR_HY_DM");
            pi.SydKjzz = Text(row, "BJZR_SYDKJDM");
            pi.QYSDSJNFS_DM = Text(row, "QYSDSJNFS_DM");
            pi.QYSDSHSFS_DM = Text(row, "QYSDSHSFS_DM");
            string value;
            if ((value = Text(row, "QSRQ_Q")) != null) pi.QSRQ_Q = DateTime.Parse(value);
            if ((value = Text(row, "QSRQ_Z")) != null) pi.QSRQ_Z = DateTime.Parse(value);
            if ((value = Text(row, "FQRQ")) != null) pi.FQRQ = DateTime.Parse(value);
            if ((value = Text(row, "CURRENTDATE")) != null) pi.CURRENTDATE = DateTime.Parse(value);
            if ((value = Text(row, "YJQYSDS")) != null) pi.YJQYSDS = decimal.Parse(value);
            if ((value = Text(row, "LRZE")) != null) pi.LRZE = decimal.Parse(value);
            if ((value = Text(row, "ISREAD")) != null) pi.ISREAD = value == "1" || value.Equals("Y", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            return pi;
        }

        private static string Text(DataRowView row, string column)
        {
            if (!row.Row.Table.Columns.Contains(column) || row[column] == DBNull.Value)
            {
                return null;
            }
            string text = row[column].ToString();
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }
    }
}
