/*
 * An evaluated hand that can be ranked against another: its best combination with and without the
 * hole cards, and whether that best combination uses a hole card.
 */
using Common.HandConverter.CardsParser;

namespace ClubGG_converter.ClubGG
{
    public interface ICombinationComparer
    {
        bool PlayersCombo { get; set; }
        CardsCombination PlayerCombo { get; set; }
        CardsCombination BoardCombo { get; set; }

        /// <summary>
        /// Returns 1 when this hand wins, -1 when it loses and 0 on a tie.
        /// </summary>
        int CompareCombination(ICombinationComparer combo);
    }
}
