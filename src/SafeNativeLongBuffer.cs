/*
 * Pinned long array exposed through typed start and end pointers; copies to and from native memory
 * use Marshal.Copy over element ranges.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace JalviRel
{
    public class SafeNativeLongBuffer : SafeNativeBuffer<long>
    {
        private unsafe long* nativePointer;
        public unsafe long* NativePointer { get { return nativePointer; } }

        private unsafe long* nativePointerEnd;
        public unsafe long* NativePointerEnd { get { return nativePointerEnd; } }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public unsafe SafeNativeLongBuffer(int length)
            : base(length)
        {
            nativePointer = (long*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + length;
        }

        /// <summary>
        /// The base class swaps in a new, zeroed array at a new address, so both pointers are taken
        /// again afterwards.
        /// </summary>
        public override unsafe void SetLength(int newLength)
        {
            base.SetLength(newLength);

            nativePointer = (long*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + newLength;
        }

        #region ISafeNativeBuffer 成员

        /// <summary>
        /// Counts are in longs, 8 bytes each; a range past the array's end makes Marshal.Copy
        /// throw.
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
