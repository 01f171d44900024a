/*
 * Pinned char buffer with typed start and end pointers; it copies UTF-16 text from native memory
 * up to a terminator but never past its own end.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace JalviRel
{
    /// <summary>
    /// 包装的本机Char[]缓冲区
    /// </summary>
    public class SafeNativeCharBuffer : SafeNativeBuffer<char>
    {
        /// <summary>
        /// Refreshed by SetLength, since the array and its address change there.
        /// </summary>
        private unsafe char* nativePointer;
        public unsafe char* NativePointer { get { return nativePointer; } }

        private unsafe char* nativePointerEnd;
        public unsafe char* NativePointerEnd { get { return nativePointerEnd; } }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public unsafe SafeNativeCharBuffer(int length)
            : base(length)
        {
            nativePointer = (char*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + length;
        }

        public override unsafe void SetLength(int newLength)
        {
            base.SetLength(newLength);

            nativePointer = (char*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + newLength;
        }

        /// <summary>
        /// 将非托管内存指针指向的字符串内容复制到当前托管缓冲区, 最多复制到缓冲区末尾
        /// </summary>
        /// <param name="nativeSrcPtr">指向源非托管内存的指针</param>
        /// <param name="endFlag">结尾标志</param>
        /// <returns>从非托管缓冲区复制到托管缓冲区的数据的长度</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public unsafe int CopyFrom(IntPtr nativeSrcPtr, char endFlag = '\0')
        {
            // Unlike the byte buffer, this copy never grows the buffer and writes no terminator:
            // with length 3 and source "hello" plus '\0', it copies "hel" and returns 3, so a
            // return equal to Length may mean the text was cut short.
            char* native_temp = (char*)nativeSrcPtr.ToPointer();
            char* buffer = nativePointer;
            while (*native_temp != endFlag && buffer < nativePointerEnd)
            {
                // 复制当前字符
                *buffer = *native_temp;

                // 走到下一个char元素
                native_temp += 1;
                buffer += 1;
            }

            return (int)(buffer - nativePointer);
        }

        #region ISafeNativeBuffer 成员

        /// <summary>
        /// No growth here; Marshal.Copy throws if startIndex + count exceeds the array length.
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
