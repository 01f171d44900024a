/*
 * Declares RWLockCollection on top of RWLockEnumerable for any TCollection that is an
 * ICollection<T>.
 */
using System.Collections;
using System.Collections.Generic;

using JalviRel.Threading;

namespace JalviRel.Collections
{
    public partial class RWLockCollection<T, TCollection> : RWLockEnumerable<T, TCollection>, ICollection<T>, IReadOnlyCollection<T>
        where TCollection : ICollection<T>
    {
        public RWLockCollection()
        {
        }
    }
}
