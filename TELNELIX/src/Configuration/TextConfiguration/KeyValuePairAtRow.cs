/*
 * A key and its raw string value from one line of the configuration file, with that line's row
 * number.
 */
namespace TELNELIX.Configuration.TextConfiguration
{
  internal class KeyValuePairAtRow : RecordAtRow<string>
  {
    public KeyValuePairAtRow(string key, string value, int sourceRow) : base(key, sourceRow)
    {
      Value = value;
    }
    public string Value { get; set; }
  }
}
