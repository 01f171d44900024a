/*
 * Keeps a pool of values that many threads borrow one at a time. Each value sits in an item with a
 * busy flag, and a thread owns an item only after TryLock sets that flag. Two lists hold the
 * values and their items at the same indexes; Add, Remove and Clear change both under the write
 * side of one ReaderWriterLockSlim, while lookups and searches hold its read side. GetItem waits
 * on one index, and GetAvailableItem scans from a random index for any free item, retrying each
 * millisecond until its round count runs out. Unlock, or disposing the guard from the WithGuard
 * variant, frees the item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using JalviRel.Threading;

namespace JalviRel.Collections
{
    /// <summary>
    /// 포화상태에서 Any스레드가 접근하는 컬렉션
    /// </summary>
    public class LockFreeCollection<T>
        : ICollection<T>, IReadOnlyCollection<T>, IDisposable
    {
        /// <summary>
        /// Set once Dispose has run, so a second Dispose or the finalizer does not clear the lists
        /// again.
        /// </summary>
        bool disposed;
        /// <summary>
        /// Values in insertion order; index i here always matches index i in itemList, which Remove
        /// relies on when it finds the index by value.
        /// </summary>
        List<T> dataList;
        /// <summary>
        /// Items carrying the busy flag for each value; the search methods hand these out and leave
        /// them in the list.
        /// </summary>
        List<LockFreeCollectionItem> itemList;
        /// <summary>
        /// Clear, Add and Remove hold its write lock, so changes run one at a time; readers hold
        /// its read lock from WaitForModify to ExitReadMode, so no change runs while they read.
        /// </summary>
        ReaderWriterLockSlim modifyLock;
        /// <summary>
        /// Shared by every search to pick a start index; System.Random is not thread-safe, so each
        /// use locks on it.
        /// </summary>
        Random random;
        
        #region StatusProperty
        public int Count { get { return itemList.Count; } }
        public bool IsReadOnly { get { return false; } }
        #endregion


        #region Private collection item
        /// <summary>
        /// Pairs one value with a busy flag; a borrowed item stays in the list, so ownership is
        /// marked by the flag, not by removal.
        /// </summary>
        private class LockFreeCollectionItem : ILockFreeItem<T>, ILockFreeItemBase
        {
            public T Data { get; private set; }

            public AtomicBool Used { get; private set; }

            public LockFreeCollectionItem(T data)
            {
                this.Data = data;
                this.Used = new AtomicBool(false);
            }

            /// <summary>
            /// Returns true when Used.CompareExchange(true, false) returns false; every search
            /// treats true as owning the item and stops there, so the owner must call Unlock or
            /// dispose a guard before others can take it.
            /// </summary>
            public bool TryLock()
            {
                return !Used.CompareExchange(true, false);
            }

            public void Unlock()
            {
                // Clears the flag without checking who set it, so only the thread that holds the
                // item should call it.
                Used.Set(false);
            }
        }
        #endregion

        #region Private collection guard
        /// <summary>
        /// Wraps a borrowed item so a using block returns it: Dispose, or the finalizer if Dispose
        /// is never called, runs Unlock once.
        /// </summary>
        private class LockFreeGuard : ILockFreeGuard<T>
        {
            private bool disposed;
            
            public LockFreeCollectionItem Item { get; private set; }
            public T Data
            {
                get { return Item.Data; }
            }

            public LockFreeGuard(LockFreeCollectionItem item)
            {
                Item = item;
            }

            ~LockFreeGuard()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                // This flag keeps Unlock from running a second time when Dispose is called again.
                if (disposed)
                    return;

                if (disposing)
                {

                }

                Item.Unlock();

                disposed = true;
            }
        }
        #endregion


        public LockFreeCollection()
        {
            dataList = new List<T>();
            itemList = new List<LockFreeCollectionItem>();
            modifyLock = new ReaderWriterLockSlim();
            random = new Random();
        }

        /// <summary>
        /// capacity only presizes both lists; Count still starts at 0.
        /// </summary>
        public LockFreeCollection(int capacity)
        {
            dataList = new List<T>(capacity);
            itemList = new List<LockFreeCollectionItem>(capacity);
            modifyLock = new ReaderWriterLockSlim();
            random = new Random();
        }

        ~LockFreeCollection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {

            }

            // Clear takes the write lock, so disposal waits until readers in progress have left.
            Clear();

            disposed = true;
        }

        //////////////////////////////////////////////////////////////////////////////
        #region File Section : Core Functions

        protected void EnterModifyMode()
        {
            modifyLock.EnterWriteLock();
        }

        protected void ExitModifyMode()
        {
            modifyLock.ExitWriteLock();
        }

        /// <summary>
        /// Waits until no change is in progress and keeps changes out until ExitReadMode.
        /// </summary>
        protected void WaitForModify()
        {
            modifyLock.EnterReadLock();
        }

        protected void ExitReadMode()
        {
            modifyLock.ExitReadLock();
        }
        #endregion

        //////////////////////////////////////////////////////////////////////////////
        #region Section : Collection utility


        protected virtual void ClearInternal()
        {
            // Virtual so a subclass can reset more state; it runs under the write lock taken by
            // Clear and must empty both lists together to keep their indexes paired.
            itemList.Clear();
            dataList.Clear();
        }

        public void Clear()
        {
            try
            {
                // The finally block releases the write lock even if ClearInternal throws, so
                // readers cannot stay blocked.
                EnterModifyMode();
                ClearInternal();
            }
            finally
            {
                ExitModifyMode();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            WaitForModify();
            try
            {
                // Enumerates a copy taken under the read lock, so a later Add, Remove or Clear
                // does not affect it.
                return new RWLockEnumerator<T>(dataList);
            }
            finally
            {
                ExitReadMode();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(T item)
        {
            WaitForModify();
            try
            {
                // List.Contains compares with the default equality of T.
                return dataList.Contains(item);
            }
            finally
            {
                ExitReadMode();
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            WaitForModify();
            try
            {
                // array needs room for every value from arrayIndex on, or List.CopyTo throws; the
                // finally still releases the read lock.
                dataList.CopyTo(array, arrayIndex);
            }
            finally
            {
                ExitReadMode();
            }
        }

        public bool Remove(T item)
        {
            try
            {
                EnterModifyMode();

                // IndexOf finds the first equal value, so with duplicates only the earliest copy
                // goes; the same index is then removed from itemList to keep the two lists paired.
                int index = dataList.IndexOf(item);
                if (index < 0)
                    return false;

                itemList.RemoveAt(index);
                dataList.RemoveAt(index);
                return true;
            }
            finally
            {
                ExitModifyMode();
            }
        }

        public void Add(T data)
        {
            try
            {
                EnterModifyMode();

                // A new item starts with its flag clear, so the next search can hand it out.
                LockFreeCollectionItem item = new LockFreeCollectionItem(data);
                this.itemList.Add(item);
                this.dataList.Add(data);
            }
            finally
            {
                ExitModifyMode();
            }
        }
        #endregion



        //////////////////////////////////////////////////////////////////////////////
        #region Section : Load Balancing Utility

        public ILockFreeItem<T> GetItem(int index)
        {
            // The default wait is 120000 one-millisecond rounds.
            return GetItem(index, 120000);
        }

        public ILockFreeItem<T> GetItem(int index, int timeout)
        {
            LockFreeCollectionItem item;
            WaitForModify();
            try
            {
                // The list indexer throws for an index outside 0..Count-1; the finally still
                // releases the read lock.
                item = itemList[index];
            }
            finally
            {
                ExitReadMode();
            }

            // The read lock is already released here, so writers are not blocked while this loop
            // waits on the flag. timeout counts rounds of Thread.Sleep(1), so the real wait can
            // exceed timeout milliseconds when the timer is coarse.
            int t = 0;
            while (!item.TryLock())
            {
                Thread.Sleep(1);
                t++;
                if (t > timeout)
                {
                    throw new TimeoutException("操作超时[GetItem]");
                }
            }
            
            return item;
        }

        public ILockFreeItem<T> GetAvailableItem()
        {
            return GetAvailableItem(180000); // 3분 대기
        }

        /// <summary>
        /// Each round takes the read lock, tries every item once starting at a random index and
        /// returns the first it locks; if none is free it releases the lock, sleeps 1 ms and
        /// retries, throwing TimeoutException after timeout rounds. A timeout of 0 or less throws
        /// at once.
        /// </summary>
        public ILockFreeItem<T> GetAvailableItem(int timeout)
        {
            int t = 0;
            LockFreeCollectionItem item = null;

            while (t < timeout)
            {
                WaitForModify();
                try
                {
                    // Count is read each round under the read lock, so items added or removed
                    // while the call waits are seen. When the pool is empty, Next(0, 0) returns 0,
                    // no loop visits an item, and the call sleeps through every round before
                    // throwing.
                    int count = itemList.Count;
                    int endPos;
                    lock (random) endPos = random.Next(0, count);

                    // Example with count 5: endPos 2 visits 2, 3, 4 then 0, 1; endPos 3 visits 3,
                    // 2, 1, 0 then 4. Either way each index is tried exactly once per round.
                    if (endPos % 2 == 0) // 짝수이면순차 탐색
                    {
                        for (int i = endPos; i < count; ++i)
                        {
                            item = itemList[i];

                            if (item.TryLock())
                            {
                                // Returning inside try still runs the finally, so the read lock is
                                // released while the item stays locked for the caller.
                                return item;
                            }
                        }

                        for (int i = 0; i < endPos; ++i)
                        {
                            item = itemList[i];

                            if (item.TryLock())
                            {
                                return item;
                            }
                        }
                    }
                    else // 홀수이면 역순 탐색
                    {
                        for (int i = endPos; i >= 0; --i)
                        {
                            item = itemList[i];

                            if (item.TryLock())
                            {
                                return item;
                            }
                        }

                        for (int i = count - 1; i > endPos; --i)
                        {
                            item = itemList[i];

                            if (item.TryLock())
                            {
                                return item;
                            }
                        }
                    }
                }
                finally
                {
                    ExitReadMode();
                }
                
                // Sleeping after the read lock is released lets waiting writers enter between
                // rounds.
                Thread.Sleep(1);
                t++;
            }

            throw new TimeoutException("操作超时[GetAvailableItem]");
        }

        public ILockFreeGuard<T> GetAvailableItemWithGuard()
        {
            return GetAvailableItemWithGuard(180000);
        }

        /// <summary>
        /// Same search as GetAvailableItem, but the found item is wrapped in a LockFreeGuard, so
        /// disposing the guard unlocks it.
        /// </summary>
        public ILockFreeGuard<T> GetAvailableItemWithGuard(int timeout)
        {
            int t = 0;
            LockFreeCollectionItem item = null;

            while (t < timeout)
            {
                WaitForModify();
                try
                {
                    int count = itemList.Count;
                    int endPos;
                    lock (random) endPos = random.Next(0, count);

                    if (endPos % 2 == 0) // 짝수이면순차 탐색
                    {
                        for (int i = endPos; i < count; ++i)
                        {
                            item = itemList[i];

                            if (item.TryLock())
                            {
                                return new LockFreeGuard(item);
                            }
                        }

                        for (int i = 0; i < endPos; ++i)
                        {
                            item = itemList[i];

                            if (item.TryLock())
                            {
                                return new LockFreeGuard(item);
                            }
                        }
                    }
                    else // 홀수이면 역순 탐색
                    {
                        for (int i = endPos; i >= 0; --i)
                        {
                            item = itemList[i];

                            if (item.TryLock())
                            {
                                return new LockFreeGuard(item);
                            }
                        }

                        for (int i = count - 1; i > endPos; --i)
                        {
                            item = itemList[i];

                            if (item.TryLock())
                            {
                                return new LockFreeGuard(item);
                            }
                        }
                    }
                }
                finally
                {
                    ExitReadMode();
                }
                
                Thread.Sleep(1);
                t++;
            }

            throw new TimeoutException("操作超时[GetAvailableItemWithGuard]");
        }
        #endregion
    }
}
