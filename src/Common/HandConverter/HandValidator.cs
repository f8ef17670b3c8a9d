/*
 * Validates one converted hand at construction time. The constructor runs every check and then
 * writes the findings to the diagnostics log. Each check reads the hand and appends errors or
 * warnings to one shared list, in a fixed order. validateHand then adds the table name and hand id
 * to each message. Callers read isHandValid afterwards, and only entries of type Error make it
 * false. Calling validateHand again would append a second set of entries and add a second prefix
 * to the earlier messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.HandConverter
{
    /// <summary>
    /// The hand is fixed when the object is built, and the error list only grows, so each instance
    /// describes exactly one validation run.
    /// </summary>
    public class HandValidator
    {
        /// <summary>
        /// Shared by every instance; logErrors sends all messages to the "Diagnostics" target.
        /// </summary>
        private static Logger logger = Logger.GetLogger("HandValidator");

        /// <summary>
        /// Assigned once by the constructor; the checks only read from it and never change it.
        /// </summary>
        private Hand hand;
        
        //ошибки глобально
        private List<HandDataValidatorError> errors = new List<HandDataValidatorError>();

        /// <summary>
        /// Validation and logging both happen here, so constructing the object is enough;
        /// afterwards it only answers isHandValid.
        /// </summary>
        public HandValidator(Hand hand)
        {
            this.hand = hand;
            // Must run before logErrors so that the logged messages already carry the table and
            // hand prefix.
            validateHand();
            logErrors();
        }

        /// <summary>
        /// Запускает все проверки
        /// </summary>
        public void validateHand()
        {   
            //Если рука не инициализирована - не нужно проверять
            //Нужно в случае когда вызвали обработку ошибки, но руку не передали
            if (isHandInited())
            {
                // The checks append in this order, and the log lines follow the same order; none
                // of them stops the others.
                checkGeneralHand();
                checkContainsExtendedChar();
                checkUsersAndTotalPot();
                checkUncalledBet();
                checkRound();

                // The prefix is applied once, after all checks, to warnings and errors alike.
                foreach (var error in errors)
                {
                    error.error_mes = string.Format("Table name: {0}, Hand id: {1}, Message: {2}",
                                                    hand.table_name, hand.id, error.error_mes);                
                }            
            }
        }

        /// <summary>
        /// Записывает накопившиеся ошибки в лог
        /// </summary>
        public void logErrors()
        {
            // An entry whose type is neither Error nor Warning is not written to the log.
            foreach (HandDataValidatorError error in errors)
            {
                string errMes = error.error_mes;

                if (error.error_type == HandDataValidatorError.ErrorType.Error)
                {
                    logger.WriteError(errMes, false, false, "Diagnostics");
                }

                if (error.error_type == HandDataValidatorError.ErrorType.Warning)
                {
                    logger.WriteWarning(errMes, false, false, "Diagnostics");
                }
            }
        }

        /// <summary>
        /// Валидна ли рука? Если есть ошибки, то нет.
        /// </summary>
        /// <returns></returns>
        public bool isHandValid()
        {
            // Warnings (extended characters, hole card counts, first action of a round) never make
            // a hand invalid. A hand with id 0 collects no entries, so it reports valid.
            foreach (var error in errors)
            {
                if (error.error_type == HandDataValidatorError.ErrorType.Error)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Инициализирована ли рука? Нужно в случае когда вызвали обработку ошибки, но руку не передали
        /// </summary>
        /// <returns></returns>
        public bool isHandInited()
        {
            // Only an id of exactly 0 counts as not initialised. A negative id passes this test
            // and is then reported by checkGeneralHand as "handId < 1".
            if (hand.id == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Общие проверки руки
        /// </summary>
        private void checkGeneralHand()
        {            
            // Because id 0 is already filtered out, in practice this catches only negative ids.
            if (hand.id < 1)
            {
                errors.Add(new HandDataValidatorError()
                {
                    error_type = HandDataValidatorError.ErrorType.Error,
                    error_mes = "handId < 1"
                });
            }

            if (hand.low_stake < 1)
            {
                errors.Add(new HandDataValidatorError()
                {
                    error_type = HandDataValidatorError.ErrorType.Error,
                    error_mes = "LowStake < 1 (no smallBlind)"
                });
            }

            if (hand.high_stake < 1)
            {
                errors.Add(new HandDataValidatorError()
                {
                    error_type = HandDataValidatorError.ErrorType.Error,
                    error_mes = "HighStake < 1 (no bigBlind)"
                });
            }

            // Allowed seat counts run from 1 to 20 inclusive; for example, 0 and 21 are both
            // reported.
            if (hand.seat_count < 1 || hand.seat_count > 20)
            {
                errors.Add(new HandDataValidatorError()
                {
                    error_type = HandDataValidatorError.ErrorType.Error,
                    error_mes = string.Format("SeatCount {0} is out of limits", hand.seat_count)
                });
            }

            if (hand.dealer < 1)
            {
                errors.Add(new HandDataValidatorError()
                {
                    error_type = HandDataValidatorError.ErrorType.Error,
                    error_mes = "no dealer"
                });
            }

            // A rake of zero is accepted; only negative rake is an error.
            if (hand.rake < 0)
            {
                errors.Add(new HandDataValidatorError()
                {
                    error_type = HandDataValidatorError.ErrorType.Error,
                    error_mes = "Rake < 0"
                });
            }

            // Only an exactly empty name is reported; a name made only of spaces passes.
            if (hand.table_name == "")
            {
                errors.Add(new HandDataValidatorError()
                {
                    error_type = HandDataValidatorError.ErrorType.Error,
                    error_mes = "TableName is empty"
                });
            }
        }

        /// <summary>
        /// Gives a warning, never an error, when the table name holds characters above code 255.
        /// All such characters go into one message, each followed by a space; for example, "Стол 1"
        /// gives "(С т о л )".
        /// </summary>
        private void checkContainsExtendedChar()
        {
            List<Char> extendedChars = new List<char>();

            foreach (Char tableNameChar in hand.table_name.ToCharArray())
            {
                // Convert.ToInt32 on a char returns its UTF-16 code unit, so a character outside
                // the basic plane counts as two units, both above 255.
                if (Convert.ToInt32(tableNameChar) > 255)
                {
                    extendedChars.Add(tableNameChar);
                }
            }

            if (extendedChars.Count > 0)
            {
                //Собираем в одну строку все превышающие символы
                string char_str = "";
                foreach (Char extChar in extendedChars)
                {
                    char_str += extChar.ToString();
                    char_str += " ";
                }

                errors.Add(new HandDataValidatorError()
                {
                    error_type = HandDataValidatorError.ErrorType.Warning,
                    error_mes = "TableName contains extended character (" + char_str + ")"
                });
            }
        }

        /// <summary>
        /// Проверить игроков и TotalPot
        /// </summary>
        private void checkUsersAndTotalPot()
        {
            // All three totals are long, and rake is added to two of them below.
            long totalWinAmount = 0; //Общий выигрыш
            long totalBet = 0; //Общая ставка
            long totalPot = 0; //Сумма всех банков

            bool isThereTheWinner = false; //Есть ли победитель в раздаче?

            // Every seat is checked on its own, so one seat can add several errors; the totals are
            // summed in the same pass.
            foreach (Hand.Seat seat in hand.seats.Values)
            {
                string nickName = seat.nickname;

                if (string.IsNullOrEmpty(nickName))
                {
                    errors.Add(new HandDataValidatorError()
                    {
                        error_type = HandDataValidatorError.ErrorType.Error,
                        error_mes = string.Format("Player with seatNumber {0} has empty nickname",
                                                  seat.seat_number)
                    });
                }

                // Compared before the sign check on stake, so a negative stake with a zero bet
                // produces both this error and the next one.
                if (seat.total_bet > seat.stake)
                {
                    errors.Add(new HandDataValidatorError()
                    {
                        error_type = HandDataValidatorError.ErrorType.Error,
                        error_mes = string.Format("{0} has a TotalBet ({1}) > Stake ({2})",
                                                  nickName, seat.total_bet, seat.stake)
                    });
                }

                if (seat.stake < 0)
                {
                    errors.Add(new HandDataValidatorError()
                    {
                        error_type = HandDataValidatorError.ErrorType.Error,
                        error_mes = string.Format("{0} has a Stake ({1}) < 0", nickName, seat.stake)
                    });
                }

                if (seat.seat_number <= 0)
                {
                    errors.Add(new HandDataValidatorError()
                    {
                        error_type = HandDataValidatorError.ErrorType.Error,
                        error_mes = nickName + " has a seatNumber < 1"
                    });
                }

                // The card-count checks run only when some cards are known; a seat with no shown
                // cards is skipped. Game types other than the three below are never checked.
                if (seat.user_cards.Count > 0)
                {
                    if (hand.game == Hand.GameType.HOLDEM && seat.user_cards.Count != 2)
                    {
                        errors.Add(new HandDataValidatorError()
                        {
                            error_type = HandDataValidatorError.ErrorType.Warning,
                            error_mes = string.Format("Number of cards {0} does not match the type of game (Holdem, cards - {1})",
                                                      nickName, seat.user_cards.Count)
                        });
                    }

                    if(hand.game == Hand.GameType.OMAHA && seat.user_cards.Count != 4)
                    {
                        errors.Add(new HandDataValidatorError()
                        {
                            error_type = HandDataValidatorError.ErrorType.Warning,
                            error_mes = string.Format("Number of cards {0} does not match the type of game (Omaha, cards -  {1})",
                                                      nickName, seat.user_cards.Count)
                        });
                    }

                    if (hand.game == Hand.GameType.OMAHA_5_CARDS && seat.user_cards.Count != 5)
                    {
                        errors.Add(new HandDataValidatorError()
                        {
                            error_type = HandDataValidatorError.ErrorType.Warning,
                            error_mes = string.Format("Number of cards {0} does not match the type of game (Omaha_5_cards, cards - {1})",
                                                      nickName, seat.user_cards.Count)
                        });
                    }
                }

                if (seat.win_amount.Count > 0)
                {
                    // Every inner value of the nested dictionary is summed, whatever its keys are.
                    foreach (KeyValuePair<int, Dictionary<int, long>> win_level in seat.win_amount)
                    {
                        foreach (KeyValuePair<int, long> win_pot in win_level.Value)
                        {
                            totalWinAmount += win_pot.Value;
                        }
                    }

                    // Any non-empty win_amount marks a winner, even if its amounts add up to zero.
                    isThereTheWinner = true;
                }

                // Only positive bets count; zero or negative totals add nothing to totalBet.
                if (seat.total_bet > 0)
                {
                    totalBet += seat.total_bet; //В проигрышных руках ставки могут быть равны нулю, т.к. нет данных о ставках в покере на сайте 
                }
            }

            foreach (long pot in hand.pots) // При несоответствии общих размеров банков нет возможности корректно распределить оставшуюся сумму
            {
                totalPot += pot;
            }

            // Rake goes into both pot and win totals, so the rule is bets = pots + rake = wins +
            // rake. Example: bets 100 + 100 = 200, pots 190, rake 10, wins 190 give 200/200/200
            // and pass.
            totalPot += hand.rake;
            totalWinAmount += hand.rake;

            // Any one of the three differing adds a single error that shows all three sums.
            if (totalBet != totalWinAmount || totalBet != totalPot || totalWinAmount != totalPot)
            {
                errors.Add(new HandDataValidatorError()
                {
                    error_type = HandDataValidatorError.ErrorType.Error,
                    error_mes = string.Format("mismatch: TotalPots + Rake {0}, TotalBets {1}, TotalWinAmout + Rake {2}, Rake {3}",
                                              totalPot, totalBet, totalWinAmount, hand.rake)
                });
            }

            if (isThereTheWinner == false)
            {
                errors.Add(new HandDataValidatorError()
                {
                    error_type = HandDataValidatorError.ErrorType.Error,
                    error_mes = "There are no winners in the hand"
                });
            }
        }

        /// <summary>
        /// Проверка состояния раунда.
        /// </summary>
        private void checkRound()
        {
            // Each round's action list is checked on its own, and the first-bet flag is reset per
            // round.
            foreach (var roundCol in hand.actions)
            {
                bool firstBetCheck = false;

                foreach (Action action in roundCol.Value)
                {
                    //Первое действие с суммой отличной от нуля (кроме таких действий, как: CHECK)
                    if (!firstBetCheck && 
                         roundCol.Key != Hand.RoundType.START &&
                         roundCol.Key != Hand.RoundType.PREFLOP && 
                         action.amount > 0)
                    {
                        //Первым ставящим игроком не должен быть BIG_BLIND или SMALL_BLIND
                        if (action.action != Hand.ActionType.BET)
                        {
                            errors.Add(new HandDataValidatorError()
                            {
                                error_type = HandDataValidatorError.ErrorType.Warning,
                                error_mes = "In the round " + roundCol.Key + " first action with the amount not ActionType \"Bet\" (player_name: " + action.nickname + ")"
                            });
                        }

                        // Set whether or not a warning was added, so each round produces at most
                        // one such warning.
                        firstBetCheck = true;
                    }

                    // Each blind action outside START adds its own error, so two misplaced blinds
                    // give two errors.
                    if ((action.action == Hand.ActionType.SMALL_BLIND) ||
                       (action.action == Hand.ActionType.BIG_BLIND))
                    {
                        if (roundCol.Key != Hand.RoundType.START)
                        {
                            errors.Add(new HandDataValidatorError()
                            {
                                error_type = HandDataValidatorError.ErrorType.Error,
                                error_mes = "In the round " + roundCol.Key + " detected BLIND (blinds must be in RoundType::START)"
                            });
                        }
                    }
                }

                //Совпадает ли количество карт
                if (roundCol.Value.Count > 0)
                {
                    // Runs only for rounds that have actions, and reads only the first board,
                    // boards_cards[0]. The required counts add up over the streets (3, 4, 5), and
                    // extra cards are never reported. Example: TURN actions with 3 board cards
                    // give "Round TURN on board 3 cards".
                    bool isBoardsCountCardNotSuccess = false;

                    if (roundCol.Key == Hand.RoundType.FLOP && hand.boards_cards[0].Count < 3)
                    {
                        isBoardsCountCardNotSuccess = true;
                    }

                    if (roundCol.Key == Hand.RoundType.TURN && hand.boards_cards[0].Count < 4)
                    {
                        isBoardsCountCardNotSuccess = true;
                    }

                    if (roundCol.Key == Hand.RoundType.RIVER && hand.boards_cards[0].Count < 5)
                    {
                        isBoardsCountCardNotSuccess = true;
                    }

                    if (isBoardsCountCardNotSuccess)
                    {
                        errors.Add(new HandDataValidatorError()
                        {
                            error_type = HandDataValidatorError.ErrorType.Error,
                            error_mes = string.Format("Board is incorrectly filled. Round {0} on board {1} cards.",
                                                      roundCol.Key, hand.boards_cards[0].Count)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Проверка возвращенной ставки
        /// </summary>
        private void checkUncalledBet()
        {
            // Finds the seat with the strictly highest bet, not counting dead blind, and counts
            // how many seats share that amount.
            int maxTotalBetWinnerSeatNumber = -1;
            long maxTotalBetWinner = 0;
            int totalBetCount = 0; //сколько раз одна и та же maxTotalBet найдено

            foreach (Hand.Seat seat in hand.seats.Values)
            {
                // The dead blind is taken out before comparing, so only the rest of the seat's bet
                // decides the top bettor and the expected uncalled amount.
                long totalBetWithoutDeadBlind = seat.total_bet - seat.dead_blind;

                // The maximum starts at 0, so a seat with a zero or negative bet never becomes the
                // top bettor. A new maximum resets the tie count to 1; for example, bets 100, 300,
                // 300 end with a count of 2.
                if (totalBetWithoutDeadBlind > maxTotalBetWinner)
                {
                    maxTotalBetWinner = totalBetWithoutDeadBlind;
                    maxTotalBetWinnerSeatNumber = seat.seat_number;

                    totalBetCount = 1;
                }
                else if (totalBetWithoutDeadBlind == maxTotalBetWinner)
                {
                    totalBetCount ++;
                }
            }

            // This one object is reused for the zero-amount error; the mismatch error below gets a
            // new object.
            HandDataValidatorError err = new HandDataValidatorError();
            err.error_type = HandDataValidatorError.ErrorType.Error;

            // The hand names a seat for the uncalled bet but gives it an amount of 0; the nickname
            // is looked up in hand.seats by that seat number.
            if (hand.uncalled_bet.Key > 0 && hand.uncalled_bet.Value == 0)
            {
                err.error_mes = hand.seats[hand.uncalled_bet.Key].nickname + " has UncalledBet is 0";
                errors.Add(err);
            }

            // An uncalled bet is expected only when one seat alone bets the most. When the top
            // amount is shared, no amount is computed and nothing further is checked.
            if (totalBetCount == 1)
            {
                long totalBetWithoutMaxTotalBetWinner = 0;

                foreach (Hand.Seat seat in hand.seats.Values)
                {
                    if (maxTotalBetWinnerSeatNumber != seat.seat_number)
                    {
                        long totalBetWithoutDeadBlind = seat.total_bet - seat.dead_blind;

                        // Takes the highest bet among all other seats, again not counting dead
                        // blinds; it stays at 0 if no other seat bet more.
                        if (totalBetWithoutMaxTotalBetWinner < totalBetWithoutDeadBlind)
                        {
                            totalBetWithoutMaxTotalBetWinner = totalBetWithoutDeadBlind;
                        }
                    }
                }

                // Example: bets of 500, 200 and 100 give 500 − 200 = 300, so the hand must record
                // 300 as uncalled for the 500 seat.
                long realValueUncalledBet = maxTotalBetWinner - totalBetWithoutMaxTotalBetWinner;

                // A mismatch of either seat or amount adds one error. It can appear alongside the
                // zero-amount error above.
                if (hand.uncalled_bet.Key != maxTotalBetWinnerSeatNumber || hand.uncalled_bet.Value != realValueUncalledBet)
                {
                    string maxTotalBetWinnerNickname = "";
                    // The recorded seat's name is looked up only when a seat is recorded;
                    // otherwise it appears empty in the message.
                    if (hand.uncalled_bet.Key > 0)
                    {
                        maxTotalBetWinnerNickname = hand.seats[hand.uncalled_bet.Key].nickname;
                    }

                    err = new HandDataValidatorError();
                    err.error_type = HandDataValidatorError.ErrorType.Error;
                    err.error_mes = string.Format("UncalledBet wrong seat or amount: written Hand.UncalledBet (seat:{0}, amount: {1}), and real Count.UncalledBet (seat:{2}, amount: {3})",
                                                  maxTotalBetWinnerNickname, hand.uncalled_bet.Value, hand.seats[maxTotalBetWinnerSeatNumber].nickname, realValueUncalledBet);
                    errors.Add(err);
                }
            }
        }
        
    }
}
