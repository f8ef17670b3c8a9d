/*
 * Plain holder of the currency symbol, the currency code and the table and player name prefixes,
 * defaulting to dollars.
 */
using Common.App.Settings;

namespace Common.HandConverter.Converters
{
    public class ConvertSettings
    {
        public string currency_symbol = "$";
        public string currency_string = "USD";
        public string table_prefix = "";
        public string player_prefix = "";
    }
}
