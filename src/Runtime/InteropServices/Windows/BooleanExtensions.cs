namespace JalviRel.Runtime.InteropServices.Windows
{
    /// <summary>
    /// bool 值 和 Interop.BOOLEAN<see cref="Interop.BOOLEAN"/> 互转
    /// </summary>
    internal static class BooleanExtensions
    {

        /// <summary>
        /// Interop.BOOLEAN;<see cref="Interop.BOOLEAN"/> 转 bool
        /// </summary>
        /// <param name="b"></param>
        public static bool IsTrue(this Interop.BOOLEAN b) => ((byte)b) != 0;

        /// <summary>
        /// Interop.BOOLEAN;<see cref="Interop.BOOLEAN"/> 转 bool
        /// </summary>
        /// <param name="b"></param>
        public static bool IsFalse(this Interop.BOOLEAN b) => b == Interop.BOOLEAN.FALSE; // only treat 0 as False

        /// <summary>
        /// bool 转 Interop.BOOLEAN;<see cref="Interop.BOOLEAN"/>
        /// </summary>
        /// <param name="b"></param>
        public static Interop.BOOLEAN ToBOOLEAN(this bool b) => (b ? Interop.BOOLEAN.TRUE : Interop.BOOLEAN.FALSE);
    }
}
