/*
 * Wraps a comparison delegate in both the generic and the non-generic comparer interfaces, so a
 * lambda can be passed wherever an IComparer is required, such as to sorting methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TELNELIX.Utils
{
    public class GenericComparer<T> : IComparer<T>, IComparer
    {
        private Func<T, T, int> _func;

        public GenericComparer(Func<T, T, int> func)
        {
            _func = func;
        }

        public int Compare(T x, T y)
        {
            return _func(x, y);
        }

        public int Compare(object x, object y)
        {
            // Null or non-T arguments fail the is checks, so they reach the exception instead of
            // the delegate.
            if (x is T && y is T)
            {
                return _func((T)x, (T)y);
            }

            throw new NotImplementedException();
        }
    }

    public static class GenericComparer
    {
        public static GenericComparer<T> Create<T>(Func<T, T, int> func)
        {
            return new GenericComparer<T>(func);
        }

        /// <summary>
        /// The sequence is not read; it lets the compiler infer T from its element type, which also
        /// works for anonymous types.
        /// </summary>
        public static GenericComparer<T> CreateComparerForElements<T>(this IEnumerable<T> enumerable, Func<T, T, int> func)
        {
            return new GenericComparer<T>(func);
        }

    }
}
