/*
 * Parses bracketed set text. "[a-b]" becomes a range, "[^a-b]" a negated range and "[^a]" a
 * negated single value, with each operand read by the operand parser. Subclasses decide through
 * IsValidRange which pairs of bounds form a range. The comparer and the range validator are handed
 * on to the expressions that are built. Any other text, including "[a]" without a caret, gives
 * parsed as false.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TELNELIX.Configuration.FilterExpressions
{
    public abstract class SetExpressionParser<T> : LogicalExpressionParser<ILogicalExpression<T>, T>
    {
        private IComparer<T> _comparer;
        private Func<T, bool> _rangeValValidator;

        /// <summary>
        /// Called only after both bounds have parsed; returning false makes the whole text
        /// unparsed.
        /// </summary>
        protected abstract bool IsValidRange(T lowerBound, T upperBound);

        public SetExpressionParser(IOperandParser<T> operandParser, IComparer<T> comparer, Func<T, bool> rangeValValidator)
            : base(operandParser)
        {
            _comparer = comparer;
            _rangeValValidator = rangeValValidator;
        }

        public override ILogicalExpression<T> Parse(string exStr, out bool parsed)
        {
            if (string.IsNullOrWhiteSpace(exStr))
            {
                parsed = false;
                return null;
            }

            // The brackets must be the outermost characters, so surrounding spaces make the text
            // unparsed.
            if (!exStr.StartsWith("[") || !exStr.EndsWith("]"))
            {
                parsed = false;
                return null;
            }

            // Strips the brackets, so "[^1-3]" becomes "^1-3"; the caret is then removed and
            // negate is set.
            exStr = exStr.Substring(1, exStr.Length - 2);
            bool negate = false;
            if (exStr.StartsWith("^"))
            {
                negate = true;
                exStr = exStr.Substring(1, exStr.Length - 1);
            }

            // The regex splits at the first '-' that is not the first character and does not follow
            // an exponent 'E', so "[-5--3]" gives the bounds "-5" and "-3", "[1E-05-3]" gives
            // "1E-05" and "3", and "[^-5]" is no range.
            var rangeMatches = rangeRegex.Matches(exStr);
            // The pattern is anchored at both ends, so it matches at most once and Count is 0 or
            // 1.
            if (rangeMatches.Count == 1)
            {
                var rangeMatch = rangeMatches[0];

                T lowerBound;
                T upperBound;
                // If either bound fails to parse or the range is rejected, control falls through
                // to the final return with parsed false.
                if (_operandParser.TryParseOperand(rangeMatch.Groups[1].Value, out lowerBound)
                    && _operandParser.TryParseOperand(rangeMatch.Groups[2].Value, out upperBound)
                    && IsValidRange(lowerBound, upperBound))
                {
                    parsed = true;

                    var range = new RangeExpression<T>(lowerBound, upperBound, _comparer, _rangeValValidator);
                    if (!negate)
                        return range;
                    else
                        return new NegateExpression<T>(range);
                }
            }
            else if (rangeMatches.Count == 0 && negate)
            {
                T number;
                // If the operand fails to parse, parsed stays false and the final return gives
                // null.
                parsed = _operandParser.TryParseOperand(exStr, out number);
                if (parsed)
                {
                    return new NegateExpression<T>(new EqualsExpression<T>(number, _comparer));
                }
            }

            parsed = false;
            return null;
        }

        /// <summary>
        /// Group 2 can be empty, as in "5-", and is then handed to the operand parser as an empty
        /// upper bound.
        /// </summary>
        private static Regex rangeRegex = new Regex("^(.+?)(?<![eE])-(.*)$");
    }
}
