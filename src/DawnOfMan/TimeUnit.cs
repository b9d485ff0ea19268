/*
 * Time units: seconds, minutes, or a game year.
 */
namespace DawnOfMan {
    public enum             TimeUnit
    {
        Seconds,
        Minutes,
        GameYear
    }
}
