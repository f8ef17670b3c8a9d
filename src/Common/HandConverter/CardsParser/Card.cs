/*
 * Represents a playing card as rank and suit indexes into two static character tables. ParseCard
 * reads two-character text such as "Ah" and ToString turns a card back into it. Equality compares
 * both indexes. The suit order here (d, h, c, s) is not the one HandMaker uses for debug cards.
 */
using System;
using System.Collections.Generic;

namespace Common.HandConverter.CardsParser
{
    public class Card
    {
        private static List<char> ValStrings = new List<char>() { '2', '3', '4', '5', '6', '7', '8', '9', 'T', 'J', 'Q', 'K', 'A' };
        private static List<char> SuitStrings = new List<char>() { 'd', 'h', 'c', 's' };

        /// <summary>
        /// Val runs from 0 for '2' to 12 for 'A', and Suit from 0 to 3 in the order d, h, c, s.
        /// </summary>
        internal sbyte Suit, Val;

        public Card(sbyte Suit, sbyte Val) { this.Suit = Suit; this.Val = Val; }


        /// <summary>
        /// A null card equals only null, so the null that ParseCard returns can be tested with ==.
        /// </summary>
        public static bool operator ==(Card obj1, Card obj2)
        {
            if (obj1 is null || obj2 is null)
                return obj1 is null && obj2 is null;
            return obj1.Suit == obj2.Suit && obj1.Val == obj2.Val;
        }
        public static bool operator !=(Card obj1, Card obj2)
        {
            return !(obj1 == obj2);
        }
        public override string ToString()
        {
            // Example: Val 12 and Suit 1 give "Ah".
            return ("" + ValStrings[Val]) + SuitStrings[Suit];
        }
        private static Card RandomCard()
        {
            Random rnd = new Random();
            var rndSuit = (sbyte)(rnd.Next() % SuitStrings.Count);
            var rndVal = (sbyte)(rnd.Next() % ValStrings.Count);
            return new Card(rndSuit, rndVal);
        }
        /// <summary>
        /// Empty text returns null, and a wrong length or an unknown character throws. Matching is
        /// case-sensitive, so "ah" throws. Example: "Td" gives Val 8 and Suit 0.
        /// </summary>
        public static Card ParseCard(string card)
        {
            if (card == "")
                return null;
            if (card.Length != 2)
            {
                throw new Exception("CardsParser::ParseCard wrong card size, card: " + card);
            }
            if ((ValStrings.Contains(card[0])) == false)
                throw new Exception(String.Format("CardsParser::ParseCard error searching card val: {0}", card[0]));
            if ((SuitStrings.Contains(card[1])) == false)
                throw new Exception(String.Format("CardsParser::ParseCard error searching card suit: {0}", card[1]));

            var val = (sbyte)ValStrings.IndexOf(card[0]);
            return new Card((sbyte)(SuitStrings.IndexOf(card[1])), val);
        }
        public override bool Equals(object obj)
        {
            // Only objects whose exact type is Card can be equal, so null is not.
            return (obj != null && (obj.GetType() == typeof(Card)) && this == (Card)obj);
        }
    }
}
