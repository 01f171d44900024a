namespace JalviRel
{
    /// <summary>
    /// 以文字键集合
    /// </summary>
    /// <typeparam name="T">値的类型</typeparam>
    public interface IKeyValueReadOnlyCollection<out T>
    {
        /// <summary>
        /// The out variance lets a collection of a derived value type be used as one of its base
        /// type.
        /// </summary>
        T this[string key] { get; }

        bool ContainsKey(string key);
    }
}
