/*
 * Keys for string game values; Count equals 3.
 */
namespace DawnOfMan {
    public enum StringGameValue {
        CurrentScenario,
        CurrentEra,
        CurrentGameState,
        
        Count
    }
}
