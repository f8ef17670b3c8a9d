/*
 * Finds the best poker combination in a set of cards and compares two such results. The
 * constructors load board and hole cards. InitCombination then runs CheckStreet, CheckPaired and
 * CheckFlush over board plus hole cards and keeps the result with the highest CombinationType;
 * InitBoardCombination does the same for the board alone. Each check returns a CardsCombination:
 * comboVals hold the ranking values and kickers hold tie-break cards, highest first, in the order
 * CompareKickerCards reads them. CompareCombination first asks whether each side's best
 * combination uses a hole card, then ranks by combination type, and finally by those values and
 * kickers.
 */
using ClubGG_converter.ClubGG;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.HandConverter.CardsParser
{
    /// <summary>
    /// The check methods sort the list they are given in place, and CheckStreet briefly inserts
    /// extra cards into it. For this reason both Init methods pass them a freshly built list
    /// instead of board or cards.
    /// </summary>
    public class HoldemCardsParser:ICombinationComparer
    {
        /// <summary>
        /// Community cards. The string constructor fills this by parsing; the Card-list constructor
        /// replaces it with the caller's own list.
        /// </summary>
        internal List<Card> board = new List<Card>();
        /// <summary>
        /// Hole cards. These are filled the same way as board.
        /// </summary>
        internal List<Card> cards = new List<Card>();

        /// <summary>
        /// Best combination from board plus hole cards, set by InitCombination.
        /// </summary>
        internal CardsCombination playerCombo;
        /// <summary>
        /// Best combination from the board alone. It stays null unless InitBoardCombination runs,
        /// which the Card-list constructor never does.
        /// </summary>
        internal CardsCombination boardCombo;
        /// <summary>
        /// True when at least one hole card is among the best combination's cards, or when the hand
        /// is only a high card. CompareCombination decides on this flag when the two combinations
        /// differ in type.
        /// </summary>
        public bool playersCombo;
        internal List<Card> comboCards;
        internal List<Card> boardComboCards;

        internal CombinationType resultCombinationType;
        internal CombinationType boardCombinationType;
        /// <summary>
        /// Leaves board and cards as the empty lists from their initializers and evaluates nothing,
        /// so a derived class must fill them and run its own evaluation.
        /// </summary>
        protected HoldemCardsParser()
        { 
        }

        public CardsCombination PlayerCombo
        {
            get { return this.playerCombo; }
            set { this.playerCombo = value; }
        }
        public CardsCombination BoardCombo
        {
            get { return this.boardCombo; }
            set { this.boardCombo = value; }
        }
        public bool PlayersCombo
        {
            get { return this.playersCombo; }
            set { this.playersCombo = value; }
        }

        /// <summary>
        /// Requires board and cards to be filled already. The checks run in a fixed order, and each
        /// later result replaces the current one only when its CombinationType is strictly greater,
        /// so the enum order is the ranking order.
        /// </summary>
        public void InitCombination()
        {
            // A fresh list, because the checks sort it and CheckStreet inserts and removes cards
            // in it.
            List<Card> resultCardsSet = new List<Card>();
            foreach (Card card in this.board)
            {
                resultCardsSet.Add(card);
            }
            foreach (Card card in this.cards)
            {
                resultCardsSet.Add(card);
            }
            if (this.PlayerCombo == null)
                this.PlayerCombo = new CardsCombination();
            this.PlayerCombo.combinationType = CombinationType.HighCard;
            this.PlayerCombo.combinationCards.Clear();
            CardsCombination checkCombo;
            checkCombo = this.CheckStreet(resultCardsSet);
            // CheckStreet returns either null or a Street, so this can only replace the high-card
            // starting value.
            if (checkCombo != null && checkCombo.combinationType == CombinationType.Street)
                this.playerCombo = checkCombo;

            checkCombo = this.CheckPaired(resultCardsSet);
            // A pair or two pairs cannot displace a straight, because their type does not rank
            // above Street.
            if (checkCombo != null && checkCombo.combinationType > this.PlayerCombo.combinationType)
            {
                this.PlayerCombo = checkCombo;
            }
            checkCombo = this.CheckFlush(resultCardsSet);
            // The flush check runs last. It can return StreetFlush or RoyalFlush, which outrank
            // everything CheckPaired produces.
            if (checkCombo != null && checkCombo.combinationType > this.PlayerCombo.combinationType)
                this.PlayerCombo = checkCombo;
            // Example: hole A and 2 on a board with K, K, 9, 5, 3 gives a Pair whose cards are the
            // two board kings. No hole card is among them, so playersCombo stays false.
            this.PlayersCombo = false;
            if (this.PlayerCombo.combinationType > CombinationType.HighCard)
            {
                // A made hand with an empty card list leaves playersCombo false.
                if (this.PlayerCombo.combinationCards.Count > 0)
                {
                    for (int i = 0; i < this.cards.Count; ++i)
                    {
                        if (this.PlayerCombo.combinationCards.Contains(this.cards[i]))
                            this.playersCombo = true;
                    }
                }
            }
            else
            {
                // A high card always counts as the player's, and its cards are the five highest of
                // board and hole cards, so two hands that both play the board's cards tie.
                this.playersCombo = true;
                this.PlayerCombo.combinationCards = resultCardsSet.OrderByDescending(card => card.Val).Take(5).ToList();
            }
        }

        /// <summary>
        /// Evaluates the board cards alone, in the same order as InitCombination, and leaves
        /// playersCombo untouched. CompareCombination reads BoardCombo only when neither side's
        /// best hand uses a hole card.
        /// </summary>
        public void InitBoardCombination()
        {
            List<Card> resultCardsSet = new List<Card>();
            foreach (Card card in this.board)
            {
                resultCardsSet.Add(card);
            }
            // Reuses an existing BoardCombo object and resets its type and cards before the checks
            // run.
            if (this.BoardCombo == null)
                this.BoardCombo = new CardsCombination();
            this.BoardCombo.combinationType = CombinationType.HighCard;
            this.BoardCombo.combinationCards.Clear();
            CardsCombination checkCombo;
            checkCombo = this.CheckStreet(resultCardsSet);
            if (checkCombo != null && checkCombo.combinationType == CombinationType.Street)
                this.boardCombo = checkCombo;

            checkCombo = this.CheckPaired(resultCardsSet);
            if (checkCombo != null && checkCombo.combinationType > this.BoardCombo.combinationType)
            {
                this.boardCombo = checkCombo;
            }
            checkCombo = this.CheckFlush(resultCardsSet);
            if (checkCombo != null && checkCombo.combinationType > this.BoardCombo.combinationType)
                this.boardCombo = checkCombo;
        }

        /// <summary>
        /// Parses both card lists and evaluates both the full hand and the board alone, so
        /// CompareCombination can take either of its paths.
        /// </summary>
        internal HoldemCardsParser(List<string> pBoard, List<string> pCards)
        {
            foreach (string cardString in pBoard)
                this.board.Add(HoldemCardsParser.ParseCard(cardString));

            foreach (string cardString in pCards)
                this.cards.Add(HoldemCardsParser.ParseCard(cardString));

            this.InitCombination();

            this.InitBoardCombination();
        }

        /// <summary>
        /// Keeps the caller's lists rather than copies and evaluates only the full hand, so
        /// BoardCombo stays null. OmahaCardsParser builds one of these per three-board, two-hole
        /// subset and then sets playersCombo to true, which keeps CompareCombination off the board
        /// path.
        /// </summary>
        internal HoldemCardsParser(List<Card> pBoard, List<Card> pCards)
        {
            this.board = pBoard;

            this.cards = pCards;

            this.InitCombination();
        }

        internal static Card ParseCard(string card)
        {
            return Card.ParseCard(card);
        }

        /// <summary>
        /// Finds the longest run of consecutive values in allCards, which it sorts. Duplicate
        /// values neither extend nor break a run. Example with values 12,0,1,2,3,9: a copy of the
        /// 12 at -1 gives -1,0,1,2,3,9,12. The run from -1 to 3 has length 5, so the result holds
        /// those five cards with the copy set back to 12, and comboVals is [3].
        /// </summary>
        protected CardsCombination CheckStreet(List<Card> allCards)
        {
            CardValueComparer comparer = new CardValueComparer();
            int i = 1;
            int runLength = 1;
            int longestRun = 0;
            allCards.Sort(comparer);
            List<Card> streetCards = new List<Card>();
            List<Card> lowAceCopies = new List<Card>();
            foreach (Card item in allCards)
            {
                // Value 12, the highest, is copied at -1 so it can also sit just below 0 and
                // complete a straight from the bottom.
                if (item.Val == 12)
                {
                    lowAceCopies.Add(new Card(item.Suit, -1));
                }
            }
            // The copies go to the front, which keeps the list in ascending order.
            allCards.InsertRange(0, lowAceCopies);
            while (i < allCards.Count)
            {
                int streetRange = allCards[i].Val - allCards[i - 1].Val;
                // A step of 1 extends the run. A run's first card is added only when its second
                // card arrives, so a card standing alone never enters streetCards.
                if (streetRange == 1)
                {
                    runLength++;
                    if (runLength == 2)
                        streetCards.Add(allCards[i - 1]);

                    streetCards.Add(allCards[i]);
                }
                else if (streetRange > 1)
                {
                    // A gap ends the run, and its length is compared with the longest run so far.
                    if (runLength > longestRun)
                        longestRun = runLength;
                    // Runs of two to four cards are taken back out of the end of streetCards; runs
                    // of five or more stay.
                    if (runLength < 5 && runLength > 1)
                    {
                        int bottom = streetCards.Count - runLength;
                        for (int j = streetCards.Count - 1; j >= bottom; --j)
                            streetCards.RemoveAt(j);
                    }
                    runLength = 1;
                }

                ++i;
            }
            // The last run is not closed by a gap, so it is measured after the loop, and a run of
            // two to four cards is taken back out as a gap would.
            if (runLength > longestRun)
            {
                longestRun = runLength;
            }
            if (runLength < 5 && runLength > 1)
                streetCards.RemoveRange(streetCards.Count - runLength, runLength);
            // The -1 copies are removed again, leaving the caller's list with only its own cards,
            // sorted.
            foreach (Card item in lowAceCopies)
            {
                int deleteIndex = allCards.IndexOf(item);
                if (deleteIndex > -1)
                    allCards.RemoveAt(deleteIndex);
            }

            if (longestRun >= 5)
            {
                CardsCombination checkCombo = new CardsCombination();
                // For more than five in a row the five highest are kept. For example, values 3 to
                // 9 give 5 to 9.
                if (longestRun > 5)
                {
                    int k = streetCards.Count - 1;
                    int z = 0;
                    streetCards.Sort(comparer);
                    while (z < 5 && k >= 0)
                    {
                        checkCombo.combinationCards.Add(streetCards[k]);
                        z++;
                        k--;
                    }
                }
                else
                    checkCombo.combinationCards = streetCards;
                checkCombo.combinationType = CombinationType.Street;
                checkCombo.combinationCards.Sort(comparer);
                // The -1 copy becomes 12 only after the sort, so it stays first and the top value
                // stays the last card.
                foreach (Card item in checkCombo.combinationCards)
                {
                    if (item.Val == -1)
                        item.Val = 12;
                }
                checkCombo.comboVals.Clear();
                // A straight is ranked only by its highest card.
                checkCombo.comboVals.Add(checkCombo.combinationCards[checkCombo.combinationCards.Count - 1].Val);
                return checkCombo;
            }
            return null;
        }

        /// <summary>
        /// Sorts allCards by suit and then by value, so all cards of one suit stand together, then
        /// counts the longest stretch of adjacent cards that share a suit. bottomIndex ends one
        /// past the last card of that stretch.
        /// </summary>
        protected CardsCombination CheckFlush(List<Card> allCards)
        {
            CardValueComparer comparer = new CardValueComparer();
            allCards.Sort((x, y) => x.Suit != y.Suit ? x.Suit.CompareTo(y.Suit) : comparer.Compare(x, y));
            int i = 1;

            int flushCounter = 1;
            int maxFlushCounter = 0;
            int bottomIndex = 0;
            while (i < allCards.Count)
            {
                if (allCards[i].Suit == allCards[i - 1].Suit)
                    ++flushCounter;
                else
                {
                    if (flushCounter > maxFlushCounter)
                    {
                        maxFlushCounter = flushCounter;
                        // The stretch ended at i-1, so i is one past its end.
                        bottomIndex = i;
                    }
                    flushCounter = 1;
                }
                ++i;
            }
            if (flushCounter > maxFlushCounter)
            {
                maxFlushCounter = flushCounter;
                // The final stretch runs to the end of the list.
                bottomIndex = allCards.Count;
            }
            if (maxFlushCounter >= 5)
            {
                CardsCombination checkCombo = new CardsCombination();
                checkCombo.combinationType = CombinationType.Flush;
                // Example: a stretch of 6 with bottomIndex 7 copies indices 1 to 6.
                for (int k = bottomIndex - maxFlushCounter; k < bottomIndex; ++k)
                    checkCombo.combinationCards.Add(allCards[k]);
                // The suited cards are tested for a straight, which would turn the flush into a
                // straight flush built from the straight's cards.
                CardsCombination streetCombo = this.CheckStreet(checkCombo.combinationCards);
                if (streetCombo != null && streetCombo.combinationType == CombinationType.Street)
                {
                    checkCombo = streetCombo;
                    checkCombo.combinationType = CombinationType.StreetFlush;
                }

                // A straight flush keeps CheckStreet's ranking value, the straight's own top card
                // (5 for A-2-3-4-5, whose ace the sort puts last); a plain flush gets its values
                // below.
                checkCombo.combinationCards.Sort(comparer);
                // A straight flush whose top card has value 12 becomes RoyalFlush.
                if (checkCombo.combinationType == CombinationType.StreetFlush && checkCombo.comboVals[0] == 12)
                    checkCombo.combinationType = CombinationType.RoyalFlush;

                // Keeps only the five highest cards. With seven suited cards, k runs from 1 down
                // to 0 and removes the two lowest.
                if (checkCombo.combinationCards.Count > 5)
                {
                    for (int k = checkCombo.combinationCards.Count - 1 - 5; k >= 0; --k)
                        checkCombo.combinationCards.RemoveAt(k);
                }
                // Straight flushes rank by their top card, set above. A plain flush ranks by all five
                // values, highest first, which CompareKickerCards compares in order.
                if (checkCombo.combinationType == CombinationType.Flush)
                    for (int k = checkCombo.combinationCards.Count - 1; k >= 0; --k)
                        checkCombo.comboVals.Add(checkCombo.combinationCards[k].Val);
                return checkCombo;
            }
            return null;
        }

        /// <summary>
        /// Groups cards of equal value and derives Pair, TwoPairs, Three, FullHouse or Care, trims
        /// to the cards that count, and fills comboVals and kickers. It returns null when no value
        /// repeats. It throws when the cards cannot supply what the type needs; for example, a pair
        /// needs three other cards, so a Pair result requires at least five cards in total.
        /// </summary>
        protected CardsCombination CheckPaired(List<Card> allCards)
        {
            CardValueComparer comparer = new CardValueComparer();
            allCards.Sort(comparer);
            int i = 1;
            int cardCounter = 1;
            // Each entry holds the group size and the index of the group's first card in the
            // sorted list.
            List<KeyValuePair<int, int>> paired = new List<KeyValuePair<int, int>>();
            while (i < allCards.Count)
            {
                if (allCards[i].Val == allCards[i - 1].Val)
                {
                    cardCounter++;
                }
                else
                {
                    // A change of value closes the group that ended at i-1, so that group started
                    // at i - cardCounter.
                    if (cardCounter > 1)
                        paired.Add(new KeyValuePair<int, int>(cardCounter, i - cardCounter));
                    cardCounter = 1;
                }
                // The last card closes any open group itself, and the group's start is one place
                // further right. For example, values 4,9,9 give (2,1).
                if (i == allCards.Count - 1)
                {
                    if (cardCounter > 1)
                    {
                        paired.Add(new KeyValuePair<int, int>(cardCounter, i - cardCounter + 1));
                    }
                }
                ++i;
            }

            if (paired.Count > 0)
            {
                CardsCombination checkCombo = new CardsCombination();
                checkCombo.combinationType = CombinationType.HighCard;

                // Groups are visited in ascending value order, and each one upgrades the type
                // reached by the earlier groups. A pair then a three gives FullHouse, and three
                // pairs stay TwoPairs. A group of four upgrades only HighCard, Pair or Three.
                // Every grouped card is added to combinationCards.
                foreach (KeyValuePair<int, int> pair in paired)
                {
                    switch (pair.Key)
                    {
                        case 2:
                            switch (checkCombo.combinationType)
                            {
                                case CombinationType.HighCard:
                                    checkCombo.combinationType = CombinationType.Pair; break;
                                case CombinationType.Pair:
                                    checkCombo.combinationType = CombinationType.TwoPairs; break;
                                case CombinationType.Three:
                                    checkCombo.combinationType = CombinationType.FullHouse; break;
                                case CombinationType.Care:
                                    checkCombo.combinationType = CombinationType.Care; break;
                                case CombinationType.TwoPairs:
                                    checkCombo.combinationType = CombinationType.TwoPairs; break;
                                case CombinationType.FullHouse:
                                    checkCombo.combinationType = CombinationType.FullHouse; break;
                            }

                            break;
                        case 3:
                            switch (checkCombo.combinationType)
                            {
                                case CombinationType.HighCard:
                                    checkCombo.combinationType = CombinationType.Three; break;
                                case CombinationType.Pair:
                                    checkCombo.combinationType = CombinationType.FullHouse; break;
                                case CombinationType.Three:
                                    checkCombo.combinationType = CombinationType.FullHouse; break;
                                case CombinationType.Care:
                                    checkCombo.combinationType = CombinationType.Care; break;
                                case CombinationType.TwoPairs:
                                    checkCombo.combinationType = CombinationType.FullHouse; break;
                            }
                            break;
                        case 4:
                            switch (checkCombo.combinationType)
                            {
                                case CombinationType.HighCard:
                                case CombinationType.Pair:
                                case CombinationType.Three:
                                    checkCombo.combinationType = CombinationType.Care;
                                    break;
                            }
                            break;
                    }
                    for (int j = 0; j < pair.Key; ++j)
                        checkCombo.combinationCards.Add(allCards[pair.Value + j]);
                }
                checkCombo.comboVals.Clear();
                checkCombo.kickers.Clear();
                switch (checkCombo.combinationType)
                {
                    case CombinationType.Care:
                        //может выпасть комбинация из большего количества карт чем 4, тогда нам надо отсечь лишние карты
                        if (checkCombo.combinationCards.Count > 4)
                        {
                            // Example: grouped cards 5,5,9,9,9,9. The scan stops after the first
                            // run of four, so careCardValue is 9, and every other card is dropped.
                            checkCombo.combinationCards.Sort(comparer);
                            int careCardValue = -1;
                            bool careFound = false;
                            int sameValueCount = 1;
                            for (int ww = 0; !careFound && ww < checkCombo.combinationCards.Count - 1; ++ww)
                            {
                                if (checkCombo.combinationCards[ww].Val == checkCombo.combinationCards[ww + 1].Val)
                                {
                                    careCardValue = checkCombo.combinationCards[ww].Val;
                                    sameValueCount++;
                                }
                                else if (sameValueCount == 4)
                                {
                                    careFound = true;
                                }
                                else
                                    sameValueCount = 1;
                            }
                            // A run of four that reaches the end of the list is not followed by a
                            // value change, so it is confirmed here.
                            if (sameValueCount == 4)
                            {
                                careFound = true;
                            }
                            if (!careFound)
                                throw new Exception("Cannot find 4 the same cards in care");
                            if (careCardValue == -1)
                                throw new Exception("Didn't find care val");
                            for (int ww = checkCombo.combinationCards.Count - 1; ww >= 0; --ww)
                            {
                                if (checkCombo.combinationCards[ww].Val != careCardValue)
                                {
                                    checkCombo.combinationCards.RemoveAt(ww);
                                }
                            }
                        }
                        if (checkCombo.combinationCards.Count < 4)
                        {
                            throw new Exception("Combination count for care is less then 4");
                        }
                        checkCombo.comboVals.Clear();
                        checkCombo.comboVals.Add(checkCombo.combinationCards[0].Val);
                        // The kicker is the highest card outside the four. If only four cards were
                        // given, none exists and the method throws.
                        List<Card> otherCards = new List<Card>();
                        foreach (Card card in allCards)
                        {
                            if (!checkCombo.combinationCards.Contains(card))
                                otherCards.Add(card);
                        }
                        checkCombo.kickers.Clear();
                        if (otherCards.Count > 0)
                        {
                            otherCards.Sort(comparer);
                            checkCombo.kickers.Add(otherCards[otherCards.Count - 1]);
                        }
                        else
                            throw new Exception("Cannot find kicker for care");
                        break;
                    case CombinationType.FullHouse:
                        if (checkCombo.combinationCards.Count < 5)
                            throw new Exception("Wrong card count for FullHouse");
                        // Counts how many grouped cards share each value.
                        Dictionary<int, int> fullHouseValCounts = new Dictionary<int, int>();
                        checkCombo.combinationCards.Sort(comparer);
                        foreach (Card card in checkCombo.combinationCards)
                        {
                            if (!fullHouseValCounts.ContainsKey(card.Val))
                                fullHouseValCounts[card.Val] = 1;
                            else
                                fullHouseValCounts[card.Val]++;
                        }
                        // The three is the highest value held exactly three times. The pair is the
                        // highest other value held at least twice. Example: 9,9,9,7,7,4,4 gives
                        // comboVals [9,7] and drops the fours.
                        int fullHouseThreeVal = -1;
                        int fullHousePairVal = -1;
                        foreach (KeyValuePair<int, int> pair in fullHouseValCounts)
                        {
                            int val = pair.Key;
                            if (fullHouseValCounts[val] == 3 && val > fullHouseThreeVal)
                                fullHouseThreeVal = val;
                        }
                        foreach (KeyValuePair<int, int> pair in fullHouseValCounts)
                        {
                            int val = pair.Key;
                            if (fullHouseValCounts[val] >= 2 && val > fullHousePairVal && val != fullHouseThreeVal)
                                fullHousePairVal = val;
                        }

                        if (fullHouseThreeVal < 0 || fullHousePairVal < 0)
                            throw new Exception("Cannot find card values for FullHouse");
                        checkCombo.comboVals.Clear();
                        checkCombo.comboVals.Add(fullHouseThreeVal);
                        checkCombo.comboVals.Add(fullHousePairVal);
                        checkCombo.kickers.Clear();
                        // A full house has no kickers; only the cards of the two chosen values
                        // stay.
                        for (int ww = checkCombo.combinationCards.Count - 1; ww >= 0; --ww)
                        {
                            if (checkCombo.combinationCards[ww].Val != fullHouseThreeVal && checkCombo.combinationCards[ww].Val != fullHousePairVal)
                            {
                                checkCombo.combinationCards.RemoveAt(ww);
                            }
                        }
                        break;
                    case CombinationType.Three:
                        if (checkCombo.combinationCards.Count < 3)
                            throw new Exception("Wrong cards count in combination for three");
                        // Keeps the highest value held three times as comboVals[0].
                        Dictionary<int, int> threeValCounts = new Dictionary<int, int>();
                        foreach (Card card in checkCombo.combinationCards)
                        {
                            if (!threeValCounts.ContainsKey(card.Val))
                                threeValCounts[card.Val] = 1;
                            else
                                threeValCounts[card.Val]++;
                        }
                        int threeVal = -1;
                        foreach (KeyValuePair<int, int> pair in threeValCounts)
                        {
                            int val = pair.Key;
                            if (threeValCounts[val] == 3)
                            {
                                if (threeVal < val)
                                    threeVal = val;
                            }
                        }
                        if (threeVal < 0)
                            throw new Exception("Not found three maximal value");
                        checkCombo.comboVals.Add(threeVal);
                        for (int ww = checkCombo.combinationCards.Count - 1; ww >= 0; --ww)
                            if (checkCombo.combinationCards[ww].Val != threeVal)
                                checkCombo.combinationCards.RemoveAt(ww);
                        // Up to two kickers are taken from the top of the ascending sort, skipping
                        // the three's own cards.
                        allCards.Sort(comparer);
                        int cardIndex = allCards.Count - 1;
                        int kickersLeft = 2;
                        while (kickersLeft > 0 && cardIndex >= 0)
                        {
                            
                            if (!checkCombo.combinationCards.Contains(allCards[cardIndex]))
                            {
                                checkCombo.kickers.Add(allCards[cardIndex]);
                                kickersLeft--;
                            }
                            cardIndex--;
                        }
                        break;
                    case CombinationType.TwoPairs:
                        if (checkCombo.combinationCards.Count < 4)
                            throw new Exception("Wrong cards count in TwoPairs");
                        // Keeps the two highest pairs. With 10,10,6,6,3,3,2, the threes leave the
                        // combination, and one of them becomes the kicker because it is the
                        // highest card left.
                        Dictionary<int, int> twoPairsValCounts = new Dictionary<int, int>();
                        foreach (Card card in checkCombo.combinationCards)
                        {
                            if (!twoPairsValCounts.ContainsKey(card.Val))
                            {
                                twoPairsValCounts[card.Val] = 1;
                            }
                            else
                                twoPairsValCounts[card.Val]++;
                        }
                        int valFirstPair = -1;
                        int valSecondPair = -1;
                        //находим пару с максимальным значением
                        foreach (KeyValuePair<int, int> pair in twoPairsValCounts)
                        {
                            int val = pair.Key;
                            if ((twoPairsValCounts[val] == 2) && (val > valFirstPair))
                                valFirstPair = val;
                        }
                        if (valFirstPair < 0)
                            throw new Exception("Max pair value for two pairs not found");
                        //ищем вторую пару
                        foreach (KeyValuePair<int, int> pair in twoPairsValCounts)
                        {
                            int val = pair.Key;
                            // The second pair must be below the first, so the same value is never
                            // chosen twice.
                            if (((twoPairsValCounts[val] == 2) && (val > valSecondPair)) && (val < valFirstPair))
                                valSecondPair = val;
                        }
                        if (valSecondPair < 0)
                            throw new Exception("Max second pair value for two pairs not found");
                        checkCombo.comboVals.Add(valFirstPair);
                        checkCombo.comboVals.Add(valSecondPair);
                        for (int ww = checkCombo.combinationCards.Count - 1; ww >= 0; --ww)
                        {
                            if (checkCombo.combinationCards[ww].Val != valFirstPair && checkCombo.combinationCards[ww].Val != valSecondPair)
                                checkCombo.combinationCards.RemoveAt(ww);
                        }
                        // One kicker: the highest card that is not in either kept pair.
                        allCards.Sort(comparer);
                        int kickerIndex = allCards.Count - 1;
                        bool foundKicker = false;
                        while (!foundKicker && kickerIndex >= 0)
                        {
                            if (!checkCombo.combinationCards.Contains(allCards[kickerIndex]))
                            {
                                checkCombo.kickers.Add(allCards[kickerIndex]);
                                foundKicker = true;
                            }
                            kickerIndex--;
                        }
                        if(!foundKicker)
                            throw new Exception("Cannot find a kicker for two pairs");
                        break;
                    case CombinationType.Pair:
                        if (checkCombo.combinationCards.Count < 2)
                            throw new Exception("Wrong cards count for pair combination");
                        // pairVal is the highest value among the grouped cards, and only its two
                        // cards stay.
                        Dictionary<int, int> pairValCounts = new Dictionary<int, int>();
                        foreach (Card card in checkCombo.combinationCards)
                        {
                            if (!pairValCounts.ContainsKey(card.Val))
                                pairValCounts[card.Val] = 1;
                            else
                                pairValCounts[card.Val]++;
                        }
                        int pairVal = -1;
                        foreach (KeyValuePair<int, int> pair in pairValCounts)
                        {
                            int val = pair.Key;
                            if (val > pairVal)
                                pairVal = val;
                        }
                        if (pairVal < 0)
                            throw new Exception("Max value for pair not found");
                        checkCombo.comboVals.Add(pairVal);
                        for (int ww = checkCombo.combinationCards.Count - 1; ww >= 0; --ww)
                        {
                            if (checkCombo.combinationCards[ww].Val != pairVal)
                                checkCombo.combinationCards.RemoveAt(ww);
                        }
                        // Three kickers follow, highest first. Fewer than five cards in all leaves
                        // kickers missing and throws.
                        int k = allCards.Count - 1;
                        int kickerCount = 3;
                        allCards.Sort(comparer);
                        while (k >= 0 && kickerCount > 0)
                        {
                            if (!checkCombo.combinationCards.Contains(allCards[k]))
                            {
                                checkCombo.kickers.Add(allCards[k]);
                                kickerCount--;
                            }
                            k--;
                        }
                        if (kickerCount > 0)
                            throw new Exception("Wrong kickers count for pair combination");
                        break;
                }
                return checkCombo;
            }
            return null;
        }

        /// <summary>
        /// Compares two combinations taken to share combinationType; combo1's type picks the
        /// branch. It returns 1, -1 or 0. Each branch reads comboVals and kickers in the order the
        /// check methods filled them, highest first, and stops at the first difference.
        /// </summary>
        private static int CompareKickerCards(CardsCombination combo1, CardsCombination combo2)
        {
            int compareResult;
            switch (combo1.combinationType)
            {
                case CombinationType.Pair:
                    compareResult = 0;
                    if (combo1.comboVals[0] > combo2.comboVals[0])
                        compareResult = 1;
                    else if (combo1.comboVals[0] < combo2.comboVals[0])
                        compareResult = -1;
                    else
                    {
                        // The three kickers are compared in turn. Pairs of 8 with kickers K,9,4
                        // beat K,9,3 at the third kicker.
                        for (int i = 0; i < 3; ++i)
                        {
                            if (combo1.kickers[i].Val > combo2.kickers[i].Val)
                            {
                                compareResult = 1;
                                break;
                            }
                            else if (combo1.kickers[i].Val < combo2.kickers[i].Val)
                            {
                                compareResult = -1;
                                break;
                            }
                        }
                    }
                    return compareResult;
                case CombinationType.Flush:
                    compareResult = 0;
                    // All five flush values are compared, highest first.
                    for (int i = 0; i < combo1.comboVals.Count; ++i)
                    {
                        if (combo1.comboVals[i] > combo2.comboVals[i])
                        {
                            compareResult = 1;
                            break;
                        }
                        else if (combo1.comboVals[i] < combo2.comboVals[i])
                        {
                            compareResult = -1;
                            break;
                        }
                    }
                    return compareResult;
                // Straights and straight flushes compare only their top value.
                case CombinationType.Street:
                case CombinationType.StreetFlush:
                    compareResult = 0;
                    if (combo1.comboVals[0] > combo2.comboVals[0])
                        compareResult = 1;
                    else if (combo1.comboVals[0] < combo2.comboVals[0])
                        compareResult = -1;
                    return compareResult;
                case CombinationType.FullHouse:
                    compareResult = 0;
                    // Compares the three's value first, then the pair's.
                    for (int i = 0; i < 2; ++i)
                    {
                        if (combo1.comboVals[i] > combo2.comboVals[i])
                        {
                            compareResult = 1;
                            break;
                        }
                        else if (combo1.comboVals[i] < combo2.comboVals[i])
                        {
                            compareResult = -1;
                            break;
                        }
                    }
                    return compareResult;
                case CombinationType.Care:
                    compareResult = 0;
                    if (combo1.comboVals[0] > combo2.comboVals[0])
                        compareResult = 1;
                    else if (combo1.comboVals[0] < combo2.comboVals[0])
                        compareResult = -1;
                    else
                    {
                        // Equal fours fall to the single kicker.
                        if (combo1.kickers[0].Val > combo2.kickers[0].Val)
                            compareResult = 1;
                        else if (combo1.kickers[0].Val < combo2.kickers[0].Val)
                            compareResult = -1;
                    }
                    return compareResult;
                case CombinationType.TwoPairs:
                    compareResult = 0;
                    // Compares the higher pair, then the lower pair, then the kicker.
                    for (int i = 0; i < 2; ++i)
                    {
                        if (combo1.comboVals[i] > combo2.comboVals[i])
                        {
                            compareResult = 1;
                            break;
                        }
                        else if (combo1.comboVals[i] < combo2.comboVals[i])
                        {
                            compareResult = -1;
                            break;
                        }
                    }
                    if (compareResult == 0)
                    {
                        if (combo1.kickers[0].Val > combo2.kickers[0].Val)
                            compareResult = 1;
                        else if (combo1.kickers[0].Val < combo2.kickers[0].Val)
                            compareResult = -1;
                    }
                    return compareResult;
                case CombinationType.Three:
                    compareResult = 0;
                    if (combo1.comboVals[0] > combo2.comboVals[0])
                        compareResult = 1;
                    else if (combo1.comboVals[0] < combo2.comboVals[0])
                        compareResult = -1;
                    else
                    {
                        // Equal threes fall to two kickers.
                        for (int i = 0; i < 2; ++i)
                        {
                            if (combo1.kickers[i].Val > combo2.kickers[i].Val)
                            {
                                compareResult = 1;
                                break;
                            }
                            else if (combo1.kickers[i].Val < combo2.kickers[i].Val)
                            {
                                compareResult = -1;
                                break;
                            }
                        }
                    }
                    return compareResult;
                // Both lists are sorted in place and walked from the highest card down using
                // combo1's indices, so combo2 needs at least as many cards.
                case CombinationType.HighCard:
                    compareResult = 0;
                    IComparer<Card> comparer = new CardValueComparer();
                    combo1.combinationCards.Sort(comparer);
                    combo2.combinationCards.Sort(comparer);
                    for (int i = combo1.combinationCards.Count - 1; i >= 0; --i)
                    {
                        if (combo1.combinationCards[i].Val > combo2.combinationCards[i].Val)
                        {
                            compareResult = 1;
                            break;
                        }
                        else if (combo1.combinationCards[i].Val < combo2.combinationCards[i].Val)
                        {
                            compareResult = -1;
                            break;
                        }
                    }
                    return compareResult;
                // Two royal flushes always tie.
                case CombinationType.RoyalFlush:
                    compareResult = 0;
                    return compareResult;
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 when this hand beats combo, -1 when it loses, and 0 on a tie.
        /// </summary>
        public int CompareCombination(ICombinationComparer combo)
        {
            int result = 0;
            // When both best hands use a hole card, the higher CombinationType wins, and equal
            // types fall to CompareKickerCards.
            if (combo.PlayersCombo && this.PlayersCombo && result == 0)
            {
                if (combo.PlayerCombo.combinationType > this.PlayerCombo.combinationType)
                    result = -1;
                else if (combo.PlayerCombo.combinationType == this.PlayerCombo.combinationType)
                {
                    result = CompareKickerCards(this.playerCombo, combo.PlayerCombo);
                }
                else
                    result = 1;
                return result;
            }

            // A hand that uses a hole card beats one that only plays the board. When both rank the
            // same type, the values decide, since that hole card may only repeat a board value.
            if ((this.PlayersCombo || combo.PlayersCombo) && this.PlayerCombo.combinationType == combo.PlayerCombo.combinationType)
                return CompareKickerCards(this.PlayerCombo, combo.PlayerCombo);
            if (this.PlayersCombo)
                return 1;
            if (combo.PlayersCombo)
                return -1;
            // When neither hand uses a hole card, both board combinations must share a type, or
            // the method throws. The full-hand combinations are then compared card by card.
            if (combo.BoardCombo.combinationType != this.BoardCombo.combinationType)
                throw new System.Exception("Combination types should be equal");
            result = CompareKickerCards(this.PlayerCombo, combo.PlayerCombo);
            return result;
        }
    }
}
