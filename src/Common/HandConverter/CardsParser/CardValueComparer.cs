/*
 * Orders cards by rank index alone, so cards of equal rank and different suits compare as equal.
 */
using System;
using System.Collections.Generic;

namespace Common.HandConverter.CardsParser
{
    class CardValueComparer : IComparer<Card>
    {
        public int Compare(Card x, Card y)
        {
            return x.Val.CompareTo(y.Val);
        }
    }
}
