/*
 * Adds reader-writer locking to an existing ICollection<T>, using a lock that belongs to another
 * object. Every member except IsReadOnly enters ownerObj's read or write lock around one call to
 * targetCollection and leaves it in finally. Because the lock lives on the owner, the owner and
 * any number of wrappers over its collections share one lock, and their changes run one at a time.
 * The wrapper neither copies nor owns the collection, and code that changes targetCollection
 * directly does not take the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using JalviRel.Threading;

namespace JalviRel.Collections
{
    public class RWLockCollectionWrapper<T> : ICollection<T>, IReadOnlyCollection<T>
    {
        /// <summary>
        /// Supplies the lock; the wrapper only enters and exits it and never creates or disposes
        /// it.
        /// </summary>
        IRWLockable ownerObj;
        ICollection<T> targetCollection;

        public virtual int Count
        {
            get
            {
                try
                {
                    this.ownerObj.EnterReadLock();
                    return this.targetCollection.Count;
                }
                finally
                {
                    this.ownerObj.ExitReadLock();
                }
            }
        }

        public virtual bool IsReadOnly
        {
            get
            {
                return this.targetCollection.IsReadOnly;
            }
        }

        /// <summary>
        /// Neither argument is checked; a null one throws only when a member first uses it.
        /// </summary>
        public RWLockCollectionWrapper(IRWLockable obj, ICollection<T> collection)
        {
            this.ownerObj = obj;
            this.targetCollection = collection;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public virtual IEnumerator<T> GetEnumerator()
        {
            try
            {
                this.ownerObj.EnterReadLock();
                // Because targetCollection is typed ICollection<T>, the ICollection overload is
                // chosen, which copies into an array under the owner's read lock. Enumeration then
                // runs over that copy, and later changes do not affect it.
                return new RWLockEnumerator<T>(this.targetCollection);
            }
            finally
            {
                this.ownerObj.ExitReadLock();
            }
        }

        public virtual void Add(T item)
        {
            try
            {
                this.ownerObj.EnterWriteLock();
                this.targetCollection.Add(item);
            }
            finally
            {
                this.ownerObj.ExitWriteLock();
            }
        }

        public virtual void Clear()
        {
            try
            {
                this.ownerObj.EnterWriteLock();
                this.targetCollection.Clear();
            }
            finally
            {
                this.ownerObj.ExitWriteLock();
            }
        }

        public virtual bool Contains(T item)
        {
            try
            {
                this.ownerObj.EnterReadLock();
                return this.targetCollection.Contains(item);
            }
            finally
            {
                this.ownerObj.ExitReadLock();
            }
        }

        public virtual void CopyTo(T[] array, int arrayIndex)
        {
            try
            {
                this.ownerObj.EnterReadLock();
                // Throws from the collection if array is too small; the finally still releases the
                // read lock.
                this.targetCollection.CopyTo(array, arrayIndex);
            }
            finally
            {
                this.ownerObj.ExitReadLock();
            }
        }

        public virtual bool Remove(T item)
        {
            try
            {
                this.ownerObj.EnterWriteLock();
                return this.targetCollection.Remove(item);
            }
            finally
            {
                this.ownerObj.ExitWriteLock();
            }
        }
    }
}
