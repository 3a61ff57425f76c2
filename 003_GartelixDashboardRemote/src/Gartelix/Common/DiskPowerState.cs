namespace Gartelix.Common
{
    /// <summary>
    /// Spin-down timeout of a drive in seconds; the adapter takes and gives the raw number.
    /// UNAVAILABLE is no timeout: the device could not be asked.
    /// </summary>
    public enum DiskPowerState
    {
        UNAVAILABLE = -1,
        NEVER = 0,
        MINUTES_5 = 300,
        MINUTES_10 = 600,
        MINUTES_15 = 900,
        MINUTES_30 = 1800,
        HOUR_1 = 3600
    }
}
