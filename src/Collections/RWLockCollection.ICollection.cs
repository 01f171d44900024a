/*
 * Implements the ICollection<T> members of RWLockCollection by wrapping each call to
 * baseCollection in collectionLock: reads take the read side, changes take the write side, and
 * each lock is released in a finally block. Count, Clear and Clear(finalizeFunc) check disposed
 * first and do nothing once it is set. The Unsafe methods touch baseCollection with no lock, so
 * they fit only where the caller already keeps other threads out.
 */
using System;
using System.Collections.Generic;

using JalviRel.Threading;

namespace JalviRel.Collections
{
    public partial class RWLockCollection<T, TCollection>
    {
        public virtual int Count
        {
            get
            {
                // After disposal Count returns 0 without touching the lock.
                if(disposed)
                    return 0;

                try
                {
                    collectionLock.EnterReadLock();
                    return baseCollection.Count;
                }
                finally
                {
                    collectionLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// A plain settable flag; no method here checks it, so Add and Remove still change the
        /// collection when it is true.
        /// </summary>
        public virtual bool IsReadOnly { get; set; }


        public virtual void Add(T item)
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.Add(item);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        public virtual void Clear()
        {
            if (disposed)
                return;

            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.Clear();
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        public virtual void Clear(Action<T> finalizeFunc)
        {
            if (disposed)
                return;

            try
            {
                collectionLock.EnterWriteLock();

                // finalizeFunc runs for every item under the write lock before any is removed; if
                // it throws, the remaining items are skipped, nothing is cleared, and the finally
                // still releases the lock.
                foreach (T item in baseCollection)
                {
                    finalizeFunc(item);
                }

                baseCollection.Clear();
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        public virtual void CopyTo(T[] array)
        {
            try
            {
                collectionLock.EnterReadLock();
                // Same as CopyTo(array, 0).
                baseCollection.CopyTo(array, 0);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual void CopyTo(T[] array, int arrayIndex)
        {
            try
            {
                collectionLock.EnterReadLock();
                baseCollection.CopyTo(array, arrayIndex);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual bool Remove(T item)
        {
            try
            {
                collectionLock.EnterWriteLock();
                return baseCollection.Remove(item);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        public override int UnsafeGetCount()
        {
            // Reads Count without the lock, so the value may already be out of date if another
            // thread is changing the collection.
            return baseCollection.Count;
        }

        public virtual void UnsafeAdd(T item)
        {
            baseCollection.Add(item);
        }

        public virtual void UnsafeClear()
        {
            baseCollection.Clear();
        }
    }
}
