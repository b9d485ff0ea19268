/*
 * Holds the saved choice of game mode and builds the matching GameMode object from it. A new game
 * calls initState, and a loaded game restores mState through deserialize. In both cases init then
 * creates the mode object from mState.GameModeType, because only mState is serialized. For
 * single-save modes, init also records the save's file name once, and checkSaveName later compares
 * a save's name against it.
 */
using System;
using System.IO;
using MeldeMex;

namespace DawnOfMan
{
  /// <summary>
  /// Manages the current game mode.
  /// </summary>
  public class GameModeManager : TransientSingleton<GameModeManager>, SelfSerializable
  {
    //the singleton save state
    private class State
    {
      public GameModeType GameModeType;
      /// <summary>
      /// File name of the single save, without directories, captured by init; null until then and
      /// for modes that allow several saves.
      /// </summary>
      public string SingleSaveName;
    }
    /// <summary>
    /// Not serialized; init rebuilds it from the stored mode type.
    /// </summary>
    private GameMode mCurrentGameMode;
    private State mState = new State();

    public GameModeManager()
    {
    }

    public void initState(GameModeType gameModeType)
    {
      mState.GameModeType = gameModeType;
      // Clearing the name makes the next init capture a fresh one for the new game.
      mState.SingleSaveName = null;
    }

    public void init()
    {
      // Only Normal and Hardcore are mapped to a mode object here.
      switch( mState.GameModeType )
      {
        case GameModeType.Normal:
          mCurrentGameMode = new GameModeNormal();
          break;
        case GameModeType.Hardcore:
          mCurrentGameMode = new GameModeHardcore();
          break;
      }

      //normally this will only be set when starting a new game
      if( mState.SingleSaveName == null && mCurrentGameMode.isSingleSave() )
      {
        // Path.GetFileName strips the directory part, so only the bare file name is stored and
        // compared later.
        mState.SingleSaveName = Path.GetFileName(Singleton<SavegameManager>.Instance.getSaveName(mCurrentGameMode.getSaveType()));
      }
    }

    public void checkSaveName(string expectedName)
    {
      // Throws when the stored name differs from expectedName, including when the stored name is
      // null; modes that are not single-save skip the check.
      if( mCurrentGameMode.isSingleSave() && mState.SingleSaveName != expectedName )
      {
        throw new Exception("Hardcore mode savegame has been tampered with");
      }
    }

    //accessors
    public GameMode getCurrentGameMode()
    {
      return mCurrentGameMode;
    }
    public GameModeType getGameModeType()
    {
      return mState.GameModeType;
    }
    public string getSingleSaveName()
    {
      return mState.SingleSaveName;
    }

    //SelfSerializable
    public void serialize(Serializer serializer, SerializerState serializerState)
    {
      serializer.serialize(mState, serializerState);
    }
    public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
      deserializer.deserialize(mState, deserializerState);
    }
  }
}
