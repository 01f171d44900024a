using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JalviRel
{
    /// <summary>
    /// 定义生成随机数的扩展
    /// </summary>
    public class RandomExtend
    {
        /// <summary> 包含大写字母和全部数字的字符集 </summary>
        private static readonly IReadOnlyList<Char> charSet_CharOrNum;

        /// <summary> 包含常规大小写字母的字符集 </summary>
        private static readonly IReadOnlyList<Char> charSet_Char;

        /// <summary> 仅包含大写字母和数字的字符集 </summary>
        private static readonly IReadOnlyList<Char> charSet_UpperCharOrNum;

        /// <summary> 仅包含小写字母和数字的字符集 </summary>
        private static readonly IReadOnlyList<Char> charSet_LowerCharOrNum;

        /// <summary>
        /// Built once for the type. charSet_CharOrNum holds A–Z, a–z, 0–9 in that order (62 chars).
        /// charSet_Char holds A–Z, a–z (52). The upper and lower sets hold their letters, then
        /// digits (36 each).
        /// </summary>
        static RandomExtend()
        {
            var charOrNumList = new List<char>();
            for (Char character = 'A'; character <= 'Z'; character++)
            {
                charOrNumList.Add(character);
            }

            for (Char character = 'a'; character <= 'z'; character++)
            {
                charOrNumList.Add(character);
            }

            for (Char character = '0'; character <= '9'; character++)
            {
                charOrNumList.Add(character);
            }

            charSet_CharOrNum = charOrNumList;

            var charList = new List<char>();
            for (Char character = 'A'; character <= 'Z'; character++)
            {
                charList.Add(character);
            }

            for (Char character = 'a'; character <= 'z'; character++)
            {
                charList.Add(character);
            }

            charSet_Char = charList;

            var upperCharOrNumList = new List<char>();
            for (Char character = 'A'; character <= 'Z'; character++)
            {
                upperCharOrNumList.Add(character);
            }

            for (Char character = '0'; character <= '9'; character++)
            {
                upperCharOrNumList.Add(character);
            }

            charSet_UpperCharOrNum = upperCharOrNumList;

            var lowerCharOrNumList = new List<char>();

            for (Char character = 'a'; character <= 'z'; character++)
            {
                lowerCharOrNumList.Add(character);
            }

            for (Char character = '0'; character <= '9'; character++)
            {
                lowerCharOrNumList.Add(character);
            }

            charSet_LowerCharOrNum = lowerCharOrNumList;
        }

        /// <summary> 随机字符构建器 </summary>
        private readonly Random randomBuilder;

        /// <summary> 实例化 <see cref="RandomExtend" /> 类型 </summary>
        public RandomExtend()
        {
            // Each instance owns its own generator. The parameterless Random constructor seeds
            // from the system clock, so instances created within the same tick can produce the
            // same sequence.
            this.randomBuilder = new Random();
        }

        /// <summary> 从当前随机数生成器序列返回一个随机数 </summary>
        /// <returns> 32 位带符号整数 </returns>
        public int GetRandomInt()
        {
            // Returns 0 through int.MaxValue - 1, never a negative value.
            return this.randomBuilder.Next();
        }

        /// <summary> 返回一个介于下限和上限间的随机数 </summary>
        /// <param name="minValue"> 生成的随机数可以取的最小值。 <paramref name="minValue" /> 包含在内 </param>
        /// <param name="maxValue"> 生成的随机数可以取的最大值。 <paramref name="maxValue" /> 排除在外 </param>
        /// <returns> 大于等于参数 <paramref name="minValue" /> ，但小于参数 <paramref name="maxValue" /> 的指定范围中的任意数值 </returns>
        public int GetRandomInt(int minValue, int maxValue)
        {
            // Reversed bounds are swapped, but the larger bound stays exclusive: (5, 2) yields 2,
            // 3 or 4. Equal bounds always return that value.
            if (minValue > maxValue)
            {
                MathUtil.Swap(ref minValue, ref maxValue);
            }

            return this.randomBuilder.Next(minValue, maxValue);
        }

        /// <summary> 从当前随机数生成器序列返回一个随机数 </summary>
        /// <returns> 1 字节无符号整数 </returns>
        public byte GetRandomByte()
        {
            // 256 is exclusive, so the value lies in 0 to 255 and the cast loses nothing.
            return (byte)this.randomBuilder.Next(0, 256);
        }

        /// <summary> 返回一个介于下限和上限间的随机数 </summary>
        /// <param name="minValue"> 生成的随机数可以取的最小值。 <paramref name="minValue" /> 包含在内 </param>
        /// <param name="maxValue"> 生成的随机数可以取的最大值。 <paramref name="maxValue" /> 排除在外 </param>
        /// <returns> 大于等于参数 <paramref name="minValue" /> ，但小于参数 <paramref name="maxValue" /> 的指定范围中的任意数值 </returns>
        public byte GetRandomByte(byte minValue, byte maxValue)
        {
            // Same swap rule as the int overload.
            if (minValue > maxValue)
            {
                MathUtil.Swap(ref minValue, ref maxValue);
            }

            // The upper bound is exclusive, so this overload can never return 255.
            return (byte)this.randomBuilder.Next(minValue, maxValue);
        }

        /// <summary> 返回一个介于下限和上限间的随机字符 </summary>
        /// <param name="minValue"> 生成的随机数可以取的最小值。 <paramref name="minValue" /> 包含在内 </param>
        /// <param name="maxValue"> 生成的随机数可以取的最大值。 <paramref name="maxValue" /> 排除在外 </param>
        /// <returns> 大于等于参数 <paramref name="minValue" /> ，但小于参数 <paramref name="maxValue" /> 的指定范围中的任意字符 </returns>
        public char GetRandomChar(char minValue, char maxValue)
        {
            // Same swap rule as the int overload.
            if (minValue > maxValue)
            {
                MathUtil.Swap(ref minValue, ref maxValue);
            }

            // The char bounds widen to int implicitly; the result is a UTF-16 code unit in
            // [minValue, maxValue).
            return (char)this.randomBuilder.Next(minValue, maxValue);
        }

        /// <summary> 从指定的字符集中返回一个随机字符 </summary>
        /// <param name="charset"> 指定的字符集 </param>
        /// <returns> 字符串，其中包含指定字符集内的随机字符 </returns>
        public char GetRandomCharFromSet(IReadOnlyList<char> charset)
        {
            // An empty set makes Next(0, 0) return 0, so the indexer that follows fails; a null
            // set fails on Count.
            var index = this.randomBuilder.Next(0, charset.Count);
            return charset[index];
        }

        /// <summary> 从指定的字符集中返回一个长度为 <paramref name="count" /> 的随机字符串 </summary>
        /// <param name="charset"> 指定的字符集 </param>
        /// <param name="count"> 长度 </param>
        /// <returns> 字符串，其中包含指定字符集内的随机字符 </returns>
        public string GetRandomStringFromSet(IReadOnlyList<char> charset, int count)
        {
            var temp = new StringBuilder();
            var index = 0;
            // A count of zero or less gives an empty string.
            for (int i = 0; i < count; i++)
            {
                // Each position is drawn independently, so 8 draws from the 62-char set give 62^8
                // possible strings.
                index = this.randomBuilder.Next(0, charset.Count);
                temp.Append(charset[index]);
            }

            return temp.ToString();
        }

        /// <summary> 从 <see cref="charSet_CharOrNum" /> 中返回一个随机字符 </summary>
        /// <returns> 从 <see cref="charSet_CharOrNum" /> 中返回一个随机字符 </returns>
        public char GetRandomChar_CharOrNum()
        {
            return this.GetRandomCharFromSet(charSet_CharOrNum);
        }

        /// <summary> 从 <see cref="charSet_Char" /> 中返回一个随机字符 </summary>
        /// <returns> 从 <see cref="charSet_Char" /> 中返回一个随机字符 </returns>
        public char GetRandomChar_Char()
        {
            return this.GetRandomCharFromSet(charSet_Char);
        }

        /// <summary> 从 <see cref="charSet_UpperCharOrNum" /> 中返回一个随机字符 </summary>
        /// <returns> 从 <see cref="charSet_UpperCharOrNum" /> 中返回一个随机字符 </returns>
        public char GetRandomChar_UpperCharOrNum()
        {
            return this.GetRandomCharFromSet(charSet_UpperCharOrNum);
        }

        /// <summary> 从 <see cref="charSet_LowerCharOrNum" /> 中返回一个随机字符 </summary>
        /// <returns> 从 <see cref="charSet_LowerCharOrNum" /> 中返回一个随机字符 </returns>
        public char GetRandomChar_LowerCharOrNum()
        {
            return this.GetRandomCharFromSet(charSet_LowerCharOrNum);
        }

        /// <summary> 从 <see cref="EncodingExtend.CharSet_GBK" /> 中返回一个随机字符 </summary>
        /// <returns> 从 <see cref="EncodingExtend.CharSet_GBK" /> 中返回一个随机字符 </returns>
        public char GetRandomChar_GBK()
        {
            return this.GetRandomCharFromSet(EncodingExtend.CharSet_GBK);
        }

        /// <summary> 从 <see cref="EncodingExtend.CharSet_GB18030" /> 中返回一个随机字符 </summary>
        /// <returns> 从 <see cref="EncodingExtend.CharSet_GB18030" /> 中返回一个随机字符 </returns>
        public char GetRandomChar_GB18030()
        {
            return this.GetRandomCharFromSet(EncodingExtend.CharSet_GB18030);
        }

        /// <summary> 返回 0 到 1.0 之间的随机数 </summary>
        /// <returns> 大于等于 0.0 且小于 1.0 的双精度浮点数 </returns>
        public double GetRandomDouble()
        {
            return this.randomBuilder.NextDouble();
        }

        /// <summary> 返回一个介于下限和上限间的随机数 </summary>
        /// <param name="minValue"> 生成的随机数可以取的最小值。 <paramref name="minValue" /> 包含在内 </param>
        /// <param name="maxValue"> 生成的随机数可以取的最大值。 <paramref name="maxValue" /> 排除在外 </param>
        /// <returns> 大于等于参数 <paramref name="minValue" /> ，但小于参数 <paramref name="maxValue" /> 的指定范围间的任意数值 </returns>
        public double GetRandomDouble(double minValue, double maxValue)
        {
            // Same swap rule as the int overload.
            if (minValue > maxValue)
            {
                MathUtil.Swap(ref minValue, ref maxValue);
            }

            // Scales the [0, 1) sample onto the range: with bounds 2 and 5, a sample of 0.5 gives
            // 0.5 * 3 + 2 = 3.5.
            return this.randomBuilder.NextDouble() * (maxValue - minValue) + minValue;
        }
    }
}
