/*
 * A table value that formats itself into a StringBuilder supplied by the caller.
 */
using System.Text;

namespace JalviRel.Data
{
    public interface ITextValue : ITableValue
    {
        void CreateFormattedString(StringBuilder sb);
    }
}
