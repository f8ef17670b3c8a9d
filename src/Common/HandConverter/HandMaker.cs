/*
 * Builds one poker hand at a time from table events and passes each finished hand to subscribers.
 * Callers first set table or tournament info, then call startNewHand, addSeat, addDealtCards,
 * addRound and addRoundCards, addAction, addShowdown, addPot, addRake and addWinner in that order.
 * Actions and deals are filed under the round last set by addRound. The per-hand bet bookkeeping
 * lives in private dictionaries that resetHand replaces together with the Hand object. A hand is
 * only emitted when the next startNewHand finds it valid, and the subclass's getConvertedHandText
 * turns it into text.
 */
using Common.App.Settings;
using Common.HandConverter.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.HandConverter
{
    /*
     * Общий для генерации хендов класс. Универсальные методы
     * Для тестов, для создания конвертеров из разных или данных на разных языках 
     * Базовый класс
     */
    public abstract class HandMaker
    {
        #region Events
        /// <summary>
        /// Receives the converted history text together with the Hand object it was built from.
        /// </summary>
        public delegate void HandFinishedEvent(string handText, Hand hand);
        public delegate void HandSeenEvent();
        public delegate void HandStartedEvent(Hand hand);
        /// <summary>
        /// The pot argument defaults to 0, and EmitHandDeal passes an empty board and 0 for
        /// preflop.
        /// </summary>
        public delegate void HandDealEvent(long hand_id, Hand.RoundType round, string board, long pot = 0);
        public delegate void HandActionEvent(long hand_id, long amount, int seat_no, Hand.ActionType action_type);
        /// <summary>
        /// These are public delegate fields, not events, so assigning with = replaces every earlier
        /// subscriber and any holder can invoke them.
        /// </summary>
        public HandFinishedEvent OnHandFinished;
        public HandSeenEvent OnHandSeen;
        public HandStartedEvent OnHandStarted;
        public HandDealEvent OnHandDeal;
        public HandActionEvent OnHandAction;
        #endregion
        #region Fields
        /// <summary>
        /// Replaced by a new object on every startNewHand, so a Hand passed to a subscriber keeps
        /// its data after the next hand begins.
        /// </summary>
        protected Hand hand { get; set; } = new Hand();
        protected string table_name { get; set; } = "";
        /// <summary>
        /// Starts at START and changes only through addRound; addAction files every non-blind
        /// action under this round.
        /// </summary>
        protected Hand.RoundType cur_round = Hand.RoundType.START;
        /// <summary>
        /// Read and written only by addActionOld, and cleared together with the two seat fields
        /// below by resetHand.
        /// </summary>
        private bool one_of_actions_call_bet_raise_present = false;
        private int small_blind_seat = 0;
        private int big_blind_seat = 0;
        /// <summary>
        /// Per-seat total of posted blinds, accumulated by addPlayerBlindSumm.
        /// </summary>
        private Dictionary<int, long> players_blinds_summ = new Dictionary<int, long>();
        /// <summary>
        /// Maps a seat to the round it folded in; filled only by addActionOld.
        /// </summary>
        private Dictionary<int, Hand.RoundType> folded_players = new Dictionary<int, Hand.RoundType>();
        /// <summary>
        /// Highest cumulative amount any single seat has put in during each round, kept up to date
        /// by addPlayerRoundBet.
        /// </summary>
        protected Dictionary<Hand.RoundType, long> max_rounds_bet = new Dictionary<Hand.RoundType, long>();
        /// <summary>
        /// Round, then seat, then cumulative amount put in that round. Blinds are counted under
        /// PREFLOP, and getTotalPot sums every entry.
        /// </summary>
        protected Dictionary<Hand.RoundType, Dictionary<int, long>> players_rounds_bets = 
             new Dictionary<Hand.RoundType, Dictionary<int, long>>();
        /// <summary>
        /// Source of the random hero cards in dbg_EmulateFirstPerson.
        /// </summary>
        private System.Random rnd = new System.Random();
        private static Logger logger = Logger.GetLogger("HandMaker");
        /// <summary>
        /// Rank and suit characters used to build random debug cards.
        /// </summary>
        private static char[] CARDS = new char[13] { '2', '3', '4', '5', '6', '7', '8', '9', 'T', 'J', 'Q', 'K', 'A' };
        private static char[] SUITS = new char[4] { 'd', 'c', 's', 'h' };
        /// <summary>
        /// Kept across hands, so dbg_EmulateFirstPerson keeps choosing the same player while that
        /// nickname is seated.
        /// </summary>
        private string dbg_hero_nickname = null;
        #endregion
        //-------------------------------------------------------------------------
        #region Генерация хенда. должны вызываться в правильном порядке!
        //-------------------------------------------------------------------------
        // задать техническую информацию о столе
        public abstract string getConvertedHandText();
        /// <summary>
        /// Table settings are copied into each new Hand by startNewHand. addActionOld can also
        /// overwrite small_blind and big_blind from posted blinds.
        /// </summary>
        protected Hand.LimitType limit_type { get; set; }
        protected Hand.GameType game_type { get; set; }
        protected long small_blind { get; set; }
        protected long big_blind { get; set; }
        protected long ante { get; set; }
        protected int seat_count { get; set; }
        protected long tournament_id { get; set; }
        protected int tournament_play_level { get; set; }
        protected long tournament_buyin { get; set; }
        protected int tournament_table_no { get; set; }
        protected bool is_tournament { get; set; }
        /// <summary>
        /// Matches exact strings only. Unmatched text such as "Fixed" or "Hold'em" leaves
        /// limit_type or game_type at its previous value, or at NO and HOLDEM, the enum defaults,
        /// if never set.
        /// </summary>
        public void setTableInfo(string table_name, string limit_type, string game_type, long sb, long bb, int seat_count, long ante = 0)
        {
            this.table_name = table_name;
            if (limit_type == "No")
                this.limit_type = Hand.LimitType.NO;
            if (limit_type == "Pot")
                this.limit_type = Hand.LimitType.POT;
            if (game_type == "Holde'm" || game_type == "Holdem")
                this.game_type = Hand.GameType.HOLDEM;
            if (game_type == "Omaha")
                this.game_type = Hand.GameType.OMAHA;
            
            this.small_blind = sb;
            this.big_blind = bb;
            this.seat_count = seat_count;
            this.ante = ante;
        }
        public void setTableInfo(string table_name, Hand.LimitType limit_type, Hand.GameType game_type, 
            long sb, long bb, int seat_count, long ante = 0)
        {
            this.table_name = table_name;
            this.limit_type = limit_type;
            this.game_type = game_type;
            this.small_blind = sb;
            this.big_blind = bb;
            this.seat_count = seat_count;
            this.ante = ante;
        }
        /// <summary>
        /// Acts only for a positive id. A zero or negative id leaves every field as it was,
        /// including an is_tournament flag set earlier. The blinds and ante given here replace
        /// those from setTableInfo.
        /// </summary>
        public void setTournamentInfo(long tournament_id, long tournament_buyin, int table_no, 
            int play_level, long sb, long bb, long ante)
        {
            if (tournament_id > 0)
            {
                this.is_tournament = true;
               
                this.tournament_id = tournament_id;
                this.tournament_buyin = tournament_buyin;
                this.tournament_table_no = table_no;
                this.tournament_play_level = play_level;

                this.big_blind = bb;
                this.small_blind = sb;
                this.ante = ante;
            }
        }
        //проверить, корректен ли хенд
        public virtual bool validateHand()
        {
            // An uninitialised hand returns false without running the validity check. This is how
            // startNewHand skips emitting an empty first hand.
            var hv = new HandValidator(hand);
            if (!hv.isHandInited())
                return false;
            return hv.isHandValid();
        }
        //начать новый хенд   
        public virtual void startNewHand(long hand_id, int dealer_seat)
        {
            // The previous hand is flushed here: if it is still valid, it is converted and sent.
            // An unset OnHandFinished throws before resetHand runs, so the old hand is kept. An
            // invalid hand is dropped without notice.
            if (validateHand()) // валидация и получение хефок в случае когда ещё не закончил предыдущий
            {
                string res = getConvertedHandText();
                if (OnHandFinished == null)
                    throw new Exception("'hand_finished_callback' not inited");
                OnHandFinished(res, hand);
            }
            // Must run before the copies below, which fill the fresh Hand from the current table
            // settings.
            resetHand();
            hand.low_stake = this.small_blind;
            hand.high_stake = this.big_blind;
            hand.ante = this.ante;
            hand.table_name = this.table_name;
            hand.seat_count = this.seat_count;
            hand.game = game_type;
            hand.limit = limit_type;
            hand.dealer = dealer_seat;
            hand.id = hand_id;
            hand.timestamp = DateTime.Now;
            // For tournaments the table name becomes the table number as text, e.g. table_no 7
            // gives "7".
            if (is_tournament && tournament_id > 0)
            {
                hand.tournament_id = tournament_id;
                hand.tournament_play_level = tournament_play_level;
                hand.table_name = string.Format("{0}", tournament_table_no);
            }
            else
            {
                hand.tournament_id = 0;
                hand.tournament_play_level = 0;
            }
            // Fires once per started hand, before any seats are added.
            if (OnHandSeen != null)
                OnHandSeen();
        }
        public void addSeat(string nickname, int seatNumber, long stake)
        {
            addSeat(nickname, seatNumber, stake, null);
        }
        /// <summary>
        /// The dealer seat is known only after startNewHand, so calling this earlier misses the
        /// "button" role. A repeated seat number makes Dictionary.Add throw.
        /// </summary>
        public void addSeat(string nickname, int seatNumber, long stake, string player_id)
        {
            Hand.Seat seat = new Hand.Seat();
            seat.nickname = nickname;
            seat.seat_number = seatNumber;
            seat.stake = stake;
            if (seat.seat_number == hand.dealer)
                seat.player_role = "button";
            seat.player_id = player_id;
            hand.seats.Add(seatNumber, seat);
        }
        /// <summary>
        /// Marks the hand as first-person and fires OnHandStarted; a call for another seat fires it
        /// again. An unknown seat is only logged.
        /// </summary>
        public void addDealtCards(int seatNumber, List<string> cards)
        {
            if (hand.seats.ContainsKey(seatNumber))
            {
                hand.seats[seatNumber].user_cards = cards;
                hand.seats[seatNumber].is_first_person = true;
                hand.is_first_person = true;
                    
                if (OnHandStarted != null)
                    OnHandStarted(hand);
            }
            else
                logger.WriteError(string.Format("Cannot add dealt cards because seat #{0} does not exist in hand", seatNumber), true, false, "Diagnostics");
        }
        /// <summary>
        /// Variant bookkeeping that also rewrites actions. A DEAD_BLIND equal to small_blind
        /// becomes CALL, any other becomes BIG_BLIND. Posted blinds overwrite small_blind and
        /// big_blind, and a RAISE in a round whose max bet is 0 becomes BET.
        /// </summary>
        public virtual void addActionOld(Action action)
        {
            // gg не заполняет экшн банк
            bool skip_action = false; 
            if (action.action != Hand.ActionType.UNKNOWN_ACTION)
            {
                if (!hand.actions.ContainsKey(cur_round))
                    hand.actions.Add(cur_round, new List<Action>());
               
                if (hand.seats.ContainsKey(action.seat_number))
                {
                    hand.seats[action.seat_number].took_action_in_hand = true;
                    // An uncalled return is left out here, because its own case subtracts it.
                    if (action.amount > 0 && action.action != Hand.ActionType.UNCALLED_BET_RETURN)
                        hand.seats[action.seat_number].total_bet += action.amount;
                }
              
                if (action.action == Hand.ActionType.DEAD_BLIND)
                {
                    if (action.amount == small_blind)
                        action.action = Hand.ActionType.CALL;
                    else
                        action.action = Hand.ActionType.BIG_BLIND;
                }
                
                // Antes and blinds go to the START list instead of the current round and, with the
                // flag set, are not added again at the end.
                if (action.action == Hand.ActionType.ANTE)
                {
                    hand.actions[Hand.RoundType.START].Add(action);
                    skip_action = true;
                }
                else if (action.action == Hand.ActionType.BIG_BLIND
                        || action.action == Hand.ActionType.SMALL_BLIND
                        || action.action == Hand.ActionType.STRADDLE
                    )
                {
                    hand.actions[Hand.RoundType.START].Add(action);
                    skip_action = true;

                    addPlayerRoundBet(Hand.RoundType.PREFLOP, action.seat_number, action.amount);
                    addPlayerBlindSumm(action.seat_number, action.amount);
                }
                // A second BIG_BLIND in the same hand, when big_blind_seat is already set, also
                // counts as a call/bet/raise line.
                if (action.action == Hand.ActionType.BIG_BLIND)
                { 
                    //одна из строчек call, raise, bet(если хотябы один ставил bb)
                    if (big_blind_seat != 0)
                        one_of_actions_call_bet_raise_present = true; // все ставили BB
                    big_blind = action.amount;
                    big_blind_seat = action.seat_number;
                }
                if (action.action == Hand.ActionType.SMALL_BLIND)
                {
                    small_blind = action.amount;
                    small_blind_seat = action.seat_number;
                }
                if (action.action == Hand.ActionType.UNCALLED_BET_RETURN)
                {
                    hand.uncalled_bet = new KeyValuePair<int, long>(action.seat_number, action.amount);
                    if (hand.seats.ContainsKey(action.seat_number))
                        hand.seats[action.seat_number].total_bet -= action.amount;
                }
                else if (action.action == Hand.ActionType.FOLD)
                {
                    folded_players[action.seat_number] = cur_round;
                    if (hand.seats.ContainsKey(action.seat_number))
                    {
                        hand.seats[action.seat_number].last_round = cur_round;
                        hand.seats[action.seat_number].folded = true;
                    }
                }
                else if (action.action == Hand.ActionType.RAISE)
                {
                    // A round with no bet yet, or a seat with no bet in it, has no entry and counts 0.
                    if (max_rounds_bet.GetValueOrDefault(cur_round) == 0)
                        action.action = Hand.ActionType.BET;
                    else
                    { // посчитать сколько в стаках было, какой рейз был сделан сверх максимального
                        // Example: the round max is 200, this seat already put in 50 and raises by
                        // 400. The first amount is 50+400=450 and the second is 400-200=200.
                        action.stars_raise_first_amount = players_rounds_bets[cur_round].GetValueOrDefault(action.seat_number) + action.amount;
                        action.stars_raise_second_amount = action.amount - max_rounds_bet[cur_round];
                    }
                }
                if (action.action == Hand.ActionType.BET ||
                    action.action == Hand.ActionType.RAISE ||
                    action.action == Hand.ActionType.CALL
                    )
                {
                    addPlayerRoundBet(cur_round, action.seat_number, action.amount);
                    //одна из строчек call, raise, bet(если хотябы один ставил bb)
                    one_of_actions_call_bet_raise_present = true;
                }
                if (!skip_action)
                    hand.actions[cur_round].Add(action);
            }
        }

        /// <summary>
        /// Main entry for actions. Amounts add to the seat's total_bet, except an uncalled return,
        /// which subtracts. Blinds, straddles and antes go to the START list. Bets, raises, calls
        /// and blinds feed the per-round totals that getTotalPot sums.
        /// </summary>
        public virtual void addAction(Action action) {
            if (action.action != Hand.ActionType.UNKNOWN_ACTION) {
                if (hand.seats.ContainsKey(action.seat_number)) {
                    hand.seats[action.seat_number].took_action_in_hand = true;
                    // Uncalled returns are kept out of this sum because their own case subtracts
                    // them.
                    if (action.amount > 0 && action.action != Hand.ActionType.UNCALLED_BET_RETURN)
                        hand.seats[action.seat_number].total_bet += action.amount;
                }
                bool skip_action = false;
                switch (action.action) {
                    case Hand.ActionType.BIG_BLIND:
                    case Hand.ActionType.SMALL_BLIND:
                    case Hand.ActionType.STRADDLE:
                        if (!hand.actions.ContainsKey(Hand.RoundType.START))
                            hand.actions[Hand.RoundType.START] = new List<Action>();
                        hand.actions[Hand.RoundType.START].Add(action);
                        skip_action = true;
                        addPlayerRoundBet(Hand.RoundType.PREFLOP, action.seat_number, action.amount);
                        addPlayerBlindSumm(action.seat_number, action.amount);
                        addPlayerBlind(action.seat_number, (action.action == Hand.ActionType.SMALL_BLIND), (action.action == Hand.ActionType.BIG_BLIND), (action.action == Hand.ActionType.STRADDLE));
                        break;
                    case Hand.ActionType.BOTH_BLIND:
                        if (!hand.actions.ContainsKey(Hand.RoundType.START))
                            hand.actions[Hand.RoundType.START] = new List<Action>();
                        hand.actions[Hand.RoundType.START].Add(action);
                        skip_action = true;

                        // Only the part above the small blind counts as a live bet. Example:
                        // low_stake 50 and a posted 150 gives 100 added to PREFLOP and the blind
                        // sum, while dead_blind keeps the full 150.
                        long new_sum = action.amount - hand.low_stake;
                        hand.seats[action.seat_number].dead_blind = action.amount;
                        if (new_sum > 0) {
                            addPlayerRoundBet(Hand.RoundType.PREFLOP, action.seat_number, new_sum);
                            addPlayerBlindSumm(action.seat_number, new_sum);
                        }
                        // Always marks a small blind, or an out-of-queue one if a small blind is
                        // already seated. A big blind is marked only when something above the
                        // small blind was posted.
                        addPlayerBlind(action.seat_number, true, new_sum > 0, false);
                        break;
                    case Hand.ActionType.ANTE:
                        if (!hand.actions.ContainsKey(Hand.RoundType.START))
                            hand.actions[Hand.RoundType.START] = new List<Action>();
                        hand.actions[Hand.RoundType.START].Add(action);
                        // Antes set is_ante but are not added to any round total, so getTotalPot
                        // leaves them out.
                        hand.is_ante = true;
                        skip_action = true;
                        break;
                    // A fold only marks the seat; it records the round it left in and changes no
                    // bet totals.
                    case Hand.ActionType.FOLD:
                        if (hand.seats.ContainsKey(action.seat_number))
                        {
                            hand.seats[action.seat_number].last_round = cur_round;
                            hand.seats[action.seat_number].folded = true;
                        }
                        break;
                    case Hand.ActionType.BET:
                    case Hand.ActionType.RAISE:
                    case Hand.ActionType.CALL:
                        addPlayerRoundBet(cur_round, action.seat_number, action.amount);
                        break;
                    // Only the latest uncalled return is kept, and it is neither added to the
                    // action list nor reported through OnHandAction. players_rounds_bets is left
                    // unchanged.
                    case Hand.ActionType.UNCALLED_BET_RETURN:
                        hand.uncalled_bet = new KeyValuePair<int, long>(action.seat_number, action.amount);
                        if (hand.seats.ContainsKey(action.seat_number))
                            hand.seats[action.seat_number].total_bet -= action.amount;
                        skip_action = true;
                        break;
                }
                // CHECK and other unlisted types reach here with no bookkeeping, but are still
                // filed under cur_round and reported.
                if (!skip_action)
                {
                    hand.actions[cur_round].Add(action);
                    if (OnHandAction != null)
                        OnHandAction(hand.id, action.amount, action.seat_number, action.action);
                }
            }
        }

        /// <summary>
        /// Sums every seat's cumulative bets over all rounds, blinds included. Example: blinds 50
        /// and 100, then a flop bet of 200 and a call of 200, give 550.
        /// </summary>
        public virtual long getTotalPot()
        {
            long total_pot = 0;
            foreach (Dictionary<int, long> action_sum in players_rounds_bets.Values)
                foreach (long action in action_sum.Values)
                    total_pot += action;
            return total_pot;
        }

        /// <summary>
        /// Folded seats and mucked hands stay hidden. Null cards still mark the seat as shown but
        /// keep its dealt cards. The nickname lookup uses the first matching seat.
        /// </summary>
        public virtual void addShowdown(string nickname, List<string> cards, bool isMuck = false)
        {
            Hand.Seat seat = getSeatByNickname(nickname);
            if (seat != null)
            {
                if (!seat.folded && !isMuck)
                {
                    seat.shown = true;
                    if (cards != null)
                        seat.user_cards = cards;
                }
                    
            }
            else
                logger.WriteError(string.Format("Hand {0} - Cound not find seat for nickname {1} in addShowdown", hand.id, nickname), true, false, "Diagnostics");
        }
        /// <summary>
        /// Pads the pot list with zeros so that any index can be set. Example: potNumber 2 on an
        /// empty list adds three zeros and then sets index 2.
        /// </summary>
        public virtual void addPot(int potNumber, long potAmount)
        {
            while (potNumber + 1 > hand.pots.Count)
                hand.pots.Add(0);
            hand.pots[potNumber] = potAmount;
        }
        /// <summary>
        /// Hand keeps -1 until this is called.
        /// </summary>
        public virtual void addRake(long rakeAmount)
        {
            hand.rake = rakeAmount;
        }
        /// <summary>
        /// Amounts are keyed by run and then by pot, so a repeated call for the same pair
        /// overwrites the amount.
        /// </summary>
        public virtual void addWinner(string nickname, long amount, int potIndex = 0, int runIndex = 0)
        {
            Hand.Seat seat = getSeatByNickname(nickname);
            if (seat != null)
            {
                seat.won = true;
                if (!seat.win_amount.ContainsKey(runIndex))
                    seat.win_amount[runIndex] = new Dictionary<int, long>();
                seat.win_amount[runIndex][potIndex] = amount;
            }
            else
                logger.WriteError(string.Format("Hand {0} - cannot find seat for nickname {1} in addWinner", hand.id, nickname), true, false, "Diagnostics");
        }
        /// <summary>
        /// Call this before adding the round's cards or actions; EmitHandDeal and addAction both
        /// read cur_round.
        /// </summary>
        public void addRound(Hand.RoundType type)
        {
            cur_round = type;
            if (!hand.actions.ContainsKey(cur_round))
                hand.actions.Add(cur_round, new List<Action>());
        }
        /// <summary>
        /// A board index above 0 marks run-it-twice. Missing boards are padded, e.g. index 1 with
        /// one board adds one empty list. Cards are appended, so flop, turn and river build up on
        /// the same list.
        /// </summary>
        public void addRoundCards(int boardIndex, List<string> cards)
        {
            if (boardIndex > 0)
                hand.is_run_it_twice = true;
            for (int i = (boardIndex + 1) - hand.boards_cards.Count; i > 0; --i) {
                hand.boards_cards.Add(new List<string>());
            }
            foreach (var card in cards)
                hand.boards_cards[boardIndex].Add(card);
            EmitHandDeal();
        }
        //---------------------------------------------------------------------------
        #endregion
        
        //---------------------------------------------------------------------------
        #region Родительские методы
        //---------------------------------------------------------------------------
        protected virtual void resetHand()
        {
            // Table and tournament settings and cur_round are left untouched, so cur_round keeps
            // the last hand's round until addRound is called.
            hand = new Hand();
            players_blinds_summ = new Dictionary<int, long>();
            folded_players = new Dictionary<int, Hand.RoundType>();
            max_rounds_bet = new Dictionary<Hand.RoundType, long>();
            players_rounds_bets = new Dictionary<Hand.RoundType, Dictionary<int, long>>();

            one_of_actions_call_bet_raise_present = false;
            small_blind_seat = 0;
            big_blind_seat = 0;
        }
        /// <summary>
        /// Amounts accumulate per seat. Example: a seat puts in 100 and then 300 in one round,
        /// giving 400, which becomes the round max if it is higher.
        /// </summary>
        private void addPlayerRoundBet(Hand.RoundType round, int seat_number, long sum)
        {
            if (!max_rounds_bet.ContainsKey(round))
                max_rounds_bet[round] = 0;
            if (!players_rounds_bets.ContainsKey(round))
                players_rounds_bets.Add(round, new Dictionary<int, long>());
            if (!players_rounds_bets[round].ContainsKey(seat_number))
                players_rounds_bets[round][seat_number] = 0;
            players_rounds_bets[round][seat_number] += sum;
            if (players_rounds_bets[round][seat_number] > max_rounds_bet[round])
                max_rounds_bet[round] = players_rounds_bets[round][seat_number];
        }
        private void addPlayerBlindSumm(int seat_number, long sum)
        {
            if (!players_blinds_summ.ContainsKey(seat_number))
                players_blinds_summ[seat_number] = 0;
            players_blinds_summ[seat_number] += sum;
        }
        /// <summary>
        /// The first seat to post a small or big blind gets the normal flag, and any later poster
        /// of the same blind is flagged out of queue, so blind actions must arrive in table order.
        /// </summary>
        private void addPlayerBlind(int seatNo, bool is_sb = false, bool is_bb = false, bool is_straddle = false)
        {
            bool has_sb = false;
            bool has_bb = false;
            foreach (var seat in hand.seats) {
                if (seat.Value.is_sb)
                    has_sb = true;
                if (seat.Value.is_bb)
                    has_bb = true;
            }
            if (is_sb) {
                if (has_sb)
                    hand.seats[seatNo].is_sb_out_of_queue = true;
                else
                    hand.seats[seatNo].is_sb = true;
            }
            if (is_bb) {
                if (has_bb)
                    hand.seats[seatNo].is_bb_out_of_queue = true;
                else
                    hand.seats[seatNo].is_bb = true;
            }
            
            if (is_straddle)
                hand.seats[seatNo].is_straddle = true;
        }
        // добавить ощущение hero за игроком, нужно чтобы анализировать hand 
        // по игроку
        public void dbg_EmulateFirstPerson() {
            Func<string> rndcard = () => {
                return string.Format("{0}{1}", CARDS[rnd.Next(0, CARDS.Length)], SUITS[rnd.Next(0, SUITS.Length)]);
            };
            // Looks for an existing first-person seat and for the seat of the remembered hero
            // nickname.
            int seat = -1;
            bool has_1st_person = false;
            foreach (var sitem in hand.seats) {
                if (sitem.Value.is_first_person)
                    has_1st_person = true;
                if (!string.IsNullOrEmpty(dbg_hero_nickname) && sitem.Value.nickname == dbg_hero_nickname) {
                    seat = sitem.Key;
                }
            }
            // Only if no seat has dealt cards yet: uses the remembered player's seat or the first
            // seat in the dictionary, and gives it two random cards.
            if (!has_1st_person) {
                if (seat < 0 || (seat >= 0 && !hand.seats.ContainsKey(seat)))
                    foreach (var sitem in hand.seats) {
                        seat = sitem.Key;
                        dbg_hero_nickname = sitem.Value.nickname;
                        break;
                    }
                hand.seats[seat].is_first_person = true;
                hand.seats[seat].user_cards = new List<string>();
                hand.seats[seat].user_cards.Add(rndcard());
                hand.seats[seat].user_cards.Add(rndcard());
            }
            hand.is_first_person = true;
        }
        /// <summary>
        /// Returns the first seat with that nickname, or null.
        /// </summary>
        public Hand.Seat getSeatByNickname(string nickname)
        {
            foreach (KeyValuePair<int, Hand.Seat> pair in hand.seats)
                if (pair.Value.nickname == nickname)
                    return pair.Value;
            return null;
        }
        //-------------------------------------------------------
        #endregion
        //-------------------------------------------------------
        #region Эмит событий
        public void EmitHandStarted() {            
            if (OnHandStarted != null)
                OnHandStarted(hand);
        }
        /// <summary>
        /// Preflop reports an empty board and pot 0. Later rounds report the first board's cards
        /// joined without spaces (e.g. "AhKd7c") and the current total pot. START reports nothing.
        /// </summary>
        public void EmitHandDeal() {
            if (OnHandDeal != null) {
                if (cur_round == Hand.RoundType.PREFLOP) {
                    OnHandDeal(hand.id, cur_round, "", 0);
                } else if (cur_round != Hand.RoundType.START && hand.boards_cards.Count > 0) {
                    string board_cards = "";
                    foreach (var card in hand.boards_cards[0])
                        board_cards += card;
                    OnHandDeal(hand.id, cur_round, board_cards, getTotalPot());
                }
            }
        }
        //--------------------------------------------------------
        #endregion
    }
}
