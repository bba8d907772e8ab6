using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TELNELIX.Utils
{
    /// <summary>
    /// Orders strings with the numbers inside them compared by value, so "L2" comes before "L10";
    /// the other parts compare by the current culture, ignoring case.
    /// </summary>
    public class StringNumericComparator : IComparer<string>
    {
        public static readonly StringNumericComparator Instance = new StringNumericComparator();

        private static readonly Regex _partsEx = new Regex(@"\d+|\D+");

        public int Compare(string x, string y)
        {
            if (x == null || y == null)
                return (x == null ? 0 : 1) - (y == null ? 0 : 1);

            var xParts = _partsEx.Matches(x);
            var yParts = _partsEx.Matches(y);
            for (var i = 0; i < xParts.Count && i < yParts.Count; i++)
            {
                var xPart = xParts[i].Value;
                var yPart = yParts[i].Value;
                var result = char.IsDigit(xPart[0]) && char.IsDigit(yPart[0])
                    ? CompareNumbers(xPart.TrimStart('0'), yPart.TrimStart('0'))
                    : string.Compare(xPart, yPart, StringComparison.CurrentCultureIgnoreCase);
                if (result != 0)
                    return result;
            }

            return xParts.Count.CompareTo(yParts.Count);
        }

        /// <summary>
        /// Digit strings without leading zeros: the longer one is the larger number.
        /// </summary>
        private static int CompareNumbers(string x, string y) =>
            x.Length != y.Length ? x.Length.CompareTo(y.Length) : string.CompareOrdinal(x, y);
    }
}
