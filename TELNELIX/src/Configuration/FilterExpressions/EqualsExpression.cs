/*
 * Matches values that the supplied comparer ranks equal to a single operand, so a comparer result
 * of zero decides equality, not Equals. The nested parser builds one from any text the operand
 * parser accepts. The operand is both the passing value it generates and its serialized form.
 */
using System;
using System.Collections.Generic;

namespace TELNELIX.Configuration.FilterExpressions
{
    public class EqualsExpression<T> : ILogicalExpression<T>
    {
        private T _to;
        private IEnumerable<T> _operands;
        private IComparer<T> _comparer;

        public EqualsExpression(T to, IComparer<T> comparer)
        {
            _to = to;
            // The single-item list is built once, so AllOperands returns the same sequence on
            // every call.
            _operands = new List<T>() { _to };
            _comparer = comparer;
        }

        public IEnumerable<T> AllOperands { get { return _operands; } }

        public string ExpressionText { get; set; }

        public virtual bool Execute(T val)
        {
            return _comparer.Compare(val, _to) == 0;
        }

        /// <summary>
        /// The factory is not needed, because the stored operand always passes.
        /// </summary>
        public T GeneratePassingValue(Func<T, T> differentValueFactory)
        {
            return _to;
        }

        public string Serialize(Func<T, string> operandSerializer)
        {
            return operandSerializer(_to);
        }

        public class EqualsExpressionParser : LogicalExpressionParser<EqualsExpression<T>, T>
        {
            private IComparer<T> _comparer;

            public EqualsExpressionParser(IOperandParser<T> operandParser, IComparer<T> comparer)
                : base(operandParser)
            {
                _comparer = comparer;
            }

            /// <summary>
            /// The whole string must be one operand; no brackets or separators are expected around
            /// it.
            /// </summary>
            public override EqualsExpression<T> Parse(string exStr, out bool parsed)
            {
                T op;
                if (_operandParser.TryParseOperand(exStr, out op))
                {
                    parsed = true;
                    return new EqualsExpression<T>(op, _comparer);
                }
                else
                {
                    parsed = false;
                    return null;
                }
            }
        }
    }
}
