/*
 * The kinds of poker combination, weakest first. The parsers compare them with < and >, so the
 * declaration order is the ranking order.
 */
namespace Common.HandConverter.CardsParser
{
    public enum CombinationType
    {
        HighCard,
        Pair,
        TwoPairs,
        Three,
        Street,
        Flush,
        FullHouse,
        Care,
        StreetFlush,
        RoyalFlush
    }
}
