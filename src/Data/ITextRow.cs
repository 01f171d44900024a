/*
 * A table row that formats itself into a StringBuilder supplied by the caller.
 */
using System.Text;

namespace JalviRel.Data
{
    public interface ITextRow : ITableRow
    {
        void CreateFormattedString(StringBuilder sb);
    }
}
