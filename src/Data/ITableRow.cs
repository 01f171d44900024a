/*
 * A read-only row that gives values by field index or by the inherited string key, along with its
 * table and row number.
 */
namespace JalviRel.Data
{
    /// <summary>
    /// 行情報を示すインターフェイス
    /// </summary>
    public interface ITableRow : IKeyValueReadOnlyCollection<ITableValue>
    {
        ITableValue this[int fieldIndex] { get; }
        ITableView Table { get; }
        int Count { get; }
        int RowNo { get; }
    }
}
