/*
 * Runs the life cycle of one GameState at a time. The constructor checks the Unity version,
 * creates the screen renderer and enters an initial state. setState replaces the current state and
 * marks it not ready. While a state is not ready, update polls its loading and onGui draws a
 * loading screen or a full fade. Once the state is loaded and the player presses a key, or no
 * loading screen is needed, update, fixedUpdate, onGui and onPostRender forward to the state while
 * a fade-in counts down.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {

	/**
	 * Main logic for all the game states.
	 */
	public class GameManager : Singleton<GameManager> {

		private bool mRenderGui							= true;
		private int mFrameIndex							= 0;
		private bool mReady								= false;
		/// <summary>
		/// Fade amount from 1 down to 0. setState resets it to 1, and update lowers it by the
		/// unscaled step while ready, so the fade-in lasts about one second of real time.
		/// </summary>
		private float mFadeTimer						= 1f;

		private string mLoadingHint;
		private GameState mGameState;
		private ScreenRenderer mScreenRenderer;

		private PerformanceTimer mUpdateTimer			= new PerformanceTimer("GameManager.update()");
		private PerformanceTimer mFixedUpdateTimer		= new PerformanceTimer("GameManager.fixedUpdate()");
		private PerformanceTimer mGuiUpdateTimer		= new PerformanceTimer("GameManager.onGui()");

		#region Static
		
		public GameManager() {
			ErrorManager.init("1.0.4");	// initialize the error manager as soon as possible

			Platform platform						= Singleton<Platform>.Instance;	// hack to make sure it stays active after backend reInit (steam quit)

			const string UnityVersion				= "2017.3.1";

			if(!Application.unityVersion.StartsWith(UnityVersion)) {
				// check that the unity version matches
				throw new System.Exception("You need to run this using Unity " + UnityVersion + ", you are using: " + Application.unityVersion);
			}

			mScreenRenderer							= new ScreenRenderer();

			setState(new GameStateInit());
		}

		#endregion
		
		public void update(float timeStep) {
			mUpdateTimer.startSample();

			mScreenRenderer.update(timeStep);
			Singleton<MusicPlayer>.Instance.update(timeStep);
			Singleton<GuiManager>.Instance.update(timeStep);

			if(mReady) {
				if(mFadeTimer > 0f) {
					mFadeTimer		-= timeStep;
				}
				
				mGameState.update(timeStep);
			} else {
				// updateLoad is called only until the state reports loaded. The second check runs
				// in the same call, so a state that finishes loading now can become ready without
				// waiting another frame.
				if(!mGameState.isLoaded()) {
					mGameState.updateLoad();
				}
				
				if(mGameState.isLoaded()) {
					// With a loading screen, the player must press a key after loading completes.
					// Without one, the state becomes ready as soon as it is loaded.
					if(Input.anyKey || !mGameState.requiresLoadingScreen()) {
						mGameState.onReady();
						mReady			= true;
					}
				}
			}

			mUpdateTimer.stopSample();
		}
		
		public void fixedUpdate(float timeStep) {
			mFixedUpdateTimer.startSample();

			if(mReady) {
				mGameState.fixedUpdate(timeStep, mFrameIndex);
				// increment the framecounter between 0 and 63; useful for framedependent rendering
				mFrameIndex						= (mFrameIndex + 1) % 64;
			}

			// Sound, GUI fixed update and GameApi run on every fixed step, even while the state is
			// still loading.
			Singleton<SfxPlayer>.Instance.update(timeStep);
			Singleton<GuiManager>.Instance.fixedUpdate(timeStep);
			GameApi.Instance.update(timeStep);

			mFixedUpdateTimer.stopSample();
		}
		
		public void onGui() {
			mGuiUpdateTimer.startSample();
			
			if(mReady) {
				// ctrl + shift + U toggles gui rendering, e.g. for taking hi-res screenshots
				if(Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.U && Event.current.control && Event.current.shift) {
					mRenderGui		= !mRenderGui;
				}

				if(mRenderGui) {
					mGameState.onGui();
					Singleton<GuiManager>.Instance.onGui();
				}

				if(mFadeTimer > 0f) {
					mScreenRenderer.renderFade(mFadeTimer);
				}
			} else if(mGameState.requiresLoadingScreen()) {
				mScreenRenderer.renderLoading(mGameState.getLoadingScreen(), mGameState.isLoaded(), mGameState.getLoadProgress(), mLoadingHint);
			} else {
				// A state without a loading screen is covered by a full fade of amount 1 until it
				// becomes ready.
				mScreenRenderer.renderFade(1f);
			}

			// renders user made hi-res screenshots when sysreq is pressed.
			if(Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.SysReq) {
				Util.takeScreenshot(Event.current.shift ? 4 : 1);
			}

			mGuiUpdateTimer.stopSample();
		}

		public void onPostRender() {
			if(mReady) {
				mGameState.onPostRender();
			}
		}

		public bool isEndOfFramePending() {
			return false;
		}
		public void onEndOfFrame() {
		}

		public void onQuit() {
			mGameState.destroy();
			GameApi.Instance.destroy();
		}

		public void setState(GameState gameState) {
			// Readiness and fade are reset before the swap, so update and onGui treat the new
			// state as loading until it reports loaded. The old state is destroyed before the new
			// one is initialised.
			mFadeTimer						= 1;
			mReady							= false;

			if(mGameState != null) {
				mGameState.destroy();
			}
			
			mGameState						= gameState;
			mGameState.init();

			if(mGameState.requiresLoadingScreen()) {
				int hintCount					= StringList.getStringCount("hint");
				Profile profile					= Singleton<Profile>.Instance;
				// The hint index cycles by modulo; for example, a next-hint value of 7 with 5
				// hints picks "hint_2". At least one hint string must exist.
				mLoadingHint					= StringReplacer.replace(StringList.get("hint_" + (profile.getNextHint() % hintCount)), ReplacementFlags.Markup);

				// The counter is advanced and saved right away, so the next loading screen shows a
				// different hint.
				profile.incrementNextHint(hintCount);
				profile.save();
			}
		}

		public string getCurrentGameStateId() {
			// Returns the runtime class name of the current state, for example "GameStateInit"
			// right after construction.
			return mGameState.GetType().Name;
		}
	}
}
