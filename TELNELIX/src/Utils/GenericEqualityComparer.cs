using System;
using System.Collections.Generic;

namespace TELNELIX.Utils
{
    public class GenericEqualityComparer<T> : IEqualityComparer<T>
    {
        private Func<T, T, bool> _func;
        private Func<T, int> _hashFunc;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="func">A function that compares elements.</param>
        /// <param name="hashFunc">
        /// A function that produces a hash code from an element. If null, the comparer will throw 
        /// a NotImplementedException on GetHashCode method call.
        /// </param>
        public GenericEqualityComparer(Func<T, T, bool> func, Func<T, int> hashFunc)
        {
            _func = func;
            _hashFunc = hashFunc;
        }

        bool IEqualityComparer<T>.Equals(T x, T y)
        {
            return _func(x, y);
        }

        /// <summary>
        /// Without a hash function, hashed collections such as Dictionary or Distinct throw here.
        /// Equals alone is enough for linear comparisons.
        /// </summary>
        int IEqualityComparer<T>.GetHashCode(T obj)
        {
            if (_hashFunc != null)
            {
                return _hashFunc(obj);
            }

            throw new NotImplementedException();
        }
    }
}
