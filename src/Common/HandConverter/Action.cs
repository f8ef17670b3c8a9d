/*
 * One player action, with its amount as a whole number of minor units, plus static helpers for
 * formatting those amounts as currency text and splitting card strings. The currency divisor is
 * static, so it is shared by every action. Subclasses supply toString.
 */
using Common.App.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.HandConverter
{
    public class Action
    {
        /// <summary>
        /// Shared by all instances; setCurrencyDivisor changes it for every later formatCurrency
        /// call.
        /// </summary>
        private static long currency_divisor = 100;
        public int seat_number;
        public string nickname = "";
        public Hand.ActionType action = Hand.ActionType.UNKNOWN_ACTION;
        public bool allin = false;
        public long amount = 0;
        public long stars_raise_first_amount = 0; // не трогать! ставил прирост за рейз
        public long stars_raise_second_amount = 0; // не трогать! сумма рейза сверх максимальной ставки раунда
        public List<string> cards = new List<string>(); //cards может быть как здесь, так и в раунде


        public Action() { }
        /// <summary>
        /// Copies all fields and builds a new card list, so changing the copy's cards does not
        /// touch the source.
        /// </summary>
        public Action(Action action)
        {
            this.action = action.action;
            this.amount = action.amount;
            this.stars_raise_first_amount = action.stars_raise_first_amount;
            this.stars_raise_second_amount = action.stars_raise_second_amount;
            this.nickname = action.nickname;
            this.seat_number = action.seat_number;
            this.allin = action.allin;
            foreach (var card in action.cards)
                cards.Add(card);
        }
        /// <summary>
        /// Example: 12345 with the divisor at 100 gives "$123.45".
        /// </summary>
        public static string formatCurrency(long sum, string currencySign)
        {
            long cents = sum % currency_divisor;
            long dollars = sum / currency_divisor;
            return string.Format("{0}{1}.{2:00}", currencySign, dollars, cents);
        }

        /// <summary>
        /// A divisor of 1 prints whole units. A divisor of 10000 first divides by 100, so 1234567
        /// gives 12345 and "$123.45". Zero cents drop the decimal part, e.g. 500 with divisor 100
        /// gives "$5".
        /// </summary>
        public static string formatCurrency(long sum, string currency_sign, long currency_divisor)
        {
            if (currency_divisor == 1)
                return string.Format("{0}{1}", currency_sign, sum);
            //переменная для расчёта центов 
            long currency_cents_divisor = currency_divisor / 100;
            long cents = 0;
            long dollars = 0;
            if (currency_cents_divisor > 1) {
                long _sum = sum / currency_cents_divisor;
                cents = _sum % 100;
                dollars = _sum / 100;
            } else {
                cents = sum % currency_divisor;
                dollars = sum / currency_divisor;
            }
            if (cents != 0)
                return string.Format("{0}{1}.{2:00}", currency_sign, dollars, cents);
            else
                return string.Format("{0}{1}", currency_sign, dollars);
        }

        // сумма в виде числа округляется и переводится в дробное число долларов
        public static float sumFromLong(long sum)
        {
            if (sum % 10 >= 5)
                sum = (sum / 10 + 1) * 10;
            else
                sum = (sum / 10) * 10;
            return sum / 1000.0f;
        }
        public static long roundToCents(long sum)
        {
            // Drops the last digit, e.g. 1234 becomes 1230.
            return sum / 10 * 10;
        }
        public static List<string> splitCards(string cards)
        {
            // Splits on single spaces, so two spaces in a row give an empty entry.
            return new List<string>(cards.Split(new char[] { ' ' }));
        }
        public static void setCurrencyDivisor(long newValue)
        {
            currency_divisor = newValue;
        }
        /// <summary>
        /// The base version only returns a placeholder message.
        /// </summary>
        public virtual string toString(AppSettings.ConvertingSettings settings)
        {
            return "You should use method from one of inherited classes";
        }
    }
}
