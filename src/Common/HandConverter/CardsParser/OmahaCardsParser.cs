/*
 * Evaluates an Omaha hand by building a HoldemCardsParser for every pairing of three board cards
 * with two hole cards. It ranks those parsers against each other and keeps the strongest as
 * resultCombo. Two hands are compared through their resultCombo, and getPlayerCardsWithoutUseless
 * uses that combination's cards to choose which hole cards to drop.
 */
using ClubGG_converter.ClubGG;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.HandConverter.CardsParser
{
    public class OmahaCardsParser : HoldemCardsParser
    {
        private Hand.GameType gameType;
        public ICombinationComparer resultCombo;

        /// <summary>
        /// Five board cards and four hole cards give 10 × 6 = 60 parsers; fewer than three board
        /// cards give none. Every subset uses exactly two hole cards, so each parser's playersCombo
        /// is forced to true and comparisons never reach the board path.
        /// </summary>
        private void InitAllCombosList()
        {
            int cardCount = board.Count;
            allOmahaCombos.Clear();
            List<List<Card>> allBoardCombos = new List<List<Card>>();
            for (int i = 0; i < cardCount; ++i) {
                for (int j = i + 1; j < cardCount; ++j) {
                    for (int k = j + 1; k < cardCount; ++k) {
                        List<Card> boardCombo = new List<Card>() { board[i], board[j], board[k] };
                        allBoardCombos.Add(boardCombo);
                    }
                }
            }
            cardCount = this.cards.Count;
            List<List<Card>> allPlayerCombos = new List<List<Card>>();
            for (int i = 0; i < cardCount; ++i)
            {
                for (int j = i + 1; j < cardCount; ++j)
                {
                    List<Card> playerCombo = new List<Card>() { cards[i], cards[j]};
                    allPlayerCombos.Add(playerCombo);
                }
            }
            foreach (List<Card> boardCombo in allBoardCombos)
            {
                foreach (List<Card> playerCombo in allPlayerCombos)
                {
                    HoldemCardsParser parser = new HoldemCardsParser(boardCombo, playerCombo);
                    parser.playersCombo = true;
                    allOmahaCombos.Add(parser);
                }
            }
            
        }

        private List<ICombinationComparer> allOmahaCombos = new List<ICombinationComparer>();
        /// <summary>
        /// Round robin: every pair of parsers is compared once, and the winner gets a point while
        /// ties give none. The parser with the most points becomes resultCombo, and an equal count
        /// does not replace the leader. A single parser is never compared, so it leaves resultCombo
        /// null, as does a set where every comparison ties.
        /// </summary>
        private void InitMaxCombo()
        {
            Dictionary<int, int> winCounts = new Dictionary<int, int>();
            for (int i = 0; i < allOmahaCombos.Count; ++i)
                for (int j = i + 1; j < allOmahaCombos.Count; ++j)
                {
                    if (allOmahaCombos[i] != null && (allOmahaCombos[j] != null))
                    {
                        if (!winCounts.ContainsKey(i))
                            winCounts[i] = 0;
                        if (!winCounts.ContainsKey(j))
                            winCounts[j] = 0;
                        int compareResult;
                        try
                        {
                            compareResult = allOmahaCombos[i].CompareCombination(allOmahaCombos[j]);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(string.Format("Error comparing combination with error message {0}", ex));
                        }
                        if (compareResult > 0)
                            winCounts[i]++;
                        else if (compareResult < 0)
                            winCounts[j]++;
                    }
                }

            int maxWin = 0;
            int result = -1;
            foreach (KeyValuePair<int, int> val in winCounts)
            {
                int num = val.Key;
                if (winCounts[num] > maxWin)
                {
                    maxWin = winCounts[num];
                    result = num;
                }
            }
            if (result > -1)
                this.resultCombo = allOmahaCombos[result];
            else
                this.resultCombo = null;
        }

        /// <summary>
        /// Parses both lists and builds resultCombo. This object's own PlayerCombo and BoardCombo
        /// are never evaluated.
        /// </summary>
        public OmahaCardsParser(
            List<string> pBoard, List<string> pCards, Hand.GameType pGameType)
        {
            this.gameType = pGameType;

            foreach (string s in pBoard)
                board.Add(HoldemCardsParser.ParseCard(s));

            foreach (string s in pCards)
                cards.Add(HoldemCardsParser.ParseCard(s));

            InitAllCombosList();

            InitMaxCombo();
        }

        /// <summary>
        /// Delegates to the two best subsets. It throws when either hand has no resultCombo.
        /// </summary>
        public int CompareCombination(OmahaCardsParser combo)
        {
            if (this.resultCombo != null && combo.resultCombo != null)
                return this.resultCombo.CompareCombination(combo.resultCombo);
            throw new Exception("One of the resulting combos is null");
        }

        /// <summary>
        /// Returns the hole cards in their original order, minus the lowest-valued ones outside
        /// resultCombo's combinationCards. It stops once num_cards_to_be remain or no such cards
        /// are left. Kickers are not in combinationCards, so a hole card used only as a kicker can
        /// be dropped. Example: five hole cards, num_cards_to_be 4, two of them in the combination;
        /// the lowest of the other three is removed and reported in out_removed_cds.
        /// </summary>
        public List<string> getPlayerCardsWithoutUseless(int num_cards_to_be, out List<string> out_removed_cds)
        {
            out_removed_cds = new List<string>();
            var comparer = new CardValueComparer();

            List<string> cds = new List<string>();
            List<Card> res_cds = new List<Card>(this.cards);
            List<Card> all_unused_cards = new List<Card>(this.cards);

            // Without a resultCombo, as with fewer than three board cards, no hole card is used.
            foreach (var comboCard in this.resultCombo == null ? new List<Card>() : this.resultCombo.PlayerCombo.combinationCards)
            {
                if (all_unused_cards.Contains(comboCard))
                {
                    all_unused_cards.RemoveAt(all_unused_cards.IndexOf(comboCard));
                }
            }

            all_unused_cards.Sort(comparer);
            for (int i = 0; i < all_unused_cards.Count; ++i)
            {
                if (res_cds.Count <= num_cards_to_be)
                    break;
                if (res_cds.Contains(all_unused_cards[i]))
                {
                    int removeIndex = res_cds.IndexOf(all_unused_cards[i]);
                    out_removed_cds.Add(res_cds[removeIndex].ToString());
                    res_cds.RemoveAt(removeIndex);
                }
            }

            foreach (Card card in res_cds)
                cds.Add(card.ToString());

            return cds;
        }

        /// <summary>
        /// Casts combo, so an argument that is not an OmahaCardsParser throws InvalidCastException.
        /// The class does not list ICombinationComparer itself, so calls through that interface run
        /// the base method. This method runs when the call is made on a variable typed
        /// OmahaCardsParser.
        /// </summary>
        public int CompareCombination(ICombinationComparer combo)
        {
            return this.CompareCombination((OmahaCardsParser)combo);
        }
        
    }
}
