/*
 * The rooms Hand2Note can file a hand under. Each member carries the abbreviation HandStarted
 * prefixes to table names when the room-format setting is on.
 */
namespace Common.H2NApi
{
    public enum H2nPokerRooms
    {
        [RoomAbbreviation("GG")]
        GGNet
    }
}
