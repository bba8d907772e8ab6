/*
 * Builds a parser for filter expressions over a value type T from four caller-supplied functions:
 * an operand parser, a comparer, a check for a single range value and a check for a pair of range
 * bounds. CreateParsers shares one operand adapter between an equals parser and a set parser, and
 * adds an OR parser built over those two; all three go to the base class. Parse routes text by its
 * braces: text wrapped in "{...}" loses the braces and goes to the set and OR parsers, and any
 * other text goes only to the equals parsers. SerializeExpression mirrors this by wrapping every
 * non-equals expression in braces.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELNELIX.Configuration.FilterExpressions
{
  internal class GenericExpressionParser<T> : CompositeLogicalExpressionParser<ILogicalExpression<T>, T>
  {
    public GenericExpressionParser(Func<string, Tuple<bool, T>> operandParser, Utils.GenericComparer<T> comparer, Func<T, bool> rangeValValidator, Func<T, T, bool> rangeValidator)
      : base(CreateParsers(operandParser, comparer, rangeValValidator, rangeValidator)) { }

    private class GenericOperandParser : IOperandParser<T>
    {
      private Func<string, Tuple<bool, T>> _operandParser;
      public GenericOperandParser(Func<string, Tuple<bool, T>> operandParser)
      {
        _operandParser = operandParser;
      }
      /// <summary>
      /// Unpacks the tuple from the supplied function; the operand is assigned from Item2 even when
      /// Item1 reports failure.
      /// </summary>
      public bool TryParseOperand(string operandStr, out T operand)
      {
        var ret = _operandParser(operandStr);
        operand = ret.Item2;
        return ret.Item1;
      }
    }
    private class GenericSetParser : SetExpressionParser<T>
    {
      private Func<T, T, bool> _rangeValidator;

      public GenericSetParser(IOperandParser<T> operandParser, Utils.GenericComparer<T> comparer, Func<T, bool> rangeValValidator, Func<T, T, bool> rangeValidator)
        : base(operandParser, comparer, rangeValValidator)
      {
        _rangeValidator = rangeValidator;
      }

      /// <summary>
      /// A pair of bounds is accepted only when the caller's validator returns true for it.
      /// </summary>
      protected override bool IsValidRange(T lowerBound, T upperBound)
      {
        return _rangeValidator(lowerBound, upperBound);
      }
    }

    private static IEnumerable<ILogicalExpressionParser<ILogicalExpression<T>, T>> CreateParsers(Func<string, Tuple<bool, T>> operandParser, Utils.GenericComparer<T> comparer, Func<T, bool> rangeValValidator, Func<T, T, bool> rangeValidator)
    {
      var opParser = new GenericOperandParser(operandParser);
      var equalsExParser = new EqualsExpression<T>.EqualsExpressionParser(opParser, comparer);
      var setParser = new GenericSetParser(opParser, comparer, rangeValValidator, rangeValidator);
      var orExParser = new LogicalOrExpression<T>.LogicalOrExpressionParser(new List<ILogicalExpressionParser<ILogicalExpression<T>, T>>()
      {
        equalsExParser,
        setParser
      });

      return new List<ILogicalExpressionParser<ILogicalExpression<T>, T>>()
      {
        equalsExParser,
        setParser,
        orExParser
      };
    }

    public override ILogicalExpression<T> Parse(string exStr, out bool parsed)
    {
      // Splits the candidate parsers held by the base class into equals parsers and all the
      // others.
      var equalsParsers = _possibleParsers.OfType<EqualsExpression<T>.EqualsExpressionParser>().ToList();
      var setOrOrParsers = _possibleParsers.Except(equalsParsers).ToList();
      ILogicalExpression<T> ret;
      // For example, "5" goes to the equals parsers; "{1,2}" becomes "1,2" for the set and OR
      // parsers; a lone "{" is shorter than 2 characters and goes to the equals parsers.
      if (string.IsNullOrWhiteSpace(exStr) || exStr.Length < 2 || !exStr.StartsWith("{") || !exStr.EndsWith("}"))
      {
        ret = Parse(exStr, equalsParsers, out parsed);
      }
      else //set
      {
        exStr= exStr.Substring(1, exStr.Length - 2);
        ret = Parse(exStr, setOrOrParsers, out parsed);
      }
      return ret;
    }

    public static string SerializeExpression(ILogicalExpression<T> ex, Func<T, string> operandSerializer)
    {
      if (ex == null) { return string.Empty; }
      var ret = ex.Serialize(operandSerializer);
      // Equals expressions are written without braces, so Parse reads them back through its equals
      // branch.
      if(ex is EqualsExpression<T>) { return ret; }
      return "{" + ret + "}";
    }
  }
}
