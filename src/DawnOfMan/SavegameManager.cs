using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Lists, writes and deletes the saves in the signed-in user's Saves folder. A requested save
	/// is written in onPostRender, so that it holds a screenshot of the rendered frame.
	/// </summary>
	public class SavegameManager : Singleton<SavegameManager>
	{
		private const string Folder = "Saves";
		private const float AutosavePeriod = 600.0f;

		private bool mReady;
		private string[] mFiles;
		private GameStateGame.SaveState mGameState;
		private GameSerializer.SaveState mSaveState = GameSerializer.SaveState.Idle;
		private string mSaveName;
		private float mAutosaveTime;

		/// <summary>
		/// Lists the saves; isReady answers true once the list has arrived.
		/// </summary>
		public void init()
		{
			mReady = false;
			listFiles();
		}

		public bool isReady()
		{
			return mReady;
		}

		/// <summary>
		/// Save file names, newest first; null when the folder does not exist yet.
		/// </summary>
		public string[] getFiles()
		{
			return mFiles;
		}

		public string getLatestSave()
		{
			return (mFiles != null && mFiles.Length > 0) ? mFiles[0] : null;
		}

		/// <summary>
		/// Quick and auto saves reuse one file each; other kinds get a new name with the date.
		/// </summary>
		public string getSaveName(SaveType saveType)
		{
			switch (saveType)
			{
				case SaveType.Quick:
					return "quicksave.sav";
				case SaveType.Auto:
					return "autosave.sav";
			}
			return Util.camelCaseToLowerCase(saveType.ToString()) + DateTime.Now.ToString("_yyyy_MM_dd_HH_mm_ss") + ".sav";
		}

		public void requestSave(SaveType saveType, string filename)
		{
			mSaveName = filename;
			mSaveState = GameSerializer.SaveState.Requested;
		}

		public void requestQuickSave()
		{
			requestSave(SaveType.Quick, getSaveName(SaveType.Quick));
		}

		public void deleteSave(string filename)
		{
			GameApi.Instance.getFileHelper().delete(Folder, filename, onWritten);
		}

		public void initGame(GameStateGame.SaveState gameState)
		{
			mGameState = gameState;
			mAutosaveTime = 0.0f;
		}

		public void endGame()
		{
			mGameState = null;
			mSaveState = GameSerializer.SaveState.Idle;
		}

		public void tick(float timeStep)
		{
			mAutosaveTime += timeStep;
			if (mAutosaveTime >= AutosavePeriod)
			{
				mAutosaveTime = 0.0f;
				requestSave(SaveType.Auto, getSaveName(SaveType.Auto));
			}
		}

		/// <summary>
		/// Reports a finished save on the main thread, as the file helper may call back on another.
		/// </summary>
		public void update(float timeStep)
		{
			if (mSaveState == GameSerializer.SaveState.Saved)
			{
				mSaveState = GameSerializer.SaveState.Idle;
				Singleton<GuiManager>.Instance.showToast(StringList.get("toast_game_saved") + StringList.get("colon") + mSaveName, 3f, 0.1f);
			}
		}

		public void onPostRender()
		{
			if (mSaveState != GameSerializer.SaveState.Requested || mGameState == null)
			{
				return;
			}
			mSaveState = GameSerializer.SaveState.Idle;

			Savegame savegame = new Savegame(mGameState, TransientSingleton<Scenario>.CurrentInstance.getId(),
				mGameState.SettlementManager.getSettlementName(), mGameState.EntityManager.getResidentCount(),
				mGameState.KnowledgeManager.getEra(), mGameState.EventManager.getGameTimeElapsed());
			savegame.Screenshot = new SerializableData(takeScreenshot());
			GameApi.Instance.getFileHelper().save(Folder, mSaveName, GameSerializer.serialize(savegame), onSaved);
		}

		private static byte[] takeScreenshot()
		{
			Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			texture.Apply();
			byte[] data = ImageConversion.EncodeToJPG(texture);
			GameObject.Destroy(texture);
			return data;
		}

		private void listFiles()
		{
			GameApi.Instance.getFileHelper().listFiles(Folder, onFilesListed);
		}

		private void onFilesListed(string[] files)
		{
			mFiles = (files != null) ? Array.FindAll(files, file => file.EndsWith(".sav")) : null;
			mReady = true;
		}

		private void onSaved(FileOpResult result, string errorMessage)
		{
			onWritten(result, errorMessage);
			if (result == FileOpResult.Success)
			{
				Debug.Log("Game saved: " + mSaveName);
				mSaveState = GameSerializer.SaveState.Saved;
			}
		}

		/// <summary>
		/// Lists the saves again after a save or delete, so the list and the latest save follow.
		/// </summary>
		private void onWritten(FileOpResult result, string errorMessage)
		{
			if (result != FileOpResult.Success)
			{
				Debug.LogError("Could not write savegame: " + errorMessage);
			}
			listFiles();
		}
	}
}
