/*
 * Runs a game session: it builds every gameplay manager, loads a new game, a saved game or a
 * scenario with saved state through an ordered list of loading stages, then drives the managers
 * each frame and tears them down on exit. The managers that make up saved state are grouped in one
 * SaveState object. That object is wrapped by the Savegame objects given to the deserializer and
 * is also handed to SavegameManager. Helper systems such as the navigation graph, time manager and
 * selection live in separate fields. init must run before any stage. The launch mode decides which
 * stages run, and fixedUpdate spreads periodic ticks across frame indices.
 */
using System;
using UnityEngine;
using MeldeMex;
using DawnOfMan;

namespace DawnOfMan
{
    public class GameStateGame : GameState
    {

        /// <summary>
        /// Scenario location plus every manager that the savegame deserializer fills in place
        /// through a Savegame wrapping this instance, and that SavegameManager receives in
        /// initGame.
        /// </summary>
        public class SaveState
        {
            public string ScenarioPath;
            public int LocationIndex;
            public EntityManager EntityManager;
            public SettlementManager SettlementManager;
            public LimitsManager LimitsManager;
            public GameCamera GameCamera;
            public TaskManager TaskManager;
            public SeasonManager SeasonManager;
            public TerrainManager TerrainManager;
            public KnowledgeManager KnowledgeManager;
            public GameStatsManager GameStatsManager;
            public BankManager BankManager;
            public FaunaManager FaunaManager;
            public EventManager EventManager;
            public MilestoneManager MilestoneManager;
            public GoalManager GoalManager;
            public GameGuiManager GameGuiManager;
            public MarkerManager MarkerManager;
            public AttackManager AttackManager;
            public DisasterManager DisasterManager;
            public DiseaseManager DiseaseManager;
            public GameModeManager GameModeManager;
            public ChartsManager ChartsManager;
            public HintManager HintManager;
            public WarningManager WarningManager;
        }

        /// <summary>
        /// Ordered list of stage callbacks built in init; each callback returns true once its step
        /// is complete. updateLoad, isLoaded and the stage share of getLoadProgress all go through
        /// it.
        /// </summary>
        private LoadingStages mLoadingStages = new LoadingStages();

        private GameParameters mGameParameters;
        private SaveState mSaveState = new SaveState();

        /// <summary>
        /// Raw save bytes stored by the file helper callback in onSaveLoaded. It is null until they
        /// arrive, and it is set back to null once they have been deserialized.
        /// </summary>
        private byte[] mSaveData;

        private Texture2D mLoadingScreen;

        private ParticleManager mParticleManager;
        private EntityTypeConstants mEntityTypeConstants;
        private Scenario mScenario;
        private NavigationGraph mNavigationGraph;
        private EntityTypeManager mEntityTypeManager;
        private Selection mSelection;
        private TimeManager mTimeManager;
        private HelpManager mHelpManager;
        private PrimalVisionManager mPrimalVisionManager;

        public GameStateGame()
        {

        }

        /// <summary>
        /// Only NewGame and NewSaveScenario copy the scenario path and location here. For LoadGame
        /// they are left to the save data that loadStageWaitLoadGame deserializes into mSaveState,
        /// and that stage runs before loadStageInitScenario reads them.
        /// </summary>
        public GameStateGame( GameParameters gameParameters )
        {
            mGameParameters = gameParameters;
            if ( gameParameters.getLaunchMode() == LaunchMode.NewGame ||
                gameParameters.getLaunchMode() == LaunchMode.NewSaveScenario )
            {
                mSaveState.ScenarioPath = gameParameters.getScenarioPath();
                mSaveState.LocationIndex = gameParameters.getLocationIndex();
            }
        }

        public override void init()
        {
            mHelpManager = new HelpManager();
            // The navigation graph must exist before the EntityManager, whose constructor takes
            // it. Likewise, EntityManager, BankManager and GameGuiManager must exist before
            // Selection is built below.
            mNavigationGraph = new NavigationGraph();
            mEntityTypeManager = new EntityTypeManager();
            mTimeManager = new TimeManager();
            mScenario = new Scenario();
            mPrimalVisionManager = new PrimalVisionManager();
		mEntityTypeConstants = new EntityTypeConstants();

            // Every SaveState manager is created here, empty. Their contents come later from the
            // stages for the chosen launch mode, either initState calls for a new game or
            // deserialized save data.
            mSaveState.WarningManager = new WarningManager();
            mSaveState.GameGuiManager = new GameGuiManager();
            mSaveState.MarkerManager = new MarkerManager();
            mSaveState.BankManager = new BankManager();
            mSaveState.FaunaManager = new FaunaManager();
            mSaveState.EventManager = new EventManager();
            mSaveState.MilestoneManager = new MilestoneManager();
            mSaveState.GoalManager = new GoalManager();
            mSaveState.EntityManager = new EntityManager( mNavigationGraph );
            mSaveState.TerrainManager = new TerrainManager();
            mSaveState.GameCamera = new GameCamera();
            mSaveState.TaskManager = new TaskManager();
            mSaveState.SettlementManager = new SettlementManager();
            mSaveState.LimitsManager = new LimitsManager();
            mSaveState.SeasonManager = new SeasonManager();
            mSaveState.KnowledgeManager = new KnowledgeManager();
            mSaveState.GameStatsManager = new GameStatsManager();
            mSaveState.AttackManager = new AttackManager();
            mSaveState.DisasterManager = new DisasterManager();
            mSaveState.DiseaseManager = new DiseaseManager();
            mSaveState.GameModeManager = new GameModeManager();
            mSaveState.ChartsManager = new ChartsManager();
            mSaveState.HintManager = new HintManager();

            // Chosen before any stage runs, so getLoadingScreen can return it for the whole load.
            mLoadingScreen = loadLoadingScreen();

            LaunchMode launchMode = mGameParameters.getLaunchMode();
            mSelection = new Selection( mSaveState.EntityManager,
                mSaveState.BankManager, mSaveState.GameGuiManager );
            mParticleManager = new ParticleManager();

            // The time manager is bound to the entity manager created just above.
            mTimeManager.init( mSaveState.EntityManager );

            // Loading stages
            if ( launchMode == LaunchMode.LoadGame )
            {
                // For LoadGame the file read is started first and the next stage waits for its
                // bytes, so the saved state is in mSaveState before any later stage uses it.
                mLoadingStages.add( loadStageInitLoadGame );
                mLoadingStages.add( loadStageWaitLoadGame );
            }
            if ( launchMode == LaunchMode.NewSaveScenario )
            {
                // A scenario that ships with saved state has that state deserialized before the
                // scenario itself loads.
                mLoadingStages.add( loadStageLoadScenarioSave );
            }

            // Shared stages follow in dependency order. The scenario comes first, then terrain,
            // then the navigation graph, which sizes itself from the terrain. Entity types follow,
            // then mode-specific state, then terrain navigation, which reads the settlement start
            // location, and finally manager init.
            mLoadingStages.add( loadStageInitScenario );
            if ( launchMode == LaunchMode.NewGame )
            {
                // Starting conditions come from the scenario just loaded and set the initial
                // terrain and season state, so this stage must follow loadStageInitScenario.
                mLoadingStages.add( initStartingConditions );
            }

            mLoadingStages.add( loadStageInitTerrain );
            mLoadingStages.add( loadStageUpdateLoadTerrain );
            mLoadingStages.add( loadStageInitNavigationGraph );
            mLoadingStages.add( loadStageUpdateLoadNavigationGraph );

            mLoadingStages.add( loadStageLoadEntityTypes );

            // New games give the settlement, camera and several other managers their initial
            // state. A NewSaveScenario gets that state from its .sav file and only sets the game
            // mode.
            if ( launchMode == LaunchMode.NewGame )
            {
                mLoadingStages.add( loadStateInitNewGame );
            }
            if ( launchMode == LaunchMode.NewSaveScenario )
            {
                mLoadingStages.add( loadStateInitNewSaveScenario );
            }

            mLoadingStages.add( loadStateInitTerrainNavigation );

            mLoadingStages.add( loadStageInitManagers );

            if ( launchMode == LaunchMode.LoadGame )
            {
                // The save name check runs only for LoadGame, after every manager has been
                // initialised.
                mLoadingStages.add( loadStageCheckSaveName );
            }

            // A new game fires new-game events and sets initial knowledge; both LoadGame and
            // NewSaveScenario fire load-game events instead.
            if ( launchMode == LaunchMode.NewGame )
            {
                mLoadingStages.add( loadStageRunNewGameEvents );
            }
            else
            {
                mLoadingStages.add( loadStageRunLoadGameEvents );
            }

            mLoadingStages.add( loadStageInitHelp );
            mLoadingStages.add( loadStageInitMusic );
            mLoadingStages.add( loadStageInitEnd );
        }

        /// <summary>
        /// Picks one of the launch parameters' screen names at random and loads it from
        /// Main/LoadingScreens. The scenario default is loaded instead when the list is null or
        /// empty, or when the chosen texture fails to load.
        /// </summary>
        private Texture2D loadLoadingScreen()
        {
            Texture2D image = null;

            string[] availableScreens = mGameParameters.getLoadingScreens();
            if ( availableScreens != null && availableScreens.Length > 0 )
            {
                image = ResourceUtil.load<Texture2D>( "Main/LoadingScreens/" + availableScreens[Singleton<RandomGenerator>.Instance.range( 0, availableScreens.Length )] );
            }

            if ( image == null )
            {
                image = ResourceUtil.load<Texture2D>( "Main/LoadingScreens/" + Scenario.DefaultLoadingScreen );
            }

            return image;
        }

        public override void destroy()
        {
            Debug.Log( "Destroying game state" );

            mSaveState.DisasterManager.destory();
            mPrimalVisionManager.destroy();
            mSaveState.GameCamera.destroy();
            mSaveState.SettlementManager.destroy();
            mSaveState.LimitsManager.destroy();
            mSaveState.TaskManager.destroy();
            mSaveState.SeasonManager.destroy();
            mSaveState.TerrainManager.destroy();
            mSaveState.KnowledgeManager.destroy();
            mSaveState.GameStatsManager.destroy();
            mSaveState.BankManager.destroy();
            mSaveState.FaunaManager.destroy();
            mSaveState.EventManager.destroy();
            mSaveState.MilestoneManager.destroy();
            mSaveState.GoalManager.destroy();
            mSaveState.GameGuiManager.destroy();
            mSaveState.MarkerManager.destroy();
            mSaveState.AttackManager.destroy();
            mSaveState.DisasterManager.destroy();
            mSaveState.DiseaseManager.destroy();
            mSaveState.GameModeManager.destroy();
            mSaveState.EntityManager.destroy();
            mSaveState.ChartsManager.destroy();
            mSaveState.HintManager.destroy();
            mSaveState.WarningManager.destroy();

            mSaveState.DisasterManager.destroy();


            mScenario.destroy();
            mEntityTypeManager.destroy();
            mTimeManager.destroy();
            mSelection.destroy();
            mParticleManager.destroy();
            mHelpManager.destroy();
            mEntityTypeConstants.destroy();

            // Once the managers are torn down, SavegameManager is told the game ended. The shared
            // GUI and audio singletons are then reset for the next state: the GUI is cleared,
            // sound effects go back to time scale 1, looping sounds stop, music is unpaused, and
            // the mixer moves to its default snapshot over one second.
            Singleton<SavegameManager>.Instance.endGame();


            Singleton<GuiManager>.Instance.clear();
            Singleton<MusicPlayer>.Instance.stop();
            Singleton<SfxPlayer>.Instance.onTimeScaleChanged( 1 );
            Singleton<SfxPlayer>.Instance.stopAllLoopingSounds();
            Singleton<MusicPlayer>.Instance.unpause();
            AudioSetup.Instance.DefaultSnapshot.TransitionTo( 1f );
        }

        /// <summary>
        /// Loads the scenario from the path and location held in mSaveState; it always finishes in
        /// a single call.
        /// </summary>
        public bool loadStageInitScenario()
        {
            mScenario.load( mSaveState.ScenarioPath, mSaveState.LocationIndex );
            return true;
        }

        /// <summary>
        /// Reads the current Scenario's starting conditions and lets the terrain and season
        /// managers set their initial state from them. It is added only for new games.
        /// </summary>
        public bool initStartingConditions()
        {
            var scenario = TransientSingleton<Scenario>.CurrentInstance;
            StartingConditions startingConditions = scenario.getStartingConditions();

            mSaveState.TerrainManager.initState( startingConditions );
            mSaveState.SeasonManager.initState( startingConditions );

            return true;
        }

        /// <summary>
        /// Terrain detail distance and density are taken from the quality settings active at this
        /// moment.
        /// </summary>
        public bool loadStageInitTerrain()
        {
            var currentQualitySettings = ExtraQualitySettingsBehaviour.Instance.getCurrent();
            mSaveState.TerrainManager.init( currentQualitySettings.DetailDistance, currentQualitySettings.DetailDensity );
            return true;
        }

        /// <summary>
        /// Polled stage: each call advances terrain loading one step and reports completion only
        /// when the terrain manager says it is loaded.
        /// </summary>
        public bool loadStageUpdateLoadTerrain()
        {
            mSaveState.TerrainManager.updateLoad();
            return mSaveState.TerrainManager.isLoaded();
        }

        /// <summary>
        /// Runs after terrain loading because the graph's extent and cell size come from the
        /// terrain and height-map sizes.
        /// </summary>
        public bool loadStageInitNavigationGraph()
        {
            initNavigationGraph();
            return true;
        }

        /// <summary>
        /// Polled like the terrain stage: each call advances graph loading, and the stage finishes
        /// only when the graph reports loaded.
        /// </summary>
        public bool loadStageUpdateLoadNavigationGraph()
        {
            mNavigationGraph.updateLoad();
            return mNavigationGraph.isLoaded();
        }

        public bool loadStageLoadEntityTypes()
        {
            mEntityTypeManager.load();
            return true;
        }

        /// <summary>
        /// Starts the file read and returns at once. Completion is signalled by onSaveLoaded
        /// storing the bytes, which the next stage waits for.
        /// </summary>
        public bool loadStageInitLoadGame()
        {
            loadGame();
            return true;
        }


        /// <summary>
        /// Returns false while no bytes have arrived. Once they have, they are deserialized into a
        /// Savegame built around mSaveState, so the managers are filled in place, and the buffer is
        /// released. A version other than 28 only shows a warning: the stage still returns true and
        /// loading continues.
        /// </summary>
        public bool loadStageWaitLoadGame()
        {
            if ( mSaveData != null )
            {
                Savegame state = new Savegame( mSaveState, null, null, 0, Era.Paleolithic, 0 );

                Deserializer.deserializeData( mSaveData, mGameParameters.getSavegameName(), state );

                mSaveData = null;

                if ( state.Version != 28 )
                {
                    ErrorManager.visualWarning( "Trying to continue old savegame. You need to start a new game." );
                }
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// The save file path is the scenario path with ".scn" replaced by ".sav", so "Maps/A.scn"
        /// becomes "Maps/A.sav". string.Replace changes every occurrence, not only the extension.
        /// </summary>
        public bool loadStageLoadScenarioSave()
        {
            Savegame state = new Savegame( mSaveState, null, null, 0, Era.Paleolithic, 0 );

            Deserializer.deserializePath( mSaveState.ScenarioPath.Replace( ".scn", ".sav" ), state );


            return true;
        }

        /// <summary>
        /// The camera starts at the settlement's start location, read through the current
        /// SettlementManager instance, so SettlementManager.initState must run first. The game mode
        /// type comes from the launch parameters.
        /// </summary>
        public bool loadStateInitNewGame()
        {
            mSaveState.SettlementManager.initState( mGameParameters.getSettlementName() );
            mSaveState.GameCamera.initState( TransientSingleton<SettlementManager>.CurrentInstance.getStartLocation() );
            mSaveState.LimitsManager.initState();
            mSaveState.EventManager.initState();
            mSaveState.MilestoneManager.initState();
            mSaveState.AttackManager.initState();
            mSaveState.DisasterManager.initState();
            mSaveState.DiseaseManager.initState();
            mSaveState.GameModeManager.initState( mGameParameters.getGameModeType() );

            return true;
        }

        /// <summary>
        /// Everything except the game mode already came from the scenario's save file in
        /// loadStageLoadScenarioSave.
        /// </summary>
        public bool loadStateInitNewSaveScenario()
        {
            mSaveState.GameModeManager.initState( mGameParameters.getGameModeType() );

            return true;
        }

        /// <summary>
        /// Builds terrain navigation, then calls deleteInnaccesible on the navigation graph with
        /// the settlement start location. That location must already have been set by
        /// loadStateInitNewGame or by deserialized save data.
        /// </summary>
        public bool loadStateInitTerrainNavigation()
        {
            mSaveState.TerrainManager.initNavigation();
            mSaveState.EntityManager.getNavigationGraph().deleteInnaccesible( TransientSingleton<SettlementManager>.CurrentInstance.getStartLocation() );

            return true;
        }

        public bool loadStageInitManagers()
        {
            // Managers are initialised only after their state is in place, whether it came from
            // initState calls or from save data; SavegameManager then receives the whole
            // SaveState.
            mSaveState.EntityManager.init();
            mSaveState.TaskManager.init();
            mSaveState.SeasonManager.init();
            mSaveState.FaunaManager.init();
            mSaveState.BankManager.init();
            mSaveState.DisasterManager.init();
            mSaveState.DiseaseManager.init();
            mSaveState.GameModeManager.init();
            mSaveState.ChartsManager.init();
            mSaveState.AttackManager.init();
            mSaveState.EventManager.init();

            Singleton<SavegameManager>.Instance.initGame( mSaveState );

            // The camera is confined to the terrain minus a 256-unit border on each side. A
            // terrain 2048 wide gives bounds from 256 to 1792 on both x and z, using the terrain's
            // x size for both axes.
            float border = 256;
            float minTerrainCoord = border;
            float maxTerrainCoord = mSaveState.TerrainManager.getTerrainSize().x - border;
            Vector3 minBounds = new Vector3( minTerrainCoord, 0, minTerrainCoord );
            Vector3 maxBounds = new Vector3( maxTerrainCoord, 0, maxTerrainCoord );

            mSaveState.GameCamera.init( minBounds, maxBounds );
            return true;
        }

        public bool loadStageRunNewGameEvents()
        {
            mSaveState.EventManager.onNewGame();
            mSaveState.KnowledgeManager.initState();

            return true;
        }

        /// <summary>
        /// Hands the loaded save's name to the game mode manager for its own check.
        /// </summary>
        public bool loadStageCheckSaveName()
        {
            mSaveState.GameModeManager.checkSaveName( mGameParameters.getSavegameName() );

            return true;
        }

        public bool loadStageRunLoadGameEvents()
        {
            mSaveState.EventManager.onLoadGame();

            return true;
        }

        /// <summary>
        /// Help setup reads the entity types loaded earlier by loadStageLoadEntityTypes.
        /// </summary>
        public bool loadStageInitHelp()
        {
            mHelpManager.init( mEntityTypeManager );
            mSaveState.HintManager.init();

            return true;
        }

        /// <summary>
        /// Builds the default game playlist by copying every clip in the game music list, while the
        /// two tension playlists are passed to the player as the list holds them. The sound-effect
        /// player is pointed at the game camera's camera component, which init and earlier stages
        /// have already set up.
        /// </summary>
        public bool loadStageInitMusic()
        {
            AudioListGameMusic musicList = AudioList<AudioListGameMusic>.Instance;
            MusicPlayer musicPlayer = Singleton<MusicPlayer>.Instance;

            Playlist defaultPlaylist = new Playlist();
            int count = musicList.GameMusic.Length;
            for ( int i = 0; i < count; ++i )
            {
                var song = musicList.GameMusic[i];
                defaultPlaylist.add( song );
            }

            musicPlayer.setPlaylist( AudioListGameMusic.GamePlaylist, defaultPlaylist );

            musicPlayer.setPlaylist( AudioListGameMusic.TensionPlaylist, musicList.TensionMusic );
            musicPlayer.setPlaylist( AudioListGameMusic.ExtremeTensionPlaylist, musicList.ExtremeTensionMusic );
            Singleton<SfxPlayer>.Instance.setCamera( TransientSingleton<GameCamera>.CurrentInstance.getCameraComponent() );

            return true;
        }

        private void createSingleTrackPlaylist()
        {
        }

        /// <summary>
        /// Final stage: installs the GUI tooltip callback and tells the entity manager the
        /// navigation graph was updated. It then initialises the game GUI and goals after every
        /// other manager is ready.
        /// </summary>
        public bool loadStageInitEnd()
        {
            Singleton<GuiManager>.Instance.setTooltipCallback( mSaveState.GameGuiManager.tooltipStringToLayout );
            
            TransientSingleton<EntityManager>.CurrentInstance.onNavigationGraphUpdated();
            mSaveState.GameGuiManager.init();
            mSaveState.GoalManager.init();

            return true;
        }

        /// <summary>
        /// Starts the game playlist with the configured silence times and unloads the
        /// loading-screen texture chosen in init.
        /// </summary>
        public override void onReady()
        {
            Singleton<MusicPlayer>.Instance.play( AudioListGameMusic.GamePlaylist,
                AudioList<AudioListGameMusic>.Instance.SilenceTime,
                AudioList<AudioListGameMusic>.Instance.InitialSilenceTime );

            Resources.UnloadAsset( mLoadingScreen );
        }

        public override void updateLoad()
        {
            mLoadingStages.updateLoad();
        }

        public override bool isLoaded()
        {
            return mLoadingStages.isLoaded();
        }

        public override float getLoadProgress()
        {
            // The progress is a 40% of the terrain, a 20% of the navigation graph
            // and a 40% of the game loading
            float progress = 0.4f * mLoadingStages.getProgress();

            // For example, half the stages done, terrain fully loaded and the graph at zero gives
            // 0.2 + 0.4 + 0 = 0.6. The null checks guard against calls made before init has
            // created these objects.
            if ( mSaveState.TerrainManager != null )
            {
                progress += mSaveState.TerrainManager.getLoadProgress() * 0.4f;
            }
            if ( mNavigationGraph != null )
            {
                progress += ( mNavigationGraph.getLoadProgress() * 0.2f );
            }
            return progress;
        }

        private void initNavigationGraph()
        {
            var terrainSize = mSaveState.TerrainManager.getTerrainSize();
            // Size * / map size -1 to ensure that the map is correctly covered
            float cellSize = 1f * terrainSize.x / ( mSaveState.TerrainManager.getHeightMapSize() - 1 );
            // With a 2048-unit terrain and a 1025-sample height map, cellSize is 2048 / 1024 = 2.
            // The 256-unit border is rounded down to a whole number of cells. A cellSize of 2
            // leaves firstCell at 256, while a cellSize of 3 gives 256 − 1 = 255. lastCell is
            // firstCell plus the width minus both borders, 256 + 2048 − 512 = 1792.
            float border = 256;
            float firstCell = border - ( border % cellSize );
            float lastCell = firstCell + terrainSize.x - ( border * 2 );
            mNavigationGraph.init( new Vector2( firstCell, firstCell ), new Vector2( lastCell, lastCell ),
                cellSize, TerrainConstants.TerrainLayerIndex, TerrainConstants.WaterPlaneLayerIndex,
                TransientSingleton<TerrainManager>.CurrentInstance.getTerrain().hasEdibleDetail );
        }

        public override bool requiresLoadingScreen()
        {
            return true;
        }

        public override void fixedUpdate( float timeStep, int frameIndex )
        {
            // Game time per step is timeStep scaled by the time manager's time scale, so it is 0
            // whenever that scale is 0.
            var timeMultiplier = mTimeManager.getTimeScale() * timeStep;

            // Camera, GUI, primal vision, navigation, selection and saving receive raw timeStep
            // and keep running even when game time is stopped.
            mSaveState.GameCamera.fixedUpdate( timeStep );
            mSaveState.GameGuiManager.fixedUpdate( timeStep );
            mPrimalVisionManager.update( timeStep );
            mNavigationGraph.update();
            mSelection.update( timeStep );
            var savegameManager = Singleton<SavegameManager>.Instance;
            savegameManager.update( timeStep );

            mSaveState.EventManager.update( timeStep, timeMultiplier );
            mSaveState.TaskManager.fixedUpdate( timeStep, timeMultiplier, frameIndex );
            mSaveState.GoalManager.update();

            mSaveState.EntityManager.fixedUpdate( timeMultiplier, frameIndex );

            // Terrain, particles, seasons and disasters advance only while game time moves.
            if ( timeMultiplier > 0 )
            {
                mSaveState.TerrainManager.fixedUpdate( timeStep, mSaveState.SeasonManager.getTimeOfYear() );
                mParticleManager.update( timeMultiplier );
                mSaveState.SeasonManager.fixedUpdate( timeMultiplier, timeStep, frameIndex );
                mSaveState.DisasterManager.update( timeMultiplier );
            }

            // Ticks receive 64 steps' worth of time: with timeStep 0.02 and time scale 2, tickTime
            // is 1.28 and tickTimeMultiplier is 2.56.
            float tickTime = timeStep * 64f;
            float tickTimeMultiplier = timeMultiplier * 64f;

            // Perf: Split logic among frames to try to maintain fps
            switch ( frameIndex )
            {
                // Each frameIndex value runs at most one subsystem's tick, and a value with no
                // case runs none. The warning and task ticks also skip while game time is stopped.
                case 0:
                    {
                        mSaveState.GameGuiManager.tick();
                    }
                    break;
                case 1:
                    {
                        mSaveState.BankManager.tick( tickTimeMultiplier );
                    }
                    break;
                case 2:
                    {
                        mSaveState.FaunaManager.tick( tickTimeMultiplier );
                    }
                    break;
                case 3:
                    {
                        if ( timeMultiplier > 0 )
                        {
                            mSaveState.WarningManager.tick( tickTime );
                        }
                    }
                    break;
                case 4:
                    {
                        mSaveState.SeasonManager.tick( tickTimeMultiplier );
                    }
                    break;
                case 5:
                    {
                        mSaveState.SettlementManager.tick( tickTimeMultiplier, tickTime );
                    }
                    break;
                case 6:
                    {
                        mSaveState.AttackManager.tick( tickTimeMultiplier );
                    }
                    break;
                case 7:
                    {
                        mSaveState.MilestoneManager.tick();
                    }
                    break;
                case 8:
                    {
                        Singleton<AchievementManager>.Instance.tick();
                    }
                    break;
                case 9:
                    {
                        mSaveState.DisasterManager.tick( tickTimeMultiplier );
                    }
                    break;
                case 10:
                    {
                        mSaveState.TerrainManager.tick();
                    }
                    break;
                case 11:
                    {
                        mSaveState.DiseaseManager.tick( tickTimeMultiplier );
                    }
                    break;
                case 12:
                    {
                        savegameManager.tick( tickTime );
                    }
                    break;
                case 13:
                    {
                        if ( timeMultiplier > 0 )
                        {
                            mSaveState.TaskManager.tick( tickTime );
                        }
                    }
                    break;
                case 14:
                    {
                        mSaveState.ChartsManager.tick( tickTimeMultiplier );
                    }
                    break;
                case 16:
                    {
                        mSaveState.MarkerManager.tick();
                    }
                    break;
                case 17:
                    {
                        mSaveState.HintManager.tick();
                    }
                    break;
                case 18:
                    {
                        Singleton<RichPresenceManager>.Instance.update();
                    }
                    break;

            }
        }

        public override void update( float timeStep )
        {
            // Per-frame updates receive the unscaled timeStep.
            mSaveState.GameGuiManager.update( timeStep );
            mSaveState.SeasonManager.update( timeStep );
            mSaveState.GameCamera.update( timeStep );
            mSaveState.TerrainManager.update( timeStep );
            mSaveState.TaskManager.update();

            // A quit request switches to the title state only when no modal GUI panel is open;
            // otherwise nothing happens this frame.
            if ( mSaveState.GameGuiManager.isQuitGameRequested() && !Singleton<GuiManager>.Instance.anyModalPanels() )
            {
                Singleton<GameManager>.Instance.setState( new GameStateTitle() );
            }
        }

        public override void onGui()
        {
            TransientSingleton<TerrainManager>.CurrentInstance.onGui();
            mSaveState.SettlementManager.onGui();
            mSaveState.EntityManager.onGui();
        }

        public override void onPostRender()
        {
            mSaveState.GameGuiManager.onPostRender();
            Singleton<SavegameManager>.Instance.onPostRender();
        }

        /// <summary>
        /// Reads the named save from the Saves folder through the platform file helper, and the
        /// result goes to onSaveLoaded.
        /// </summary>
        private void loadGame()
        {
            GameApi gameApi = GameApi.Instance;
            gameApi.getFileHelper().load( "Saves", mGameParameters.getSavegameName(), onSaveLoaded );
        }

        /// <summary>
        /// On success the bytes are stored for loadStageWaitLoadGame to pick up. On failure the
        /// callback throws, so mSaveData stays null.
        /// </summary>
        private void onSaveLoaded( FileOpResult result, byte[] data )
        {
            if ( result == FileOpResult.Success )
            {
                mSaveData = data;
            }
            else
            {
                throw new Exception( "Could not load savegame: " + mGameParameters.getSavegameName() );
            }
        }

        public override Texture2D getLoadingScreen()
        {
            return mLoadingScreen;
        }
    }
}
