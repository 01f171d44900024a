namespace JalviRel.Threading
{
    /// <summary>
    /// 読み書きロック（排他制御）可能であることを表すインターフェース。使用する前にロックガードを取得してください。
    /// </summary>
    public interface IRWLockable
    {
        //! 自スレッドが読み込みロック中の場合に true を返す。
        bool InReadLock { get; }
        //! 自スレッドが書き込みロック中の場合に true を返す。
        bool InWriteLock { get; }

        //! ReadWriteLockを行う。Disposeが読み込みロックの解除。
        ReadLockGuard GetReadLockGuard();

        //! ReadWriteLockを行う。Disposeが書き込みロックの解除。
        WriteLockGuard GetWriteLockGuard();

        //! FIFOではないロックAPI。ロックを忘れる可能性があるので非推奨。
        void EnterReadLock();

        //! FIFOではないアンロックAPI。ロックを忘れる可能性があるので非推奨。
        void ExitReadLock();

        //! FIFOではないロックAPI。ロックを忘れる可能性があるので非推奨。
        void EnterWriteLock();

        //! FIFOではないアンロックAPI。ロックを忘れる可能性があるので非推奨。
        void ExitWriteLock();
    }
}
