/*
 * Wraps a fixed-length block of unmanaged memory and gives bounds-checked byte access, typed reads
 * and writes, copy routines and ASCII number parsing over it. The block is either allocated here
 * with AllocHGlobal and zero-filled, or borrowed from an address the caller supplies. Every
 * accessor works through bufPtr and bufLength, which the constructors set once and Clear resets to
 * a null address and zero length. Only memory the object allocated itself is freed, in Clear,
 * which Dispose and the finalizer reach through Dispose(bool). String helpers move byte runs to
 * and from text through a supplied Encoding.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Text;
using System.Security;

namespace JalviRel
{
    /// <summary>
    /// 非托管内存缓冲区
    /// </summary>
    public class UnmanagedBuffer : CriticalFinalizerObject, IDisposable
    {
        /// <summary>
        /// 是否已析构
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// 是否为自创建内存
        /// </summary>
        private bool selfCreate;

        /// <summary>
        /// 非托管内存地址
        /// <remarks>未分配时为0(IntPtr.Zero)</remarks>
        /// </summary>
        private IntPtr buf;

        /// <summary>
        /// 内存映射指针
        /// </summary>
        private unsafe byte* bufPtr;

        /// <summary>
        /// 缓冲区总长度
        /// </summary>
        private int bufLength;

        /// <summary>
        /// 索引器
        /// </summary>
        public unsafe byte this[int i]
        {
            // Reads go through CheckRange first, so an index outside 0..bufLength-1 throws
            // ArgumentOutOfRangeException before memory is touched; after Clear bufLength is 0, so
            // every index throws.
            [SecurityCritical]
            get
            {
                CheckRange(i);
                return bufPtr[i];
            }
            // Writes are checked the same way and then stored straight into the unmanaged block,
            // so a buffer built over a borrowed address changes the caller's memory directly.
            [SecurityCritical]
            set
            {
                CheckRange(i);
                bufPtr[i] = value;
            }
        }

        /// <summary>
        /// 指针头
        /// </summary>
        public unsafe SByte* Value
        {
            // Gives the same address as IntPtrValue, reinterpreted as signed bytes; it becomes a
            // null pointer once Clear has run.
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            [SecurityCritical]
            get
            {
                return (SByte*)buf.ToPointer();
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
            // Reports the byte count fixed at construction; it drops to 0 once Clear has run,
            // which makes every later range check fail.
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            get
            {
                return bufLength;
            }
        }

        /// <summary>
        /// 字符串长度
        /// </summary>
        public unsafe int StringLength
        {
            // Delegates the count to UnmanagedStringBase.Strlen, passing the buffer start and
            // bufLength as its arguments.
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            [SecurityCritical]
            get
            {
                return UnmanagedStringBase.Strlen((SByte*)bufPtr, bufLength);
            }
        }

        /// <summary>
        /// 创建指定长度内存块
        /// </summary>
        /// <param name="length">长度</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public unsafe UnmanagedBuffer(int length)
        {
            // Zero or negative lengths are rejected before any allocation, so an owning buffer
            // holds at least one byte.
            if (length <= 0) throw new ArgumentException("长度无效");
            // Marks the block as owned, which is what lets Clear free it later.
            selfCreate = true;
            bufLength = length;
            buf = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufLength);
            bufPtr = (byte*)buf.ToPointer();
            // AllocHGlobal hands back uninitialised memory; this zero-fill makes reads before any
            // write see 0.
            Memset(bufPtr, 0, bufLength);
        }

        /// <summary>
        /// 复制内存构建缓冲区
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="length"></param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public unsafe UnmanagedBuffer(IntPtr buffer, int length)
        {
            // Wraps memory the caller already owns without copying it: selfCreate stays false, so
            // Clear and Dispose only forget the address and never free it, and the caller must
            // keep the block alive and at least length bytes long while this object uses it.
            if (buffer == IntPtr.Zero) throw new ArgumentException("地址无效");
            if (length <= 0) throw new ArgumentException("长度无效");
            selfCreate = false;
            bufLength = length;
            buf = buffer;
            bufPtr = (byte*)buf.ToPointer();
        }

        /// <summary>
        /// 根据byte数组构建缓冲区
        /// </summary>
        /// <param name="value"></param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public UnmanagedBuffer(Byte[] value)
            : this(value, value.Length)
        { }

        /// <summary>
        /// 根据byte数组构建缓冲区
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="length">长度长度(如果字符串较短则忽略此参数)</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public unsafe UnmanagedBuffer(Byte[] value, int length)
        {
            // The length is clipped to the array size, e.g. a 5-byte array with length 10 gives l
            // = 5 and with length 3 gives l = 3; an empty array or a non-positive length leaves l
            // <= 0 and throws.
            int l = length > value.Length ? value.Length : length;
            if (l <= 0) throw new ArgumentException("长度无效");
            selfCreate = true;
            bufLength = l;
            buf = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufLength);
            bufPtr = (byte*)buf.ToPointer();
            Memset(bufPtr, 0, bufLength);
            // CopyFrom(byte[]) copies at most bufLength bytes from the start of value, so when
            // length is shorter than the array only its first l bytes land in the buffer.
            CopyFrom(value, true);
        }

        /// <summary>
        /// 根据指定编码的字符串构建缓冲区
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="encoding">文本编码</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public UnmanagedBuffer(string value, Encoding encoding)
            : this(encoding.GetBytes(value))
        { }

        /// <summary>
        /// 根据指定编码的字符串构建缓冲区
        /// </summary>
        /// <param name="value">值</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public UnmanagedBuffer(string value)
            : this(value, EncodingExtend.Default)
        { }

        /// <summary>
        /// 析构
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        ~UnmanagedBuffer()
        {
            // Runs only when Dispose was never called, because Dispose suppresses finalization; it
            // still frees an owned block through Clear.
            Dispose(false);
        }

        /// <summary>
        /// 析构
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public void Dispose()
        {
            Dispose(true);
            // The block is already released at this point, so the finalizer is suppressed to avoid
            // a second cleanup pass.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 内部析构
        /// </summary>
        /// <param name="disposing">手动析构?</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag turns a second Dispose, or a finalizer after Dispose, into a
            // no-op.
            if (disposed)
                return;
            // No managed resources are held, so the managed-only branch is empty and both paths
            // perform the same cleanup.
            if (disposing)
            { }

            // Clear frees an owned block and zeroes the address and length, after which indexed
            // access throws.
            Clear();
            disposed = true;
        }

        /// <summary>
        /// 数据移动(基础函数)
        /// </summary>
        /// <param name="data">目标数据地址</param>
        /// <param name="value">填充字符</param>
        /// <param name="count">填充长度</param>
        [SecurityCritical]
        internal static unsafe void Memset(IntPtr data, byte value, int count)
        {
            // Converts the IntPtr to a byte pointer and fills count bytes; the generic
            // UnmanagedBuffer<T> uses this to zero its own allocation.
            Memset((byte*)(data.ToPointer()), value, count);
        }

        /// <summary>
        /// 数据移动(基础函数)
        /// </summary>
        /// <param name="data">目标数据地址</param>
        /// <param name="value">填充字符</param>
        /// <param name="count">填充长度</param>
        [SecurityCritical]
        unsafe private static void Memset(byte* data, byte value, int count)
        {
            // No bounds check is done here; a count of 0 or less writes nothing.
            for (int i = 0; i < count; i++)
            {
                data[i] = value;
            }
        }

        /// <summary>
        /// 数据复制(基础函数)
        /// </summary>
        /// <param name="dest">目标数据地址</param>
        /// <param name="src">源数据地址</param>
        /// <param name="count">移动长度</param>
        [SecurityCritical]
        private unsafe static void Memcpy(byte* dest, byte* src, int count)
        {
            // Copies forward one byte at a time with no bounds check; it also moves the raw bytes
            // of ints and shorts, so those values keep the machine's native byte order.
            for (int i = 0; i < count; i++)
            {
                dest[i] = src[i];
            }
        }

        /// <summary>
        /// 检测索引
        /// </summary>
        /// <param name="pos"></param>
        private void CheckRange(int pos)
        {
            // Accepts 0 through bufLength - 1, e.g. with bufLength 8 position 7 passes and 8
            // throws; multi-byte readers pass their last byte, so GetIntAsBin(5) checks 8 and
            // throws on an 8-byte buffer.
            if (pos < 0 || pos >= bufLength) throw new ArgumentOutOfRangeException("序号" + pos.ToString() + "超出范围" + bufLength.ToString());
        }

        /// <summary>
        /// 内存清零(并清除相关相关信息)
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        public unsafe void Clear()
        {
            // Only a self-allocated block is freed; a borrowed one is left to its owner. The
            // address and length are reset whatever the ownership, so a repeated Clear finds
            // IntPtr.Zero and frees nothing.
            if (selfCreate && buf != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buf);
            buf = IntPtr.Zero;
            // bufPtr is re-derived from the zeroed address so it no longer points into the
            // released block.
            bufPtr = (byte*)buf.ToPointer();
            bufLength = 0;
        }

        /// <summary>
        /// 复制(3参数)
        /// <remarks>从指定地址开始复制指定长度内存到缓冲区</remarks>
        /// </summary>
        /// <param name="buffer">源缓冲区</param>
        /// <param name="length">长度</param>
        [SecurityCritical]
        public unsafe void CopyFrom(IntPtr buffer, int length)
        {
            // At most bufLength bytes come from the source address and any shorter copy has its
            // tail zeroed, e.g. bufLength 10 and length 4 copy 4 bytes and clear bytes 4..9; the
            // source must hold at least cpyLen readable bytes.
            int cpyLen = length > bufLength ? bufLength : length;
            Memcpy(bufPtr, (byte*)buffer.ToPointer(), cpyLen);
            if (cpyLen < bufLength)
            {
                Memset(bufPtr + cpyLen, 0, bufLength - cpyLen);
            }
        }

        /// <summary>
        /// 复制(2参数)
        /// </summary>
        /// <param name="value">原始缓冲区</param>
        /// <param name="encoding">字符编码</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public unsafe void CopyFrom(string value, Encoding encoding)
        {
            // A null string writes a single 0 into the first byte and leaves the rest as it was;
            // otherwise the encoded bytes go through CopyFrom(byte[], true), which truncates to
            // bufLength and zero-fills the remainder.
            if (value != null)
            {
                Byte[] bytes = encoding.GetBytes(value);
                CopyFrom(bytes, true);
            }
            else
            {
                bufPtr[0] = 0;
            }
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="value">字符串</param>
        public void CopyFrom(string value)
        {
            CopyFrom(value, EncodingExtend.Default);
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="value">原始缓冲区</param>
        /// <param name="eraseEnd">如果缓冲区未写完时是否将后部清零</param>
        [SecurityCritical]
        public unsafe void CopyFrom(Byte[] value, bool eraseEnd = true)
        {
            // A null or empty array writes only a 0 at index 0; otherwise the whole array is
            // offered from position 0 and clipped to bufLength.
            if (value == null || value.Length == 0) bufPtr[0] = 0;
            else CopyFrom(value, 0, value.Length, eraseEnd);
        }

        /// <summary>
        /// 复制(3参数)
        /// </summary>
        /// <param name="value">原始缓冲区</param>
        /// <param name="pos">起始位置</param>
        /// <param name="count">个数</param>
        /// <param name="eraseEnd">如果缓冲区未写完时是否将后部清零</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public unsafe void CopyFrom(Byte[] value, int pos, int count, bool eraseEnd = true)
        {
            // Same empty rule as the two-argument overload: only the first byte is set to 0 and
            // pos is not checked.
            if (value == null || value.Length == 0) bufPtr[0] = 0;
            else
            {
                // pos must index an existing element of value, and it is checked only when value
                // is non-empty.
                if (pos < 0 || pos >= value.Length) throw new ArgumentOutOfRangeException("起始位置" + pos.ToString() + "超出范围" + value.Length.ToString());
                // The copy length is the smallest of the bytes left in value after pos, bufLength
                // and count, e.g. a 10-byte value, pos 4, bufLength 8 and count 3 give min(6, 8,
                // 3) = 3.
                int cpyLen = value.Length - pos > bufLength ? bufLength : value.Length - pos;
                if (cpyLen > count) cpyLen = count;
                for (int i = 0; i < cpyLen; i++)
                {
                    // Bytes from pos onward in the source land at the start of this buffer, not at
                    // offset pos.
                    bufPtr[i] = value[i + pos];
                }
                // With eraseEnd false the bytes past cpyLen keep their old contents, so only a
                // prefix is overwritten.
                if (eraseEnd && cpyLen < bufLength)
                {
                    
                    Memset(bufPtr + cpyLen, 0, bufLength - cpyLen);
                }
            }
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="dest">目标缓冲区</param>
        /// <param name="pos">起始位置</param>
        /// <param name="count">个数</param>
        public void CopyTo(Byte[] dest, int pos, int count)
        {
            // Delegates with destOffset 0; the pos argument here is the start position in this
            // buffer, not an index into dest.
            CopyTo(dest, 0, pos, count);
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="dest">目标缓冲区</param>
        /// <param name="destOffset">目标起始位置</param>
        /// <param name="pos">原始起始位置</param>
        /// <param name="count">个数</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public unsafe void CopyTo(Byte[] dest, int destOffset, int pos, int count)
        {
            if (dest == null) throw new ArgumentException("目标为空");
            if (destOffset < 0 || destOffset >= dest.Length) throw new ArgumentOutOfRangeException("目标起始位置" + destOffset.ToString() + "超出范围" + dest.Length.ToString());
            if (pos < 0 || pos >= bufLength) throw new ArgumentOutOfRangeException("起始位置" + pos.ToString() + "超出范围" + bufLength.ToString());
            // After dest and source bounds are validated separately, the copy length is the least
            // of count, the bytes left after pos and the room in dest after destOffset, e.g.
            // bufLength 16, pos 10, count 20 and a 4-byte dest at offset 1 give min(20, 6, 3) = 3.
            int cpyRange = bufLength - pos;
            int cpyLen = cpyRange > count ? count : cpyRange;
            if (cpyLen > dest.Length - destOffset) cpyLen = dest.Length - destOffset;
            // A zero or negative count leaves cpyLen at or below 0, so nothing is pinned or
            // copied.
            if (cpyLen > 0)
            {
                // dest is pinned while raw pointer writes go into it, so the garbage collector
                // cannot move the array during the copy.
                fixed (byte* pByte = dest)
                {
                    for (int i = 0; i < cpyLen; i++)
                    {
                        (pByte + destOffset)[i] = bufPtr[pos + i];
                    }
                }
            }
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="dest">目标列表</param>
        /// <param name="pos">原始起始位置</param>
        /// <param name="count">个数</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecurityCritical]
        public unsafe void CopyTo(List<byte> dest, int pos, int count)
        {
            // Bytes are appended to the end of dest, so items already in the list are kept.
            if (pos < 0 || pos >= bufLength) throw new ArgumentOutOfRangeException("起始位置" + pos.ToString() + "超出范围" + bufLength.ToString());
            // The count is clipped to the bytes left after pos.
            int cpyLen = count > bufLength - pos ? bufLength - pos : count;
            for (int i = 0; i < cpyLen; i++)
            {
                dest.Add(bufPtr[pos + i]);
            }
        }

        /// <summary>
        /// 填充
        /// </summary>
        /// <param name="pos">起始位置</param>
        /// <param name="count">个数</param>
        /// <param name="value">值</param>
        [SecurityCritical]
        public unsafe void FillChar(int pos, int count, byte value)
        {
            // A pos at or past the end does nothing instead of throwing; otherwise count is
            // clipped to the bytes left, e.g. bufLength 10, pos 7 and count 5 fill bytes 7..9.
            if (pos >= bufLength)
                return;
            int toCopyLenRange = bufLength - pos;
            int toCopyLen = toCopyLenRange > count ? count : toCopyLenRange;
            // A count of 0 or less fills nothing.
            if (toCopyLen > 0)
            {
                Memset(bufPtr + pos, value, toCopyLen);
            }
        }

        /// <summary>
        /// 填充
        /// </summary>
        /// <param name="pos">起始位置</param>
        /// <param name="value">值</param>
        public void FillChar(int pos, byte value)
        {
            // Passing bufLength as count fills from pos to the end, because the clip reduces it to
            // bufLength - pos.
            FillChar(pos, bufLength, value);
        }

        /// <summary>
        /// 取4字节整数(位于指定位置的二进制整数)
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        [SecurityCritical]
        public unsafe int GetIntAsBin(int offset)
        {
            // Checking the last of the four bytes accepts offsets up to bufLength - 4; the bytes
            // are copied into a local int, so no alignment is needed and the value is read in
            // native byte order.
            CheckRange(offset + 3);

            int value = 0;
            Memcpy((byte*)(&value), bufPtr + offset, 4);
            return value;
        }

        /// <summary>
        /// 写入4字节整数(位于指定位置的二进制整数)
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="value"></param>
        [SecurityCritical]
        public unsafe void SetIntAsBin(int offset, int value)
        {
            // The last of the four target bytes is range-checked before the int's raw bytes are
            // written in native byte order.
            CheckRange(offset + 3);

            Memcpy(bufPtr + offset, (byte*)(&value), 4);
        }

        /// <summary>
        /// 取2字节短整数(位于指定位置的二进制短整数)
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        [SecurityCritical]
        public unsafe Int16 GetShortAsBin(int offset)
        {
            // Checks the second of the two bytes, so offsets up to bufLength - 2 are accepted; the
            // value is read in native byte order.
            CheckRange(offset + 1);

            Int16 value = 0;
            Memcpy((byte*)(&value), bufPtr + offset, 2);
            return value;
        }

        /// <summary>
        /// 写入2字节短整数(位于指定位置的二进制短整数)
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="value"></param>
        [SecurityCritical]
        public unsafe void SetShortAsBin(int offset, Int16 value)
        {
            // The second target byte is range-checked before the short's raw bytes are written in
            // native byte order.
            CheckRange(offset + 1);

            Memcpy(bufPtr + offset, (byte*)(&value), 2);
        }


        /// <summary>
        /// 取出int
        /// </summary>
        /// <param name="offset">偏移量</param>
        /// <returns></returns>
        [SecurityCritical]
        public unsafe int GetInt32(int offset)
        {
            // Parses ASCII decimal text from offset: leading spaces are skipped, one '-' or '+' is
            // accepted, then digits are read until a space or the buffer end. Any other byte makes
            // the whole result 0, e.g. "  -42 " gives -42 while "12a" gives 0, and a 0 byte after
            // the digits also gives 0, so the number must be followed by a space or reach the last
            // byte.
            CheckRange(offset);

            int len = this.bufLength;
            int retvalue = 0;
            bool negative = false;
            int ppos = offset;
            while (ppos < len)
            {
                if (bufPtr[ppos] >= '0' && bufPtr[ppos] <= '9') //数字
                    break;
                else if (bufPtr[ppos] == '-')
                {
                    negative = true;
                    ppos++;
                    break;
                }
                else if (bufPtr[ppos] == '+')
                {
                    negative = false;
                    ppos++;
                    break;
                }
                else if (bufPtr[ppos] == ' ')
                    ppos++;
                else
                    return 0;
            }
            // Each digit accumulates as retvalue * 10 + digit in int arithmetic, e.g. "305" steps
            // through 3, 30, 305; a sign with no digits after it yields 0.
            for (int i = ppos; i < len; i++)
            {
                if (bufPtr[i] >= '0' && bufPtr[i] <= '9') //数字
                    retvalue = retvalue * 10 + (bufPtr[i] - '0');
                else if (bufPtr[i] == ' ')
                    break;
                else
                    return 0;
            }
            // The sign is applied only after all digits have been read.
            if (negative)
                retvalue *= -1;
            return retvalue;
        }


        /// <summary>
        /// 取出Int64
        /// </summary>
        /// <param name="offset">偏移量</param>
        /// <returns></returns>
        [SecurityCritical]
        public unsafe Int64 GetInt64(int offset)
        {
            // Uses the same space, sign, digit and reject rules as GetInt32 but accumulates into a
            // 64-bit value.
            CheckRange(offset);

            int len = this.bufLength;
            Int64 retvalue = 0;
            bool negative = false;
            int ppos = offset;
            while (ppos < len)
            {
                if (bufPtr[ppos] >= '0' && bufPtr[ppos] <= '9') //数字
                    break;
                else if (bufPtr[ppos] == '-')
                {
                    negative = true;
                    ppos++;
                    break;
                }
                else if (bufPtr[ppos] == '+')
                {
                    negative = false;
                    ppos++;
                    break;
                }
                else if (bufPtr[ppos] == ' ')
                    ppos++;
                else
                    return 0;
            }
            // Digits accumulate as retvalue * 10 + digit; a space ends the number and any other
            // byte returns 0.
            for (int i = ppos; i < len; i++)
            {
                if (bufPtr[i] >= '0' && bufPtr[i] <= '9') //数字
                    retvalue = retvalue * 10 + (bufPtr[i] - '0');
                else if (bufPtr[i] == ' ')
                    break;
                else
                    return 0;
            }
            if (negative)
                retvalue *= -1;
            return retvalue;
        }


        /// <summary>
        /// 取纯字符串
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="len"></param>
        /// <param name="cExcept"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        [SecurityCritical]
        public unsafe string GetString(int offset, int len, byte cExcept, Encoding encoding)
        {
            // Scans from offset for the first byte equal to cExcept or 0 and decodes the bytes
            // before it, limited to len; with no such byte the text runs to the buffer end, again
            // limited to len.
            int maxLen = this.bufLength;
            CheckRange(offset);

            int strPos = -1;
            for (int i = offset; i < maxLen; i++)
            {
                if (bufPtr[i] == cExcept || bufPtr[i] == 0)
                {
                    strPos = i;
                    break;
                }
            }
            int copyLen = 0;
            // E.g. bytes "AB;C" with cExcept ';' and offset 0 give strPos 2 and copyLen min(2,
            // len), so "AB" is decoded; a stop byte right at a non-zero offset gives copyLen 0 and
            // an empty string.
            if (strPos > 0)
            {
                copyLen = strPos - offset > len ? len : strPos - offset;
                // ToArray copies the bytes into a managed array so the Encoding can decode them.
                Byte[] bytes = this.ToArray(offset, copyLen);
                return encoding.GetString(bytes);
            }
            else if (strPos == -1) //没有结束符
            {
                // No stop byte was found, so the text runs from offset to the buffer end, cut to
                // len bytes.
                copyLen = maxLen - offset > len ? len : maxLen - offset;
                Byte[] bytes = this.ToArray(offset, copyLen);
                return encoding.GetString(bytes);
            }
            else
            {
                // Reached only when offset is 0 and byte 0 is the terminator, which leaves no text.
                return string.Empty;
            }

        }

        /// <summary>
        /// 取字符串
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public string GetString(int offset)
        {
            // With bufLength as the limit and 0 as the stop byte, the text ends only at the first
            // 0 byte or the buffer end.
            return GetString(offset, this.bufLength, 0, EncodingExtend.Default);
        }

        /// <summary>
        /// 取指定编码方式的字符串
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public string GetString(int offset, Encoding encoding)
        {
            return GetString(offset, this.bufLength, 0, encoding);
        }


        /// <summary>
        /// 写入字符串
        /// <remarks>将指定偏移量及长度内存放置指定字符串，后部空余位置用指定值填充</remarks>
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="len"></param>
        /// <param name="value"></param>
        /// <param name="encoding"></param>
        /// <param name="fillChar"></param>
        [SecurityCritical]
        public unsafe void SetString(int offset, int len, string value, Encoding encoding, byte fillChar)
        {
            // Encodes value, writes at most len of its bytes at offset, then pads the rest of the
            // field up to len, clipped to the buffer end, with fillChar; an empty string writes
            // only one fillChar at offset.
            byte[] bytes = encoding.GetBytes(value);
            int strlen = bytes.Length;
            if (strlen == 0) //字符串为空
            {
                bufPtr[offset] = fillChar;
            }
            else
            {
                int ppos = 0;
                int notAsciiCount = 0;
                byte v;
                int cpylen = len > strlen ? strlen : len;
                // Only the last byte to be copied is range-checked, e.g. offset 4, len 6 and a
                // 3-byte string check index 6.
                this.CheckRange(offset + cpylen - 1);

                // Bytes above 127 are taken in pairs: notAsciiCount marks the first byte of a
                // pair, and a first byte that would fall in the last available slot stops the copy
                // so half a pair is never written. E.g. len 2 with bytes 'A', 0xB0, 0xA1 copies
                // only 'A' and pads from position 1.
                while (ppos < cpylen)
                {
                    v = bytes[ppos];
                    if (v <= 127)
                    {
                        bufPtr[offset + ppos] = v;
                        ppos++;
                        notAsciiCount = 0;
                    }
                    else
                    {
                        if (notAsciiCount == 0 && ppos >= cpylen - 1) break;
                        bufPtr[offset + ppos] = v;
                        ppos++;
                        if (notAsciiCount == 1) notAsciiCount = 0;
                        else notAsciiCount++;
                    }
                }

                // The padded field ends at len or at the buffer end, whichever comes first, e.g.
                // bufLength 20, offset 15, len 10 and 3 copied bytes pad positions 18 and 19.
                int fillEnd = len > bufLength - offset ? bufLength - offset : len;
                // ppos + 1 <= fillEnd is the same as ppos < fillEnd, so padding happens only when
                // the copied text is shorter than the field.
                if (ppos + 1 <= fillEnd)
                {
                    Memset(bufPtr + offset + ppos, fillChar, fillEnd - ppos);
                }
            }
        }

        /// <summary>
        /// 写入字符串
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="len"></param>
        /// <param name="value"></param>
        /// <param name="fillChar"></param>
        [SecurityCritical]
        public void SetString(int offset, int len, string value, byte fillChar)
        {
            SetString(offset, len, value, EncodingExtend.Default, fillChar);
        }

        /// <summary>
        /// 取Double
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        [SecurityCritical]
        public unsafe double GetDouble(int offset)
        {
            // Parses ASCII decimal text with an optional fraction, using the same space, sign and
            // reject rules as GetInt32, and also accepts a leading '.', as in ".5" or "-.5". An
            // offset at or past bufLength returns 0 because no loop runs.
            int len = this.bufLength;
            double retvalue = 0;
            double fractional = 0;
            bool negative = false;
            int ppos = offset;
            Int32 decimalPointPos = 1;

            bool decimalPointFound = false;
            while (ppos < len)
            {
                if (bufPtr[ppos] >= '0' && bufPtr[ppos] <= '9') //数字
                    break;
                else if (bufPtr[ppos] == '-')
                {
                    negative = true;
                    ppos++;
                    break;
                }
                else if (bufPtr[ppos] == '+')
                {
                    negative = false;
                    ppos++;
                    break;
                }
                else if (bufPtr[ppos] == ' ')
                    ppos++;
                else if (bufPtr[ppos] == '.')
                {
                    negative = false;
                    decimalPointFound = true;
                    break;
                }
                else
                    return 0;
            }
            if (!decimalPointFound)
            {
                for (int i = ppos; i < len; i++)
                {
                    if (bufPtr[i] >= '0' && bufPtr[i] <= '9') //数字
                        retvalue = retvalue * 10 + (bufPtr[i] - '0');
                    else if (bufPtr[i] == '.')
                    {
                        ppos = i;
                        decimalPointFound = true;
                        break;
                    }
                    else if (bufPtr[i] == ' ')
                        break;
                    else
                        return 0;
                }
            }
            if (decimalPointFound)
            {
                // Steps past the decimal point, where ppos stands whichever loop found it.
                ppos++;
                // The k-th digit after the point adds digit × 10^-k, e.g. "3.25" gives 3 + 2 × 0.1
                // + 5 × 0.01 = 3.25; a space ends the fraction and any other byte returns 0.
                for (int i = ppos; i < len; i++)
                {
                    if (bufPtr[i] >= '0' && bufPtr[i] <= '9') //数字
                        fractional += (bufPtr[i] - '0') * Math.Pow(10, decimalPointPos * (-1));
                    else if (bufPtr[i] == ' ')
                        break;
                    else
                        return 0;
                    decimalPointPos += 1;
                }
            }
            // The integer and fraction parts are combined before the sign is applied, so "-2.5"
            // gives -(2 + 0.5) = -2.5.
            retvalue += fractional;
            if (negative)
                retvalue *= -1.0;
            return retvalue;
        }

        /// <summary>
        /// 输出字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Decodes from the start up to the first 0 byte through GetString(0).
            return GetString(0);
        }

        /// <summary>
        /// 是否与指定对象相等
        /// </summary>
        /// <param name="obj">要比较的对象</param>
        /// <returns></returns>
        public bool Equals(UnmanagedBuffer obj)
        {
            // With len 0 the ranged overload compares the whole of both buffers and requires equal
            // total lengths.
            return Equals(0, obj, 0, 0);
        }

        /// <summary>
        /// 比较
        /// </summary>
        /// <param name="offset">本身偏移量</param>
        /// <param name="obj">目标对象</param>
        /// <param name="offsetObj">目标对象偏移量</param>
        /// <param name="len">长度</param>
        /// <returns></returns>
        public bool Equals(int offset, UnmanagedBuffer obj, int offsetObj, int len)
        {
            // A range running past either end returns false rather than throwing; len 0 means
            // compare everything after both offsets, which must be the same size, e.g. lengths 10
            // and 8 with offsets 2 and 0 compare 8 bytes each.
            if (offset + len > this.TotalLength || offsetObj + len > obj.TotalLength) return false;
            if (len == 0)
            {
                if (this.TotalLength - offset != obj.TotalLength - offsetObj) return false;
                else len = this.TotalLength - offset;
            }
            for (int i = 0; i < len; i++)
            {
                // Each byte goes through the indexer, so every access is range-checked again.
                if (this[offset + i] != obj[offsetObj + i]) return false;
            }
            return true;
        }

        /// <summary>
        /// 比较
        /// </summary>
        /// <param name="offset">本身偏移量</param>
        /// <param name="obj">目标对象</param>
        /// <param name="offsetObj">目标对象偏移量</param>
        /// <param name="len">长度</param>
        /// <returns></returns>
        public bool Equals(int offset, byte[] obj, int offsetObj, int len)
        {
            // Same rules as the buffer overload: an overrun returns false, and len 0 compares the
            // rest of both sides only when they are equally long.
            if (offset + len > this.TotalLength || offsetObj + len > obj.Length) return false;
            if (len == 0)
            {
                if (this.TotalLength - offset != obj.Length - offsetObj) return false;
                else len = this.TotalLength - offset;
            }
            byte r = 0;
            for (int i = 0; i < len; i++)
            {
                r = this[offset + i];
                if (r != obj[offsetObj + i]) return false;
            }
            return true;
        }

        /// <summary>
        /// 与字符串比较
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="obj"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public bool Equals(int offset, string obj, Encoding encoding)
        {
            // The string is encoded and compared at offset for exactly its encoded length, so
            // later buffer bytes are ignored; an empty string encodes to length 0 and therefore
            // matches only when offset equals TotalLength.
            byte[] bytes = encoding.GetBytes(obj);
            return Equals(offset, bytes, 0, bytes.Length);
        }

        /// <summary>
        /// 与字符串比较
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Equals(string obj)
        {
            return Equals(0, obj, EncodingExtend.Default);
        }

        /// <summary>
        /// 转换为数组
        /// <remarks>将内存全部数据拷贝至新建数组</remarks>
        /// </summary>
        /// <returns></returns>
        public Byte[] ToArray()
        {
            return this.ToArray(0, this.bufLength);
        }

        /// <summary>
        /// 转换为数组
        /// </summary>
        /// <param name="offset">起始位置</param>
        /// <param name="count">拷贝长度</param>
        /// <returns></returns>
        [SecurityCritical]
        public unsafe byte[] ToArray(int offset, int count)
        {
            // count is clipped to the bytes after offset and a non-positive result gives an empty
            // array, e.g. bufLength 10, offset 8 and count 5 copy 2 bytes, while offset 12 gives
            // an empty array.
            int cpyLen = Math.Min(count, this.bufLength - offset);
            if (cpyLen <= 0) return new byte[0];
            Byte[] retvalue = new byte[cpyLen];
            for (int i = 0; i < cpyLen; i++)
            {
                retvalue[i] = bufPtr[i + offset];
            }
            return retvalue;
        }
    }
}
