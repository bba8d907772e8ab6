/*
 * Tries a sequence of parsers in order and returns the first expression that any of them produces,
 * so the order of the parsers decides which syntax wins. The instance form uses the parsers given
 * to the constructor, and the static form takes them on each call. It passes null as the operand
 * parser because it reads no operands itself.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELNELIX.Configuration.FilterExpressions
{
    public class CompositeLogicalExpressionParser<TEx, T> : LogicalExpressionParser<TEx, T>
        where TEx : ILogicalExpression<T>
    {
        protected IEnumerable<ILogicalExpressionParser<ILogicalExpression<T>, T>> _possibleParsers;

        public CompositeLogicalExpressionParser(
            IEnumerable<ILogicalExpressionParser<ILogicalExpression<T>, T>> possibleParsers) : base(null)
        {
            _possibleParsers = possibleParsers;
        }

        public override TEx Parse(string exStr, out bool parsed)
        {
            return Parse(exStr, _possibleParsers, out parsed);
        }

        public static TEx Parse(string exStr,
            IEnumerable<ILogicalExpressionParser<ILogicalExpression<T>, T>> possibleParsers,
            out bool parsed)
        {
            // Each TryParse attempt writes ex. FirstOrDefault stops at the first success, so ex
            // then holds that parser's result; if none succeeds, parsed is false.
            ILogicalExpression<T> ex = null;
            var parser = possibleParsers
                .FirstOrDefault(v => v.TryParse(exStr, out ex));

            parsed = parser != null;
            return (TEx)ex;
        }
    }
}
