/*
 * Builds native library file names and paths, and prepends directories to the process's
 * search-path variables, adding each directory only once. The two Add methods share one lock, so
 * their read, check and write of the environment do not interleave between threads calling them.
 * The changes apply to this process's environment only.
 */
using System;
using System.IO;

namespace JalviRel
{
    /// <summary>
    /// 对跨平台编程中获取当前系统的一些路径、名称等的方法的简化
    /// </summary>
    public static class EnvironmentHelper
    {
        public static string GetGlobalLibPath()
        {
            // Relative to the current working directory, which can change while the process runs,
            // not to the executable's folder.
            return Path.Combine(Environment.CurrentDirectory, "NativeLib");
        }

        public static string GetLibFullName(string libShortName)
        {
            // The suffix follows the process bitness, not the OS: "foo" becomes foo64.dll in a
            // 64-bit process on Windows and libfoo32.so in a 32-bit process on Unix.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return libShortName + (Environment.Is64BitProcess ? "64" : "32") + ".dll";
            }
            else if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return "lib" + libShortName + (Environment.Is64BitProcess ? "64" : "32") + ".so";
            }
            else
            {
                // Any other PlatformID value is rejected rather than guessed.
                throw new PlatformNotSupportedException(Environment.OSVersion.Platform.ToString());
            }
        }

        /// <summary>
        /// 向可执行文件的环境变量添加路径(安全的添加路径)
        /// </summary>
        /// <param name="dir"></param>
        public static void AddToExePath(string dir)
        {
            lock (lockObj)
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // The separator is part of the prepended text, so the new directory always
                    // goes first: directory A with PATH B gives "A;B".
                    string path = dir + ";";
                    var pathVar = Environment.GetEnvironmentVariable("PATH");
                    // An unset PATH is treated as empty, which leaves just "A;".
                    if (pathVar == null) pathVar = string.Empty;
                    // Matching includes the separators on both sides, so a dir already present
                    // only as the last entry without a separator is added again.
                    if ((";" + pathVar).IndexOf(";" + path) < 0)
                    {
                        Environment.SetEnvironmentVariable("PATH", path + pathVar);
                    }
                }
                else if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    string path = dir + ":";
                    var pathVar = Environment.GetEnvironmentVariable("PATH");
                    if (pathVar == null) pathVar = string.Empty;
                    // Same check as the Windows branch, with ':' as the separator.
                    if ((":" + pathVar).IndexOf(":" + path) < 0)
                    {
                        Environment.SetEnvironmentVariable("PATH", path + pathVar);
                    }
                }
                else
                {
                    throw new PlatformNotSupportedException(Environment.OSVersion.Platform.ToString());
                }
            }
        }

        /// <summary>
        /// 向动态库路径添加路径(安全的添加路径)
        /// </summary>
        /// <param name="dir"></param>
        public static void AddToLibPath(string dir)
        {
            lock (lockObj)
            {
                // On Windows this branch edits PATH in the same way as AddToExePath.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    string path = dir + ";";
                    var pathVar = Environment.GetEnvironmentVariable("PATH");
                    if (pathVar == null) pathVar = string.Empty;
                    if ((";" + pathVar).IndexOf(";" + path) < 0)
                    {
                        Environment.SetEnvironmentVariable("PATH", path + pathVar);
                    }
                }
                else if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    string path = dir + ":";
                    // On Unix this edits LD_LIBRARY_PATH instead of PATH.
                    var pathVar = Environment.GetEnvironmentVariable("LD_LIBRARY_PATH");
                    if (pathVar == null) pathVar = string.Empty;
                    if ((":" + pathVar).IndexOf(":" + path) < 0)
                    {
                        Environment.SetEnvironmentVariable("LD_LIBRARY_PATH", path + pathVar);
                    }
                }
                else
                {
                    throw new PlatformNotSupportedException(Environment.OSVersion.Platform.ToString());
                }
            }
        }
        /// <summary>
        /// Static, so this one lock covers both Add methods for all callers.
        /// </summary>
        private static object lockObj = new object();
    }
}
