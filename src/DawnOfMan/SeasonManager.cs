/*
 * Advances the in-game year and the world state tied to it: season changes, weather and wind,
 * temperature, ambient and water sounds, entity shader transitions, and regrowth of trees and
 * harvested resources. fixedUpdate moves the time of year, detects the year wrap and season
 * changes, eases temperature, and drives shaders and the water sound. tick restores harvested tree
 * resources once their time of year passes, rolls weather, refreshes ambient sound and regrows cut
 * trees. Persistent values live in SaveState, which serialize and deserialize write as one object.
 * init must run before tick because it builds the tree event table and its pending flags.
 */
using UnityEngine;
using MeldeMex;
using System.Collections.Generic;


namespace DawnOfMan {
	
	public class SeasonManager : TransientSingleton<SeasonManager>, SelfSerializable {
		
		/// <summary>
		/// Season progress after which no new weather is rolled, and any current snow is switched
		/// straight to sun.
		/// </summary>
		private const float SeasonWeatherCutoff			= 0.85f;

		/// <summary>
		/// Together with MaxBarTemperature this sets the bar range for getTemperatureRatio: -10
		/// maps to 0, 10 to 0.5 and 30 to 1. The ratio is not clamped, so temperatures outside the
		/// range give values below 0 or above 1.
		/// </summary>
		private const float MinBarTemperature			= -10f; // celsius	
		private const float MaxBarTemperature			=  30f; // celsius	
		private const float WeatherDecisionInterval		= 200;	// seconds; this is how often there's a chance to change weather; very low values lead to choppy transitions

		private const float TemperatureTargetSpeed		= 0.1f; // increasing/decreasing celsius/day
		/// <summary>
		/// Upper bound on harvested details restored at each season start, taken oldest first.
		/// </summary>
		private const int RestoredDetailsPerSeason		= 20;
		/// <summary>
		/// A harvested detail whose nearest structure is at most this far away is dropped instead
		/// of restored.
		/// </summary>
		private const float DetailRespawnStructureDistance	= 20f;
		/// <summary>
		/// Clearance added to the half size of the nearest structure or plant before a cut tree may
		/// respawn.
		/// </summary>
		private const float TreeStructureRegrowthDistance	= 5f;

		private SfxDefinitionAmbient mAmbientSound;
		private SfxDefinitionAmbient mWaterSound;
		/// <summary>
		/// Holds one entry per gameplay parameter set whose mode is Collection or Harvesting.
		/// Indices line up with SaveState.PendingEvents.
		/// </summary>
		private RestoreHarvestedTreeEvent[] mTreeResourceEvents;
		/// <summary>
		/// Shader transition remaining, running from 1 down to 0 (see updateEntityShaders).
		/// </summary>
		private float mTransitionLeft;
		private string mTemperatureString;
		private string mSeasonName;

		private PerformanceTimer mFixedUpdateTimer		= new PerformanceTimer("SeasonManager.update()", 1);
		private PerformanceTimer mTickTimer				= new PerformanceTimer("SeasonManager.tick()", 1);

		/// <summary>
		/// The whole object is serialized. Fields outside it are rebuilt by init or are runtime
		/// caches.
		/// </summary>
		private class SaveState {
			public float		TimeOfYear				= 0f;
			/// <summary>
			/// One flag per entry of mTreeResourceEvents; true means that restore has not fired yet
			/// this year. The array stays null until generateTreeResourceEvents fills it, so a
			/// loaded array is kept.
			/// </summary>
			public bool[]		PendingEvents			= null;

			/// <summary>
			/// Null on a fresh game, so the first fixedUpdate sees a different id and runs
			/// onSeasonStart.
			/// </summary>
			public string		PreviousSeasonId		= null;

			public TextureSet	PreviousTextureSet;

			// runtime vars
			public float		TimeToWeatherDecision	= 100f;
			public float		Temperature				= 10f;
			public float		TemperatureTarget		= 10f;

			/// <summary>
			/// Queue consumed from the front by onSeasonStart.
			/// </summary>
			public List<DetailRef>	HarvestedDetails	= new List<DetailRef>();
		}
		
		private SaveState mSaveState					= new SaveState();

		/// <summary>
		/// -1 means no ambient loop slot is held. mWaterSoundSlot below uses -1 the same way.
		/// </summary>
		private int mAmbientSoundSlot					= -1;
		private int mWaterSoundSlot						= -1;

		/// <summary>
		/// Cache key for getTemperatureString. int.MaxValue makes the first call build the string.
		/// </summary>
		private int mPreviousTemperature				= int.MaxValue;


		public void initState(StartingConditions startingConditions) {
			if(startingConditions.SeasonId != null) {
				// A chosen starting season places the year at the start of that season's time
				// range.
				mSaveState.TimeOfYear		= TransientSingleton<TerrainManager>.CurrentInstance.getSeasonTimeRange(startingConditions.SeasonId).Min;
			}
		}
		
		public void init() {
			generateTreeResourceEvents();

			SeasonDefinition seasonDefinition		= TransientSingleton<TerrainManager>.CurrentInstance.getSeasonDefinition();
			
			if(seasonDefinition != null) {
				mSeasonName				= StringList.get("season_" + seasonDefinition.Id.camelCaseToLowerCase());
			}

			// The prop variation index is cast to TextureSet to pick the initial static shader.
			TransientSingleton<EntityManager>.CurrentInstance.setStaticShader((TextureSet)TransientSingleton<TerrainManager>.CurrentInstance.getVisualSetup().PropVariationIndex);
		}

		public void fixedUpdate(float timeStep, float unscaledTimeStep, int frameIndex) {
			mFixedUpdateTimer.startSample();

			// One year is 4800 units of timeStep; a step of 0.02 adds about 0.0000042. On reaching
			// 1 the time resets to exactly 0, dropping any excess, and onYearStart runs.
			mSaveState.TimeOfYear		+= timeStep / 4800f;

			if(mSaveState.TimeOfYear >= 1f) {
				mSaveState.TimeOfYear	= 0f;
				
				onYearStart();
			}

			SeasonDefinition seasonDefinition		= TransientSingleton<TerrainManager>.CurrentInstance.getSeasonDefinition();
			string seasonId							= seasonDefinition.Id;
			
			// Season changes are detected by comparing ids. The previous id is stored after
			// onSeasonStart so that method receives the old season.
			if(seasonId != mSaveState.PreviousSeasonId) {
				onSeasonStart(seasonDefinition, TransientSingleton<TerrainManager>.CurrentInstance.getSeason(mSaveState.PreviousSeasonId));
				
				mSaveState.PreviousSeasonId	= seasonId;
				mSeasonName					= StringList.get("season_" + seasonId.camelCaseToLowerCase());
			}

			updateTemperature(timeStep);
			updateEntityShaders(unscaledTimeStep, frameIndex);
			updateWaterSound();
			
			mFixedUpdateTimer.stopSample();
		}
		
		/// <summary>
		/// Weather is rolled before updateAmbientSound so that the same tick picks up the new loop.
		/// </summary>
		public void tick(float timeStep) {
			mTickTimer.startSample();
			
			updateRespawnTreeResources();
			updateWeather(timeStep);
			updateAmbientSound();
			updateTreeRegrowth(timeStep);

			mTickTimer.stopSample();
		}
		
		public void update(float timeStep) {
			TerrainManager terrainManager			= TransientSingleton<TerrainManager>.CurrentInstance;
		}

		public void updateEntityShaders(float timeStep, int frameIndex) {
			TerrainManager terrainManager			= TransientSingleton<TerrainManager>.CurrentInstance;
			VisualSetup visualSetup					= terrainManager.getVisualSetup();
			
			if(mTransitionLeft > 0f) {
				// update season transition
				mTransitionLeft						-= timeStep * (1f / 12f);
			
				TransientSingleton<EntityManager>.CurrentInstance.setTransition(1f - mTransitionLeft, frameIndex);

				if(mTransitionLeft <= 0f) {
					// end of transition
					TransientSingleton<EntityManager>.CurrentInstance.setStaticShader((TextureSet)visualSetup.PropVariationIndex);
				}
			}
		}

		public void onVisualSetupChange(TextureSet textureSet) {
			// A transition starts when the texture set changes, and always for Snow even when the
			// set is unchanged, but only if setTransitionShader accepts it. The previous set is
			// recorded either way.
			if(textureSet != mSaveState.PreviousTextureSet || textureSet == TextureSet.Snow) {
				if(TransientSingleton<EntityManager>.CurrentInstance.setTransitionShader(textureSet)) {
					mTransitionLeft			= 1f;
				}
			}

			mSaveState.PreviousTextureSet	= textureSet;
		}

		public void setWeather(Weather weather) {
			TerrainManager terrainManager		= TransientSingleton<TerrainManager>.CurrentInstance;
			
			terrainManager.setWeather(weather);
			// The ambient loop is refreshed at once instead of waiting for the next tick. setWind
			// below does the same.
			updateAmbientSound();
		}

		public void setWind(Wind wind) {
			TerrainManager terrainManager		= TransientSingleton<TerrainManager>.CurrentInstance;
			
			terrainManager.setWind(wind);
			updateAmbientSound();
		}

		private void updateWeather(float timeStep) {
			// During a disaster the countdown is held at a full interval (see the else branch), so
			// the first roll comes a full interval after the disaster ends.
			if(!TransientSingleton<DisasterManager>.CurrentInstance.isDisasterActive()) {
				TerrainManager terrainManager				= TransientSingleton<TerrainManager>.CurrentInstance;

				float seasonProgress							= getSeasonProgress();

				if(seasonProgress < SeasonWeatherCutoff) {
					if(!terrainManager.anyTransitions()) {
						// The countdown pauses while any terrain transition runs. It starts at
						// 100, so the first roll comes sooner than later ones.
						mSaveState.TimeToWeatherDecision	-= timeStep;
						
						if(mSaveState.TimeToWeatherDecision < 0) {
							// update weather
							mSaveState.TimeToWeatherDecision	+= WeatherDecisionInterval;
							
							SeasonDefinition seasonDefinition	= terrainManager.getSeasonDefinition();
							
							Weather weather						= Weather.Sunny;
							
							// Precipitation becomes snow only below 0 degrees in a season with a
							// snow setup; otherwise it is rain.
							if(Singleton<RandomGenerator>.Instance.randomBool(seasonDefinition.PrecipitationChance)) {
								if(mSaveState.Temperature < 0f && seasonDefinition.SnowSetupId != null && seasonProgress < SeasonWeatherCutoff) {
									weather						= Weather.Snowy;
								} else {
									weather						= Weather.Rainy;
								}
							}
							
							terrainManager.setWeather(weather);
							
							// this should happen after setWeather so that ambient sound can sync better
							Wind wind							= Wind.Calm;
							
							// The very windy roll happens only if the windy roll fails. With
							// WindyChance 0.3 and VeryWindyChance 0.2, very windy comes out about
							// 0.7 × 0.2 = 0.14 of the time.
							if(Singleton<RandomGenerator>.Instance.range(0f, 1f) <= seasonDefinition.WindyChance) {
								wind							= Wind.Windy;
							} else if(Singleton<RandomGenerator>.Instance.range(0f, 1f) <= seasonDefinition.VeryWindyChance) {
								wind							= Wind.VeryWindy;
							}
							
							terrainManager.setWind(wind);

							// The temperature target is rolled with each weather decision and
							// held until the next one.
							updateTemperatureTarget();
						}
					}
				} else {
					// we don't do transitions to winter weather, so if we transition to snowy it has to be an on-the-spot switch
					if(!terrainManager.isWeatherTransitioning() && terrainManager.getWeather() == Weather.Snowy) {	// don't change setWeather so it doesn't show a notice
						terrainManager.setWeather(Weather.Sunny);
					}
				}
			
			} else {
				mSaveState.TimeToWeatherDecision	= WeatherDecisionInterval;
			}
		}

		private void updateAmbientSound() {
			TerrainManager terrainManager		= TransientSingleton<TerrainManager>.CurrentInstance;

			SfxDefinitionAmbient ambientSound	= getAmbientSound(terrainManager.getWeather(), terrainManager.getWind());
			
			// The loop changes only when the selected definition differs. A null selection leaves
			// the current loop playing.
			if(mAmbientSound != ambientSound) {
				if(ambientSound != null) {
					float fadeOut					= 6f;
					// The 6-second value is both the old loop's fade-out and the new loop's fade.
					// When delaying, it is also the new loop's delay, so the two fades do not
					// overlap.
					float delay						= shouldDelayAmbientShoud(ambientSound) ? fadeOut : 0f;
					
					if(mAmbientSoundSlot != -1) {
						Singleton<SfxPlayer>.Instance.stop(mAmbientSoundSlot, AudioFlags.Fade, fadeOut);
					}
					
					mAmbientSound					= ambientSound;
					
					mAmbientSoundSlot				= Singleton<SfxPlayer>.Instance.play2D(ambientSound, AudioFlags.Loop | AudioFlags.Fade, fadeOut, delay);
				}
			}
		}

		/**
		 * If we're switching from one ambient loop to another, adding a delay between the two fades gives better feedback. However we don't want to do this when we're going to or from some sounds.
		 */
		private bool shouldDelayAmbientShoud(SfxDefinitionAmbient ambientSound) {
			// With no previous loop, or when switching to or from the primal vision loop, the new
			// loop starts without delay.
			if(mAmbientSound == null) {
				return false;
			}

			if(ambientSound == AudioList<AudioListGameAmbient>.Instance.AmbientPrimalVision || mAmbientSound == AudioList<AudioListGameAmbient>.Instance.AmbientPrimalVision) {
				return false;
			}

			return true;
		}

		private void updateTreeRegrowth(float timeStep) {
			TerrainManager terrainManager		= TransientSingleton<TerrainManager>.CurrentInstance;
			EntityManager entityManager			= TransientSingleton<EntityManager>.CurrentInstance;

			for(int i = 0; i < terrainManager.getCutTreeCount(); i++) {
				TreeRegrowthData treeRegrowth	= terrainManager.getCutTree(i);

				// Pending trees count down. When the countdown ends, a tree respawns only if
				// isFarFromStructure allows it; otherwise the countdown restarts. Trees that are
				// not pending grow by a step of timeStep divided by 1440.
				if(treeRegrowth.isPending()) {
					if(treeRegrowth.update(timeStep)) {
						if(isFarFromStructure(treeRegrowth)) {
							// reset tree
							terrainManager.respawnCutTree(i);
						} else {
							// too close to a structure; reset the countdown
							treeRegrowth.resetGrowthData();
						}
					}
				} else {
					terrainManager.growCutTree(i, timeStep / 1440f);
				}
			}
		}

		private bool isFarFromStructure(TreeRegrowthData tree) {
			Vector3 position					= tree.getTree().getPosition();

			Structure structure					= TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<Structure>(position);
			
			if(structure != null) {
				// Only the nearest structure and the nearest plant are checked. A structure with
				// half size 3 must be at least 8 away.
				float minDistance				= TreeStructureRegrowthDistance + structure.getMaxHalfSize();

				if((structure.getPosition() - position).magnitude < minDistance) {
					return false;
				}
			}

			Plant plant							= TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<Plant>(position);
			
			if(plant != null) {
				float minDistance				= TreeStructureRegrowthDistance + plant.getMaxHalfSize();

				if((plant.getPosition() - position).magnitude < minDistance) {
					return false;
				}
			}

			return true;
		}

		private void updateWaterSound() {
			Vector3 position					= TransientSingleton<GameCamera>.CurrentInstance.getPosition();
			WaterData waterData					= TransientSingleton<TerrainManager>.CurrentInstance.getWaterData(position);
			// Any water sound other than River or Lake leaves this null, which stops the current
			// water loop.
			SfxDefinitionAmbient waterSound		= null;

			switch(waterData.getWaterSound()) {
				case WaterSound.River:
					waterSound					= AudioList<AudioListGameAmbient>.Instance.WaterRiver;
					break;
				
				case WaterSound.Lake:
					waterSound					= AudioList<AudioListGameAmbient>.Instance.WaterLake;
					break;
			}

			if(mWaterSound != waterSound) {
				// change sound switch
				
				if(mWaterSound != null) {
					// stop previous
					Singleton<SfxPlayer>.Instance.stop(mWaterSoundSlot, AudioFlags.None, 1f);
					// The slot is cleared so that the volume step below is skipped when no water
					// loop is playing.
					mWaterSoundSlot					= -1;
				}

				if(waterSound != null) {
					mWaterSoundSlot					= Singleton<SfxPlayer>.Instance.play2D(waterSound, AudioFlags.Loop | AudioFlags.Fade, 1f, 0f);
				}

				mWaterSound							= waterSound;
			}
			
			if(mWaterSoundSlot != -1) {
				// Volume is the water's sound intensity times the camera-height factor, clamped to
				// 0..1.
				setVolume(mWaterSoundSlot, mWaterSound, Mathf.Clamp01(waterData.getSoundIntensity() * getHeightVolumeFactor(mWaterSound)));
			}
		}

		private float getHeightVolumeFactor(SfxDefinitionAmbient sound) {
			float height				= TransientSingleton<GameCamera>.CurrentInstance.getPosition().y - TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight();
			// Camera height above the water maps 8 to factor 0 and 30 to factor 1. At a height of
			// 19 the factor is 0.5, so the result lies halfway between 1 and
			// MaxHeightVolumeFactor.
			float factor				= Mathf.Clamp01((height - 8f) / (30f - 8f));

			return Mathf.Lerp(1f, sound.MaxHeightVolumeFactor, factor);
		}

		public float getTimeOfYear() {
			return mSaveState.TimeOfYear;
		}
		public void setTimeOfYear(float timeOfYear) {
			mSaveState.TimeOfYear	= timeOfYear;
			
			// The value is clamped to 0..0.99999, so a set time never lands on 1 itself.
			if(mSaveState.TimeOfYear < 0f) {
				mSaveState.TimeOfYear	= 0f;
			}
			
			if(mSaveState.TimeOfYear >= 1f) {
				mSaveState.TimeOfYear	= 0.99999f;
			}
		}

		public string getSeasonName() {
			return mSeasonName;
		}
		public string getSeasonId() {
			TerrainManager terrainManager		= TransientSingleton<TerrainManager>.CurrentInstance;

			return terrainManager.getSeasonDefinition().Id;
		}
		public float getSeasonProgress() {
			FloatRange timeRange				= TransientSingleton<TerrainManager>.CurrentInstance.getSeasonTimeRange(getSeasonId());
			
			// Progress within the current season's range: with range 0.25..0.5 and time 0.3 it is
			// 0.2. Values outside the range are clamped.
			return Mathf.Clamp01((getTimeOfYear() - timeRange.Min) / (timeRange.Max - timeRange.Min));
		}
		
		public override void destroy() {
			base.destroy();
		}
		
		private void generateTreeResourceEvents() {
			TerrainManager terrainManager		= TransientSingleton<TerrainManager>.CurrentInstance;
			List<RestoreHarvestedTreeEvent> treeResourceEvents	= new List<RestoreHarvestedTreeEvent>();
			int prototypeCount					= terrainManager.getTreePrototypeCount();

			for(int i = 0; i < prototypeCount; i++) {
				TreePrototypeParameters treePrototypeParameters	= terrainManager.getTreePrototype(i);
				
				addTreeEvents(i, treeResourceEvents, treePrototypeParameters.GameplayParameters);
				addTreeEvents(i, treeResourceEvents, treePrototypeParameters.SecondaryGameplayParameters);
			}
			
			mTreeResourceEvents		= treeResourceEvents.ToArray();

			// Flags are created only when none were loaded. All start true, so each restore fires
			// once when its time passes.
			if(mSaveState.PendingEvents == null) {
				mSaveState.PendingEvents		= new bool[mTreeResourceEvents.Length];

				for(int i = 0; i < mSaveState.PendingEvents.Length; i++) {
					mSaveState.PendingEvents[i]		= true;
				}
			}
		}
		
		private void addTreeEvents(int prototypeIndex, List<RestoreHarvestedTreeEvent> treeResourceEvents, GameplayParameters gameplayParameters) {
			ProductionMode productionMode			= gameplayParameters.ProductionMode;

			if(productionMode == ProductionMode.Collection || productionMode == ProductionMode.Harvesting) { // could add here other options to have resources written to the terrain
				float timeOfYear					= 0f; // automatically available
				
				// Sets with no seasonal availability keep time 0 and restore early in each year.
				// Seasonal ones restore 0.025 after their range ends; a range ending at 0.5 gives
				// 0.525.
				if(gameplayParameters.SeasonalAvailability.Length > 0) {
					// non-zero time of year allotted; Regrowth automatically starts after SeasonalAvailability ends
					timeOfYear						= TransientSingleton<TerrainManager>.CurrentInstance.getSeasonTimeRange(gameplayParameters.SeasonalAvailability).Max + 0.025f;
				}

				treeResourceEvents.Add(new RestoreHarvestedTreeEvent(prototypeIndex, timeOfYear));
			}
		}
		
		public void updateRespawnTreeResources() {
			TerrainManager terrainManager			= TransientSingleton<TerrainManager>.CurrentInstance;
			
			for(int i = 0; i < mSaveState.PendingEvents.Length; i++) {
				if(mSaveState.PendingEvents[i]) {
					RestoreHarvestedTreeEvent treeResourceEvent				= mTreeResourceEvents[i];

					// The comparison is strict, so an event at 0 fires on the first tick after
					// time moves past 0.
					if(mSaveState.TimeOfYear > treeResourceEvent.getTimeOfYear()) {
						terrainManager.restoreHarvestedTrees(treeResourceEvent.getPrototypeIndex());
						mSaveState.PendingEvents[i]							= false;
					}
				}
			}
		}
		
		public void onYearStart() {
			TransientSingleton<EntityManager>.CurrentInstance.yearTick();

			for(int i = 0; i < mSaveState.PendingEvents.Length; i++) {
				// it's a new year so we need to make these true so the they can happen
				mSaveState.PendingEvents[i]		= true;
			}

			if(TransientSingleton<EventManager>.CurrentInstance.getGameTimeElapsed() > 1.0) {
				// first year ends one second after start; we don't want to send messages
				TransientSingleton<KnowledgeManager>.CurrentInstance.addKnowledge(StringList.get("knowledge_winter_survived"), 1, getSeasonIcon("winter"), TransientSingleton<SettlementManager>.CurrentInstance.getSettlementPositon());
			}
		}

		public void onSeasonStart(SeasonDefinition season, SeasonDefinition previousSeason) {
			for(int i = 0; i < RestoredDetailsPerSeason && mSaveState.HarvestedDetails.Count > 0; i++) {
				DetailRef detailRef						= mSaveState.HarvestedDetails[0];
				Structure structure						= TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<Structure>(detailRef.getPosition());

				// A detail is restored only if no structure is near it. Either way it leaves the
				// queue, so blocked details are not retried.
				if(structure == null || (structure.getPosition() - detailRef.getPosition()).magnitude > DetailRespawnStructureDistance) {
					TransientSingleton<TerrainManager>.CurrentInstance.addDetails(detailRef);
				}

				mSaveState.HarvestedDetails.RemoveAt(0);
			}
			
			TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();

			TransientSingleton<EntityManager>.CurrentInstance.onSeasonStart(season, previousSeason);

			// Only seasons with a positive fish boost apply it.
			if(season.FishBoost > 0f) {
				TransientSingleton<BankManager>.CurrentInstance.boostFish(season.FishBoost);
			}
		}
		
		public void serialize(Serializer serializer, SerializerState serializerState) {
			serializer.serialize(mSaveState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
			deserializer.deserialize(mSaveState, deserializerState);
		}

		/// <summary>
		/// Sounds are chosen in priority order: disaster sound, then primal vision, then rain by
		/// wind strength, then wind alone, then calm.
		/// </summary>
		public SfxDefinitionAmbient getAmbientSound(Weather weather, Wind wind) {
			SfxDefinitionAmbient disasterSound			= TransientSingleton<DisasterManager>.CurrentInstance.getAmbientSound();
			
			if(disasterSound != null) {
				return disasterSound;
			} else if(TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled()) {
				return AudioList<AudioListGameAmbient>.Instance.AmbientPrimalVision;
			} else if(wind >= Wind.VeryWindy && weather == Weather.Rainy) {
				return AudioList<AudioListGameAmbient>.Instance.AmbientRainyVeryWindy;
			} else if(wind >= Wind.Windy && weather == Weather.Rainy) {
				return AudioList<AudioListGameAmbient>.Instance.AmbientRainyWindy;
			} else if(weather == Weather.Rainy) {
				return AudioList<AudioListGameAmbient>.Instance.AmbientRainy;
			} else if(wind >= Wind.VeryWindy) {
				return AudioList<AudioListGameAmbient>.Instance.AmbientVeryWindy;
			} else if(wind >= Wind.Windy) {
				return AudioList<AudioListGameAmbient>.Instance.AmbientWindy;
			} else {
				return AudioList<AudioListGameAmbient>.Instance.AmbientCalm;
			}
		}

		public float getTemperature() {
			return mSaveState.Temperature;
		}

		public void setTemperature(float temperature) {
			mSaveState.Temperature		= temperature;
		}

		public float getTemperatureRatio() {
			return (mSaveState.Temperature - MinBarTemperature) / (MaxBarTemperature - MinBarTemperature);
		}

		public string getTemperatureString() {
			// The string is rebuilt only when the whole-degree value changes. The cast truncates
			// toward zero, so -0.7 and 0.7 both show 0.
			int temperature				= (int)mSaveState.Temperature;

			if(mPreviousTemperature != temperature) {
				mTemperatureString		= ((int)mSaveState.Temperature) + StringList.get("celsius") + " / " + ((int)mSaveState.Temperature.celsiusToFarenheight()) + StringList.get("fahrenheit");
				mPreviousTemperature	= temperature;
			}

			return mTemperatureString;
		}

		public Color getTemperatureColor() {
			// Colour bands: below 0, 0 to 10, 10 to 20, and 20 or above.
			if(mSaveState.Temperature < 0f) {
				return GuiSettings.Instance.BarNeutral;
			} else if(mSaveState.Temperature < 10f) {
				return GuiSettings.Instance.BarBlue;
			} else if(mSaveState.Temperature < 20f) {
				return GuiSettings.Instance.BarYellow;
			} else {
				return GuiSettings.Instance.BarOrange;
			}
		}

		public void updateTemperature(float timeStep) {
			float difference					= mSaveState.TemperatureTarget - mSaveState.Temperature;

			if(difference >= 0f) {
				// Temperature moves toward the target by at most TemperatureTargetSpeed × timeStep
				// and never overshoots. With current 10, target 12 and timeStep 5, it moves by
				// 0.5.
				mSaveState.Temperature			+= Mathf.Min(difference, TemperatureTargetSpeed * timeStep);
			} else {
				mSaveState.Temperature			+= Mathf.Max(difference, -TemperatureTargetSpeed * timeStep);
			}
		}

		public void updateTemperatureTarget() {
			SeasonDefinition seasonDefinition	= TransientSingleton<TerrainManager>.CurrentInstance.getSeasonDefinition();

			float a								= Singleton<RandomGenerator>.Instance.range(seasonDefinition.MinTemperature, seasonDefinition.MaxTemperature);
			float b								= Singleton<RandomGenerator>.Instance.range(seasonDefinition.MinTemperature, seasonDefinition.MaxTemperature);

			// Averaging two uniform rolls favours the middle of the range. For a range of 0 to 20
			// the mean stays 10, but values near 0 or 20 become rarer.
			mSaveState.TemperatureTarget		= (a + b) * 0.5f;
		}

		public void harvestDetail(DetailRef detailRef) {
			TransientSingleton<TerrainManager>.CurrentInstance.removeDetails(detailRef);
			// The detail is queued for restoration by onSeasonStart and removed from the selection
			// so the selection does not keep a detail that is gone.
			mSaveState.HarvestedDetails.Add(detailRef);

			if(TransientSingleton<Selection>.CurrentInstance.isSelected(detailRef)) {
				TransientSingleton<Selection>.CurrentInstance.remove(detailRef);
			}
		}
		
		private void setVolume(int slotIndex, SfxDefinition definition, float volume) {
			// Volume is set only while the slot still plays this same definition.
			if(slotIndex != -1 && Singleton<SfxPlayer>.Instance.isSlotPlaying(slotIndex, definition)) {
				Singleton<SfxPlayer>.Instance.setVolume(slotIndex, volume);
			}
		}

		public static Texture2D getSeasonIcon(string id) {
			// The icon path is built from the id after camelCaseToLowerCase, as the season name
			// keys are.
			return ResourceUtil.load<Texture2D>("Main/Icons/icon_season_" + id.camelCaseToLowerCase());
		}
	}
}
