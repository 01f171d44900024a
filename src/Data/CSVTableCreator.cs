/*
 * Writes CSV files through TextTableCreator with the default encoding; EndAddField clears the last
 * column's separator before the base finishes adding fields.
 */
using System.Data.Common;

namespace JalviRel.Data
{
    public class CSVTableCreator : TextTableCreator
    {
        public CSVTableCreator(string filePath, int bufferCount = 4096) : base(filePath, EncodingExtend.Default, bufferCount)
        {
        }

        /// <summary>
        /// 结束添加字段
        /// </summary>
        public override void EndAddField()
        {
            this.columnList[this.FieldCount - 1].SplitChar = null;
            base.EndAddField();
        }
    }
}
