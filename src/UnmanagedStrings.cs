using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.ConstrainedExecution;
using System.Security;

namespace JalviRel
{
    /// <summary>
    /// 非托管内存中C风格字符串
    /// </summary>
    public class UnmanagedStringBase:CriticalFinalizerObject,IDisposable
    {
        /// <summary>
        /// 指向非托管内存中字符串的指针
        /// </summary>
        private IntPtr ptr;
        //字节数据长度
        private Int32 byteLength ;
        //串编码方法
        private readonly Encoding strEncoding;
        private bool disposed = false;
        /// <summary>
        /// 指向非托管内存中字符串的指针
        /// </summary>
        public IntPtr IntPtrValue { get { return ptr; } }
        /// <summary>
        /// 字符串字节数据长度
        /// </summary>
        public Int32 Length { get { return byteLength; } }
        /// <summary>
        /// 字符编码方法
        /// </summary>
        public Encoding Encoding { get { return strEncoding; } }
        /// <summary>
        /// 初始化一个字符串
        /// </summary>
        /// <param name="value">字符串数据</param>
        /// <param name="encoding">字符的编码方式</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public UnmanagedStringBase(string value, Encoding encoding)
        {
            strEncoding = encoding;
            if (value != null)
            {
                // Length counts only the encoded text bytes, never the four-byte terminator
                // padding.
                byteLength = strEncoding.GetByteCount(value);
                // Four extra zero bytes follow the text, so the block ends in a terminator even
                // for UTF-16 or UTF-32 text. For "ab" in UTF-8, byteLength is 2 and 6 bytes are
                // allocated.
                byte[] bytes = new byte[byteLength + 4];
                strEncoding.GetBytes(value, 0, value.Length, bytes, 0);
                // A new byte array is already zero-filled, so this loop only restates that the
                // padding stays zero.
                for (int i = byteLength; i < bytes.Length; i++)
                {
                    bytes[i] = 0;
                }
                // AllocHGlobal throws on failure, leaving ptr zero, so Dispose then has nothing to
                // free.
                ptr = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, ptr, bytes.Length);
            }
            else
            {
                // A null value gives a zero pointer and zero length, and ToString then returns an
                // empty string.
                byteLength=0;
                ptr = IntPtr.Zero;
            }
        }
        /// <summary>
        /// 析构函数
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        ~UnmanagedStringBase()
        {
            Dispose(false);
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public void Dispose()
        {
            Dispose(true);
            // Once the block is freed the finalizer has no work left, so it is skipped.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing">是否释放托管资源</param>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                //没什么好释放的
            }
            // This runs for both Dispose and the finalizer, because the unmanaged block is not
            // reclaimed by the garbage collector.
            if (ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptr);
                // Clearing the pointer, together with the disposed flag, keeps a second call from
                // freeing the block twice.
                ptr = IntPtr.Zero;
            }
            disposed = true;
        }
        /// <summary>
        /// 非托管字符串长度
        /// </summary>
        /// <param name="str">非托管字符串指针</param>
        /// <returns>字符串长度</returns>
        [SecurityCritical]
        unsafe public static int Strlen(sbyte* str)
        {
            sbyte* start = str;
            // The scan has no bound; the caller must pass memory that holds a zero byte, and the
            // count excludes that byte.
            while (*str!=0)
            {
                str++;
            }
            return (int)(str - start);
        }
        /// <summary>
        /// 非托管字符串长度
        /// </summary>
        /// <param name="str">非托管字符串指针</param>
        /// <returns>字符串长度</returns>
        [SecurityCritical]
        unsafe public static int Strlen(byte* str)
        {
            byte* start = str;
            while (*str != 0)
            {
                str++;
            }
            return (int)(str - start);
        }
        /// <summary>
        /// 非托管字符串长度
        /// </summary>
        /// <param name="str">非托管字符串指针</param>
        /// <returns>字符串长度</returns>
        [SecurityCritical]
        unsafe public static int Strlen(IntPtr str)
        {
            // The pointer is not checked for zero before it is dereferenced.
            return Strlen((sbyte*)str.ToPointer());
        }

        /// <summary>
        /// 非托管字符串长度
        /// </summary>
        /// <param name="str">非托管字符串指针</param>
        /// <param name="length">限制字符串扫描大小</param>
        /// <returns>字符串长度</returns>
        [SecurityCritical]
        unsafe public static int Strlen(sbyte* str,int length)
        {
            sbyte* start = str;
            sbyte* end = str + length;
            // The scan stops at the first zero byte or after length bytes, whichever comes first.
            // For "abc\0" with length 2 the result is 2.
            while (str < end && *str != 0)
            {
                str++;
            }
            return (int)(str - start);
        }
        /// <summary>
        /// 非托管字符串长度
        /// </summary>
        /// <param name="str">非托管字符串指针</param>
        /// <param name="length">限制字符串扫描大小</param>
        /// <returns>字符串长度</returns>
        [SecurityCritical]
        unsafe public static int Strlen(byte* str, int length)
        {
            byte* start = str;
            byte* end = str + length;
            while (str < end && *str != 0)
            {
                str++;
            }
            return (int)(str - start);
        }
        /// <summary>
        /// 非托管字符串长度
        /// </summary>
        /// <param name="str">非托管字符串指针</param>
        /// <param name="length">限制字符串扫描大小</param>
        /// <returns>字符串长度</returns>
        [SecurityCritical]
        unsafe public static int Strlen(IntPtr str, int length)
        {
            return Strlen((sbyte*)str.ToPointer(),length);
        }
        /// <summary>
        /// 按编码的结束符宽度(UTF-16为2字节, UTF-32为4字节)计算字符串的字节数, 最多扫描length字节
        /// </summary>
        [SecurityCritical]
        unsafe private static int Strlen(byte* str, int length, Encoding encoding)
        {
            int unit = encoding is UnicodeEncoding ? 2 : encoding is UTF32Encoding ? 4 : 1;
            int count = 0;
            while (count + unit <= length)
            {
                int zeros = 0;
                while (zeros < unit && str[count + zeros] == 0)
                {
                    zeros++;
                }
                if (zeros == unit)
                {
                    break;
                }
                count += unit;
            }
            return count;
        }


        /// <summary>
        /// 从非托管内存中转换出字符串
        /// </summary>
        /// <param name="data">非托管内存地址</param>
        /// <param name="encoding">字符串编码方式</param>
        /// <returns>字符串</returns>
        unsafe public static string ToString(IntPtr data, Encoding encoding)
        {
            if (data != IntPtr.Zero)
            {
                // Only a reference comparison is done here, so an equal but separate Encoding
                // instance takes the generic path below.
                if (encoding==EncodingExtend.Default)
                {
                    return Marshal.PtrToStringAnsi(data);
                }
                else if (encoding== Encoding.Unicode)
                {
                    // PtrToStringUni stops at a two-byte zero terminator, which a single-byte scan
                    // would find too early.
                    return Marshal.PtrToStringUni(data);
                }
                else
                {
                    // The generic path counts bytes up to a zero terminator as wide as the
                    // encoding's code unit, so zero bytes inside UTF-16 or UTF-32 chars are kept.
                    int byteLength = Strlen((byte*)data.ToPointer(), int.MaxValue, encoding);
                    byte[] buffer = new byte[byteLength];
                    Marshal.Copy(data, buffer, 0, buffer.Length);
                    return encoding.GetString(buffer);
                }
            }
            // A zero pointer yields an empty string, never null.
            return string.Empty;
        }
        /// <summary>
        /// 从非托管内存中转换出字符串
        /// </summary>
        /// <param name="data">非托管内存地址</param>
        /// <param name="encoding">字符串编码方式</param>
        /// <param name="length">预期字符串长度</param>
        /// <returns>字符串</returns>
        unsafe public static string ToString(IntPtr data, Encoding encoding, int length)
        {
            if (data != IntPtr.Zero)
            {
                if (encoding==EncodingExtend.Default)
                {
                    // As in the branch below, length limits the bytes scanned for the terminator.
                    return Marshal.PtrToStringAnsi(data, Strlen((sbyte*)data.ToPointer(), length));
                }
                else
                {
                    // The copy stops at the first terminator inside the limit, so the result may be
                    // shorter than length.
                    int byteLength = Strlen((byte*)data.ToPointer(), length, encoding);
                    byte[] buffer = new byte[byteLength];
                    Marshal.Copy(data, buffer, 0, buffer.Length);
                    return encoding.GetString(buffer);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// 字符串化
        /// </summary>
        /// <returns>字符串</returns>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public override string ToString()
        {
            if (ptr != IntPtr.Zero)
            {
                // Only byteLength bytes are decoded, so the terminator padding never reaches the
                // returned string.
                byte[] data = new byte[byteLength];
                Marshal.Copy(ptr, data, 0, data.Length);
                return strEncoding.GetString(data);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// 非托管UTF-8字符串
    /// </summary>
    public class UnmanagedUTF8String:UnmanagedStringBase
    {
        /// <summary>
        /// 用指定的数据构造UTF8字符串
        /// </summary>
        /// <param name="value">字符串数据</param>
        public UnmanagedUTF8String(string value)
            : base(value, Encoding.UTF8)
        { }
    }

    /// <summary>
    /// 非托管字符串，使用系统默认编码（EncodingExtend.Default）
    /// </summary>
    public class UnmanagedString:UnmanagedStringBase
    {
        /// <summary>
        /// 用指定的数据构造默认编码的字符串
        /// </summary>
        /// <param name="value">字符串数据</param>
        public UnmanagedString(string value)
            : base(value, EncodingExtend.Default)
        { }
    }
}
