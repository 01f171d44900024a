namespace JalviRel.Data
{
    /// <summary>
    /// テキスト値のトリムモード
    /// </summary>
    public enum TextValueTrimMode
    {
        /// <summary>
        /// トリムしない
        /// </summary>
        None,
        /// <summary>
        /// 左側のみトリムする
        /// </summary>
        Left,
        /// <summary>
        /// 右側のみトリムする
        /// </summary>
        Right,
        /// <summary>
        /// 両側トリムする
        /// </summary>
        All
    }
}
