using System;
using System.Collections.Generic;

namespace JalviRel.Collections
{
    //! @brief 読み書きロックで保護されたリストです。
    //! @tparam T コレクションの要素の型。
    //! @version NW-8.9.0
    public class RWLockList<T> : RWLockCollection<T, List<T>>, IList<T>, IReadOnlyList<T>
    {
        /// <summary>
        /// A default of 256 means an empty list still reserves room for 256 elements before its
        /// first reallocation.
        /// </summary>
        public RWLockList() : this(256)
        {
        }

        public RWLockList(int capacity)
        {
            // Each constructor sets the backing list; every other member dereferences it without a
            // null check.
            baseCollection = new List<T>(capacity);
        }

        public RWLockList(IEnumerable<T> collection)
        {
            // The source sequence is copied into a new list, so later changes to it do not reach
            // this instance.
            baseCollection = new List<T>(collection);
        }

        //! @brief このインスタンスを破棄します。
        //! @version NW-8.9.0
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The null check lets Dispose run twice without throwing; after disposal every
                // member that uses the list throws NullReferenceException.
                if (baseCollection != null)
                {
                    // Clear drops element references before the list is released.
                    baseCollection.Clear();
                    baseCollection = null;
                }
            }
            finally
            {
                // Base disposal runs in finally so it still happens if clearing throws.
                base.Dispose(disposing);
            }
        }

        //! @brief 要素を反復処理する列挙子を返します。
        //! @return 要素を反復処理する IEnumerator<T> 。
        //! @version NW-8.9.0
        public override IEnumerator<T> GetEnumerator()
        {
            try
            {
                // The read lock is held only while the enumerator is built, not for the whole
                // iteration, so the enumerator must not rely on the lock to block writers.
                EnterReadLock();
                return new RWLockEnumerator<T>(baseCollection);
            }
            finally
            {
                ExitReadLock();
            }
        }

        #region IList

        //! @brief リストの内部データ配列の容量を取得または設定します。
        //! @details リストの内部データ配列の容量を取得します。もしくは変更します。
        //!
        //!  リストの内部データ配列の容量を取得します。値 Capacity は、リストのデータ配列に保持可能なデータの数、
        //! つまり、リストの容量を再配置することなく追加可能なデータ数を表します。
        //! リストに要素を追加するとき、必要に応じて Capacity が自動的に増加されます。
        //!
        //!  リストの内部データ配列の容量を変更した場合、変更を反映するためにリストは内部データ配列を再アロケートし、
        //! コレクション内のデータをコピーします。
        //!
        //!  要素数より小さい値を設定すると ArgumentOutOfRangeException がスローされます。
        //! @return Capacity は、この内部データ配列が保持可能な要素の数を返します。
        //! @sa Add
        //! @version NW-8.9.0
        public virtual int Capacity
        {
            get
            {
                try
                {
                    collectionLock.EnterReadLock();
                    // Reading Capacity still takes the lock because a concurrent Add may
                    // reallocate the backing array.
                    return baseCollection.Capacity;
                }
                finally
                {
                    collectionLock.ExitReadLock();
                }
            }
            set
            {
                try
                {
                    // Setting Capacity reallocates and copies the array, so it needs the write
                    // lock; a value below Count throws ArgumentOutOfRangeException and the lock is
                    // still released.
                    collectionLock.EnterWriteLock();
                    baseCollection.Capacity = value;
                }
                finally
                {
                    collectionLock.ExitWriteLock();
                }
            }
        }

        //! @brief 指定したインデックスにある要素を取得または設定します。
        //! @param index 取得または設定する要素の、０から始まるインデックス。
        //! @return 指定したインデックスにある要素。
        //! @sa Add
        //! @version NW-8.9.0
        public virtual T this[int index]
        {
            get
            {
                try
                {
                    collectionLock.EnterReadLock();
                    // An index outside 0..Count-1 throws ArgumentOutOfRangeException; use TryGet
                    // to avoid the exception.
                    return baseCollection[index];
                }
                finally
                {
                    collectionLock.ExitReadLock();
                }
            }
            set
            {
                try
                {
                    collectionLock.EnterWriteLock();
                    baseCollection[index] = value;
                }
                finally
                {
                    collectionLock.ExitWriteLock();
                }
            }
        }

        //! @brief 指定したdelegateを各要素に対して実行します。
        //! @param action action(t)形式のdelegate。
        //! @version NW-8.9.0
        public virtual void ForEach(Action<T> action)
        {
            try
            {
                // The read lock is held for every callback, so a callback that calls a writing
                // method on this list on the same thread throws or blocks, depending on the lock's
                // recursion policy.
                collectionLock.EnterReadLock();
                foreach (T t in baseCollection)
                    action(t);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したarg1でdelegateを各要素に対して実行します。
        //! @param action action(t, arg1)形式のdelegate。
        //! @sa ForEach
        //! @version NW-8.15.0
        public virtual void ForEach(Action<T, object> action, object arg1)
        {
            try
            {
                collectionLock.EnterReadLock();
                foreach (T t in baseCollection)
                    action(t, arg1);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したarg1でdelegateを各要素に対して実行します。
        //! @param action action(list, t, arg1)形式のdelegate。
        //! @sa ForEach
        //! @version NW-8.26.1
        public virtual void ForEach(Action<IReadOnlyList<T>, T, object> action, object arg1)
        {
            try
            {
                collectionLock.EnterReadLock();
                // The callback receives the list itself as read-only and may read neighbouring
                // elements while the lock is held; it must not keep that reference after
                // returning.
                IReadOnlyList<T> local = baseCollection;
                foreach (T t in baseCollection)
                    action(local, t, arg1);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したarg1,arg2でdelegateを各要素に対して実行します。
        //! @param action action(t, arg1, arg2)形式のdelegate。
        //! @sa ForEach
        //! @version NW-8.15.0
        public virtual void ForEach(Action<T, object, object> action, object arg1, object arg2)
        {
            try
            {
                collectionLock.EnterReadLock();
                foreach (T t in baseCollection)
                    action(t, arg1, arg2);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したarg1,arg2でdelegateを各要素に対して実行します。
        //! @param action action(list, t, arg1, arg2)形式のdelegate。
        //! @sa ForEach
        //! @version NW-8.26.1
        public virtual void ForEach(Action<IReadOnlyList<T>, T, object, object> action, object arg1, object arg2)
        {
            try
            {
                collectionLock.EnterReadLock();
                IReadOnlyList<T> local = baseCollection;
                foreach (T t in baseCollection)
                    action(local, t, arg1, arg2);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したインデックスでdelegateを各要素に対して実行します。
        //! @param action action(index, t)形式のdelegate。
        //! @sa ForEach
        //! @version NW-8.15.0
        public virtual void ForEach(Action<int, T> action)
        {
            try
            {
                collectionLock.EnterReadLock();
                // Count is read once; this is valid because the read lock stops other threads from
                // changing the list during the loop.
                for (int i = 0, c = baseCollection.Count; i < c; ++i)
                    action(i, baseCollection[i]);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したインデックス、指定したarg1でdelegateを各要素に対して実行します。
        //! @param action action(index, t, arg1)形式のdelegate。
        //! @sa ForEach
        //! @version NW-8.15.0
        public virtual void ForEach(Action<int, T, object> action, object arg1)
        {
            try
            {
                collectionLock.EnterReadLock();
                for (int i = 0, c = baseCollection.Count; i < c; ++i)
                    action(i, baseCollection[i], arg1);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したインデックス、指定したarg1,arg2でdelegateを各要素に対して実行します。
        //! @param action action(index, t, arg1, arg2)形式のdelegate。
        //! @sa ForEach
        //! @version NW-8.15.0
        public virtual void ForEach(Action<int, T, object, object> action, object arg1, object arg2)
        {
            try
            {
                collectionLock.EnterReadLock();
                for (int i = 0, c = baseCollection.Count; i < c; ++i)
                    action(i, baseCollection[i], arg1, arg2);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief リストの要素が、指定された述語で定義されている条件と一致するかどうかを調べます。
        //! @param match 要素の条件を定義する System.Predicate`1 。
        //! @return true 条件と一致する要素が入っている。false 条件と一致する要素は入っていない。
        //! @version NW-8.9.0
        public virtual bool Exists(Predicate<T> match)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Exists(match);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定された述語によって定義された条件と一致する最初の要素を検索します。
        //! @param match 要素の条件を定義する System.Predicate`1
        //! @return 指定された述語によって定義された条件と一致する最初の要素。存在しない場合は、T の型の既定値。
        //! @version NW-8.9.0
        public virtual T Find(Predicate<T> match)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Find(match);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定された述語によって定義された条件と一致する最後の要素を検索します。
        //! @param match 要素の条件を定義する System.Predicate`1 。
        //! @return リスト後方から走査し、指定された述語によって定義された条件と一致する最初の要素。存在しない場合は、T の型の既定値。
        //! @version NW-8.9.0
        public virtual T FindLast(Predicate<T> match)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.FindLast(match);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定された述語によって定義された条件と一致するすべての要素を検索します。
        //! @param match 要素の条件を定義する System.Predicate`1 。
        //! @return 指定された述語によって定義された条件と一致するすべての要素。
        //! @version NW-8.9.0
        public virtual List<T> FindAll(Predicate<T> match)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.FindAll(match);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したオブジェクトを検索し、リスト全体で最初に出現する位置のインデックスを返します。
        //! @param item List`1 で検索するオブジェクト。
        //! @return リスト全体で最初に出現する位置のインデックス。存在しない場合は、-1。
        //! @version NW-8.9.0
        public virtual int IndexOf(T item)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.IndexOf(item);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したオブジェクトを検索し、リスト全体で最初に出現する位置のインデックスを返します。
        //! @param item List`1 で検索するオブジェクト。
        //! @param index 検索を開始するインデックス。
        //! @return リスト全体で最初に出現する位置のインデックス、指定した範囲内にない場合は -1。
        //! @version NW-8.9.0
        public virtual int IndexOf(T item, int index)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.IndexOf(item, index);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したオブジェクトを検索し、リスト全体で最初に出現する位置のインデックスを返します。
        //! @param item List`1 で検索するオブジェクト。
        //! @param index 検索を開始するインデックス。
        //! @param count 検索する範囲の要素数。
        //! @return リスト全体で最初に出現する位置のインデックス、指定した範囲内にない場合は -1。
        //! @version NW-8.9.0
        public virtual int IndexOf(T item, int index, int count)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.IndexOf(item, index, count);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したオブジェクトを検索し、リスト全体で最後に出現する位置のインデックスを返します。
        //! @param item List`1 で検索するオブジェクト。
        //! @return リスト全体で最後に出現する位置のインデックス、リストに存在しない場合は -1。
        //! @version NW-8.9.0
        public virtual int LastIndexOf(T item)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.LastIndexOf(item);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したオブジェクトを検索し、リスト全体で最後に出現する位置のインデックスを返します。
        //! @param item List`1 で検索するオブジェクト。
        //! @param index 後方検索を開始するインデックス（この位置から前方へ検索）。
        //! @return リスト全体で検索して最後に出現する位置のインデックス、
        //! 指定した範囲内にない場合、またはリストが空の場合は -1。
        //! @version NW-8.9.0
        public virtual int LastIndexOf(T item, int index)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.LastIndexOf(item, index);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したオブジェクトを検索し、リスト全体で最後に出現する位置のインデックスを返します。
        //! @param item List`1 で検索するオブジェクト。
        //! @param index 後方検索を開始するインデックス（この位置から前方へ検索）。
        //! @param count 検索する範囲の要素数。
        //! @return リスト全体で検索して最後に出現する位置のインデックス、
        //! 指定した範囲内にない場合、またはリストが空の場合は -1。
        //! @version NW-8.9.0
        public virtual int LastIndexOf(T item, int index, int count)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.LastIndexOf(item, index, count);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief リスト内の、特定のインデックスから始まる要素の範囲のコピーを作成します。
        //! @param index 範囲の開始位置を示す、０から始まるインデックス。
        //! @param count 返す範囲に含まれる要素数。
        //! @return リスト範囲のコピー。
        //! @version NW-8.9.0
        public virtual List<T> GetRange(int index, int count)
        {
            try
            {
                collectionLock.EnterReadLock();
                // GetRange returns a new list, so the result can be used after the lock is
                // released.
                return baseCollection.GetRange(index, count);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief 指定したコレクションの要素を List の末尾に追加します。
        //! @param collection 追加する要素を含むコレクション。
        //! @return (なし)
        //! @version NW-8.22.42
        public virtual void AddRange(IEnumerable<T> collection)
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.AddRange(collection);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief 指定した値をこのリストの指定したインデックス位置に挿入します。
        //! @param index value を挿入するために使用する、０から始まるインデックス。
        //! @param item 追加するオブジェクト。 参照型の場合、値は null になることがあります。
        //! @version NW-8.22.42
        public virtual void Insert(int index, T item)
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.Insert(index, item);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief collection からの要素列全体を指定したインデックス位置にすべて挿入します。
        //! @param index collection の要素が挿入される位置の、０から始まるインデックス。
        //! @param collection 挿入する要素を含むコレクション。
        //! @version NW-8.22.42
        public virtual void InsertRange(int index, IEnumerable<T> collection)
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.InsertRange(index, collection);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief 指定したインデックスにある要素を削除します。
        //! @param index 削除する要素のインデックス。
        //! @version NW-8.22.42
        public virtual void RemoveAt(int index)
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.RemoveAt(index);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief 指定したインデックスにある要素を finalizeFunc の後に削除します。
        //! @param index 削除する要素のインデックス。
        //! @param finalizeFunc finalizeFunc(item)形式のdelegate。
        //! @version NW-8.24.7
        public virtual void RemoveAt(int index, Action<T> finalizeFunc)
        {
            try
            {
                collectionLock.EnterWriteLock();
                // finalizeFunc runs before removal; if it throws, the element stays in the list
                // and the lock is still released.
                finalizeFunc(baseCollection[index]);
                baseCollection.RemoveAt(index);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief 指定した範囲の要素を削除します。
        //! @param index 削除する範囲の開始位置を定義する、０から始まるインデックス。
        //! @param count 削除する範囲の要素数。
        //! @version NW-8.22.42
        public virtual void RemoveRange(int index, int count)
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.RemoveRange(index, count);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief リストから、指定された述語によって定義された条件と一致するすべての要素を削除します。
        //! @param match 削除する要素の条件を定義する System.Predicate`1 。
        //! @return 削除した要素数。
        //! @version NW-8.22.42
        public virtual int RemoveAll(Predicate<T> match)
        {
            try
            {
                collectionLock.EnterWriteLock();
                return baseCollection.RemoveAll(match);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief リストから、指定された述語によって定義された条件と一致するすべての要素を、指定された関数で解放し、削除します。
        //! @param match 削除する要素の条件を定義する System.Predicate`1 。
        //! @param finalizeFunc 削除する前に、要素を解放するための関数。
        //! @return 削除した要素数。
        //! @version NW-8.24.7
        public virtual int RemoveAll(Predicate<T> match, Action<T> finalizeFunc)
        {
            // The count is kept separately because elements that finalizeFunc has already
            // processed must still be counted correctly.
            int removeCount = 0;
            try
            {
                collectionLock.EnterWriteLock();
                // Iterating backwards keeps the indices of unvisited elements valid after
                // RemoveAt. For example, with [a,b,c] where a and c match, c is removed at 2, then
                // a at 0.
                for (var i = baseCollection.Count - 1; 0 <= i; --i)
                {
                    if (match(baseCollection[i]))
                    {
                        // If finalizeFunc throws partway through, elements already removed stay
                        // removed and later ones are not visited.
                        finalizeFunc(baseCollection[i]);
                        baseCollection.RemoveAt(i);
                        ++removeCount;
                    }
                }
                return removeCount;
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief リストから、指定された述語によって定義された条件と一致するすべての要素を削除し、削除した要素を返します。
        //! @param match 削除する要素の条件を定義する System.Predicate`1 。
        //! @param removedList 削除した要素を返す IList への参照。
        //! @return 削除した要素数。
        public virtual int RemoveAll(Predicate<T> match, out IList<T> removedList)
        {
            // removedList is created before the lock is taken, so the caller always gets a
            // non-null list, even when the list is empty or nothing matches.
            removedList = new List<T>();
            try
            {
                collectionLock.EnterWriteLock();
                for (var i = baseCollection.Count - 1; 0 <= i; --i)
                {
                    if (match(baseCollection[i]))
                    {
                        // Because the scan runs backwards, removedList holds the matches in
                        // reverse of their original order.
                        removedList.Add(baseCollection[i]);
                        baseCollection.RemoveAt(i);
                    }
                }
                return removedList.Count;
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief リストの前から順に検索して、指定された述語によって定義された条件と
        //! 最初に一致した要素のみを、指定された関数で解放し、削除します。
        //! @param match 削除する要素の条件を定義する System.Predicate`1 。
        //! @param finalizeFunc 削除する前に、要素を解放するための関数。
        //! @return 要素を削除した場合は true、一致する要素がない場合は false。
        //! @sa RemoveAll
        //! @version NW-8.24.7
        public virtual bool RemoveFirst(Predicate<T> match, Action<T> finalizeFunc)
        {
            try
            {
                collectionLock.EnterWriteLock();
                // Count is read again on each pass, but the loop returns right after its only
                // RemoveAt, so no element is skipped.
                for (var i = 0; i < baseCollection.Count; ++i)
                {
                    if (match(baseCollection[i]))
                    {
                        finalizeFunc(baseCollection[i]);
                        baseCollection.RemoveAt(i);
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief リスト内の要素の順序を反転します。
        //! @version NW-8.22.42
        public virtual void Reverse()
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.Reverse();
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief リスト内の指定された範囲の要素の順序を反転します。
        //! @param index 反転させる、0から始まる範囲の開始位置のインデックス。
        //! @param count 反転される範囲の要素数。
        //! @version NW-8.22.42
        public virtual void Reverse(int index, int count)
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.Reverse(index, count);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief 既定の比較子を使用して、RWLockList<T> 内の要素を並べ替えます。
        //! @return （なし）
        //! @version NW-8.22.42
        public virtual void Sort()
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.Sort();
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief 指定した比較子を使用して、RWLockList<T> 内の要素を並べ替えます。
        //! @param comparer 要素を比較する際に使用する IComparer<T> 実装、または要素の型の既定の IComparer<T> 実装を使用する場合は、null 。
        //! @return （なし）
        //! @version NW-8.22.42
        public virtual void Sort(IComparer<T> comparer)
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.Sort(comparer);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief 指定した比較子を使用して、RWLockList<T> 内の要素を並べ替えます。
        //! @param comparison 要素を比較する際に使用する System.Comparison`1 。
        //! @return （なし）
        //! @version NW-8.22.42
        public virtual void Sort(Comparison<T> comparison)
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.Sort(comparison);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        //! @brief リスト内の要素または要素の一部を、指定した比較子を使用して並べ替えます。
        //! @param index 並べ替える範囲の開始位置を示す、0 から始まるインデックス。
        //! @param count 並べ替える範囲の要素数。
        //! @param comparer 要素を比較する際に使用する IComparer<T> 実装。
        //! -または-
        //! 要素の型の Default を使用する場合は、null 。
        //! @return （なし）
        //! @version NW-8.22.42
        public virtual void Sort(int index, int count, IComparer<T> comparer)
        {
            try
            {
                collectionLock.EnterWriteLock();
                baseCollection.Sort(index, count, comparer);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        #endregion IList

        //! @brief 指定したインデックスにある要素の取得を試みます。
        //! @param index 取得する要素の、０から始まるインデックス。
        //! @param value 取り出された値。
        //! @return 取得に成功した場合はtrue。
        //! @version NW-8.24.0
        public virtual bool TryGet(int index, out T value)
        {
            try
            {
                collectionLock.EnterReadLock();
                // The bounds check replaces the exception path; an empty list always returns false
                // with default(T).
                if (0 <= index && index < baseCollection.Count)
                {
                    value = baseCollection[index];
                    return true;
                }
                value = default(T);
                return false;
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        //! @brief LockFree(ロックしない)版。指定したインデックスにある要素を取得します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param index 取得する要素の、０から始まるインデックス。
        //! @return 指定したインデックスにある要素。
        public virtual T UnsafeGet(int index)
        {
            // The Unsafe* members take no lock, so callers must hold the write lock (or ensure
            // single-threaded use) around any sequence that mixes them with writers.
            return baseCollection[index];
        }

        //! @brief LockFree(ロックしない)版。指定したインデックスにある要素を設定します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param index 設定する要素の、０から始まるインデックス。
        //! @param value indexに設定される値。
        public virtual void UnsafeSet(int index, T value)
        {
            baseCollection[index] = value;
        }

        //! @brief LockFree(ロックしない)版。指定したdelegateを各要素に対して実行します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param action action(t)形式のdelegate。
        public virtual void UnsafeForEach(Action<T> action)
        {
            baseCollection.ForEach(action);
        }

        //! @brief LockFree(ロックしない)版のリストの要素が、指定された述語で定義されている条件と一致するかどうかを調べます。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param match 要素の条件を定義する System.Predicate`1 。
        //! @return true 条件と一致する要素が入っている。false 条件と一致する要素は入っていない。
        public virtual bool UnsafeExists(Predicate<T> match)
        {
            return baseCollection.Exists(match);
        }

        //! @brief LockFree(ロックしない)版の指定された述語によって定義された条件と一致する最初の要素を検索します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param match 要素の条件を定義する System.Predicate`1
        //! @return 指定された述語によって定義された条件と一致する最初の要素。存在しない場合は、T の型の既定値。
        public virtual T UnsafeFind(Predicate<T> match)
        {
            return baseCollection.Find(match);
        }

        //! @brief LockFree(ロックしない)版の指定された述語によって定義された条件と一致する最後の要素を検索します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param match 要素の条件を定義する System.Predicate`1 。
        //! @return リスト後方から走査し、指定された述語によって定義された条件と一致する最初の要素。存在しない場合は、T の型の既定値。
        public virtual T UnsafeFindLast(Predicate<T> match)
        {
            return baseCollection.FindLast(match);
        }

        //! @brief LockFree(ロックしない)版の指定された述語によって定義された条件と一致するすべての要素を検索します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param match 要素の条件を定義する System.Predicate`1 。
        //! @return 指定された述語によって定義された条件と一致するすべての要素。
        public virtual List<T> UnsafeFindAll(Predicate<T> match)
        {
            return baseCollection.FindAll(match);
        }

        //! @brief LockFree(ロックしない)版の指定したオブジェクトを検索し、リスト全体で最初に出現する位置のインデックスを返します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param item RWList で検索するオブジェクト。
        //! @return リスト全体で最初に出現する位置のインデックス。存在しない場合は、-1。
        public virtual int UnsafeIndexOf(T item)
        {
            return baseCollection.IndexOf(item);
        }

        //! @brief LockFree(ロックしない)版の指定したオブジェクトを検索し、リスト全体で最初に出現する位置のインデックスを返します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param item RWList`1 で検索するオブジェクト。
        //! @param index 検索を開始するインデックス。
        //! @return リスト全体で最初に出現する位置のインデックス、指定した範囲内にない場合は -1。
        public virtual int UnsafeIndexOf(T item, int index)
        {
            return baseCollection.IndexOf(item, index);
        }

        //! @brief LockFree(ロックしない)版の指定したオブジェクトを検索し、リスト全体で最初に出現する位置のインデックスを返します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param item RWList`1 で検索するオブジェクト。
        //! @param index 検索を開始するインデックス。
        //! @param count 検索する範囲の要素数。
        //! @return リスト全体で最初に出現する位置のインデックス、指定した範囲内にない場合は -1。
        public virtual int UnsafeIndexOf(T item, int index, int count)
        {
            return baseCollection.IndexOf(item, index, count);
        }

        //! @brief LockFree(ロックしない)版の指定したオブジェクトを検索し、 リスト全体で最後に出現する位置のインデックスを返します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param item RWList`1 で検索するオブジェクト。
        //! @return リスト全体で最後に出現する位置のインデックス、リストに存在しない場合は -1。
        public virtual int UnsafeLastIndexOf(T item)
        {
            return baseCollection.LastIndexOf(item);
        }

        //! @brief LockFree(ロックしない)版の指定したオブジェクトを検索し、リスト全体で最後に出現する位置のインデックスを返します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param item RWList`1 で検索するオブジェクト。
        //! @param index 後方検索を開始するインデックス（この位置から前方へ検索）。
        //! @return リスト全体で検索して最後に出現する位置のインデックス、
        //! 指定した範囲内にない場合、またはリストが空の場合は -1。
        public virtual int UnsafeLastIndexOf(T item, int index)
        {
            return baseCollection.LastIndexOf(item, index);
        }

        //! @brief LockFree(ロックしない)版の指定したオブジェクトを検索し、 リスト全体で最後に出現する位置のインデックスを返します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param item RWList`1 で検索するオブジェクト。
        //! @param index 後方検索を開始するインデックス（この位置から前方へ検索）。
        //! @param count 検索する範囲の要素数。
        //! @return リスト全体で検索して最後に出現する位置のインデックス、
        //! 指定した範囲内にない場合、またはリストが空の場合は -1。
        public virtual int UnsafeLastIndexOf(T item, int index, int count)
        {
            return baseCollection.LastIndexOf(item, index, count);
        }

        //! @brief LockFree(ロックしない)版の指定したコレクションの要素を末尾に追加します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param collection 追加する要素を含むコレクション。
        public virtual void UnsafeAddRange(IEnumerable<T> collection)
        {
            baseCollection.AddRange(collection);
        }

        //! @brief LockFree(ロックしない)版の指定した値をこのリストの指定したインデックス位置に挿入します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param index value を挿入するために使用する、０から始まるインデックス。
        //! @param item 追加するオブジェクト。 参照型の場合、値は null になることがあります。
        public virtual void UnsafeInsert(int index, T item)
        {
            baseCollection.Insert(index, item);
        }

        //! @brief LockFree(ロックしない)版の collection からの要素列全体を指定したインデックス位置にすべて挿入します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param index collection の要素が挿入される位置の、０から始まるインデックス。
        //! @param collection 挿入する要素を含むコレクション。
        public virtual void UnsafeInsertRange(int index, IEnumerable<T> collection)
        {
            baseCollection.InsertRange(index, collection);
        }

        //! @brief LockFree(ロックしない)版の指定したインデックスにある要素を削除します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param index 削除する要素のインデックス。
        public virtual void UnsafeRemoveAt(int index)
        {
            baseCollection.RemoveAt(index);
        }

        //! @brief LockFree(ロックしない)版の指定した範囲の要素を削除します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param index 削除する範囲の開始位置を定義する、０から始まるインデックス。
        //! @param count 削除する範囲の要素数。
        public virtual void UnsafeRemoveRange(int index, int count)
        {
            baseCollection.RemoveRange(index, count);
        }

        //! @brief LockFree(ロックしない)版のリストから、指定された述語によって定義された条件と一致するすべての要素を削除します。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param match 削除する要素の条件を定義する System.Predicate`1 。
        //! @return 削除した要素数。
        public virtual int UnsafeRemoveAll(Predicate<T> match)
        {
            return baseCollection.RemoveAll(match);
        }

        //! @brief LockFree(ロックしない)版の、既定の比較子を使用して、
        //! RWLockList<T> 内の要素を並べ替えます。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @return （なし）
        public virtual void UnsafeSort()
        {
            baseCollection.Sort();
        }

        //! @brief LockFree(ロックしない)版のリスト内の、指定した比較子を使用して、
        //! RWLockList<T> 内の要素を並べ替えます。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param comparer 要素を比較する際に使用する IComparer<T> 実装、または要素の型の既定の IComparer<T> 実装を使用する場合は、null 。
        //! @return （なし）
        public virtual void UnsafeSort(IComparer<T> comparer)
        {
            baseCollection.Sort(comparer);
        }

        //! @brief LockFree(ロックしない)版のリスト内の、指定した比較子を使用して、
        //! RWLockList<T> 内の要素を並べ替えます。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param comparison 要素を比較する際に使用する System.Comparison`1 。
        //! @return （なし）
        public virtual void UnsafeSort(Comparison<T> comparison)
        {
            baseCollection.Sort(comparison);
        }

        //! @brief LockFree(ロックしない)版のリスト内の要素または要素の一部を、指定した比較子を使用して並べ替えます。
        //! @details ロックを取得しないため、マルチスレッドで使用する場合は呼び出し側で排他制御を行ってください。
        //! @param index 並べ替える範囲の開始位置を示す、0 から始まるインデックス。
        //! @param count 並べ替える範囲の要素数。
        //! @param comparer 要素を比較する際に使用する IComparer<T> 実装。
        //! -または-
        //! 要素の型の Default を使用する場合は、null 。
        //! @return （なし）
        public virtual void UnsafeSort(int index, int count, IComparer<T> comparer)
        {
            baseCollection.Sort(index, count, comparer);
        }
    }
}
