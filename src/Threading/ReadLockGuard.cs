/*
 * Holds a read lock on a ReaderWriterLockSlim from construction until Free or Dispose. The lock is
 * entered in the constructor, so the guard must be created on the thread that will release it.
 */
using System;
using System.Threading;

namespace JalviRel.Threading
{
    public class ReadLockGuard : IDisposable
    {
        private bool _disposed = false;

        private ReaderWriterLockSlim _lockObj;
        public ReadLockGuard(ReaderWriterLockSlim lockObj)
        {
            this._lockObj = lockObj;
            this._lockObj.EnterReadLock();
        }
        ~ReadLockGuard()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (this._disposed)
                return;
            // A reader-writer lock can only be exited by the thread that entered it, so the
            // finalizer thread leaves it alone.
            if (disposing)
            {
                this.Free();
            }
            this._disposed = true;
        }
        /// <summary>
        /// Exits the read lock once and clears the field, so a later Free or Dispose does nothing.
        /// </summary>
        public void Free()
        {
            if (this._lockObj != null)
            {
                this._lockObj.ExitReadLock();
                this._lockObj = null;
            }
        }
    }
}
