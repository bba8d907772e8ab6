/*
 * Reads CSV fields that hold logical expressions over multiline justifications into
 * ILogicalExpression<MlineJustification> and writes them back. Each instance builds its own
 * expression parser, and a single-value MlineJustificationConverter limited to the given allowed
 * values both parses operands and turns them back into names.
 */
using System;
using System.Collections.Generic;

using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

using Autodesk.AutoCAD.DatabaseServices;

using TELNELIX.Configuration.FilterExpressions;

using static TELNELIX.Configuration.FilterExpressions.ILogicalExpressionParserExtensions;

using TELNELIX.Utils;

namespace TELNELIX.Configuration.TypeConversion
{
    public class MlineJustificationExpressionConverter : ITypeConverter
    {
        /// <summary>
        /// Orders justifications by their enum CompareTo.
        /// </summary>
        public static GenericComparer<MlineJustification> MlineJustificationComparer = new GenericComparer<MlineJustification>((j0, j1) => j0.CompareTo(j1));

        private MlineJustificationConverter _mlineJustificationParser;
        private GenericExpressionParser<MlineJustification> _mlineJustificationExParser;

        public MlineJustificationExpressionConverter(ICollection<MlineJustification> allowedValues)
        {
           
            // Nulls are not allowed, so an empty operand is a parse failure and never a null
            // value.
            _mlineJustificationParser = new MlineJustificationConverter(allowedValues, false);

            // The last two delegates return false for every input, so no lower/upper pair is
            // accepted.
            _mlineJustificationExParser = new GenericExpressionParser<MlineJustification>(operandStr =>
            {
                var res = _mlineJustificationParser.TryParse(operandStr, out object converted);
                // On failure TryParse leaves converted null, and unboxing null to the enum would
                // throw, so Zero fills the value slot while the false flag reports the failure.
                return Tuple.Create(res, converted == null && !res ?  MlineJustification.Zero : (MlineJustification)converted);
            }, 
                MlineJustificationComparer,
                t => false,
                (lowerBound, upperBound) => false
                );

        }

        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            ILogicalExpression<MlineJustification> mlineJustificationEx = null;
            if (_mlineJustificationExParser.TryParse(text, out mlineJustificationEx))
            {
                return mlineJustificationEx;
            }

            throw new TypeConverterException(this, memberMapData, text, row.Context);
        }

        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            // Operands are written with their mapped names, e.g. MlineJustification.Top as "Top".
            return GenericExpressionParser<MlineJustification>.SerializeExpression((ILogicalExpression<MlineJustification>)value, j => _mlineJustificationParser.ConvertToString(j));
        }
    }
}
