/*
 * Fades the company logo in and out over a five-second countdown, then switches to the title
 * state; a mouse click cuts the countdown short.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Show the intro before going to the title screen.
    /// </summary>
    public class GameStateIntro : GameState
    {
        private const float IntroTime = 5.0f;
        private GameObject mCameraObject;
        private Texture2D mCompanyLogo;

        private float mIntroTime;
        private ScreenRenderer mScreenRenderer = new ScreenRenderer();

        public GameStateIntro( GameObject cameraObject )
        {
            mCameraObject = cameraObject;
        }

        public override void destroy()
        {
            Object.Destroy( mCameraObject );
        }

        public override void update( float timeStep )
        {
            // Capping the step at 0.1 seconds stops a single long frame from skipping the fade.
            float limitedTimeStep = Mathf.Min( timeStep, 0.1f );
            mIntroTime -= limitedTimeStep;
            if ( mIntroTime <= 0 )
            {
                Singleton<GameManager>.Instance.setState( new GameStateTitle() );
            }

            // Detect input
            if ( Input.GetMouseButton( 0 ) )
            {
                // Zeroing the timer here means the switch to the title state happens on the next
                // update.
                mIntroTime = 0;
            }
        }

        public override void onGui()
        {
            // Alpha rises over the first second and falls over the last: a timer of 4.5 gives 0.5,
            // 2 gives 1, and 0.3 gives 0.3.
            float alpha = 1;
            if ( mIntroTime > 4 )
            {
                alpha = 5 - mIntroTime;
            }
            else if ( mIntroTime < 1 )
            {
                alpha = mIntroTime;
            }

            mScreenRenderer.renderLogo( mCompanyLogo, alpha );
        }

        public override void init()
        {
            mIntroTime = IntroTime;
            mCompanyLogo = GlobalResources.getImage( GlobalImage.CompanyLogo );
        }

        public override bool isLoaded()
        {
            return true;
        }
    }
}
