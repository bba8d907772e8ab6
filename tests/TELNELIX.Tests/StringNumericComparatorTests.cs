/*
 * Checks that StringNumericComparator sorts null first, ignores letter case and orders digit runs
 * by value, so L01, L1a, l2 and L10 follow in that order.
 */
using System.Linq;
using TELNELIX.Utils;
using Xunit;

namespace TELNELIX.Tests
{
    public class StringNumericComparatorTests
    {
        [Fact]
        public void NumbersInsideNamesOrderByValue()
        {
            var layers = new[] { "L10", "l2", "A", "L1a", "L01", null };

            Assert.Equal(new[] { null, "A", "L01", "L1a", "l2", "L10" }, layers.OrderBy(l => l, StringNumericComparator.Instance));
        }
    }
}
