/*
 * Checks Action's static money and card helpers: formatting a sum by a divisor, the shared default
 * divisor, splitting card text and rounding to cents.
 */
using Common.HandConverter;
using Xunit;

namespace ClubGGConverter.Tests
{
    public class ActionTests
    {
        [Theory]
        [InlineData(12345, 100, "$123.45")]
        [InlineData(500, 100, "$5")]
        [InlineData(42, 1, "$42")]
        [InlineData(1234567, 10000, "$123.45")]
        public void FormatCurrencyDividesByTheGivenDivisor(long sum, long divisor, string expected)
        {
            Assert.Equal(expected, Action.formatCurrency(sum, "$", divisor));
        }

        [Fact]
        public void FormatCurrencyFollowsTheSharedDivisor()
        {
            Assert.Equal("$123.45", Action.formatCurrency(12345, "$"));
            Action.setCurrencyDivisor(10);
            try
            {
                Assert.Equal("$1234.05", Action.formatCurrency(12345, "$"));
            }
            finally
            {
                // The divisor is shared static state, so it goes back to 100 even when the
                // assertion fails.
                Action.setCurrencyDivisor(100);
            }
        }

        [Fact]
        public void CardsSplitOnSpacesAndAmountsRoundToCents()
        {
            // The trailing space yields an empty last entry.
            Assert.Equal(new[] { "Ah", "Kd", "" }, Action.splitCards("Ah Kd "));
            Assert.Equal(1230, Action.roundToCents(1239));
        }
    }
}
