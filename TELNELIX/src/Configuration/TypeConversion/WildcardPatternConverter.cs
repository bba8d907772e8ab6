/*
 * Reads text into a WildcardPattern and writes a pattern back as its source text.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace TELNELIX.Configuration.TypeConversion
{
  internal class WildcardPatternConverter : ITypeConverter
  {
    public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
      => new WildcardPattern(text);

    public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
    { var wp = (WildcardPattern)value; return wp==null || wp.MatchesAnything ? string.Empty : wp.SourcePattern; }
  }
}
