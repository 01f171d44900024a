/*
 * A memory writer over a caller-supplied array that cannot be resized: SetLength always throws.
 * Strings are encoded straight into that array at the current Position, which then advances by the
 * byte count that GetBytes returns; Encoding.GetBytes throws if the encoded bytes do not fit.
 */
using System.Text;

namespace JalviRel.IO
{
    public class FixedMemoryWriter : MemoryWriterBase
    {
        #region 构造函数
        public FixedMemoryWriter(byte[] buffer) : base(buffer)
        {
        }
        public FixedMemoryWriter(byte[] buffer, int index, int count) : base(buffer, index, count)
        {
        }
        #endregion

        #region 实现基类
        public override void SetLength(long value)
        {
            throw new System.NotSupportedException();
        }
        public override void WriteString(string str, Encoding encoding)
        {
            this.Position += encoding.GetBytes(str, 0, str.Length, this.GetBuffer(), this.Position);
        }
        public override void WriteString(string str, int charIndex, int charCount, Encoding encoding)
        {
            this.Position += encoding.GetBytes(str, charIndex, charCount, this.GetBuffer(), this.Position);
        }
        #endregion
    }
}
