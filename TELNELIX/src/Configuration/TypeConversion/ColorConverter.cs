/*
 * Reads and writes AutoCAD colours in CSV fields as either a single colour index or an "R,G,B"
 * triple. The instance converter handles blank fields and raises errors, and delegates the actual
 * work to the static TryParse and ConvertToString, which other code can also call directly.
 */
using System;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

using Autodesk.AutoCAD.Colors;

namespace TELNELIX.Configuration.TypeConversion
{
    public class ColorConverter : ITypeConverter
    {
        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            // Blank or whitespace-only text means no colour and reads as null.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            
            Color color;
            if (TryParse(text, out color))
            {
                return color;
            }

            throw new TypeConverterException(this, memberMapData, text, row.Context);
        }

        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            return ConvertToString((Color)value);
        }

        public static string ConvertToString(Color col)
        {
            if (col == null)
            {
                return string.Empty;
            }
            // ACI, ByBlock and ByLayer colours are all written as their ColorIndex, and TryParse
            // reads any index back with ColorMethod.ByAci.
            if (col.ColorMethod == ColorMethod.ByAci ||
                col.ColorMethod == ColorMethod.ByBlock ||
                col.ColorMethod == ColorMethod.ByLayer)
            {
                return col.ColorIndex.ToString();
            }
            else
            {
                // Any other colour method is written as its RGB parts with no spaces, e.g.
                // "255,128,0".
                return string.Format("{0},{1},{2}", col.Red, col.Green, col.Blue);
            }
        }
        public static bool TryParse(string text, out Color color)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                color = null;
                return false;
            }
            // Empty entries are dropped, so "255,,128,0" still splits into three parts.
            var textVals = text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (textVals.Length == 1)
            {
                var valStr = textVals.First();
                short colIndex = 0;
                if (short.TryParse(valStr, out colIndex))
                {
                    // Only indexes 0 to 256 are accepted; "300" or "-1" parse as shorts but fall
                    // through to failure.
                    if (colIndex > -1 && colIndex < 257)
                    {
                        color = Color.FromColorIndex(ColorMethod.ByAci, colIndex);
                        return true;
                    }
                }
            }
            else if (textVals.Length == 3)
            {
                // Each part must parse as a byte, and parts that fail are filtered out so the
                // count check below fails: "256,0,0" leaves two bytes and is rejected.
                // byte.TryParse allows surrounding whitespace, so "255, 128, 0" passes.
                var tokens = textVals.Select(valStr =>
                {
                    byte val = 0;
                    if (!byte.TryParse(valStr, out val))
                    {
                        return (byte?)null;
                    }
                    return val;
                })
                    .Where(b => b.HasValue)
                    .Select(b => b.Value)
                    .ToArray();

                if (tokens.Length == 3)
                {
                    color = Color.FromRgb(tokens[0], tokens[1], tokens[2]);
                    return true;
                }
            }

            color = null;
            return false;
        }
    }
}
