/*
 * Matches values between two bounds, inclusive at both ends as judged by the comparer, once an
 * optional validator has accepted the value. Its passing value is the lower bound, and it
 * serializes as "[lower-upper]".
 */
using System;
using System.Collections.Generic;

namespace TELNELIX.Configuration.FilterExpressions
{
    class RangeExpression<T> : ILogicalExpression<T>
    {
        private T _lowerBound;
        private T _upperBound;
        private IEnumerable<T> _operands;
        private IComparer<T> _comparer;
        /// <summary>
        /// May be null, in which case every value goes straight to the bound checks.
        /// </summary>
        private Func<T, bool> _valValidator;

        public RangeExpression(T lowerBound, T upperBound, IComparer<T> comparer, Func<T, bool> valValidator)
        {
            _lowerBound = lowerBound;
            _upperBound = upperBound;
            _operands = new List<T>() { _lowerBound, _upperBound };
            _comparer = comparer;
            _valValidator = valValidator;
        }

        public IEnumerable<T> AllOperands { get { return _operands; } }

        public string ExpressionText { get; set; }

        public bool Execute(T val)
        {
            if (_valValidator != null && !_valValidator(val))
                return false;

            // With bounds 3 and 5, both 3 and 5 pass and 6 fails; the order of the bounds is
            // checked by SetExpressionParser through IsValidRange before it builds a range.
            return _comparer.Compare(val, _lowerBound) >= 0
                && _comparer.Compare(val, _upperBound) <= 0;
        }

        public T GeneratePassingValue(Func<T, T> differentValueFactory)
        {
            return _lowerBound;
        }

        public string Serialize(Func<T, string> operandSerializer)
        {
            return "[" + operandSerializer(_lowerBound) + "-" + operandSerializer(_upperBound) + "]";
        }
    }
}
