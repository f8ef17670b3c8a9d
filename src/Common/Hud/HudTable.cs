/*
 * The statistics overlays the saved settings can choose between.
 */
namespace Common.Hud
{
    public class HudTable
    {
        public enum HudType
        {
            POKER_STARS
        }
    }
}
