/*
 * Enumerates a private array copy of a collection, made once in the constructor, so stepping
 * through it needs no lock and later changes to the source do not show. The ICollection
 * constructor sizes the array from Count and fills it with CopyTo; the IEnumerable constructor
 * uses ToArray.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace JalviRel.Collections
{
    internal struct RWLockEnumerator<T> : IEnumerator<T>
    {
        T[] itemList;
        int index;
        T current;

        public T Current
        {
            get
            {
                return current;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return current;
            }
        }

        public RWLockEnumerator(IEnumerable<T> collection)
        {
            this.itemList = collection.ToArray();
            this.index = -1;
            this.current = default(T);
        }

        /// <summary>
        /// For an argument such as List&lt;T&gt;, C# overload resolution picks this constructor,
        /// since ICollection&lt;T&gt; is more specific than IEnumerable&lt;T&gt;.
        /// </summary>
        public RWLockEnumerator(ICollection<T> collection)
        {
            this.itemList = new T[collection.Count];
            collection.CopyTo(itemList, 0);
            this.index = -1;
            this.current = default(T);
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            this.index++;

            if (this.index < this.itemList.Length)
            {
                this.current = this.itemList[this.index];
                return true;
            }
            else
            {
                // Current is default(T) before the first MoveNext and after the end is reached.
                this.current = default(T);
                return false;
            }
        }

        public void Reset()
        {
            this.index = -1;
            this.current = default(T);
        }
    }
}
