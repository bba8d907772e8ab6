/*
 * Inverts another expression: it matches exactly the values the wrapped expression rejects,
 * reports the same operands, and serializes in the "[^...]" form that the set parser reads. To
 * produce a passing value it takes the wrapped expression's passing value and asks the factory for
 * a different one.
 */
using System;
using System.Collections.Generic;

namespace TELNELIX.Configuration.FilterExpressions
{
    class NegateExpression<T> : ILogicalExpression<T>
    {
        ILogicalExpression<T> _exToNegate;

        public NegateExpression(ILogicalExpression<T> exToNegate)
        {
            _exToNegate = exToNegate;
        }

        public IEnumerable<T> AllOperands { get { return _exToNegate.AllOperands; } }

        public string ExpressionText { get; set; }

        public bool Execute(T val)
        {
            return !_exToNegate.Execute(val);
        }

        public T GeneratePassingValue(Func<T, T> differentValueFactory)
        {
            // The factory must return a value the wrapped expression rejects; for a wrapped range,
            // the value it is given is the lower bound.
            return differentValueFactory(_exToNegate.GeneratePassingValue(differentValueFactory));
        }

        public string Serialize(Func<T, string> operandSerializer)
        {
            // A negated range reads "[^a-b]", so the range's own brackets are left out.
            var negated = _exToNegate.Serialize(operandSerializer);
            return "[^" + (_exToNegate is RangeExpression<T> ? negated.Substring(1, negated.Length - 2) : negated) + "]";
        }
    }
}
