using System;
using System.Collections.Concurrent;
using System.Text;
 
namespace JalviRel
{
    /// <summary>
    /// Thin wrapper that writes encoded strings followed by a zero terminator.
    /// </summary>
    public class FastEncoding : IFastEncoding, IDisposable
    {
        private bool _disposed;

        private Encoding currEncoding;
        public Encoding Encoding { get { return currEncoding; } }

        /// <summary>
        /// This overload leaves the encoding null, so the single-encoding methods throw until
        /// another encoding is used.
        /// </summary>
        public FastEncoding(int charBufSize)
        {
        }

        /// <summary>
        /// 注: charBufSize参数只是为了保持与另一个构造函数的参数表一致, 以省略编译器命令行参数, 由于未使用, 故无用处
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="charBufSize"></param>
        public FastEncoding(Encoding encoding, int charBufSize)
        {
            this.currEncoding = encoding;
        }

        ~FastEncoding()
        {
            Dispose(false);
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// There is nothing unmanaged to release; dispose only drops the encoding and guards
        /// against repeated calls.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
            }
            currEncoding = null;
            _disposed = true;
        }

        #endregion Dispose

        /// <summary>
        /// <see cref="Encoding.GetBytes(string, int, int, byte[], int)"/>
        /// </summary>
        /// <param name="str"></param>
        /// <param name="charIndex"></param>
        /// <param name="charCount"></param>
        /// <param name="bytes"></param>
        /// <param name="byteIndex"></param>
        /// <returns></returns>
        public int GetBytes(string str, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            var count = currEncoding.GetBytes(str, charIndex, charCount, bytes, byteIndex);
            // The destination must have one byte spare after the encoded text for the terminator,
            // otherwise this throws IndexOutOfRangeException.
            bytes[byteIndex + count] = 0; // 字符串末尾添加0
            return count;
        }

        /// <summary>
        /// 以指定的编码获取字符串的Byte数组
        /// <see cref="Encoding.GetBytes(string, int, int, byte[], int)"/>
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="str"></param>
        /// <param name="charIndex"></param>
        /// <param name="charCount"></param>
        /// <param name="bytes"></param>
        /// <param name="byteIndex"></param>
        /// <returns></returns>
        public int GetBytes(Encoding encoding, string str, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            var count = encoding.GetBytes(str, charIndex, charCount, bytes, byteIndex);
            bytes[byteIndex + count] = 0; // 字符串末尾添加0
            return count;
        }

        /// <summary>
        /// 不推荐使用
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        [Obsolete("此方法不推荐使用")]
        public string GetString(byte[] bytes, int index, int count)
        {
            return currEncoding.GetString(bytes, index, count);
        }

        /// <summary>
        /// 不推荐使用
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="bytes"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        [Obsolete("此方法不推荐使用")]
        public string GetString(Encoding encoding, byte[] bytes, int index, int count)
        {
            return encoding.GetString(bytes, index, count);
        }
    }
}
