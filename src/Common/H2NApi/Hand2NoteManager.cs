/*
 * Sends live hand events for a hand to the Hand2Note statistics overlay, translating the program's
 * Hand model into Hand2Note.Api messages. A caller must first assign the static Settings; every
 * sender does nothing and returns false while Settings is null or its dynamic-HUD flag is off. A
 * hand's life is HandStarted with the full table and seat state, then HandDeal and HandAction per
 * street and action, then HandFinished with the finished hand text; all but the first are keyed
 * only by the hand id. Amounts arrive as whole numbers in hundredths and are divided by 100 before
 * sending. Every sender catches its own exceptions and reports success through its bool result.
 */
using System;
using System.Collections.Generic;
using Hand2Note.Api;
using Common.App.Settings;
using Common.HandConverter;
using System.Linq;

namespace Common.H2NApi
{
    public class Hand2NoteManager
    {
        private static Logger logger = Logger.GetLogger("H2NManager");

        /// <summary>
        /// Shared by all the static senders and readable only inside this class; it stays null
        /// until a caller assigns it, and while it is null every message is skipped.
        /// </summary>
        public static AppSettings Settings { private get; set; } = null;
        
        /// <summary>
        /// Thrown only by the street and action converters for values Hand2Note has no match for,
        /// so that HandDeal and HandAction can drop such events quietly instead of logging them as
        /// errors.
        /// </summary>
        class Hand2NoteCastException : Exception
        {
            public Hand2NoteCastException(string message) : base(message) { }
        }

        /// <summary>
        /// Chooses the native library folder from the process bitness: a 4-byte pointer selects the
        /// x86 copy and an 8-byte pointer the x64 copy, and the path is stored on
        /// Hand2Note.DLLPath.
        /// </summary>
        public static void InitDllName()
        {
            if (IntPtr.Size == 4)
            {
                Hand2Note.Api.Hand2Note.DLLPath = "x86\\h2napi.dll";
            }
            if (IntPtr.Size == 8)
            {
                Hand2Note.Api.Hand2Note.DLLPath = "x64\\h2napi.dll";
            }
        }
        
        /// <summary>
        /// Only "EUR" and "GBP" are matched exactly; any other name, including null or a lower-case
        /// code, falls back to USD.
        /// </summary>
        static private Hand2Note.Api.Currencies ConvertCurrency(string currency_name)
        {
            Currencies currency = Currencies.USD;
            if (currency_name == "EUR")
            {
                currency = Currencies.EUR;
            }
            if (currency_name == "GBP") 
            {
                currency = Currencies.GBP;
            }
            return currency;
        }

        /// <summary>
        /// Maps the four betting streets one to one; any other round throws Hand2NoteCastException,
        /// which HandDeal swallows.
        /// </summary>
        static private Hand2Note.Api.Streets ConvertStreet(Hand.RoundType round)
        {
            Streets street = Streets.PreFlop;
            switch (round)
            {
                case Hand.RoundType.PREFLOP:
                    {
                        street = Streets.PreFlop;
                        break;
                    }
                case Hand.RoundType.FLOP:
                    {
                        street = Streets.Flop;
                        break;
                    }
                case Hand.RoundType.TURN:
                    {
                        street = Streets.Turn;
                        break;
                    }
                case Hand.RoundType.RIVER:
                    {
                        street = Streets.River;
                        break;
                    }
                default:
                    {
                        throw new Hand2NoteCastException("Round not supported");
                    }
            }
            return street;
        }

        /// <summary>
        /// Only bet, raise, check, call and fold are mapped; any other action type throws
        /// Hand2NoteCastException, so HandAction sends nothing for it and returns false.
        /// </summary>
        private static Actions ConvertAction(Hand.ActionType action)
        {
            Actions a;
            switch (action)
            {
                case Hand.ActionType.BET:
                    {
                        a = Actions.Bet;
                        break;
                    }
                case Hand.ActionType.RAISE:
                    {
                        a = Actions.Raise;
                        break;
                    }
                case Hand.ActionType.CHECK:
                    {
                        a = Actions.Check;
                        break;
                    }
                case Hand.ActionType.CALL:
                    {
                        a = Actions.Call;
                        break;
                    }
                case Hand.ActionType.FOLD:
                    {
                        a = Actions.Fold;
                        break;
                    }
                default:
                    {
                        throw new Hand2NoteCastException("Action not supported");
                    }
            }
            return a;
        }

        /// <summary>
        /// Builds and sends the opening message that describes the whole table, and returns true
        /// only if it was sent without an exception; hudHwnd is the window the overlay attaches to.
        /// </summary>
        public static bool HandStarted(Hand hand, IntPtr hudHwnd)
        {
            bool b_res = false;

            if (Settings != null && Settings.h2n_use_dynamic_hud)
            {
                try
                {
                    // The saved room setting picks which room Hand2Note files the hand under, and
                    // the hand id becomes the game number that the later deal, action and history
                    // messages refer back to.
                    HandStartMessage handStart = new HandStartMessage(Settings.convert_settings.h2n_output_format, hand.id);
                    
                    // Stakes, ante and stacks are kept in hundredths, so for example a big blind
                    // of 250 is sent as 2.5.
                    handStart.Ante = hand.ante / 100d;
                    if (hand.limit == Hand.LimitType.FIXED)
                    {
                        handStart.IsLimit = true;
                    }
                    if (hand.game == Hand.GameType.OMAHA)
                    {
                        handStart.IsOmaha = true;
                    }
                    // Five-card Omaha is reported as four-card Omaha when the user converts PLO
                    // hands to four cards, and as five-card Omaha otherwise.
                    if (hand.game == Hand.GameType.OMAHA_5_CARDS)
                    {
                        if (Settings.convert_settings.convert_plo_to_4cards)
                        {
                            handStart.IsOmaha = true;
                        }
                        else
                        {
                            handStart.IsOmahaFive = true;
                        }
                    }
                    // Six-card Omaha always goes out flagged as four-card Omaha; when the
                    // conversion setting is off, a warning is logged and the message is still
                    // sent.
                    if (hand.game == Hand.GameType.OMAHA_6_CARDS)
                    {
                        if (!Settings.convert_settings.convert_plo_to_4cards)
                        {
                            logger.WriteWarning("Omaha-6cards is not converted to Omaha-4cards but dynamic hud is not supported in omaha-6cards by hand2note");
                        }
                        handStart.IsOmaha = true;
                    }
                    if (hand.limit == Hand.LimitType.POT)
                    {
                        handStart.IsPotLimit = true;
                    }
                    handStart.BigBlind = hand.high_stake / 100d;
                    handStart.SmallBlind = hand.low_stake / 100d;
                    handStart.Currency = ConvertCurrency(Settings.convert_settings.currency_name);
                   

                    // With h2n_change_format on, the table name gets the room's abbreviation as a
                    // prefix. If that enum member has no RoomAbbreviationAttribute, GetAttribute
                    // returns null, the .Value access throws, and the catch below logs it and
                    // returns false.
                    string table_name = "";
                    if (Settings.convert_settings.h2n_change_format) {
                        table_name = RoomAbbreviationAttribute.GetAttribute<H2nPokerRooms>(Settings.convert_settings.h2n_output_format).Value;
                    }
                    handStart.TableName = table_name + hand.table_name;
                    
                    handStart.TableSize = hand.seat_count;
                    // Any positive tournament id marks the hand as a tournament; zero or a
                    // negative id means a cash game.
                    handStart.IsTourney = hand.tournament_id > 0;

                    // The handle is narrowed to 32 bits because the message field takes an int.
                    handStart.TableWindowHwnd = hudHwnd.ToInt32();

                    handStart.Seats = new List<PlayerSeatInfo>();
                    bool has_cards = false;
                    bool has_hero = false;
                    string first_hero_cards = "";
                    // Walks every seat in hand.seats. The dealer is matched by dictionary key, not
                    // by seat_number, and hero status and the blind and straddle flags are copied
                    // straight from the seat.
                    foreach (KeyValuePair<int, Hand.Seat> seatKeyValue in hand.seats)
                    {
                        PlayerSeatInfo seat = new PlayerSeatInfo(seatKeyValue.Value.nickname, "", seatKeyValue.Value.seat_number, seatKeyValue.Value.stake / 100d, seatKeyValue.Value.is_first_person);
                        seat.IsDealer = (seatKeyValue.Key == hand.dealer);
                        seat.IsHero = seatKeyValue.Value.is_first_person;
                        if (seat.IsHero)
                        {
                            has_hero = true;
                        }
                        seat.IsPostedBigBlind = seatKeyValue.Value.is_bb;
                        seat.IsPostedSmallBlind = seatKeyValue.Value.is_sb;
                        seat.IsPostedStraddle = seatKeyValue.Value.is_straddle;
                        seat.IsPostedBigBlindOutOfQueue = seatKeyValue.Value.is_bb_out_of_queue;
                        seat.IsPostedSmallBlindOutOfQueue = seatKeyValue.Value.is_sb_out_of_queue;
                        // A seat's cards are joined with no separator, so "Ah" and "Kd" become
                        // "AhKd". The logged first_hero_cards keeps whichever card-holding seat
                        // came last in iteration order.
                        if (seatKeyValue.Value.user_cards.Count > 0)
                        {
                            has_cards = true;
                            string all_cards = "";
                            foreach (string card in seatKeyValue.Value.user_cards)
                            {
                                all_cards += card;
                            }
                            first_hero_cards = all_cards;
                            seat.PoketCards = all_cards;
                        }
                        handStart.Seats.Add(seat);
                    }
                    // A throw from Send or from any step above lands in the catch, which logs it
                    // and leaves the result false.
                    Hand2Note.Api.Hand2Note.Send(handStart);
                    logger.WriteVerbose($"Hand start message for hand {handStart.GameNumber}, has hero: {has_hero}, first person: {has_cards} {first_hero_cards}");
                    b_res = true;
                }
                catch (Exception e)
                {
                    logger.WriteError($"Error sending 'HandStarted' message: {e}");
                }
            }
            return b_res;
        }

        

        /// <summary>
        /// Closes a hand by sending its complete text. The hand id must match the one used in
        /// HandStarted so Hand2Note can tie the history to the live hand.
        /// </summary>
        public static bool HandFinished(Hand hand, string hand_text)
        {
            bool b_res = false;
            if (Settings != null && Settings.h2n_use_dynamic_hud)
            {
                try
                {
                    // The text is passed through unchanged, tagged as the Original format under
                    // the configured room.
                    HandHistoryFormats h2n_format = HandHistoryFormats.Original;
                    HandHistoryMessage handHistory = new HandHistoryMessage(Settings.convert_settings.h2n_output_format, hand.id, h2n_format, hand_text );
                    Hand2Note.Api.Hand2Note.Send(handHistory);
                    logger.WriteVerbose($"Hand finished message for hand {handHistory.GameNumber}");
                    b_res = true;
                }
                catch (Exception e)
                {
                    logger.WriteError($"Error sending 'HandHistory' message: {e}");
                }
            }
            return b_res;
        }

        /// <summary>
        /// Reports newly dealt board cards for a street. The pot uses the same hundredths rule, so
        /// 1500 becomes 15. The default of 0 is used when the caller has no pot figure.
        /// </summary>
        public static bool HandDeal(long hand_id, Hand.RoundType round, string board, long pot = 0)
        {
            bool b_res = false;
            if (Settings != null && Settings.h2n_use_dynamic_hud)
            {
                try
                {
                    // An unsupported round throws from ConvertStreet before anything is sent; the
                    // cast exception is caught first and ignored, so only other failures are
                    // logged.
                    HandDealMessage handDeal = new HandDealMessage(hand_id, ConvertStreet(round), board, pot / 100d);
                    Hand2Note.Api.Hand2Note.Send(handDeal);
                    logger.WriteVerbose($"Hand deal message for hand {hand_id}, board: {board}, round: {handDeal.Street}, pot: {handDeal.Pot}");
                    b_res = true;
                }
                catch (Hand2NoteCastException) { }
                catch (Exception e)
                {
                    logger.WriteError($"Error sending 'HandDeal' message: {e}");
                }
            }
            return b_res;
        }

        /// <summary>
        /// Reports one player action by seat number. The amount is in hundredths, for example 400
        /// sent as 4, and a check or fold can carry 0.
        /// </summary>
        public static bool HandAction(long hand_id, long hand_amount, int seat_no, Hand.ActionType action_type)
        {
            bool b_res = false;
            if (Settings != null && Settings.h2n_use_dynamic_hud)
            {
                try
                {
                    // An unsupported action type throws here, before Send; that exception is
                    // swallowed without logging and false is returned.
                    HandActionMessage handAction = new HandActionMessage(hand_id, seat_no, ConvertAction(action_type), hand_amount / 100d);
                    Hand2Note.Api.Hand2Note.Send(handAction);
                    logger.WriteVerbose($"Hand action message for hand {handAction.GameNumber}, seat {seat_no}, {handAction.ActionType} {handAction.Amount}");
                    b_res = true;
                }
                catch (Hand2NoteCastException) { }
                catch (Exception e)
                {
                    logger.WriteError($"Error sending 'HandAction' message: {e}");
                }
            }
            return b_res;
        }
    }

    /// <summary>
    /// Marks an enum member with a short room abbreviation, which HandStarted prefixes to table
    /// names when the room-format setting is on.
    /// </summary>
    public class RoomAbbreviationAttribute : Attribute 
    {
        public string Value { get; private set; }
        public RoomAbbreviationAttribute(string value)
        {
            Value = value;
        }
        /// <summary>
        /// Finds the enum field named by enumKey.ToString() and returns its first
        /// RoomAbbreviationAttribute. It returns null when the member has none, and also when the
        /// lookup throws, for example when the name matches no declared field.
        /// </summary>
        public static RoomAbbreviationAttribute GetAttribute<TEnum>(TEnum enumKey)
        {
            RoomAbbreviationAttribute attr = null;
            try
            {
                attr = typeof(TEnum).GetField(enumKey.ToString()).GetCustomAttributes(false)
                    .OfType<RoomAbbreviationAttribute>().FirstOrDefault();
            } catch 
            {
                attr = null;
            }
            return attr;
        }
    }
}
