/*
 * Shared BooleanConverter preset that reads an empty field as null instead of failing; Instance is
 * one static object used by all callers.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace TELNELIX.Configuration.TypeConversion
{
    class BooleanConverterAllowingNull : BooleanConverter
    {
        public static BooleanConverterAllowingNull Instance = new BooleanConverterAllowingNull();

        public BooleanConverterAllowingNull() : base(true)
        {
        }
    }
}
