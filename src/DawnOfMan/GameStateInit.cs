/*
 * Performs first start-up behind a black screen. A chain of stages creates the title camera and
 * sets up GUI fonts and sounds, the title playlist and achievements. It then waits for the
 * platform API, loads settings, profile and savegame data and waits for them, and finally applies
 * video and language settings. The stages run from update rather than updateLoad, because isLoaded
 * reports true at once. When the last stage completes, the state switches to GameStateIntro and
 * hands it the title camera.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class GameStateInit : GameState
    {
        private LoadingStages mLoadingStages = new LoadingStages();

        private GameObject mCameraObject;

        public GameStateInit()
        {
        }

        public override void init()
        {
            // Order matters: the wait stages return false until their work is ready, and settings
            // are applied in initStageEnd only after they have finished loading.
            mLoadingStages.add( initStageStart );
            mLoadingStages.add( initStageWaitForSignIn );
            mLoadingStages.add( initStateLoadSettingsStart );
            mLoadingStages.add( initStateLoadSettingsWait );
            mLoadingStages.add( initStageEnd );
        }

        public override void update( float timeStep )
        {
            mLoadingStages.updateLoad();

            if ( mLoadingStages.isLoaded() )
            {
                // The title camera made in the first stage outlives this state and is handed to
                // the intro, which destroys it.
                Singleton<GameManager>.Instance.setState( new GameStateIntro( mCameraObject ) );
            }
        }

        public override void onGui()
        {
            GUI.DrawTexture( new Rect( 0, 0, ( float )Screen.width, ( float )Screen.height ), Constants.getBlackTexture() );
        }

        public bool initStageStart()
        {
            // Throws when a main camera already exists, so the start-up stages go no further and
            // no second title camera is created.
            if ( Camera.main != null )
            {
                throw new Error( "Camera already present in scene, Unity is probably updating code" );
            }

            mCameraObject = GameStateTitle.createTitleCamera();

            GlobalResources.init();

            AudioListGlobal globalAudio = AudioList<AudioListGlobal>.Instance;

            GuiManager guiManager = Singleton<GuiManager>.Instance;
            guiManager.loadSkin( "Gui" );

            GuiSkin skin = guiManager.getSkin();

            GuiSettings guiSettings = GuiSettings.Instance;

            skin.setSkinFont( SkinFont.Title, guiSettings.TitleFont );
            skin.setSkinFont( SkinFont.Normal, guiSettings.MainFont );
            skin.setSkinFont( SkinFont.Bold, guiSettings.MainFontBold );
            skin.setSkinFont( SkinFont.Italic, guiSettings.MainFontItalic );
            skin.setSkinFont( SkinFont.Small, guiSettings.SmallFont );
            skin.setSkinSound( SkinSound.Click, globalAudio.Click );
            skin.setSkinSound( SkinSound.Cancel, globalAudio.Cancel );
            skin.setSkinSound( SkinSound.Toggle, globalAudio.Toggle );

            Playlist titlePlaylist = new Playlist();
            titlePlaylist.add( globalAudio.TitleMusic );

            Singleton<AchievementManager>.Instance.init();

            Singleton<MusicPlayer>.Instance.setPlaylist( AudioListGlobal.TitlePlaylist, titlePlaylist );


            return true;
        }

        private bool initStageWaitForSignIn()
        {
            return GameApi.Instance.isReady();
        }

        private bool initStateLoadSettingsStart()
        {
            Singleton<Settings>.Instance.load();
            Singleton<Profile>.Instance.load();
            Singleton<SavegameManager>.Instance.init();

            return true;
        }

        private bool initStateLoadSettingsWait()
        {
            // Completes only when settings, profile and savegame data all report ready.
            return Singleton<Settings>.Instance.isReady() &&
                Singleton<Profile>.Instance.isReady() &&
                Singleton<SavegameManager>.Instance.isReady();
        }

        private bool initStageEnd()
        {
            Settings settings = Singleton<Settings>.Instance;
            settings.applyVideoSettings();
            settings.loadLanguage();
            Singleton<NameGenerator>.Instance.init( "Main/Names/names" );

            Singleton<GuiManager>.Instance.setDefaultTextColor( GuiSettings.Instance.TextColor );

            return true;
        }

        public override bool isLoaded()
        {
            return true;
        }
    }
}
