/*
 * Allocates a managed T[] and pins it with a GCHandle, so native code can hold its address through
 * NativeIntPtr until Dispose or the finalizer unpins it. Subclasses add typed pointers, which must
 * be recomputed whenever SetLength replaces the array. Subclasses also implement the element
 * copies to and from native memory.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace JalviRel
{
    /// <summary>
    /// 线程不安全的本机缓冲区, 只提供本机缓冲区指针Buffer.
    /// 本类仅用于只在非托管代码持续使用缓冲区的情况, 比如
    /// 在非托管的异步方法中使用此缓冲, 当该对象被此线程释放,
    /// 是不安全的.
    /// </summary>
    /// <typeparam name="T">以此类型的数组创建缓冲区</typeparam>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public abstract class SafeNativeBuffer<T> : CriticalFinalizerObject, ISafeNativeBuffer<T>
        where T : struct
    {
        /// <summary>
        /// Guards Dispose so the handle is freed only once.
        /// </summary>
        private bool disposed; // 是否已经释放

        #region public Properties

        private readonly Type elementType;
        /// <summary>
        /// <seealso cref="Marshal.SizeOf(Type)"/>
        /// </summary>
        private readonly int elementSize;

        public Type ElementType { get { return elementType; } }
        public int ElementSize { get { return elementSize; } }

        #endregion public Properties

        /// <summary>
        /// unsafe buffer
        /// </summary>
        protected T[] buffer;

        public int Length { get { return buffer.Length; } }
        public T[] Buffer { get { return buffer; } }

        public abstract void CopyFrom(IntPtr nativeSrcPtr, int startIndex, int count);
        public abstract void CopyTo(IntPtr nativeDestPtr, int startIndex, int count);

        private System.Runtime.InteropServices.GCHandle gcHandle;
        private IntPtr nativeIntPtr;
        public IntPtr NativeIntPtr { get { return nativeIntPtr; } }

        public SafeNativeBuffer(int length)
        {
            elementType = typeof(T);
            elementSize = System.Runtime.InteropServices.Marshal.SizeOf(elementType);

            buffer = new T[length];
            // Pinning keeps the array from moving, so the address taken below stays valid until
            // the handle is freed.
            gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            nativeIntPtr = gcHandle.AddrOfPinnedObject();
        }


        #region IDisposable成员

        ~SafeNativeBuffer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable成员

        /// <summary>
        /// 请按照微软的异步资源清理的方式用此方法来释放非托管资源
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                // 托管代码优先收集资源，否则不能卸载对应的程序集
            }

            // Runs on both the Dispose path and the finalizer path, since the pinned handle has to
            // be released either way.
            Free(); // 释放非托管资源

            disposed = true; // 非托管资源已经释放
        }

        /// <summary>
        /// 释放非托管资源
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        private void Free()
        {
            // 防止意外引用
            nativeIntPtr = IntPtr.Zero;

            gcHandle.Free();
            // Dropping the reference lets the unpinned array be collected; Length and Buffer no
            // longer reach the old array.
            buffer = null;
        }

        /// <summary>
        /// 重新设置长度
        /// </summary>
        /// <param name="newLength"></param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public virtual void SetLength(int newLength)
        {
            // The old contents are not carried over: the new array starts zeroed with newLength
            // elements, and its address differs from the old one.
            this.Free();

            this.buffer = new T[newLength];
            this.gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            this.nativeIntPtr = gcHandle.AddrOfPinnedObject();
        }

        #region ISafeNativeBuffer 成员

        public void CopyTo(IntPtr nativeDestPtr, int count)
        {
            // Copies count elements, starting from element 0.
            CopyTo(nativeDestPtr, 0, count);
        }

        #endregion ISafeNativeBuffer 成员
    }
}
