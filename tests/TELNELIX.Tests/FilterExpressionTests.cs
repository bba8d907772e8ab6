/*
 * Checks that the number and colour filter converters turn cell text into expressions that accept
 * and reject the expected values and write back the same text. Blank cells give null, and
 * malformed text throws TypeConverterException. Both helpers pass the shared empty reader as the
 * row.
 */
using System.IO;
using Autodesk.AutoCAD.Colors;
using CsvHelper;
using CsvHelper.TypeConversion;
using TELNELIX.Configuration.FilterExpressions;
using TELNELIX.Configuration.TypeConversion;
using Xunit;

namespace TELNELIX.Tests
{
    /// <summary>
    /// Filter cells read as CsvHelper reads them, with the reader as the row.
    /// </summary>
    public class FilterExpressionTests
    {
        /// <summary>
        /// An empty reader serves as the row argument for every conversion, so the converters get a
        /// row with no data in it.
        /// </summary>
        private static readonly CsvReader Row = new CsvReader(new StringReader(string.Empty));

        /// <summary>
        /// Casts the converter's object result to the expression type; a null result from a blank
        /// cell passes through the cast as null.
        /// </summary>
        private static ILogicalExpression<double> Numbers(string text) =>
            (ILogicalExpression<double>)new DoubleExpressionConverter().ConvertFromString(text, Row, null);

        private static ILogicalExpression<Color> Colors(string text) =>
            (ILogicalExpression<Color>)new ColorExpressionConverter().ConvertFromString(text, Row, null);

        /// <summary>
        /// Builds an index colour from its ACI number, the form that the range filters accept.
        /// </summary>
        private static Color Aci(short index) => Color.FromColorIndex(ColorMethod.ByAci, index);

        /// <summary>
        /// A plain number matches within a tolerance finer than 0.01, since 90.0000005 passes and
        /// 90.01 fails. Ranges include their upper bound, ^ negates, | joins alternatives, and
        /// negative bounds parse, as in -5--3.
        /// </summary>
        [Theory]
        [InlineData("90", 90.0000005, 90.01)]
        [InlineData("{[10-20]}", 20, 20.01)]
        [InlineData("{[^10-20]}", 9.9, 15)]
        [InlineData("{[^5]}", 6, 5)]
        [InlineData("{1|[10-20]}", 15, 5)]
        [InlineData("{[-5--3]}", -4, -2)]
        [InlineData("{[^-5]}", 5, -5)]
        public void NumberFormsPassTheirValues(string text, double passing, double failing)
        {
            var ex = Numbers(text);

            Assert.True(ex.Execute(passing));
            Assert.False(ex.Execute(failing));
            // Converting the expression back must give exactly the input text.
            Assert.Equal(text, new DoubleExpressionConverter().ConvertToString(ex, null, null));
        }

        /// <summary>
        /// Refused forms are a reversed range and an empty range, a range outside braces, a lone
        /// number in braces, a non-numeric alternative and plain text.
        /// </summary>
        [Theory]
        [InlineData("{[20-10]}")]
        [InlineData("{[10-10]}")]
        [InlineData("[10-20]")]
        [InlineData("{5}")]
        [InlineData("{1|x}")]
        [InlineData("abc")]
        public void MalformedNumberFiltersAreRefused(string text)
        {
            Assert.Throws<TypeConverterException>(() => Numbers(text));
        }

        [Fact]
        public void AnEmptyCellIsNoFilter()
        {
            // An empty string and a whitespace-only cell both count as blank.
            Assert.Null(Numbers(string.Empty));
            Assert.Null(Colors(" "));
        }

        [Fact]
        public void ColorsCompareByValueAndRangesTakeOnlyIndexColors()
        {
            // A plain index compares by colour value, so index 1 also matches RGB 255,0,0 but not
            // index 2.
            var red = Colors("1");
            Assert.True(red.Execute(Aci(1)));
            Assert.True(red.Execute(Color.FromRgb(255, 0, 0)));
            Assert.False(red.Execute(Aci(2)));

            var range = Colors("{[1-5]}");
            Assert.True(range.Execute(Aci(3)));
            // Ranges take only index colours, so an RGB colour fails even against the range 1-5.
            Assert.False(range.Execute(Color.FromRgb(0, 255, 0)));

            var notWhite = Colors("{[^7]}");
            // ByLayer with index 256 is not 7, so it passes the negated filter.
            Assert.True(notWhite.Execute(Color.FromColorIndex(ColorMethod.ByLayer, 256)));
            Assert.False(notWhite.Execute(Aci(7)));

            // 256 is accepted as a plain value, and an RGB triple can stand as one alternative
            // beside a range.
            Assert.True(Colors("256").Execute(Color.FromColorIndex(ColorMethod.ByLayer, 256)));
            Assert.True(Colors("{[5-250]|10,20,30}").Execute(Color.FromRgb(10, 20, 30)));
        }

        /// <summary>
        /// Refused forms are a reversed range, RGB inside a range, an index above 256 (even as an
        /// alternative) and a two-part colour.
        /// </summary>
        [Theory]
        [InlineData("{[5-1]}")]
        [InlineData("{[1-10,20,30]}")]
        [InlineData("257")]
        [InlineData("1,2")]
        [InlineData("{1|300}")]
        public void MalformedColorFiltersAreRefused(string text)
        {
            Assert.Throws<TypeConverterException>(() => Colors(text));
        }
    }
}
