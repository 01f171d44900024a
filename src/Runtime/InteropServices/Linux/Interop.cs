/*
 * Declares P/Invoke bindings for Linux: the C library, the dynamic loader, the real-time clocks
 * and a native helper library belonging to this program, along with the constants and time
 * structures those calls take. GetSystemErrorInfo is the only wrapped call; the rest are raw
 * externs whose arguments, buffers and handles the caller manages. Libraries keeps the library
 * file names as constants.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace JalviRel.Runtime.InteropServices.Linux
{
    internal static class Interop
    {
        /// <summary>
        /// Values of the class byte in an ELF header: none, 32-bit objects and 64-bit objects.
        /// </summary>
        public const int ELFCLASSNONE = 0;
        public const int ELFCLASS32 = 1;
        public const int ELFCLASS64 = 2;

        /// <summary>
        /// 获取错误信息
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>
        public static string GetSystemErrorInfo(int errCode)
        {

            // strerror returns text owned by the C library that must not be freed; PtrToStringAnsi
            // copies it into a managed string, so the result does not depend on that buffer
            // afterwards.
            var ptr = libc.strerror(errCode);
            return Marshal.PtrToStringAnsi(ptr);
        }
        internal class libc
        {
            [DllImport("__Internal", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public extern static int system([MarshalAs(UnmanagedType.LPStr)] string filename);

            [DllImport("libc.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr strerror(int errnum);
        }

        /// <summary>
        /// Sequential-layout classes are passed by reference, and the [In, Out] marshaling on
        /// clock_gettime copies the filled seconds and nanoseconds back; the 32-bit form matches a
        /// 4-byte time_t and the 64-bit form an 8-byte one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class timespec32
        {
            /// <summary>
            /// 秒
            /// </summary>
            public int tv_sec;

            /// <summary>
            /// 纳秒
            /// </summary>
            public int tv_nsec;

            public timespec32(int sec, int nsec)
            {
                tv_sec = sec;
                tv_nsec = nsec;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public class timespec64
        {
            /// <summary>
            /// 秒
            /// </summary>
            public long tv_sec;

            /// <summary>
            /// 纳秒
            /// </summary>
            public long tv_nsec;

            public timespec64(long sec, long nsec)
            {
                tv_sec = sec;
                tv_nsec = nsec;
            }
        }
        /// <summary>
        /// C# structs are sequential by default, so these follow the timeval layout with the same
        /// field sizes as the timespec classes, holding microseconds instead of nanoseconds.
        /// </summary>
        public struct timeval32
        {
            /// <summary>
            /// 秒
            /// </summary>
            public int tv_sec;

            /// <summary>
            /// 微秒
            /// </summary>
            public int tv_usec;

            public timeval32(int sec, int usec)
            {
                tv_sec = sec;
                tv_usec = usec;
            }
        }

        public struct timeval64
        {
            /// <summary>
            /// 秒
            /// </summary>
            public long tv_sec;

            /// <summary>
            /// 微秒
            /// </summary>
            public long tv_usec;

            public timeval64(long sec, long usec)
            {
                tv_sec = sec;
                tv_usec = usec;
            }
        }

        /// <summary>
        /// The dlopen flags combine with bitwise OR: RTLD_NOW | RTLD_GLOBAL gives 0x102, and
        /// because RTLD_LOCAL is 0 it is what results whenever RTLD_GLOBAL is left out.
        /// </summary>
        internal class libdl
        {
            /// <summary>
            /// 延迟绑定：未定义的符号在引用它的代码执行时才解析
            /// </summary>
            public const int RTLD_LAZY = 0x01;

            /// <summary>
            /// 在 dlopen 返回前解析所有未定义的符号，无法解析时 dlopen 失败
            /// </summary>
            public const int RTLD_NOW = 0x02;

            /// <summary>
            /// 不加载库，仅检查库是否已经加载
            /// </summary>
            public const int RTLD_NOLOAD = 0x04;

            /// <summary>
            /// 使库内调用的函数优先使用本库的符号，而非同名的已加载库的符号
            /// </summary>
            public const int RTLD_DEEPBIND = 0x08;

            /// <summary>
            /// 库中定义的符号能够被之后加载的库引用
            /// </summary>
            public const int RTLD_GLOBAL = 0x100;

            /// <summary>
            /// 使用 RTLD_LOCAL 时，令牌指向的库中的符号只能被它本身以及它的依赖关系中的库所引用 
            /// </summary>
            public const int RTLD_LOCAL = 0;
            [DllImport("libdl.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int dlclose(IntPtr handle);

            /// <summary>
            /// Returns the most recent loader error as a C string pointer, or null when none has
            /// occurred since the last call.
            /// </summary>
            [DllImport("libdl.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr dlerror();

            /// <summary>
            /// Returns a handle for dlsym and dlclose, or null on failure, after which dlerror
            /// describes the problem.
            /// </summary>
            [DllImport("libdl.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr dlopen([MarshalAs(UnmanagedType.LPStr)] string filename, int flag);

            [DllImport("libdl.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr dlsym(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string symbol);
        }

        internal class librt
        {
            /// <summary>
            /// Clock identifiers as Linux numbers them for clock_gettime.
            /// </summary>
            public const int CLOCK_REALTIME = 0;
            public const int CLOCK_MONOTONIC = 1;
            public const int CLOCK_PROCESS_CPUTIME_ID = 2;
            public const int CLOCK_THREAD_CPUTIME_ID = 3;
            public const int CLOCK_MONOTONIC_RAW = 4;
            public const int CLOCK_REALTIME_COARSE = 5;
            public const int CLOCK_MONOTONIC_COARSE = 6;


            /// <summary>
            /// Both externs bind the same clock_gettime symbol, and the caller picks the one whose
            /// timespec fields match the platform's time_t width; the call returns 0 on success and
            /// -1 on failure.
            /// </summary>
            [DllImport("librt.so", EntryPoint = "clock_gettime", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int clock_gettime32(int __clock_id, [In, Out] timespec32 __tp);



            [DllImport("librt.so", EntryPoint = "clock_gettime", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int clock_gettime64(int __clock_id, [In, Out] timespec64 __tp);
        }

        internal class JalviRel_Core
        {
            /// <summary>
            /// LibraryHelper_Create returns the handle that every other helper call takes, and
            /// LibraryHelper_Destory releases it.
            /// </summary>
            [DllImport("libJalviRel.Core.Native.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LibraryHelper_Create();

            [DllImport("libJalviRel.Core.Native.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern void LibraryHelper_Destory(IntPtr ptr);

            /// <summary>
            /// The bool comes back as a single byte. filePath and errorMsg are raw pointers that
            /// the caller allocates and frees, with the message buffer sized by errMsgSize, and
            /// errorNo is passed by reference so the native side can set it.
            /// </summary>
            [DllImport("libJalviRel.Core.Native.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern bool LibraryHelper_Load(IntPtr ptr, IntPtr filePath, ref Int32 errorNo, IntPtr errorMsg, Int32 errMsgSize);

            [DllImport("libJalviRel.Core.Native.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 LibraryHelper_GetArchType(IntPtr ptr);

        }

        /// <summary>
        /// 库的名称
        /// </summary>
        public static class Libraries
        {

            /// <summary>
            /// libc.so
            /// </summary>
            public const string libc = "libc.so";

            /// <summary>
            /// libdl.so
            /// </summary>
            public const string libdl = "libdl.so";

            /// <summary>
            /// librt.so  Library of Real-time
            /// </summary>
            public const string librt = "librt.so";

            /// <summary>
            /// libJalviRel.Core.Native.so
            /// </summary>
            public const string JalviRel_Core_Native = "libJalviRel.Core.Native.so"; 
        }
    }
}
