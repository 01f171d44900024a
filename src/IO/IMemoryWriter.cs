/*
 * Declares a byte writer over a memory buffer. Each write method has one form at the current
 * position and one form taking an explicit position. Together they cover single bytes, array
 * slices, signed and unsigned 32- and 16-bit integers in both byte orders, and encoded strings.
 */
using System.Text;

namespace JalviRel.IO
{
    /// <summary>
    /// メモリストリームによく使われる書き込みメソッドの抽象化
    /// </summary>
    public interface IMemoryWriter
    {
        int BeginPosition { get; }
        int Position { get; }
        int WriteCount { get; }
        byte[] GetBuffer();
        void Reset();
        void WriteByte(byte value);
        void WriteByte(byte value, int position);
        void Write(byte[] buffer, int offset, int count);
        void Write(byte[] buffer, int offset, int count, int position);
        /// <summary>
        /// Little-endian order puts the low byte first, so 0x01020304 is laid out as 04 03 02 01,
        /// while the big-endian forms lay it out as 01 02 03 04.
        /// </summary>
        void WriteIntLittleEndian(int value);
        void WriteIntLittleEndian(int value, int position);
        void WriteIntLittleEndian(uint value);
        void WriteIntLittleEndian(uint value, int position);
        void WriteIntBigEndian(int value);
        void WriteIntBigEndian(int value, int position);
        void WriteIntBigEndian(uint value);
        void WriteIntBigEndian(uint value, int position);
        /// <summary>
        /// In little-endian order, the 16-bit value 0x0102 is laid out as 02 01.
        /// </summary>
        void WriteShortLittleEndian(short value);
        void WriteShortLittleEndian(short value, int position);
        void WriteShortLittleEndian(ushort value);
        void WriteShortLittleEndian(ushort value, int position);
        void WriteShortBigEndian(short value);
        void WriteShortBigEndian(short value, int position);
        void WriteShortBigEndian(ushort value);
        void WriteShortBigEndian(ushort value, int position);
        void WriteString(string str, Encoding encoding);
        void WriteString(string str, int charIndex, int charCount, Encoding encoding);
        byte[] ToArray();
    }
}
