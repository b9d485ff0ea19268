/*
 * Keeps the player's options (video, audio, language, camera rotation and key bindings) in a state
 * object saved as settings.sav. load builds defaults and asks the file helper to read the file.
 * The callback deserializes into that object, rebuilds the binding table if its size no longer
 * matches GameAction, pushes the stored volumes to the players and marks the settings ready. Most
 * getters and setters call checkReady and throw before that. Setters for vsync, frame rate,
 * antialiasing and volumes apply the change at once, while quality level and resolution take
 * effect only through applyVideoSettings.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace DawnOfMan
{
	public class Settings : Singleton<Settings>
	{
		private const string Filename = "settings.sav";

		[Serializable]
		private class SaveState
		{
			public int Version;
			public int QualityLevel;
			public bool VSync;
			public int FpsLimit;
			public bool AntiAliasing;
			public Vector2i Resolution;
			public Binding[] Bindings;
			public CameraRotationMode CameraRotationMode;
			public float MusicVolume;
			public float SfxVolume;
			public string Language;

			/// <summary>
			/// Defaults used for a fresh install; onLoaded deserializes into this same object.
			/// </summary>
			public SaveState()
			{
				// Quality level 2 on systems that isHighEndSystem accepts, otherwise 1; both are
				// indexes into Unity's quality levels.
				QualityLevel = isHighEndSystem() ? 2 : 1;
				VSync = true;
				AntiAliasing = false;
				Resolution = new Vector2i(Screen.currentResolution.width, Screen.currentResolution.height);
				MusicVolume = 1f;
				SfxVolume = 1f;
				Language = LanguageUtil.getDefaultLanguage();
				setBindings();
			}
			
			private void setBinding(GameAction action, KeyCode key, KeyCode altKey = KeyCode.None)
			{
				// Indexed by the action's enum value, so Bindings has one slot per GameAction.
				Bindings[(int)action] = new Binding(key, altKey);
			}

			public void setBindings()
			{
				// Sized by GameAction.Count; any action without a setBinding call below keeps the
				// default Binding value.
				Bindings = new Binding[(int)GameAction.Count];
				setBinding(GameAction.CameraMoveForward, KeyCode.W, KeyCode.UpArrow);
				setBinding(GameAction.CameraMoveBack, KeyCode.S, KeyCode.DownArrow);
				setBinding(GameAction.CameraMoveLeft, KeyCode.A, KeyCode.LeftArrow);
				setBinding(GameAction.CameraMoveRight, KeyCode.D, KeyCode.RightArrow);
				setBinding(GameAction.CameraRotateLeft, KeyCode.Q);
				setBinding(GameAction.CameraRotateRight, KeyCode.E);
				setBinding(GameAction.CameraZoomIn, KeyCode.R);
				setBinding(GameAction.CameraZoomOut, KeyCode.F);
				setBinding(GameAction.CameraPitchUp, KeyCode.PageUp);
				setBinding(GameAction.CameraPitchDown, KeyCode.PageDown);
				setBinding(GameAction.CameraCenterTown, KeyCode.Return);
				setBinding(GameAction.PlacementModifierMinus, KeyCode.Z);
				setBinding(GameAction.PlacementModifierPlus, KeyCode.C);
				setBinding(GameAction.PrimalVision, KeyCode.Tab);
				setBinding(GameAction.OpenPanelHelp, KeyCode.F1);
				setBinding(GameAction.OpenPanelStats, KeyCode.F2);
				setBinding(GameAction.OpenPanelResources, KeyCode.F3);
				setBinding(GameAction.OpenPanelLimits, KeyCode.F4);
				setBinding(GameAction.OpenPanelCharts, KeyCode.F5);
				setBinding(GameAction.OpenPanelDefense, KeyCode.F6);
				setBinding(GameAction.OpenPanelTechs, KeyCode.F7);
				setBinding(GameAction.OpenPanelDomesticAnimals, KeyCode.F8);
				setBinding(GameAction.OpenPanelMilestones, KeyCode.Alpha5);
				setBinding(GameAction.OpenPanelActivity, KeyCode.Alpha6);
				setBinding(GameAction.OpenPanelTasks, KeyCode.Alpha7);
				setBinding(GameAction.OpenPanelKnowledgeProgress, KeyCode.Alpha8);
				setBinding(GameAction.Pause, KeyCode.Space);
				setBinding(GameAction.Timescale1, KeyCode.Alpha1);
				setBinding(GameAction.Timescale2, KeyCode.Alpha2);
				setBinding(GameAction.Timescale4, KeyCode.Alpha3);
				setBinding(GameAction.Timescale8, KeyCode.Alpha4);
				setBinding(GameAction.HunterSelection, KeyCode.H);
				setBinding(GameAction.FighterSelection, KeyCode.I);
				setBinding(GameAction.PreviousWorkArea, KeyCode.LeftBracket, KeyCode.KeypadMinus);
				setBinding(GameAction.NextWorkArea, KeyCode.RightBracket, KeyCode.KeypadPlus);
				setBinding(GameAction.Remove, KeyCode.Delete, KeyCode.Backspace);
			}
		}

		private bool mReady;
		private SaveState mState;

		public static bool isHighEndSystem()
		{
			// Requires more than 8000 MB of system memory, more than 1000 MB of video memory,
			// shader level 50 or higher and a vendor string containing NVIDIA or AMD. For example,
			// 16 GB of RAM, 4 GB of VRAM, level 50 and an NVIDIA card passes, while any other
			// vendor fails whatever its memory.
			return SystemInfo.systemMemorySize > 8000
				&& SystemInfo.graphicsMemorySize > 1000
				&& SystemInfo.graphicsShaderLevel >= 50
				&& (SystemInfo.graphicsDeviceVendor.Contains("NVIDIA") || SystemInfo.graphicsDeviceVendor.Contains("AMD"))
				;
		}

		public int getQualityLevel()
		{
			checkReady();

			return mState.QualityLevel;
		}
		
		public bool getVSync()
		{
			checkReady();
			
			return mState.VSync;
		}
		
		public int getFpsLimit()
		{
			checkReady();
			
			return mState.FpsLimit;
		}
		
		public bool getAntiAliasing()
		{
			checkReady();
			
			return mState.AntiAliasing;
		}

		public void setQualityLevel(int qualityLevel)
		{
			checkReady();
			
			// Stored only; call applyVideoSettings to switch Unity's quality level.
			mState.QualityLevel = qualityLevel;
		}

		public void setVSync(bool vSync)
		{
			checkReady();
			
			// 1 syncs each frame to every vertical blank, and 0 turns vsync off.
			QualitySettings.vSyncCount = vSync ? 1 : 0;
			mState.VSync = vSync;
		}

		public void setFpsLimit(int fpsLimit)
		{
			checkReady();
			
			// Applied to Unity immediately as the target frame rate.
			Application.targetFrameRate = fpsLimit;
			mState.FpsLimit = fpsLimit;
		}

		public void setAntiAliasing(bool antiAliasing)
		{
			checkReady();
			
			// Needs a main camera with an Antialiasing effect among its children, unlike
			// applyVideoSettings, which skips this step when Camera.main is null.
			Camera.main.GetComponentInChildren<Antialiasing>().enabled = antiAliasing;
			mState.AntiAliasing = antiAliasing;
		}
		public void setMusicVolume(float volume)
		{
			checkReady();
			
			mState.MusicVolume = volume;
			
			// Pushed to the music player at once.
			Singleton<MusicPlayer>.Instance.setVolume(mState.MusicVolume);
		}

		public void setSfxVolume(float volume)
		{
			checkReady();
			
			mState.SfxVolume = volume;
			
			Singleton<SfxPlayer>.Instance.setVolume(mState.SfxVolume);
		}

		public Vector2i getResolution()
		{
			checkReady();
			
			return mState.Resolution;
		}

		public void setResolution(Vector2i resolution)
		{
			checkReady();
			
			// Stored only; applyVideoSettings applies it.
			mState.Resolution = resolution;
		}

		public void setLanguage(string code)
		{
			checkReady();
			
			// Only stores the code; loadLanguage performs the load.
			mState.Language = code;
		}

		public void loadLanguage()
		{
			checkReady();
			
			LanguageUtil.loadLanguage(getLanguage());
		}

		public int loadLanguage(string code)
		{
			checkReady();
			
			// Loads the given language without storing it and returns LanguageUtil's result.
			return LanguageUtil.loadLanguage(code);
		}

		public CameraRotationMode getCameraRotationMode()
		{
			return mState.CameraRotationMode;
		}

		public void setCameraRotationMode(CameraRotationMode cameraRotationMode)
		{
			mState.CameraRotationMode = cameraRotationMode;
		}

		public string getCameraMoveString()
		{
			// Joins the primary keys for forward, left, back and right; the default bindings give
			// "WASD".
			return getBinding(GameAction.CameraMoveForward).getKeyCode().ToString()
				+ getBinding(GameAction.CameraMoveLeft).getKeyCode().ToString()
				+ getBinding(GameAction.CameraMoveBack).getKeyCode().ToString()
				+ getBinding(GameAction.CameraMoveRight).getKeyCode().ToString()
				;
		}

		public string getCameraRotateString()
		{
			// The default bindings give "QE".
			return getBinding(GameAction.CameraRotateLeft).getKeyCode().ToString()
				+ getBinding(GameAction.CameraRotateRight).getKeyCode().ToString()
				;
		}

		public string getBindingString(GameAction gameAction)
		{
			return getBinding(gameAction).getDescription();
		}

		public void save()
		{
			checkReady();

			// load discards any state whose Version is not 1, so this must match.
			mState.Version = 1;

			Serializer serializer = new Serializer();
			var sstate = default(SerializerState);
			serializer.serialize(mState, sstate);
			serializer.close();
			byte[] data = serializer.getData();
			GameApi.Instance.getFileHelper().save("Settings", Filename, data, null);
		}

		public void load()
		{
			mReady = false;
			mState = new SaveState();
			
			GameApi.Instance.getFileHelper().load("Settings", Filename, onLoaded);
			// Any state whose Version is not 1 is replaced with defaults, including a fresh state
			// still at 0 when no file was read.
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
					throw new GameException("Settings seem corrupted. Delete file: " + Util.getFilesFolder() + "/Settings/" + Filename + "\n" + e.getMessage());
				}
				// Resets every binding to its default when the stored table's length differs from
				// GameAction.Count, for example a file saved with fewer actions. clearBinding
				// loops to that count, so a shorter table would be indexed out of range.
				if (mState.Bindings.Length != (int)GameAction.Count) {
					mState.setBindings();
				}
			}
			
			// Runs whether or not the file was read, so the players get the stored or default
			// volumes before the settings report ready.
			Singleton<SfxPlayer>.Instance.setVolume(mState.SfxVolume);
			Singleton<MusicPlayer>.Instance.setVolume(mState.MusicVolume);

			mReady = true;
		}
		
		public bool isReady()
		{
			return mReady;
		}

		public void applyVideoSettings()
		{
			checkReady();
			
			// Applies the stored quality, vsync and frame rate to Unity; a missing main camera
			// only skips the antialiasing step.
			QualitySettings.SetQualityLevel(mState.QualityLevel);
			QualitySettings.vSyncCount = mState.VSync ? 1 : 0;
			Application.targetFrameRate = mState.FpsLimit;

			if (Camera.main != null) {
				Camera.main.GetComponentInChildren<Antialiasing>().enabled = mState.AntiAliasing;
			}

			// Applied only for a nonzero resolution of at least 640x480 that differs from the
			// current screen, and always full screen. For example, 1920x1080 on a 1280x720 screen
			// switches, while 800x400 is ignored.
			if (mState.Resolution != Vector2i.Zero && (mState.Resolution.x >= 640 && mState.Resolution.y >= 480)) { 
				if (mState.Resolution.x != Screen.width || mState.Resolution.y != Screen.height) {
					Screen.SetResolution(mState.Resolution.x, mState.Resolution.y, true);
				}
			}
		}

		public Binding getBinding(GameAction action)
		{
			checkReady();
			
			int index = (int)action;
			// An action beyond the table gets an unbound None/None binding instead of an index
			// error.
			if (index < mState.Bindings.Length) {
				return mState.Bindings[index];
			}
			
			return new Binding(KeyCode.None, KeyCode.None);
		}

		public void setBindingKeyCode(GameAction action, KeyCode keyCode)
		{
			checkReady();

			int index = (int)action;
			clearBinding(keyCode);
			
			mState.Bindings[index].setKeyCode(keyCode);
		}

		public void setBindingAltKeyCode(GameAction action, KeyCode keyCode)
		{
			checkReady();

			int index = (int)action;
			clearBinding(keyCode);
			
			mState.Bindings[index].setAltKeyCode(keyCode);
		}

		private void clearBinding(KeyCode keyCode)
		{
			checkReady();
			
			// Loops to GameAction.Count, relying on onLoaded or setBindings having made the table
			// that long.
			for (int i = 0; i < (int)GameAction.Count; ++i) {
				Binding binding = mState.Bindings[i];
				if (binding.getKeyCode() == keyCode) {
					binding.setKeyCode(KeyCode.None);
				}
				if (binding.getAltKeyCode() == keyCode) {
					binding.setAltKeyCode(KeyCode.None);
				}
			}
		}

		public float getMusicVolume()
		{
			checkReady();
			
			return mState.MusicVolume;
		}

		public float getSfxVolume()
		{
			checkReady();
			
			return mState.SfxVolume;
		}

		public string getLanguage()
		{
			checkReady();
			
			return mState.Language;
		}

		public void resetBindings()
		{
			checkReady();
			
			// Rebuilds the whole table from the defaults in SaveState.setBindings.
			mState.setBindings();
		}
		
		private void checkReady()
		{
			if (!mReady) {
				throw new Exception("Accessing Settings before it is ready");
			}
		}
	}
}
