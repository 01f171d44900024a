/*
 * Defines two subclasses of the zero-is-invalid handle bases and checks that only zero counts as
 * invalid. It also checks that repeated Dispose calls release a valid handle once.
 * NativeMemoryHandle frees real unmanaged memory, while CountedHandle only counts releases, so -1
 * can serve as a value.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace JalviRel.Tests
{
    public class HandleTests
    {
        private class NativeMemoryHandle : SafeHandleZeroIsInvalid
        {
            public NativeMemoryHandle(IntPtr memory) : base(memory, true)
            {
            }

            public bool Released { get; private set; }

            protected override bool ReleaseHandle()
            {
                Marshal.FreeHGlobal(handle);
                Released = true;
                return true;
            }
        }

        private class CountedHandle : CriticalHandleZeroIsInvalid
        {
            public CountedHandle(IntPtr value) : base(value)
            {
            }

            public int Releases { get; private set; }

            protected override bool ReleaseHandle()
            {
                Releases++;
                return true;
            }
        }

        [Fact]
        public void ZeroIsInvalidAndAValidHandleIsReleasedOnce()
        {
            var memory = new NativeMemoryHandle(Marshal.AllocHGlobal(8));
            Assert.False(memory.IsInvalid);
            memory.Dispose();
            memory.Dispose();
            Assert.True(memory.Released);
            Assert.True(new NativeMemoryHandle(IntPtr.Zero).IsInvalid);

            // Here -1 is accepted as valid, since only zero is invalid for these bases.
            var counted = new CountedHandle(new IntPtr(-1));
            Assert.False(counted.IsInvalid);
            Assert.Equal(new IntPtr(-1), counted.DangerousGetHandle());
            counted.Dispose();
            counted.Dispose();
            // The second Dispose must not call ReleaseHandle again.
            Assert.Equal(1, counted.Releases);
            Assert.True(new CountedHandle(IntPtr.Zero).IsInvalid);
        }
    }
}
