/*
 * Stores a fixed number of struct values of type T in one AllocHGlobal block, each taking
 * Marshal.SizeOf(T) bytes at index * elementSize. The constructors compute the element size, count
 * and byte length once, and those fields stay readonly. Every read and write is marshalled through
 * PtrToStructure and StructureToPtr rather than raw pointer access. The block is always owned and
 * is freed once, by Dispose or the finalizer, with the disposed flag guarding repeats.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security;

namespace JalviRel
{
    /// <summary>
    /// 非托管内存缓冲区
    /// </summary>
    public class UnmanagedBuffer<T> : CriticalFinalizerObject, IDisposable where T : struct
    {
        /// <summary>
        /// 是否已析构
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// The cached type and its marshalled size set slot positions, e.g. an int element gives 4,
        /// so element 3 starts at byte 12.
        /// </summary>
        private readonly Type elementType;
        private readonly int elementSize;
        /// <summary>
        /// 元素个数
        /// </summary>
        private readonly int elementCount;

        /// <summary>
        /// 非托管内存地址
        /// <remarks>未分配时为0(IntPtr.Zero)</remarks>
        /// </summary>
        private IntPtr buf;

        /// <summary>
        /// 缓冲区总长度
        /// </summary>
        private readonly int bufLength;

        /// <summary>
        /// 索引器
        /// </summary>
        public T this[int i]
        {
            [SecurityCritical]
            get
            {
                // The index is checked against the element count, not the byte length.
                CheckRange(i);
                return GetElementInternal(i);
            }
            [SecurityCritical]
            set
            {
                CheckRange(i);
                SetElementInternal(i, value);
            }
        }

        /// <summary>
        /// 元素个数
        /// </summary>
        public int Count
        {
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            get
            {
                return elementCount;
            }
        }

        /// <summary>
        /// 指针头
        /// </summary>
        public IntPtr IntPtrValue
        {
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            get
            {
                return buf;
            }
        }

        /// <summary>
        /// 总长度
        /// </summary>
        public int TotalLength
        {
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            get
            {
                return bufLength;
            }
        }

        /// <summary>
        /// 创建指定长度内存块
        /// </summary>
        /// <param name="count">元素个数</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public UnmanagedBuffer(int count)
        {
            if (count <= 0) throw new ArgumentException("数量无效");

            this.elementType = typeof(T);
            this.elementSize = System.Runtime.InteropServices.Marshal.SizeOf(elementType);
            this.elementCount = count;
            // Byte length is count × elementSize, e.g. 10 elements of 8 bytes allocate 80 bytes,
            // and the block is then zero-filled through UnmanagedBuffer.Memset.
            bufLength = elementCount * this.elementSize;
            buf = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufLength);
            UnmanagedBuffer.Memset(buf, 0, bufLength);
        }

        /// <summary>
        /// 根据值数组构建缓冲区
        /// </summary>
        /// <param name="valueList">值数组</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public UnmanagedBuffer(T[] valueList)
        {
            if (valueList == null)
            {
                throw new ArgumentNullException();
            }
            if (valueList.Length == 0)
            {
                throw new ArgumentException("数量为0");
            }

            this.elementType = typeof(T);
            this.elementSize = System.Runtime.InteropServices.Marshal.SizeOf(elementType);
            this.elementCount = valueList.Length;
            bufLength = elementCount * this.elementSize;
            buf = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufLength);

            // Unlike the count constructor, no zero-fill runs here; each slot is written by
            // StructureToPtr.
            for (int i = 0; i < elementCount; i++)
            {
                this.SetElementInternal(i, valueList[i]);
            }
        }

        /// <summary>
        /// 根据值构建缓冲区
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="count">元素个数</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public UnmanagedBuffer(T value, int count)
        {
            if (count <= 0) throw new ArgumentException("数量无效");

            this.elementType = typeof(T);
            this.elementSize = System.Runtime.InteropServices.Marshal.SizeOf(elementType);
            this.elementCount = count;
            this.bufLength = elementCount * this.elementSize;
            this.buf = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufLength);

            for (int i = 0; i < elementCount; i++)
            {
                this.SetElementInternal(i, value);
            }
        }

        /// <summary>
        /// 析构
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        ~UnmanagedBuffer()
        {
            Dispose(false);
        }

        /// <summary>
        /// 析构
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 内部析构
        /// </summary>
        /// <param name="disposing">手动析构?</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            { }

            // Frees the block once; resetting buf and setting disposed make later calls skip the
            // free.
            if (buf != IntPtr.Zero) System.Runtime.InteropServices.Marshal.FreeHGlobal(buf);
            buf = IntPtr.Zero;
            disposed = true;
        }

        /// <summary>
        /// 检测索引
        /// </summary>
        /// <param name="pos"></param>
        private void CheckRange(int pos)
        {
            // Accepts 0 through elementCount - 1, e.g. with 5 elements index 4 passes and 5
            // throws.
            if (pos < 0 || pos >= elementCount) throw new ArgumentOutOfRangeException("序号" + pos.ToString() + "超出范围" + elementCount.ToString());
        }

        [SecurityCritical]
        private T GetElementInternal(int index)
        {
            // The slot address is buf plus index × elementSize bytes, and the value is marshalled
            // out into a new T.
            return (T)System.Runtime.InteropServices.Marshal.PtrToStructure(buf + index * elementSize, elementType);
        }

        [SecurityCritical]
        private void SetElementInternal(int index, T value)
        {
            // fDeleteOld is false, so the slot's previous contents are overwritten without
            // releasing anything they referenced.
            System.Runtime.InteropServices.Marshal.StructureToPtr(value, buf + index * elementSize, false);
        }

        /// <summary>
        /// 转换为值数组
        /// </summary>
        /// <returns></returns>
        public T[] ToArray()
        {
            return ToArray(0, Count);
        }

        /// <summary>
        /// 转换为值数组
        /// </summary>
        /// <param name="startIndex">起始位置</param>
        /// <param name="count">拷贝数量</param>
        /// <returns></returns>
        [SecurityCritical]
        public T[] ToArray(int startIndex, int count)
        {
            // startIndex must be a valid index and count positive; count is then clipped to the
            // elements left, e.g. Count 5, startIndex 3 and count 10 return 2 elements.
            CheckRange(startIndex);
            if (count <= 0) throw new ArgumentException("数量无效");

            int copyLen = Math.Min(Count - startIndex, count);

            T[] retvalue = new T[copyLen];
            for (int i = 0; i < copyLen; i++)
            {
                retvalue[i] = this.GetElementInternal(i + startIndex);
            }
            return retvalue;
        }
    }
}
