/*
 * Works out the current local and UTC time from a reference wall-clock reading plus the
 * milliseconds a monotonic tick counter has advanced since that reading. Because of this, changes
 * to the system clock after the reference do not show until ResetTime takes a new one. The static
 * constructor picks the tick source for the platform and takes the first reference. Each instance
 * copies the static reference current at its construction and keeps it after later ResetTime
 * calls.
 */
using System;
using LinuxInterop = JalviRel.Runtime.InteropServices.Linux.Interop;
using WinInterop = JalviRel.Runtime.InteropServices.Windows.Interop;

namespace JalviRel
{
    /// <summary>
    /// 替代.NET提供的获取时间的函数，基于系统启动以来的毫秒数计算当前时间
    /// </summary>
    public class DateTimeExtend
    {
        /// <summary>
        /// 获取自系统启动以来所经过的毫秒数
        /// </summary>
        private static GetTickCountDelegate g_GetTickCountFunc;

        /// <summary>
        /// Reference point shared by Now, UtcNow and new instances. ResetTime replaces all three
        /// fields.
        /// </summary>
        private static DateTime g_InitTime;
        private static DateTime g_InitTimeUtc;
        private static long g_InitTick;

        private readonly DateTime initTime;
        private readonly DateTime initTimeUtc;
        private readonly long initTick;

        /// <summary>
        /// 当前系统时间
        /// </summary>
        public static DateTime Now
        {
            get
            {
                // For example, if the reference tick was 5000 and the counter now reads 6500, Now
                // is the reference local time plus 1.5 seconds.
                return g_InitTime.AddMilliseconds(g_GetTickCountFunc() - g_InitTick); 
            }
        }

        /// <summary>
        /// 当前UTC时间
        /// </summary>
        public static DateTime UtcNow
        {
            get
            {
                return g_InitTimeUtc.AddMilliseconds(g_GetTickCountFunc() - g_InitTick);
            }
        }

        /// <summary>
        /// 当前类创建时的系统时间
        /// </summary>
        public DateTime Current
        {
            get
            {
                // Uses the instance's own reference, so two instances created on either side of a
                // ResetTime can report different times.
                return initTime.AddMilliseconds(g_GetTickCountFunc() - initTick);
            }
        }

        /// <summary>
        /// 当前类创建时的UTC时间
        /// </summary>
        public DateTime CurrentUtc
        {
            get
            {
                return initTimeUtc.AddMilliseconds(g_GetTickCountFunc() - initTick);
            }
        }

        /// <summary>
        /// 初始化计时函数和标识时间
        /// </summary>
        static DateTimeExtend()
        {
            // 初始化函数指针
            // GetTickCount 自 Windows Vista 起被替换功能更强的 GetTickCount64
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // The delegate must be set before ResetTime runs at the end of this constructor,
                // because ResetTime reads the tick counter through it. Every non-Windows platform
                // uses clock_gettime with CLOCK_MONOTONIC, and the process bitness decides which
                // timespec layout is used.
                g_GetTickCountFunc = GetTickCount_Win;
            }
            else
            {
                if (Environment.Is64BitProcess)
                {
                    g_GetTickCountFunc = GetTickCount_Linux64;
                }
                else
                {
                    g_GetTickCountFunc = GetTickCount_Linux32;
                }
            }

            // 初始化类对象时间
            ResetTime();
        }

        public DateTimeExtend()
        {
            initTime = g_InitTime;
            initTimeUtc = g_InitTimeUtc;
            initTick = g_InitTick;
        }

        /// <summary>
        /// 事先获得标识时间的相关信息，以便实现中对时间的相加和相减操作
        /// 这里的标识时间考虑的是当前操作系统的时间，并非UTC，UTC没有对Kind等的设置
        /// </summary>
        public static void ResetTime()
        {
            // Reads local wall time, then UTC wall time, then the tick. Later results count from
            // this moment.
            g_InitTime = DateTime.Now;
            g_InitTimeUtc = DateTime.UtcNow;
            g_InitTick = g_GetTickCountFunc();
        }

        /// <summary>
        /// 获得系统启动以来的毫秒数
        /// </summary>
        private static long GetTickCount_Win()
        {
            return WinInterop.Kernel32.GetTickCount64();
        }

        private static long GetTickCount_Linux32()
        {
            var ts = new LinuxInterop.timespec32(0, 0); // 注意结构体32位和64位差异
            LinuxInterop.librt.clock_gettime32(LinuxInterop.librt.CLOCK_MONOTONIC, ts);
            // Seconds become milliseconds, and nanoseconds are truncated to whole milliseconds.
            // For example, 12 s and 345678901 ns give 12345.
            return (ts.tv_sec * 1000L) + (ts.tv_nsec / 1000000);
        }

        private static long GetTickCount_Linux64()
        {
            var ts = new LinuxInterop.timespec64(0, 0); 
            LinuxInterop.librt.clock_gettime64(LinuxInterop.librt.CLOCK_MONOTONIC, ts);
            return (ts.tv_sec * 1000) + (ts.tv_nsec / 1000000);
        }

        /// <summary>
        /// 返回指定格式的当前对象的时间字符串
        /// </summary>
        public override string ToString()
        {
            // Formats Current, the time based on this instance's reference, with the default
            // DateTime format.
            return Current.ToString();
        }
    }
}
