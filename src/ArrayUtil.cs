/*
 * Static helpers that share no state and can be called in any order. One makes a deep copy of an
 * object by serializing it to binary and reading it back. One resizes a one-dimensional array and
 * keeps its leading elements. One joins strings with a separator.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Text;

namespace JalviRel
{
    /// <summary>
    /// 数组工具类。
    /// </summary>
    public class ArrayUtil
    {
        /// <summary>
        /// 深层复制类的一个实例。
        /// </summary>
        /// <param name="realObject">要复制的类的实例。</param>
        /// <returns>复制出的类。</returns>
        public static object Clone(object realObject)
        {
            // The object graph is written to an in-memory stream and read back, so realObject and
            // everything it references must be serializable, or Serialize throws. The finally
            // still closes the stream in that case.
            Stream stream = new MemoryStream();
            object retval = null;
            try
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, realObject);
                // Rewinding is needed because Serialize leaves the position at the end, where
                // Deserialize would find nothing to read.
                stream.Seek(0, SeekOrigin.Begin);
                retval = formatter.Deserialize(stream);
            }
            finally
            {
                stream.Close();
            }

            return retval;
        }

        /// <summary>
        /// 类似VB 的ReDim，创建一个新数组，复制原数组中的数据，然后返回新数组。
        /// </summary>
        /// <param name="array">原来的数组。</param>
        /// <param name="newLength">新数组的长度。</param>
        /// <returns>复制了原数组中数据的新数组。</returns>
        public static System.Array ReDim(System.Array array, int newLength)
        {
            if (array == null) throw new ArgumentNullException("array");
            if (array.Rank != 1) throw new ArgumentException("要求1维数组", "array");
            if (newLength <= 0) throw new ArgumentOutOfRangeException("newLength", "要求正数");

            // When the length does not change, the very same array instance is returned, not a
            // copy, so writes to the result also change the input.
            if (newLength == array.Length) return array;

            Type elementType = array.GetType().GetElementType();
            // The new array has the input's element type, and Copy moves min(old, new) items. For
            // example, a length 5 array resized to 3 keeps items 0 to 2, and resized to 8 it
            // leaves items 5 to 7 at their default value.
            System.Array result = System.Array.CreateInstance(elementType, newLength);
            System.Array.Copy(array, 0, result, 0, Math.Min(array.Length, newLength));

            return result;
        }

        /// <summary>
        /// 先将集合转化为字符串，再将字符串拼接起来
        /// </summary>
        public static string ToString(IList<string> list, string split = ",")
        {
            // A single item is returned as it is, and an empty list falls through the loop to an
            // empty string. For example, ["a","b","c"] becomes "a,b,c".
            if (list.Count == 1) return list[0];

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                sb.Append(list[i]);
                if (i < list.Count - 1)
                    sb.Append(split);
            }
            return sb.ToString();
        }
    }
}
