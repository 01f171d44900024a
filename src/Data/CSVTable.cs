using System;
using System.Text;
using System.Data.Common;
using System.Collections.Generic;

namespace JalviRel.Data
{
    /// <summary>
    /// CSV表格
    /// </summary>
    public class CSVTable : TextTable
    {
        public CSVTable(string filePath, Encoding encoding) : base(filePath, encoding)
        {
            MatchCase = false;
        }

        #region 保护方法

        protected override void ReadField()
        {
            string firstLine = this.ReadLine(0);
            string[] names = firstLine.Split(',');
            List<TextField> tempFields = new List<TextField>();
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                // Only names of two or more characters are unwrapped, so a quoted "Id" becomes Id
                // while a lone quote character stays as it is.
                if (name.Length >= 2 && name[0] == '\"' && name[name.Length - 1] == '\"')
                {
                    name = name.Substring(1, name.Length - 2);
                }
                tempFields.Add(new TextField() { Name = name, Width = TableFieldInfo.MaxWidth, Index = i, SplitChar = ',', ValueEnclosedChar = '\"' });
            }
            this.Fields = tempFields;
        }

        protected override int GetRowCount()
        {
            return DataPosition.Count - 1;
        }

        protected override int GetDataStartLineNo()
        {
            return 1;
        }

        #endregion
    }
}
