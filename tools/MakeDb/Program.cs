using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using CALRIDEX.PRIVELIX.Application.Common;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace MakeDb
{
    /// <summary>
    /// Makes the encrypted SQLite files the program ships from the SQL text beside its project: each
    /// script line is one statement. The files are written through the program's own DB class, so the
    /// key is known to DB alone. It also makes the program's Excel templates from their text.
    /// Usage: MakeDb &lt;source folder&gt; &lt;output folder&gt;.
    /// </summary>
    internal static class Program
    {
        /// <summary>Target file (relative to the output folder) and the scripts it is made from, in order.</summary>
        private static readonly KeyValuePair<string, string[]>[] Files =
        {
            new KeyValuePair<string, string[]>("data/sys/app.db", new[] { "data/sql/app.sql", "data/sql/app-forms.sql" }),
            new KeyValuePair<string, string[]>("data/template/template.db", new[] { "data/sql/template.sql" }),
            new KeyValuePair<string, string[]>("data/template/templatezt.db", new[]
            {
                "data/sql/ledger.sql", "Sqls/Additional_Tables.sql", "Sqls/DM_XTKM.sql", "Sqls/DM_KMLB.sql",
                "Sqls/JZ_SJJC.sql", "Sqls/XT_VERSION.sql"
            }),
        };

        /// <summary>Files the program reads as text; a line "--Include:&lt;script&gt;" stands for that script's lines.</summary>
        private static readonly string[] Copies = { "data/projects/updateSql.sql" };

        /// <summary>Excel templates (name.xls) made from name.txt: one line per sheet row, its cells separated by tabs.</summary>
        private static readonly string[] Sheets = { "excel/PZJCTemplate" };

        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: MakeDb <source folder> <output folder>");
                return 2;
            }
            string source = Path.GetFullPath(args[0]);
            string output = Path.GetFullPath(args[1]);
            try
            {
                DateTime tool = File.GetLastWriteTimeUtc(typeof(Program).Assembly.Location);
                foreach (var file in Files)
                {
                    string target = Path.Combine(output, file.Key);
                    string[] scripts = file.Value.Select(s => Path.Combine(source, s)).ToArray();
                    if (!IsUpToDate(target, scripts, tool))
                    {
                        Make(target, scripts);
                        Console.WriteLine("MakeDb: " + target);
                    }
                    Publish(output, file.Key);
                }
                foreach (string copy in Copies)
                {
                    string target = Path.Combine(output, copy);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.WriteAllLines(target, Expand(source, copy), new UTF8Encoding(false));
                    Publish(output, copy);
                }
                foreach (string sheet in Sheets)
                    MakeSheet(Path.Combine(source, sheet + ".txt"), Path.Combine(output, sheet + ".xls"));
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("MakeDb: error: " + e);
                return 1;
            }
        }

        private static IEnumerable<string> Expand(string source, string script)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(source, script), Encoding.UTF8))
            {
                if (line.StartsWith("--Include:"))
                {
                    foreach (string included in Expand(source, line.Substring(10)))
                        yield return included;
                }
                else
                {
                    yield return line;
                }
            }
        }

        /// <summary>
        /// Writes a workbook of one sheet; every row has a cell in each column up to the widest line, so the
        /// n-th cell of a row is its n-th column.
        /// </summary>
        private static void MakeSheet(string text, string target)
        {
            string[][] lines = File.ReadAllLines(text, Encoding.UTF8).Select(l => l.Split('\t')).ToArray();
            int width = lines.Max(l => l.Length);
            var book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet(Path.GetFileNameWithoutExtension(target));
            for (int i = 0; i < lines.Length; i++)
            {
                IRow row = sheet.CreateRow(i);
                for (int j = 0; j < width; j++)
                {
                    ICell cell = row.CreateCell(j);
                    if (j < lines[i].Length && lines[i][j].Length > 0)
                        cell.SetCellValue(lines[i][j]);
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (FileStream file = File.Create(target))
                book.Write(file);
        }

        private static bool IsUpToDate(string target, string[] scripts, DateTime tool)
        {
            if (!File.Exists(target))
                return false;
            DateTime made = File.GetLastWriteTimeUtc(target);
            return made > tool && scripts.All(s => File.GetLastWriteTimeUtc(s) < made);
        }

        /// <summary>
        /// Runs the scripts, in one transaction, into a new file opened the way the program opens a
        /// project's ledger file (DB.ZtDBHelper, for a project numbered after the target), so the file
        /// is made encrypted with the program's key; DB.ChangeDbPwd then checks that it opens with the
        /// current key. SQLCipher cannot encrypt a file that already holds plain data, so the file is
        /// never written without the key.
        /// </summary>
        private static void Make(string target, string[] scripts)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            string number = "makedb-" + Guid.NewGuid().ToString("N");
            var todo = new DataTable();
            todo.Columns.Add("XMBM", typeof(string));
            todo.Rows.Add(number);
            AppContext.CurrentTODO = todo.DefaultView[0];
            string work = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data\\projects\\" + number + "ZT.db");
            Directory.CreateDirectory(Path.GetDirectoryName(work));
            IDBHelper helper = DB.ZtDBHelper;
            try
            {
                helper.BeginTransaction();
                foreach (string script in scripts)
                {
                    foreach (string line in File.ReadAllLines(script, Encoding.UTF8))
                    {
                        if (line.Trim().Length == 0 || line.TrimStart().StartsWith("--"))
                            continue;
                        helper.ExecuteSQL(line);
                    }
                }
                helper.CommitTransaction();
            }
            catch
            {
                helper.RollbackTransaction();
                Delete(work);
                throw;
            }
            finally
            {
                AppContext.CurrentTODO = null;
            }
            // The helper leaves its commands to the finalizer, which keeps the connection (and the
            // write-ahead log holding the new pages) open until they are collected.
            ReleaseConnections();
            DB.ChangeDbPwd(work);
            ReleaseConnections();
            if (File.Exists(work + "-wal"))
                throw new IOException(work + " is still open.");
            Delete(target);
            File.Move(work, target);
            Delete(work);
        }

        /// <summary>
        /// The program names its files with '\' separators ("data\sys\app.db"); where '\' is not a
        /// separator that is one file name in the base folder, so the file is put there under that
        /// name as well.
        /// </summary>
        private static void Publish(string output, string relative)
        {
            if (Path.DirectorySeparatorChar == '\\')
                return;
            File.Copy(Path.Combine(output, relative), Path.Combine(output, relative.Replace('/', '\\')), true);
        }

        private static void ReleaseConnections()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            SQLiteConnection.ClearAllPools();
        }

        private static void Delete(string path)
        {
            foreach (string suffix in new[] { "", "-wal", "-shm", "-journal" })
                if (File.Exists(path + suffix))
                    File.Delete(path + suffix);
        }
    }
}
