/*
 * Declares how a table is built: fields are described by name, type and three sizes, or taken from
 * a DataTable, and then cell values are given by column index through six typed overloads.
 */
using System.Collections.Generic;
using System.Data;

namespace JalviRel.Data
{
    /// <summary>
    /// テーブル作成用のインターフェース
    /// </summary>
    public interface ITableCreator
    {
        int FieldCount { get; }
        IReadOnlyList<ITableFieldInfo> Fields { get; }
        void BeginAddField();

        /// <summary>
        /// Width, precision and scale are ushort, so each must fit in 0 to 65535.
        /// </summary>
        void AddField(string name, TableFieldType type, ushort width, ushort precision, ushort scale);

        void EndAddField();
        void AddFieldFromSchemaTable(DataTable table);

        void AddValue(int colIndex, bool value);
        void AddValue(int colIndex, byte value);
        void AddValue(int colIndex, char value);
        void AddValue(int colIndex, int value);
        void AddValue(int colIndex, string value);
        void AddValue(int colIndex, double value);
        void Post();

        void Next();

        void Save();
    }
}
