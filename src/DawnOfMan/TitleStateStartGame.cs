/*
 * Moves from the title menu into the game: init stops the music and plays the game-start sound.
 * Each update then advances a timer that drives the fade drawn in onGui. Once more than one second
 * has passed and the music is no longer stopping, the GameManager switches to a game state with
 * the given parameters.
 */
using MeldeMex;

namespace DawnOfMan {
    public class TitleStateStartGame : TitleState {
        private GameParameters mGameParameters;
        private ScreenRenderer mScreenRenderer = new ScreenRenderer();
        private float mTime;
        private const float Time = 1.0f;

        public TitleStateStartGame(GameParameters gameParameters) {
            mGameParameters = gameParameters;
        }

        public override void init() {
            Singleton<MusicPlayer>.Instance.stop();
            Singleton<SfxPlayer>.Instance.play2D(AudioList<AudioListGlobal>.Instance.GameStart, AudioFlags.None, 1, 0);
        }

        public override void update(float timeStep) {
            mTime += timeStep;
            // Waits for both the fade time and the music to finish stopping.
            if (mTime > Time && !Singleton<MusicPlayer>.Instance.isStopping()) {
                Singleton<GameManager>.Instance.setState(new GameStateGame(mGameParameters));
            }
        }

        public override void onGui() {
            mScreenRenderer.renderFade(mTime / Time);
        }

        public override void destroy() {
        }
    }
}
