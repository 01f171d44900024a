/*
 * Provides named GBK, GB18030 and UTF-32 encodings, a lookup from encoding name to encoding, and
 * character tables built once in the static constructor by decoding candidate byte sequences one
 * at a time. Each scan tries every two-byte code, and for GB18030 also two four-byte ranges. It
 * keeps only sequences that decode to exactly one char. It fills a sorted char list, a
 * code-to-char dictionary and a char-to-code dictionary. A code is the sequence's bytes packed
 * high byte first into a uint. The type initializer runs both scans before any member of the class
 * can be read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace JalviRel
{
    /// <summary>
    /// 对Encoding的操作扩展
    /// </summary>
    public static class EncodingExtend
    {
        /// <summary>
        /// Set in the static constructor to the same instance as GBK; no code shown assigns it
        /// again.
        /// </summary>
        public static Encoding Default { get; private set; }
        public static Encoding GBK { get; private set; }
        public static Encoding GB18030 { get; private set; }
        public static Encoding UTF32 { get; private set; }

        static EncodingExtend()
        {
            // Encoding.GetEncoding throws for a name the platform cannot supply; this call sits
            // outside the try below, so such a failure fails the whole type initializer.
            GBK = Encoding.GetEncoding("GBK");
            GB18030 = Encoding.GetEncoding("GB18030");
            // Little-endian, emits a byte order mark, and throws on invalid characters instead of
            // substituting them.
            UTF32 = new UTF32Encoding(false, true, true);

            Default = GBK;

            // A failure in either scan is printed and swallowed; the list of a scan that did not
            // finish stays null, and a failure in the GBK scan also skips the GB18030 scan.
            try
            {
                PrepareCharset_GBK();
                PrepareCharset_GB18030();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        #region CharSet And Dictionary

        /// <summary>
        /// Null until the matching scan completes; it is filled from a SortedSet, so its chars are
        /// unique and in ascending order.
        /// </summary>
        private static List<char> charset_GBK;
        private static List<char> charset_GB18030;
        /// <summary>
        /// Key is the byte sequence packed high byte first, e.g. bytes 129, 64 give (129 &lt;&lt;
        /// 8) + 64 = 33088.
        /// </summary>
        private static readonly Dictionary<uint, char> charsetDict_GBK = new Dictionary<uint, char>();
        /// <summary>
        /// When several codes decode to the same char, only the first one scanned is kept, which is
        /// the lowest because the scans run in ascending order; later Add calls throw and are
        /// swallowed.
        /// </summary>
        private static readonly Dictionary<char, uint> charsetRevertDict_GBK = new Dictionary<char, uint>();
        private static readonly Dictionary<uint, char> charsetDict_GB18030 = new Dictionary<uint, char>();
        private static readonly Dictionary<char, uint> charsetRevertDict_GB18030 = new Dictionary<char, uint>();

        /// <summary>
        /// Returns the field itself through a read-only interface; null if the GBK scan did not
        /// finish.
        /// </summary>
        public static IReadOnlyList<char> CharSet_GBK { get { return charset_GBK; } }
        public static IReadOnlyList<char> CharSet_GB18030 { get { return charset_GB18030; } }
        public static IReadOnlyDictionary<uint, char> CharSetDict_GBK { get { return charsetDict_GBK; } }
        public static IReadOnlyDictionary<uint, char> CharSetDict_GB18030 { get { return charsetDict_GB18030; } }
        public static IReadOnlyDictionary<char, uint> CharSetRevertDict_GBK { get { return charsetRevertDict_GBK; } }
        public static IReadOnlyDictionary<char, uint> CharSetRevertDict_GB18030 { get { return charsetRevertDict_GB18030; } }

        /// <summary>
        /// Tries every lead byte 129..254 with trail bytes 64..254 except 127, decoding each pair
        /// on its own.
        /// </summary>
        private static void PrepareCharset_GBK()
        {
            var charSetTemp = new SortedSet<char>();
            var bytes = new byte[2];
            var str = string.Empty;
            byte by1 = 0, by2 = 0, begin, end;
            var encoding = GBK;
            UInt32 dictIndex = 0;
            begin = 129;
            end = 254;
            for (by1 = begin; by1 <= end; by1++)
            {
                bytes[0] = by1;
                begin = 64;
                end = 254;
                // The increment is at the bottom of the body so trail byte 127 can be stepped
                // over; after 254 the byte becomes 255 and the loop ends, so the byte variable
                // never wraps to 0.
                for (by2 = begin; by2 <= end; )
                {
                    bytes[1] = by2;
                    try
                    {
                        str = encoding.GetString(bytes);
                        // Sequences that decode to zero chars or to several, a surrogate pair
                        // included, fail this test and are left out.
                        if (str.Length == 1)
                        {
                            dictIndex = ((uint)by1 << 8) + by2;
                            charSetTemp.Add(str[0]);
                            try { charsetDict_GBK.Add(dictIndex, str[0]); }
                            catch (Exception) { }
                            try { charsetRevertDict_GBK.Add(str[0], dictIndex); }
                            catch (Exception) { }
                        }
                    }
                    catch (ArgumentException)
                    {
                    }

                    by2++;
                    if (by2 == 127)
                    {
                        by2++;
                    }
                }
            }

            charset_GBK = charSetTemp.ToList();
        }

        /// <summary>
        /// Runs the same two-byte scan as GBK, but without skipping trail byte 127, and then scans
        /// the four-byte ranges.
        /// </summary>
        private static void PrepareCharset_GB18030()
        {
            var charSetTemp = new SortedSet<char>();
            var bytes = new byte[2];
            var str = string.Empty;
            byte by1 = 0, by2 = 0, begin, end;
            var encoding = GB18030;
            uint dictIndex = 0;
            begin = 129;
            end = 254;
            for (by1 = begin; by1 <= end; by1++)
            {
                bytes[0] = by1;
                begin = 64;
                end = 254;
                // After 254 the byte becomes 255, which ends the loop before the variable could
                // wrap back to 0.
                for (by2 = begin; by2 <= end; by2++)
                {
                    bytes[1] = by2;
                    try
                    {
                        str = encoding.GetString(bytes);
                        if (str.Length == 1)
                        {
                            dictIndex = ((uint)by1 << 8) + by2;
                            charSetTemp.Add(str[0]);
                            try { charsetDict_GB18030.Add(dictIndex, str[0]); }
                            catch (Exception) { }
                            try { charsetRevertDict_GB18030.Add(str[0], dictIndex); }
                            catch (Exception) { }
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }

            // Four-byte sequences are byte1, digit 48..57, byte 129..254, digit 48..57; two
            // first-byte ranges are scanned, 129..132 and 149..152.
            var fourBytes = new byte[4];
            byte by4_1 = 0, by4_2 = 0, by4_3 = 0, by4_4 = 0;
            str = string.Empty;
            by4_1 = 129;
            while (by4_1 <= 132)
            {
                fourBytes[0] = by4_1;
                by4_2 = 48;
                while (by4_2 <= 57)
                {
                    fourBytes[1] = by4_2;
                    by4_3 = 129;
                    while (by4_3 <= 254)
                    {
                        fourBytes[2] = by4_3;
                        by4_4 = 48;
                        while (by4_4 <= 57)
                        {
                            fourBytes[3] = by4_4;
                            try
                            {
                                str = encoding.GetString(fourBytes);
                                if (str.Length == 1)
                                {
                                    // Worked key: bytes 129, 48, 129, 48 pack to 2164260864 +
                                    // 3145728 + 33024 + 48 = 2167439664, which still fits a uint;
                                    // every four-byte key is larger than every two-byte key.
                                    dictIndex = ((uint)by4_1 << 24) + ((uint)by4_2 << 16) + ((uint)by4_3 << 8) + by4_4;
                                    charSetTemp.Add(str[0]);
                                    try { charsetDict_GB18030.Add(dictIndex, str[0]); }
                                    catch (Exception) { }
                                    try { charsetRevertDict_GB18030.Add(str[0], dictIndex); }
                                    catch (Exception) { }
                                }
                            }
                            catch (DecoderFallbackException) { }
                            catch (ArgumentException) { }

                            by4_4 += 1;
                        }
                        by4_3 += 1;
                    }
                    by4_2 += 1;
                }
                by4_1 += 1;
            }
            by4_1 = 149;
            while (by4_1 <= 152)
            {
                fourBytes[0] = by4_1;
                by4_2 = 48;
                while (by4_2 <= 57)
                {
                    fourBytes[1] = by4_2;
                    by4_3 = 129;
                    while (by4_3 <= 254)
                    {
                        fourBytes[2] = by4_3;
                        by4_4 = 48;
                        while (by4_4 <= 57)
                        {
                            fourBytes[3] = by4_4;
                            try
                            {
                                str = encoding.GetString(fourBytes);
                                if (str.Length == 1)
                                {
                                    dictIndex = ((uint)by4_1 << 24) + ((uint)by4_2 << 16) + ((uint)by4_3 << 8) + by4_4;
                                    charSetTemp.Add(str[0]);
                                    try { charsetDict_GB18030.Add(dictIndex, str[0]); }
                                    catch (Exception) { }
                                    try { charsetRevertDict_GB18030.Add(str[0], dictIndex); }
                                    catch (Exception) { }
                                }
                            }
                            catch (DecoderFallbackException) { }
                            catch (ArgumentException) { }

                            by4_4 += 1;
                        }
                        by4_3 += 1;
                    }
                    by4_2 += 1;
                }
                by4_1 += 1;
            }
            // Chars from two-byte and four-byte codes end up in one sorted list.
            charset_GB18030 = charSetTemp.ToList();
        }

        #endregion CharSet And Dictionary

        /// <summary>
        /// Trims and upper-cases the name to match the listed aliases, and the GB2312 spellings
        /// return the GBK instance. Any other name goes to Encoding.GetEncoding trimmed but in its
        /// original case, and that call throws for names it does not know. A null name throws at
        /// Trim.
        /// </summary>
        public static Encoding GetEncoding(string name)
        {
            name = name.Trim();
            switch (name.ToUpper())
            {
                case "UTF8":
                case "UTF-8":
                case "UTF_8":
                    return Encoding.UTF8;

                case "GBK":
                case "GB2312":
                case "GB-2312":
                case "GB_2312":
                    return GBK;

                case "GB18030":
                case "GB-18030":
                case "GB_18030":
                    return GB18030;

                case "UTF32":
                case "UTF-32":
                case "UTF_32":
                    return UTF32;

                default:
                    return Encoding.GetEncoding(name);
            }
        }
    }
}
