/*
 * Base for expression parsers that keeps the operand parser used to read single values; subclasses
 * implement Parse and use parsed to report success.
 */
namespace TELNELIX.Configuration.FilterExpressions
{
    public abstract class LogicalExpressionParser<TEx, T> : ILogicalExpressionParser<TEx, T>
        where TEx : ILogicalExpression<T>
    {
        protected IOperandParser<T> _operandParser;

        public LogicalExpressionParser(IOperandParser<T> operandParser)
        {
            _operandParser = operandParser;
        }

        public abstract TEx Parse(string exStr, out bool parsed);
    }
}
