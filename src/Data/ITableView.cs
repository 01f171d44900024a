/*
 * Declares a disposable view of a named table. The view can be opened and closed, and its fields
 * are looked up by index or by name. A current row is moved by Go, First, Last, Prior and Next,
 * and Bof and Eof are exposed as flags.
 */
using System;
using System.Collections.Generic;

namespace JalviRel.Data
{
    public interface ITableView : IDisposable
    {
        string TableName { get; }
        bool Active { get; }
        int FieldCount { get; }

        int RowCount { get; }

        bool Bof { get; }

        bool Eof { get; }

        IReadOnlyList<ITableFieldInfo> Fields { get; }

        /// <summary>
        /// Rows can also be reached by index here, separately from the current-row position.
        /// </summary>
        ITableRow this[int index] { get; }

        int CurrentRowIndex { get; }

        ITableRow CurrentRow { get; }

        bool MatchCase { get; set; }

        /// <summary>
        /// 内部バッファの行数
        /// </summary>
        int BufferLineCount { get; set; }

        void Open();

        void Open(int rowIndex);

        void Close();

        int GetFieldIndex(string fieldName);

        ITableFieldInfo GetFieldInfo(int fieldIndex);

        ITableFieldInfo GetFieldInfo(string fieldName);

        ITableValue GetFieldValue(int fieldIndex);

        ITableValue GetFieldValue(string fieldName);

        void Go(int rowIndex);

        void First();

        void Last();

        void Prior();

        void Next();
    }
}
