/*
 * Byte buffer for C-style strings in a fixed encoding. Decoding reads up to the first 0 byte,
 * encoding writes the bytes plus a 0 terminator, and the pinned array grows on demand. Growth goes
 * through SetLength, which replaces the array and drops its contents, so each method that grows
 * the buffer does so before writing. The cached byte pointers are refreshed in the SetLength
 * override.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Text;
using System.Security.Permissions;

namespace JalviRel
{
    /// <summary>
    /// 包装的本机Byte[]缓冲区
    /// </summary>
    public class SafeNativeByteBuffer : SafeNativeBuffer<byte>, ISafeNativeByteBuffer
    {
        private readonly Encoding encoding;
        public Encoding Encoding { get { return encoding; } }
 

        /// <summary>
        /// Cached start address of the pinned array, valid only until the next SetLength or
        /// Dispose.
        /// </summary>
        private unsafe byte* nativePointer;
        public unsafe byte* NativePointer { get { return nativePointer; } }

        /// <summary>
        /// Points one past the last byte; the copy loop compares against it.
        /// </summary>
        private unsafe byte* nativePointerEnd;
        public unsafe byte* NativePointerEnd { get { return nativePointerEnd; } }

        public unsafe SafeNativeByteBuffer(Encoding encoding, int length)
            : base(length)
        {
            this.encoding = encoding;

            nativePointer = (byte*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + length;
        }

        /// <summary>
        /// The base call sits in finally, so it still runs if code in the try block throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
            }
            finally
            {
                // 最后调用基释放方法
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Only grows, never shrinks; growing discards the current contents.
        /// </summary>
        private void EnsureLength(int length)
        {
            if (length > this.Length)
            {
                this.SetLength(length);
            }
        }

        public override unsafe void SetLength(int newLength)
        {
            base.SetLength(newLength);

            nativePointer = (byte*)NativeIntPtr.ToPointer();
            nativePointerEnd = nativePointer + newLength;
        }

        /// <summary>
        /// Copies until endFlag; the terminator itself is not copied, and a 0 is written after the
        /// copied bytes.
        /// </summary>
        private unsafe int CopyFromInternal(IntPtr nativeSrcPtr, byte endFlag)
        {
            // Guarantees at least one byte, so the terminator fits and Length * 2 below cannot
            // stay 0.
            EnsureLength(1);
            byte* native_temp = (byte*)nativeSrcPtr.ToPointer();
            byte* buffer = nativePointer;
            // For a buffer of length 4 and source bytes a b c d e f 0, the end is reached after d.
            // The buffer becomes 8 and the copy restarts, then stops at the 0 after 6 bytes,
            // writes the 0 at index 6 and returns 6.
            while (*native_temp != endFlag)
            {
                // 复制当前元素
                *buffer = *native_temp;

                // 走到下一个元素
                native_temp += 1;
                buffer += 1;

                // On overflow the buffer doubles and the copy restarts from the source start,
                // because SetLength discards what was copied.
                if (buffer >= nativePointerEnd)
                {
                    this.SetLength(Length * 2);
                    return CopyFromInternal(nativeSrcPtr, endFlag);
                }
            }

            *buffer = 0;
            // The count excludes the terminator.
            return (int)(buffer - nativePointer);
        }

        /// <summary>
        /// 将非托管内存指针指向的字符串内容复制到当前托管缓冲区, 若托管缓冲区长度不够, 则自动加长缓冲区的长度
        /// </summary>
        /// <param name="nativeSrcPtr">指向源非托管内存的指针</param>
        /// <param name="endFlag">结尾标志</param>
        /// <returns>从非托管缓冲区复制到托管缓冲区的数据的长度</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public int CopyFrom(IntPtr nativeSrcPtr, byte endFlag = 0)
        {
            return CopyFromInternal(nativeSrcPtr, endFlag);
        }

        public override void CopyFrom(IntPtr nativeSrcPtr, int startIndex, int count)
        {
            // One extra element is reserved beyond startIndex + count, leaving room for a
            // terminator.
            EnsureLength(startIndex + count + 1);
            Marshal.Copy(nativeSrcPtr, base.buffer, startIndex, count);
        }

        public override void CopyTo(IntPtr nativeDestPtr, int startIndex, int count)
        {
            // Marshal.Copy checks the array range and throws if startIndex + count exceeds Length.
            Marshal.Copy(base.buffer, startIndex, nativeDestPtr, count);
        }

        public override string ToString()
        {
            return this.GetString();
        }

        /// <summary>
        /// 按照默认编码获取C-Style字符串, 遇0结束
        /// </summary>
        /// <returns></returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public unsafe string GetString()
        {
            // Counts up to the first 0 in the pinned array through UnmanagedStringBase.Strlen, so
            // bytes after it are ignored.
            var count = UnmanagedStringBase.Strlen(nativePointer);
            if (count > 0)
            {
                return encoding.GetString(buffer, 0, count);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 按照默认编码获取C-Style字符串
        /// </summary>
        /// <param name="byteCount">要转换的字节数</param>
        /// <returns></returns>
        public string GetString(int byteCount)
        {
            // Decodes exactly byteCount bytes from index 0, including any 0 bytes among them.
            return encoding.GetString(buffer, 0, byteCount);
        }

        /// <summary>
        /// 将Byte数组使用当前缓冲区的编码进行解码
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public string GetStringFromBuffer(byte[] bytes, int index, int count)
        {
            return encoding.GetString(bytes, index, count);
        }

        /// <summary>
        /// 以当前缓冲区的编码获取非托管内存指针指向的C-Style字符串
        /// <seealso cref="IntPtr"/>
        /// </summary>
        /// <param name="nativePtr"></param>
        /// <returns></returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public string GetStringFromPointer(IntPtr nativePtr)
        {
            // A null pointer reads as an empty string without touching the buffer.
            if (nativePtr == IntPtr.Zero)
            {
                return string.Empty;
            }

            // Overwrites the buffer, so a string set earlier is lost.
            var count = this.CopyFrom(nativePtr, 0);
            if (count == 0)
            {
                return string.Empty;
            }
            else return encoding.GetString(buffer, 0, count);
        }

        /// <summary>
        /// 将string转换为此缓冲区的编码并复制到当前缓冲区, 并返回写入的字节数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private int SetStringInternal(string value, int charIndex, int charCount)
        {
            // 将字符串转换为Byte数组, 缓冲区不够时先加长(含末尾的0)
            EnsureLength(encoding.GetByteCount(value.ToCharArray(), charIndex, charCount) + 1);
            // In UTF-8, "ab" followed by a three-byte char counts 5 bytes and ensures 6; it writes
            // them at 0..4 and the 0 at index 5, then returns 5.
            int byteCount = encoding.GetBytes(value, charIndex, charCount, this.buffer, 0);
            buffer[byteCount] = 0; // 字符串末尾添加0, 保证C风格字符串末尾标记
            return byteCount;
        }

        /// <summary>
        /// 将C-Style字符串设置到非托管内存中
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int SetString(string value)
        {
            // Null and empty both write a lone 0 at index 0 and return 0, so GetString then yields
            // an empty string.
            if (string.IsNullOrEmpty(value))
            {
                buffer[0] = 0;
                return 0;
            }
            else return SetStringInternal(value, 0, value.Length);
        }

        /// <summary>
        /// 将C-Style字符串设置到非托管内存中
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int SetString(string value, int charIndex, int charCount)
        {
            // The empty check looks at the whole string; a charCount of 0 on a non-empty string
            // goes through SetStringInternal and also writes only the 0.
            if (string.IsNullOrEmpty(value))
            {
                buffer[0] = 0;
                return 0;
            }
            else return SetStringInternal(value, charIndex, charCount);
        }
    }
}
