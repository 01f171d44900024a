/*
 * Reports whether the file at a given path is 64-bit by handing it to a native LibraryHelper
 * object and reading back an architecture code. Is64Bit picks the Windows or the Linux interop
 * binding from the running platform. Each helper creates the native object, loads the path with a
 * 512-byte error buffer, reads the code and destroys the object in a finally block. A failed load
 * becomes an IOException that carries the native message and error code.
 */
using JalviRel.Runtime.InteropServices.Linux;
using JalviRel.Runtime.InteropServices.Windows;
using System;
using System.IO;
using JalviRel.Runtime;

namespace JalviRel.IO
{
    public static class DllHelper
    {
        private static bool Is64BitWin(string filePath)
        {
            // Starts at zero so that the finally block destroys the native object only when Create
            // has returned one.
            IntPtr pLib = IntPtr.Zero;
            try
            {
                pLib = Runtime.InteropServices.Windows.Interop.JalviRel_Core.LibraryHelper_Create();

                UnmanagedString tmpFilePath = new UnmanagedString(filePath);
                UInt32 tmpParserErrorCode = 0;

                UnmanagedBuffer tmpErrInfo = new UnmanagedBuffer(512);

                // On failure the native side fills tmpErrInfo and tmpParserErrorCode, and these
                // feed the IOException below.
                if (Runtime.InteropServices.Windows.Interop.JalviRel_Core.LibraryHelper_Load(pLib, tmpFilePath.IntPtrValue, ref tmpParserErrorCode, tmpErrInfo.IntPtrValue, tmpErrInfo.TotalLength - 1))
                {
                    int tmpArchType = Runtime.InteropServices.Windows.Interop.JalviRel_Core.LibraryHelper_GetArchType(pLib);
                    switch (tmpArchType)
                    {
                        // Only the four listed codes count as 64-bit; any other code from a
                        // successful load returns false.
                        case 512:
                        case 644:
                        case 34404:    //AMD64 0x8664 AMD x86-64 processor family
                        case 43620:
                            return true;
                        default:
                            return false;
                    }
                }
                else
                {
                    // The native code becomes the exception's HResult; the unchecked UInt32-to-int
                    // cast wraps values above int.MaxValue to negative numbers.
                    throw new IOException(tmpErrInfo.ToString(), (int)tmpParserErrorCode);
                }
            }
            finally
            {
                if (pLib != IntPtr.Zero)
                { 
                    Runtime.InteropServices.Windows.Interop.JalviRel_Core.LibraryHelper_Destory(pLib);
                }
            }
        }
        private static bool Is64BitLinux(string filePath)
        {
            IntPtr pLib = IntPtr.Zero;
            try
            {
                pLib = Runtime.InteropServices.Linux.Interop.JalviRel_Core.LibraryHelper_Create();

                UnmanagedString tmpFilePath = new UnmanagedString(filePath);
                int tmpParserErrorCode = 0;

                UnmanagedBuffer tmpErrInfo = new UnmanagedBuffer(512);

                if (Runtime.InteropServices.Linux.Interop.JalviRel_Core.LibraryHelper_Load(pLib, tmpFilePath.IntPtrValue, ref tmpParserErrorCode, tmpErrInfo.IntPtrValue, tmpErrInfo.TotalLength - 1)) 
                {
                    int tmpArchType = Runtime.InteropServices.Linux.Interop.JalviRel_Core.LibraryHelper_GetArchType(pLib);
                    // Only the ELF class ELFCLASS64 is reported as 64-bit.
                    return tmpArchType == Runtime.InteropServices.Linux.Interop.ELFCLASS64;
                }
                else
                {
                    throw new IOException(tmpErrInfo.ToString(), tmpParserErrorCode);
                }
            }
            finally
            {
                if (pLib != IntPtr.Zero)
                {
                    Runtime.InteropServices.Linux.Interop.JalviRel_Core.LibraryHelper_Destory(pLib);
                }
            }
        }
        public static bool Is64Bit(string filePath)
        {
            // Every platform other than Win32NT, macOS included, goes to the Linux binding.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return Is64BitWin(filePath);
            }
            else
            {
                return Is64BitLinux(filePath);
            }
        }
    }
}
