namespace TELNELIX.Configuration.FilterExpressions
{
    /// <summary>
    /// Covariant in TEx, so parsers of different expression kinds can stand in one list of
    /// ILogicalExpressionParser&lt;ILogicalExpression&lt;T&gt;, T&gt;.
    /// </summary>
    public interface ILogicalExpressionParser<out TEx, T>
        where TEx : ILogicalExpression<T>
    {
        /// <summary>
        /// parsed tells whether the text was this parser's form; the result is then the expression.
        /// </summary>
        TEx Parse(string exStr, out bool parsed);
    }
}
