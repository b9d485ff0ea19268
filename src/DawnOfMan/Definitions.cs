/*
 * Groups version numbers as const values, so the compiler copies them into any code that reads
 * them.
 */
namespace DawnOfMan
{
    public class Definitions
    {
        public const string VersionNumber = "1.0.4";
        public const string UnityVersion = "2017.3.1";
        public const int SavegameVersion = 28;
        public const int ProfileVersion = 1;
        public const int SettingsVersion = 1;
    }
}
