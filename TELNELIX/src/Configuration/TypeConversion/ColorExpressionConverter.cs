/*
 * Converts CSV cells to filter expressions whose operands are AutoCAD colours, and back. One
 * static expression parser holds the operand parser (ColorConverter.TryParse), the comparer, an
 * index-colour test and a bound check. Blank cells read as null, and text that fails to parse
 * throws TypeConverterException.
 */
using System;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

using Autodesk.AutoCAD.Colors;

using TELNELIX.Configuration.FilterExpressions;

using static TELNELIX.Configuration.FilterExpressions.ILogicalExpressionParserExtensions;

using TELNELIX.Utils;

namespace TELNELIX.Configuration.TypeConversion
{
    /// <summary>
    /// Reads filter expressions whose operands are colours.
    /// </summary>
    public class ColorExpressionConverter : ITypeConverter
    {
        public static GenericComparer<Color> ColorComparer = new GenericComparer<Color>((c0, c1) =>
        {
            // Two non-ByBlock, non-ByLayer colours with the same red, green and blue count as
            // equal, whatever their colour method.
            if (!c0.IsByBlock && !c0.IsByLayer && !c1.IsByBlock && !c1.IsByLayer)
            {
                var cl0 = c0.ColorValue;
                var cl1 = c1.ColorValue;
                if (cl0.R == cl1.R && cl0.G == cl1.G && cl0.B == cl1.B)
                {
                    return 0;
                }
            }
            // Both colours are index-like, so they are ordered by index; for example, 1 against 5
            // gives a negative result.
            if (_isByACI(c0) && _isByACI(c1))
            {
                return c0.ColorIndex.CompareTo(c1.ColorIndex);
            }
            else
            {
                // Any mix that includes a true-colour goes to the Color type's own comparison.
                return c0.CompareTo(c1);
            }
        });

        /// <summary>
        /// ByLayer and ByBlock colours count as index colours here, so they take part in ranges by
        /// index.
        /// </summary>
        private static Func<Color, bool> _isByACI = c => c.IsByAci || c.IsByLayer || c.IsByBlock;

        /// <summary>
        /// Static fields initialise in text order, so _isByACI is already set here; ColorComparer
        /// only reads it when called. The last lambda holds only for two index-like colours with
        /// the lower index strictly smaller: 1 and 5 pass, 5 and 5 do not.
        /// </summary>
        private static GenericExpressionParser<Color> _colorExParser = new GenericExpressionParser<Color>(
            operandStr => { Color val; return Tuple.Create(ColorConverter.TryParse(operandStr, out val), val); },
            ColorComparer,
            _isByACI,
            (lowerBound, upperBound) => _isByACI(lowerBound) && _isByACI(upperBound) && lowerBound.ColorIndex < upperBound.ColorIndex
            );

        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            ILogicalExpression<Color> colorEx = null;
            if (_colorExParser.TryParse(text, out colorEx))
            {
                return colorEx;
            }

            throw new TypeConverterException(this, memberMapData, text, row.Context);
        }

        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            // Each operand is written as an index or as "R,G,B".
            return GenericExpressionParser<Color>.SerializeExpression((ILogicalExpression<Color>)value, c => ColorConverter.ConvertToString(c));
        }
    }
}
