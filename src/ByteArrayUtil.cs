/*
 * Reads and writes primitive values in byte buffers. It handles 16-bit and 32-bit integers in
 * little-endian or big-endian order, ASCII decimal text with spaces trimmed that is parsed to int,
 * long or double, and strings encoded with EncodingExtend.Default. Other helpers compare and fill
 * byte ranges, split buffers on a byte or on CR LF pairs, and guess a text encoding from a UTF-8
 * validity check or a byte order mark. Every method is static and keeps no state. The three text
 * parsers share TrimArray, and SetString relies on FillValue to pad the field it writes.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace JalviRel
{
    /// <summary>
    /// byte数据操作工具类
    /// </summary>
    public class ByteArrayUtil
    {
        /// <summary>
        /// 判断两个字节数组从指定位置开始的一定范围内的数据是否相同
        /// </summary>            
        /// <param name="buf1">待判定的第一组数据</param>
        /// <param name="offset1">第一组数据的起始位置</param>
        /// <param name="buf2">待判定的第二组数据</param>
        /// <param name="offset2">第二组数据的起始位置</param>
        /// <param name="len">待判定的数据长度</param>
        public static bool Equals(byte[] buf1, int offset1, byte[] buf2, int offset2, int len = 0)
        {
            // Empty arrays are handled before the offset checks, so two empty buffers count as
            // equal whatever the offsets and len are.
            int l1 = buf1.Length;
            int l2 = buf2.Length;

            // 两个都是空数组也认为是相等的
            if (l1 == 0 && l2 == 0)
            {
                return true;
            }
            else if (l1 == 0 || l2 == 0)
            {
                return false;
            }

            // An offset at or past the end of either buffer gives false instead of an exception.
            if (offset1 >= l1 || offset2 >= l2)
            {
                return false;
            }

            int remain1 = l1 - offset1;
            int remain2 = l2 - offset2;

            // 如果没指定长度，那么久认为是从起始位置开始比较到末尾，数据长度要相等
            if (len == 0)
            {
                // With len 0, both tails must be the same length and are then compared in full.
                // For example, lengths 10 and 8 with offsets 2 and 0 give two tails of 8 bytes,
                // and all 8 are compared.
                if (remain1 != remain2)
                {
                    return false;
                }
                else
                {
                    len = remain1;
                }
            }
            else
            {
                // 如果指定长度，那么数据长度肯定不能小于待比较的长度
                if (remain1 < len || remain2 < len)
                {
                    return false;
                }
            }

            // UnsafeCompare returns 0 only when all len bytes match.
            return UnsafeCompare(buf1, offset1, buf2, offset2, len) == 0;
        }

        /// <summary>
        /// Compares len bytes in pairs as unsigned values. It returns -1 or 1 at the first
        /// difference and 0 if none differ. Pointer indexing does no bounds checks, so the caller
        /// must make sure that offset plus len lies inside both buffers, as Equals does.
        /// </summary>
        [SecurityCritical]
        internal static unsafe int UnsafeCompare(byte[] buf1, int offset1, byte[] buf2, int offset2, int len)
        {
            fixed (byte* pIn1 = buf1, pIn2 = buf2)
            {
                for (int i = 0; i < len; i++)
                {
                    if (pIn1[offset1 + i] < pIn2[offset2 + i])
                        return -1;
                    else if (pIn1[offset1 + i] > pIn2[offset2 + i])
                        return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// 用指定值填充给定的数组
        /// </summary>
        /// <param name="buf">待填充的目标数组</param>
        /// <param name="offset">填充开始位置在目标数组中的偏移量</param>
        /// <param name="count">填充长度，等于0或超出数组时认为是到目标数组末尾</param>
        /// <param name="value">填充数值</param>
        [SecurityCritical]
        public static unsafe void FillValue(byte[] buf, int offset, int count, byte value)
        {
            // An offset at or past the end makes this a no-op.
            int bufLen = buf.Length;

            if (offset >= bufLen)
            {
                return;
            }

            // 要处理的数据长度
            int dataLen = count;
            // A count of 0, or a count that runs past the end, fills to the end. For example, in a
            // 10-byte buffer, offset 4 with count 20 fills 6 bytes.
            if ((dataLen == 0) || (dataLen > bufLen - offset))
            {
                dataLen = bufLen - offset;
            }

            // Writes go through a pointer with no per-element bounds check, so dataLen must not
            // exceed bufLen - offset, which the clamp above ensures.
            fixed (byte* pIn = buf)
            {
                for (int i = 0; i < dataLen; i++)
                {
                    // 没文档说[]的优先级比解引用*高，但调试发现这样会报错，必须加括号才能正常运行
                    (pIn + offset)[i] = value;
                }
            }
        }

        /// <summary>
        /// 用指定值填充目标数组
        /// </summary>
        /// <param name="buf">待填充的目标数组</param>
        /// <param name="value">要设置的值</param>
        public static void FillValue(byte[] buf, byte value)
        {
            // A count of 0 means "to the end", so this fills the whole buffer.
            FillValue(buf, 0, 0, value);
        }

        /// <summary>
        /// 从指定偏移量开始，按小端格式（左 低右高）读取一个4位带符号整数
        /// </summary>
        public static int GetIntAsBin(byte[] buf, int offset)
        {
            // Same result as GetIntAsBinLittleEndian.
            return GetIntAsBinLittleEndian(buf, offset);
        }

        /// <summary>
        /// 从指定偏移量开始，按小端格式（左 低右高）读取一个4位带符号整数
        /// </summary>
        public static int GetIntAsBinLittleEndian(byte[] buf, int offset)
        {
            // Each byte is widened to uint and shifted into its place. For example, bytes 01 02 03
            // 04 give 0x04030201.
            uint lowest = buf[offset]; // 按int解释，可以自动加0，不必显式return (int)buf[offset] + ...，这么写反而会导致强制转换失败
            uint low = ((uint)buf[offset + 1]) << 8;
            uint high = ((uint)buf[offset + 2]) << 16;
            uint highest = ((uint)buf[offset + 3]) << 24;
            // The shifted bytes occupy separate bits, so the sum equals their bitwise OR and never
            // carries. For example, FF FF FF FF sums to 0xFFFFFFFF, which the cast reads back as
            // -1.
            uint sum = lowest + low + high + highest;
            return (int)sum; // 这个强制转换会处理负数问题
        }

        /// <summary>
        /// 从指定偏移量开始，按大端格式（左 高右低）读取一个4位带符号整数
        /// </summary>
        public static int GetIntAsBinBigEndian(byte[] buf, int offset)
        {
            // Same sum with the shifts reversed, so the first byte is the most significant. For
            // example, bytes 01 02 03 04 give 0x01020304.
            uint lowest = ((uint)buf[offset]) << 24;
            uint low = ((uint)buf[offset + 1]) << 16;
            uint high = ((uint)buf[offset + 2]) << 8;
            uint highest = buf[offset + 3];
            uint sum = lowest + low + high + highest;
            return (int)sum; // 这个强制转换会处理负数问题
        }

        /// <summary>
        /// 从指定偏移量开始，按小端格式（左 低右高）设置一个4位带符号整数
        /// </summary>
        public static void SetIntAsBin(byte[] buf, int offset, int value)
        {
            // Delegates to the little-endian writer.
            SetIntAsBinLittleEndian(buf, offset, value);
        }

        /// <summary>
        /// 从指定偏移量开始，按小端格式（左 低右高）设置一个4位带符号整数
        /// </summary>
        public static void SetIntAsBinLittleEndian(byte[] buf, int offset, int value)
        {
            // The low byte goes first. For -1 all four bytes become FF: value >> 24 on an int is
            // an arithmetic shift that keeps the sign bits, and the byte cast keeps their low 8.
            buf[offset] = (byte)(value & 0xFF);
            buf[offset + 1] = (byte)((value & 0xFF00) >> 8);
            buf[offset + 2] = (byte)((value & 0xFF0000) >> 16);
            buf[offset + 3] = (byte)(value >> 24); // 移掉32-24=8位，自然就是最高8位了，用不着掩码，移出去的部分会自动被丢弃
        }

        /// <summary>
        /// 从指定偏移量开始，按大端格式（左 高右低）设置一个4位带符号整数
        /// </summary>
        public static void SetIntAsBinBigEndian(byte[] buf, int offset, int value)
        {
            // Mirror of the little-endian writer with the high byte first, so 0x01020304 is stored
            // as 01 02 03 04.
            buf[offset] = (byte)(value >> 24); // 为了制造最高8位，应当先做移位操作
            buf[offset + 1] = (byte)((value & 0xFF0000) >> 16);
            buf[offset + 2] = (byte)((value & 0xFF00) >> 8);
            buf[offset + 3] = (byte)(value & 0xFF);
        }

        /// <summary>
        /// 从指定偏移量开始，按小端格式（左 低右高）读取一个2位带符号整数
        /// </summary>      
        public static short GetShortAsBin(byte[] buf, int offset)
        {
            // The low byte comes first. Bytes 34 12 give 0x1234, and FF FF gives 0xFFFF, which the
            // short cast reads as -1.
            ushort lowest = buf[offset]; // 按int解释，可以自动加0，不必显式return (int)buf[offset] + ...，这么写反而会导致强制转换失败
            ushort low = (ushort)(buf[offset + 1] << 8);            
            ushort sum = (ushort)(lowest + low);
            return (short)sum; // 这个强制转换会处理负数问题
        }

        /// <summary>
        /// 从指定偏移量开始，按大端格式（左 高右低）读取一个2位带符号整数
        /// </summary>      
        public static short GetShortAsBinBigEndian(byte[] buf, int offset)
        {
            // The high byte comes first, so bytes 12 34 give 0x1234.
            ushort lowest = (ushort)(buf[offset] << 8);
            ushort low = buf[offset + 1];
            ushort sum = (ushort)(lowest + low);
            return (short)sum; // 这个强制转换会处理负数问题
        }

        /// <summary>
        /// 从指定偏移量开始，按小端格式（左 低右高）设置一个2位带符号整数
        /// </summary>
        public static void SetShortAsBin(byte[] buf, int offset, short value)
        {
            // value is promoted to int before masking, so a negative short such as -2 (0xFFFE) is
            // still written as FE then FF.
            buf[offset] = (byte)(value & 0xFF);
            buf[offset + 1] = (byte)((value & 0xFF00) >> 8);
        }

        /// <summary>
        /// 从指定偏移量开始，按大端格式（左 高右低）设置一个2位带符号整数
        /// </summary>
        public static void SetShortAsBinBigEndian(byte[] buf, int offset, short value)
        {
            buf[offset] = (byte)((value & 0xFF00) >> 8); // 目标数组中，高位存value的低位，低位存value的高位
            buf[offset + 1] = (byte)(value & 0xFF);
        }

        /// <summary>
        /// 去掉数组两头的空白，然后得到指定范围的数组长度
        /// </summary>
        /// <returns>数组两头的空白符去掉后的，offset偏移量=0时的，从offset开始的长度</returns>
        private static int TrimArray(byte[] buf, ref int offset, int count)
        {
            // Only the ASCII space byte is trimmed. Tabs, NUL bytes or line breaks at either end
            // stay in the window and make the parsers below return 0.
            if (offset < 0 || count < 0)
            {
                throw new ArgumentException("参数无效 offset=" + offset + " count=" + count);
            }

            int start = offset;
            // The window is clamped to the buffer, so a count that runs past the end stops at
            // buf.Length. For example, for the bytes "  42 " with offset 0 and count 5, offset
            // ends at 2 and the method returns 2.
            int end = Math.Min(offset + count, buf.Length);

            // 从左边开始数有多少空格
            while(start < end)
            {
                if (buf[start] == ' ')
                {
                    start++;
                }
                else
                {
                    break;
                }
            }

            // 从右边开始数有多少空格
            while (end > start)
            {
                if(buf[end - 1] == ' ')
                {
                    end--;
                }
                else
                {
                    break;
                }
            }

            // offset is moved to the first byte kept. When every byte is a space, start meets end
            // and 0 is returned.
            offset = start;
            return end - start;
        }

        /// <summary>
        /// 从指定位置开始，按照文本格式读取一个4位带符号整数；
        /// 文本解释，先忽略头部的空格，能解释为数值，就按数值解释（但不允许中间出现空格），否则全按0处理
        /// 要求全数值，否则按0处理
        /// </summary>
        /// <param name="buf">字节序列</param>
        /// <param name="offset">起始位置，从该位置抓起4位</param>
        /// <param name="count">数组内截取的长度</param>
        /// <returns>按数值或按文本解释成功后的数字，否则为0</returns>
        [SecurityCritical]
        public static unsafe int GetInt32(byte[] buf, int offset = 0, int count = 0)
        {
            // Accepts an optional sign followed by ASCII digits only. Any other byte inside the
            // trimmed window makes the result 0, which cannot be told apart from a real zero.
            int value = 0;
            bool negative = false;

            // 去掉左右两边的无用垃圾
            int startPos = offset;
            // A count of 0 or less means from offset to the end of the buffer.
            int validCount = TrimArray(buf, ref startPos, count > 0 ? count : buf.Length - offset);

            // 指定数组都是无用垃圾
            if (validCount == 0)
            {
                return 0;
            }

            int pos = 0; // 左边已经去掉了无用垃圾，直接从头开始解释
            fixed (byte* pIn = buf)
            {
                // The first loop runs at most once. It stops on a digit without consuming it,
                // consumes a single leading sign, or returns 0 for anything else.
                byte b = 0;

                // 凡是符号位之前，只会有空白，正负号，和小数点（浮点数）几种情况，而这三种都已经在去掉左右两边垃圾（trim）的时候去掉了，所以这里只剩下第一位可能是负号或正好，以及数字和中间空白符的情况处理
                while (pos < validCount)
                {
                    b = pIn[startPos + pos];

                    // 数字，负号，正号
                    if (b >= '0' && b <= '9') break;
                    if (b == '-')
                    {
                        negative = true;
                        pos++;
                        break;
                    }
                    if (b == '+')
                    {
                        negative = false;
                        pos++;
                        break;
                    }

                    // 其他字符，整体按0处理
                    return 0;
                }

                // For example, "-123" is read as a sign, then 1, 12 and 123, and is negated to
                // -123. A sign with no digits, such as "-", yields 0. "+-1" yields 0 because the
                // second sign is not a digit.
                while (pos < validCount)
                {
                    b = pIn[startPos + pos];

                    // 数字字符
                    if (b >= '0' && b <= '9')
                    {
                        // value is not range-checked, so more digits than int can hold overflow
                        // according to the project's checked or unchecked setting.
                        value = value * 10 + (b - '0');
                        pos++;
                        continue;
                    }

                    // 其他字符，整体按0处理
                    return 0;
                }
            }

            if (negative)
                value = -value;
            return value;
        }

        /// <summary>
        /// 从指定位置开始，按照文本格式读取一个8位带符号整数；
        /// 文本解释，先忽略头部的空格，能解释为数值，就按数值解释（但不允许中间出现空格），否则全按0处理
        /// 要求全数值，否则按0处理
        /// </summary>
        /// <param name="buf">字节序列</param>
        /// <param name="offset">起始位置，从该位置抓起8位</param>
        /// <param name="count">数组内截取的长度</param>
        /// <returns>按数值或按文本解释成功后的数字，否则为0</returns>
        [SecurityCritical]
        public static unsafe long GetInt64(byte[] buf, int offset = 0, int count = 0)
        {
            // Same input rules and results as GetInt32, but the accumulator is 64 bits, so values
            // up to long.MaxValue fit.
            long value = 0;
            bool negative = false;

            // 去掉左右两边的无用垃圾
            int startPos = offset;
            int validCount = TrimArray(buf, ref startPos, count > 0 ? count : buf.Length - offset);

            // 指定数组都是无用垃圾
            if (validCount == 0)
            {
                return 0;
            }

            int pos = 0; // 左边已经去掉了无用垃圾，直接从头开始解释
            fixed (byte* pIn = buf)
            {
                byte b = 0;

                // 凡是符号位之前，只会有空白，正负号，和小数点（浮点数）几种情况，而这三种都已经在去掉左右两边垃圾（trim）的时候去掉了，所以这里只剩下第一位可能是负号或正好，以及数字和中间空白符的情况处理
                while (pos < validCount)
                {
                    b = pIn[startPos + pos];

                    // 数字，负号，正号
                    if (b >= '0' && b <= '9') break;
                    if (b == '-')
                    {
                        negative = true;
                        pos++;
                        break;
                    }
                    if (b == '+')
                    {
                        negative = false;
                        pos++;
                        break;
                    }

                    // 其他字符，整体按0处理
                    return 0;
                }

                while (pos < validCount)
                {
                    b = pIn[startPos + pos];

                    // 数字字符
                    if (b >= '0' && b <= '9')
                    {
                        value = value * 10 + (b - '0');
                        pos++;
                        continue;
                    }

                    // 其他字符，整体按0处理
                    return 0;
                }
            }

            if (negative)
                value = -value;
            return value;
        }

        /// <summary>
        /// 从指定位置开始，按照文本格式读取一个双精度浮点数；
        /// 文本解释，先忽略头部的空格，能解释为数值，就按数值解释（但不允许中间出现空格），否则全按0处理
        /// 要求全数值，否则按0处理
        /// </summary>
        /// <param name="buf">字节序列</param>
        /// <param name="offset">起始位置，从该位置抓起8位</param>
        /// <param name="count">数组内截取的长度</param>
        /// <returns>按数值或按文本解释成功后的数字，否则为0</returns>
        [SecurityCritical]
        public static unsafe double GetDouble(byte[] buf, int offset = 0, int count = 0)
        {
            // Parses an optional sign, integer digits, and an optional '.' followed by fraction
            // digits. An exponent, a comma or a second point makes the result 0.
            double integer = 0;
            double fractional = 0;
            bool negative = false;

            // 去掉左右两边的无用垃圾
            int startPos = offset;
            int validCount = TrimArray(buf, ref startPos, count > 0 ? count : buf.Length - offset);

            // 指定数组都是无用垃圾
            if (validCount == 0)
            {
                return 0;
            }

            bool decimalPointFound = false;
            int pos = 0; // 左边已经去掉了无用垃圾，直接从头开始解释
            fixed (byte* pIn = buf)
            {
                byte b = 0;

                // 凡是符号位之前，只会有空白，正负号，和小数点几种情况，而这三种都已经在去掉左右两边垃圾（trim）的时候去掉了，所以这里只剩下第一位可能是负号或正好，小数点，以及数字和中间空白符的情况处理
                while (pos < validCount)
                {
                    b = pIn[startPos + pos];

                    // 数字，负号，正号，小数点
                    if (b >= '0' && b <= '9') break;
                    if (b == '-')
                    {
                        negative = true;
                        pos++;
                        break;
                    }
                    if (b == '+')
                    {
                        negative = false;
                        pos++;
                        break;
                    }
                    if (b == '.')
                    {
                        // 遇到了小数点，只记下来，等整数部分解释完成后，再来处理
                        negative = false;
                        // Breaking without advancing leaves the point for the next loop, which
                        // sets decimalPointFound, so ".5" and "-.5" are accepted.
                        break;
                    }

                    // 其他字符，整体按0处理
                    return 0;
                }

                while(pos < validCount)
                {
                    b = pIn[startPos + pos];

                    // 数字字符
                    if(b >= '0' && b <= '9')
                    {
                        // The integer part accumulates in a double, so long digit strings lose
                        // precision instead of overflowing.
                        integer = integer * 10 + (b - '0');
                        pos++;
                        continue;
                    }
                    // 小数点
                    if(b == '.')
                    {
                        // 遇到小数点，停止整数解释的主循环
                        decimalPointFound = true;
                        break;
                    }

                    // 其他字符，整体按0处理
                    return 0;
                }

                if(decimalPointFound)
                {
                    // Each fraction digit is scaled by 10 to the power of minus its place. For
                    // example, "3.25" adds 2 * 0.1 and 5 * 0.01 to 3, giving about 3.25 after
                    // floating-point rounding. A trailing point, as in "7.", leaves fractional at
                    // 0.
                    int decimalPointPos = 1;
                    ++pos; // 越过小数点，继续对小数部分解释
                    while (pos < validCount)
                    {
                        b = pIn[startPos + pos];
                        if (b >= '0' && b <= '9') // 是数字字符
                        {
                            // 不能简单地 value = value * 10d + (b - '0')了
                            fractional = fractional + (b - '0') * Math.Pow(10d, decimalPointPos * -1); // 判定数字第一次出现是在第几位小数点之后
                        }
                        else // 不能是文本
                        {
                            return 0;
                        }
                        ++decimalPointPos;
                        ++pos;
                    }
                }
            }

            // The sign is applied only after the integer and fraction parts are summed.
            integer += fractional;
            if (negative)
                integer *= -1;

            return integer;
        }

        /// <summary>
        /// 从指定位置开始读取以文本形式保存的字节，读到0x00停止，如果没找到0x00，就全部读取
        /// </summary>
        /// <param name="buf">字节序列</param>
        /// <param name="offset">起始位置</param>
        /// <param name="count">读取的长度</param>
        /// <param name="cExcept">如果发现某个字符，就停止读取</param>
        public static string GetString(byte[] buf, int offset = 0, int count = 0, byte cExcept = 0)
        {
            // A negative offset is raised to 0, and a count of 0 or less means the whole buffer.
            // len is then capped at the bytes left after offset.
            if (offset < 0)
                offset = 0;
            if (count <= 0)
                count = buf.Length;

            int len = Math.Min(buf.Length - offset, count);
            // The bytes are decoded first, so cExcept is matched as a decoded char, not a raw
            // byte. With the default 0, the bytes "AB\0CD" give "AB".
            string result = EncodingExtend.Default.GetString(buf, offset, len);
            int pos = result.IndexOf((char)cExcept);
            // A stop character as the very first char gives an empty string.
            if (pos > 0)
            {
                return result.Substring(0, pos);
            }
            else if (pos == -1)
            {
                return result;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 将字符串转化为字节数组，存入指定的位置
        /// </summary>
        /// <param name="buf">字节数组</param>
        /// <param name="offset">起始位置</param>
        /// <param name="len">要写入的长度</param>
        /// <param name="value">要存入的字符串</param>
        /// <param name="fillChar">当解释出的字节序列少于要求的长度时，剩余部分填充的字符</param>
        [SecurityCritical]
        public static unsafe void SetString(byte[] buf, int offset, int len, string value, byte fillChar = 0)
        {
            // Encodes value and copies at most len of its bytes to buf at offset. The rest of the
            // field is then padded with fillChar.
            byte[] bufSet = EncodingExtend.Default.GetBytes(value);
            int dataLen = bufSet.Length;
            int pos = 0;
            // The copy writes through pointers without bounds checks, so offset + len must fit
            // inside buf.
            fixed (byte* pTgt = buf, pSrc = bufSet)
            {
                // notAsciiCount treats bytes above 0x7F as pairs. It is 0 before a lead byte, 1
                // after it, and back to 0 after the trail byte. A lead byte that would land in the
                // last free position is dropped so that no half character is written. For example,
                // with len 2 and bytes 41 B0 A1, only 41 is copied and one fill byte follows.
                int notAsciiCount = 0;
                byte b = 0;
                int minLen = len > dataLen ? dataLen : len;

                while (pos < minLen)
                {
                    b = pSrc[pos];
                    if(b <= 0x7F) // ascii可以用一个byte表示(0~127/1111111/0x7F)，超过的话需要两个bytes(大于等于128/10000000/0x80)
                    {
                        pTgt[offset + pos] = b;
                        pos++;
                        notAsciiCount = 0;
                    }
                    else
                    {
                        // 前两个非ascii字符，没数据了，直接退
                        if (notAsciiCount == 0 && pos >= minLen - 1)
                        {
                            break;
                        }
                        pTgt[offset + pos] = b;
                        pos++;
                        if (notAsciiCount == 1)
                            notAsciiCount = 0;
                        else
                            notAsciiCount++;
                    }
                }
            }

            // 填充指定的字符
            if(pos + 1 <= len) // 总是避免pos溢出len，使之永远不会出现空填充情况
            {
                FillValue(buf, offset + pos, len - pos, fillChar);
            }
        }

        /// <summary>
        /// 从当前位置开始遍历数据缓冲区，按照给定的标点，将原来的数组划分为小数组
        /// </summary>
        /// <param name="buf">缓冲区数据</param>
        /// <param name="splitChar">划分数组的切割符</param>
        public static List<byte[]> Split(byte[] buf, byte splitChar)
        {
            // Every splitChar closes a piece. Consecutive separators give empty arrays and a
            // leading separator gives an empty first piece, but a trailing separator adds no empty
            // last piece. For example, "a,,b," yields "a", "" and "b", and an empty buffer yields
            // an empty list.
            List<byte[]> splitBytesList = new List<byte[]>();

            int startPos = 0;
            int len = 0;
            for (int i = 0; i < buf.Length; i++)
            {
                if (buf[i] == splitChar)
                {
                    len = i - startPos;
                    byte[] splitBytes = new byte[len];
                    if (len > 0)
                    {
                        Buffer.BlockCopy(buf, startPos, splitBytes, 0, len);
                    }
                    splitBytesList.Add(splitBytes);

                    startPos = i + 1;
                }
            }

            // Bytes after the last separator form the final piece.
            if (startPos < buf.Length)
            {
                len = buf.Length - startPos; // 此时i正好到达数组的最后
                byte[] splitBytes = new byte[len];
                if (len > 0)
                {
                    Buffer.BlockCopy(buf, startPos, splitBytes, 0, len);
                }
                splitBytesList.Add(splitBytes);
            }

            return splitBytesList;
        }

        /// <summary>
        /// 从当前位置开始遍历数据缓冲区，按照给定的标点，将原来的数组划分为小数组
        /// </summary>
        /// <param name="buf">缓冲区数据</param>
        /// <param name="length">指定数组长度，默认长度以输入数组为主</param>
        public static List<byte[]> SplitByLine(byte[] buf, int length, out bool lastEndLine)
        {
            // Only the two-byte CR LF pair splits lines, so a lone CR or LF stays inside a line.
            // lastEndLine is false when the last piece has no CR LF after it. For example,
            // "ab\r\ncd" gives "ab" and "cd" with false, while "ab\r\n" gives "ab" with true. An
            // empty range also gives true.
            List<byte[]> splitBytesList = new List<byte[]>();

            int startPos = 0;
            int len = 0;
            int i = 0;
            // A length larger than the buffer is capped at buf.Length.
            int bufLen = Math.Min(length, buf.Length);
            while (i < bufLen)
            {
                // A CR at index bufLen - 1 stays in the last piece, since the LF that may follow
                // it lies outside the range.
                if (i < bufLen - 1 && buf[i] == '\r' && buf[i + 1] == '\n') // 防止buf[i+1]不存在的情况
                {
                    len = i - startPos;
                    byte[] splitBytes = new byte[len];
                    if (len > 0)
                    {
                        Buffer.BlockCopy(buf, startPos, splitBytes, 0, len);
                    }
                    splitBytesList.Add(splitBytes);

                    i += 2;
                    startPos = i;
                }
                else
                    i++;
            }

            if (startPos < bufLen)
            {
                len = bufLen - startPos;
                byte[] splitBytes = new byte[len];
                Buffer.BlockCopy(buf, startPos, splitBytes, 0, len);
                splitBytesList.Add(splitBytes);

                lastEndLine = false;
            }
            else
            {
                lastEndLine = true;
            }

            return splitBytesList;
        }

        /// <summary>
        /// 从当前位置开始遍历数据缓冲区，按照给定的标点，将原来的数组划分为小数组
        /// </summary>
        /// <param name="buf">缓冲区数据</param>
        public static List<byte[]> SplitByLine(byte[] buf, out bool lastEndLine)
        {
            // Uses the whole buffer.
            return SplitByLine(buf, buf.Length, out lastEndLine);
        }

        /// <summary>
        /// 判断文本是否带有BOM头
        /// </summary>
        public static Encoding GetDataEncoding(byte[] data)
        {
            return GetDataEncoding(data, 0, data.Length);
        }

        /// <summary>
        /// 判断文本是否带有BOM头
        /// </summary>
        public static Encoding GetDataEncoding(byte[] data, int pos, int dataLen)
        {
            // Ranges shorter than three bytes go straight to the default encoding, so a two-byte
            // UTF-16 mark on its own is not detected.
            if (dataLen < 3) // 字节至少要能顾够UTF-8编码（Byte Order Mark ，BOM以U+FEFF，即EF BB BF表示）
                return EncodingExtend.Default;

            // The UTF-8 check runs before any mark is looked at, so pure ASCII, or any other valid
            // UTF-8 byte sequence, is reported as UTF-8. IsUTF8Bytes throws when the range ends
            // inside a multi-byte sequence. The FE FF and FF FE starts fail that check, because FE
            // and FF have more than six leading 1 bits.
            if (IsUTF8Bytes(data, pos, dataLen))
                return Encoding.UTF8;
            if (data[pos] == 0xEF && data[pos + 1] == 0xBB && data[pos + 2] == 0xBF)
                return Encoding.UTF8;
            else if (data[pos] == 0xFE && data[pos + 1] == 0xFF) // Unicode big endian
                return Encoding.BigEndianUnicode;
            else if (data[pos] == 0xFF && data[pos + 1] == 0xFE) // Unicode
                return Encoding.Unicode;
            else
                return EncodingExtend.Default;
        }

        /// <summary>
        /// 检测指定数组的指定片段，判定范围内的字节序列是否是合法的UTF-8编码；
        /// 以0xxxxxxx开头的字节，直接跳过；
        /// 以110xxxxx开头的字节，要求当前字节后一个字节的开头必须是10，否则返回false，即110xxxxx后跟随的字节必须是10xxxxxx开头，
        ///                      剩下的x表示数据；除了这两个字节外的数据略过；
        /// 以1110xxxx开头的字节，要求当前字节后两个字节的开头必须是10，否则返回false；剩下的x表示数据
        /// 以11110xxx开头的字节，要求当前字节后三个字节的开头必须是10，否则返回false；剩下的x表示数据
        /// 以111110xx开头的字节，要求当前字节后四个字节的开头必须是10，否则返回false；剩下的x表示数据
        /// 以1111110x开头的字节，要求当前字节后五个字节的开头必须是10，否则返回false；剩下的x表示数据
        /// 末尾的多字节字符不完整时，抛异常
        /// </summary>
        public static bool IsUTF8Bytes(byte[] data, int pos, int dataLen)
        {
            // charByteCounter is 1 between characters. A lead byte sets it to the length of its
            // sequence, and each continuation byte lowers it by one. For example, E4 B8 AD sets it
            // to 3, then to 2, then to 1, and the range is accepted.
            int charByteCounter = 1; //计算当前正分析的字符应还有的字节数

            for (int i = pos; i < pos + dataLen; i++)
            {
                var temp = data[i];

                /* It is ASCII code, skip. */
                if (charByteCounter == 1)
                {
                    if (temp >= 0x80)
                    {
                        //判断当前字节为1字节or多字节的首字节（0xxxxxxx ...）
                        while (((temp <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }

                        //1为首字节/6字节以上都不合法
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //除首字节外，应符合的字节规则（10xxxxxx ...）
                    if ((temp & 0xC0) != 0x80)
                    {
                        return false;
                    }

                    charByteCounter--;
                }
            }

            //不应该出现下列情况
            if (charByteCounter > 1)
            {
                throw new Exception("非预期的byte格式");
            }

            return true;
        }
    }
}
