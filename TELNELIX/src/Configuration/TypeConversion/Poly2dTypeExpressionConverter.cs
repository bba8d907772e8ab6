/*
 * Lets CsvHelper read and write a filter expression over Poly2dType. Operands are parsed by a
 * Poly2dTypeConverter limited to the allowed values, and GenericExpressionParser combines them
 * into equals, set and OR expressions. Both range validators always return false, so IsValidRange
 * rejects every pair of bounds. Writing goes back through SerializeExpression with the same
 * operand converter.
 */
using Autodesk.AutoCAD.DatabaseServices;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;
using TELNELIX.Configuration.FilterExpressions;

namespace TELNELIX.Configuration.TypeConversion
{
  public class Poly2dTypeExpressionConverter : ITypeConverter
  {
    private Poly2dTypeConverter _poly2dTypeParser;
    private GenericExpressionParser<Poly2dType> _poly2dTypeExParser;
    public static Utils.GenericComparer<Poly2dType> Poly2dTypeComparer
      = new Utils.GenericComparer<Poly2dType>(
        (t0, t1) => t0.CompareTo(t1));
    public Poly2dTypeExpressionConverter(System.Collections.Generic.ICollection<Poly2dType> allowedValues)
    {
      _poly2dTypeParser = new Poly2dTypeConverter(allowedValues, false);
      _poly2dTypeExParser = new GenericExpressionParser<Poly2dType>(
        operandStr =>
        {
          var parsingSucceded = _poly2dTypeParser.TryParse(operandStr, out var result);
          return Tuple.Create(
            parsingSucceded,
            result == null && !parsingSucceded ? default : (Poly2dType)result);
        },
        Poly2dTypeComparer,
        t => false,
        (lowerBound, upperBound) => false);
    }
    public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
      // Null or empty text gives a null expression, not an error.
      if (string.IsNullOrEmpty(text))
      {
        return null;
      }
      ILogicalExpression<Poly2dType> ex = null;
      if (_poly2dTypeExParser.TryParse(text, out ex))
      {
        return ex;
      }
      // Text that no parser accepts is reported as a TypeConverterException.
      throw new TypeConverterException(this, memberMapData, text, row.Context);
    }
    /// <summary>
    /// A null value is written as an empty string by SerializeExpression.
    /// </summary>
    public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
      => GenericExpressionParser<Poly2dType>.SerializeExpression(
        (ILogicalExpression<Poly2dType>)value, t => _poly2dTypeParser.ConvertToString(t));
  }
}
