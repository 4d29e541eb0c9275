using CALRIDEX.PRIRORIO.CELL;
using CALRIDEX.PRIRORIO.CELL.Controls;

namespace CALRIDEX.ADP.CELL.Controls.Form
{
    /// <summary>
    /// 通用申报表：没有专用表单定义的报表代码都使用它，打开前和下拉选择时不做额外处理
    /// </summary>
    /// <remarks>
    /// DeclarationService finds form definitions with Type.GetType by name alone, so they must
    /// stay in this assembly and this namespace.
    /// </remarks>
    public class DeclarationFormGeneric : DeclarationForm
    {
        public override void OnBeforeInputFormOpen(IDeclarationFormInputForm inputForm)
        {
        }

        public override void OnDropSelectChanged(IDeclarationFormInputForm inputForm, int iCol, int iRow)
        {
        }
    }
}
