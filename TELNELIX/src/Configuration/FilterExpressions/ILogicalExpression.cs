using System;
using System.Collections.Generic;

namespace TELNELIX.Configuration.FilterExpressions
{
    /// <summary>
    /// A filter over values of T read from a rule file cell: it tells whether a value passes, and
    /// can give its operands, a passing value and its text form back.
    /// </summary>
    public interface ILogicalExpression<T>
    {
        IEnumerable<T> AllOperands { get; }

        bool Execute(T val);

        /// <summary>
        /// differentValueFactory gives a value other than the one it is passed, for expressions
        /// that pass everything but their operand.
        /// </summary>
        T GeneratePassingValue(Func<T, T> differentValueFactory);

        string Serialize(Func<T, string> operandSerializer);
    }
}
