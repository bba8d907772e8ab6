/*
 * Converts CSV fields between yes/no text and booleans through CsvHelper's ITypeConverter. A flag
 * fixed at construction decides whether an empty field reads as null, and writing accepts either a
 * bool or a null nullable bool.
 */
using System;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace TELNELIX.Configuration.TypeConversion
{
    class BooleanConverter : ITypeConverter
    {
        /// <summary>
        /// Set once by a constructor; when true, null or empty text reads as null instead of being
        /// checked against yes/no.
        /// </summary>
        private bool _nullAllowed;

        public BooleanConverter()
        {
            _nullAllowed = false;
        }

        public BooleanConverter(bool nullAllowed)
        {
            _nullAllowed = nullAllowed;
        }

        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            if (_nullAllowed && string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Surrounding spaces are dropped and case is ignored, so " YES " gives true and "No"
            // gives false; any other text throws TypeConverterException.
            text = text.Trim();
            if (string.Compare(text, "yes", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            else if (string.Compare(text, "no", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return false;
            }

            throw new TypeConverterException(this, memberMapData, text, row.Context);
        }

        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            // Casting through bool? lets a null value produce an empty field, and written values
            // are always capitalised as "Yes" or "No".
            bool? b = (bool?)value;
            if (!b.HasValue)
            {
                return string.Empty;
            }
            else if (b.Value)
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }
    }
}
