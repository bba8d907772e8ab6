/*
 * Matches a value when any of its alternatives matches. The nested parser builds one from text
 * whose '|'-separated parts are each accepted by one of the possible parsers, and Serialize joins
 * the parts with '|' in the form that parser reads back. GeneratePassingValue picks one
 * alternative at random and returns that alternative's passing value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELNELIX.Configuration.FilterExpressions
{
    public class LogicalOrExpression<T> : ILogicalExpression<T>
    {
        private IEnumerable<ILogicalExpression<T>> _operandExpressions;

        public LogicalOrExpression(IEnumerable<ILogicalExpression<T>> operandExpressions)
        {
            _operandExpressions = operandExpressions;
        }

        public IEnumerable<T> AllOperands
        {
            get
            {
                // Operands are flattened in order, and duplicates across alternatives are kept.
                return _operandExpressions.SelectMany(ex => ex.AllOperands);
            }
        }

        public string ExpressionText { get; set; }

        public bool Execute(T val)
        {
            // Any stops at the first alternative that matches; with no alternatives the result is
            // false.
            return _operandExpressions.Any(opEx => opEx.Execute(val));
        }

        /// <summary>
        /// One Random per closed generic type, created once, so repeated calls draw from the same
        /// sequence instead of being reseeded.
        /// </summary>
        static Random _random = new Random();

        public T GeneratePassingValue(Func<T, T> differentValueFactory)
        {
            // The upper bound of Next is exclusive, so with 3 alternatives ind is 0, 1 or 2; the
            // sequence is enumerated again by Count and ElementAt.
            var ind = _random.Next(0, _operandExpressions.Count());
            return _operandExpressions.ElementAt(ind).GeneratePassingValue(differentValueFactory);
        }

        public string Serialize(Func<T, string> operandSerializer)
        {
            return string.Join("|", _operandExpressions.Select(ex => ex.Serialize(operandSerializer)));
        }

        public class LogicalOrExpressionParser : CompositeLogicalExpressionParser<ILogicalExpression<T>, T>
        {
            public LogicalOrExpressionParser(IEnumerable<ILogicalExpressionParser<ILogicalExpression<T>, T>> orableExpressions)
                : base(orableExpressions)
            {
            }

            public override ILogicalExpression<T> Parse(string exStr, out bool parsed)
            {
                if (string.IsNullOrWhiteSpace(exStr))
                {
                    parsed = false;
                    return null;
                }

                // Empty pieces are dropped, so "1||2" splits into the same two parts as "1|2".
                var splittedExStr = exStr.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                var parsedOpExpressions = splittedExStr
                    .Select(opExStr => base.Parse(opExStr, out _))
                    .Where(opEx => opEx != null).ToList();

                // At least two alternatives are required and every part must parse. A lone "5" is
                // rejected here, and "5|x" fails as a whole if x cannot be parsed.
                if (parsedOpExpressions.Count > 1 && parsedOpExpressions.Count == splittedExStr.Length)
                {
                    parsed = true;
                    return new LogicalOrExpression<T>(parsedOpExpressions);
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
