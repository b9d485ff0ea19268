/*
 * Implements the platform service without an external platform. Achievements are held in memory as
 * a list of ids, loaded at construction from a save file under the files folder and rewritten in
 * full after each new unlock. Unlocking shows a toast built from localized strings, rich presence
 * is ignored, and community content is reported as enabled.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace MeldeMex
{
	public class GameApiGeneric : GameApiGenericBase
	{
		public class ParamsGeneric : Params
		{
			public ParamsGeneric(string[] registeredFolders)
				: base(registeredFolders)
			{
			}
		}

		/// <summary>
		/// This object is what gets serialized and deserialized, so its fields define the contents
		/// of the achievement file.
		/// </summary>
		private class State
		{
			public List<string> Achievements = new List<string>();
		}

		private string mAchievementFolderPath;
		private string mAchievementFilePath;
		private State mState = new State();

		public GameApiGeneric(ParamsGeneric parameters)
			: base(parameters)
		{
			mAchievementFolderPath = Util.getFilesFolder() + "/Achievements";
			mAchievementFilePath = mAchievementFolderPath + "/achievements.sav";
			Directory.CreateDirectory(mAchievementFolderPath);

			if (File.Exists(mAchievementFilePath))
			{
				// Fills mState in place; when the file is absent the achievement list starts
				// empty.
				Deserializer.deserializePath(mAchievementFilePath, mState);
			}
		}

		public override string getName()
		{
			return "Generic";
		}

		public override void unlockAchievement(string id)
		{
			checkReady();
			
			// Unlocking an id that is already unlocked adds no duplicate, shows no toast and does
			// not save.
			if (!isAchievementUnlocked(id))
			{
				mState.Achievements.Add(id);
				// The achievement name is looked up under "achievement_" plus the id, so the id
				// "win" looks up "achievement_win".
				Singleton<GuiManager>.Instance.showToast(StringList.get("achievement_completed", StringList.get("achievement_" + id)), 5.0f);

				save();
			}
		}

		public override bool isAchievementUnlocked(string id)
		{
			checkReady();
			return mState.Achievements.Contains(id);
		}

		protected override void setRichPresenceInternal(string id)
		{
			checkReady();
		}

		public override bool isCommunityContentEnabled()
		{
			return true;
		}

		private void save()
		{
			checkReady();
			Serializer serializer = new Serializer();
			serializer.serialize(mState);
			serializer.close();
			// The file is overwritten directly, without the temporary-file step that the file
			// helper uses for saves.
			File.WriteAllBytes(mAchievementFilePath, serializer.getData());
		}
	}
}
