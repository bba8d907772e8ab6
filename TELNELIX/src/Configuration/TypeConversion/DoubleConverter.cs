/*
 * Converts CSV fields to and from double using the project's string TryParse extension, with an
 * optional rule that empty text reads as null.
 */
using System;

using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

using TELNELIX.Utils;


namespace TELNELIX.Configuration.TypeConversion
{
    class DoubleConverter : ITypeConverter
    {
        private bool _nullAllowed;

        public DoubleConverter()
        {
            _nullAllowed = false;
        }

        public DoubleConverter(bool nullAllowed)
        {
            _nullAllowed = nullAllowed;
        }

        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            // When nulls are not allowed, empty text goes on to the parse and, if that fails,
            // raises TypeConverterException.
            if (_nullAllowed && string.IsNullOrEmpty(text))
            {
                return null;
            }
            double v;
            if (text.TryParse(out v))
            {
                return v;
            }
            // row may be null here, in which case the exception is built without a reading
            // context.
            throw new TypeConverterException(this, memberMapData, text, row?.Context);
        }

        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // Only null and boxed doubles are handled; a value of any other type throws
            // NotImplementedException.
            if (value is double)
            {
                return value.ToString();
            }

            throw new NotImplementedException();
        }
    }
}
