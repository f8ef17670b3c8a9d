/*
 * Data model for a single hand, filled by HandMaker and read when writing history text. It holds
 * seats keyed by seat number, actions per round, one or more boards, pots, the rake, winnings and
 * the uncalled bet. The constructor creates an empty action list for every round, so actions can
 * be added to any round without a key check.
 */
using Common.App.Settings;
using Common.HandConverter.Converters;
using System;
using System.Collections.Generic;

namespace Common.HandConverter
{
    public class Hand
    {
        #region Enums
        public enum ActionType
        {
            BIG_BLIND,
            SMALL_BLIND,
            DEAD_BLIND,
            BOTH_BLIND, // dead blind in sum of sb + bb
            STRADDLE,
            ANTE,
            CHECK,
            CALL,
            BET,
            RAISE,
            FOLD,
            UNCALLED_BET_RETURN,
            /// <summary>
            /// HandMaker ignores actions of this type.
            /// </summary>
            UNKNOWN_ACTION = 99
        }

        public enum RoundType
        {
            PREFLOP,
            FLOP,
            TURN,
            RIVER,
            /// <summary>
            /// Used for blinds, straddles and antes, which are listed before preflop actions.
            /// </summary>
            START // for blinds,... opening cards
        }
        public enum PokerType
        {
            UNKNOWN = -1,
            POKERSTARS = 0,
            PACIFIC,
            GGPOKER,
            POKERMASTER,
            CLUBGG,
        }
        public enum GameType
        {
            HOLDEM,
            OMAHA,
            OMAHA_5_CARDS,
            OMAHA_6_CARDS,
            OMAHA_6_PLUS,
            HOLDEM_6_PLUS,
            UNDEFINED = 99
        }
        public enum LimitType
        {
            NO,
            POT,
            FIXED
        }
        #endregion
        public long id;
        public long tournament_id;
        public int tournament_play_level;
        public GameType game = GameType.HOLDEM; // по идее это константа и её менять не надо
        public LimitType limit = LimitType.NO;
        public string original_hand = "";
        public string hand_debug_info = "";
        public bool is_ante = false;
        public bool is_first_person = false; // это геройский хенд (т.е. раздача только одному)
        public bool is_wrong = false; // невалидный хенд
        public long low_stake;
        public long high_stake;
        public long ante = 0;
        public int seat_count;
        public int dealer;
        public bool is_run_it_twice = false;
        public bool rounds_twice_complete = false;
        public string club_name = "";
        public string union_name = "";
        private int currency_multiplier;

        public void setCurrencyMultiplier(int multiplier_index) {
            currency_multiplier = multiplier_index;
        }
        
        #region Class Seat
        /// <summary>
        /// Per-seat state. Bets, fold round, showdown and win flags are updated by HandMaker as
        /// actions arrive, and the blind flags are set from the order blinds were posted.
        /// </summary>
        public class Seat
        {
            public int seat_number = 0;
            public long total_bet = 0; // всего поставил за хенд
            public RoundType last_round; // последний раунд в котором был
            public bool folded = false;
            public bool shown = false;
            public bool won = false;
            public bool took_action_in_hand = false;
            public bool is_first_person = false; // место человека, за которого играет пользователь программы
            public string nickname = "";
            public string player_id = ""; // ид игрока для определения связи для разных НК в разных турнирах
            public long stake = -1;
            public long dead_blind = 0;
            public bool is_bb = false;
            public bool is_sb = false;
            public bool is_straddle = false;
            public bool is_bb_out_of_queue = false;
            public bool is_sb_out_of_queue = false;
            public string diff_string = "";
            /// <summary>
            /// Run index, then pot index, then amount won; filled by addWinner.
            /// </summary>
            public Dictionary<int, Dictionary<int, long>> win_amount = new Dictionary<int, Dictionary<int, long>>();
            public List<string> user_cards = new List<string>();
            public string player_role = "";
        }
        #endregion
        /// <summary>
        /// Returns the first seat with that nickname, or null.
        /// </summary>
        public Seat seatBySeatName(string nickname) {
            foreach (Seat seat in seats.Values)
                if (seat.nickname == nickname)
                    return seat;
            return null;
        }
        public PokerType source_type = PokerType.UNKNOWN;
        public DateTime timestamp = DateTime.Now;
        public string table_name = "";
        /// <summary>
        /// Keyed by seat number, so each seat number can appear once.
        /// </summary>
        public Dictionary<int, Seat> seats = new Dictionary<int, Seat>();
        // раунды
        public Dictionary<RoundType, List<Action>> actions = new Dictionary<RoundType, List<Action>>();
        // карты в раундах
        public List<List<string>> boards_cards = new List<List<string>>();
        // всего пот
        public List<long> pots = new List<long>();
        // возвращено в банк игроку
        public KeyValuePair<int, long> uncalled_bet = new KeyValuePair<int, long>(-1, -1);
        // рейк
        public long rake = -1;

        /// <summary>
        /// Pre-creates the five round lists.
        /// </summary>
        public Hand()
        {
            foreach (RoundType rt in new RoundType[] { RoundType.START, RoundType.PREFLOP, RoundType.FLOP, RoundType.TURN, RoundType.RIVER })
                actions[rt] = new List<Action> { };
        }
    }
}
