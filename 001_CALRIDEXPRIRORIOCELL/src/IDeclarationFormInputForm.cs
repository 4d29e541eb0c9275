namespace CALRIDEX.PRIRORIO.CELL
{
    /// <summary>
    /// 申报表输入界面：表单定义通过它读写单元格（行、列顺序，除 SetCellInput 外）
    /// </summary>
    public interface IDeclarationFormInputForm
    {
        void SetCellValue(int row, int col, string val);

        void SetCellValue(int row, int col, double val);

        void SetDroplistCell(int row, int col, string list, int option);

        void SetCellValueS(int row, int col, double val);

        void SetCellValueS(int row, int col, string val);

        /// <summary>
        /// 打开或关闭公式计算；打开时全部重算
        /// </summary>
        void EnableFormulaCalc(bool bEnable);

        void SetReadOnly();

        void SetCellInput(int col, int row, int para);

        void SetAddDeleteBtn();

        void AddNewActiveRow(int startRow);

        void SetRowHeight(int row, int height);

        int GetRowHeight(int row);

        object GetCellValue(int row, int col);

        double GetCellValueDouble(int row, int col);

        string GetCellValueString(int row, int col);
    }
}
