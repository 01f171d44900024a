/*
 * Declares one cell value that can be read and written as eight representations, from bool to raw
 * bytes, plus the column it belongs to.
 */
namespace JalviRel.Data
{
    /// <summary>
    /// セル内の値を示すインターフェイス
    /// </summary>
    public interface ITableValue
    {
        bool AsBoolean { get; set; }
        byte AsByte { get; set; }
        char AsChar { get; set; }
        int AsInteger { get; set; }
        string AsString { get; set; }
        double AsDouble { get; set; }
        long AsInt64 { get; set; }
        byte[] AsRaw { get; set; }
        ITableFieldInfo Column { get; }
    }
}
