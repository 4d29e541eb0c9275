/*
 * Reads Excel workbooks into DataTables, entity lists and cell strings, writes DataTables and
 * filled templates out as .xls files, hashes files with MD5, and runs basic FTP transfers and
 * directory checks. ExcelHelper's instance readers all work on the one workbook built by its
 * stream or file constructor, so the parameterless constructor only suits the static export and
 * template methods. The readers pass a chosen sheet to private converters that walk its rows by
 * index and map each cell type to a value. FtpHelper keeps one request field that every operation
 * except Delete rebuilds through Connect before setting its FTP method, so each call starts a
 * fresh request to the stored host, port and account.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using ICSharpCode.SharpZipLib.Zip;

namespace CALRIDEX.PRIVELIX.Seedwork.Utility
{
    /// <summary>
    /// Holds at most one workbook, assigned only by the constructors; every public instance method
    /// reads it, while the static members build or receive their own workbooks.
    /// </summary>
    public class ExcelHelper
    {
        /// <summary>
        /// Stays null after the parameterless constructor, so the instance readers then have no
        /// workbook to read.
        /// </summary>
        private IWorkbook _IWorkbook;

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public ExcelHelper()
        {
        }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="stream">需要读取的流</param>
        public ExcelHelper(Stream stream)
        {
            // The caller keeps ownership of the stream; it is not closed here.
            this._IWorkbook = CreateWorkbook(stream);
        }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="fileName">文件名及路径</param>
        public ExcelHelper(string fileName)
        {
            // The file is opened read-only and closed as soon as the workbook is built, so it is
            // not held open for the helper's lifetime.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                this._IWorkbook = CreateWorkbook(stream);
            }
        }
        #endregion

        #region 创建工作簿
        /// <summary>
        /// 创建工作簿
        /// </summary>
        /// <param name="stream">创建需要的流</param>
        /// <returns>返回工作簿IWorkbook</returns>
        private IWorkbook CreateWorkbook(Stream stream)
        {
            // Tries the .xlsx (XSSF) reader first; any failure falls through to the .xls (HSSF)
            // reader on the same stream.
            try
            {
                //Excel 2007版本(.xlsx)
                return new XSSFWorkbook(stream);
            }
            catch
            {
                // Only the two HSSF errors below are turned into messages asking the user to
                // resave the file; any other HSSF failure propagates as thrown.
                try
                {
                    //Excel 97-2003版本(.xls)
                    return new HSSFWorkbook(stream);
                }
                catch (NPOI.HSSF.OldExcelFormatException)
                {
                    throw new Exception("文件格式错误，请将文件另存为Excel 97/2003及以上版本");
                }
                catch (NPOI.HSSF.Record.LeftoverDataException)
                {
                    throw new Exception("文件读取错误，请将文件另存为Excel 97/2003及以上版本");
                }
                
            }
        }
        #endregion

        /// <summary>
        /// 导出Sheet中的数据为DataTable
        /// </summary>
        /// <param name="sheet">需要导出的ISheet</param>
        /// <returns>导出后的DataTable</returns>
        private DataTable ExportToDataTable(ISheet sheet)
        {
            // Treats the sheet's second row (index 1) as the header and the rows after it as data.
            // Columns.Add(name) creates string columns, so numbers, booleans and the 0 fillers
            // below are stored as their text.
            DataTable dt = new DataTable();//创建DataTable
            bool emptyRow = true;//记录当前是否是空行，默认是空行
            IRow headerRow = sheet.GetRow(1); // 获取列头 第二行
            // Callers get null rather than an empty table here and must check for it.
            if (headerRow == null) { return null; }//如果列头行为空，则直接返回null
            // DataTable column k maps to sheet column FirstCellNum + k; header cells spanning
            // columns 0 to 4 (LastCellNum 5) give five columns.
            for (int j = headerRow.FirstCellNum, m = headerRow.LastCellNum; j < m; j++)
            {
                try
                {
                   // GetCell(j) looks up the cell by column number. A missing header cell gets a
                   // generated name built from the column number.
                   dt.Columns.Add(headerRow.GetCell(j) == null ? "无列头" + j : headerRow.GetCell(j).StringCellValue);//把列头添加到DataTable的列头上
                }
                catch (DuplicateNameException)
                {
                    // DataTable column names must be unique, so a repeated header text stops the
                    // whole import with a message naming it.
                    throw new Exception(headerRow.GetCell(j).StringCellValue + "在Excel文件中列名称重复");
                }
            }
            // Starts two rows below FirstRowNum, which skips the header in row 1 when the sheet
            // begins at row 0; LastRowNum is inclusive, hence the +1.
            for (int i = sheet.FirstRowNum + 2, k = sheet.LastRowNum + 1; i < k; i++)//循环读取Excel文件中的每一行（不包含列头行）
            {
                try
                {
                    // Rows never created in the file come back null and are skipped, adding
                    // nothing to the table.
                    IRow row = sheet.GetRow(i);//获取当前要读取的行
                    if (row == null)
                        continue;
                    
                    DataRow dataRow = dt.NewRow();//创建DataTable行
                    emptyRow = true;//设置当前行为空行
                    // cellindex is the DataTable column position; it runs alongside the sheet
                    // column j, offset by FirstCellNum.
                    int cellindex = 0;//记录当前单元格的索引

                for (int j = headerRow.FirstCellNum, m = headerRow.LastCellNum; j < m; j++, cellindex++)//循环读取每行的单元格
                {
                   // Missing rows are skipped above, so row is not null here.
                   ICell cell = row.GetCell(j);
                    if (cell != null)
                    {
                        switch (cell.CellType)
                        {
                            case CellType.String:
                                // Text is trimmed, yet even a cell whose text trims to nothing
                                // marks the row as non-empty.
                                dataRow[cellindex] = cell.StringCellValue.Trim();
                               
                                emptyRow = false;//设置当前行为非空行
                                break;
                               case CellType.Numeric:
                                short format = cell.CellStyle.DataFormat;
                                // DataFormat is the cell's number-format index; these four values
                                // are the ones read as dates here, and any other format keeps the
                                // raw double.
                                if (format == 14 || format == 31 || format == 57 || format == 58)//如果当前单元格内容是Excel日期格式
                                {
                                    // If reading the cell as a date fails, its text is parsed as a
                                    // date instead; if that also fails, the row handler below
                                    // wraps the error.
                                    try
                                    {
                                        DateTime dtime = cell.DateCellValue;
                                        dataRow[cellindex] = dtime.ToString("yyy-MM-dd");
                                    }
                                    catch
                                    {
                                        dataRow[cellindex] = Convert.ToDateTime(cell.StringCellValue).ToString("yyyy-MM-dd");
                                    }
                                }
                                else//否则读单元格
                                {
                                    // Non-date numbers are stored as the double read from the
                                    // cell.
                                    dataRow[cellindex] = cell.NumericCellValue;
                                }
                                emptyRow = false;//设置当前行为非空行
                                break;
                            case CellType.Boolean://布尔值
                                dataRow[cellindex] = cell.BooleanCellValue;
                                emptyRow = false;//设置当前行为非空行
                                break;
                            case CellType.Formula://公式
                                // EvaluateInCell computes the formula and puts its result into the
                                // cell in place of the formula, so the loaded workbook is changed;
                                // the stored text is the evaluated cell's ToString.
                                dataRow[cellindex] = _IWorkbook.GetCreationHelper().CreateFormulaEvaluator().EvaluateInCell(cell).ToString();
                                emptyRow = false;//设置当前行为非空行
                                break;
                            // Blank, error and other cell types store 0 and leave emptyRow
                            // unchanged, so a row holding only such cells is dropped.
                            default:
                                dataRow[cellindex] = 0;
                                break;
                        }
                    }
                    else
                    {
                        // A missing cell also becomes 0 without marking the row as non-empty.
                        dataRow[cellindex] = 0;
                    }
                }
                // Only rows with at least one string, number, boolean or formula cell are kept; a
                // row of blanks is left out.
                if (!emptyRow) { dt.Rows.Add(dataRow); }//如果当前行不为空行，则把当前行添加到DataTable中
                   
                }
                catch(Exception ex)
                {
                    // Any failure in a row is rewrapped with the zero-based sheet row index i and
                    // the original as inner exception, and ends the import.
                    throw new Exception("第" + i + "行数据错误", ex);
                }
            }
                 
            return dt;
         
        }

        /// <summary>
        /// 导出Sheet中的数据为实体列表
        /// </summary>
        /// <typeparam name="T">实体类型</typeparam>
        /// <param name="sheet">需要导出的ISheet</param>
        /// <param name="fields">按列顺序对应的属性名</param>
        /// <returns>导出后的实体列表</returns>
        private IList<T> ExportToList<T>(ISheet sheet, string[] fields) where T : class, new()
        {
            // For each data row, sheet column j is written to the property named fields[j] on a
            // new T; columns beyond fields.Length are ignored.
            IList<T> list = new List<T>();
            // The first physical row is taken as the header, so reading starts one row below
            // FirstRowNum.
            for (int i = sheet.FirstRowNum + 1, k = sheet.LastRowNum + 1; i < k; i++)//循环读取每一行（不包含列头行）
            {
                // The T is created before the null-row check; when the row is missing it is
                // discarded and no entry is added.
                T entity = new T();
                IRow row = sheet.GetRow(i);
                if (row == null) { continue; }
                for (int j = 0, m = fields.Length; j < m; j++)
                {
                    // Rows that do not exist are skipped, and cells that do not exist are read as
                    // blank.
                    ICell cell = row.GetCell(j, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                    object value = null;
                    switch (cell.CellType)
                    {
                        case CellType.String:
                            value = cell.StringCellValue;
                            break;
                        case CellType.Numeric:
                            // Numbers are converted below to the target property's type.
                            value = cell.NumericCellValue;
                            break;
                        case CellType.Boolean:
                            value = cell.BooleanCellValue;
                            break;
                        // Blank and missing cells give an empty string, and formula, error and
                        // other types the text "ERROR"; both are assigned to the property as
                        // strings.
                        case CellType.Blank:
                            value = "";
                            break;
                        default:
                            value = "ERROR";
                            break;
                    }
                    // The property is looked up by its exact public name on T, once for every
                    // cell.
                    PropertyInfo property = typeof(T).GetProperty(fields[j]);
                    // Only numeric values are converted, to the property's type or a nullable's
                    // underlying type: a cell 3 bound to an int? becomes int 3, and 2.5 bound to
                    // int gives 2 because Convert rounds half to even. Strings and booleans are
                    // assigned unchanged, so the property must accept that type.
                    if (value is double) { value = Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType); }
                    property.SetValue(entity, value, null);
                }
                list.Add(entity);
            }
            return list;
        }

        /// <summary>
        /// 获取工作表数量
        /// </summary>
        /// <returns>工作表数量</returns>
        public int GetSheetsNum()
        {
            // The 1-based sheetIndex parameters below run from 1 to this count.
            return _IWorkbook.NumberOfSheets;
        }

        /// <summary>
        /// 获取第一个工作表中指定单元格的值
        /// </summary>
        /// <param name="X">行号（从1开始）</param>
        /// <param name="Y">列号（从1开始）</param>
        /// <returns>单元格的值</returns>
        public string GetCellValue(int X, int Y)
        {
            // X and Y are 1-based, so (1, 1) reads the top-left cell; that row and cell must
            // exist, and the result is the cell's ToString whatever its type.
            ISheet sheet = _IWorkbook.GetSheetAt(0);
            IRow row = sheet.GetRow(X - 1);
            return row.GetCell(Y - 1).ToString();
        }

        /// <summary>
        /// 获取第一个工作表中指定行的所有单元格
        /// </summary>
        /// <param name="X">行号（从1开始）</param>
        /// <returns>单元格字符串数组</returns>
        public string[] GetCells(int X)
        {
            List<string> cells = new List<string>();
            ISheet sheet = _IWorkbook.GetSheetAt(0);
            IRow row = sheet.GetRow(X - 1);
            // Reads every column slot from 0 up to LastCellNum, so each of them must exist and
            // hold text for StringCellValue to succeed.
            for (int i = 0, m = row.LastCellNum; i < m; i++)
            {
                cells.Add(row.GetCell(i).StringCellValue);
            }
            return cells.ToArray();
        }

        /// <summary>
        /// 导出第一个工作表为DataTable
        /// </summary>
        /// <returns>导出后的DataTable</returns>
        public DataTable ExportExcelToDataTable()
        {
            // Uses the header-on-second-row reader on the first sheet.
            return ExportToDataTable(_IWorkbook.GetSheetAt(0));
        }

        /// <summary>
        /// 导出指定工作表为DataTable
        /// </summary>
        /// <param name="sheetIndex">工作表序号（从1开始）</param>
        /// <returns>导出后的DataTable</returns>
        public DataTable ExportExcelToDataTable(int sheetIndex)
        {
            // sheetIndex is 1-based: 1 selects the first sheet.
            return ExportToDataTable(_IWorkbook.GetSheetAt(sheetIndex - 1));
        }

        /// <summary>
        /// 以第一行为列头导出指定工作表为DataTable
        /// </summary>
        /// <param name="sheetIndex">工作表序号（从1开始）</param>
        /// <returns>导出后的DataTable</returns>
        public DataTable GetDataTableFromExcel(int sheetIndex)
        {
            // Passing a header row index selects the overload that reads the header from the given
            // row and data from the row after FirstRowNum.
            return ExportToDataTable(_IWorkbook.GetSheetAt(sheetIndex - 1), 0);
        }

        /// <summary>
        /// 导出第一个工作表为实体列表
        /// </summary>
        /// <param name="fields">按列顺序对应的属性名</param>
        public IList<T> ExcelToList<T>(string[] fields) where T : class, new()
        {
            // Reads the first sheet, skipping its first physical row as the header.
            return ExportToList<T>(_IWorkbook.GetSheetAt(0), fields);
        }

        /// <summary>
        /// 导出指定工作表为实体列表
        /// </summary>
        /// <param name="sheetIndex">工作表序号（从1开始）</param>
        /// <param name="fields">按列顺序对应的属性名</param>
        public IList<T> ExcelToList<T>(int sheetIndex, string[] fields) where T : class, new()
        {
            // sheetIndex is 1-based, as in ExportExcelToDataTable.
            return ExportToList<T>(_IWorkbook.GetSheetAt(sheetIndex - 1), fields);
        }

        /// <summary>
        /// 获取Excel列头（第一行列名与第二行的值，以`连接）
        /// </summary>
        /// <param name="sht">工作表索引（从0开始）</param>
        /// <param name="headindex">列头行</param>
        /// <returns>列头列表</returns>
        public List<string> GetExcelHeader(int sht, int headindex = 0)
        {
            List<string> headers = new List<string>();
            // sht is zero-based, unlike the sheetIndex parameters above. Each entry is the
            // first-row text, a backtick, then the second-row value in the same position, e.g.
            // "Amount" over 12.5 gives "Amount`12.5".
            ISheet sheet = _IWorkbook.GetSheetAt(sht);
            IRow headerRow = sheet.GetRow(0);
            IRow secondRow = sheet.GetRow(1);
            // Both of the first two rows must exist, otherwise null is returned.
            if (headerRow == null || secondRow == null) { return null; }
            // Walks the first row's physical cells by list position, while the second row is read
            // by column number i.
            for (int i = 0; i < headerRow.Cells.Count; i++)
            {
                string value = string.Empty;
                // Positions past the second row's last cell keep an empty value.
                if (i < secondRow.LastCellNum)
                {
                    ICell cell = secondRow.GetCell(i, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                    // A formula cell is evaluated in place, changing the loaded workbook, and its
                    // result is used.
                    if (cell.CellType == CellType.Formula)
                        value = _IWorkbook.GetCreationHelper().CreateFormulaEvaluator().EvaluateInCell(cell).ToString();
                    else
                        value = secondRow.GetCell(i, MissingCellPolicy.CREATE_NULL_AS_BLANK).ToString();
                }
                // Header cells with empty text are dropped, so the list can be shorter than the
                // first row.
                if (!string.IsNullOrEmpty(headerRow.Cells[i].ToString()))
                {
                    headers.Add(headerRow.Cells[i].ToString() + "`" + value);
                }
            }
            return headers;
        }

        // 从指定行导出数据
        private DataTable ExportToDataTable(ISheet sheet,int headindex = 0)
        {
            // Same conversion as the header-on-second-row reader, with three differences: the
            // header row is chosen by headindex, missing or unsupported cells become empty strings
            // instead of 0, and a row is also dropped when all its values concatenate to empty
            // text.
            DataTable dt = new DataTable();//创建DataTable
            bool emptyRow = true;//记录当前是否是空行，默认是空行
            IRow headerRow = sheet.GetRow(headindex); // 获取列头指定行
            if (headerRow == null) { return null; }//如果列头行为空，则直接返回null
            for (int j = headerRow.FirstCellNum, m = headerRow.LastCellNum; j < m; j++)
            {
                try
                {
                    if (headerRow.GetCell(j) == null)
                        dt.Columns.Add("无列头" + j); //把列头添加到DataTable的列头上
                    else
                        dt.Columns.Add(headerRow.GetCell(j).StringCellValue);//把列头添加到DataTable的列头上
                }
                catch (DuplicateNameException)
                {
                    throw new Exception(headerRow.GetCell(j).StringCellValue + "在Excel文件中列重复");
                }
            }
            // Data starts one row below FirstRowNum whatever headindex is; with headindex 0 and
            // the sheet starting at row 0, that is row 1.
            for (int i = sheet.FirstRowNum + 1, k = sheet.LastRowNum + 1; i < k; i++)//循环读取Excel文件中的每一行（不包含列头行）
            {
                try
                {
                    IRow row = sheet.GetRow(i);//获取当前要读取的行
                    if (row == null)
                        continue;

                    DataRow dataRow = dt.NewRow();//创建DataTable行
                    emptyRow = true;//设置当前行为空行
                    // Collects the text of every value stored for this row, for the emptiness
                    // check after the cell loop.
                    StringBuilder sbrownull = new StringBuilder();
                    int cellindex = 0;//记录当前单元格的索引

                for (int j = headerRow.FirstCellNum, m = headerRow.LastCellNum; j < m; j++, cellindex++)//循环读取每行的单元格
                {
                   ICell cell = row.GetCell(j);
                    if (cell != null)
                    {
                        switch (cell.CellType)
                        {
                            case CellType.String:
                                dataRow[cellindex] = cell.StringCellValue.Trim();
                                emptyRow = false;//设置当前行为非空行
                                break;
                            case CellType.Numeric:
                                short format = cell.CellStyle.DataFormat;
                                if (format == 14 || format == 31 || format == 57 || format == 58)//如果当前单元格内容是Excel日期格式
                                {
                                        // There is no text fallback here; a failed date read goes
                                        // straight to the row-level handler.
                                        DateTime dtime = cell.DateCellValue;
                                        dataRow[cellindex] = dtime.ToString("yyy-MM-dd");
                                }
                                else//否则读单元格
                                {
                                    dataRow[cellindex] = cell.NumericCellValue;
                                }
                                emptyRow = false;//设置当前行为非空行
                                break;
                            case CellType.Boolean://布尔值
                                dataRow[cellindex] = cell.BooleanCellValue;
                                emptyRow = false;//设置当前行为非空行
                                break;
                            case CellType.Formula://公式
                                dataRow[cellindex] = _IWorkbook.GetCreationHelper().CreateFormulaEvaluator().EvaluateInCell(cell).ToString();
                                emptyRow = false;//设置当前行为非空行
                                break;
                            default:
                                // Blank, error and other cell types store string.Empty and add
                                // nothing to sbrownull.
                                dataRow[cellindex] = string.Empty;
                                break;
                        }
                    }
                    else
                    {
                        // A missing cell likewise stores string.Empty.
                        dataRow[cellindex] = string.Empty;
                    }
                    sbrownull.Append(dataRow[cellindex].ToString());
                }//for j 结束
                // Example: a row whose only text cells trim to "" has emptyRow false but an empty
                // concatenation, so it is dropped; a row with 0 in a numeric cell gives "0" and is
                // kept.
                if (!emptyRow &&!string.IsNullOrEmpty(sbrownull.ToString())) { dt.Rows.Add(dataRow); }//如果当前行不为空行，则把当前行添加到DataTable中
                   
                }
                catch(Exception ex)
                {
                    // Any row failure is rewrapped with the zero-based row index i and ends the
                    // import.
                    throw new Exception("第" + i + "行数据错误", ex);
                }
            }
                 
            return dt;
         
        }
        // 从DataTable导入到Excel
        #region DataTable导出Excel
        /// <summary>
        /// DataTable导出Excel文件
        /// </summary>
        /// <param name="dtSource">DataTable源</param>
        /// <param name="strFileName">保存为Excel文件的全名。如"c:\abc.xls"</param>
        public static void Export(DataTable dtSource, string strFileName)
        {
            // The whole workbook is built in memory first, then its bytes are written;
            // FileMode.Create overwrites an existing file.
            using (MemoryStream ms = Export(dtSource))
            {
                using (FileStream fs = new FileStream(strFileName, FileMode.Create, FileAccess.Write))
                {
                    byte[] data = ms.ToArray();
                    fs.Write(data, 0, data.Length);
                    fs.Flush();
                }
            }
        }
        /// <summary>
        /// DataTable导出Excel文件
        /// </summary>
        /// <param name="dtSource">DataTable源</param>
        public static MemoryStream Export(DataTable dtSource)
        {
            // Always produces the .xls format; dateStyle is created once and shared by every date
            // cell.
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet();
            ICellStyle dateStyle = workbook.CreateCellStyle();
            IDataFormat format = workbook.CreateDataFormat();
            dateStyle.DataFormat = format.GetFormat("yyyy-mm-dd");

            //取得列宽
            int[] arrColWidth = new int[dtSource.Columns.Count];
            foreach (DataColumn item in dtSource.Columns)
            {
                // arrColWidth holds, per column, the largest byte length in code page 936 of the
                // column name or any value: a name "ID" with values "7" and "1234" gives 4.
                arrColWidth[item.Ordinal] = Encoding.GetEncoding(936).GetBytes(item.ColumnName.ToString()).Length;
            }
            for (int i = 0; i < dtSource.Rows.Count; i++)
            {
                for (int j = 0; j < dtSource.Columns.Count; j++)
                {
                    int intTemp = Encoding.GetEncoding(936).GetBytes(dtSource.Rows[i][j].ToString()).Length;
                    if (intTemp > arrColWidth[j])
                    {
                        arrColWidth[j] = intTemp;
                    }
                }
            }
            // rowIndex is the next row to write on the current sheet.
            int rowIndex = 0;
            foreach (DataRow row in dtSource.Rows)
            {
                #region 新建表，填充表头，填充列头，样式
                // At 0 (first record) or 65535 a header is written at row 0 and rowIndex resets to
                // 1, so each sheet holds rows 1 to 65534: 65534 records, with the next one going
                // to a fresh sheet.
                if (rowIndex == 65535 || rowIndex == 0)
                {
                    if (rowIndex != 0)
                    {
                        // Later sheets get default names and their own copy of the header.
                        sheet = workbook.CreateSheet();
                    }

                    #region 列头及样式
                    {
                        IRow headerRow = sheet.CreateRow(0);
                        // A new bold 10-point header style and font are created for each sheet.
                        ICellStyle headStyle = workbook.CreateCellStyle();
                        IFont font = workbook.CreateFont();
                        font.FontHeightInPoints = 10;
                        font.Boldweight = 700;
                        headStyle.SetFont(font);
                        foreach (DataColumn column in dtSource.Columns)
                        {
                            headerRow.CreateCell(column.Ordinal).SetCellValue(column.ColumnName);
                            headerRow.GetCell(column.Ordinal).CellStyle = headStyle;
                        }
                    }
                    #endregion


                    rowIndex = 1;
                }
                #endregion

                #region 填充内容
                IRow dataRow = sheet.CreateRow(rowIndex);
                foreach (DataColumn column in dtSource.Columns)
                {
                    ICell newCell = dataRow.CreateCell(column.Ordinal);

                    // Every value is turned into text first and parsed back by the column's type;
                    // DBNull gives an empty string.
                    string drValue = row[column].ToString();

                    switch (column.DataType.ToString())
                    {
                        case "System.String"://字符串类型
                            newCell.SetCellValue(drValue);
                            break;
                        case "System.DateTime"://日期类型
                            DateTime dateV;
                            // A failed parse leaves DateTime.MinValue, which is still written with
                            // the date style.
                            DateTime.TryParse(drValue, out dateV);
                            newCell.SetCellValue(dateV);

                            newCell.CellStyle = dateStyle;//格式化显示
                            break;
                        case "System.Boolean"://布尔型
                            bool boolV = false;
                            // Parses "True" or "False" text, ignoring case; anything else becomes
                            // false.
                            bool.TryParse(drValue, out boolV);
                            newCell.SetCellValue(boolV);
                            break;
                        case "System.Int16"://整型
                        case "System.Int32":
                        case "System.Int64":
                        case "System.Byte":
                            // Int16, Int32, Int64 and Byte all go through int.TryParse; text that
                            // does not parse as an int, such as an Int64 beyond the int range,
                            // writes 0.
                            int intV = 0;
                            int.TryParse(drValue, out intV);
                            newCell.SetCellValue(intV);
                            break;
                        case "System.Decimal"://浮点型
                        case "System.Double":
                            // Decimal and Double are both written as double, failed parses as 0.
                            double doubV = 0;
                            double.TryParse(drValue, out doubV);
                            newCell.SetCellValue(doubV);
                            break;
                        case "System.DBNull"://空值处理
                            newCell.SetCellValue("");
                            break;
                        // Any other column type, for example Guid, writes an empty text cell.
                        default:
                            newCell.SetCellValue("");
                            break;
                    }

                }
                #endregion

                rowIndex++;
            }
            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            ms.Flush();
            // Rewound to 0 so the caller can read it from the start; the caller owns and must
            // dispose it.
            ms.Position = 0;
            return ms;
        }
        /// <summary>
        /// NPOI打开加载Excel
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns>返回NPOI的HSSFWorkbook</returns>
        public static HSSFWorkbook NPOIOpenExcel(string FileName)
        {
            HSSFWorkbook workbook;

            // Opens the file read-only and parses it as .xls only; the FileStream is not disposed
            // by this method.
            FileStream file = new FileStream(FileName, FileMode.Open, FileAccess.Read);

            workbook = new HSSFWorkbook(file);

            return workbook;
        }
        /// <summary>
        /// NPOI模板列数据填充
        /// </summary>
        /// <param name="sheet">填充的Excel表</param>
        /// <param name="InsertRowIndex">填充开始行数</param>
        /// <param name="InsertRowCount">如填充8列数据，则值为8</param>
        /// <param name="SourceStyleRow">源数据格式检测行</param>
        /// <param name="dtSource">填充的源DataTable</param>
        /// <param name="hs">填充的固定字符（其实就是，后来发现的固定字符，直接写一个HashTable参数填充了事）</param>
        public static void MyInsertRow(HSSFSheet sheet, int InsertRowIndex, int InsertRowCount, HSSFRow SourceStyleRow, DataTable dtSource, Hashtable hs)
        {
            // Moves every row from InsertRowIndex to the last row down by InsertRowCount, keeping
            // row heights, which makes room below the insertion point.
            sheet.ShiftRows(InsertRowIndex, sheet.LastRowNum, InsertRowCount, true, false, true);
            //NPOI填充列数据完成后少了底部框线，此for循环还可以实现底部框线
            for (int i = InsertRowIndex; i < InsertRowIndex + InsertRowCount - 1; i++)
            {
                HSSFRow newRow = null;
                HSSFCell srcCell = null;
                HSSFCell destCell = null;

                // Creates rows InsertRowIndex+1 to InsertRowIndex+InsertRowCount-1 with a cell
                // wherever SourceStyleRow has one, copying style and type; InsertRowIndex 6 with
                // count 3 creates rows 7 and 8.
                newRow = (HSSFRow)sheet.CreateRow(i + 1);
                for (int j = SourceStyleRow.FirstCellNum; j < SourceStyleRow.LastCellNum; j++)
                {
                    srcCell = (HSSFCell)SourceStyleRow.GetCell(j);
                    if (srcCell != null)
                    {
                        destCell = (HSSFCell)newRow.CreateCell(j);
                        destCell.CellStyle = srcCell.CellStyle;
                        destCell.SetCellType(srcCell.CellType);
                    }
                }
            }

            //NPOI填充列数据完成后少了底部框线，这一步是源模板格式检测行填充
            HSSFRow endpage = (HSSFRow)sheet.GetRow(InsertRowIndex);
            HSSFCell sdestCell = null;
            HSSFCell dendpage = null;
            // Only when rows were inserted: with none, row InsertRowIndex is still the template's next label row.
            for (int j = SourceStyleRow.FirstCellNum; InsertRowCount > 0 && j < SourceStyleRow.LastCellNum; j++)
            {
                sdestCell = (HSSFCell)SourceStyleRow.GetCell(j);
                if (sdestCell != null)
                {
                    dendpage = (HSSFCell)endpage.CreateCell(j);
                    dendpage.CellStyle = sdestCell.CellStyle;
                    dendpage.SetCellType(sdestCell.CellType);

                }
            }

            //NPOI列数据填充，只填充从InsertRowIndex开始填充，以下以循环赋值应该可以封装封装4个参数填充
            int index = 0;
            // Each target row must already exist with at least 16 cells, since Cells[k] is the
            // k-th existing cell of the row, not necessarily column k.
            foreach (DataRow row in dtSource.Rows)
            {
                //模板开始填充行数 + 填充索引 - 1（因为索引从0开始，如InsertRowIndex为6，索引为0开始，即6,7,8,，，）
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[0].SetCellValue((row["RQ"]).ToString());
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[1].SetCellValue((row["PZH"]).ToString());
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[2].SetCellValue((row["KMMC"]).ToString());
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[3].SetCellValue((row["DFKM"]).ToString());
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[4].SetCellValue((row["JFJE"]).ToString());
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[5].SetCellValue((row["DFJE"]).ToString());
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[6].SetCellValue((row["SSJE"]).ToString());
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[7].SetCellValue((row["NSTZJE"]).ToString());
                // The seven HDNR_ columns get a check mark only when the value's text is exactly
                // "True"; anything else, DBNull included, leaves the cell text empty.
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[8].SetCellValue((row["HDNR_1"]).ToString() == "True" ? "√" : "");
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[9].SetCellValue((row["HDNR_2"]).ToString() == "True" ? "√" : "");
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[10].SetCellValue((row["HDNR_3"]).ToString() == "True" ? "√" : "");
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[11].SetCellValue((row["HDNR_4"]).ToString() == "True" ? "√" : "");
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[12].SetCellValue((row["HDNR_5"]).ToString() == "True" ? "√" : "");
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[13].SetCellValue((row["HDNR_6"]).ToString() == "True" ? "√" : "");
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[14].SetCellValue((row["HDNR_7"]).ToString() == "True" ? "√" : "");
                sheet.GetRow(InsertRowIndex - 1 + index).Cells[15].SetCellValue((row["BZ"]).ToString());

                index++;
            }
            // Header texts go to fixed cells in rows 0 to 3; DGMC is concatenated, so a missing
            // key gives just the suffix, while the other keys must be present for ToString.
            sheet.GetRow(0).Cells[0].SetCellValue(hs["DGMC"] + "——凭证检查表");
            sheet.GetRow(1).Cells[2].SetCellValue(hs["BSHDWMC"].ToString());
            sheet.GetRow(2).Cells[2].SetCellValue(hs["SSSQ"].ToString());
            sheet.GetRow(2).Cells[7].SetCellValue((hs["BZR"]).ToString());
            sheet.GetRow(3).Cells[7].SetCellValue((hs["FHR"]).ToString());
            sheet.GetRow(2).Cells[15].SetCellValue((hs["BZRQ"]).ToString());
            sheet.GetRow(3).Cells[15].SetCellValue((hs["FHRQ"]).ToString());
            // Footer cells sit at offsets from the record count: with 10 records, rows 16, 19 and
            // 22 receive HDNRSM, SHJL and DBFSXCL in their third existing cell.
            sheet.GetRow(dtSource.Rows.Count + 6).Cells[2].SetCellValue(hs["HDNRSM"].ToString());
            sheet.GetRow(dtSource.Rows.Count + 9).Cells[2].SetCellValue(hs["SHJL"].ToString());
            sheet.GetRow(dtSource.Rows.Count + 12).Cells[2].SetCellValue(hs["DBFSXCL"].ToString());
        }
        /// <summary>
        /// NPOI保存Excel文件
        /// </summary>
        /// <param name="workbook">NPOI   HSSFWorkbook类型</param>
        /// <param name="fileName">保存文件全名</param>
        public static void WriteToFile(HSSFWorkbook workbook, string fileName)
        {
            // FileMode.Create replaces any existing file; the stream is closed right after the
            // write.
            FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            workbook.Write(file);
            file.Close();
        }
        #endregion
    }

    /// <summary>
    /// Static helpers that hash a file's bytes with MD5 and compare the result to a given hash
    /// string.
    /// </summary>
    public class MD5Helper
    {
        /// <summary>
        /// 获取文件的MD5校验码
        /// </summary>
        /// <param name="fileName">文件</param>
        /// <returns>md5字符串</returns>
        public static string GetMd5Hash(string fileName)
        {
            byte[] hash;
            System.Security.Cryptography.MD5CryptoServiceProvider md5Provider = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // FileShare.ReadWrite lets the file be hashed while another process has it open for
            // writing.
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                hash = md5Provider.ComputeHash(file);
                file.Close();
            }

            // BitConverter gives dash-separated uppercase pairs; removing the dashes and lowering
            // yields a 32-character lowercase hex string.
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
        }

        /// <summary>
        /// 比较两个文件的Md5是否相同
        /// </summary>
        /// <param name="fileName">第一个文件</param>
        /// <param name="md5">第二个文件的Md5</param>
        /// <returns></returns>
        public static bool CompareFileMd5(string fileName, string md5)
        {
            string md51 = MD5Helper.GetMd5Hash(fileName);
            // The comparison ignores case, so an uppercase hash from elsewhere still matches.
            return (string.Compare(md51, md5, true) == 0 ? true : false);
        }
    }

    /// <summary>
    /// Sends FtpWebRequest calls to one host, port and account given at construction.
    /// </summary>
    public class FtpHelper
    {
        /// <summary>
        /// Request for the current operation; an FtpWebRequest serves one response, so Connect
        /// replaces it at the start of each call, and calls on one instance must not overlap.
        /// </summary>
        private System.Net.FtpWebRequest reqFTP;
        private string ftpIP = string.Empty;
        private string ftpUser = string.Empty;
        private string ftpPassword = string.Empty;
        private string ftpPort = string.Empty;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="ip">ftp服务器ip</param>
        /// <param name="port">ftp端口</param>
        /// <param name="user">ftp用户名</param>
        /// <param name="pass">ftp密码</param>
        public FtpHelper(string ip, string port, string user, string pass)
        {
            this.ftpIP = ip;
            this.ftpUser = user;
            this.ftpPassword = pass;
            this.ftpPort = port;
        }
        /// <summary>
        /// 连接ftp
        /// </summary>
        /// <param name="path">ip路径</param>
        /// <returns></returns>
        public bool Connect(string path)
        {
            try
            {
                reqFTP = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(new Uri("ftp://" + ftpIP + ":" + ftpPort + "/" + path));

                reqFTP.Credentials = new System.Net.NetworkCredential(ftpUser, ftpPassword);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 从ftp下载文件
        /// </summary>
        /// <param name="localDir">保存文件的本地路径</param>
        /// <param name="filepath">文件路径</param>
        public void downFile(string localDir, string filepath)
        {
            try
            {
                // localDir is opened as the target file itself and created or truncated before the
                // server is contacted.
                FileStream outputStream = new FileStream(localDir, FileMode.Create);
                //连接
                Connect(filepath);
                reqFTP.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;//设置FTP命令   
                System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)reqFTP.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                // The response is copied in 2048-byte chunks until Read returns 0, the end of the
                // download.
                int bufferSize = 2048;
                byte[] buffer = new byte[bufferSize];
                int readCount;
                readCount = ftpStream.Read(buffer, 0, bufferSize);
                while (readCount > 0)
                {
                    outputStream.Write(buffer, 0, readCount);
                    readCount = ftpStream.Read(buffer, 0, bufferSize);
                }

                outputStream.Close();
                ftpStream.Close();
                response.Close();
            }
            catch (Exception)
            {
                // The caller is told of the failure and must not use the local file.
                throw;
            }
        }
        /// <summary>
        /// 获得文件列表
        /// </summary>
        /// <returns></returns>
        public string[] GetFileList(string path, string WRMethods)
        {
            // WRMethods is the FTP method string, such as WebRequestMethods.Ftp.ListDirectory;
            // each response line becomes one array element.
            StringBuilder result = new StringBuilder();
            //连接
            Connect(path);
            reqFTP.Method = WRMethods;
            System.Net.WebResponse response = reqFTP.GetResponse();
            StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            string line = reader.ReadLine();
            // An empty response returns null instead of an empty array.
            if (line != null)
            {
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                reader.Close();
                response.Close();
                // to remove the trailing '\n'
                result.Remove(result.ToString().LastIndexOf('\n'), 1);
                // Lines "a.txt" and "b.txt" are joined with newlines, the trailing one is removed,
                // and the split gives two elements.
                return result.ToString().Split('\n');
            }
            return null;
        }
        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="ftpPath">ftp的路径</param>
        /// <param name="dirName">要创建的目录名</param>
        public void MakeDir(string ftpPath, string dirName)
        {
            try
            {
                // The new directory's URI is ftpPath + "/" + dirName; any failure is swallowed,
                // with no signal to the caller.
                Connect(ftpPath + "/" + dirName);
                reqFTP.Method = System.Net.WebRequestMethods.Ftp.MakeDirectory;
                System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)reqFTP.GetResponse();
                response.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="ftpPath">要创建的目录的绝对路径(如：/data/app/abc)</param>
        public bool MakeDir(string ftpPath)
        {
            bool flag = false;
            try
            {
                // Returns true only when the server accepted MakeDirectory; any error gives false.
                Connect(ftpPath);
                reqFTP.Method = System.Net.WebRequestMethods.Ftp.MakeDirectory;
                System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)reqFTP.GetResponse();
                response.Close();
                flag = true;
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// 判断某个目录是否存在
        /// </summary>
        /// <param name="ftpPath">要判断的Ftp文件夹目录</param>
        /// <param name="dirName">要判断的目录名</param>
        /// <returns></returns>
        public bool CheckDirectoryExist(string ftpPath, string dirName)
        {
            bool flag = false;
            try
            {

                Connect(ftpPath);
                // Lists ftpPath in detail form and looks for lines starting with 'd', which
                // Unix-style listings use for directories.
                reqFTP.Method = System.Net.WebRequestMethods.Ftp.ListDirectoryDetails;
                System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)reqFTP.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.Default);
                StringBuilder str = new StringBuilder();
                string line = sr.ReadLine();
                while (line != null)
                {
                    str.Append(line);
                    str.Append("|");
                    line = sr.ReadLine();
                }
                // Every line was followed by "|", so the last element is empty and is skipped.
                string[] W = str.ToString().Split('|');
                for (int i = 0; i < W.Length; i++)
                {
                    if (W[i].Length > 0 && W[i][0] == 'd')
                    {
                        // The name is the text after the last space, so "drwxr-xr-x 2 ftp ftp 4096
                        // reports" yields "reports"; a name containing spaces is compared by its
                        // last word only.
                        string tt = W[i].Substring(W[i].LastIndexOf(" ") + 1).Trim();
                        if (tt == dirName)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                sr.Close();
                sr.Dispose();
                response.Close();

            }
            catch (Exception)
            {

            }
            // Any failure in connecting, listing or reading returns false, the same as not finding
            // the directory.
            return flag;
        }
        /// <summary>
        /// 判断某个目录是否存在
        /// </summary>
        /// <param name="ftpPath">要判断的Ftp文件夹目录</param>
        /// <returns></returns>
        public bool CheckDirectoryExist(string ftpPath)
        {
            bool flag = false;
            try
            {

                Connect(ftpPath);
                // Existence is judged by whether listing ftpPath succeeds; a path that exists but
                // cannot be listed also reports false.
                reqFTP.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;
                using (System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)reqFTP.GetResponse())
                {
                    flag = true;
                    response.Close();
                }
            }
            catch (Exception)
            {
            }
            return flag;
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="pwd"></param>
        /// <param name="ftpPath">Ftp文件目录路径</param>
        /// <param name="fileName">文件名</param>
        public void Delete(string userId, string pwd, string ftpPath, string fileName)
        {
            try
            {
                System.Net.FtpWebRequest requestFileDelete = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(new Uri(ftpPath + fileName));
                requestFileDelete.Method = System.Net.WebRequestMethods.Ftp.DeleteFile;
                requestFileDelete.UseBinary = true;
                requestFileDelete.Credentials = new System.Net.NetworkCredential(userId, pwd);
                // Active mode applies to this request only; the other operations keep the
                // FtpWebRequest default of passive mode.
                requestFileDelete.UsePassive = false;

                System.Net.FtpWebResponse responseFileDelete = (System.Net.FtpWebResponse)requestFileDelete.GetResponse();

                string deleteStatusDescription = responseFileDelete.StatusDescription;
                responseFileDelete.Close();
            }
            catch (Exception ex)
            {
                throw ex ;
            }
        }
        /// <summary>
        /// 上传一个文件
        /// </summary>
        /// <param name="localFile">上传文件本地磁盘路径全名</param>
        /// <param name="ftpPath">将本地文件传到ftp服务器路径，不用加上ftp服务器根路径</param>
        /// <returns></returns>
        public bool UpLoadFile(string localFile, string ftpPath)
        {
            bool flag = false;
            System.IO.FileStream fileStream = null;
            Stream requestStream = null;
            try
            {
                Connect(ftpPath);
                reqFTP.UseBinary = true;
                // KeepAlive false closes the control connection when the request finishes;
                // UseBinary sends the bytes unchanged.
                reqFTP.KeepAlive = false;
                reqFTP.Method = System.Net.WebRequestMethods.Ftp.UploadFile;
                reqFTP.ContentLength = localFile.Length;
                int buffLength = 2048;
                byte[] buff = new byte[buffLength];
                int contentLen;

                // The local file is read in 2048-byte chunks and written to the request stream
                // until Read returns 0.
                fileStream = (new FileInfo(localFile)).OpenRead();
                requestStream = reqFTP.GetRequestStream();
                contentLen = fileStream.Read(buff, 0, buffLength);

                while (contentLen != 0)
                {
                    requestStream.Write(buff, 0, contentLen);
                    contentLen = fileStream.Read(buff, 0, buffLength);

                }
                flag = true;
            }
            catch (Exception)
            {
                // Any exception yields false rather than propagating.
                flag = false;
            }
            finally
            {
                // Both streams are closed whether or not the copy succeeded.
                if (requestStream != null)
                {
                    requestStream.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }       
            }
            return flag;
        }
    }
}
