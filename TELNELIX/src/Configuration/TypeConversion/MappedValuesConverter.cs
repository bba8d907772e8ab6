/*
 * Converts between strings and values of T through a string-to-T dictionary, both for CsvHelper
 * fields and as a WPF IValueConverter. Reading looks text up in the forward map, while writing and
 * the WPF conversion look values up in the inverse map, which only the second and third
 * constructors set. ArrayConverter switches both directions from one value to a comma-separated
 * list held as T[]. Subclasses supply fixed maps, and the allowed-values constructor narrows a map
 * to a subset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Data;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace TELNELIX.Configuration.TypeConversion
{
    public class MappedValuesConverter<T> : ITypeConverter, IValueConverter
    {
        readonly Dictionary<string, T> _map;
        /// <summary>
        /// Null after the first constructor, and any write through the private ConvertToString then
        /// throws NotImplementedException.
        /// </summary>
        readonly Dictionary<T, string> _inverseMap;
        private bool _nullAllowed;

        /// <summary>
        /// Subclasses set this after construction; it changes how TryParse and ConvertToString
        /// treat text and values.
        /// </summary>
        public bool ArrayConverter { get; set; }

        public MappedValuesConverter(Dictionary<string, T> map, bool nullAllowed)
        {
            _map = map;
            _nullAllowed = nullAllowed;
        }

        public MappedValuesConverter(Dictionary<string, T> map, Dictionary<T, string> inverseMap, bool nullAllowed)
        {
            _map = map;
            _inverseMap = inverseMap;
            _nullAllowed = nullAllowed;
        }

        public MappedValuesConverter(Dictionary<string, T> map, ICollection<T> allowedValues, bool nullAllowed)
        {
            var allAllowed = allowedValues == null || !allowedValues.Any();
            // A null or empty allowedValues keeps every entry. The filtered copy keeps the source
            // map's key comparer, so a case-insensitive map stays case-insensitive.
            _map = map.Where(kvp =>
            {
                return allAllowed || allowedValues.Contains(kvp.Value);
            }).ToDictionary(kvp => kvp.Key, kvp => kvp.Value, map.Comparer);
            // ToDictionary throws ArgumentException if two names map to the same value, so each
            // value in the filtered map needs exactly one name.
            _inverseMap = _map.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);
            _nullAllowed = nullAllowed;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(value, targetType);
        }

        /// <summary>
        /// Both directions use one rule: a T becomes its mapped name for a string or object target,
        /// a string passes through for a string target, and anything else gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(value, targetType);
        }

        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            object converted;
            if (TryParse(text, out converted))
            {
                return converted;
            }

            throw new TypeConverterException(this, memberMapData, text, row?.Context);
        }

        public bool TryParse(string text, out object r)
        {
            // Only when nulls are allowed does null or empty text succeed, giving an empty T[] in
            // array mode and null otherwise.
            if (_nullAllowed && string.IsNullOrEmpty(text))
            {
                r = ArrayConverter ? new T[0] : (object)null;
                return true;
            }
            if (text == null)
            {
                r = null;
                return false;
            }

            if (!ArrayConverter)
            {
                // A single value must match a key as given, under the map's comparer; no trimming
                // happens in this branch.
                if (_map.ContainsKey(text))
                {
                    r = _map[text];
                    return true;
                }
            }
            else
            {
                // Array mode trims each comma-separated token and succeeds only if every token is
                // a key: with keys "A" and "B", "A, B" gives two values and "A,C" fails.
                var valTokens = text.Split(',').Select(val => val.Trim()).ToList();

                if (valTokens.All(val => _map.ContainsKey(val)))
                {
                    r = valTokens.Select(val => _map[val]).ToArray();
                    return true;
                }
            }

            r = null;
            return false;
        }

        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (!ArrayConverter)
            {
                string s;
                if (value is T && ConvertToString((T)value, out s))
                {
                    return s;
                }
            }
            else
            {
                if (value is T[])
                {
                    var valArr = (T[])value;
                    // Items are joined with a bare comma, so two values are written as "A,B".
                    return string.Join(",", valArr.Select(item =>
                    {
                        string s;
                        ConvertToString(item, out s);
                        return s;
                    }));
                }
            }

            throw new TypeConverterException(this, memberMapData, value, row.Context);
        }

        private bool ConvertToString(T value, out string result)
        {
            if (_inverseMap == null)
            {
                throw new NotImplementedException();
            }
            if (_inverseMap.ContainsKey(value))
            {
                result = _inverseMap[value];
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Returns null when the value has no entry in the inverse map.
        /// </summary>
        public string ConvertToString(T value)
        {
            string str = null;
            ConvertToString(value, out str);
            return str;
        }

        protected virtual bool Convert(object value, Type targetType, out object result)
        {
            if (value is T)
            {
                if (targetType == typeof(string) || targetType == typeof(object))
                {
                    string s;
                    if (ConvertToString((T)value, out s))
                    {
                        result = s;
                        return true;
                    }
                }
            }
            if (value is string && targetType == typeof(string))
            {
                result = value;
                return true;
            }
            result = null;
            return false;
        }

        private object Convert(object value, Type targetType)
        {
            object res;
            Convert(value, targetType, out res);
            return res;
        }
    }
}
