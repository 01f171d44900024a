/*
 * Extends the native buffer for bytes with an Encoding, unsafe start and end pointers, and string
 * conversion; one CopyFrom overload takes a byte endFlag that defaults to 0.
 */
using System.Text;

namespace JalviRel
{
    public interface ISafeNativeByteBuffer : ISafeNativeBuffer<byte>
    {
        Encoding Encoding { get; }

        unsafe byte* NativePointer { get; }
        unsafe byte* NativePointerEnd { get; }

        int CopyFrom(System.IntPtr nativeSrcPtr, byte endFlag = 0);
        string GetString();
        string GetString(int byteCount);
        string GetStringFromBuffer(byte[] bytes, int index, int count);
        string GetStringFromPointer(System.IntPtr nativePtr);
        int SetString(string value);
        int SetString(string value, int charIndex, int charCount);
    }
}
