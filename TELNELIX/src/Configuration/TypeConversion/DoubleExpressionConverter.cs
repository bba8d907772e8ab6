/*
 * Reads CSV fields that hold logical expressions over doubles into ILogicalExpression<double>
 * using one shared GenericExpressionParser. It writes them back with SerializeExpression, using
 * each operand's default string form, and empty fields read as null.
 */
using System;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

using TELNELIX.Configuration.FilterExpressions;

using static TELNELIX.Configuration.FilterExpressions.ILogicalExpressionParserExtensions;

using TELNELIX.Utils;

namespace TELNELIX.Configuration.TypeConversion
{
    public class DoubleExpressionConverter : ITypeConverter
    {
        /// <summary>
        /// Treats two values as equal when EqualToDouble with tolerance 1e-06 holds and otherwise
        /// orders them with CompareTo, so 1.0 and 1.0000001 compare as 0.
        /// </summary>
        public static GenericComparer<double> DoubleComparer = new GenericComparer<double>((d0, d1) =>
        {
            return d0.EqualToDouble(d1, 1e-06) ? 0 : d0.CompareTo(d1);
        });

        /// <summary>
        /// Operands go through the string TryParse extension and come back as a (success, value)
        /// tuple. The last delegate accepts a lower/upper pair only when lower is smaller and not
        /// equal within 1e-06, so (1, 2) passes while (2, 2) and (3, 1) do not.
        /// </summary>
        static private GenericExpressionParser<double> _doubleExParser = new GenericExpressionParser<double>(operandStr => { double val; return Tuple.Create(operandStr.TryParse(out val), val); },
            DoubleComparer,
            null,
            (lowerBound, upperBound) =>
                !lowerBound.EqualToDouble(upperBound, 1e-06) && lowerBound < upperBound
            );

        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            ILogicalExpression<double> doubleEx = null;
            if (_doubleExParser.TryParse(text, out doubleEx))
            {
                return doubleEx;
            }

            throw new TypeConverterException(this, memberMapData, text, row.Context);
        }

        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            return GenericExpressionParser<double>.SerializeExpression((ILogicalExpression<double>)value, d => d.ToString());
        }
    }
}
