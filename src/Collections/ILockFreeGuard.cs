namespace JalviRel.Collections
{
    //! @brief ロックフリーアイテムが所属するリストを操作するためのインターフェイス。KeepLock呼出し時にnullでない場合にアンロックするために使用します。
    //! @version NW-8.10.1
    public interface ILockFreeItemBase
    {
        //! @brief ロックフリーアイテムのアンロック用メソッドです。
        //! @note このメソッドを直接使用しないでください。
        //! @version NW-8.10.1
        void Unlock();
    }
    //! @brief ロックフリーアイテムが所属するリストを操作するためのインターフェイス。KeepLock呼出し時にnullでない場合にアンロックするために使用します。
    //! @version NW-8.10.1
    public interface ILockFreeItem<out T> : ILockFreeItemBase
    {
        //! @brief ロックフリーで参照したデータを取得します。
        //! @version NW-8.10.1
        T Data { get; }
    }
    //! @brief ロックを保持してロックフリーで参照したデータを扱うIDisposableなインターフェイス
    //! @version NW-8.10.1
    public interface ILockFreeGuard<out T> : System.IDisposable
    {
        //! @brief ロックフリーで参照したデータを取得します。
        //! @version NW-8.10.1
        T Data { get; }
    }
}
