namespace CALRIDEX.PRIRORIO.CELL
{
    /// <summary>
    /// 申报表输入界面（CellControl）：表单定义打开前和下拉选择时收到它
    /// </summary>
    public interface IDeclarationFormInputForm
    {
    }
}
