/*
 * Calls libc's abs through DllInvoker and checks the errors it raises for a library that can't be
 * loaded, an export that can't be found, and use after Dispose.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace JalviRel.Tests
{
    public class DllInvokerTests
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int abs(int value);

        [Fact]
        public void CallsALibcFunctionThroughADeclaredDelegate()
        {
            using (DllInvoker invoker = DllInvoker.GetDllInvoker("libc.so.6"))
            {
                Assert.True(invoker.IsValid);
                Assert.Equal(42, invoker.GetProc<abs>()(-42));
            }
        }

        [Fact]
        public void AMissingLibraryOrFunctionThrowsWithTheLoadersMessage()
        {
            var ex = Assert.Throws<BadImageFormatException>(() => DllInvoker.GetDllInvoker("libJalviRelMissing.so"));
            Assert.Contains("libJalviRelMissing.so", ex.Message);

            DllInvoker invoker = DllInvoker.GetDllInvoker("libc.so.6", 2);
            // A failed lookup throws EntryPointNotFoundException and leaves the export name in
            // LastErrorInfo. After Dispose, IsValid is false and GetProc throws
            // InvalidOperationException.
            Assert.Throws<EntryPointNotFoundException>(() => invoker.GetProc<abs>("jalvirel_missing"));
            Assert.Contains("jalvirel_missing", invoker.LastErrorInfo);
            invoker.Dispose();
            Assert.False(invoker.IsValid);
            Assert.Throws<InvalidOperationException>(() => invoker.GetProc<abs>());
        }
    }
}
