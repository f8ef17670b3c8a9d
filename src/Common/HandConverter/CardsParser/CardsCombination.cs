/*
 * Holds an evaluated combination: its type, the cards that form it, the kickers and numeric
 * values. getComboTypeStr maps the type to a fixed name, with "unknown" for any other value.
 * getComboCardsStr returns the combination cards as text.
 */
using System;
using System.Collections.Generic;

namespace Common.HandConverter.CardsParser
{
    public class CardsCombination
    {
        public List<Card> combinationCards = new List<Card>();
        public List<Card> kickers = new List<Card>();
        public List<int> comboVals = new List<int>();

        public CombinationType combinationType;

        public String getComboTypeStr()
        {
            switch (combinationType)
            {
                case CombinationType.HighCard:
                    return "HighCard";
                case CombinationType.Pair:
                    return "Pair";
                case CombinationType.TwoPairs:
                    return "TwoPairs";
                case CombinationType.Three:
                    return "Three";
                case CombinationType.Street:
                    return "Street";
                case CombinationType.Flush:
                    return "Flush";
                case CombinationType.FullHouse:
                    return "FullHouse";
                case CombinationType.Care:
                    return "Care";
                case CombinationType.StreetFlush:
                    return "StreetFlush";
                case CombinationType.RoyalFlush:
                    return "RoyalFlush";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Only combinationCards are listed; kickers are not included.
        /// </summary>
        public List<String> getComboCardsStr()
        {
            List<String> kick_str = new List<String>();
            foreach (Card k in combinationCards)
                kick_str.Add(k.ToString());
            return kick_str;
        }
    }
}
