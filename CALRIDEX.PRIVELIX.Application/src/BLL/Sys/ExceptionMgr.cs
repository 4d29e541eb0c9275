/*
 * Builds an error report from an ErrorInfo, the time it occurred and facts about this machine, and
 * sends it to the upgrade server named in NetParamsMgr. A send failure, or any exception while
 * collecting the facts, comes back as Success false with a message, and the exception is also
 * logged. FormatException writes an exception and its inner exceptions as readable text into a
 * caller's StringBuilder.
 */
using System.Text;
using CALRIDEX.PRIRORIO.Common.Sys;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Logging;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Transactions;

namespace CALRIDEX.PRIVELIX.Application.BLL.Sys
{
    /// <summary>
    /// 错误报告管理类
    /// </summary>
    public static class ExceptionMgr
    {
        public static ReturnValue SendErrorReport(ErrorInfo errinfo, DateTime occurTime)
        {
            ReturnValue result = new ReturnValue();
            result.Success = true;
            Hashtable htArgs = new Hashtable();
            try
            {
                // 产品编码
                htArgs["CPBM"] = "CP02009";
                // 产品版本
                htArgs["CPBB"] = AppContext.Version;
                // 错误消息
                htArgs["CWXX"] = errinfo.Message;
                // 调试跟踪
                htArgs["DZGZ"] = errinfo.Detail;
                // 发生时间
                htArgs["FSSJ"] = occurTime.ToString();

                // 计算机授权码
                SysInfo sysInfo = SysInfo.GetSysInfo();
                htArgs["CLIENT"] = sysInfo.SystemDisk.SerialNumber;
                // 操作系统是否64位
                htArgs["CZXT64"] = sysInfo.Is64BitOperatingSystem ? "Y" : "N";
                // 操作系统版本
                htArgs["CZXTBB"] = sysInfo.OperatingSystem.VersionString;
                // 处理器数量
                htArgs["CPUSL"] = sysInfo.ProcessorCount;

                // .Net版本
                List<Hashtable> netFX = new List<Hashtable>();
                foreach (string item in sysInfo.DotNetFrameworkVersions)
                {
                    netFX.Add(new Hashtable
                    {
                        { "BB", item }
                    });
                }
                htArgs["DOTNETBB"] = netFX;

                // 系统盘容量
                Hashtable sysDisk = new Hashtable();
                string sysdrive = Path.GetPathRoot(sysInfo.SystemDirectory);
                // First throws when no drive's name equals the system root; the catch below then
                // turns that into a failed result.
                var drive = sysInfo.Drives.Where(d => d.Name.Equals(sysdrive, StringComparison.OrdinalIgnoreCase)).First();
                // Integer division truncates, so 500,107,862,016 bytes gives 465G.
                sysDisk["ZG"] = (drive.TotalSize / 1024 / 1024 / 1024) + "G";
                sysDisk["KY"] = (drive.AvailableFreeSpace / 1024 / 1024 / 1024) + "G";
                htArgs["XTPRL"] = sysDisk;

                // 内存容量
                Hashtable mem = new Hashtable();
                // Whole megabytes, truncated the same way; CPZY is the process working set.
                mem["ZG"] = (sysInfo.MemoryStatus.TotalPhys / 1024 / 1024) + "M";
                mem["KY"] = (sysInfo.MemoryStatus.AvailPhys / 1024 / 1024) + "M";
                mem["CPZY"] = (sysInfo.MemoryStatus.WorkingSet / 1024 / 1024) + "M";
                htArgs["NCRL"] = mem;

                // 网卡数量
                htArgs["WKSL"] = sysInfo.NetworkInterfaces.Length;

                // Sent to NetParamsMgr's UpgradeServer; only Success and Message of the reply are
                // used.
                var result2 = Utils.SendPacket<object>("UPDATE_03", htArgs, NetParamsMgr.NetParams.UpgradeServer);
                if (!result2.Success)
                {
                    result.Success = false;
                    result.Message = result2.Message;
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = ex.Message;
                // Message and stack trace go to the exception logger as well as into the result.
                LoggerFactory.Create("exception").LogError("{0}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// 格式化异常信息
        /// </summary>
        /// <param name="e"></param>
        /// <param name="sb"></param>
        public static void FormatException(Exception e, StringBuilder sb)
        {
            sb.Append("错误信息：");
            sb.AppendLine(e.Message);
            sb.Append("异常类型：");
            sb.AppendLine(e.GetType().ToString());
            sb.Append("堆栈跟踪：");
            sb.AppendLine(e.StackTrace);
            // A line of 100 dashes separates each exception from the next.
            sb.AppendLine(string.Empty.PadLeft(100, '-'));
            if (e.InnerException != null)
            {
                // Recursion appends the chain outermost first and stops at the first exception
                // with no inner one.
                FormatException(e.InnerException, sb);
            }
        }
    }
}
