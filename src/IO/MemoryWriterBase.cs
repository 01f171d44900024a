/*
 * Writes bytes, 16- and 32-bit integers in either byte order, and (through subclasses) strings
 * into one caller-owned byte array, starting at BeginPosition. For bytes, byte spans and integers,
 * every method comes in two overloads. The overload with a position writes at that absolute index
 * and leaves Position alone. The overload without one writes at Position and then advances it by
 * the value's size, so a length field can be patched later without moving the cursor. Unsigned
 * overloads reuse the signed path. WriteCount, ToArray and Reset all measure from BeginPosition
 * rather than index zero.
 */
using System;
using System.Text;

namespace JalviRel.IO
{
    /// <summary>
    /// Writes into the caller's byte array from BeginPosition on; subclasses decide how strings are
    /// written and whether the length can change.
    /// </summary>
    public abstract class MemoryWriterBase : IMemoryWriter
    {
        /// <summary>
        /// Kept by reference, not copied: GetBuffer hands back this same array, so writes are
        /// visible to whoever owns it.
        /// </summary>
        private readonly byte[] buffer;

        #region 构造函数
        protected MemoryWriterBase(byte[] buffer) : this(buffer, 0, buffer.Length)
        {
        }
        protected MemoryWriterBase(byte[] buffer, int index, int count)
        {
            this.buffer = buffer;
            // BeginPosition is fixed at construction; Reset only moves Position back to it and
            // does not clear written bytes.
            BeginPosition = index;
            Position = index;
        }
        #endregion

        public int BeginPosition { get; private set; }
        public int Position { get; protected set; }
        /// <summary>
        /// Bytes written since the start: index 10 with Position 16 gives 6.
        /// </summary>
        public int WriteCount { get { return Position - BeginPosition; } }

        public byte[] GetBuffer()
        {
            return buffer;
        }
        public void Reset()
        {
            Position = BeginPosition;
        }
        public byte[] ToArray()
        {
            // Copies only the written span, so a writer started at index 10 that wrote 6 bytes
            // returns buffer[10..15] as a 6-byte array.
            byte[] result = new byte[WriteCount];
            Array.Copy(buffer, BeginPosition, result, 0, WriteCount);
            return result;
        }

        public void WriteByte(byte value)
        {
            WriteByte(value, Position);
            Position++;
        }
        public void WriteByte(byte value, int position)
        {
            buffer[position] = value;
        }
        public void Write(byte[] buffer, int offset, int count)
        {
            Write(buffer, offset, count, Position);
            Position += count;
        }
        public void Write(byte[] buffer, int offset, int count, int position)
        {
            // The parameter shadows the field, hence this.buffer as the destination.
            Array.Copy(buffer, offset, this.buffer, position, count);
        }

        public void WriteIntLittleEndian(int value)
        {
            WriteIntLittleEndian(value, Position);
            Position += 4;
        }
        public void WriteIntLittleEndian(int value, int position)
        {
            ByteArrayUtil.SetIntAsBinLittleEndian(buffer, position, value);
        }
        public void WriteIntLittleEndian(uint value)
        {
            // The cast keeps the bit pattern, so 0xFFFFFFFEu is written exactly as -2 would be.
            WriteIntLittleEndian((int)value);
        }
        public void WriteIntLittleEndian(uint value, int position)
        {
            WriteIntLittleEndian((int)value, position);
        }
        public void WriteIntBigEndian(int value)
        {
            WriteIntBigEndian(value, Position);
            Position += 4;
        }
        public void WriteIntBigEndian(int value, int position)
        {
            ByteArrayUtil.SetIntAsBinBigEndian(buffer, position, value);
        }
        public void WriteIntBigEndian(uint value)
        {
            WriteIntBigEndian((int)value);
        }
        public void WriteIntBigEndian(uint value, int position)
        {
            WriteIntBigEndian((int)value, position);
        }

        public void WriteShortLittleEndian(short value)
        {
            WriteShortLittleEndian(value, Position);
            Position += 2;
        }
        public void WriteShortLittleEndian(short value, int position)
        {
            // SetShortAsBin is the little-endian setter; the tests show it storing -2 as FE FF.
            ByteArrayUtil.SetShortAsBin(buffer, position, value);
        }
        public void WriteShortLittleEndian(ushort value)
        {
            WriteShortLittleEndian((short)value);
        }
        public void WriteShortLittleEndian(ushort value, int position)
        {
            WriteShortLittleEndian((short)value, position);
        }
        public void WriteShortBigEndian(short value)
        {
            WriteShortBigEndian(value, Position);
            Position += 2;
        }
        public void WriteShortBigEndian(short value, int position)
        {
            ByteArrayUtil.SetShortAsBinBigEndian(buffer, position, value);
        }
        public void WriteShortBigEndian(ushort value)
        {
            WriteShortBigEndian((short)value);
        }
        public void WriteShortBigEndian(ushort value, int position)
        {
            WriteShortBigEndian((short)value, position);
        }

        public abstract void SetLength(long value);
        public abstract void WriteString(string str, Encoding encoding);
        public abstract void WriteString(string str, int charIndex, int charCount, Encoding encoding);
    }
}
