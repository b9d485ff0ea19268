/*
 * Keeps the player's persistent progress: completed scenarios, milestones unlocked per game mode,
 * the next hint index and a saved camera transform. load resets the state and asks the file helper
 * to read profile.sav. Its callback deserializes into that same state object and marks the profile
 * ready, and save serializes the state back. Most accessors call checkReady, so they throw until
 * onLoaded has run.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class Profile : Singleton<Profile>
	{
		private const string Filename = "profile.sav";
		
		private class SaveState
		{
			public int Version;
			public List<ScenarioData> Scenarios = new List<ScenarioData>();
			public int NextHint;
			public Vector3 SavedCameraPosition;
			public Quaternion SavedCameraRotation;
		}
		
		private bool mReady;
		private SaveState mState;
		
		public Profile()
		{
		}
		
		public void save()
		{
			checkReady();
			
			// Version 1 is the only version that load keeps.
			mState.Version = 1;

			Serializer serializer = new Serializer();
			var sstate = default(SerializerState);
			serializer.serialize(mState, sstate);
			serializer.close();
			byte[] data = serializer.getData();
			GameApi.Instance.getFileHelper().save("Profile", Filename, data, null);
		}

		public void load()
		{
			// Cleared until onLoaded runs, so checkReady throws in between.
			mReady = false;
			mState = new SaveState();
			
			GameApi.Instance.getFileHelper().load("Profile", Filename, onLoaded);
			// Any state whose Version is not 1 is replaced by defaults, including a fresh state
			// left at 0 when no file was read.
			if (mState.Version != 1) {
				mState = new SaveState();
			}
		}

		private void onLoaded(FileOpResult result, byte[] data)
		{
			if (result == FileOpResult.Success) {
				try {
					Deserializer.deserializeData(data, Filename, mState);
				} catch(SerializationException e) {
					// The throw skips setting mReady, so a corrupt file leaves the profile
					// unusable.
					throw new GameException("Profile seems corrupted. Delete file: " + Util.getFilesFolder() + "/Profile/" + Filename + "\n" + e.getMessage());
				}
			}
			
			// Also reached when the read did not succeed, so a missing file gives a ready profile
			// with default state.
			mReady = true;
		}
		
		public bool isReady()
		{
			return mReady;
		}

		private void checkReady()
		{
			if (!mReady) {
				throw new System.Exception("Profile is not ready yet");
			}
		}
		
		public void completeScenario(string scenarioId, GameModeType gameModeType)
		{
			checkReady();

			ScenarioData data = getScenarioData(scenarioId);
			if (data == null) {
				data = new ScenarioData(scenarioId);
				mState.Scenarios.Add(data);
			}

			// A Hardcore completion is never overwritten, and any other recorded mode is replaced
			// by the latest one. For example, Normal then Hardcore stores Hardcore, and Hardcore
			// then Normal keeps Hardcore.
			if (data.CompletedMode != GameModeType.Hardcore) {
				data.CompletedMode = gameModeType;
			}
		}

		public void unlockMilestone(string scenarioId, string milestoneId, GameModeType gameModeType)
		{
			checkReady();

			ScenarioData data = getScenarioData(scenarioId);
			if (data == null) {
				data = new ScenarioData(scenarioId);
				mState.Scenarios.Add(data);
			}

			MilestoneData milestoneData = data.findMilestoneData(milestoneId);
			if (milestoneData != null) {
				// Only upgrades to a higher mode, so each milestone id appears once per scenario
				// with the highest mode seen.
				if (gameModeType > milestoneData.GameModeType) {
					milestoneData.GameModeType = gameModeType;
				}
				
				return;
			}

			data.Milestones.Add(new MilestoneData(milestoneId, gameModeType));
		}

		public bool isMilestoneUnlocked(string scenarioId, string milestoneId, GameModeType gameModeType)
		{
			checkReady();

			ScenarioData data = getScenarioData(scenarioId);
			if (data != null) {
				return data.isUnlocked(milestoneId, gameModeType);
			}

			return false;
		}

		private ScenarioData getScenarioData(string scenarioId)
		{
			checkReady();
			
			for (int i = 0; i < mState.Scenarios.Count; ++i) {
				ScenarioData data = mState.Scenarios[i];
				if (data.ScenarioId == scenarioId) {
					return data;
				}
			}

			return null;
		}

		/// <summary>
		/// Only milestones of these scenarios count toward getTotalMilestones.
		/// </summary>
		private static readonly string[] ScenarioMilestoneIds = new [] {
			"continental_dawn",
			"the_northlands",
			"ancient_warriors"
		};

		public int getTotalMilestones(GameModeType gameMode = GameModeType.Normal)
		{
			checkReady();
			
			int total = 0;
			for (int i = 0; i < mState.Scenarios.Count; ++i) {
				ScenarioData data = mState.Scenarios[i];
				if (Array.IndexOf(ScenarioMilestoneIds, data.ScenarioId) != -1) {
					for (int j = 0; j < data.Milestones.Count; ++j) {
						// Counts milestones stored at or above the requested mode.
						if (data.Milestones[j].GameModeType >= gameMode) {
							total++;
						}
					}
				}
			}

			return total;
		}
		
		public bool isCompleted(string id, GameModeType gameModeType = GameModeType.Normal)
		{
			checkReady();
			
			ScenarioData data = getScenarioData(id);
			if (data != null) {
				// A Hardcore completion also satisfies a Normal query, but a Normal completion
				// does not satisfy a Hardcore query.
				if (data.CompletedMode == gameModeType) {
					return true;
				}
				if (data.CompletedMode == GameModeType.Hardcore && gameModeType == GameModeType.Normal) {
					return true;
				}
			}

			return false;
		}
		
		public int getMilestoneCount(string id)
		{
			checkReady();
			
			ScenarioData data = getScenarioData(id);
			if (data != null) {
				return data.Milestones.Count;
			}

			return 0;
		}

		public void incrementNextHint(int max)
		{
			checkReady();

			// Wraps to 0 after max - 1, so 4 with max 5 becomes 0. max must be nonzero, or the
			// modulo throws DivideByZeroException.
			mState.NextHint = (mState.NextHint + 1) % max;
		}

		public int getNextHint()
		{
			checkReady();

			return mState.NextHint;
		}

		public void setSavedCameraTransform(Vector3 position, Quaternion rotation)
		{
			// Unlike most members, the camera accessors skip checkReady.
			mState.SavedCameraPosition = position;
			mState.SavedCameraRotation = rotation;
		}

		public Vector3 getSavedCameraPosition()
		{
			return mState.SavedCameraPosition;
		}

		public Quaternion getSavedCameraRotation()
		{
			return mState.SavedCameraRotation;
		}

		public bool isTutorialCompleted()
		{
			// Uses the Normal default, so either a Normal or a Hardcore completion of the tutorial
			// counts.
			return isCompleted("tutorial");
		}
	}
}
