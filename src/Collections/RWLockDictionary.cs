/*
 * Provides a Dictionary guarded by the collectionLock inherited from RWLockCollection: lookups and
 * enumeration take its read side, and adds, updates and removals take its write side, each
 * released in finally. TryAdd, AddOrUpdate, RemoveAll and the batch methods do their check and
 * change inside one write lock, so no other locked call runs between the two. Keys, Values and the
 * enumerator work from array snapshots, not live views. The Unsafe methods skip the lock entirely,
 * and several readers return empty or false once the dictionary is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using JalviRel.Threading;

namespace JalviRel.Collections
{
    public class RWLockDictionary<TKey, TValue>
        : RWLockCollection<KeyValuePair<TKey, TValue>, Dictionary<TKey, TValue>>
        , IDictionary<TKey, TValue>
        , IReadOnlyDictionary<TKey, TValue>
    {
        #region Constructor
        /// <summary>
        /// The default capacity of 256 only presizes the dictionary.
        /// </summary>
        public RWLockDictionary()
            : this(256)
        {
            
        }

        public RWLockDictionary(int capacity)
        {
            // baseCollection is assigned here, so every constructor must set it before the
            // dictionary is used.
            this.baseCollection = new Dictionary<TKey, TValue>(capacity);            
        }

        public RWLockDictionary(IEqualityComparer<TKey> comparer)
            : this(256, comparer)
        {
            
        }

        public RWLockDictionary(int capacity, IEqualityComparer<TKey> comparer)
        {
            // comparer decides key equality for every lookup, including TryAdd and the batch
            // methods.
            this.baseCollection = new Dictionary<TKey, TValue>(capacity, comparer);
        }
        #endregion

        //////////////////////////////////////////////////////////////////////////////
        #region Disposable
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The finally makes base.Dispose run even if Clear throws; the null check keeps a
                // second Dispose from touching a dictionary already released.
                if (baseCollection != null)
                {
                    baseCollection.Clear();
                    baseCollection = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        //////////////////////////////////////////////////////////////////////////////
        #region Indexer

        public virtual TValue this[TKey key]
        {
            get
            {
                try
                {
                    // A missing key throws KeyNotFoundException.
                    collectionLock.EnterReadLock();
                    return baseCollection[key];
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
                    // Adds the key if it is missing and replaces its value otherwise.
                    baseCollection[key] = value;
                }
                finally
                {
                    collectionLock.ExitWriteLock();
                }
            }
        }
        #endregion

        //////////////////////////////////////////////////////////////////////////////
        #region Nerive Method

        public virtual bool ContainsKey(TKey key)
        {
            // After disposal this returns false without taking the lock.
            if(disposed)
                return false;

            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ContainsKey(key);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual void Add(TKey key, TValue value)
        {
            try
            {
                collectionLock.EnterWriteLock();
                // Dictionary.Add throws ArgumentException on a duplicate key; the dictionary stays
                // unchanged and finally releases the write lock.
                baseCollection.Add(key, value);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        public virtual bool Remove(TKey key)
        {
            try
            {
                collectionLock.EnterWriteLock();
                return baseCollection.Remove(key);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        public virtual bool Remove(TKey key, Action<TKey, TValue> finalizeFunc)
        {
            try
            {
                collectionLock.EnterWriteLock();

                if (baseCollection.ContainsKey(key))
                {
                    // finalizeFunc sees the value while the entry is still present and the write
                    // lock is held; if it throws, the entry is kept and the exception propagates.
                    finalizeFunc(key, baseCollection[key]);
                    return baseCollection.Remove(key);
                }
                return false;
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        public virtual bool TryGetValue(TKey key, out TValue value)
        {
            if(disposed)
            {
                // After disposal value is default and the result false, without taking the lock.
                value = default(TValue);
                return false;
            }

            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.TryGetValue(key, out value);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// lock 처리 없이 해당 Key여부 확인
        /// </summary>
        public virtual bool UnsafeContainsKey(TKey key)
        {
            return baseCollection.ContainsKey(key);
        }

        /// <summary>
        /// lock 처리 없이 value를 획득
        /// </summary>
        public virtual bool UnsafeGetValue(TKey key, out TValue value)
        {
            return baseCollection.TryGetValue(key, out value);
        }

        /// <summary>
        /// lock 처리 없이 데이터 추가
        /// </summary>
        public virtual void UnsafeAdd(TKey key, TValue value)
        {
            baseCollection.Add(key, value);
        }

        /// <summary>
        /// lock 처리 없이 데이터 갱신
        /// </summary>
        public virtual void UnsafeUpdate(TKey key, TValue value)
        {
            // Adds the key if it is missing and replaces its value otherwise.
            baseCollection[key] = value;
        }

        /// <summary>
        /// lock 처리 없이 데이터 삭제
        /// </summary>
        public virtual bool UnsafeRemove(TKey key)
        {
            return baseCollection.Remove(key);
        }
        #endregion

        //////////////////////////////////////////////////////////////////////////////
        #region Collection Quick Process

        /// <summary>
        /// 콜렉션의 Key Collection를 획득
        /// </summary>
        /// <returns>If disposed return empty array</returns>
        public virtual TKey[] GetKeys()
        {
            if(disposed)
                return new TKey[0];

            try
            {
                this.collectionLock.EnterReadLock();

                Dictionary<TKey, TValue>.KeyCollection k = baseCollection.Keys;
                // The array is sized from Count under the read lock, so CopyTo fills it exactly;
                // an empty dictionary yields a zero-length array.
                TKey[] keys = new TKey[k.Count];
                if (keys.Length > 0)
                    k.CopyTo(keys, 0);

                return keys;
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }
        /// <summary>
        /// Returns the snapshot array itself; as an ICollection&lt;TKey&gt; an array is fixed-size,
        /// so Add or Remove on it throws NotSupportedException, and it never reflects later
        /// changes.
        /// </summary>
        System.Collections.Generic.ICollection<TKey> IDictionary<TKey, TValue>.Keys
        {
            get { return GetKeys(); }
        }

        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys
        {
            get { return GetKeys(); }
        }

        /// <summary>
        /// Each read builds a new array, so reading Keys inside a loop copies every key each time.
        /// </summary>
        public virtual IReadOnlyCollection<TKey> Keys
        {
            get { return GetKeys(); }
        }

        /// <summary>
        /// 콜렉션의 Value Collection를 획득
        /// </summary>
        /// <returns>If disposed return empty array</returns>
        public virtual TValue[] GetValues()
        {
            if (disposed)
                return new TValue[0];

            try
            {
                this.collectionLock.EnterReadLock();

                Dictionary<TKey, TValue>.ValueCollection v = baseCollection.Values;
                TValue[] values = new TValue[v.Count];
                if (values.Length > 0)
                    v.CopyTo(values, 0);

                return values;
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The values follow the same rule as the keys: a fixed-size copy taken at the time of the
        /// call.
        /// </summary>
        System.Collections.Generic.ICollection<TValue> IDictionary<TKey, TValue>.Values
        {
            get { return GetValues(); }
        }

        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values
        {
            get { return GetValues(); }
        }

        public virtual IReadOnlyCollection<TValue> Values
        {
            get { return GetValues(); }
        }

        #region ForEach

        /// <summary>
        /// 콜렉션 전체에 액션 실행
        /// </summary>
        public virtual void ForEach(Action<TKey, TValue> action)
        {
            try
            {
                // action runs for each pair while the read lock is held, so every writer waits
                // until the last call returns; an exception from action stops the loop, and
                // finally releases the lock.
                collectionLock.EnterReadLock();

                foreach (KeyValuePair<TKey, TValue> item in baseCollection)
                {
                    action(item.Key, item.Value);
                }
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// 콜렉션 전체에 액션 실행
        /// </summary>
        public virtual void ForEach(Action<TKey, TValue, object> action, object arg1)
        {
            try
            {
                // arg1 is passed unchanged to every call of action.
                collectionLock.EnterReadLock();

                foreach (KeyValuePair<TKey, TValue> item in baseCollection)
                {
                    action(item.Key, item.Value, arg1);
                }
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// 콜렉션 전체에 액션 실행
        /// </summary>
        public virtual void ForEach(Action<TKey,TValue,object,object> action, object arg1, object arg2)
        {
            try
            {
                collectionLock.EnterReadLock();

                foreach (KeyValuePair<TKey, TValue> item in baseCollection)
                {
                    action(item.Key, item.Value, arg1, arg2);
                }
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }
        #endregion

        #region Remove

        /// <summary>
        /// Remove 해당구건수 반환
        /// </summary>
        public virtual int RemoveAll(Func<TKey, TValue, bool> match)
        {           
            int removeCount = 0;

            try
            {
                collectionLock.EnterWriteLock();

                // Walking a copy of the keys lets entries be removed without disturbing the loop.
                List<TKey> keyList = new List<TKey>(baseCollection.Keys);
                TValue value = default(TValue);

                foreach (TKey key in keyList)
                {
                    if (baseCollection.TryGetValue(key, out value))
                    {
                        // Example: entries {a:1, b:2, c:3} with match (k, v) => v > 1 remove b and
                        // c and return 2.
                        if (match(key, value))
                        {
                            baseCollection.Remove(key);
                            removeCount++;
                        }
                    }
                }

                return removeCount;
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 삭제대상을 finalize function으로 하나하나 처리
        /// </summary>
        public virtual int RemoveAll(Func<TKey, TValue, bool> match, Action<TKey, TValue> finalizeFunc)
        {
            // Same as the overload above, but finalizeFunc gets each pair after its removal, still
            // inside the write lock; if it throws, pairs already removed stay removed and the
            // count is not returned.
            int removeCount = 0;

            try
            {
                collectionLock.EnterWriteLock();

                List<TKey> keyList = new List<TKey>(baseCollection.Keys);
                TValue value = default(TValue);

                foreach (TKey key in keyList)
                {
                    if (baseCollection.TryGetValue(key, out value))
                    {
                        if (match(key, value))
                        {
                            baseCollection.Remove(key);
                            finalizeFunc(key, value);
                            removeCount++;                            
                        }
                    }
                }

                return removeCount;
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 종료대상을 리스트로 반환하고, 외부에서 처리하도록 지시
        /// </summary>
        public virtual int RemoveAll(Func<TKey, TValue, bool> match, out IList<KeyValuePair<TKey, TValue>> removedList)
        {
            // The caller gets the removed pairs in the order of the key snapshot and can handle
            // them after the write lock is released; the returned count equals their number.
            removedList = new List<KeyValuePair<TKey, TValue>>();
            try
            {
                collectionLock.EnterWriteLock();

                List<TKey> keyList = new List<TKey>(baseCollection.Keys);
                TValue value = default(TValue);

                foreach (TKey key in keyList)
                {
                    if (baseCollection.TryGetValue(key, out value))
                    {
                        if (match(key, value))
                        {
                            removedList.Add(new KeyValuePair<TKey, TValue>(key, value));
                            baseCollection.Remove(key);
                        }
                    }
                }

                
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
            
            return removedList.Count;
        }

        public virtual void Clear(Action<TKey, TValue> finalizeFunc)
        {
            if (disposed)
                return;

            try
            {
                collectionLock.EnterWriteLock();

                // Every pair goes to finalizeFunc before any is removed, so if it throws, all
                // entries stay in place.
                foreach (KeyValuePair<TKey, TValue> item in baseCollection)
                {
                    finalizeFunc(item.Key, item.Value);
                }

                baseCollection.Clear();
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }
        #endregion

        #endregion

        //////////////////////////////////////////////////////////////////////////////
        #region Item Process

        
        /// <summary>
        /// 콜렉션에 Item을 추가, 이미 존재할 시 추가하지 않음
        /// </summary>
        /// <param name="key">Item key</param>
        /// <param name="value">Item value</param>
        public virtual bool TryAdd(TKey key, TValue value)
        {
            try
            {
                collectionLock.EnterWriteLock();
                
                // The check and the add share one write lock, so two threads calling TryAdd with
                // the same key cannot both succeed, and an existing value is never replaced.
                if (baseCollection.ContainsKey(key))
                {
                    return false;
                }
                else
                {
                    baseCollection.Add(key, value);
                    return true;
                }
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }
  

        /// <summary>
        /// 콜렉션에 Item을 추가하거나 수정 : 존재할 시 updateValueFactory를 통해 획득한 값으로 update
        /// </summary>
        /// <param name="key">Item key</param>
        /// <param name="addValue">Item value</param>
        /// <param name="updateValueFactory">Returned value = (TKey, TValue(current))</param>
        /// <returns>추가또는 갱신된 item 반환</returns>
        public virtual TValue AddOrUpdate(TKey key, TValue addValue, Func<TKey, TValue, TValue> updateValueFactory)
        {
            try
            {
                collectionLock.EnterWriteLock();

                TValue currentValue;
                if (baseCollection.TryGetValue(key, out currentValue)) // exist
                {
                    // The factory result replaces the stored value. Example: with addValue 1 and
                    // update (k, v) => v + 1, the first call for a key stores 1 and the second
                    // stores 2.
                    TValue newValue = updateValueFactory(key, currentValue);
                    baseCollection[key] = newValue;
                    return newValue;
                }
                else // not exist
                {
                    baseCollection.Add(key, addValue);
                    return addValue;
                }
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 콜렉션에 Item을 추가하거나 수정 : 존재할 시 updateValueFactory를 통해 획득한 값으로 update
        /// </summary>
        /// <param name="key">Item key</param>
        /// <param name="addValueFactory">Returned value = (TKey)</param>
        /// <param name="updateValueFactory">Returned value = (TKey, TValue(current))</param>
        /// <returns>추가또는 갱신된 item 반환</returns>
        public virtual TValue AddOrUpdate(TKey key, Func<TKey, TValue> addValueFactory, Func<TKey, TValue, TValue> updateValueFactory)
        {
            try
            {
                collectionLock.EnterWriteLock();

                TValue currentValue;
                if (baseCollection.TryGetValue(key, out currentValue)) // exist
                {
                    TValue newValue = updateValueFactory(key, currentValue);
                    baseCollection[key] = newValue;
                    return newValue;
                }
                else // not exist
                {
                    // addValueFactory runs only when the key is missing; both factories run under
                    // the write lock, which blocks every other locked call meanwhile.
                    currentValue = addValueFactory(key);
                    baseCollection.Add(key, currentValue);
                    return currentValue;
                }
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 콜렉션에 Item을 추가하거나 수정 : 존재할 시 updateValueFactory를 통해 획득한 값으로 update
        /// </summary>
        /// <param name="key">Item key</param>
        /// <param name="addValueFactory">Returned value = (TKey, TArg(argument) )</param>
        /// <param name="updateValueFactory">Returned value = (TKey, TValue(current), TArg(argument) )</param>
        /// <param name="factoryArgument">argument for valueFactories</param>
        /// <returns>추가또는 갱신된 item 반환</returns>
        public virtual TValue AddOrUpdate<TArg>(TKey key, Func<TKey, TArg, TValue> addValueFactory, Func<TKey, TValue, TArg, TValue> updateValueFactory, TArg factoryArgument)
        {
            try
            {
                collectionLock.EnterWriteLock();

                TValue currentValue;
                if (baseCollection.TryGetValue(key, out currentValue)) // exist
                {
                    // factoryArgument is passed unchanged to whichever factory runs.
                    TValue newValue = updateValueFactory(key, currentValue, factoryArgument);
                    baseCollection[key] = newValue;
                    return newValue;                    
                }
                else // not exist
                {
                    currentValue = addValueFactory(key, factoryArgument);
                    baseCollection.Add(key, currentValue);
                    return currentValue;
                }
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        private void AddOrIgnoreBatchInternal(IReadOnlyList<TKey> keyList, IReadOnlyList<TValue> valueList, int index, int count)
        {
            // count is the end index, not a count after index, so the loop covers index..count-1.
            // Both lists need at least count entries, or the indexer throws partway and the keys
            // added before that stay added.
            for (int i = index; i < count; ++i)
            {
                TKey key = keyList[i];
                // Keys already present, or repeated earlier in the same batch, are skipped, so the
                // first value wins. Example: keys [a, b, a] with values [1, 2, 3] on an empty
                // dictionary leave a=1 and b=2.
                if (!baseCollection.ContainsKey(key))
                {
                    baseCollection.Add(key, valueList[i]);
                }
            }
        }

        public virtual void AddOrIgnoreBatch(IReadOnlyList<TKey> keyList, IReadOnlyList<TValue> valueList, int count)
        {
            try
            {
                collectionLock.EnterWriteLock();
                AddOrIgnoreBatchInternal(keyList, valueList, 0, count);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        public virtual void AddOrIgnoreBatch(TKey[] keyList, TValue[] valueList, int count)
        {
            try
            {
                collectionLock.EnterWriteLock();
                // Arrays implement IReadOnlyList, so both array overloads reuse the same internal
                // loop.
                AddOrIgnoreBatchInternal(keyList, valueList, 0, count);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }

        private void AddOrUpdateBatchInternal(IReadOnlyList<TKey> keyList, IReadOnlyList<TValue> valueList, int index, int count)
        {
            for (int i = index; i < count; ++i)
            {
                // With indexer assignment the last value wins for a repeated key: keys [a, b, a]
                // with values [1, 2, 3] leave a=3 and b=2.
                baseCollection[keyList[i]] = valueList[i];
            }
        }

        public virtual void AddOrUpdateBatch(IReadOnlyList<TKey> keyList, IReadOnlyList<TValue> valueList, int count)
        {
            try
            {
                collectionLock.EnterWriteLock();
                AddOrUpdateBatchInternal(keyList, valueList, 0, count);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }


        public virtual void AddOrUpdateBatch(TKey[] keyList, TValue[] valueList, int count)
        {
            try
            {
                collectionLock.EnterWriteLock();
                AddOrUpdateBatchInternal(keyList, valueList, 0, count);
            }
            finally
            {
                collectionLock.ExitWriteLock();
            }
        }


        #endregion


        //////////////////////////////////////////////////////////////////////////////
        #region Private Enumerator
        public override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Replaces the inherited enumerator with one that does not hold the lock between
            // steps.
            return new Enumerator(this);
        }

        /// <summary>
        /// Walks a key snapshot taken at creation and fetches each value through TryGetValue, which
        /// takes the read lock for that one lookup only. Keys removed since the snapshot are
        /// skipped, keys added later are not seen, and each value is the one present at its own
        /// MoveNext.
        /// </summary>
        private struct Enumerator : IEnumerator<KeyValuePair<TKey, TValue>>
        {
            RWLockDictionary<TKey, TValue> owner;
            TKey[] keyList;
            int index;
            KeyValuePair<TKey, TValue> current;

            TKey key;
            TValue value;

            public KeyValuePair<TKey, TValue> Current
            {
                get { return current; }
            }

            object System.Collections.IEnumerator.Current
            {
                // Boxes a copy of the current pair for non-generic callers.
                get { return new KeyValuePair<TKey, TValue>(current.Key, current.Value); }
            }

            public Enumerator(RWLockDictionary<TKey, TValue> dict)
            {
                owner = dict;
                // After disposal GetKeys returns an empty array, so the enumeration yields
                // nothing.
                keyList = dict.GetKeys();
                index = -1;
                current = default(KeyValuePair<TKey, TValue>);
                key = default(TKey);
                value = default(TValue);
            }
            
            public bool MoveNext()
            {
                index++;

                // Example: with snapshot [a, b, c] and b removed before the second MoveNext, the
                // enumeration yields a and then c.
                while (index < keyList.Length)
                {
                    key = keyList[index];

                    if (owner.TryGetValue(key, out value))
                    {
                        current = new KeyValuePair<TKey, TValue>(key, value);
                        return true;
                    }

                    index++;
                }

                current = default(KeyValuePair<TKey,TValue>);
                return false;
            }

            public void Reset()
            {
                // Reset reuses the original key snapshot, so keys added since creation are still
                // not visited.
                index = -1;
                current = default(KeyValuePair<TKey, TValue>);
                key = default(TKey);
                value = default(TValue);
            }

            public void Dispose()
            {
                
            }
        }
        #endregion
    }
}
