/*
 * Holds the settings a game launch needs, built in one of two ways: from a save name or from a
 * scenario choice. The save-name constructor reads the save's metadata, then that scenario's
 * metadata, to find the loading screens. The scenario constructor takes its values directly and
 * picks a new-game or save-scenario launch mode. Each getter returns one stored field, so fields
 * the chosen constructor does not set stay null, zero or their initializer.
 */
namespace DawnOfMan
{
	public class GameParameters : TitleState
	{
		public GameParameters(string savegameName)
		{
			// Only this constructor sets mSavegameName, so on this path the scenario path and
			// settlement name stay null, the location index stays 0, and the game mode stays
			// GameModeType.Count.
			mLaunchMode = LaunchMode.LoadGame;
			mSavegameName = savegameName;

			SavegameMetadata savegameMetadata = new SavegameMetadata();
			// The save metadata is read first because its ScenarioId is the key for loading the
			// scenario metadata that supplies the loading screens.
			savegameMetadata.load(GameUtil.getSavesFolder() + "/" + savegameName);
			ScenarioMetadata scenarioMetadata = new ScenarioMetadata();
			scenarioMetadata.load(savegameMetadata.ScenarioId);
			mLoadingScreens = scenarioMetadata.LoadingScreens;
		}
		public GameParameters(string scenarioPath, int locationIndex, string settlementName, GameModeType gameModeType, string[] loadingScreens)
		{
			mLaunchMode = LaunchMode.NewGame;
			// A file next to the scenario with ".scn" replaced by ".sav" switches the launch to
			// NewSaveScenario; Replace swaps every ".scn" in the path, not just the extension.
			if (MeldeMex.Deserializer.pathExists(scenarioPath.Replace(".scn", ".sav")))
				mLaunchMode = LaunchMode.NewSaveScenario;
			mScenarioPath = scenarioPath;
			mLocationIndex = locationIndex;
			mSettlementName = settlementName;
			mGameModeType = gameModeType;
			mLoadingScreens = loadingScreens;
		}

		public LaunchMode getLaunchMode()
		{
			return mLaunchMode;
		}

		public string getSavegameName()
		{
			return mSavegameName;
		}

		public string getScenarioPath()
		{
			return mScenarioPath;
		}

		public GameModeType getGameModeType()
		{
			return mGameModeType;
		}

		public string getSettlementName()
		{
			return mSettlementName;
		}

		public int getLocationIndex()
		{
			return mLocationIndex;
		}

		public string[] getLoadingScreens()
		{
			return mLoadingScreens;
		}

		LaunchMode mLaunchMode;
		string mSettlementName;
		string mSavegameName;
		string mScenarioPath;
		int mLocationIndex;
		string[] mLoadingScreens;
		/// <summary>
		/// GameModeType.Count is the value left on the load-game path, since only the scenario
		/// constructor assigns this field.
		/// </summary>
		GameModeType mGameModeType = GameModeType.Count;
	}
}
