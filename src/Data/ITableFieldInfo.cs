/*
 * Declares read-only column metadata: a name, a type, three ushort sizes and an int index.
 */
namespace JalviRel.Data
{
    /// <summary>
    /// 列情報を示すインターフェイス
    /// </summary>
    public interface ITableFieldInfo
    {
        string Name { get; }
        TableFieldType Type { get; }
        ushort Width { get; }
        ushort Precision { get; }
        ushort Scale { get; }
        int Index { get; }
    }
}
