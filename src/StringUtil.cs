namespace JalviRel
{
    /// <summary>
    /// 字符串工具类
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// 浮点数转为固定小数位数的字符串，按 MathUtil.Round 四舍五入，如 (3.14159, 2) 得 "3.14"
        /// </summary>
        public static string FloatToString(double value, int scale)
        {
            return MathUtil.Round(value, scale).ToString("F" + scale);
        }
    }
}
