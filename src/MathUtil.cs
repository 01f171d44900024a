using System;

namespace JalviRel
{
    /// <summary>
    /// 数学工具类
    /// </summary>
    public static class MathUtil
    {
        /// <summary>
        /// 四舍五入函数，使用MidpointRounding.AwayFromZero方法，避免出现Math.Round(0.085, 2) = 0.08这样的结果
        /// </summary>
        /// <param name="value">要执行四舍五入操作的值</param>
        /// <param name="digits">在返回值中的小数位数</param>
        /// <returns>执行四舍五入操作以后的值</returns>
        public static double Round(double value, int digits)
        {
            // AwayFromZero only changes exact midpoints; a double such as 0.085 may not be stored
            // exactly, so results still follow its binary value.
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 交换两个值类型的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        public static void Swap<T>(ref T value1, ref T value2) where T : struct /*值类型约束*/
        {
            T valueTemp = value1;
            value1 = value2;
            value2 = valueTemp;
        }
    }
}
