namespace TELNELIX.Configuration.FilterExpressions
{
    /// <summary>
    /// Reads one operand of an expression, such as a number or a colour.
    /// </summary>
    public interface IOperandParser<T>
    {
        bool TryParseOperand(string operandStr, out T operand);
    }
}
