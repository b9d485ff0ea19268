using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Runs settlement-wide rules each tick: domestic animal slaughter, the welfare and prestige
	/// scores, timed migrant and trader arrivals, alert sounds and the game-over check. All values
	/// that must persist live in one SaveState object, and serialize and deserialize write and read
	/// only that object. Welfare and prestige are recomputed each tick before the migrant and
	/// trader timers read them through the factor methods. Setting the alert level resets
	/// residents, rebuilds the combat positions and restarts the alert sound timer. The
	/// find-combat-position methods then read those positions.
	/// </summary>
	public class SettlementManager : TransientSingleton<SettlementManager>, SelfSerializable
	{
		class SaveState
		{
			public string SettlementName;
			/// <summary>
			/// Welfare and Prestige are recomputed every tick, so these initial values only matter
			/// before the first tick.
			/// </summary>
			public float Welfare = 0.5f;
			public float Prestige = 0f;
			public AlertLevel AlertLevel = AlertLevel.NoAlert;
			public TimeValue MigrationPeriod = new TimeValue(0, TimeUnit.Seconds);
			public int MinMigrants = 0;
			public int MaxMigrants = 0;
			/// <summary>
			/// TimeToMigrants and TimeToTrader count down to below zero and are then refilled from
			/// their period; a value of exactly 0 lets the setters seed them.
			/// </summary>
			public float TimeToMigrants = 0;
			public int MigrationDecreaseStartPopulation = 50;
			public int MigrationDecreaseHalfingPopulation = 50;
			public int BirthFactorStartPopulation = 150;
			public int BirthFactorHalfingPopulation = 100;
			public TimeValue TraderPeriod = new TimeValue(0, TimeUnit.Seconds);
			public float TimeToTrader = 0;
			public GameplayFlags GameplayFlags = GameplayFlags.None;
			public EntityTypeRef<AnimalType> ControllableAnimal;
			public Vector3 StartLocation;
			public Vector3[] CombatPositions;
		}

		SaveState mState = new SaveState();
		/// <summary>
		/// Not part of SaveState, so it is not serialized and restarts at 0 after loading.
		/// </summary>
		float mAlertSoundTimer = 0.0f;

		private const float MinAdultFemaleRatio = 1.0f / 6.0f;

		public void initState(string settlementName)
		{
			mState.SettlementName = settlementName;
			var scenarioLocation = Scenario.CurrentInstance.getLocation();
			// A scenario position of zero means none was given, so the start is searched on the
			// terrain instead; a given 2D position maps x to world x and y to world z.
			if (scenarioLocation.Position != Constants.Vector2Zero)
				mState.StartLocation = GameUtil.floorPosition(new Vector3(scenarioLocation.Position.x, 0, scenarioLocation.Position.y));
			else
				mState.StartLocation = findStartLocation();
		}

		public Vector3 getStartLocation()
		{
			return mState.StartLocation;
		}

		/// <summary>
		/// Scans a grid with 15-unit spacing over the middle half of the terrain on both axes and
		/// keeps the highest-scoring point. If no point scores above 0, the terrain centre is used.
		/// The result is moved to the nearest active navigation node.
		/// </summary>
		private Vector3 findStartLocation()
		{
			GeneratedTerrain terrain = TerrainManager.CurrentInstance.getTerrain();
			TerrainParameters terrainParameters = terrain.getParameters();
			Vector3 terrainSize = terrainParameters.Main.getTerrainSize();
			Vector3 position = terrainSize * 0.5f;

			float maxScore = 0;
			const float step = 15.0f;
			for (float x = terrainSize.x * 0.25f; x < terrainSize.x * 0.75f; x += step)
			{
				for (float z = terrainSize.z * 0.25f; z < terrainSize.z * 0.75f; z += step)
				{
					float score = evaluateStartPosition(terrain, new Vector2(x, z));
					if (score > maxScore)
					{
						position = new Vector3(x, 0, z);
						maxScore = score;
					}
				}
			}

			return EntityManager.CurrentInstance.getNavigationGraph().findNearestActiveNode(position).getPosition();
		}

		/// <summary>
		/// Points at or below height 0.1 score 0. Higher points score 1 minus the clamped excess
		/// height, plus 0.5 if one of the four points 35 units away is below 0.1. The else-if chain
		/// grants that bonus at most once. Example: height 0.3 with water to the east gives 0.8 +
		/// 0.5 = 1.3.
		/// </summary>
		float evaluateStartPosition(GeneratedTerrain terrain, Vector2 position)
		{
			const float cStartWaterLevel = 0.1f;
			float height = terrain.getHeight(position);
			if (height > cStartWaterLevel)
			{
				float score = 1.0f - Mathf.Clamp01(height - cStartWaterLevel);
				if (terrain.getHeight(position + new Vector2(35, 0)) < cStartWaterLevel) score += 0.5f;
				else if (terrain.getHeight(position + new Vector2(-35, 0)) < cStartWaterLevel) score += 0.5f;
				else if (terrain.getHeight(position + new Vector2(0, -35)) < cStartWaterLevel) score += 0.5f;
				else if (terrain.getHeight(position + new Vector2(0, 35)) < cStartWaterLevel) score += 0.5f;

				return score;
			}

			return 0;
		}

		public void updateDomesticAnimalSlaughter()
		{
			// Slaughter tasks are not created while any modal panel is open.
			if (GuiManager.Instance.anyModalPanels())
				return;

			EntityManager entityManager = EntityManager.CurrentInstance;
			List<AnimalType> animalTypes = EntityTypeManager.CurrentInstance.findTagged<AnimalType>(EntityFlags.Domestic);

			TaskManager taskManager = TaskManager.CurrentInstance;

			for (int i = 0, size = animalTypes.Count; i < size; ++i)
			{
				AnimalType animalType = animalTypes[i];

				// Don't slaughter commensal animals
				if (animalType.hasAnyFlag(EntityFlags.Commensal))
					continue;

				// Can't slaughter what we don't have
				if (EntityManager.CurrentInstance.getEntityCount(animalType, Team.Player) <= 0)
					continue;

				// Want more
				int amountToLimit = LimitsManager.CurrentInstance.getAmountToLimit(animalType);
				// A negative amountToLimit means the player has more of this animal than the
				// limit; zero or positive means none should be slaughtered.
				if (amountToLimit >= 0)
					continue;

				int maxSlaughterProtect = -amountToLimit;
				// Integer division sets how many slaughter tasks may already exist. Example: 25
				// over the limit gives 2, so a task is added while 2 or fewer exist. With fewer
				// than 10 over, the value is 0 and one task is allowed at a time. At most one new
				// task is added per animal type per call.
				maxSlaughterProtect = maxSlaughterProtect / 10;

				int numSlaughterTasks = taskManager.countTasks<TaskSlaughter>(animalType);
				if (numSlaughterTasks > maxSlaughterProtect)
					continue;

				// Get animal
				Animal animal = entityManager.findAnimalForSlaughter(animalType);
				if (animal == null)
					continue;

				taskManager.createEntityTask<TaskSlaughter>(animal);
			}
		}

		public void onGui()
		{
			if (mState.AlertLevel == AlertLevel.Alert)
			{
				Color color = GUI.color;

				// (sin + 1) * 0.5 swings the overlay alpha between 0 and 1, one cycle every 2π
				// seconds of fixed time; the previous GUI.color is restored after drawing.
				GUI.color = new Color(1, 1, 1, Mathf.Clamp01((Mathf.Sin(Time.fixedTime) + 1) * 0.5f));
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GlobalResources.getUiImage(UiImage.AlertOverlay));

				GUI.color = color;
			}
		}
		public void tick(float timeStep, float unscaledTimeStep)
		{
			updateDomesticAnimalSlaughter();
			// Welfare and prestige are refreshed before the migrant and trader updates so their
			// factors use this tick's values. The alert sound gets the unscaled step so its repeat
			// rate does not follow the game speed.
			updateWelfare();
			updatePrestige();
			updateMigrants(timeStep);
			updateTraders(timeStep);
			updateAlertSound(unscaledTimeStep);

			// CheckGameover
			if (!hasAnyGameplayFlag(GameplayFlags.DisableFailureConditions))
				checkGameOver();
		}

		/// <summary>
		/// Welfare is three parts summing to at most 1.0. A third comes from residents whose
		/// anyMinStats is false, a third from average clothing style, and 0.334 from cookable
		/// edibles per resident. Parts whose resident count is zero add nothing.
		/// </summary>
		private void updateWelfare()
		{
			EntityManager entityManager = EntityManager.CurrentInstance;
			float welfare = 0;

			// clothes
			{
				List<Entity> residents = entityManager.getTypeEntities<Resident>();
				if (residents != null)
				{
					int residentCount = residents.Count;
					if (residentCount > 0)
					{
						int ragged = 0;
						int totalStyle = 0;
						for (int i = 0; i < residentCount; ++i)
						{
							Resident resident = (Resident)residents[i];
							if (!resident.anyMinStats())
								ragged++;

							Resource clothing = resident.findResource(EntityFlags.Clothing);
							if (clothing != null)
								totalStyle += clothing.getResourceType().getAttribute(ResourceAttribute.Style);
						}

						// Example: 3 of 10 residents counted here add 0.333 * 0.3 ≈ 0.1.
						welfare += 0.333f * ragged / residentCount;

						SuperEra era = KnowledgeManager.CurrentInstance.getSuperEra();
						// In the MetalAge the same style score counts half. An average
						// style of 1 gives the full third early on, but only a sixth later.
						if (era == SuperEra.StoneAge)
							welfare += 0.333f * Mathf.Clamp01((float)totalStyle / residentCount);
						else
							welfare += 0.333f * Mathf.Clamp01((float)totalStyle / (residentCount * 2));
					}
				}
			}

			// food
			{
				int residentCount = entityManager.getResidentCount();
				if (residentCount > 0)
				{
					int numCookedEdibles = entityManager.countEntitiesWithFlags<Resource>(EntityFlags.Cookable | EntityFlags.Edible);
					// Example: 8 cookable edibles for 10 residents add 0.334 * 0.8 ≈ 0.267; more
					// edibles than residents clamp to the full 0.334.
					welfare += 0.334f * Mathf.Clamp01((float)numCookedEdibles / residentCount);
				}
			}
			mState.Welfare = welfare;
		}

		private void updatePrestige()
		{
			EntityManager entityManager = EntityManager.CurrentInstance;
			mState.Prestige = 0.0f;
			// Residents count up to 300 for 0.4, structure prestige up to 500 for 0.5, and era
			// value up to 5 for 0.1. Example: 150 residents, 250 structure prestige and era value
			// 3 give 0.2 + 0.25 + 0.06 = 0.51.
			mState.Prestige += Mathf.Clamp01((float)entityManager.getResidentCount() / 300) * 0.4f;
			mState.Prestige += Mathf.Clamp01((float)entityManager.countStructurePrestige() / 500) * 0.5f;
			mState.Prestige += Mathf.Clamp01((float)KnowledgeManager.CurrentInstance.getEra() / 5) * 0.1f;
		}

		private void updateMigrants(float timeStep)
		{
			// A MaxMigrants of 0 turns migration off entirely.
			if (mState.MaxMigrants > 0)
			{
				float migrationFactor = getMigrationFactor();

				// The countdown runs at the migration factor's speed, so a welfare below 0.25
				// (factor 0) freezes it. Without resident capacity, the timer keeps falling below
				// zero, so a group spawns as soon as capacity appears.
				mState.TimeToMigrants -= timeStep * migrationFactor;
				if (EntityManager.CurrentInstance.hasResidentCapacity() && mState.TimeToMigrants < 0)
				{
					mState.TimeToMigrants = mState.MigrationPeriod.Value;

					spawnMigrantGroup();
				}
			}
		}

		public float getPopulationMigrationFactor()
		{
			int population = EntityManager.CurrentInstance.getResidentCount();
			if (population > mState.MigrationDecreaseStartPopulation)
			{
				// Each MigrationDecreaseHalfingPopulation residents past the start population
				// halves the factor. Example: population 100 with start 50 and halving 50 gives 1
				// / 2^1 = 0.5.
				float numHalves = (float)(population - mState.MigrationDecreaseStartPopulation) / mState.MigrationDecreaseHalfingPopulation;
				return 1.0f / Mathf.Pow(2, numHalves);
			}

			return 1.0f;
		}
		public float getPopulationBirthFactor()
		{
			int population = EntityManager.CurrentInstance.getResidentCount();
			if (population > mState.BirthFactorStartPopulation)
			{
				// Same halving curve for births. Example: population 250 with start 150 and
				// halving 100 gives 0.5.
				float numHalves = (float)(population - mState.BirthFactorStartPopulation) / mState.BirthFactorHalfingPopulation;
				return 1.0f / Mathf.Pow(2, numHalves);
			}

			return 1.0f;
		}

		private void updateTraders(float timeStep)
		{
			// A zero trader period turns traders off. Unlike migration, the trader timer uses no
			// population factor and does not check resident capacity.
			if (mState.TraderPeriod.Value > 0)
			{
				float factor = 1;
				factor *= getWelfareMigrationFactor();
				factor *= getPrestigeMigrationFactor();

				mState.TimeToTrader -= timeStep * factor;
				if (mState.TimeToTrader < 0)
				{
					mState.TimeToTrader = mState.TraderPeriod.Value;

					spawnTrader();
				}
			}
		}

		private void updateAlertSound(float timeStep)
		{
			if (mState.AlertLevel != AlertLevel.NoAlert)
			{
				mAlertSoundTimer += timeStep;
				// The repeating sound only plays while the alert level is not NoAlert, once each
				// time the accumulated time passes AlertPeriod.
				if (mAlertSoundTimer > AudioList<AudioListGameUi>.Instance.AlertPeriod)
				{
					mAlertSoundTimer = 0;
					SfxPlayer.Instance.play2D(AudioList<AudioListGameUi>.Instance.AlertRepeating);
				}
			}
		}

		private void checkGameOver()
		{
			// The check is skipped while any modal panel is open. Otherwise the game-over dialog
			// is requested whenever no living adult residents remain.
			if (!GuiManager.Instance.anyModalPanels())
				if (EntityManager.CurrentInstance.getAliveAdultResidentCount() == 0)
					GameGuiManager.CurrentInstance.showGameOverDialog();
		}
		public void spawnMigrantGroup()
		{
			RandomGenerator random = RandomGenerator.Instance;

			Vector3 randomEdgePosition = generateRandomEdgePosition();

			EntityManager entityManager = EntityManager.CurrentInstance;

			// Free slots are capacity minus living residents minus pregnancies. Example: capacity
			// 30, 20 alive and 2 pregnant leave 8. With MinMigrants 3 and MaxMigrants 5, the group
			// size is drawn between 3 and 5. If only 2 slots were free, both bounds would clamp to
			// 2.
			int humanGroup = entityManager.getHumanCapacity() - entityManager.getAliveResidentCount() - entityManager.getPregnantHumanCount();
			if (humanGroup > 0)
			{
				int maxGroupSize = Mathf.Min(mState.MaxMigrants, humanGroup);
				int minGroupSize = Mathf.Min(mState.MinMigrants, maxGroupSize);

				int groupSize = random.range(minGroupSize, maxGroupSize + 1);

				HumanType humanType = EntityTypeManager.CurrentInstance.findAnyOfType<HumanType>();
				for (int i = 0; i < groupSize; ++i)
				{
					Vector3 position = GameUtil.floorPosition(randomEdgePosition + random.rangeFlatVector(3));
					Quaternion rotation = Quaternion.Euler(0, random.range(0.0f, 360.0f), 0);
					// Age and gender are drawn uniformly from every enum value below Count; each
					// migrant stands within a random flat offset of 3 around the shared edge
					// point.
					Age age = (Age)random.range(0, (int)Age.Count);
					Gender gender = (Gender)random.range(0, (int)Gender.Count);
					EntityParameters parameters = new EntityParameters(position, rotation, age, gender, null);

					entityManager.createEntity<Migrant>(humanType, parameters);
				}
				humanGroup -= groupSize;

				// ensure enough adult females
				if (humanGroup > 0)
				{
					// If slots are still free and fewer than one in six residents are adult
					// females, one extra adult female is added and counted in the arrival stat.
					float femaleRatio = (float)entityManager.getResidentCount(Gender.Female, Age.Adult) / entityManager.getResidentCount();
					if (femaleRatio < MinAdultFemaleRatio)
					{
						Vector3 position = GameUtil.floorPosition(randomEdgePosition + random.rangeFlatVector(3));
						Quaternion rotation = Quaternion.Euler(0, random.range(0.0f, 360.0f), 0);
						entityManager.createEntity<Migrant>(humanType, new EntityParameters(position, rotation, Age.Adult, Gender.Female, null));
						groupSize++;
					}
				}

				GameStatsManager.CurrentInstance.incrementStat(GameStat.MigrantsArrived, groupSize);
			}
		}

		public void spawnTrader()
		{
			Vector3 randomEdgePosition = generateRandomEdgePosition();
			this.spawnTrader(randomEdgePosition);
		}
		private void spawnTrader(Vector3 position)
		{
			// Creates one trader of random gender at the given position, then, depending on the
			// era, attaches a transport. Half the time a second trader is placed within a 2-unit
			// offset and linked to the first through setParentTrader.
			Era era = KnowledgeManager.CurrentInstance.getEra();

			EntityManager entityManager = EntityManager.CurrentInstance;
			HumanType humanType = EntityTypeManager.CurrentInstance.findAnyOfType<HumanType>();

			EntityParameters parameters = new EntityParameters(position, new Quaternion(), Age.Adult, (Gender)(RandomGenerator.Instance.randomBool() ? 0 : 1), null);
			Trader trader = entityManager.createEntityOnFloor<Trader>(humanType, parameters);

			// The era bands choose the transport: a sledge for Mesolithic through Neolithic, and a cart
			// drawn by a random draught animal for CopperAge through IronAge. Other eras get
			// a trader on foot. This depends on Era being ordered.
			if (era >= Era.Mesolithic && era <= Era.Neolithic)
			{
				// sledge

				var sledgeParameters = new EntityParameters(position, new Quaternion(), Team.Neutral);
				Transport sledge = entityManager.createEntityOnFloor<Transport>(EntityTypeConstants.CurrentInstance.getSledgeType(), sledgeParameters);
				sledge.setLoadVisible(true);

				trader.attach(sledge);
			}
			else if (era >= Era.CopperAge && era <= Era.IronAge)
			{
				//cart and animal

				var cartParameters = new EntityParameters(position, new Quaternion(), Team.Neutral);
				Transport cart = entityManager.createEntityOnFloor<Transport>(EntityTypeConstants.CurrentInstance.getCartType(), cartParameters);

				List<AnimalType> draughtTypes = EntityTypeManager.CurrentInstance.findTagged<AnimalType>(EntityFlags.Draught);
				// The draught animal type is drawn uniformly from all types tagged Draught.
				AnimalType draughtType = draughtTypes[RandomGenerator.Instance.range(0, draughtTypes.Count)];

				var animalParameters = new EntityParameters(position, new Quaternion(), Team.Neutral);
				// The draught animal's age is set to the enum value 1 or 2 with equal chance.
				animalParameters.setAge((Age)(RandomGenerator.Instance.randomBool() ? 1 : 2));
				Animal animal = entityManager.createEntityOnFloor<Animal>(draughtType, animalParameters);
				cart.setLoadVisible(true);

				trader.attach(animal);
				animal.attach(cart);
			}

			if (RandomGenerator.Instance.randomBool())
			{
				// The second trader reuses the first trader's parameters, moved by a random flat
				// offset of up to 2.
				parameters.setPosition(parameters.getPosition() + RandomGenerator.Instance.rangeFlatVector(2));
				Trader otherTrader = entityManager.createEntityOnFloor<Trader>(humanType, parameters);
				otherTrader.setParentTrader(trader);
			}
		}
		/// <summary>
		/// Picks a random point on the rectangle inset 256 units from the terrain border. Both
		/// coordinates are drawn inside that rectangle, then one randomly chosen axis is snapped to
		/// the nearer inset edge. Example: on a 1024-wide terrain, x = 300 is below 512, so it
		/// snaps to 256. The point is moved to the nearest dry navigation node and jittered by up
		/// to 1 unit.
		/// </summary>
		public static Vector3 generateRandomEdgePosition()
		{
			RandomGenerator random = RandomGenerator.Instance;

			Vector3 terrainSize = TerrainManager.CurrentInstance.getTerrainSize();

			const float cBorderSize = 256;
			float randomX = random.range(cBorderSize, terrainSize.x - cBorderSize);
			float randomZ = random.range(cBorderSize, terrainSize.z - cBorderSize);

			if (random.range(0, 2) == 0)
			{
				randomX = (randomX < terrainSize.x * 0.5f) ? cBorderSize : terrainSize.x - cBorderSize;
			}
			else
			{
				randomZ = (randomZ < terrainSize.z * 0.5f) ? cBorderSize : terrainSize.z - cBorderSize;
			}

			NavigationNode randomNode = EntityManager.CurrentInstance.getNavigationGraph().findNearestDryNode(new Vector3(randomX, 0, randomZ));

			return randomNode.getPosition() + RandomGenerator.Instance.rangeFlatVector(1);
		}

		/// <summary>
		/// Counts each tradeable resource entity as one unit of its type. Only types with a trade
		/// value above 0 are included, and types with no entities are skipped.
		/// </summary>
		public EntityAmounts calculateTradeableProducts()
		{
			EntityAmounts amounts = new EntityAmounts();

			List<EntityType> resourceTypes = EntityTypeManager.CurrentInstance.getTypeEntities<ResourceType>();
			for (int i = 0, size = resourceTypes.Count; i < size; ++i)
			{
				ResourceType resourceType = (ResourceType)resourceTypes[i];

				if (resourceType.getTradeValue() > 0)
				{
					List<Entity> resources = EntityManager.CurrentInstance.getTypeEntities(resourceType);
					if (resources != null)
					{
						int resourceCount = resources.Count;
						for (int j = 0; j < resourceCount; ++j)
						{
							Resource resource = (Resource)resources[j];
							if (resource.isTradeable())
								amounts.add(resource.getEntityType(), 1);
						}
					}
				}
			}

			return amounts;
		}

		public void performTrade(Trader trader, EntityAmounts traderTrade, EntityAmounts settlementTrade)
		{
			EntityManager entityManager = EntityManager.CurrentInstance;
			// The trader's side of the deal is created at the trader's position, and the
			// settlement's side is destroyed there, before the trader's done voice plays.
			entityManager.generateEntities(traderTrade, trader.getPosition(), GenerationFlags.AdultAnimals);
			entityManager.destroyTradedResources(settlementTrade, trader.getPosition());
			SfxPlayer.Instance.play3D(trader.getDoneVoice(), trader.getPosition());
		}

		/// <summary>
		/// Welfare steps: below 0.25 gives 0, below 0.5 gives 0.5, below 0.75 gives 1, and anything
		/// higher gives 1.5. Example: welfare 0.6 gives 1. The birth version uses the same steps
		/// but tops out at 1.25.
		/// </summary>
		private float getWelfareMigrationFactor()
		{
			if (mState.Welfare < 0.25f) return 0;
			if (mState.Welfare < 0.5f) return 0.5f;
			else if (mState.Welfare < 0.75f) return 1;
			return 1.5f;
		}
		private float getWelfareBirthFactor()
		{
			if (mState.Welfare < 0.25f) return 0;
			if (mState.Welfare < 0.5f) return 0.5f;
			else if (mState.Welfare < 0.75f) return 1;
			return 1.25f;
		}
		private float getPrestigeMigrationFactor()
		{
			// Prestige between 0 and 1 speeds migration and traders by 1x to 2x.
			return 1 + mState.Prestige;
		}

		public float getWelfare()
		{
			return mState.Welfare;
		}

		public float getPrestige()
		{
			return mState.Prestige;
		}

		public AlertLevel getAlertLevel()
		{
			return mState.AlertLevel;
		}

		public void setAlertLevel(AlertLevel alertLevel)
		{
			mState.AlertLevel = alertLevel;
			// The start sound plays for any level other than NoAlert; the later reset of
			// mAlertSoundTimer makes the first repeat wait a full AlertPeriod after it.
			if (mState.AlertLevel != AlertLevel.NoAlert)
				SfxPlayer.Instance.play2D(AudioList<AudioListGameUi>.Instance.AlertStart);

			List<Entity> residents = EntityManager.CurrentInstance.getTypeEntities<Resident>();
			for (int i = 0, size = residents.Count; i < size; ++i)
			{
				Resident resident = (Resident)residents[i];
				// Every resident loses its task, but only active, living residents also drop heavy
				// items and transport and go idle.
				resident.clearTask();
				if (resident.isActive() && resident.isAlive())
				{
					resident.dropHeavyItemsAndTransport();
					resident.setIdle(AnimationType.Count, 0);
				}
			}

			updateCombatPositions(alertLevel);

			mAlertSoundTimer = 0;
		}

		private void updateCombatPositions(AlertLevel alertLevel)
		{
			// Outside Alert the positions are cleared, so both find-combat-position methods return
			// null.
			if (alertLevel == AlertLevel.Alert)
			{
				Vector3 settlementPosition = getSettlementPositon();

				const int maxPositions = 16;
				// 16 is only the starting list capacity; the list grows past it if there are more
				// gates.
				List<Vector3> combatPositions = new List<Vector3>(maxPositions);

				List<EntityType> gateTypes = EntityTypeManager.CurrentInstance.getFlaggedEntityTypes(EntityFlags.Gate);
				for (int i = 0; i < gateTypes.Count; ++i)
				{
					List<Entity> gates = EntityManager.CurrentInstance.getTypeEntities(gateTypes[i]);
					if (gates != null)
					{
						int gateCount = gates.Count;
						for (int j = 0; j < gateCount; ++j)
						{
							Structure gate = (Structure)gates[j];

							Vector3 toSettlementLocation = settlementPosition - gate.getPosition();
							// The sign of the dot product picks the side of the gate facing the
							// settlement, and the position sits 4.5 units out on that side.
							float sign = Mathf.Sign(Vector3.Dot(gate.getDirection(), toSettlementLocation));
							combatPositions.Add(gate.getPosition() + gate.getDirection() * 4.5f * sign);
						}
					}
				}

				// Rest places are used only when no gate produced a position; each gives a point
				// in front of it, at its min half size plus 2.
				if (combatPositions.Count == 0)
				{
					List<EntityType> restPlacesTypes = EntityTypeManager.CurrentInstance.getFlaggedEntityTypes(EntityFlags.Restplace);
					for (int i = 0; i < restPlacesTypes.Count; ++i)
					{
						List<Entity> restPlaces = EntityManager.CurrentInstance.getTypeEntities(restPlacesTypes[i]);
						if (restPlaces != null)
						{
							int restPlacesCount = restPlaces.Count;
							for (int j = 0; j < restPlacesCount; ++j)
							{
								Structure restPlace = (Structure)restPlaces[j];
								combatPositions.Add(restPlace.getPosition() + restPlace.getDirection() * (restPlace.getMinHalfSize() + 2));
							}
						}
					}
				}

				mState.CombatPositions = combatPositions.ToArray();
			}
			else
			{
				mState.CombatPositions = null;
			}
		}
		/// <summary>
		/// Returns the reachable combat position with the lowest score, writing that score to
		/// minScore. With no positions or none reachable, it returns null and minScore stays
		/// float.MaxValue.
		/// </summary>
		public Vector3? findBestCombatPosition(Being human, out float minScore)
		{
			Vector3? closestStructurePosition = null;
			minScore = float.MaxValue;
			Vector3 avgRaiderPostion = EntityManager.CurrentInstance.getAvgRaiderPosition();
			Vector3 position = human.getPosition();
			if (mState.CombatPositions != null)
			{
				for (int i = 0, count = mState.CombatPositions.Length; i < count; ++i)
				{
					Vector3 combatPosition = mState.CombatPositions[i];
					if (human.reachable(combatPosition))
					{
						float score = EntitySearch.getCombatPositionScore(combatPosition, position, avgRaiderPostion);
						if (score < minScore)
						{
							minScore = score;
							closestStructurePosition = mState.CombatPositions[i];
						}
					}
				}
			}

			return closestStructurePosition;
		}
		/// <summary>
		/// Same selection as findBestCombatPosition, but uses the animal scoring and does not
		/// report the score.
		/// </summary>
		public Vector3? findBestAnimalCombatPosition(Animal animal)
		{
			Vector3? closestStructurePosition = null;
			float minScore = float.MaxValue;
			Vector3 avgRaiderPostion = EntityManager.CurrentInstance.getAvgRaiderPosition();
			Vector3 position = animal.getPosition();
			if (mState.CombatPositions != null)
			{
				for (int i = 0, count = mState.CombatPositions.Length; i < count; ++i)
				{
					Vector3 combatPosition = mState.CombatPositions[i];
					if (animal.reachable(combatPosition))
					{
						float score = EntitySearch.getAnimalCombatPositionScore(combatPosition, position, avgRaiderPostion);
						if (score < minScore)
						{
							minScore = score;
							closestStructurePosition = mState.CombatPositions[i];
						}
					}
				}
			}

			return closestStructurePosition;
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			// Only SaveState is written; the alert sound timer is left out.
			serializer.serialize(mState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mState, deserializerState);
		}

		/// <summary>
		/// Falls back from the first structure to the first resident, then to the terrain centre
		/// when neither exists.
		/// </summary>
		public Vector3 getSettlementPositon()
		{
			Structure structure = EntityManager.CurrentInstance.getFirstEntity<Structure>();
			if (structure != null)
				return structure.getPosition();

			Resident resident = EntityManager.CurrentInstance.getFirstEntity<Resident>();
			if (resident != null)
				return resident.getPosition();

			return TerrainManager.CurrentInstance.getTerrainSize() * 0.5f;
		}

		public string getSettlementName()
		{
			return mState.SettlementName;
		}

		public void setGatesOpen(bool open)
		{
			List<Entity> structures = EntityManager.CurrentInstance.getTypeEntities<Structure>();
			for (int i = 0, structureCount = structures.Count; i < structureCount; ++i)
			{
				Structure structure = (Structure)structures[i];
				if (structure.hasAnyFlag(EntityFlags.Gate))
				{
					structure.setOpen(open);
				}
			}
		}

		public void setMigrationParameters(int min, int max, TimeValue period,
											int decreaseStartPopulation, int decreaseHalfingPopulation)
		{
			mState.MinMigrants = min;
			mState.MaxMigrants = max;
			mState.MigrationPeriod = period;
			// The countdown is seeded only when it is 0. A nonzero value already in the state,
			// such as a running countdown, is kept when parameters are applied again.
			if (mState.TimeToMigrants == 0)
				mState.TimeToMigrants = period.Value; // set it 0 to be able to set via xml
			mState.MigrationDecreaseStartPopulation = decreaseStartPopulation;
			mState.MigrationDecreaseHalfingPopulation = decreaseHalfingPopulation;
		}

		public void setBirthParamaters(int chanceFactorStartPopulation, int chanceFactorHalfingPopulation)
		{
			mState.BirthFactorStartPopulation = chanceFactorStartPopulation;
			mState.BirthFactorHalfingPopulation = chanceFactorHalfingPopulation;
		}

		public void setTraderPeriod(TimeValue period)
		{
			mState.TraderPeriod = period;
			if (mState.TimeToTrader == 0)
				mState.TimeToTrader = period.Value; // set it 0 to be able to set via xml
		}

		public void setGameplayFlags(GameplayFlags gameplayFlags, AnimalType controllableAnimal = null)
		{
			mState.GameplayFlags = gameplayFlags;
			mState.ControllableAnimal.Value = controllableAnimal;
		}

		public bool hasAnyGameplayFlag(GameplayFlags flags)
		{
			// True when the stored flags share at least one bit with the given flags.
			return 0 != (mState.GameplayFlags & flags);
		}

		public AnimalType getControllableAnimal()
		{
			return mState.ControllableAnimal.Value;
		}

		public float getMigrationFactor()
		{
			// Example: population factor 0.5, prestige 0.51 (factor 1.51) and welfare factor 1
			// give a migration speed of about 0.755.
			return getPopulationMigrationFactor() * getPrestigeMigrationFactor() * getWelfareMigrationFactor();
		}

		public float getBirthFactor()
		{
			// Birth uses no prestige term. Example: a population factor of 0.5 with welfare 0.8
			// (factor 1.25) gives 0.625.
			return getPopulationBirthFactor() * getWelfareBirthFactor();
		}
	}
}
