/*
 * Checks EnvironmentHelper's library naming and its edits to PATH and LD_LIBRARY_PATH, restoring
 * both variables at the end. A copy of the native helper, renamed in a fresh directory, shows that
 * a directory added with AddToLibPath is searched when DllInvoker loads a bare file name.
 */
using System;
using System.IO;
using Xunit;

namespace JalviRel.Tests
{
    public class EnvironmentHelperTests
    {
        [Fact]
        public void NamesLibrariesAndAddsDirectoriesToTheSearchPathsOnce()
        {
            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "NativeLib"), EnvironmentHelper.GetGlobalLibPath());
            // The bitness goes after the name: "zip" becomes libzip64.so in a 64-bit process.
            Assert.Equal(Environment.Is64BitProcess ? "libzip64.so" : "libzip32.so", EnvironmentHelper.GetLibFullName("zip"));

            string path = Environment.GetEnvironmentVariable("PATH");
            string libPath = Environment.GetEnvironmentVariable("LD_LIBRARY_PATH");
            try
            {
                // Adding the same directory twice prepends it only once, joined with ':'. With
                // LD_LIBRARY_PATH unset, the result keeps a trailing ':'.
                EnvironmentHelper.AddToExePath("/opt/jalvirel-test");
                EnvironmentHelper.AddToExePath("/opt/jalvirel-test");
                Assert.Equal("/opt/jalvirel-test:" + path, Environment.GetEnvironmentVariable("PATH"));

                Environment.SetEnvironmentVariable("LD_LIBRARY_PATH", null);
                EnvironmentHelper.AddToLibPath("/opt/jalvirel-lib");
                EnvironmentHelper.AddToLibPath("/opt/jalvirel-lib");
                Assert.Equal("/opt/jalvirel-lib:", Environment.GetEnvironmentVariable("LD_LIBRARY_PATH"));

                string dir = Path.Combine(Path.GetTempPath(), "jalvirel-lib-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libJalviRel.Core.Native.so"), Path.Combine(dir, "libjalvirelpath.so"));
                EnvironmentHelper.AddToLibPath(dir);
                using (DllInvoker invoker = DllInvoker.GetDllInvoker("libjalvirelpath.so"))
                {
                    Assert.True(invoker.IsValid);
                }
                Directory.Delete(dir, true);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("LD_LIBRARY_PATH", libPath);
            }
        }
    }
}
