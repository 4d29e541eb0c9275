/*
 * Project procedure view: the parameterless constructor only builds the XAML content, and the
 * other also passes a ProjectProcedureViewModel to the base class.
 */
using System.Windows.Forms;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Project;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Project
{
    /// <summary>
    /// 项目-工序视图
    /// </summary>
    public partial class ProjectProcedureView
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ProjectProcedureView()
        {
            InitializeComponent();
        }

        public ProjectProcedureView(ProjectProcedureViewModel vm)
            : base(vm)
        {
            InitializeComponent();
        }
    }
}
