/*
 * Declares disposable encoding of strings into caller arrays, where each method also has an
 * overload that takes an explicit Encoding; the byte-to-string GetString pair is marked obsolete.
 */
using System.Text;

namespace JalviRel
{
    //! @sa FastEncoding
    //! @version 8.26.1
    public interface IFastEncoding : System.IDisposable
    {
        Encoding Encoding { get; }

        int GetBytes(string str, int charIndex, int charCount, byte[] bytes, int byteIndex);
        int GetBytes(Encoding encoding, string str, int charIndex, int charCount, byte[] bytes, int byteIndex);
        [System.Obsolete("此方法不推荐使用")]
        string GetString(byte[] bytes, int index, int count);
        [System.Obsolete("此方法不推荐使用")]
        string GetString(Encoding encoding, byte[] bytes, int index, int count);
    }
}
