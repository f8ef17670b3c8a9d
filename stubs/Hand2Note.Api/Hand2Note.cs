/*
 * STAND-IN for Hand2Note.Api, the client library of the Hand2Note HUD program. That library is
 * served by no package registry and the HUD program is not part of this source, so this file holds
 * only the members Common.H2NApi.Hand2NoteManager uses. The messages keep the values it sets and
 * reads back; Send has no HUD program to hand them to and drops them. The build compiles this file
 * into the app, because the message constructors take the app's own H2nPokerRooms.
 */
using System.Collections.Generic;
using Common.H2NApi;

namespace Hand2Note.Api
{
    public enum Currencies
    {
        USD,
        EUR,
        GBP
    }

    public enum Streets
    {
        PreFlop,
        Flop,
        Turn,
        River
    }

    public enum Actions
    {
        Bet,
        Raise,
        Check,
        Call,
        Fold
    }

    public enum HandHistoryFormats
    {
        Original
    }

    public static class Hand2Note
    {
        /// <summary>
        /// Path of the native library the real client loads; the stand-in loads nothing.
        /// </summary>
        public static string DLLPath { get; set; }

        public static void Send(Message message)
        {
            // No HUD program is reachable from the stand-in, so the message goes nowhere.
        }
    }

    public abstract class Message
    {
        public long GameNumber { get; set; }
    }

    public class PlayerSeatInfo
    {
        public PlayerSeatInfo(string name, string playerId, int seatNumber, double stack, bool isHero)
        {
            IsHero = isHero;
        }

        public bool IsDealer { get; set; }
        public bool IsHero { get; set; }
        public bool IsPostedBigBlind { get; set; }
        public bool IsPostedSmallBlind { get; set; }
        public bool IsPostedStraddle { get; set; }
        public bool IsPostedBigBlindOutOfQueue { get; set; }
        public bool IsPostedSmallBlindOutOfQueue { get; set; }
        public string PoketCards { get; set; }
    }

    public class HandStartMessage : Message
    {
        public HandStartMessage(H2nPokerRooms room, long gameNumber)
        {
            GameNumber = gameNumber;
        }

        public double Ante { get; set; }
        public bool IsLimit { get; set; }
        public bool IsOmaha { get; set; }
        public bool IsOmahaFive { get; set; }
        public bool IsPotLimit { get; set; }
        public double BigBlind { get; set; }
        public double SmallBlind { get; set; }
        public Currencies Currency { get; set; }
        public string TableName { get; set; }
        public int TableSize { get; set; }
        public bool IsTourney { get; set; }
        public int TableWindowHwnd { get; set; }
        public List<PlayerSeatInfo> Seats { get; set; }
    }

    public class HandHistoryMessage : Message
    {
        public HandHistoryMessage(H2nPokerRooms room, long gameNumber, HandHistoryFormats format, string handHistory)
        {
            GameNumber = gameNumber;
        }
    }

    public class HandDealMessage : Message
    {
        public HandDealMessage(long gameNumber, Streets street, string board, double pot)
        {
            GameNumber = gameNumber;
            Street = street;
            Pot = pot;
        }

        public Streets Street { get; set; }
        public double Pot { get; set; }
    }

    public class HandActionMessage : Message
    {
        public HandActionMessage(long gameNumber, int seatNumber, Actions actionType, double amount)
        {
            GameNumber = gameNumber;
            ActionType = actionType;
            Amount = amount;
        }

        public Actions ActionType { get; set; }
        public double Amount { get; set; }
    }
}
