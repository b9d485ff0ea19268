/*
 * Keys for time-valued game values; Count equals 8, the number of keys.
 */
namespace DawnOfMan {
    public enum         TimeGameValue
    {
        GameTime,
        RealTime,
        EraRealTime,
        IdleTime,
        MessageTime,
        EventTriggeredTime,
        GoalsCompletedTime,
        PrimalVisionTime,
        Count
    }
}
