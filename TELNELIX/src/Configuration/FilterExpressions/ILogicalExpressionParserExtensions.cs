/*
 * Turns a parser's Parse(string, out bool) into the usual TryParse form, which lets parsers be
 * used inside LINQ predicates as the composite parser does.
 */
namespace TELNELIX.Configuration.FilterExpressions
{
    public static class ILogicalExpressionParserExtensions
    {
        public static bool TryParse<TEx, T>(this ILogicalExpressionParser<TEx, T> self, string exStr, out TEx ex) where TEx : ILogicalExpression<T>
        {
            bool parsed;
            ex = self.Parse(exStr, out parsed);
            return parsed;
        }
    }
}
