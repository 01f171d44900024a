/*
 * Pinned int array exposed through typed start and end pointers; copies to and from native memory
 * use Marshal.Copy over element ranges.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace JalviRel
{
    public class SafeNativeIntBuffer : SafeNativeBuffer<int>
    {
        private unsafe int* nativePointer;
        public unsafe int* NativePointer { get { return nativePointer; } }

        private unsafe int* nativePointerEnd;
        public unsafe int* NativePointerEnd { get { return nativePointerEnd; } }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public unsafe SafeNativeIntBuffer(int length)
            : base(length)
        {
            nativePointer = (int*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + length;
        }

        /// <summary>
        /// Both pointers must be recomputed here, since the base class allocates and pins a new,
        /// zeroed array at a different address.
        /// </summary>
        public override unsafe void SetLength(int newLength)
        {
            base.SetLength(newLength);

            nativePointer = (int*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + newLength;
        }

        #region ISafeNativeBuffer 成员

        /// <summary>
        /// startIndex and count are element positions; a range past the array's end makes
        /// Marshal.Copy throw.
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
