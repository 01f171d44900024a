/*
 * Holds Windows P/Invoke entry points in two nested classes. Kernel32 covers the tick count and
 * loading, resolving and freeing a library by hand. JalviRel_Core covers the native helper's Cdecl
 * functions, which run as a lifecycle. LibraryHelper_Create returns a handle, LibraryHelper_Load
 * and LibraryHelper_GetArchType take that handle, and LibraryHelper_Destory releases it. No
 * library is loaded until one of these members is first called.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace JalviRel.Runtime.InteropServices.Windows
{
    /// <summary>
    /// Groups P/Invoke declarations for Windows kernel32 and the service's own native library;
    /// nothing here loads a library until a member is first called.
    /// </summary>
    internal static class Interop
    {
        /// <summary>
        /// Win32 BOOLEAN, one byte
        /// </summary>
        internal enum BOOLEAN : byte
        {
            FALSE = 0,
            TRUE = 1,
        }

        /// <summary>
        /// 获取错误信息
        /// </summary>
        /// <param name="errCode">Win32 错误码</param>
        /// <returns>系统对该错误码的描述</returns>
        public static string GetSystemErrorInfo(int errCode)
        {
            // A Win32Exception built with an explicit code looks up the system text for that code;
            // the exception is never thrown, only its Message is read.
            return new Win32Exception(errCode).Message;
        }

        internal class Kernel32
        {
            [DllImport("kernel32.dll")]
            public static extern long GetTickCount64();

            /// <summary>
            /// SetLastError = true lets callers read the failure code through
            /// Marshal.GetLastWin32Error after a zero handle comes back.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
            public static extern IntPtr LoadLibraryExA([MarshalAs(UnmanagedType.LPStr)] string lpLibFileName, IntPtr hFile, uint dwFlags);

            [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
            public static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool FreeLibrary(IntPtr hLibModule);
        }

        internal class JalviRel_Core
        {
            [DllImport("JalviRel.Core.Native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LibraryHelper_Create();

            [DllImport("JalviRel.Core.Native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern void LibraryHelper_Destory(IntPtr ptr);

            /// <summary>
            /// U1 marshals the return as a single byte; the default Bool marshalling would read
            /// four. errorNo is passed by ref so the native side can set it, while the message is a
            /// raw pointer with a size.
            /// </summary>
            [DllImport("JalviRel.Core.Native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern bool LibraryHelper_Load(IntPtr ptr, IntPtr filePath, ref UInt32 errorNo, IntPtr errorMsg, Int32 errMsgSize);

            /// <summary>
            /// The PE machine type, e.g. 0x8664 for x64.
            /// </summary>
            [DllImport("JalviRel.Core.Native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 LibraryHelper_GetArchType(IntPtr ptr);
        }
    }
}
