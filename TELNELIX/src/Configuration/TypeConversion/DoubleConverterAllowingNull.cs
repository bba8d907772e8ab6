/*
 * Shared DoubleConverter preset whose static Instance reads an empty field as null instead of
 * failing the parse.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace TELNELIX.Configuration.TypeConversion
{
    class DoubleConverterAllowingNull : DoubleConverter
    {
        public static DoubleConverterAllowingNull Instance = new DoubleConverterAllowingNull();

        public DoubleConverterAllowingNull() : base(true)
        {
        }
    }
}
