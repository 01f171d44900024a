/*
 * Wraps an address returned from unmanaged code and reads or writes pointer-sized slots at an
 * index from it, with Value standing for slot zero; the struct keeps both the original address and
 * a typed pointer to the same memory.
 */
using System;
using System.Security;

namespace JalviRel
{
    /// <summary>
    /// 对非托管内存的相关操作.
    /// 建议使用了本类的方法后，尽可能跳出不安全代码的环境。
    /// </summary>
    public struct VoidRef
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="oriValue">非托管函数回传的指针</param>
        [SecurityCritical]
        unsafe public VoidRef(IntPtr oriValue)
        {
            this.refPtrAddr = oriValue;
            this.refPtr = (IntPtr*)oriValue.ToPointer();
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="offset">数据偏移基地</param>
        /// <returns>数据</returns>
        [SecurityCritical]
        unsafe public IntPtr GetValue(Int32 offset)
        {
            // The offset counts pointer-sized elements, not bytes, so in a 64-bit process offset 2
            // reads the eight bytes that start 16 bytes past Address.
            return refPtr[offset];
        }
        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="offset">数据偏移基地</param>
        /// <param name="value">数据</param>
        [SecurityCritical]
        unsafe public void SetValue(Int32 offset, IntPtr value)
        {
            // Uses the same element indexing as GetValue and writes straight into the unmanaged
            // memory.
            refPtr[offset] = value;
        }
        /// <summary>
        /// 引用的地址
        /// </summary>
        public IntPtr Address
        {
            get
            {
                return refPtrAddr;
            }
        }
        /// <summary>
        /// 引用的内存的值（偏移地址为0）
        /// </summary>
        public IntPtr Value 
        {
            get
            {
                return GetValue(0);
            }
            set
            {
                SetValue(0, value);
            }
        }
        private IntPtr refPtrAddr;
        unsafe private IntPtr* refPtr;
    }
}
