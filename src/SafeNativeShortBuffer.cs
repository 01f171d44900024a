/*
 * Pinned short array exposed through typed start and end pointers; element copies to and from
 * native memory go through Marshal.Copy.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace JalviRel
{
    /// <summary>
    /// 包装的本机Short[]缓冲区
    /// </summary>
    public class SafeNativeShortBuffer : SafeNativeBuffer<short>
    {
        private unsafe short* nativePointer;
        public unsafe short* NativePointer { get { return nativePointer; } }

        private unsafe short* nativePointerEnd;
        public unsafe short* NativePointerEnd { get { return nativePointerEnd; } }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public unsafe SafeNativeShortBuffer(int length)
            : base(length)
        {
            nativePointer = (short*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + length;
        }

        /// <summary>
        /// The base class frees the old handle and pins a new, zeroed array, so both pointers must
        /// be taken from the new address.
        /// </summary>
        public override unsafe void SetLength(int newLength)
        {
            base.SetLength(newLength);

            nativePointer = (short*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + newLength;
        }

        #region ISafeNativeBuffer 成员

        /// <summary>
        /// Counts are in shorts, 2 bytes each; startIndex + count must not exceed Length, or
        /// Marshal.Copy throws.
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
