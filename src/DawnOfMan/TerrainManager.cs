/*
 * Builds the world's terrain and runs its changing look as a singleton. setScenarioParameters and
 * init must come first; init queues an ordered list of loading stages that updateLoad works
 * through. Terrain generation runs on a worker thread and is polled until it finishes, then chunk
 * components are built one per call, followed by wind, light, backdrops, props, deposits, water
 * and sky, and the final visual, weather, wind and render settings. After loading, fixedUpdate
 * picks the season from the time of year and advances four transitions (visual setup, weather,
 * render parameters, wind); each is a progress value from 0 to 1, where -1 means idle, and takes
 * about 12 time units. The nested SaveState holds everything persisted, including harvested and
 * cut trees, and the tree methods keep those lists in step with the terrain helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using MeldeMex;
using System.Threading;
using System.Xml.Serialization;

namespace DawnOfMan 
{
	public class TerrainManager : MeldeMex.TransientSingleton<TerrainManager>, SelfSerializable 
	{
		/// <summary>
		/// The shader property id is looked up once, so the water material's border texture can be
		/// set by id rather than by name.
		/// </summary>
		private static readonly int ShaderIdBorderDirectionTex = Shader.PropertyToID("_BorderDirectionTex");
		/// <summary>
		/// Holds what serialize writes and deserialize or initState fill; the loading stages read
		/// it to restore season, setup, sky, weather, wind and modified terrain content.
		/// </summary>
		private SaveState mSaveState = new SaveState();
		private ScenarioLocation mLocation;
		private SeasonDefinition mSeason;
		private VisualSetup mVisualSetup;
		private VisualSetup mPreviousVisualSetup;

		/// <summary>
		/// Filled from the environment file in setScenarioParameters; init supplies noise
		/// amplitudes and the distance height offset from the prefab parameters only where the file
		/// left them unset.
		/// </summary>
		private EnvironmentDefinition mEnvironment = new EnvironmentDefinition();
		private TerrainGenerator mTerrainGenerator;
		
		//Visual setup transition variables
		private float mVisualSetupTransition = -1;
		/// <summary>
		/// Set once the transition passes its halfway point, so splat prototypes and transition
		/// textures are swapped a single time per transition.
		/// </summary>
		private bool mSplatPrototypesUpdated;
		/// <summary>
		/// Cursor over the chunk grid for createTerrainAssets, with x advancing fastest;
		/// getLoadProgress also reads it to report chunk progress.
		/// </summary>
		private Vector2i mCurrentTerrainAsset;

		//Weather transition
		private float mWeatherTransition = -1;
		/// <summary>
		/// The weather being faded away from; it keeps Weather.Count until the first
		/// startWeatherTransition, and getPreviousWeatherCondition indexes the condition table with
		/// it.
		/// </summary>
		private Weather mPreviousWeather = Weather.Count;

		private const string WeatherEffectObjectName = "WeatherEffect";
		private WindZone mWindZone;
		/// <summary>
		/// Particle effect instance for the current weather, parented to the terrain object; null
		/// when the condition has no effect prefab.
		/// </summary>
		private GameObject mWeatherEffect;
		/// <summary>
		/// Authored emission rate of the current effect, used as the full rate when fading emission
		/// out or in during a weather transition.
		/// </summary>
		private float mWeatherEffectOriginalRate;
		/// <summary>
		/// Cleared at each weather transition start so the old effect is replaced only once, on the
		/// first step past the halfway point.
		/// </summary>
		private bool mEffectSwapDone;

		//Render parameter transition
		private float mRenderParameterTransition = -1;
		/// <summary>
		/// Fog colour and density captured from RenderSettings when a transition starts; they are
		/// the start values of the fog interpolation.
		/// </summary>
		private RenderParameters mPreviousRenderParameters;

		//Wind transition
		float mWindTransition = -1;
		Wind mPreviousWind = Wind.Count;

		/// <summary>
		/// Prefab parameters loaded in init; null until then, which getLoadProgress checks.
		/// </summary>
		private TerrainParameters mTerrainParameters;
		/// <summary>
		/// Written by the worker thread in doCreateThread; the stages after updateGenerateTerrain
		/// read it only once the thread has been seen as finished.
		/// </summary>
		private GeneratedTerrain mGeneratedTerrain;
		private GameObject mTerrainObject;
		private GameObject mParticleCollisionPlane;
		private TerrainObjectHelper mTerrainObjectHelper;
		private TreeModelHelper mTreeModelHelper;

		/// <summary>
		/// Runs createThread; updateGenerateTerrain polls IsAlive and clears the field once
		/// generation has ended.
		/// </summary>
		private Thread mWorkerThread;
		/// <summary>
		/// Stage list filled in a fixed order by init; each stage reports through its bool result,
		/// and updateGenerateTerrain and createTerrainAssets return false while their work is
		/// unfinished.
		/// </summary>
		LoadingStages mLoadingStages = new LoadingStages();

		PropModelHelper mPropModelHelper;
		DetailHelper mDetailHelper;
		string mEnvironmentPath;
		/// <summary>
		/// Chunk count per side; init copies it into parameters.Main.Chunks.
		/// </summary>
		int mSize;
		SkyHelper mSkyHelper;
		/// <summary>
		/// Created in init from the location's seed and shared by terrain generation, backdrops,
		/// props and deposits.
		/// </summary>
		RandomGenerator mRandom;
		Light mLight;
		Material mWaterMaterial;
		/// <summary>
		/// Textures made at runtime, such as the border direction texture; destroy releases them
		/// with the other runtime objects.
		/// </summary>
		ObjectList<Texture2D> mExtraTextures = new ObjectList<Texture2D>();

		/// <summary>
		/// Times each fixedUpdate call.
		/// </summary>
		private PerformanceTimer mTimer = new PerformanceTimer("TerrainManager.fixedUpdate()", 0);

		public TerrainManager()
		{
		}

		/// <summary>
		/// Seeds the save state from the scenario's starting conditions before loading:
		/// createTerrainAssetsStart reads SeasonId and VisualSetupId, and initWeather and initWind
		/// read Weather and Wind.
		/// </summary>
		public void initState( StartingConditions startingConditions ) {
			mSaveState.SeasonId = startingConditions.SeasonId;
			mSaveState.VisualSetupId = startingConditions.VisualSetupId;
			// A season given without an explicit visual setup takes the setup named by that
			// season.
			if (null != mSaveState.SeasonId && null == mSaveState.VisualSetupId) {
				mSaveState.VisualSetupId = getSeason( mSaveState.SeasonId ).SetupId;
			}
			mSaveState.Weather = startingConditions.Weather;
			mSaveState.Wind = startingConditions.Wind;
		}

		/// <summary>
		/// Requires setScenarioParameters first, because it uses mSize, mLocation.Seed and the
		/// deserialized environment. It loads the prefab terrain parameters, fills the environment
		/// defaults, creates the helpers and queues the loading stages.
		/// </summary>
		public void init( float detailDistance, float detailDensity )
		{

			TerrainParameters parameters = ResourceUtil.load<GameObject>( "Terrain/PrefabTerrainDefinitions" ).GetComponent<TerrainParametersEditor>().getParameters();
			// The scenario's size replaces the prefab's chunk count, so every later size
			// calculation follows the scenario.
			parameters.Main.Chunks = mSize;

			// A null list means the environment file gave no amplitudes, so the prefab's are used.
			if ( null == mEnvironment.NoiseAmplitudes ) {
				mEnvironment.NoiseAmplitudes = parameters.Heightmap.NoiseAmplitudes;
			}

			// The offset counts as unset while it still equals float.MaxValue.
			if (float.MaxValue == mEnvironment.DistanceHeightOffset) {
				mEnvironment.DistanceHeightOffset = parameters.Heightmap.DistanceHeightOffset;
			}

			mRandom = new RandomGenerator( mLocation.Seed );
			mTreeModelHelper = new TreeModelHelper();
			mTerrainObjectHelper = new TerrainObjectHelper();
			mPropModelHelper = new PropModelHelper();
			mDetailHelper = new DetailHelper();
			mSkyHelper = new SkyHelper();

			mTerrainParameters = parameters;

			// The order is a dependency chain: generation must finish before chunk assets are
			// built, mTerrainObject must exist before wind, light, props and water are parented to
			// it, trees must exist before createProps clears them, and the light and the water
			// collision plane must exist before initVisualSetup and initWeather use them.
			mLoadingStages.add( initGenerateTerrain );
			mLoadingStages.add( updateGenerateTerrain );
			mLoadingStages.add( createTerrainAssetsStart );
			mLoadingStages.add( createTerrainAssets );
			mLoadingStages.add( createTerrainAssetsEnd );
			mLoadingStages.add( createWind );
			mLoadingStages.add( createLight );
			mLoadingStages.add( createBackdrops );
			mLoadingStages.add( createProps );
			mLoadingStages.add( createDeposits );
			mLoadingStages.add( createWaterPlane );
			mLoadingStages.add( createSkydome );
			mLoadingStages.add( initVisualSetup );
			mLoadingStages.add( initWeather );
			mLoadingStages.add( initWind );
			mLoadingStages.add( initRenderParameters );
			mLoadingStages.add( initEnd );

			// Applied after the helper has been constructed above; the same values can be changed
			// later through setDetailDistance and setDetailDensity.
			mTerrainObjectHelper.setDetailDistance( detailDistance );
			mTerrainObjectHelper.setDetailDensity( detailDensity );
		}

		public void initNavigation() {
			mPropModelHelper.initNavigation();
		}

		/// <summary>
		/// Releases the helpers, the runtime material and textures, and the terrain root;
		/// destroying the root also takes its child objects such as the wind zone, light, water
		/// plane and weather effect.
		/// </summary>
		public override void destroy() {
			base.destroy();

			mTreeModelHelper.destroy();
			mPropModelHelper.destroy();
			mTerrainObjectHelper.destroy();
			mExtraTextures.destroy();
			mSkyHelper.destroy();
			GameObject.Destroy(mWaterMaterial);
			GameObject.Destroy(mTerrainObject);
			GameObject.Destroy(mParticleCollisionPlane);
			mTerrainObject = null;
		}


		/// <summary>
		/// Chooses the season first, which may start a visual setup transition and with it a render
		/// parameter transition, then advances every transition that is running, counts down any
		/// pending switch to the snow setup, and finally advances the wind transition.
		/// </summary>
		public void fixedUpdate( float timeStep, float timeOfYear )
		{
			mTimer.startSample();

			setTimeOfYear( timeOfYear );

			if ( mVisualSetupTransition != -1 ) {
				updateVisualSetupTransition( timeStep );
			}

			if (mWeatherTransition != -1)
			{
				updateWeatherTransition( timeStep );
			}

			if (mRenderParameterTransition != -1)
			{
				updateRenderParametersTransition( timeStep );
			}

			// A positive SwitchToSnowTime is a countdown armed by checkSwitchToSnowSetup; starting
			// at 15 with a time step of 0.5 it reaches zero on the 30th step and the snow setup is
			// applied once.
			if (mSaveState.SwitchToSnowTime > 0) {
				mSaveState.SwitchToSnowTime -= timeStep;
				if (mSaveState.SwitchToSnowTime <= 0) {
					switchToSnowSetup();
				}
			}

			if (mWindTransition != -1)
			{
				updateWindTransition( timeStep );
			}

			mTimer.stopSample();
		}

		/// <summary>
		/// Keeps the weather effect placed in front of the camera on each frame update.
		/// </summary>
		public void update( float timeStep )
		{
			if (null != mWeatherEffect) {
				updateWeatherEffectPosition( mWeatherEffect );
			}
		}

		public void onGui()
		{
		}

		public void tick() 
		{
		}

		/// <summary>
		/// Must run before init; the environment file at environmentPath is deserialized into
		/// mEnvironment, which supplies the seasons and the other environment values.
		/// </summary>
		public void setScenarioParameters( string environmentPath, int size, ScenarioLocation location ) {
			mEnvironmentPath = environmentPath;
			mSize = size;
			mLocation = location;
			Deserializer.deserializePath( mEnvironmentPath, mEnvironment, new DeserializerState() );
		}

		/// <summary>
		/// Seasons are laid end to end by Duration, and the first season whose running end exceeds
		/// timeOfYear is chosen. With durations 0.25, 0.25 and 0.5, a time of 0.3 picks the second
		/// season (0.25 &lt;= 0.3 &lt; 0.5). A time at or past the total leaves the season
		/// unchanged.
		/// </summary>
		private void setTimeOfYear( float timeOfYear ) {
			int seasonCount = mEnvironment.Seasons.Length;
			float duration = 0;
			for (int i=0; i<seasonCount; i++) {
				duration += mEnvironment.Seasons[i].Duration;
				if (timeOfYear < duration) {
					setSeason( mEnvironment.Seasons[i] );
					break;
				}
			}
		}

		/// <summary>
		/// Returns the span a season covers on the same running timeline; with durations 0.25, 0.25
		/// and 0.5, the third season spans 0.5 to 1.0. An unknown id throws.
		/// </summary>
		public FloatRange getSeasonTimeRange( string seasonId ) {
			int seasonCount = mEnvironment.Seasons.Length;
			float duration = 0;
			for (int i=0; i<seasonCount; i++) {
				if (mEnvironment.Seasons[i].Id == seasonId) {
					return new FloatRange( duration, duration + mEnvironment.Seasons[i].Duration );
				}
				duration += mEnvironment.Seasons[i].Duration;
			}
			throw new Exception( "Invalid season id: " + seasonId );
		}

		/// <summary>
		/// Weather conditions that override the fog take their sky's colour; otherwise the fog uses
		/// the visual setup's horizon colour.
		/// </summary>
		private Color getCurrentFogColor() {
			WeatherCondition condition = getWeatherCondition();
			return condition.OverrideFogColor ? getSky( condition.SkyIndex ).Color : mVisualSetup.HorizonColor;
		}

		/// <summary>
		/// Shows the saved sky at once with no crossfade and marks the weather transition as
		/// finished.
		/// </summary>
		private bool initSky() {
			mSkyHelper.setSky( getSky( mSaveState.SkyIndex ).Texture );
			mWeatherTransition = -1;
			return true;
		}

		/// <summary>
		/// Last stage: applies the saved modifications on top of the freshly generated terrain,
		/// then drops those lists, since they are needed only for this restore and serialize
		/// refills them from the helpers.
		/// </summary>
		private bool initEnd() {
			mTerrainObjectHelper.onGenerationDone();

			if (mSaveState.ModifiedTreeInstances != null) {
				mTerrainObjectHelper.applyModifiedTreeInstances( mSaveState.ModifiedTreeInstances );
			}

			if (mSaveState.Layers != null) {
				mTerrainObjectHelper.applyDetailLayers( mTerrainParameters, mSaveState.Layers );
			}

			if (mSaveState.ModifiedMineables != null) {
				mPropModelHelper.applyMinables( mSaveState.ModifiedMineables );
			}

			mSaveState.ModifiedTreeInstances = null;
			mSaveState.ModifiedMineables = null;
			mSaveState.Layers = null;
			return true;
		}

		/// <summary>
		/// Compared by reference; fixedUpdate calls this on every step, so the guard keeps the
		/// visual setup transition from restarting while the season stays the same.
		/// </summary>
		private void setSeason( SeasonDefinition seasonDefinition ) {
			if (mSeason != seasonDefinition)
			{
				mSeason = seasonDefinition;

				startVisualSetupTransition( seasonDefinition.SetupId );

				// SeasonManager receives the new setup's prop variation index cast to TextureSet.
				SeasonManager.CurrentInstance.onVisualSetupChange( (TextureSet)getVisualSetup( seasonDefinition.SetupId ).PropVariationIndex );
			}
		}

		/// <summary>
		/// Choosing the current weather again does nothing; otherwise the weather and render
		/// transitions start and the snow switch may be armed.
		/// </summary>
		public void setWeather(Weather weather)
		{
			if(weather != mSaveState.Weather)
			{
				startWeatherTransition(weather);
				checkSwitchToSnowSetup();
			}
		}

		public Weather getWeather() {
			return mSaveState.Weather;
		}

		public Wind getWind() {
			return mSaveState.Wind;
		}

		public void setWind(Wind wind)
		{
			if(wind != mSaveState.Wind)
			{
				startWindTransition(wind);
			}
		}

		/// <summary>
		/// Indexes the prefab sky list directly; the index comes from a weather condition's
		/// SkyIndex or the saved SkyIndex.
		/// </summary>
		SkyPrototypeParameters getSky( int index ) {
			return mTerrainParameters.Sky.Skies[index];
		}

		/// <summary>
		/// Arms a 15-unit delay, counted down by fixedUpdate, before the season's snow setup is
		/// applied; this happens only when the new weather is snowy and the current season defines
		/// a snow setup, and a second call resets the delay to 15.
		/// </summary>
		private void checkSwitchToSnowSetup() {
			if ( getWeatherCondition().Snowy && null != mSeason.SnowSetupId ) {
				mSaveState.SwitchToSnowTime = 15;
			}
		}

		/// <summary>
		/// Starts a transition only when the snow setup differs from the current one, but tells
		/// SeasonManager about its prop variation in either case.
		/// </summary>
		private void switchToSnowSetup() {
			if (null != mSeason.SnowSetupId) {
				VisualSetup visualSetup = getVisualSetup(mSeason.SnowSetupId);
				if (visualSetup != mVisualSetup) {
					startVisualSetupTransition( mSeason.SnowSetupId );
				}
				SeasonManager.CurrentInstance.onVisualSetupChange( (TextureSet)visualSetup.PropVariationIndex );
			}
		}

		/// <summary>
		/// Places the effect 40 units ahead of and 30 units above the camera, then shifts it along
		/// Constants.Vector3Forward by the wind particle angle; a Wind value of 2 gives an angle of
		/// -40, so the shift is -40 times that vector.
		/// </summary>
		private void updateWeatherEffectPosition( GameObject weatherEffect ) {
			GameObject gameCamera = GameCamera.CurrentInstance.getCameraObject();
			weatherEffect.transform.position = gameCamera.transform.position + gameCamera.transform.forward * 40 + gameCamera.transform.up * 30 + MeldeMex.Constants.Vector3Forward * getWindParticleAngle( mSaveState.Wind );
		}

		public void updateLoad() {
			mLoadingStages.updateLoad();
		}

		public bool isLoaded() {
			return mLoadingStages.isLoaded();
		}

		/// <summary>
		/// Weights the three sources as 30% stage progress, 40% chunk progress and 30% generator
		/// progress. The chunk share uses the cursor's linear index y*chunks+x over
		/// chunks*chunks-1; with 4 chunks and cursor (2,1) that is (4+2)/15 = 0.4, adding 0.16.
		/// </summary>
		public float getLoadProgress() {
			float progress = mLoadingStages.getProgress()*0.3f;
			if (null != mTerrainParameters) {
				int chunks = mTerrainParameters.Main.Chunks;
				progress += 0.4f*((float)mCurrentTerrainAsset.y*chunks + mCurrentTerrainAsset.x)/(chunks*chunks - 1.0f);
			}

			if (null != mTerrainGenerator) {
				progress += mTerrainGenerator.getProgress()*0.3f;
			}

			return progress;
		}

		public GeneratedTerrain getTerrain() {
			return mGeneratedTerrain;
		}

		/// <summary>
		/// Entry point of the worker thread: an exception from generation goes to ErrorManager, and
		/// if reporting it throws as well, the outer handler logs that error instead, so no
		/// exception leaves the thread.
		/// </summary>
		public void createThread() {
			try {
				try {
					doCreateThread( mTerrainParameters, mEnvironment, mLocation );
				} catch ( System.Exception e ) {
					ErrorManager.setError( e );
				}
			} catch (System.Exception e) {
				Debug.LogError( e.Message + "\n" + e.StackTrace );
			}
		}

		/// <summary>
		/// Runs on the worker thread. The heightmap generator is chosen by the configured
		/// algorithm; an algorithm not listed in the switch leaves it null when passed to generate.
		/// </summary>
		public void doCreateThread( TerrainParameters terrainParameters, EnvironmentDefinition environment, ScenarioLocation location ) {

			HeightmapGenerator heightmapGenerator = null;
			switch( terrainParameters.Heightmap.Algorithm ) {
				case HeightmapAlgorithm.DiamondSquare:
					heightmapGenerator = new HeightmapGeneratorDiamondSquare();
					break;
				case HeightmapAlgorithm.Perlin:
					heightmapGenerator = new HeightmapGeneratorPerlin();
					break;
				case HeightmapAlgorithm.HexPerlin:
					heightmapGenerator = new HeightmapGeneratorHexPerlin();
					break;
			}

			// Assigned before generate runs so getLoadProgress can poll the generator's progress
			// from the main thread meanwhile.
			mTerrainGenerator = new TerrainGenerator();
			mGeneratedTerrain = mTerrainGenerator.generate( heightmapGenerator, terrainParameters, environment, location, mRandom );
		}
		
		/// <summary>
		/// Starts generation and completes at once; the next stage waits for the thread.
		/// </summary>
		private bool initGenerateTerrain() {
			mWorkerThread = new Thread( createThread );
			mWorkerThread.Start();
			return true;
		}
		
		/// <summary>
		/// Reports done only after the worker thread has ended; any existing terrain root is then
		/// destroyed, because createTerrainAssetsStart builds a new one.
		/// </summary>
		private bool updateGenerateTerrain() {
			if ( null != mWorkerThread && !mWorkerThread.IsAlive ) {
				mWorkerThread = null;
				GameObject.Destroy( mTerrainObject );
				mTerrainObject = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Resolves the visual setup and season from the saved ids, or else the first entries,
		/// builds the splat, tree and detail prototypes, and sets up the helpers on a new terrain
		/// root.
		/// </summary>
		private bool createTerrainAssetsStart() {

			int heightMapSize = mTerrainParameters.getHeightmapSize();
			int alphaMapSize = mTerrainParameters.getAlphamapSize();

			mVisualSetup = (mSaveState.VisualSetupId == null)? mTerrainParameters.VisualParameters.Setups[0] : getVisualSetup( mSaveState.VisualSetupId );
			mSeason = (mSaveState.SeasonId == null)? mEnvironment.Seasons[0] : getSeason(mSaveState.SeasonId);

			mTerrainObject = new GameObject();
			mTerrainObject.name = "Terrain";

			SplatPrototype[] splatPrototypes = mTerrainObjectHelper.createSplatPrototypes( mVisualSetup );

			mTreeModelHelper.init( mTerrainObject, mTerrainParameters.Trees );
			TreePrototype[] treePrototypes = mTreeModelHelper.createTreePrototypes();

			mDetailHelper.init();
			DetailPrototype[] detailPrototypes = mDetailHelper.createDetailPrototypes( mTerrainParameters );

			mTerrainObjectHelper.init( mTerrainObject, mTerrainParameters, splatPrototypes, treePrototypes, detailPrototypes ) ;
			mPropModelHelper.init(mTerrainObject);

			Debug.Log( "Creating terrain. Heightmap: " + heightMapSize + "x" + heightMapSize + ", Alphamap: " + alphaMapSize + "x" + alphaMapSize );

			// The alphamap seams are fused before any chunk component is built from the alphamap
			// in the next stage.
			fuseAlphas( mGeneratedTerrain.getAlphamap(), mTerrainParameters.Alphamap.getChunkSize() );

			return true;
		}
		
		/// <summary>
		/// Builds one chunk component per call in row order. With 2 chunks the cursor goes (0,0),
		/// (1,0), (0,1), (1,1) and then (0,2), so the fourth call returns true.
		/// </summary>
		private bool createTerrainAssets() {

			int chunks = mTerrainParameters.Main.Chunks;

			mTerrainObjectHelper.initComponent( mCurrentTerrainAsset, mGeneratedTerrain );

			mCurrentTerrainAsset.x++;
			if ( mCurrentTerrainAsset.x == chunks ) {
				mCurrentTerrainAsset.x = 0;
				mCurrentTerrainAsset.y++;
			}

			return mCurrentTerrainAsset.y >= chunks;
		}
		
		/// <summary>
		/// Neighbours can be linked only after every chunk exists.
		/// </summary>
		private bool createTerrainAssetsEnd() {
			mTerrainObjectHelper.initTerrainNeighbours();
			return true;
		}
		
		/// <summary>
		/// The wind zone is centred on the terrain and its radius equals the terrain width; the
		/// starting strength and turbulence are placeholders until initWind applies the saved wind.
		/// </summary>
		private bool createWind() {

			GameObject windGameObject = new GameObject();
			windGameObject.name = "Wind Zone";
			mWindZone = windGameObject.AddComponent<WindZone>();
			mWindZone.radius = mTerrainParameters.Main.getTerrainSize().x;
			mWindZone.transform.position = mTerrainParameters.Main.getTerrainSize()*0.5f;
			mWindZone.windMain = 0.2f;
			mWindZone.windTurbulence = 0.05f;
			mWindZone.transform.SetParent(mTerrainObject.transform, worldPositionStays:true);

			return true;
		}

		/// <summary>
		/// At each chunk boundary column, x = multiples of the chunk size, every layer weight of
		/// the boundary texel is copied to the texels on both sides; a second pass does the same
		/// for boundary rows. With chunk size 64 and map size 128, only index 64 is a boundary, and
		/// texels 63 and 65 take its values. The array is indexed [z, x, layer].
		/// </summary>
		private void fuseAlphas(float[,,] alphamap, int chunkAlphamapSize) {
			int mapSize = alphamap.GetLength(0);
			int layers = alphamap.GetLength(2);
			
			for (int x=chunkAlphamapSize; x < mapSize; x+=chunkAlphamapSize) {
				for (int z=0; z < mapSize; z++) {
					for (int layer=0; layer<layers; layer++) {
						
						float alpha = alphamap[z,x,layer];
						
						alphamap[z,x-1,layer] = alpha;
						alphamap[z,x+1,layer] = alpha;
					}
				}
			}
			
			for (int z=chunkAlphamapSize; z<mapSize; z+=chunkAlphamapSize) {
				for (int x=0; x<mapSize; x++) {
					for (int layer=0; layer<layers; layer++) {
						
						float alpha = alphamap[z,x,layer];
						
						alphamap[z-1,x,layer] = alpha;
						alphamap[z+1,x,layer] = alpha;
					}
				}
			}
		}

		/// <summary>
		/// Clears trees and details under each prop within the larger horizontal half-extent of the
		/// bounds of the first renderer found in its children.
		/// </summary>
		private bool createProps()
		{
			mPropModelHelper.createProps( mTerrainObject, mTerrainParameters, mEnvironment, mRandom );
			List<PropData> propDatas = mPropModelHelper.getProps();
			int propCount = propDatas.Count;
			for (int i=0; i<propCount; i++) {
				GameObject propObject = propDatas[i].getGameObject();
				Vector3 extents = propObject.GetComponentInChildren<Renderer>().bounds.extents;
				Vector3 position = propObject.transform.position;
				float safeDistance = Mathf.Max(extents.x, extents.z);
				mTerrainObjectHelper.eliminateTreeInstances( position, safeDistance );
				mTerrainObjectHelper.removeDetails( position, safeDistance );
			}
		
			return true;	
		}

		/// <summary>
		/// Deposits are placed only when the environment defines any.
		/// </summary>
		private bool createDeposits()
		{
			if( mEnvironment.anyDeposits() ) {
				mPropModelHelper.createDeposits( mTerrainObject, mTerrainParameters, mEnvironment, mRandom );
			}

			return true;	
		}

		private bool createBackdrops()
		{
			mPropModelHelper.createBackdrops( mTerrainObject, mTerrainParameters, mRandom );

			return true;	
		}

		/// <summary>
		/// Covers the terrain footprint with a quad whose forward axis points down. Its height is
		/// 10% of the terrain height minus 2, so a terrain 200 high puts the water at 18.
		/// </summary>
		private bool createWaterPlane() {
			
			Vector3 terrainSize = mTerrainParameters.Main.getTerrainSize();

			GameObject waterPlane = GameObject.CreatePrimitive(PrimitiveType.Quad);
			waterPlane.name = "WaterPlane";
			waterPlane.transform.localScale = new Vector3( terrainSize.x * 1f, terrainSize.z * 1f, 1 );
			waterPlane.transform.forward = MeldeMex.Constants.Vector3Down;
			waterPlane.transform.position = new Vector3(terrainSize.x*0.5f, terrainSize.y*0.1f-2, terrainSize.z*0.5f);
			waterPlane.transform.SetParent( mTerrainObject.transform, worldPositionStays:false );
			waterPlane.layer = LayerMask.NameToLayer("WaterPlane");

			// An empty object at water level that createWeatherEffect hands to the particles as
			// their collision plane.
			mParticleCollisionPlane = new GameObject();
			mParticleCollisionPlane.name = "ParticleWaterCollision";
			mParticleCollisionPlane.transform.SetParent( mTerrainObject.transform, worldPositionStays:false );
			mParticleCollisionPlane.transform.position = waterPlane.transform.position;

			mWaterMaterial = ResourceUtil.instantiate<Material>("Terrain/Water/MaterialTerrainWater");

			// Packs each border direction into a colour: x and w are stored unchanged, while y and
			// z are mapped from -1..1 to 0..1, so a y of -0.6 becomes 0.2. With subSample at 1
			// every texel is copied.
			Vector4[,] borderDirectionTexture = mGeneratedTerrain.getBorderDirectionTexture();
			int subSample = 1;
			int borderDirectionTextureSize = borderDirectionTexture.GetLength(0)/subSample;
			Texture2D borderDirectionTex = new Texture2D( borderDirectionTextureSize, borderDirectionTextureSize, TextureFormat.RGBAHalf, mipmap: true, linear: true );
			borderDirectionTex.name = "BorderDirectionTexture";
			mExtraTextures.add( borderDirectionTex );
			for (int x=0; x<borderDirectionTextureSize; x++) {
				for (int y=0; y<borderDirectionTextureSize; y++) {
					Vector4 direction = borderDirectionTexture[x*subSample,y*subSample];
					Color color = new Color(direction.x, direction.y*0.5f + 0.5f, direction.z*0.5f + 0.5f, direction.w );
					borderDirectionTex.SetPixel( x, y, color );
				}
			}
			// Uploads the pixels written by SetPixel; without this the material would sample stale
			// texture data.
			borderDirectionTex.Apply();

			mWaterMaterial.SetTexture( ShaderIdBorderDirectionTex, borderDirectionTex );

			Renderer renderer = waterPlane.GetComponent<Renderer>();
			renderer.material = mWaterMaterial;
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			
			return true;
		}

		private bool createSkydome()
		{
			mSkyHelper.createSkydome( mTerrainObject, mTerrainParameters );
			return true;
		}

		/// <summary>
		/// Creates the directional sun with soft shadows under the terrain root and switches
		/// ambient lighting to the trilight mode.
		/// </summary>
		private bool createLight() {
			GameObject lightObject = new GameObject();
			lightObject.transform.parent = mTerrainObject.transform;
			lightObject.name = "SunLight";
			mLight = lightObject.AddComponent<Light>();
			mLight.type = LightType.Directional;
			mLight.shadows = LightShadows.Soft;
			RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;

			initLightParameters();
			return true;
		}

		/// <summary>
		/// Keeps the light's current yaw and sets its pitch to LightAngle times the environment's
		/// SunAngleFactor, clamped to 20..90 degrees; an angle of 50 with a factor of 0.3 gives 15,
		/// which is raised to 20.
		/// </summary>
		private void initLightParameters() {
			float sunRotation = mLight.gameObject.transform.rotation.eulerAngles.y;
			mLight.gameObject.transform.rotation = Quaternion.Euler( Mathf.Clamp( mVisualSetup.LightAngle*mEnvironment.SunAngleFactor, 20, 90), sunRotation, 0 );
			mLight.color = mVisualSetup.LightColor;
			mLight.shadowStrength = mTerrainParameters.VisualParameters.ShadowStrenght;
			RenderSettings.ambientLight = mVisualSetup.LightAmbient;
		}

		/// <summary>
		/// Applies the final fog values: colour from getCurrentFogColor and density equal to
		/// scattering intensity times the weather's fog multiplier. The horizon shader colour is
		/// kept equal to the fog colour.
		/// </summary>
		private bool initRenderParameters()
		{
			Color fogColor = getCurrentFogColor();
			RenderSettings.fogColor = fogColor;
			RenderSettings.fogDensity = mVisualSetup.ScatteringIntensity * getWeatherCondition().FogMultiplier;
			Shader.SetGlobalVector( TerrainShaderIds.HorizonColor, fogColor );
			return true;
		}

		/// <summary>
		/// Ends once progress reaches 1 or more, then applies the exact final values.
		/// </summary>
		private void updateRenderParametersTransition(float timeStep)
		{
			mRenderParameterTransition += timeStep * (1 / 12.0f);
			if(mRenderParameterTransition < 1)
			{
				updateRenderParamatersInterpolation();
			}
			else
			{
				mRenderParameterTransition = -1;
				initRenderParameters();
			}
		}

		/// <summary>
		/// The target is recomputed on each step from the current setup and weather, so a change in
		/// the middle of a transition moves where it ends.
		/// </summary>
		private void updateRenderParamatersInterpolation()
		{
			float targetFogDensity = mVisualSetup.ScatteringIntensity * getWeatherCondition().FogMultiplier;
			Color fogColor = Color.Lerp(mPreviousRenderParameters.getFogColor(), getCurrentFogColor(), mRenderParameterTransition);

			RenderSettings.fogColor = fogColor;
			RenderSettings.fogDensity = Mathf.Lerp(mPreviousRenderParameters.getFogIntensity(), targetFogDensity, mRenderParameterTransition);
			Shader.SetGlobalVector(TerrainShaderIds.HorizonColor, fogColor);
		}

		public SeasonDefinition getSeasonDefinition()
		{
			return mSeason;
		}

		/// <summary>
		/// Returns null for an unknown id, unlike getVisualSetup, which throws.
		/// </summary>
		public SeasonDefinition getSeason( string id ) {
			for (int i=mEnvironment.Seasons.Length, j=0; j<i; j++) {
				if (mEnvironment.Seasons[j].Id == id) {
					return mEnvironment.Seasons[j];
				}
			}
			return null;
		}

		/// <summary>
		/// Position in the season list, or -1 when no season has the id.
		/// </summary>
		public int getSeasonIndex( string id ) {
			for (int i=mEnvironment.Seasons.Length, j=0; j<i; j++) {
				if (mEnvironment.Seasons[j].Id == id) {
					return j;
				}
			}
			return -1;
		}
		
		public int getSeasonCount()
		{
			return mEnvironment.Seasons.Length;
		}
		
		public VisualSetup getVisualSetup()
		{
			return mVisualSetup;
		}
		
		/// <summary>
		/// The condition table is indexed by the Weather enum value.
		/// </summary>
		public WeatherCondition getWeatherCondition()
		{
			return mTerrainParameters.Weather.WeatherConditions[(int)mSaveState.Weather];
		}

		public WeatherCondition getPreviousWeatherCondition()
		{
			return mTerrainParameters.Weather.WeatherConditions[(int)mPreviousWeather];
		}

		/// <summary>
		/// Linear search by id; an unknown id throws.
		/// </summary>
		public VisualSetup getVisualSetup( string id ) {
			for (int i=mTerrainParameters.VisualParameters.Setups.Length, j=0; j<i; j++) {
				if (mTerrainParameters.VisualParameters.Setups[j].Id == id) {
					return mTerrainParameters.VisualParameters.Setups[j];
				}
			}
			throw new Exception("Could not find visual setup with id: " + id);
		}

		/// <summary>
		/// Multiplies every axis of the chunk size by the chunk count, so a chunk of (256, 200,
		/// 256) with 4 chunks gives (1024, 800, 1024).
		/// </summary>
		public Vector3 getTerrainSize() {
			return mTerrainParameters.Main.ChunkSize * mTerrainParameters.Main.Chunks;
		}

		public int getHeightMapSize() {
			return mTerrainParameters.getHeightmapSize();
		}

		/// <summary>
		/// A radius of -1 means the radius comes from the bounds: the larger horizontal half-extent
		/// plus 1, with an x/z ratio for an elliptical patch. Extents of 3 in x and 2 in z give
		/// radius 4 and ratio 1.5, while an explicit radius keeps the ratio at 1. Entity nodes are
		/// snapped after flattening so they follow the new ground; details and small trees are
		/// cleared 1 unit beyond the radius.
		/// </summary>
		public void addFoundations( Bounds bounds, TerrainTexture terrainTexture = TerrainTexture.Dirt, bool flatten = true, float radius = -1.0f ) {
			float ratio = 1;
			if (radius == -1) {
				radius = Mathf.Max( bounds.extents.x, bounds.extents.z ) + 1;
				ratio = bounds.extents.x / bounds.extents.z;
			}
			if (flatten) {
				mTerrainObjectHelper.flatten( bounds );
				EntityManager.CurrentInstance.snapNodesToTerrain( bounds );
			}
			mTerrainObjectHelper.addCircularFoundations( bounds.center, radius, ratio, terrainTexture );
			mTerrainObjectHelper.removeDetails( bounds.center, radius + 1 );
			mTerrainObjectHelper.removeSmallTrees( bounds.center, radius + 1.0f, mTreeModelHelper );
		}

		/// <summary>
		/// The radius here is the larger of the x and y half-extents plus 1, and the ratio is x
		/// over z; the generated terrain is passed to the helper with them.
		/// </summary>
		public void removeFoundations( Bounds bounds ) {
			float radius = Mathf.Max( bounds.extents.x, bounds.extents.y ) + 1;
			mTerrainObjectHelper.removeCircularFoundations( bounds.center, radius, bounds.extents.x / bounds.extents.z, mGeneratedTerrain );
		}

		/// <summary>
		/// Detail density 0 clears the cell, addDetails writes 1, and anyDetails tests for more
		/// than 0.
		/// </summary>
		public void removeDetails( DetailRef detailRef ) {
			mTerrainObjectHelper.setDetail( detailRef, 0 );
		}

		public bool anyDetails( DetailRef detailRef ) {
			return mTerrainObjectHelper.getDetail( detailRef ) > 0;
		}

		public void addDetails( DetailRef detailRef ) {
			mTerrainObjectHelper.setDetail( detailRef, 1 );
		}

		public TreeRef treeCast(Ray ray)
		{
			return mTerrainObjectHelper.treeCast( ray, mTreeModelHelper );
		}

		public bool treeIntersection( Bounds bounds ) {
			return mTerrainObjectHelper.treeIntersection( bounds, mTreeModelHelper );
		}

		public DetailRef detailCast(Ray ray)
		{
			return mTerrainObjectHelper.detailCast( ray );
		}
		
		public MinableRef findMinable( Vector3 position ) {			
			// Casts straight down from 100 units above the position, so a minable is found
			// whatever the position's height.
			return mPropModelHelper.minableCast( new Ray(position + MeldeMex.Constants.Vector3Up*100, MeldeMex.Constants.Vector3Down) );
		}

		public List<MinableRef> findMinables( Vector3 position, float radius, string resourceId ) {
			return mPropModelHelper.findMinables( position, radius, resourceId );
		}

		public MinableRef minableCast( Ray ray )
		{
			return mPropModelHelper.minableCast( ray );
		}

		public int getMinableCount() {
			return mPropModelHelper.getMinables().Count;
		}

		public Minable getMinable( int index ) {
			return mPropModelHelper.getMinable( index );
		}

		public TreeRef plantTree(Vector3 worldPosition, int prototypeIndex, float scale, float rotation) {
			return mTerrainObjectHelper.addTree( worldPosition, prototypeIndex, scale, rotation, true );
		}

		public void removeTree(TreeRef treeRef)
		{
			mTerrainObjectHelper.removeTree( treeRef );
		}

		/// <summary>
		/// Removes only the first regrowth entry whose tree is equivalent to treeRef.
		/// </summary>
		private void removeCutTree(TreeRef treeRef)
		{
			for(int i=0; i<mSaveState.CutTrees.Count; i++)
			{
				if(treeRef.isEquivalent(mSaveState.CutTrees[i].getTree()))
				{
					mSaveState.CutTrees.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Throws if the tree is already removed. Any older regrowth entry for the tree is dropped,
		/// and when the tree is in the harvested list, found by its original or its swapped-in
		/// instance, that record is removed and regrowth tracks the original tree instead.
		/// </summary>
		public void cutDownTree(TreeRef tree, float regrowthTime)
		{
			if ( mTerrainObjectHelper.treeIsRemoved( tree ) ) {
				throw new Exception("Trying to cut down tree that is already cut down: " + tree);
			}
			mTerrainObjectHelper.removeTree(tree);

			removeCutTree(tree);

			int harvestedTreeIndex = findTreeIndex( mSaveState.HarvestedTrees, tree );
			if (harvestedTreeIndex >= 0) {
				tree = mSaveState.HarvestedTrees[harvestedTreeIndex].getOriginalTree();
				mSaveState.HarvestedTrees.RemoveAt( harvestedTreeIndex );
			}

			mSaveState.CutTrees.Add(new TreeRegrowthData(tree, regrowthTime));
		}

		/// <summary>
		/// Drops the harvested record matched by either its original or its swapped-in tree;
		/// nothing happens when none matches.
		/// </summary>
		public void removeHarvestedTree(TreeRef tree) {
			int harvestedTreeIndex = findTreeIndex( mSaveState.HarvestedTrees, tree );
			if (harvestedTreeIndex >= 0) {
				mSaveState.HarvestedTrees.RemoveAt( harvestedTreeIndex );
			}
		}

		/// <summary>
		/// When the prototype has a young model, a young tree is placed at the cut tree's spot and
		/// stored in the entry; otherwise the entry keeps no young tree and growCutTree grows the
		/// original directly.
		/// </summary>
		public void respawnCutTree(int cutTreeIndex)
		{
			TreeRegrowthData treeRegrowthData = mSaveState.CutTrees[cutTreeIndex];
			TreeRef originalTreeRef = treeRegrowthData.getTree();
			int youngIndex = mTreeModelHelper.getTreeModel(originalTreeRef.getTreePrototypeIndex()).getYoungIndex();
			if(youngIndex != -1)
			{
				TreeRef youngTreeRef = mTerrainObjectHelper.respawnCutTree(originalTreeRef, youngIndex);
				treeRegrowthData.setYoungTree(youngTreeRef);
			}
		}

		/// <summary>
		/// Growth has two phases: the young tree grows until it reaches height 0.5, when it is
		/// removed and growTree is called on the original with 0.5; after that the original grows
		/// until it reaches its original height and the entry is removed. Removing by index shifts
		/// later entries down for a caller looping over CutTrees.
		/// </summary>
		public void growCutTree(int cutTreeIndex, float amount)
		{
			TreeRegrowthData treeRegrowthData = mSaveState.CutTrees[cutTreeIndex];
			TreeRef originalTreeRef = treeRegrowthData.getTree();
			TreeRef youngTreeRef = treeRegrowthData.getYoungTree();

			if(youngTreeRef != null)
			{
				float currentTreeHeight = mTerrainObjectHelper.growTree(youngTreeRef, amount);
				if(currentTreeHeight >= 0.5f)
				{
					treeRegrowthData.setYoungTree(null);
					mTerrainObjectHelper.removeTree(youngTreeRef);
					mTerrainObjectHelper.growTree(originalTreeRef, 0.5f);
				}
			}
			else
			{
				float currentTreeHeight = mTerrainObjectHelper.growTree(originalTreeRef, amount);
				if(currentTreeHeight >= mTerrainObjectHelper.getOriginalTreeHeight(originalTreeRef))
				{
					mSaveState.CutTrees.RemoveAt(cutTreeIndex);
				}
			}
		}

		/// <summary>
		/// A removed young tree resets the regrowth of every entry that owns it, and the removed
		/// tree's harvested record, if any, is dropped.
		/// </summary>
		public void onSmallTreeRemoved( TreeRef tree ) {
			for (int i=0; i<mSaveState.CutTrees.Count; i++) {
				TreeRef youngTree = mSaveState.CutTrees[i].getYoungTree();
				if (null != youngTree && youngTree.isEquivalent(tree)) {
					mSaveState.CutTrees[i].resetGrowthData();
				}
			}

			int harvestedTreeIndex = findTreeIndex( mSaveState.HarvestedTrees, tree );
			if (harvestedTreeIndex >= 0) {
				mSaveState.HarvestedTrees.RemoveAt( harvestedTreeIndex );
			}
		}

		/// <summary>
		/// Matches an entry by its young tree or by its cut original; null when neither matches.
		/// </summary>
		public TreeRegrowthData findGrowthData( TreeRef tree ) {
			for (int i=0; i<mSaveState.CutTrees.Count; i++) {
				TreeRef youngTree = mSaveState.CutTrees[i].getYoungTree();
				if (null != youngTree && youngTree.isEquivalent(tree)) {
					return mSaveState.CutTrees[i];
				}
				if (mSaveState.CutTrees[i].getTree().isEquivalent(tree)) {
					return mSaveState.CutTrees[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Only trees that were not planted are recorded, so restoreHarvestedTrees can bring them
		/// back later.
		/// </summary>
		public void harvestTree(TreeRef treeRef) {

			mTerrainObjectHelper.removeTree(treeRef);
			if(!mTerrainObjectHelper.treeIsPlanted(treeRef))
			{
				mSaveState.HarvestedTrees.Add(new HarvestedTreeData(treeRef));
			}
		}

		public bool treeIsPlanted(TreeRef treeRef) {
			return mTerrainObjectHelper.treeIsPlanted( treeRef );
		}

		public float treeActionProgress(TreeRef treeRef) {
			return mTerrainObjectHelper.treeActionProgress( treeRef );
		}

		public bool treeBusy(TreeRef treeRef) {
			return mTerrainObjectHelper.treeBusy( treeRef );
		}

		public void setTreeActionProgress(TreeRef treeRef, float progress) {
			mTerrainObjectHelper.setTreeActionProgress( treeRef, progress );
		}

		public void setTreeBusy(TreeRef treeRef, bool busy) {
			mTerrainObjectHelper.setTreeBusy( treeRef, busy );
		}
		
		/// <summary>
		/// With a harvested model, that model is swapped in, the pair is recorded and the new
		/// instance is returned. Without one, the tree stays but loses its resources, is recorded
		/// alone, and null is returned.
		/// </summary>
		public TreeRef collectTree(TreeRef treeRef)
		{
			int harvestedIndex = mTreeModelHelper.getTreeModel(treeRef.getTreePrototypeIndex()).getHarvestedIndex();
			if(harvestedIndex != -1)
			{
				TreeRef swapperTreeRef = mTerrainObjectHelper.swapTree(treeRef, harvestedIndex);
				mSaveState.HarvestedTrees.Add(new HarvestedTreeData(treeRef, swapperTreeRef));
				return swapperTreeRef;
			}
			else
			{
				mTerrainObjectHelper.setTreeResources(treeRef, false);
				mSaveState.HarvestedTrees.Add(new HarvestedTreeData(treeRef));
				return null;
			}
		}

		/// <summary>
		/// Swaps in the diseased model named by the tree model and returns the new instance.
		/// </summary>
		public TreeRef diseaseTree(TreeRef treeRef) {
			int diseasedModelIndex = mTreeModelHelper.getTreeModel(treeRef.getTreePrototypeIndex()).getDiseasedIndex();
			return mTerrainObjectHelper.swapTree(treeRef, diseasedModelIndex);
		}

		/// <summary>
		/// For each record of the given prototype, a tree with height scale 0 is restored; if it
		/// had a swapped-in model, that model is removed and its action progress carried back. A
		/// tree still standing only regains its resources. The record is removed and i decremented
		/// so the next record, shifted into slot i, is not skipped.
		/// </summary>
		public void restoreHarvestedTrees(int prototypeIndex)
		{
			for(int i=0; i<mSaveState.HarvestedTrees.Count; i++)
			{
				HarvestedTreeData treeData = mSaveState.HarvestedTrees[i];
				TreeRef originalTreeRef = treeData.getOriginalTree();
				if(treeData.getOriginalTree().getTreePrototypeIndex() == prototypeIndex)
				{
					if(getTreeInstance(treeData.getOriginalTree()).heightScale == 0)
					{
						mTerrainObjectHelper.restoreTree(originalTreeRef);
						TreeRef swapperTreeRef = treeData.getSwapperTree();
						if (null != swapperTreeRef)
						{
							mTerrainObjectHelper.removeTree(swapperTreeRef);
							setTreeActionProgress(originalTreeRef, treeActionProgress(swapperTreeRef));
						}
					}
					else
					{
						mTerrainObjectHelper.setTreeResources(originalTreeRef, true);
					}
					mSaveState.HarvestedTrees.RemoveAt(i);
					i--;
				}
			}
		}

		/// <summary>
		/// True when the prototype's tree model has a harvested variant (index other than -1).
		/// </summary>
		public bool hasHarvestedModel( int prototypeIndex ) {
			return mTreeModelHelper.getTreeModel( prototypeIndex ).getHarvestedIndex() != -1;		
		}

		public bool treeIsRemoved(TreeRef treeRef)
		{
			return mTerrainObjectHelper.treeIsRemoved(treeRef);
		}
		
		public bool treeIsCuttable(TreeRef treeRef)
		{
			return mTerrainObjectHelper.treeIsCuttable(treeRef);
		}
		
		public bool treeHasResources(TreeRef treeRef)
		{
			return mTerrainObjectHelper.treeHasResources(treeRef);
		}
		
		public bool treeIsFullyGrown(TreeRef treeRef)
		{
			return mTerrainObjectHelper.treeIsFullyGrown(treeRef);
		}
		
		public int getTreePrototypeCount()
		{
			return mTerrainParameters.Trees.TreePrototypes.Length;
		}
		
		public TreePrototypeParameters getTreePrototype(int index)
		{
			return mTerrainParameters.Trees.TreePrototypes[index];
		}

		public TreePrototypeParameters[] getTreePrototypes() {
			return mTerrainParameters.Trees.TreePrototypes;
		}
		
		/// <summary>
		/// The id is lower-cased and compared with each prototype name passed through
		/// camelCaseToLowerCase; -1 when none match.
		/// </summary>
		public int findTreePrototypeIndex(string id)
		{
			string idLower = id.ToLower();
			for(int i=0; i<mTerrainParameters.Trees.TreePrototypes.Length; i++)
			{
				if(mTerrainParameters.Trees.TreePrototypes[i].Name.camelCaseToLowerCase() == idLower)
				{
					return i;
				}
			}
			return -1;
		}

		public TreeInstance getTreeInstance( TreeRef treeRef ) {
			return mTerrainObjectHelper.getTreeInstance( treeRef );
		}

		public float getOriginalTreeHeight( TreeRef treeRef ) {
			return mTerrainObjectHelper.getOriginalTreeHeight( treeRef );
		}

		public void setTreeScale( TreeRef treeRef, float widthScale, float heightScale ) {
			mTerrainObjectHelper.setTreeScale( treeRef, widthScale, heightScale );
		}

		/// <summary>
		/// The instance's prototype index is first mapped through its tree model's getIndex before
		/// the prototype list is indexed.
		/// </summary>
		public TreePrototypeParameters getTreePrototype( TreeRef treeRef )
		{
			return mTerrainParameters.Trees.TreePrototypes[mTreeModelHelper.getTreeModel(treeRef.getTreePrototypeIndex()).getIndex()];
		}

		public TreeModel getTreeModel(int i)
		{
			return mTreeModelHelper.getTreeModel(i);
		}
		
		public int getDetailPrototypeCount()
		{
			return mTerrainParameters.Details.DetailPrototypes.Length;
		}

		public DetailPrototypeParameters getDetailPrototype(int layerIndex)
		{
			return mTerrainParameters.Details.DetailPrototypes[layerIndex];
		}

		public int getDepositPrototypeCount()
		{
			return mTerrainParameters.Deposits.Prototypes.Length;
		}
		
		public DepositPrototypeParameters getDepositPrototype(int i)
		{
			return mTerrainParameters.Deposits.Prototypes[i];
		}

		public int getPropSetCount() {
			return mTerrainParameters.Props.PropSets.Length;
		}

		public PropSetParameters getPropSet(int i) {
			return mTerrainParameters.Props.PropSets[i];
		}

		/// <summary>
		/// Collects every prototype that isSimilar to this tree's prototype and searches the radius
		/// for those, keeping to trees with the same planted status.
		/// </summary>
		public List<TreeRef> findSameNearbyTrees(TreeRef treeRef, float radius)
		{
			List<int> prototypeIndices = new List<int>(16);
			TreePrototypeParameters treePrototype = mTerrainParameters.Trees.TreePrototypes[getTreeModel(treeRef.getTreePrototypeIndex()).getIndex()];
			bool isPlanted = treeIsPlanted( treeRef );
			for(int i=0; i < mTerrainParameters.Trees.TreePrototypes.Length; i++)
			{
				if(isSimilar(mTerrainParameters.Trees.TreePrototypes[i], treePrototype))
				{
					prototypeIndices.Add(i);
				}
			}
			
			return mTerrainObjectHelper.findNearbyTrees( treeRef.getPosition(), radius, prototypeIndices.ToArray(), isPlanted );
		}
		
		/// <summary>
		/// Any two cutting prototypes count as similar; otherwise the production mode and the
		/// produced resources must both be equal.
		/// </summary>
		private bool isSimilar(TreePrototypeParameters a, TreePrototypeParameters b)
		{
			if(a.GameplayParameters.ProductionMode == ProductionMode.Cutting && b.GameplayParameters.ProductionMode == ProductionMode.Cutting)
			{
				return true;
			}
			return a.GameplayParameters.ProductionMode == b.GameplayParameters.ProductionMode && a.GameplayParameters.ProducedResources == b.GameplayParameters.ProducedResources;
		}

		public void removeTrees(Vector3 position, float radius)
		{
			mTerrainObjectHelper.removeTrees( position, radius );
		}

		public List<TreeRef> findWildPlantsAndTrees(Vector3 position, float radius, int[] treeIndices)
		{
			return mTerrainObjectHelper.findWildPlantsAndTrees(position, radius, treeIndices);
		}

		public List<TreeRef> findWildPlantsAndTrees(Vector3 position, float radius, int treeIndex)
		{
			return mTerrainObjectHelper.findWildPlantsAndTrees(position, radius, new int[] {treeIndex});
		}

		public List<TreeRef> findCuttableTrees(Vector3 position, float radius)
		{
			return mTerrainObjectHelper.findCuttableTrees( position, radius, mTreeModelHelper );
		}
		
		public List<DetailRef> findSameNearbyDetails(DetailRef detailRef, float radius)
		{
			return mTerrainObjectHelper.findSameNearbyDetails(detailRef, radius);
		}

		public List<DetailRef> findDetails(Vector3 position, float radius, int detailIndex)
		{
			return mTerrainObjectHelper.findDetails( position, radius, detailIndex );
		}

		public Vector3 findNearestDetail(Vector3 position, float radius, int detailIndex)
		{
			return mTerrainObjectHelper.findNearestDetail( position, radius, detailIndex );
		}

		/// <summary>
		/// Ten percent of the chunk height minus 2; a chunk height of 200 gives 18.
		/// </summary>
		public float getWaterHeight()
		{
			return mTerrainParameters.Main.ChunkSize.y * 0.1f - 2;
		}

		public void setDetailDistance( float detailDistance ) {
			mTerrainObjectHelper.setDetailDistance( detailDistance );
		}

		public void setDetailDensity( float detailDensity ) {
			mTerrainObjectHelper.setDetailDensity( detailDensity );
		}

		/// <summary>
		/// Terrain width divided by the detail resolution; 1024 over 2048 gives cells 0.5 wide.
		/// </summary>
		public float getDetailCellSize() {
			return mTerrainParameters.Main.getTerrainSize().x / mTerrainParameters.getDetailSize();
		}

		public SeasonDefinition getCurrentSeason() {
			return mSeason;
		}

		/// <summary>
		/// Snapshots the helpers' modified trees, minables and detail layers and the current setup
		/// and season ids into the save state, then writes it.
		/// </summary>
		public void serialize(Serializer serializer, SerializerState serializerState) {
			mSaveState.ModifiedTreeInstances = mTerrainObjectHelper.getModifiedTreeInstances();
			mSaveState.ModifiedMineables = mPropModelHelper.getModifiedMinables();
			mSaveState.Layers = mTerrainObjectHelper.getDetailLayers( mTerrainParameters );
			mSaveState.VisualSetupId = mVisualSetup.Id;
			mSaveState.SeasonId = mSeason.Id;
			serializer.serialize( mSaveState, serializerState );
		}

		/// <summary>
		/// Only fills mSaveState; the values take effect when the loading stages read them.
		/// </summary>
		public void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
			deserializer.deserialize( mSaveState, deserializerState );
		}
		
		/// <summary>
		/// Returns every tree prototype whose cultivation tech matches the id; the array is empty
		/// when none does.
		/// </summary>
		public TreePrototypeParameters[] findDependentTrees( string cultivationTechId ) {
			List<TreePrototypeParameters> found = new List<TreePrototypeParameters>();
			int treeCount = mTerrainParameters.Trees.TreePrototypes.Length;
			for (int i=0; i<treeCount; i++) {
				if (mTerrainParameters.Trees.TreePrototypes[i].CultivationParameters.CultivationTech == cultivationTechId) {
					found.Add( mTerrainParameters.Trees.TreePrototypes[i] );
				}
			}

			return found.ToArray();
		}

		public void updateTerrainOclussion( Vector3 cameraPosition, Vector3 cameraDirection ) {
			mTerrainObjectHelper.updateTerrainOclussion( cameraPosition, cameraDirection );
		}

		/// <summary>
		/// Maps world x and z to the water map by scaling with map size over terrain size, then
		/// rounds and clamps. With a 512 map and 1024 terrain, x = 300.6 gives round(150.3) = 150.
		/// The map is indexed [x, z].
		/// </summary>
		public WaterData getWaterData( Vector3 position ) {
			WaterData[,] map = mGeneratedTerrain.getWaterDataMap();
			int terrainSize = map.GetLength(0);
			Vector3 size = mTerrainParameters.Main.getTerrainSize();
			int x = Mathf.Clamp( Mathf.RoundToInt(position.x * terrainSize / size.x), 0, terrainSize - 1 );
			int z = Mathf.Clamp( Mathf.RoundToInt(position.z * terrainSize / size.z), 0, terrainSize - 1 );
			return map[x,z];
		}

		public int getCutTreeCount() {
			return mSaveState.CutTrees.Count;
		}

		public TreeRegrowthData getCutTree(int i) {
			return mSaveState.CutTrees[i];
		}

		/// <summary>
		/// Creates an effect only when none exists, so the effect swapped in during a transition is
		/// kept; then shows the saved sky and sets the light for the current condition.
		/// </summary>
		bool initWeather() {
			if (null == mWeatherEffect) {
				mWeatherEffect = createWeatherEffect( mSaveState.Weather, out mWeatherEffectOriginalRate );
			}
			initSky();
			WeatherCondition condition = getWeatherCondition();
			setLightIntensity( condition.LightMultiplier, condition.SunReflectionFactor );
			return true;
		}

		/// <summary>
		/// Applies the final wind: strength from TerrainConstants.WindStrenghts by the Wind value
		/// goes to the wind zone and the shaders, and the effect's pitch is set to the wind
		/// particle angle.
		/// </summary>
		bool initWind() {
			mWindTransition = -1;
			float strength = TerrainConstants.WindStrenghts[(int)mSaveState.Wind];
			mWindZone.windMain = strength;
			Shader.SetGlobalFloat(TerrainShaderIds.WindStrength, strength);	
			
			if (null != mWeatherEffect) {
				Vector3 eulerAngles = mWeatherEffect.transform.eulerAngles;
				eulerAngles.x = getWindParticleAngle(mSaveState.Wind);
				mWeatherEffect.transform.eulerAngles = eulerAngles;
			}

			return true;
		}

		/// <summary>
		/// The previous weather is recorded and the saved sky index switched at once, while the sky
		/// helper crossfades from the old texture to the new one. A render transition starts from
		/// the current fog so fog and sky change together.
		/// </summary>
		void startWeatherTransition(Weather weather)
		{
			mPreviousWeather = mSaveState.Weather;
			mSaveState.Weather = weather;
			mEffectSwapDone = false;
			
			WeatherCondition condition = getWeatherCondition();

			mSkyHelper.setSkyTransitionInit( getSky(mSaveState.SkyIndex).Texture, getSky(condition.SkyIndex).Texture );
			mSaveState.SkyIndex = condition.SkyIndex;
			mWeatherTransition = 0;

			mPreviousRenderParameters = new RenderParameters(RenderSettings.fogColor, RenderSettings.fogDensity);
			mRenderParameterTransition = 0;
		}

		/// <summary>
		/// Past 1 the final weather state is applied; initWeather also clears the transition
		/// through initSky.
		/// </summary>
		void updateWeatherTransition(float timeStep)
		{
			mWeatherTransition += timeStep * (1 / 12.0f);		
			if(mWeatherTransition > 1)
			{
				initWeather();
				mWeatherTransition = -1;
			}
			else
			{
				updateWeatherInterpolation();
			}
		}
		
		/// <summary>
		/// Reports only weather and visual setup transitions; render and wind transitions are not
		/// included.
		/// </summary>
		public bool anyTransitions() {
			return mWeatherTransition != -1 || mVisualSetupTransition != -1;
		}

		public bool isWeatherTransitioning() {
			return mWeatherTransition != -1;
		}
		
		/// <summary>
		/// When the effect prefab changes, the old effect's emission falls as 1 - 4t and reaches
		/// zero at t = 0.25 (t = 0.125 gives half rate). Past t = 0.5 the new effect is created
		/// once and ramps up as (t - 0.5) * 2, so t = 0.75 gives half of its own authored rate.
		/// </summary>
		void updateWeatherInterpolation()
		{
			mSkyHelper.setSkyTransition( mWeatherTransition );
			
			WeatherCondition previousCondition = getPreviousWeatherCondition();
			WeatherCondition condition = getWeatherCondition();


			if (condition.EffectPrefab != previousCondition.EffectPrefab) {
				if (mWeatherTransition > 0.5f) {
					if (!mEffectSwapDone) {
						GameObject.Destroy( mWeatherEffect );
						mWeatherEffect = createWeatherEffect( mSaveState.Weather, out mWeatherEffectOriginalRate );
						mEffectSwapDone = true;
					}
					if (null != mWeatherEffect) {
						ParticleSystem ps = mWeatherEffect.GetComponentInChildren<ParticleSystem>();
						ParticleSystem.EmissionModule emission = ps.emission;
						emission.rateOverTime = Mathf.Clamp01((mWeatherTransition - 0.5f) * 2)*mWeatherEffectOriginalRate;
					}
				} else if (null != mWeatherEffect) {
					ParticleSystem ps = mWeatherEffect.GetComponentInChildren<ParticleSystem>();
					ParticleSystem.EmissionModule emission = ps.emission;
					emission.rateOverTime = Mathf.Clamp01(1-mWeatherTransition*4)*mWeatherEffectOriginalRate;
				}
			}

			// Light intensity and sun reflection are interpolated between the two conditions
			// whether or not the effect changed.
			float lightIntensity = Mathf.Lerp(previousCondition.LightMultiplier, condition.LightMultiplier, mWeatherTransition);
			float sunReflectionFactor = Mathf.Lerp(previousCondition.SunReflectionFactor, condition.SunReflectionFactor, mWeatherTransition);
			setLightIntensity(lightIntensity, sunReflectionFactor);
		}

		private void setLightIntensity( float intensity, float sunReflectionFactor ) {
			mLight.intensity = intensity;
			Shader.SetGlobalFloat( ShaderId.SunReflectionFactor, sunReflectionFactor );
		}

		/// <summary>
		/// Builds the effect for the saved weather under the terrain root, records its authored
		/// constant emission rate, and sets the water-level object as its first collision plane;
		/// with no prefab it returns null and a rate of 0.
		/// </summary>
		GameObject createWeatherEffect( Weather weather, out float emissionRate ) {
			WeatherCondition condition = getWeatherCondition();
			GameObject weatherEffect = condition.EffectPrefab;
			if (null != weatherEffect) {
				GameObject instance = GameObject.Instantiate( weatherEffect );
				instance.name = WeatherEffectObjectName + " " + mSaveState.Weather;
				instance.transform.parent = mTerrainObject.transform;
				updateWeatherEffectPosition( instance );
				ParticleSystem ps = instance.GetComponentInChildren<ParticleSystem>();
				emissionRate = ps.emission.rateOverTime.constant;
				ps.collision.SetPlane( 0, mParticleCollisionPlane.transform );
				return instance;
			}
			emissionRate = 0;
			return null;
		}

		/// <summary>
		/// Only records the wind values and starts the clock; fixedUpdate drives the change.
		/// </summary>
		void startWindTransition(Wind wind)
		{
			mPreviousWind = mSaveState.Wind;
			mSaveState.Wind = wind;
			mWindTransition = 0;
		}

		void updateWindTransition(float timeStep)
		{
			mWindTransition += timeStep * (1 / 12.0f);		
			if(mWindTransition > 1)
			{
				initWind();
				mWindTransition = -1;
			}
			else
			{
				updateWindInterpolation();
			}
		}
		
		/// <summary>
		/// Blends zone strength, shader strength and effect pitch between the previous and the new
		/// wind.
		/// </summary>
		void updateWindInterpolation()
		{
			float strenght = Mathf.Lerp(getWindStrength(mPreviousWind), getWindStrength(mSaveState.Wind), mWindTransition);

			mWindZone.windMain = strenght;

			Shader.SetGlobalFloat(TerrainShaderIds.WindStrength, strenght);


			if (null != mWeatherEffect) {
				float angle = Mathf.Lerp(getWindParticleAngle(mPreviousWind), getWindParticleAngle(mSaveState.Wind), mWindTransition);
				Vector3 eulerAngles = mWeatherEffect.transform.eulerAngles;
				eulerAngles.x = angle;
				mWeatherEffect.transform.eulerAngles = eulerAngles;
			}
		}

		/// <summary>
		/// Twenty degrees per Wind value, negated; a Wind value of 2 gives -40.
		/// </summary>
		float getWindParticleAngle(Wind wind) {
			return -(int)wind*20;
		}

		float getWindStrength(Wind wind) {
			return TerrainConstants.WindStrenghts[(int)wind];
		}

		/// <summary>
		/// Applies all final values of the current setup at once; used at load and when a visual
		/// setup transition ends.
		/// </summary>
		bool initVisualSetup()
		{
			initLightParameters();
			Shader.SetGlobalVector( TerrainShaderIds.SkyColor, mVisualSetup.SkyColor );
			Shader.SetGlobalFloat( TerrainShaderIds.GradientFactor, mVisualSetup.GradientFactor );
			Shader.SetGlobalFloat( TerrainShaderIds.GradientOffset, mVisualSetup.GradientOffset );
			GlobalFog fog = GameCamera.CurrentInstance.getCameraObject().GetComponent<GlobalFog>();
			if(fog != null)
			{
				fog.height = mVisualSetup.ScatteringHeight;
				fog.excludeFarPixels = mVisualSetup.ScatteringExcludeFarPixels;
			}

			mTerrainObjectHelper.setSeasonProperties(mVisualSetup);
			mTreeModelHelper.setVariationProperties(mVisualSetup);
			mPropModelHelper.setVariationProperties(mVisualSetup.PropVariationIndex);
			mDetailHelper.setSeasonParamaters(mVisualSetup);
			mSkyHelper.setSky( getSky(mSaveState.SkyIndex).Texture );

			return true;
		}

		/// <summary>
		/// Captures the outgoing setup, gives the helpers both setups as starting points, and
		/// starts a render transition from the current fog, since the fog target depends on the
		/// setup.
		/// </summary>
		private void startVisualSetupTransition(string setupId) {
			mPreviousVisualSetup = mVisualSetup;
			mVisualSetup = getVisualSetup(setupId);
			mVisualSetupTransition = 0;
			mSplatPrototypesUpdated = false;

			mTerrainObjectHelper.setInitialTransitionProperties( mPreviousVisualSetup, mVisualSetup );
			mTreeModelHelper.setInitialTransitionProperties( mPreviousVisualSetup, mVisualSetup );
			mPropModelHelper.setInitialTransitionProperties( mPreviousVisualSetup.PropVariationIndex, mVisualSetup.PropVariationIndex );

			mPreviousRenderParameters = new RenderParameters( RenderSettings.fogColor, RenderSettings.fogDensity );
			mRenderParameterTransition = 0;
		}
		
		/// <summary>
		/// Past 1 the target setup is applied outright and the transition stops.
		/// </summary>
		private void updateVisualSetupTransition(float timeStep) {
			mVisualSetupTransition += timeStep * (1 / 12.0f);		
			if( mVisualSetupTransition > 1) {
				initVisualSetup();
				mVisualSetupTransition = -1;
			} else {
				updateVisualSetupInterpolation();
			}
		}
		
		/// <summary>
		/// Splat textures switch once, at the halfway point, with the previous setup kept as
		/// transition textures; light, sky gradient, fog and helper parameters are interpolated on
		/// every step. The light's pitch is the interpolated angle times SunAngleFactor.
		/// </summary>
		private void updateVisualSetupInterpolation()
		{
			if( mVisualSetupTransition > 0.5f && !mSplatPrototypesUpdated ) {
				mSplatPrototypesUpdated = true;
				mTerrainObjectHelper.updateSplatPrototypes( mVisualSetup );
				mTerrainObjectHelper.setTransitionTextures( mPreviousVisualSetup );
			}
			mTerrainObjectHelper.setTransitionParameters( mPreviousVisualSetup, mVisualSetup, mVisualSetupTransition );
			mDetailHelper.setTransitionParameters( mPreviousVisualSetup, mVisualSetup, mVisualSetupTransition );

			mLight.gameObject.transform.rotation = Quaternion.Euler( Mathf.Lerp(mPreviousVisualSetup.LightAngle, mVisualSetup.LightAngle, mVisualSetupTransition) * mEnvironment.SunAngleFactor, 0, 0 );
			mLight.color = Color.Lerp( mPreviousVisualSetup.LightColor, mVisualSetup.LightColor, mVisualSetupTransition );
			mLight.shadowStrength = mTerrainParameters.VisualParameters.ShadowStrenght;
			RenderSettings.ambientLight = Color.Lerp( mPreviousVisualSetup.LightAmbient, mVisualSetup.LightAmbient, mVisualSetupTransition );
			
			Color skyColor = Color.Lerp( mPreviousVisualSetup.SkyColor, mVisualSetup.SkyColor, mVisualSetupTransition );
			
			Shader.SetGlobalVector(TerrainShaderIds.SkyColor, skyColor);
			
			float gradientFactor = Mathf.Lerp( mPreviousVisualSetup.GradientFactor, mVisualSetup.GradientFactor, mVisualSetupTransition );
			Shader.SetGlobalFloat(TerrainShaderIds.GradientFactor, gradientFactor);
			float gradientOffset = Mathf.Lerp( mPreviousVisualSetup.GradientOffset, mVisualSetup.GradientOffset, mVisualSetupTransition );
			Shader.SetGlobalFloat(TerrainShaderIds.GradientOffset, gradientOffset);

			GlobalFog fog = GameCamera.CurrentInstance.getCameraObject().GetComponent<GlobalFog>();
			if(fog != null)
			{
				fog.height = Mathf.Lerp(mPreviousVisualSetup.ScatteringHeight, mVisualSetup.ScatteringHeight, mVisualSetupTransition);
				fog.excludeFarPixels = Mathf.Lerp(mPreviousVisualSetup.ScatteringExcludeFarPixels, mVisualSetup.ScatteringExcludeFarPixels, mVisualSetupTransition);
			}

			mTreeModelHelper.setTransitionProperties( mPreviousVisualSetup, mVisualSetup, mVisualSetupTransition );
			mPropModelHelper.setTransitionProperties( mVisualSetupTransition );
		}

		public List<BankDefinition> getBanks() {
			return mGeneratedTerrain.getBanks();
		}

		public void setPropNodesActive(GameObject propObject, bool active) {
			mPropModelHelper.setPropNodesActive(propObject, active);
		}
		
		/// <summary>
		/// A record matches when either its original tree or its swapped-in tree is equivalent; -1
		/// when none does.
		/// </summary>
		public int findTreeIndex(List<HarvestedTreeData> list, TreeRef treeRef)
		{
			int size = list.Count;
			for(int i=0; i<size; i++)
			{
				HarvestedTreeData currentData = list[i];
				if(currentData.getOriginalTree().isEquivalent(treeRef))
				{
					return i;
				}
				TreeRef swapperTreeRef = currentData.getSwapperTree();
				if(swapperTreeRef != null && swapperTreeRef.isEquivalent(treeRef))
				{
					return i;
				}
			}

			return -1;
		}

		public TreeRef findOriginalTree(TreeRef tree)
		{
			int index = findTreeIndex(mSaveState.HarvestedTrees, tree);
			if (index >= 0) {
				return mSaveState.HarvestedTrees[index].getOriginalTree();
			}
			return null;
		}

		public TreeRef findTree(Vector2i chunkIndex, int instanceIndex)
		{
			return mTerrainObjectHelper.findTree(chunkIndex, instanceIndex);
		}

		/// <summary>
		/// Persisted state. The modified tree, minable and layer lists are filled only between a
		/// serialize or load and the end of loading, when initEnd clears them.
		/// </summary>
		class SaveState {
			public List<SerializableTreeInstance> ModifiedTreeInstances;
			public List<Minable> ModifiedMineables;
			public List<SerializableLayer> Layers;
			public Weather Weather;
			public Wind Wind;
			public int SkyIndex;
			public List<HarvestedTreeData> HarvestedTrees = new List<HarvestedTreeData>();
			public List<TreeRegrowthData> CutTrees = new List<TreeRegrowthData>();
			public string VisualSetupId;
			public string SeasonId;
			public float SwitchToSnowTime;
		}
	}
}
