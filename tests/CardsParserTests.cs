/*
 * Checks the hand evaluators by building parsers from space-separated card text and comparing
 * them. The Omaha cases share one board and differ only in hole cards, so each result comes from
 * which two hole cards best combine with three board cards. The Hold'em cases check both the
 * combination name reported for the first hand and the comparison against the second hand.
 * CompareCombination is expected to return 1 when the calling hand wins, -1 when it loses and 0 on
 * a tie.
 */
using System;
using System.Collections.Generic;
using Common.HandConverter;
using Common.HandConverter.CardsParser;
using Xunit;

namespace ClubGGConverter.Tests
{
    public class CardsParserTests
    {
        /// <summary>
        /// Splits on single spaces only, so a double space or a trailing space would produce an
        /// empty card string.
        /// </summary>
        private static List<string> Cards(string text)
        {
            return new List<string>(text.Split(' '));
        }

        private static OmahaCardsParser Omaha(string board, string hole)
        {
            return new OmahaCardsParser(Cards(board), Cards(hole), Hand.GameType.OMAHA);
        }

        [Theory]
        [InlineData("Jh Td 3c 4c", "Th 6d 4s 3h", 1)]
        [InlineData("Th 6d 4s 3h", "Jh Td 3c 4c", -1)]
        [InlineData("Jh Td 3c 4c", "Js Tc 5h 6h", 0)]
        public void OmahaComparesTheBestTwoPlusThree(string first, string second, int expected)
        {
            const string board = "9h 8d 7c 2s 2d";
            // Jh Td with 9 8 7 makes a jack-high straight, while Th 6d gives 6 to T, so the first
            // case is 1 and the swapped case is -1. Js Tc reaches the same jack-high straight as
            // Jh Td, so that case ties at 0.
            Assert.Equal(expected, Omaha(board, first).CompareCombination(Omaha(board, second)));
        }

        [Theory]
        [InlineData("9h 8d 7c 2s 2d")]
        [InlineData("9h 8d")]
        public void FiveHoleCardsLoseTheLowestCardOutsideTheCombination(string board)
        {
            // The five hole cards are parsed under OMAHA_5_CARDS, and the test trims them to four.
            OmahaCardsParser hand = new OmahaCardsParser(Cards(board), Cards("Jh 5s Td 4c 3c"), Hand.GameType.OMAHA_5_CARDS);

            // The test asks to keep 4 cards and expects the dropped ones in removed; kept keeps
            // the input order.
            List<string> kept = hand.getPlayerCardsWithoutUseless(4, out List<string> removed);

            // With either the full board or only two board cards, 3c is the card expected to go.
            Assert.Equal(new[] { "Jh", "5s", "Td", "4c" }, kept);
            Assert.Equal(new[] { "3c" }, removed);
        }

        [Theory]
        [InlineData("Ah 2d 3c 9s Kd", "4h 5s", "Kh Qh", "Street", 1)]
        [InlineData("2d 3c 4s 9h Kd", "Ah 5c", "5h 6h", "Street", -1)]
        [InlineData("5d 6c 7s 8h Kd", "9c Ah", "9d Tc", "Street", -1)]
        [InlineData("5h 6h 7h 8h Kh", "9h Ah", "4h 2c", "StreetFlush", 1)]
        [InlineData("2h 3h 4h 5h 9c", "Ah Kd", "6h 7c", "StreetFlush", -1)]
        [InlineData("2h 5c 7h 9h Jd", "Ah Kh", "8c Tc", "Flush", 1)]
        [InlineData("2h 5h 7h 7c 9d", "Ah Kh", "7s 9s", "Flush", -1)]
        [InlineData("Kc 9s 8h 2d 3c", "8d 6c", "8c 5h", "Pair", 1)]
        [InlineData("Ah Kd Qc 9s 7h", "8c 2d", "8d 3c", "HighCard", 0)]
        [InlineData("9h 9d 9c 5s 5d", "5h 2c", "3c 4d", "FullHouse", 0)]
        public void HoldemFindsTheCombinationAndRanksTheHands(string board, string first, string second, string firstType, int expected)
        {
            HoldemCardsParser firstHand = new HoldemCardsParser(Cards(board), Cards(first));
            HoldemCardsParser secondHand = new HoldemCardsParser(Cards(board), Cards(second));

            Assert.Equal(firstType, firstHand.PlayerCombo.getComboTypeStr());
            // Worked cases: A-2-3-4-5 counts five high, so it loses to 2-6 (-1) and to the A-high
            // straight flush's counterpart 2-6 straight flush (-1). In the pair case, 8 8 K 9 6
            // beats 8 8 K 9 5 on the last kicker. When the board alone gives the best five, as in
            // the HighCard and FullHouse rows, the result is 0.
            Assert.Equal(expected, firstHand.CompareCombination(secondHand));
        }

        [Fact]
        public void MalformedCardThrowsAndEmptyTextIsNoCard()
        {
            // A card letter outside the known set, here Kx, makes the constructor throw.
            Assert.ThrowsAny<Exception>(() => new HoldemCardsParser(Cards("Ah 2d 3c 9s Kx"), Cards("4h 5s")));
            Assert.True(Card.ParseCard("") == null);
            Assert.True(Card.ParseCard("Ah") != null);
        }
    }
}
