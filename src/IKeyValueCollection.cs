namespace JalviRel
{
    /// <summary>
    /// 以文字键集合
    /// </summary>
    /// <typeparam name="T">値的类型</typeparam>
    public interface IKeyValueCollection<T>
    {
        /// <summary>
        /// String-keyed indexer; ContainsKey lets a caller test for a key before reading it.
        /// </summary>
        T this[string key] { get; set; }

        bool ContainsKey(string key);
    }
}
