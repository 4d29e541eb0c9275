/*
 * Takes a one-time snapshot of the machine through the static GetSysInfo. The private constructor
 * and private setters mean every field is filled there, in order. The system directory comes first
 * because the disk serial is read from its root. Most readers go through Try, so a failing source
 * leaves an empty array, empty list or zero instead of throwing. The volume serial, the registry
 * scan and GlobalMemoryStatusEx run only on Windows; on other platforms memory totals come from
 * /proc/meminfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace CALRIDEX.PRIRORIO.Common.Sys
{
    /// <summary>
    /// 本机信息: operating system, processors, .NET versions, drives, memory and network
    /// interfaces, read from the machine. Whatever the platform does not give stays empty (0).
    /// </summary>
    public class SysInfo
    {
        /// <summary>
        /// Private, so instances exist only as results of GetSysInfo.
        /// </summary>
        private SysInfo()
        {
        }

        /// <summary>
        /// 系统盘
        /// </summary>
        public DiskInfo SystemDisk { get; private set; }

        /// <summary>
        /// 操作系统是否64位
        /// </summary>
        public bool Is64BitOperatingSystem { get; private set; }

        /// <summary>
        /// 操作系统
        /// </summary>
        public OperatingSystem OperatingSystem { get; private set; }

        /// <summary>
        /// 处理器数量
        /// </summary>
        public int ProcessorCount { get; private set; }

        /// <summary>
        /// 已安装的 .NET Framework 版本
        /// </summary>
        public IEnumerable<string> DotNetFrameworkVersions { get; private set; }

        /// <summary>
        /// 系统目录
        /// </summary>
        public string SystemDirectory { get; private set; }

        /// <summary>
        /// 驱动器
        /// </summary>
        public DriveInfo[] Drives { get; private set; }

        /// <summary>
        /// 内存
        /// </summary>
        public MemoryStatus MemoryStatus { get; private set; }

        /// <summary>
        /// 网卡
        /// </summary>
        public NetworkInterface[] NetworkInterfaces { get; private set; }

        /// <summary>
        /// 读取本机信息
        /// </summary>
        public static SysInfo GetSysInfo()
        {
            SysInfo info = new SysInfo();
            info.Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
            info.OperatingSystem = Environment.OSVersion;
            info.ProcessorCount = Environment.ProcessorCount;
            info.SystemDirectory = GetSystemDirectory();
            // Needs SystemDirectory already set, since the serial is read from that path's root.
            info.SystemDisk = new DiskInfo { SerialNumber = GetSystemDiskSerial(info.SystemDirectory) };
            info.DotNetFrameworkVersions = GetDotNetFrameworkVersions();
            // Only ready drives are kept; IsReady is itself wrapped, so a drive that throws when
            // asked is dropped rather than failing the whole list.
            info.Drives = Try(() => DriveInfo.GetDrives().Where(d => Try(() => d.IsReady, false)).ToArray(), new DriveInfo[0]);
            info.MemoryStatus = GetMemoryStatus();
            // If the adapters cannot be enumerated, the result is an empty array, never null.
            info.NetworkInterfaces = Try(() => NetworkInterface.GetAllNetworkInterfaces(), new NetworkInterface[0]);
            return info;
        }

        private static bool IsWindows
        {
            // Win32NT covers the NT-family Windows versions; Unix and MacOSX report other
            // PlatformID values and take the non-Windows paths.
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Swallows any exception from read and returns fallback. The fallback is built by the
        /// caller before the call, even when read succeeds.
        /// </summary>
        private static T Try<T>(Func<T> read, T fallback)
        {
            try
            {
                return read();
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        /// <summary>
        /// The Windows system directory; elsewhere the directory of the running runtime's libraries.
        /// </summary>
        private static string GetSystemDirectory()
        {
            string dir = Environment.SystemDirectory;
            // When the runtime reports no system directory, the folder of the core library's
            // assembly is used instead.
            if (string.IsNullOrEmpty(dir))
            {
                dir = Try(() => Path.GetDirectoryName(typeof(object).Assembly.Location), string.Empty);
            }
            // Callers always get a string: a null directory becomes empty.
            return dir ?? string.Empty;
        }

        /// <summary>
        /// Serial number of the volume holding the system (Windows only; elsewhere empty, and the
        /// callers that need a machine id use a network adapter's address instead).
        /// </summary>
        private static string GetSystemDiskSerial(string systemDirectory)
        {
            uint serial, maxLength, flags;
            // IsWindows is checked first, so the kernel32 import is never called elsewhere. Null
            // buffers with size 0 ask only for the serial; for "C:\Windows\system32" the root
            // passed is "C:\".
            if (IsWindows && GetVolumeInformation(Path.GetPathRoot(systemDirectory), null, 0, out serial, out maxLength, out flags, null, 0))
            {
                // X8 gives eight upper-case hex digits, zero-padded: a serial of 0x1A2B3C becomes
                // "001A2B3C".
                return serial.ToString("X8");
            }
            return string.Empty;
        }

        /// <summary>
        /// The versions under the registry key of .NET Framework setup (Windows only).
        /// </summary>
        private static IEnumerable<string> GetDotNetFrameworkVersions()
        {
            // The whole scan sits in one Try, so any registry error discards the versions already
            // gathered and yields an empty list.
            return Try(() =>
            {
                List<string> versions = new List<string>();
                if (!IsWindows)
                {
                    return versions;
                }
                using (RegistryKey ndp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
                {
                    if (ndp == null)
                    {
                        return versions;
                    }
                    // Only subkeys whose names start with "v" are read; other names under NDP are
                    // skipped.
                    foreach (string name in ndp.GetSubKeyNames().Where(n => n.StartsWith("v")))
                    {
                        using (RegistryKey key = ndp.OpenSubKey(name))
                        {
                            // A key without its own Version value falls back to the Version of its
                            // Full subkey; keys with neither add nothing.
                            string version = key.GetValue("Version") as string;
                            if (version == null)
                            {
                                using (RegistryKey full = key.OpenSubKey("Full"))
                                {
                                    version = full == null ? null : full.GetValue("Version") as string;
                                }
                            }
                            if (version != null)
                            {
                                versions.Add(version);
                            }
                        }
                    }
                }
                return versions;
            }, new List<string>());
        }

        private static MemoryStatus GetMemoryStatus()
        {
            MemoryStatus status = new MemoryStatus();
            // The process working set is read on every platform, independent of the
            // physical-memory branch below.
            status.WorkingSet = Try(() => Process.GetCurrentProcess().WorkingSet64, 0L);
            if (IsWindows)
            {
                MEMORYSTATUSEX mem = new MEMORYSTATUSEX();
                // The native call requires dwLength to hold the structure size before it is made.
                mem.dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
                // If the call returns false or throws, TotalPhys and AvailPhys stay 0.
                if (Try(() => GlobalMemoryStatusEx(ref mem), false))
                {
                    status.TotalPhys = (long)mem.ullTotalPhys;
                    status.AvailPhys = (long)mem.ullAvailPhys;
                }
                // Windows returns here and never reads /proc/meminfo.
                return status;
            }
            // /proc/meminfo gives kB: "MemTotal:  16318412 kB".
            Dictionary<string, long> meminfo = Try(() => File.ReadAllLines("/proc/meminfo")
                .Select(l => l.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length >= 2)
                .GroupBy(f => f[0])
                .ToDictionary(g => g.Key, g => long.Parse(g.First()[1]) * 1024), new Dictionary<string, long>());
            long value;
            // Splitting on ':' and ' ' with empties removed turns "MemTotal:  16318412 kB" into
            // MemTotal, 16318412, kB, stored as 16318412 × 1024 = 16710053888 bytes. A repeated
            // name keeps its first line. A second field that is not a number makes the whole parse
            // fall back to an empty dictionary, leaving both totals 0.
            if (meminfo.TryGetValue("MemTotal", out value))
            {
                status.TotalPhys = value;
            }
            // MemAvailable is preferred; MemFree is used only when MemAvailable is absent.
            if (meminfo.TryGetValue("MemAvailable", out value) || meminfo.TryGetValue("MemFree", out value))
            {
                status.AvailPhys = value;
            }
            return status;
        }

        /// <summary>
        /// CharSet.Unicode binds the wide-character form of the function, matching the .NET string
        /// passed as the root path.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, StringBuilder fileSystemNameBuffer, int nFileSystemNameSize);

        /// <summary>
        /// The native BOOL is four bytes; MarshalAs(Bool) converts it to a .NET bool.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

        /// <summary>
        /// Sequential layout keeps the fields in the native structure's order, so the members below
        /// must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }
    }

    /// <summary>
    /// 磁盘信息
    /// </summary>
    public class DiskInfo
    {
        /// <summary>
        /// 序列号 (empty when unknown)
        /// </summary>
        public string SerialNumber { get; internal set; }
    }

    /// <summary>
    /// 内存状态 (bytes)
    /// </summary>
    public class MemoryStatus
    {
        /// <summary>
        /// 物理内存总量
        /// </summary>
        public long TotalPhys { get; internal set; }

        /// <summary>
        /// 可用物理内存
        /// </summary>
        public long AvailPhys { get; internal set; }

        /// <summary>
        /// 本进程占用
        /// </summary>
        public long WorkingSet { get; internal set; }
    }
}
