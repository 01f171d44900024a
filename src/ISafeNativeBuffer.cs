/*
 * Declares a disposable buffer of structs that exposes both a managed array and a native IntPtr,
 * with resizing and copying to or from native memory.
 */
using System;

namespace JalviRel
{
    public interface ISafeNativeBuffer<T> : IDisposable where T : struct
    {
        int Length { get; }
        T[] Buffer { get; }
        IntPtr NativeIntPtr { get; }

        void SetLength(int newLength);
        void CopyFrom(IntPtr nativeSrcPtr, int startIndex, int count);
        void CopyTo(IntPtr nativeDestPtr, int count);
        void CopyTo(IntPtr nativeDestPtr, int startIndex, int count);
    }
}
