/*
 * Pinned IntPtr array, such as a native table of pointers, exposed through typed start and end
 * pointers; copies use Marshal.Copy over element ranges.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace JalviRel
{
    /// <summary>
    /// 包装的本机Pointer[]缓冲区，Pointer[]数组是IntPtr[]数组
    /// </summary>
    public class SafeNativePointerBuffer : SafeNativeBuffer<IntPtr>
    {
        /// <summary>
        /// Each element is 4 or 8 bytes depending on process bitness, so pointer arithmetic on this
        /// field steps by that size.
        /// </summary>
        private unsafe IntPtr* nativePointer;
        public unsafe IntPtr* NativePointer { get { return nativePointer; } }

        private unsafe IntPtr* nativePointerEnd;
        public unsafe IntPtr* NativePointerEnd { get { return nativePointerEnd; } }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public unsafe SafeNativePointerBuffer(int length)
            : base(length)
        {
            nativePointer = (IntPtr*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + length;
        }

        /// <summary>
        /// Both pointers are re-read from the new pinned address, because the base class replaces
        /// the array without keeping its contents.
        /// </summary>
        public override unsafe void SetLength(int newLength)
        {
            base.SetLength(newLength);

            nativePointer = (IntPtr*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + newLength;
        }

        #region ISafeNativeBuffer 成员

        /// <summary>
        /// count is in pointers, so the number of bytes copied depends on process bitness; a range
        /// past the array's end makes Marshal.Copy throw.
        /// </summary>
        public override void CopyFrom(IntPtr nativeSrcPtr, int startIndex, int count)
        {
            Marshal.Copy(nativeSrcPtr, base.buffer, startIndex, count);
        }

        public override void CopyTo(IntPtr nativeDestPtr, int startIndex, int count)
        {
            Marshal.Copy(base.buffer, startIndex, nativeDestPtr, count);
        }

        #endregion ISafeNativeBuffer 成员
    }
}
