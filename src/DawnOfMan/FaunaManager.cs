/*
 * Keeps wild animal numbers near per-type targets and adds commensal and tameable animals around
 * the settlement. Each tick, every registered population is topped up or thinned according to
 * season and era. Then a timer may convert nearby wild animals into their commensal domesticated
 * variant. When enabled, one animal type per tick is also checked in round-robin for a tameable
 * spawn near the settlement. Persistent values live in a private SaveState that is serialized
 * whole, and init must run before tick to build the commensal type list. Spawning builds groups
 * around a lead animal and places animals on navigation nodes away from water and structures.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class FaunaManager : TransientSingleton<FaunaManager>, SelfSerializable
	{
		/// <summary>
		/// Only this object is written by serialize and read by deserialize; the other fields are
		/// rebuilt or reset instead.
		/// </summary>
		private SaveState mSaveState = new SaveState();
		/// <summary>
		/// Null until init runs; holds wild types whose domesticated variant carries the Commensal
		/// flag.
		/// </summary>
		private List<AnimalType> mCommensalDomesticableAnimals;
		/// <summary>
		/// Round-robin index into the entity type manager's AnimalType list, advanced once per
		/// tameable check; not saved, so it starts at 0 after loading.
		/// </summary>
		private int mCurrentAnimalType = 0;
        /// <summary>
        /// Slack for keepAnimalPopulation: reduced-fauna caps are raised by it and normal-season
        /// targets are lowered by it, so small drifts trigger neither spawns nor removals.
        /// </summary>
        const int Tolerance = 3;
        /// <summary>
        /// In the same units as timeStep; the commensal timer resets to this plus the extra time
        /// per commensal animal, e.g. 2 commensal animals give 600 + 2 * 300 = 1200.
        /// </summary>
        private const float CommensalSpawnBaseTime = 600f;
		private const float CommensalSpawnExtraTime = 300f;
		/// <summary>
		/// Cooldown set only after a tameable group has actually been spawned.
		/// </summary>
		private const float TameableAnimalSpawnTime = 960f;

		public FaunaManager()
		{
		}
		
		/// <summary>
		/// Must run before the first tick, because spawnCommensalAnimals iterates the list built
		/// here.
		/// </summary>
		public void init()
		{
            List<EntityType> animalTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<AnimalType>();

			mCommensalDomesticableAnimals = new List<AnimalType>();
			for(int i = 0; i < animalTypes.Count; i++)
			{
				// The cast relies on getTypeEntities<AnimalType> returning only AnimalType
				// entries.
				AnimalType animalType = (AnimalType) animalTypes[i];
				AnimalType domesticatedVariant = animalType.getDomesticatedVariant();
				if(domesticatedVariant != null && domesticatedVariant.hasAnyFlag(EntityFlags.Commensal))
				{
					mCommensalDomesticableAnimals.Add(animalType);
				}
			}
		}

		public override void destroy()
		{
			base.destroy();
		}

		/// <summary>
		/// Runs population upkeep first, then the commensal timer, then the tameable round-robin.
		/// </summary>
		public void tick(float timeStep)
		{
			int animalPopulationCount = mSaveState.AnimanPopulations.Count;
			for(int i = 0; i < animalPopulationCount; i++)
			{
				keepAnimalPopulation(mSaveState.AnimanPopulations[i]);
			}

			spawnCommensalAnimals(timeStep);

			if(mSaveState.TameableAnimalSpawn)
			{
				// The cooldown counts down only while positive; at or below zero a type is checked
				// every tick until a spawn resets it.
				if(mSaveState.TameableAnimalSpawnCooldown <= 0f)
				{
					// In reduced-fauna seasons the round-robin pauses and mCurrentAnimalType does
					// not advance.
					if(!TransientSingleton<TerrainManager>.CurrentInstance.getSeasonDefinition().ReducedFauna)
					{
						List<EntityType> animalTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<AnimalType>();
						AnimalType animalType = (AnimalType) animalTypes[mCurrentAnimalType];
						
						AnimalPopulation animalPopulation = findAnimalPopulation(animalType);
						// A type is considered only if it has a registered population whose era
						// factor is positive in the current era.
						if(animalPopulation != null && animalPopulation.getEraFactor(TransientSingleton<KnowledgeManager>.CurrentInstance.getEra()) > 0f)
						{
							spawnTameableAnimals(animalType);
						}

						// Wraps around, e.g. with 4 types the index goes 3 -> 0.
						mCurrentAnimalType = (mCurrentAnimalType + 1) % animalTypes.Count;
					}
				}
				else
				{
					mSaveState.TameableAnimalSpawnCooldown -= timeStep;
				}
			}
		}

		/// <summary>
		/// Runs the same upkeep pass as the start of tick, without the commensal or tameable steps.
		/// </summary>
		public void initialPopulationSpawn()
		{
			int animalPopulationCount = mSaveState.AnimanPopulations.Count;
			for(int i = 0; i < animalPopulationCount; i++)
			{
				keepAnimalPopulation(mSaveState.AnimanPopulations[i]);
			}
		}

		/// <summary>
		/// Compares the living Nature-team count of the type with a target from Min or Max times
		/// the era factor, spawning the shortfall or removing the surplus.
		/// </summary>
		private void keepAnimalPopulation(AnimalPopulation animalPopulation)
		{
			EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
			TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
			AnimalType animalType = animalPopulation.AnimalType.Value;

			int animalCount = entityManager.getAliveBeingCount(Team.Nature, animalType);
			float eraFactor = animalPopulation.getEraFactor(TransientSingleton<KnowledgeManager>.CurrentInstance.getEra());

			// winter
			if(terrainManager.getSeasonDefinition().ReducedFauna)
			{
				// Reduced-fauna cap, e.g. Min 10 and factor 0.5 give round(5) = 5, then 5 + 3 = 8;
				// a cap of 0 gets no tolerance.
				int maxAllowedAnimalCount = Mathf.RoundToInt(animalPopulation.Min * eraFactor);
				if(maxAllowedAnimalCount > 0) {
					maxAllowedAnimalCount += Tolerance;
				}
				// Can only be reached when Min or the era factor is negative.
				if (maxAllowedAnimalCount < 0) {
					throw new System.Exception ("Max allowed animals is negative: " + animalType);
				}
				// Spawn minus tolerance if we have absolute 0 animals
				if (animalCount == 0 
					&& maxAllowedAnimalCount > Tolerance) {
					// With no animals left and the cap 8 from the example, this spawns round(5 -
					// 3) = 2; a cap of 0 never enters this branch because it must exceed
					// Tolerance.
					int modifiedAllowedCount = Mathf.RoundToInt((animalPopulation.Min * eraFactor) - Tolerance);
					if(animalCount < modifiedAllowedCount) {
						spawnAnimals (animalPopulation.AnimalType.Value, modifiedAllowedCount - animalCount);
					}
				}
				// Each pass removes one removable animal with its eligible followers; the loop
				// stops early when nothing could be removed.
				while(animalCount > maxAllowedAnimalCount)
				{
					int removedAnimalCount = removeAnimals(animalType);
					// A local tally that is not recounted, so a removed group can take it below
					// the cap.
					animalCount -= removedAnimalCount;
					if(removedAnimalCount == 0)
					{
						break;
					}
					else if (maxAllowedAnimalCount == 0 && animalCount == 0 && eraFactor == 0) {
						// Posted when the era factor is zero and the last animal of the type has
						// just been removed; the loop then ends on its next check.
						TransientSingleton<MessageLog>.CurrentInstance.add (StringList.get ("message_animal_extinct", animalType.getName ()), animalType.getIcon (), (Texture2D) null, null, MessageFlags.None);
					}
				}
			}

			else
			{
				// Normal-season target, e.g. Max 20 and factor 1 give 20 - 3 = 17; this branch
				// only spawns and never removes, and a zero or negative target spawns nothing.
				int allowedAnimals = Mathf.RoundToInt ((animalPopulation.Max * eraFactor) - Tolerance);
				if(animalCount < allowedAnimals)
				{
					spawnAnimals(animalPopulation.AnimalType.Value, allowedAnimals - animalCount);
				}
			}
		}

		/// <summary>
		/// Linear search that returns the first entry for the type, or null if there is none.
		/// </summary>
		private AnimalPopulation findAnimalPopulation(AnimalType animalType)
		{
			for(int i = 0; i < mSaveState.AnimanPopulations.Count; i++)
			{
				if((mSaveState.AnimanPopulations[i].AnimalType.Value) == animalType)
				{
					return mSaveState.AnimanPopulations[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Destroys the animal picked by findRemovableAnimal plus those followers that are neither
		/// pending destruction nor targeted by any task; returns how many were destroyed, 0 when
		/// none was found.
		/// </summary>
		private int removeAnimals(AnimalType animalType)
		{
			List<Animal> removedAnimals = new List<Animal>();
			Animal animal = TransientSingleton<EntityManager>.CurrentInstance.findRemovableAnimal(animalType);
			if(animal != null)
			{
				EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
				removedAnimals.Add(animal);
				int followerCount = animal.getFollowerCount();
				for(int i = 0; i < followerCount; i++)
				{
					Animal follower = animal.getFollower(i);
					if(follower != null && !entityManager.isPendingDestruction(follower) && !TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting(follower))
					{
						removedAnimals.Add(follower);
					}
				}

				// Followers are gathered before any destruction, so the leader's follower list is
				// fully read before the leader is destroyed.
				int removedAnimalCount = removedAnimals.Count;
				for(int i = 0; i < removedAnimalCount; i++)
				{
					entityManager.destroyPhysicalEntity(removedAnimals[i]);
				}
			}
			return removedAnimals.Count;
		}

		private void spawnCommensalAnimals(float timeStep)
		{
			mSaveState.CommensalAnimalTimer -= timeStep;
			if(mSaveState.CommensalAnimalTimer < 0)
			{
				// More existing commensal animals stretch the wait until the next attempt.
				mSaveState.CommensalAnimalTimer = CommensalSpawnBaseTime + (CommensalSpawnExtraTime * TransientSingleton<EntityManager>.CurrentInstance.countEntitiesWithFlags<Animal>(EntityFlags.Commensal));
			
				int domesticableAnimalCount = mCommensalDomesticableAnimals.Count;
				for(int i = 0; i < domesticableAnimalCount; i++)
				{
					spawnCommensalAnimals(mCommensalDomesticableAnimals[i]);
				}
			}
		}

		/// <summary>
		/// Converts at most one wild animal of this type per timer expiry, if the domestication
		/// tech is unset or an entity of that type exists.
		/// </summary>
		private void spawnCommensalAnimals(AnimalType animalType)
		{
			AnimalType commensalType = animalType.getDomesticatedVariant();
			if(commensalType != null && commensalType.hasAnyFlag(EntityFlags.Commensal))
			{
				EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
				TechType domesticationTechnology = animalType.getDomesticationTech();
				if(domesticationTechnology == null || entityManager.anyOfEntityType(domesticationTechnology))
				{
					int residentCount = entityManager.getResidentCount();
					int commensalEntityCount = entityManager.getEntityCount(commensalType);
					// Target count is round(sqrt(residents)), at least 1, e.g. 10 residents give
					// round(3.16) = 3.
					int entityCounter = Mathf.Max(Mathf.RoundToInt(Mathf.Sqrt(residentCount)), 1);
					if(commensalEntityCount < entityCounter)
					{
						// The first structure serves as the search point; with no structure
						// nothing is converted.
						Structure structure = entityManager.getFirstEntity<Structure>();
						if(structure != null)
						{
							Animal animal = entityManager.findNearestActive<Animal>(structure.getPosition(), animalType);
							if(animal != null)
							{
								// The wild animal is morphed into the commensal type, then spawn
								// hooks and the knowledge notification run on the new animal.
								Animal newCommonsenalAnimal = (Animal) entityManager.morphBeing(animal, commensalType);
								newCommonsenalAnimal.onSpawn();

								TransientSingleton<KnowledgeManager>.CurrentInstance.onNewResidentAnimal(newCommonsenalAnimal);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Requires an unlocked domestication tech and a non-commensal variant, and spawns only if
		/// no wild animal of the type is within 200 units of the settlement.
		/// </summary>
		private void spawnTameableAnimals(AnimalType animalType)
		{
			TechType domesticationTechnology = animalType.getDomesticationTech();
			if(domesticationTechnology != null && TransientSingleton<EntityManager>.CurrentInstance.isTechUnlocked(domesticationTechnology))
			{
				AnimalType domesticatedVariant = animalType.getDomesticatedVariant();
				if(!domesticatedVariant.hasAnyFlag(EntityFlags.Commensal))
				{
					Vector3 settlementPosition = TransientSingleton<SettlementManager>.CurrentInstance.getSettlementPositon();
					Animal animal = TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<Animal>(settlementPosition, animalType);
					if(animal == null || Vector3.Distance(animal.getPosition(), settlementPosition) > 200.0f)
					{
						// Places the group on a 100-unit circle around the settlement, snapped to
						// a valid node; counting per whole group can spawn more than 5.
						spawnAnimals(animalType, 5, generatePerimeterPosition(settlementPosition, 100.0f));
						mSaveState.TameableAnimalSpawnCooldown = TameableAnimalSpawnTime;
					}
				}
			}
		}

		/// <summary>
		/// Replaces the existing entry for the type in place, keeping list order, otherwise
		/// appends, so each type has one entry when added through here.
		/// </summary>
		public void setAnimalPopulation(AnimalType animalType, int min, int max, float[] eraFactors)
		{
			int animalCount = mSaveState.AnimanPopulations.Count;
			for(int i = 0; i < animalCount; i++)
			{
				if((mSaveState.AnimanPopulations[i].AnimalType.Value) == animalType)
				{
					mSaveState.AnimanPopulations[i] = new AnimalPopulation(animalType, min, max, eraFactors);
					return;
				}
			}
			mSaveState.AnimanPopulations.Add(new AnimalPopulation(animalType, min, max, eraFactors));
		}

		/// <summary>
		/// Picks a random side of a square inset 256 from the border; only the terrain's x size is
		/// read, so both axes use the same range, e.g. 256..1792 for a size of 2048.
		/// </summary>
		private Vector3 getSpawnLocation()
		{
			EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
			RandomGenerator randomGenerator = Singleton<RandomGenerator>.Instance;

			int side = randomGenerator.range(0, 4);
			float min = 256.0f;
			float max = TransientSingleton<TerrainManager>.CurrentInstance.getTerrainSize().x - min;
			switch(side)
			{
				case 0:
					return new Vector3(min, 0.0f, randomGenerator.range(min, max));
				case 1:
					return new Vector3(max, 0.0f, randomGenerator.range(min, max));
				case 2:
					return new Vector3(randomGenerator.range(min, max), 0.0f, min);
				default :
					return new Vector3(randomGenerator.range(min, max), 0.0f, max);
			}
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mSaveState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}

		/// <summary>
		/// Alternates one full group and one pass over all lone definitions until at least amount
		/// animals exist; counts add whole groups, so the total can exceed amount.
		/// </summary>
		public void spawnAnimals(AnimalType animalType, int amount, Vector3? presetPosition = null)
		{
			int animalCount = 0;
			AnimalDefinition[] groupDefinitions = animalType.getGroups();
			AnimalDefinition[] loneDefinitions = animalType.getLoners();
			if(groupDefinitions != null || loneDefinitions != null)
			{
				while(animalCount < amount)
				{
					if(groupDefinitions != null)
					{
						animalCount += spawnGroupedAnimals(animalType, groupDefinitions, presetPosition);
					}

					// Checked between groups and loners, so groups alone can meet the amount.
					if(animalCount >= amount)
					{
						break;
					}

					if(loneDefinitions != null)
					{
						animalCount += spawnLoneAnimals(animalType, loneDefinitions, presetPosition);
					}
				}
			}
			else
			{
				// Nothing is spawned for such a type.
				Debug.LogWarning("Animal: " + animalType.getName() + ", doesn't have group or loner definitions");
			}
		}

		/// <summary>
		/// Each lone definition spawns without a leader, at the preset position or a random one.
		/// </summary>
		public int spawnLoneAnimals(AnimalType animalType, AnimalDefinition[] definitions, Vector3? presetPosition)
		{
			int animalCount = 0;
			int definitionCount = definitions.Length;
			for(int i = 0; i < definitionCount; i++)
			{
				animalCount += spawnAnimals(animalType, definitions[i], null, presetPosition);
			}
			return animalCount;
		}

		/// <summary>
		/// The first definition must be exactly one leader; the count starts at 1 for it, and the
		/// others are linked to it and placed nearby.
		/// </summary>
		public int spawnGroupedAnimals(AnimalType animalType, AnimalDefinition[] definitions, Vector3? presetPosition)
		{
			int animalCount = 1;
			AnimalDefinition leadDefinition = definitions[0];
			if(leadDefinition.Amount != 1)
			{
				throw new System.Exception("Group of " + animalType.getName() + " has to start with a single lead animal");
			}

			Animal leader = spawnAnimal(animalType, leadDefinition.Age, leadDefinition.Gender, null, presetPosition);

			int definitionCount = definitions.Length;
			for(int i = 1; i < definitionCount; i++)
			{
				// The preset position is passed as null, so only the leader uses it and followers
				// go near the leader.
				animalCount += spawnAnimals(animalType, definitions[i], leader, null);
			}

			return animalCount;
		}

		public int spawnAnimals(AnimalType animalType, AnimalDefinition animalDefinition, Animal leader, Vector3? presetPosition)
		{
			// A positive Amount is used as is; otherwise the count is drawn at random between Min
			// and Max + 1.
			int amount = animalDefinition.Amount > 0 ? animalDefinition.Amount : Singleton<RandomGenerator>.Instance.range(animalDefinition.Min, animalDefinition.Max + 1);
			for(int i = 0; i < amount; i++)
			{
				spawnAnimal(animalType, animalDefinition.Age, animalDefinition.Gender, leader, presetPosition);
			}
			return amount;
		}

		/// <summary>
		/// Position priority is preset, then near the leader, then anywhere on the map; Age.Count
		/// and Gender.Count mean "pick at random".
		/// </summary>
		public Animal spawnAnimal(AnimalType animalType, Age age, Gender gender, Animal leader, Vector3? presetPosition = null)
		{
			RandomGenerator randomGenerator = Singleton<RandomGenerator>.Instance;
			Vector3 position;
			if(presetPosition != null)
			{
				position = presetPosition.Value;
			}
			else if(leader != null)
			{
				position = generateNearbyPosition(leader);
			}
			else
			{
				position = generateRandomPosition();
			}

			if(age == Age.Count)
			{
				age = (Age) (int) randomGenerator.range(0, 3);
			}
			
			if(gender == Gender.Count)
			{
				gender = (Gender) (int) randomGenerator.range(0, 2);
			}

			// Gives each animal a random facing around the vertical axis.
			EntityParameters entityParameters = new EntityParameters(position, Quaternion.Euler(0.0f, randomGenerator.range(0.0f, 360.0f), 0.0f), age, gender, (string) null);

			Animal animal = TransientSingleton<EntityManager>.CurrentInstance.createEntityOnFloor<Animal>(animalType, entityParameters);

			if(leader != null)
			{
				// Linking happens after creation, so the follower exists before it joins the
				// leader.
				leader.link(animal);
			}

			if(animal.getEnvironmentType() == EnvironmentType.Air)
			{
				// Air animals are lifted 25 units above their floor position.
				animal.setPosition(animal.getPosition() + Constants.Vector3Up * 25);
			}
			
			return animal;
		}

		public Vector3 generateNearbyPosition(Animal leader)
		{
			RandomGenerator randomGenerator = Singleton<RandomGenerator>.Instance;
			float groupRadius = leader.getMaxHalfSize() * 2.0f;
			// Offset is 2 to 6 times the leader's max half size, e.g. half size 1.5 gives
			// groupRadius 3 and 3..9 units; the result is floored but not checked against nodes.
			Vector3 offset = randomGenerator.randomFlatDirection() * randomGenerator.range(groupRadius, groupRadius * 3.0f);
			return GameUtil.floorPosition(leader.getPosition() + offset);
		}

		public Vector3 generatePerimeterPosition(Vector3 position, float radius)
		{
			// The point is snapped to the nearest valid node, so the final distance can differ
			// from radius.
			return validatePosition(position + Singleton<RandomGenerator>.Instance.randomFlatDirection() * radius);
		}

		public Vector3 generateRandomPosition()
		{
			TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
			Vector3 terrainSize = terrainManager.getTerrainSize();

			RandomGenerator randomGenerator = Singleton<RandomGenerator>.Instance;
			float border = 384.0f;
			float borderMax = terrainSize.x - border;
			// Inset 384 from every edge, again using only the terrain's x size for both axes.
			Vector3 position = new Vector3(randomGenerator.range(border, borderMax), 0.0f, randomGenerator.range(border, borderMax));
			return validatePosition(position);
		}

		public Vector3 validatePosition(Vector3 position)
		{
			RandomGenerator randomGenerator = Singleton<RandomGenerator>.Instance;
			// Throws when no node passes isValidNode; otherwise the result is jittered by up to 1
			// unit on the flat and floored.
			NavigationNode node = TransientSingleton<EntityManager>.CurrentInstance.findNearestNode(position, isValidNode, null);

			if(node == null) 
				throw new System.Exception($"Could not find valid node near: {position}");
			
			position = node.getPosition() + randomGenerator.rangeFlatVector(1.0f);

			return GameUtil.floorPosition(position);
		}

		/// <summary>
		/// Rejects inactive, water and shallow-water nodes, nodes over 10 units above water height,
		/// and nodes within 40 units of the nearest regular structure.
		/// </summary>
		private bool isValidNode(NavigationNode node, object parameter)
		{
			if(!node.isActive())
			{
				return false;
			}

			if(node.hasAnyFlag(NodeFlags.Water))
			{
				return false;
			}

			if(node.hasAnyFlag(NodeFlags.ShallowWater))
			{
				return false;
			}

			if(node.getPosition().y > TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight() + 10.0f)
			{
				return false;
			}

			Structure structure = TransientSingleton<EntityManager>.CurrentInstance.findNearestRegularStructure(node.getPosition());
			if(structure != null)
			{
				// Squared distances are compared, so no square root is taken.
				if((structure.getPosition() - node.getPosition()).sqrMagnitude < 40.0f * 40.0f)
				{
					return false;
				}
			}

			return true;
		}

		public AnimalPopulation getAnimalPopulation(AnimalType animalType)
		{
			int animalCount = mSaveState.AnimanPopulations.Count;
			for(int i = 0; i < animalCount; i++)
			{
				if((mSaveState.AnimanPopulations[i].AnimalType.Value) == animalType)
				{
					return mSaveState.AnimanPopulations[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Kept in the save state, so the setting survives save and load.
		/// </summary>
		public void setTameableAnimalSpawn(bool value)
		{
			mSaveState.TameableAnimalSpawn = value;
		}

		private class SaveState
		{
			public List<AnimalPopulation> AnimanPopulations = new List<AnimalPopulation>();
			/// <summary>
			/// The first commensal attempt comes one base time after start.
			/// </summary>
			public float CommensalAnimalTimer = CommensalSpawnBaseTime;
			public bool TameableAnimalSpawn = false; 
			/// <summary>
			/// Starting at zero, the first tameable check happens as soon as the spawn is enabled.
			/// </summary>
			public float TameableAnimalSpawnCooldown = 0.0f;
		}
	}
}
