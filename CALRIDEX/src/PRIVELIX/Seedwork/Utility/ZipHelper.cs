using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace CALRIDEX.PRIVELIX.Seedwork.Utility
{
    /// <summary>
    /// 压缩/解压 (zip)
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// 把一个文件压缩成 zip: 返回 "Success", 失败时返回错误信息
        /// </summary>
        /// <param name="srcFile">源文件</param>
        /// <param name="zipFile">zip 文件</param>
        public static string ZipFile(string srcFile, string zipFile)
        {
            try
            {
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipFile)))
                using (FileStream src = File.OpenRead(srcFile))
                {
                    zip.SetLevel(6);
                    // Both separators count, so a path written with backslashes also gives the bare file name.
                    ZipEntry entry = new ZipEntry(Path.GetFileName(srcFile.Replace('\\', '/')));
                    entry.DateTime = File.GetLastWriteTime(srcFile);
                    entry.Size = src.Length;
                    zip.PutNextEntry(entry);
                    src.CopyTo(zip);
                    zip.CloseEntry();
                }
                return "Success";
            }
            catch (Exception ex)
            {
                return "Error：" + ex.Message;
            }
        }

        /// <summary>
        /// 解压 zip 到目录 (password 为空表示无密码)
        /// </summary>
        /// <param name="zipFile">zip 文件</param>
        /// <param name="destDir">目标目录</param>
        /// <param name="password">密码</param>
        public static void UnZip(string zipFile, string destDir, string password)
        {
            Directory.CreateDirectory(destDir);
            FastZip fastZip = new FastZip();
            if (!string.IsNullOrEmpty(password))
            {
                fastZip.Password = password;
            }
            fastZip.ExtractZip(zipFile, destDir, null);
        }
    }
}
