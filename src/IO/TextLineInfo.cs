/*
 * A settable record with no checks; Position is long while Length stays int.
 */
namespace JalviRel.IO
{
    /// <summary>
    /// 文本文件中一行的位置：行号、起始字节偏移和含换行符的字节长度
    /// </summary>
    public class TextLineInfo
    {
        public int LineIndex { get; set; }
        public long Position { get; set; }
        public int Length { get; set; }
    }
}
