/*
 * Wraps a boolean in a long holding 0 or 1 so that reads and writes go through Interlocked and can
 * be shared across threads without a lock. Comparison, equality and hashing all use the value read
 * at the moment of the call, so two instances are equal whenever they hold the same value.
 */
namespace JalviRel.Threading {
    using System;
    using System.Threading;
    public class AtomicBool : IComparable, IComparable<bool>, IComparable<AtomicBool>, IEquatable<bool>, IEquatable<AtomicBool> {
        private long _value;

        public AtomicBool() {
            _value = 0;
        }

        public AtomicBool(bool value) {
            _value = value ? 1 : 0;
        }

        public bool Get() {
            return Interlocked.Read(ref _value) != 0;
        }

        public void Set(bool value) {
            Interlocked.Exchange(ref _value, value ? 1 : 0);
        }

        public static implicit operator bool(AtomicBool value) {
            return value.Get();
        }

        /// <summary>
        /// Sets the value only when it currently equals cmpValue and returns the value held before
        /// the call, not whether the swap happened; e.g. on true, CompareExchange(false, true) sets
        /// false and returns true.
        /// </summary>
        public bool CompareExchange(bool value, bool cmpValue) {
            return Interlocked.CompareExchange(ref _value, value ? 1 : 0, cmpValue ? 1 : 0) != 0;
        }

        /// <summary>
        /// Compares held values rather than references, so two distinct instances that both hold
        /// true are ==.
        /// </summary>
        public static bool operator ==(AtomicBool value1, AtomicBool value2) {
            return value1.Get() == value2.Get();
        }

        public static bool operator !=(AtomicBool value1, AtomicBool value2) {
            return value1.Get() != value2.Get();
        }

        public static bool operator ==(AtomicBool value1, Boolean value2) {
            return value1.Get() == value2;
        }

        public static bool operator !=(AtomicBool value1, Boolean value2) {
            return value1.Get() != value2;
        }

        /// <summary>
        /// null sorts before any instance, plain bools compare by value with false before true, and
        /// any other type throws NotSupportedException.
        /// </summary>
        public int CompareTo(object obj) {
            if (obj == null) {
                return 1;
            } else if (obj is AtomicBool) {
                return CompareTo(obj as AtomicBool);
            } else if (obj is bool) {
                return CompareTo((bool)obj);
            } else {
                throw new NotSupportedException(obj.GetType().FullName);
            }
        }

        public int CompareTo(bool other) {
            return Get().CompareTo(other);
        }

        public int CompareTo(AtomicBool other) {
            return this.Get().CompareTo(other.Get());
        }

        public bool Equals(bool other) {
            return Get() == other;
        }

        public bool Equals(AtomicBool other) {
            return Get() == other.Get();
        }


        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            } else if (obj is AtomicBool) {
                return Equals(obj as AtomicBool);
            } else if (obj is bool) {
                return Equals((bool)obj);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// The hash follows the current value, so it changes whenever the value does.
        /// </summary>
        public override int GetHashCode() {
            return Get().GetHashCode();
        }

        public override string ToString() {
            return Get().ToString();
        }


    }
}
