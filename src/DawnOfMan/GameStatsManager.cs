/*
 * Keeps integer counters indexed by the GameStat enum, and saves and restores them as one block
 * through the serializer.
 */
using MeldeMex;

namespace DawnOfMan
{
  /// <summary>
  /// Contains counters for answering questions to achievements.
  /// </summary>
  public class GameStatsManager : TransientSingleton<GameStatsManager>, SelfSerializable
  {
    //the save state of all stats counters
    private class SaveState
    {
      /// <summary>
      /// One slot per GameStat value cast to int, so only indices 0 and 1 fit; any other index
      /// throws IndexOutOfRangeException.
      /// </summary>
      public int[] GameStats = new int[2];
    }
    private SaveState mSaveState = new SaveState();

    public GameStatsManager()
    {
    }

    public void incrementStat(GameStat gameStat, int amount)
    {
      // Adds amount to the counter in place, so a negative amount lowers it.
      mSaveState.GameStats[(int)gameStat] += amount;
    }

    //SelfSerializable
    public void serialize(Serializer serializer, SerializerState serializerState)
    {
      serializer.serialize(mSaveState, serializerState);
    }
    public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
      deserializer.deserialize(mSaveState, deserializerState);
    }

    //accessor
    public int getStat(GameStat gameStat)
    {
      return mSaveState.GameStats[(int)gameStat];
    }
  }
}
