/*
 * Three event reasons: NewGame 0, InitGame 1 and Update 2.
 */
namespace DawnOfMan
{
    public enum EventReason
    {
        NewGame,
        InitGame,
        Update,
    }
}
