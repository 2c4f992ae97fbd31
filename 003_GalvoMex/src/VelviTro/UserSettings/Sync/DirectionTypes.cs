/*
 * Sync direction codes; Bidirectional is an alias that holds the same value 3 as BothWays.
 */
namespace VelviTro.UserSettings.Sync
{
    public enum DirectionTypes
    {
        Unknown = 0,
        RemoteToLocal = 1,
        LocalToRemote = 2,
        BothWays = 3,
        Bidirectional = BothWays
    }
}
