/*
 * Loads a native shared library at run time and hands out delegates for its exported functions.
 * GetDllInvoker picks the Windows or Unix subclass from the OS platform, and the subclass
 * constructor loads the library into Handle. GetProc resolves a symbol through the subclass's
 * GetInternalProc, wraps it in a delegate of the requested type and caches it by name. Dispose
 * releases the library and clears the cache. Delegates obtained earlier point into the released
 * library and should not be called after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using LinuxInterop = JalviRel.Runtime.InteropServices.Linux.Interop;
using WinInterop = JalviRel.Runtime.InteropServices.Windows.Interop;

namespace JalviRel
{

    /// <summary>
    /// 动态加载DLL模块
    /// </summary>
    public abstract class DllInvoker : IDisposable
    {
        private bool disposed;
        /// <summary>
        /// Delegate cache keyed by function name. All GetProc overloads share it, and it is guarded
        /// by locking this instance.
        /// </summary>
        private readonly Dictionary<string, Delegate> funcDict;

        public string LibPath
        {
            get;
            private set;
        }

        public IntPtr Handle
        {
            get;
            protected set;
        }

        public bool IsValid
        {
            get
            {
                return Handle != IntPtr.Zero;
            }
        }

        /// <summary>
        /// 记录最后一次加载dll或函数失败的错误信息
        /// </summary>
        public string LastErrorInfo
        {
            get;
            protected set;
        }

        protected DllInvoker(string libPath)
        {
            LibPath = libPath;
            Handle = IntPtr.Zero;
            LastErrorInfo = string.Empty;
            funcDict = new Dictionary<string, Delegate>();
        }

        /// <summary>
        /// Runs Dispose(false) when the object is collected without a call to Dispose. The subclass
        /// overrides release the handle whatever the disposing flag is.
        /// </summary>
        ~DllInvoker()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return here. Subclasses also set Handle to Zero after releasing it, so
            // each library is released only once.
            if (disposed)
                return;

            funcDict.Clear();

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 获取动态库加载和函数查找的类
        /// </summary>
        /// <param name="libPath">动态库路径或文件名</param>
        public static DllInvoker GetDllInvoker(string libPath)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return new DllInvokerWin(libPath);
            }
            else if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return new DllInvokerLinux(libPath);
            }
            // Any platform other than Win32NT and Unix throws.
            throw new PlatformNotSupportedException(Environment.OSVersion.Platform.ToString());
        }

        /// <summary>
        /// 获取动态库加载和函数查找的类
        /// </summary>
        /// <param name="libPath">动态库路径或文件名</param>
        /// <param name="flags">加载动态库的标志</param>
        public static DllInvoker GetDllInvoker(string libPath, int flags)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // flags goes to LoadLibraryEx on Windows and to dlopen on Unix, so its meaning
                // depends on the platform.
                return new DllInvokerWin(libPath, (uint)flags);
            }
            else if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return new DllInvokerLinux(libPath, flags);
            }
            throw new PlatformNotSupportedException(Environment.OSVersion.Platform.ToString());
        }

        /// <summary>
        /// Returns null when GetInternalProc gives a zero address without throwing. On Windows a
        /// missing name always throws EntryPointNotFoundException instead. On Unix it throws only
        /// when dlerror reports a message.
        /// </summary>
        public Delegate GetProc(string funcName, Type funcType)
        {
            if (!IsValid)
            {
                throw new InvalidOperationException("动态库未加载成功！");
            }

            // A cached delegate is returned without checking funcType, so one name must always be
            // asked for with the same delegate type. The lookup takes the same lock as the add.
            lock(this)
            {
                if (funcDict.ContainsKey(funcName))
                {
                    return funcDict[funcName];
                }
            }

            // The symbol lookup runs outside the lock, so two threads can resolve the same name at
            // the same time. The second ContainsKey check keeps the first delegate in the cache,
            // while each caller gets the delegate it created itself.
            IntPtr fp = GetInternalProc(funcName);
            if(fp == IntPtr.Zero)
            {
                return null;
            }
            Delegate func = Marshal.GetDelegateForFunctionPointer(fp, funcType);
            lock(this)
            {
                if(!funcDict.ContainsKey(funcName))
                {
                    funcDict.Add(funcName, func);
                }              
            }
            return func;
        }

        public T GetProc<T>() where T : class
        {
            // The delegate type's own name is used as the exported symbol name, so a delegate type
            // named Foo looks up the symbol Foo.
            Type type = typeof(T);
            return GetProc(type.Name, type) as T;
        }

        public T GetProc<T>(string funcName) where T : class
        {
            return GetProc(funcName, typeof(T)) as T;
        }

        /// <summary>
        /// 在子类中查找动态库函数指针
        /// </summary>
        /// <param name="funcName">函数名</param>
        protected abstract IntPtr GetInternalProc(string funcName);
    }

    [Runtime.InteropServices.Linux.SharedModule(20210126)]
    internal class DllInvokerLinux : DllInvoker
    {
        /// <summary>
        /// RTLD_LAZY makes dlopen resolve the library's own undefined function references only when
        /// they are first used.
        /// </summary>
        internal DllInvokerLinux(string libPath) : this(libPath, LinuxInterop.libdl.RTLD_LAZY)
        {
        }

        [System.Security.SecurityCritical]
        internal DllInvokerLinux(string libPath, int flags) : base(libPath)
        {
            // The loader reads LD_LIBRARY_PATH only at process start, so a bare file name is first
            // looked for in the directories the variable holds now (EnvironmentHelper.AddToLibPath).
            if (libPath.IndexOf('/') < 0)
            {
                foreach (string dir in (Environment.GetEnvironmentVariable("LD_LIBRARY_PATH") ?? string.Empty).Split(':'))
                {
                    // Stops at the first directory where dlopen succeeds. Empty entries, such as
                    // those from a doubled or trailing colon, are skipped.
                    if (dir.Length > 0 && Handle == IntPtr.Zero)
                        Handle = LinuxInterop.libdl.dlopen(System.IO.Path.Combine(dir, libPath), flags);
                }
            }
            // Falls back to the name as given and lets dlopen apply its own search rules.
            if (Handle == IntPtr.Zero)
                Handle = LinuxInterop.libdl.dlopen(libPath, flags);
            // If dlopen fails but dlerror has no message, nothing is thrown and the object stays
            // with IsValid false. GetProc then throws InvalidOperationException.
            if (Handle == IntPtr.Zero)
            {
                IntPtr error = LinuxInterop.libdl.dlerror();
                if (error != IntPtr.Zero)
                {
                    LastErrorInfo = Marshal.PtrToStringAnsi(error);
                    throw new BadImageFormatException("加载动态库" + libPath + "失败：" + LastErrorInfo);
                }
            }
        }

        [System.Security.SecurityCritical]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // dlclose is called only for a loaded handle, and Handle is cleared right after,
                // so a second Dispose does not close the library again.
                if (Handle != IntPtr.Zero)
                {
                    LinuxInterop.libdl.dlclose(Handle);
                    Handle = IntPtr.Zero;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [System.Security.SecurityCritical]
        protected override IntPtr GetInternalProc(string funcName)
        {
            // A zero symbol address with no dlerror message returns Zero, which GetProc turns into
            // a null result.
            IntPtr fp = LinuxInterop.libdl.dlsym(Handle, funcName);
            if (fp == IntPtr.Zero)
            {
                IntPtr error = LinuxInterop.libdl.dlerror();
                if (error != IntPtr.Zero)
                {
                    LastErrorInfo = Marshal.PtrToStringAnsi(error);
                    throw new EntryPointNotFoundException("获取动态库" + LibPath + "函数" + funcName + "失败：" + LastErrorInfo);
                }
            }

            return fp;
        }
    }


    [Runtime.InteropServices.Windows.SharedModule(20210126)]
    internal class DllInvokerWin : DllInvoker
    {
        /// <summary>
        /// The last Win32 error, captured right after each native call so that later calls cannot
        /// overwrite it.
        /// </summary>
        private int errorCode;

        public bool IsDataFile
        {
            get
            {
                if (!IsValid)
                {
                    return false;
                }

                // The two lowest bits of the handle mark a library that LoadLibraryEx mapped as a
                // data file (bit 0) or as an image mapping (bit 1) instead of loading it for
                // execution.
                return ((Handle.ToInt64() & 0x1) != 0);
            }
        }

        public bool IsImageMapping
        {
            get
            {
                if (!IsValid)
                {
                    return false;
                }

                return ((Handle.ToInt64() & 0x2) != 0);
            }
        }

        /// <summary>
        /// Flags 0 asks for an ordinary load.
        /// </summary>
        internal DllInvokerWin(string libPath) : this(libPath, 0)
        {
        }

        [System.Security.SecurityCritical]
        internal DllInvokerWin(string libPath, uint flags) : base(libPath)
        {
            var h = WinInterop.Kernel32.LoadLibraryExA(libPath, IntPtr.Zero, flags);
            errorCode = Marshal.GetLastWin32Error();
            Handle = h;
            // A zero handle throws BadImageFormatException with the system message for errorCode.
            if (Handle == IntPtr.Zero)
            {
                LastErrorInfo = WinInterop.GetSystemErrorInfo(errorCode);
                throw new BadImageFormatException("加载动态库" + libPath + "失败：" + LastErrorInfo);
            }
        }

        [System.Security.SecurityCritical]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (Handle != IntPtr.Zero)
                {
                    WinInterop.Kernel32.FreeLibrary(Handle);
                    Handle = IntPtr.Zero;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [System.Security.SecurityCritical]
        protected override IntPtr GetInternalProc(string funcName)
        {
            // A missing export always throws here, so this override never returns Zero.
            IntPtr fp = WinInterop.Kernel32.GetProcAddress(Handle, funcName);
            errorCode = Marshal.GetLastWin32Error();
            if (fp == IntPtr.Zero)
            {
                LastErrorInfo = WinInterop.GetSystemErrorInfo(errorCode);
                throw new EntryPointNotFoundException("获取动态库" + LibPath + "函数" + funcName + "失败：" + LastErrorInfo);
            }
            return fp;
        }


    }
}
