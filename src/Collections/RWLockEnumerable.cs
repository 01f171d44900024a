/*
 * Wraps a collection supplied by a subclass in a recursive ReaderWriterLockSlim and exposes
 * LINQ-like queries, each of which takes the read lock for the length of the call. Members that
 * return one value or a List run directly against baseCollection while the lock is held, so any
 * predicate or selector also runs under the lock. Members that return a lazy sequence first copy
 * the collection with ToList and return LINQ over that copy. Callers can hold the lock across
 * several calls through the Enter/Exit pairs or the guard objects, and because recursion is
 * allowed, the queries still work inside such a section. Dispose releases the lock and sets it to
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using JalviRel.Threading;

namespace JalviRel.Collections
{
    /// <summary>
    /// 读写锁集合，提供Linq的所有方法，一般用在支持自锁的集合里充当父类
    /// </summary>
    /// <typeparam name="TSource">元素类型</typeparam>
    /// <typeparam name="TCollection">集合类型</typeparam>
    public class RWLockEnumerable<TSource, TCollection> : IDisposable, IRWLockable, IEnumerable<TSource>
        where TCollection : IEnumerable<TSource>
    {
        /// <summary>
        /// Set by Dispose(bool). A second Dispose then does nothing, and both Count overloads
        /// return 0 instead of touching the released lock.
        /// </summary>
        protected bool disposed;
        protected readonly Type elementType;
        /// <summary>
        /// Volatile so another thread can read InReadLock without taking the lock. It is set before
        /// the lock is requested and cleared after it is released, so it also reads true while the
        /// caller is still waiting for the lock.
        /// </summary>
        protected volatile bool inReadLock;
        /// <summary>
        /// Follows the same order as inReadLock: set before the write lock is requested, cleared
        /// after it is released.
        /// </summary>
        protected volatile bool inWriteLock;

        /// <summary>
        /// Created with SupportsRecursion, so a thread already holding the read lock through
        /// EnterReadLock or a guard can still call the query methods, which take the read lock
        /// again. A thread holding only the read lock still cannot take the write lock;
        /// ReaderWriterLockSlim throws LockRecursionException in that case.
        /// </summary>
        protected ReaderWriterLockSlim collectionLock;

        /// <summary>
        /// Not assigned in this class; a subclass must set it before any query runs. Locked members
        /// read it only while holding collectionLock, and the Unsafe members read it without the
        /// lock.
        /// </summary>
        protected TCollection baseCollection;

        #region 集合函数

        /// <summary>
        ///     将序列转换到数组
        /// </summary>
        /// <returns>副本数组</returns>
        public virtual TSource[] ToArray()
        {
            // The copy is made while the read lock is held, so writers wait until every element is
            // copied. The array does not change with later adds or removes, but reference-type
            // elements are still shared with the collection.
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToArray();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }


        /// <summary>
        ///     将序列转换到列表
        /// </summary>
        /// <returns>副本列表</returns>
        public virtual List<TSource> ToList()
        {
            // Like ToArray, this copies under the lock; the caller may modify the returned list
            // freely without affecting the collection.
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        #region 与Linq类似的操作，参见当前版本的C#文档
        /// <summary>
        /// The predicate is called for each element while the read lock is held, so it must not try
        /// to take this collection's write lock. On an empty collection LINQ returns true without
        /// calling the predicate.
        /// </summary>
        public virtual bool All(Func<TSource, bool> predicate)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.All(predicate);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reads the live collection rather than a copy. A check-then-act sequence such as Any
        /// followed by First needs a read lock or guard held across both calls to see the same
        /// contents.
        /// </summary>
        public virtual bool Any()
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Any();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// LINQ stops at the first match, so the predicate is not called for the remaining
        /// elements.
        /// </summary>
        public virtual bool Any(Func<TSource, bool> predicate)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Any(predicate);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// This and the other members that return a deferred sequence run it over a copy taken
        /// under the read lock, so enumerating the result later never reads baseCollection.
        /// </summary>
        public virtual IEnumerable<TSource> Concat(IEnumerable<TSource> second)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Concat(second);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// If TCollection implements ICollection&lt;TSource&gt;, LINQ forwards to that collection's
        /// own Contains, so the equality rule is the collection's. Otherwise the default equality
        /// comparer is used.
        /// </summary>
        public virtual bool Contains(TSource value)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Contains(value);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual bool Contains(TSource value, IEqualityComparer<TSource> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Contains(value, comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// This check must come before the lock is used, because Dispose sets collectionLock to
        /// null. After disposal both overloads report 0, even though baseCollection may still hold
        /// elements.
        /// </summary>
        public virtual int Count()
        {
            if (disposed) return 0;
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Count();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The predicate runs under the read lock, once per element.
        /// </summary>
        public virtual int Count(Func<TSource, bool> predicate)
        {
            if (disposed) return 0;
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Count(predicate);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Duplicates are removed when the result is enumerated, outside the lock, over the copy,
        /// and the first occurrence keeps its position. For example, [3,1,3,2] yields 3,1,2.
        /// </summary>
        public virtual IEnumerable<TSource> Distinct()
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Distinct();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The comparer is called only during later enumeration of the result, not while the lock
        /// is held.
        /// </summary>
        public virtual IEnumerable<TSource> Distinct(IEqualityComparer<TSource> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Distinct(comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The index counts from 0 in enumeration order. A negative index or one at or past the
        /// count throws ArgumentOutOfRangeException, and the finally block still releases the lock.
        /// </summary>
        public virtual TSource ElementAt(int index)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ElementAt(index);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns default(TSource) for an out-of-range index. For reference types that is null,
        /// which looks the same as a stored null element.
        /// </summary>
        public virtual TSource ElementAtOrDefault(int index)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ElementAtOrDefault(index);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The second sequence is read only when the result is enumerated, so changes made to it
        /// before then are seen. The result has set semantics: [1,1,2,3] except [2] yields 1,3.
        /// </summary>
        public virtual IEnumerable<TSource> Except(IEnumerable<TSource> second)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Except(second);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IEnumerable<TSource> Except(IEnumerable<TSource> second, IEqualityComparer<TSource> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Except(second, comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException on an empty collection; the exception passes through
        /// after the finally block releases the lock.
        /// </summary>
        public virtual TSource First()
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.First();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Also throws InvalidOperationException when no element matches, after the predicate has
        /// been called for every element.
        /// </summary>
        public virtual TSource First(Func<TSource, bool> predicate)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.First(predicate);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns default(TSource) when the collection is empty instead of throwing.
        /// </summary>
        public virtual TSource FirstOrDefault()
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.FirstOrDefault();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual TSource FirstOrDefault(Func<TSource, bool> predicate)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.FirstOrDefault(predicate);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// For an IList, LINQ reads the last index directly; otherwise it walks the whole
        /// collection while the lock is held.
        /// </summary>
        public virtual TSource Last()
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Last();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual TSource Last(Func<TSource, bool> predicate)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Last(predicate);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual TSource LastOrDefault()
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.LastOrDefault();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual TSource LastOrDefault(Func<TSource, bool> predicate)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.LastOrDefault(predicate);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The key and result selectors run over the copy on the first enumeration of the result,
        /// not under the lock. All groups are built at that point.
        /// </summary>
        public virtual IEnumerable<TResult> GroupBy<TKey, TResult>(Func<TSource, TKey> keySelector,
            Func<TKey, IEnumerable<TSource>, TResult> resultSelector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().GroupBy(keySelector, resultSelector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IEnumerable<TResult> GroupBy<TKey, TResult>(Func<TSource, TKey> keySelector,
            Func<TKey, IEnumerable<TSource>, TResult> resultSelector, IEqualityComparer<TKey> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().GroupBy(keySelector, resultSelector, comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The element selector projects each item before grouping. With key x=&gt;x%2 and element
        /// x=&gt;x*10 over [1,2,3], key 1 gets 10,30 and key 0 gets 20.
        /// </summary>
        public virtual IEnumerable<TResult> GroupBy<TKey, TElement, TResult>(Func<TSource, TKey> keySelector,
            Func<TSource, TElement> elementSelector, Func<TKey, IEnumerable<TElement>, TResult> resultSelector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().GroupBy(keySelector, elementSelector, resultSelector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IEnumerable<TResult> GroupBy<TKey, TElement, TResult>(Func<TSource, TKey> keySelector,
            Func<TSource, TElement> elementSelector, Func<TKey, IEnumerable<TElement>, TResult> resultSelector,
            IEqualityComparer<TKey> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().GroupBy(keySelector, elementSelector, resultSelector, comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Groups come out in the order each key first appears in the copy.
        /// </summary>
        public virtual IEnumerable<IGrouping<TKey, TSource>> GroupBy<TKey>(Func<TSource, TKey> keySelector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().GroupBy(keySelector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IEnumerable<IGrouping<TKey, TSource>> GroupBy<TKey>(Func<TSource, TKey> keySelector,
            IEqualityComparer<TKey> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().GroupBy(keySelector, comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IEnumerable<IGrouping<TKey, TElement>> GroupBy<TKey, TElement>(Func<TSource, TKey> keySelector,
            Func<TSource, TElement> elementSelector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().GroupBy(keySelector, elementSelector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IEnumerable<IGrouping<TKey, TElement>> GroupBy<TKey, TElement>(Func<TSource, TKey> keySelector,
            Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().GroupBy(keySelector, elementSelector, comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Set semantics apply over the copy: [1,2,2,3] intersect [2,3,4] yields 2,3.
        /// </summary>
        public virtual IEnumerable<TSource> Intersect(IEnumerable<TSource> second)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Intersect(second);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IEnumerable<TSource> Intersect(IEnumerable<TSource> second, IEqualityComparer<TSource> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Intersect(second, comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The inner sequence is read in full when enumeration starts, and outer order is kept. An
        /// outer element matching n inner elements produces n results.
        /// </summary>
        public virtual IEnumerable<TResult> Join<TInner, TKey, TResult>(IEnumerable<TInner> inner,
            Func<TSource, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector,
            Func<TSource, TInner, TResult> resultSelector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Join(inner, outerKeySelector, innerKeySelector, resultSelector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IEnumerable<TResult> Join<TInner, TKey, TResult>(IEnumerable<TInner> inner,
            Func<TSource, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector,
            Func<TSource, TInner, TResult> resultSelector, IEqualityComparer<TKey> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Join(inner, outerKeySelector, innerKeySelector, resultSelector, comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Uses Comparer&lt;TSource&gt;.Default. On an empty collection, LINQ throws
        /// InvalidOperationException for a non-nullable value type and returns null for a reference
        /// or nullable type.
        /// </summary>
        public virtual TSource Max()
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Max();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The selector runs under the read lock for every element.
        /// </summary>
        public virtual TResult Max<TResult>(Func<TSource, TResult> selector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Max(selector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual TSource Min()
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Min();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual TResult Min<TResult>(Func<TSource, TResult> selector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Min(selector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The stable sort runs over the copy when the result is first enumerated. ThenBy can be
        /// chained on the returned IOrderedEnumerable without involving the lock.
        /// </summary>
        public virtual IOrderedEnumerable<TSource> OrderBy<TKey>(Func<TSource, TKey> keySelector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().OrderBy(keySelector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IOrderedEnumerable<TSource> OrderBy<TKey>(Func<TSource, TKey> keySelector,
            IComparer<TKey> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().OrderBy(keySelector, comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Also stable, so elements with equal keys keep their order from the copy.
        /// </summary>
        public virtual IOrderedEnumerable<TSource> OrderByDescending<TKey>(Func<TSource, TKey> keySelector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().OrderByDescending(keySelector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IOrderedEnumerable<TSource> OrderByDescending<TKey>(Func<TSource, TKey> keySelector,
            IComparer<TKey> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().OrderByDescending(keySelector, comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The selector runs each time the result is enumerated. Enumerating twice calls it twice,
        /// both times over the same copy.
        /// </summary>
        public virtual IEnumerable<TResult> Select<TResult>(Func<TSource, TResult> selector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Select(selector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The index passed to the selector counts from 0 in the copy's order.
        /// </summary>
        public virtual IEnumerable<TResult> Select<TResult>(Func<TSource, int, TResult> selector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Select(selector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Nested sequences returned by the selector are read during enumeration, outside the lock.
        /// </summary>
        public virtual IEnumerable<TResult> SelectMany<TResult>(Func<TSource, IEnumerable<TResult>> selector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().SelectMany(selector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IEnumerable<TResult> SelectMany<TResult>(Func<TSource, int, IEnumerable<TResult>> selector)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().SelectMany(selector);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException if the collection holds zero elements or more than one.
        /// </summary>
        public virtual TSource Single()
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Single();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual TSource Single(Func<TSource, bool> predicate)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.Single(predicate);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns default(TSource) when the collection is empty, but still throws when it holds
        /// more than one element.
        /// </summary>
        public virtual TSource SingleOrDefault()
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.SingleOrDefault();
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual TSource SingleOrDefault(Func<TSource, bool> predicate)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.SingleOrDefault(predicate);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Elements of the copy come first, then new ones from second: [1,2,2] union [2,3] yields
        /// 1,2,3.
        /// </summary>
        public virtual IEnumerable<TSource> Union(IEnumerable<TSource> second)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Union(second);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual IEnumerable<TSource> Union(IEnumerable<TSource> second, IEqualityComparer<TSource> comparer)
        {
            try
            {
                collectionLock.EnterReadLock();
                return baseCollection.ToList().Union(second, comparer);
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Unlike the other filtering members, this fills a List while the lock is held. Every
        /// predicate call happens under the lock, and the returned list is independent of the
        /// collection.
        /// </summary>
        public virtual List<TSource> Where(Func<TSource, bool> predicate)
        {
            
            try
            {
                collectionLock.EnterReadLock();
                List<TSource> ret = new List<TSource>();
                foreach (TSource t in baseCollection)
                {
                    if (predicate(t)) ret.Add(t);
                }
                return ret;
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        public virtual List<TSource> Where(Func<TSource, int, bool> predicate)
        {
            try
            {
                collectionLock.EnterReadLock();
                List<TSource> ret = new List<TSource>();
                // Counts every element, not just matches. For a,b,c with predicate (t,i)=>i!=1,
                // the result is [a,c].
                int i = 0;
                foreach (TSource t in baseCollection)
                {
                    if (predicate(t,i)) ret.Add(t);
                    ++i;
                }
                return ret;
            }
            finally
            {
                collectionLock.ExitReadLock();
            }
        }

        #endregion

        #endregion
        #region IRWLockable

        /// <summary>
        /// Reflects the flag written by EnterReadLock and ExitReadLock, not the lock's own state.
        /// Guards from GetReadLockGuard receive only the lock, so they never change this value.
        /// </summary>
        public bool InReadLock => inReadLock;

        public bool InWriteLock => inWriteLock;

        #endregion

        #region IDisposable

        /// <summary>
        /// Builds the lock but leaves baseCollection at its default, so the deriving class must set
        /// it.
        /// </summary>
        protected RWLockEnumerable()
        {
            elementType = typeof(TSource);
            collectionLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        }

        /// <summary>
        /// The finalizer runs the same path with disposing false, so the lock is released there
        /// too.
        /// </summary>
        ~RWLockEnumerable() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the lock is disposed only once.
            if (disposed) return;
            if (disposing)
            {
            }

            collectionLock.Dispose();
            // baseCollection is left in place, so the Unsafe members can still read it after
            // disposal, and Count relies on the disposed flag instead of this field.
            collectionLock = null;
            disposed = true;
        }

        #endregion

        #region IEnumerable
        /// <summary>
        /// 用作迭代器，如果集合正在锁定状态则等待，请勿用于修改集合
        /// </summary>
        /// <returns>迭代器</returns>
        public virtual IEnumerator<TSource> GetEnumerator()
        {
            // The read lock is held only while the enumerator is constructed and is released
            // before this method returns. Going through EnterReadLock and ExitReadLock also sets
            // and clears inReadLock.
            try
            {
                EnterReadLock();
                return new RWLockEnumerator<TSource>(baseCollection);
            }
            finally
            {
                ExitReadLock();
            }
        }

        /// <summary>
        /// The non-generic form forwards to the generic one, so a foreach over IEnumerable takes
        /// the same path.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        #endregion
        #region IRWLockable

        /// <summary>
        /// Both guard types receive the same lock the query methods use, so a thread holding a read
        /// guard can still call the queries recursively.
        /// </summary>
        public ReadLockGuard GetReadLockGuard()=>new ReadLockGuard(collectionLock);

        public WriteLockGuard GetWriteLockGuard()=>new WriteLockGuard(collectionLock);

        /// <summary>
        /// Each explicit interface member forwards to the public method of the same name below.
        /// </summary>
        [Obsolete("建议使用GetReadLockGuard")]
        void IRWLockable.EnterReadLock() => EnterReadLock();

        /// <summary>
        ///     进入只读锁
        /// </summary>
        public void EnterReadLock()
        {
            // Must be paired with ExitReadLock on the same thread. ReaderWriterLockSlim throws
            // SynchronizationLockException if a thread exits a lock it does not hold.
            inReadLock = true;
            collectionLock.EnterReadLock();
        }

        [Obsolete("建议使用GetReadLockGuard")]
        void IRWLockable.ExitReadLock() => ExitReadLock();

        /// <summary>
        ///     退出只读锁
        /// </summary>
        public void ExitReadLock()
        {
            // The lock is released before the flag is cleared, the reverse of the order used on
            // entry.
            collectionLock.ExitReadLock();
            inReadLock = false;
        }

        [Obsolete("建议使用GetWriteLockGuard")]
        void IRWLockable.EnterWriteLock() => EnterWriteLock();

        /// <summary>
        ///     进入写锁
        /// </summary>
        public void EnterWriteLock()
        {
            // Waits until readers and writers on other threads have left. A thread that already
            // holds only the read lock gets LockRecursionException from this call.
            inWriteLock = true;
            collectionLock.EnterWriteLock();
        }

        [Obsolete("建议使用GetWriteLockGuard")]
        void IRWLockable.ExitWriteLock() => ExitWriteLock();

        /// <summary>
        ///     退出写锁
        /// </summary>
        public void ExitWriteLock()
        {
            // Like ExitReadLock, this releases the lock before clearing the flag.
            collectionLock.ExitWriteLock();
            inWriteLock = false;
        }

        #endregion

        #region 与Linq类似的未锁定操作，参见当前版本的C#文档,避免锁死
        /// <summary>
        /// These read baseCollection with no lock and no disposed check, so after disposal this
        /// count is the real count, not 0. Callers must hold a lock themselves or accept racing
        /// with writers.
        /// </summary>
        public virtual int UnsafeGetCount() => baseCollection.Count();
        /// <summary>
        /// Returns the collection's own enumerator. For a List&lt;T&gt;, that enumerator throws
        /// InvalidOperationException if the list changes while it is in use.
        /// </summary>
        public IEnumerator<TSource> UnsafeGetEnumerator() => baseCollection.GetEnumerator();
        public virtual TSource[] UnsafeToArray() => baseCollection.ToArray();
        public virtual List<TSource> UnsafeToList() => baseCollection.ToList();
        #endregion
    }
}
