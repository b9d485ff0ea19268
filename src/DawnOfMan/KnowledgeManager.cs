/*
 * Tracks the player's knowledge points, current era and running tallies per entity type, all held
 * in one nested save object that serialize and deserialize pass whole to the serializer. Game
 * events such as new residents, buildings, raider kills, hunts, resources and milestones raise a
 * tally. They award points only when that tally lands exactly on a value in one of the threshold
 * tables. Points flow through addKnowledge, which posts a message and refreshes the GUI.
 * unlockTech spends points, creates the tech entity and may advance the era through unlockEra,
 * while isUnlockable and anyTechsUnlockable decide which techs can be bought.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class KnowledgeManager : TransientSingleton<KnowledgeManager>, SelfSerializable
    {
        /// <summary>
        /// Holds every persisted value so one serializer call covers the whole manager; the
        /// initializers are the values a new game starts with. EraUnlockTimes has six slots indexed
        /// by (int)Era, so an era value of six or more would throw IndexOutOfRangeException in
        /// unlockEra and getEraUnlockTime.
        /// </summary>
        private class SaveState
        {
            public int KnowledgeAmount;
            public Era Era;
            public int MaxPopulation;
            public int MaxAnimalPopulation;
            /// <summary>
            /// The value returned by add is used as the new running total for that type, which the
            /// event handlers test against the threshold tables; hasEntry backs isEntityKnown.
            /// </summary>
            public EntityAmounts KnownEntitities = new EntityAmounts();
            public float[] EraUnlockTimes = new float[6];
            public bool KnowledgeEnabled = true;
            public bool ShowTechConfirmMessages = true;
            public float TechCostMultiplier = 1.0f;
        }

        /// <summary>
        /// Fixed points per milestone, paid in onMilestoneUnlocked only while knowledge is enabled
        /// and some tech is still locked.
        /// </summary>
        private const int MilestoneKnowledge = 2;
        /// <summary>
        /// Threshold tables: a count earns knowledge only when it equals an entry exactly. For
        /// example, the population going from 15 to 16 pays nothing, and only reaching 20 pays
        /// again.
        /// </summary>
        public static readonly int[] PopulationCounts = new[] { 10, 15, 20, 25, 30, 40, 50, 75, 100, 125, 150, 175, 200, 250, 300, 400, 500 };
        public static readonly int[] RaiderCounts = new[] { 1, 5, 10, 20, 30, 40, 50, 75, 100, 150, 200, 300, 400, 500, 1000 };
        public static readonly int[] AnimalPopulationCounts = new[] { 10, 15, 20, 25, 30, 40, 50, 75, 100, 125, 150, 175, 200, 250, 300, 400, 500 };

        /// <summary>
        /// These private tables also drive getNextCount, so changing them moves both the reward
        /// points and the next reported target.
        /// </summary>
        private static readonly int[] AnimalCounts = new[] { 1, 5, 10, 50, 100, 250, 500 };
        private static readonly int[] StructureCounts = new[] { 1, 5 };
        private static readonly int[] ResourceCounts = new[] { 10, 100, 250, 500, 1000 };

        public const int RaiderKilledKnowledge = 2;
        public const int ResidentKnowledge = 3;
        public const int ResidentAnimalKnowledge = 1;

        private SaveState mSaveState = new SaveState();

        /// <summary>
        /// Registers the type of each existing structure in the tallies, one unit per structure, by
        /// calling addEntityKnown directly. Because of this, no messages or points are produced. A
        /// type with three structures starts at 3.
        /// </summary>
        public void initState()
        {
            List<Entity> structures = EntityManager.CurrentInstance.getTypeEntities<Structure>();
            if (structures != null)
            {
                for (int i = 0; i < structures.Count; i++)
                {
                    Structure structure = (Structure)structures[i];
                    addEntityKnown(structure.getStructureType());
                }
            }
        }
        public override void destroy()
        {
            base.destroy();
        }

        /// <summary>
        /// Only a new record population counts. For example, with a record of 20, dropping to 18
        /// and climbing back to 20 pays nothing, because 20 is not greater than 20.
        /// </summary>
        public void onNewResident(Human newHuman)
        {
            int residentCount = EntityManager.CurrentInstance.getResidentCount();
            if (residentCount > mSaveState.MaxPopulation)
            {
                mSaveState.MaxPopulation = residentCount;
                if (isRelevantCount(residentCount, PopulationCounts))
                {
                    addKnowledge(StringList.get("knowledge_population", residentCount.ToString()), ResidentKnowledge, newHuman.getIcon(), newHuman.getPosition(), MessageFlags.None);
                }
            }
        }

        /// <summary>
        /// Same record logic as onNewResident, using the separate animal record and table and a
        /// fixed single point.
        /// </summary>
        public void onNewResidentAnimal(Animal animal)
        {
            int animalCount = EntityManager.CurrentInstance.getResidentAnimalCount();
            if (animalCount > mSaveState.MaxAnimalPopulation)
            {
                mSaveState.MaxAnimalPopulation = animalCount;
                if (isRelevantCount(animalCount, AnimalPopulationCounts))
                {
                    addKnowledge(StringList.get("knowledge_animal_population", animalCount.ToString()), ResidentAnimalKnowledge, GlobalResources.getIcon(Icon.DomesticAnimals), animal.getPosition(), MessageFlags.None);
                }
            }
        }

        /// <summary>
        /// The tally rises on every build, even for types whose knowledge value is zero. Points are
        /// paid only on the first and fifth build of a type, with the amount taken from the entity
        /// type.
        /// </summary>
        public void onBuildableBuilt(Buildable buildable)
        {
            BuildableType buildableType = buildable.getBuildableType();
            int count = addEntityKnown(buildableType);
            int knowledge = buildable.getPhysicalEntityType().getKnowledge();
            if (knowledge > 0 && isRelevantCount(count, StructureCounts))
            {
                string message = count == 1 ? StringList.get("knowledge_first_structure_built", buildable.getName()) : StringList.get("knowledge_structure_built", buildable.getName(), count.ToString());
                addKnowledge(message, knowledge, buildable.getIcon(), buildable.getPosition(), MessageFlags.None);
            }
        }

        /// <summary>
        /// Kills are tallied under the raider's human type and pay a fixed RaiderKilledKnowledge on
        /// each RaiderCounts threshold.
        /// </summary>
        public void onRaiderKilled(Raider raider)
        {
            HumanType humanType = raider.getHumanType();
            int count = addEntityKnown(humanType);
            if (isRelevantCount(count, RaiderCounts))
            {
                string message = count == 1 ? StringList.get("knowledge_first_raider_killed") : StringList.get("knowledge_raider_killed", count.ToString());
                addKnowledge(message, RaiderKilledKnowledge, raider.getIcon(), raider.getPosition(), MessageFlags.None);
            }
        }

        /// <summary>
        /// Resources pay one point at each threshold and tag the message with ColoredTexture. The
        /// position shown is the producing structure's.
        /// </summary>
        public void onResourceProduced(ResourceType resourceType, Structure structure)
        {
            int count = addEntityKnown(resourceType);
            if (isRelevantCount(count, ResourceCounts))
            {
                string message = count == 1 ? StringList.get("knowledge_first_resource_produced", resourceType.getName()) : StringList.get("knowledge_resources_produced", resourceType.getName(), count.ToString());
                addKnowledge(message, 1, resourceType.getIcon(), structure.getPosition(), MessageFlags.ColoredTexture);
            }
        }

        /// <summary>
        /// With amount above one the tally can jump past a threshold without paying. For example,
        /// going from 95 by 10 lands on 105, skipping 100, so nothing is awarded.
        /// </summary>
        public void onResourceAcquired(ResourceType resourceType, Vector3 position, int amount = 1)
        {
            int count = addEntityKnown(resourceType, amount);
            if (isRelevantCount(count, ResourceCounts))
            {
                string message = count == 1 ? StringList.get("knowledge_first_resource_acquired", resourceType.getName()) : StringList.get("knowledge_resources_acquired", resourceType.getName(), count.ToString());
                addKnowledge(message, 1, resourceType.getIcon(), position, MessageFlags.ColoredTexture);
            }
        }

        /// <summary>
        /// The amount paid comes from the animal's entity type, so types with zero knowledge are
        /// tallied but never rewarded.
        /// </summary>
        public void onAnimalHunted(Animal animal)
        {
            AnimalType animalType = animal.getAnimalType();
            int count = addEntityKnown(animal.getAnimalType());
            int knowledge = animal.getPhysicalEntityType().getKnowledge();
            if (knowledge > 0 && isRelevantCount(count, AnimalCounts))
            {
                string message = count == 1 ? StringList.get("knowledge_first_animal_hunted", animalType.getName()) : StringList.get("knowledge_animals_hunted", animalType.getName(), count.ToString());
                addKnowledge(message, knowledge, animal.getIcon(), animal.getPosition(), MessageFlags.None);
            }
        }

        /// <summary>
        /// Exact membership test; counts between or beyond the table entries return false.
        /// </summary>
        private bool isRelevantCount(int count, int[] counts)
        {
            return Array.IndexOf(counts, count) != -1;
        }

        private int addEntityKnown(EntityType entityType, int amount = 1)
        {
            int count = mSaveState.KnownEntitities.add(entityType, amount);
            return count;
        }

        public bool isEntityKnown(EntityType entityType)
        {
            return mSaveState.KnownEntitities.hasEntry(entityType);
        }

        /// <summary>
        /// Does nothing, not even the message, unless at least one tech is still locked and
        /// knowledge is enabled. Otherwise it appends an earned-points line to the message, adds
        /// the amount and requests a GUI refresh.
        /// </summary>
        public void addKnowledge(string message, int amount, Texture2D targetIcon, Vector3 targetPosition, MessageFlags flags = MessageFlags.None)
        {
            if (EntityManager.CurrentInstance.countLockedTechs() > 0 && mSaveState.KnowledgeEnabled)
            {
                string finalMessage = message + "\n" + StringList.get("knowledge_earned", amount.ToString());
                MessageLog.CurrentInstance.add(finalMessage, GlobalResources.getIcon(Icon.Techs), targetIcon, targetPosition, MessageFlags.Knowledge | flags);
                mSaveState.KnowledgeAmount += amount;
                GameGuiManager.CurrentInstance.requestRefresh();
            }
        }

        /// <summary>
        /// Eras only move forward: an equal or earlier era is ignored, so repeated calls for the
        /// same era do nothing. The NoMessage flag suppresses only the log message and refresh. The
        /// unlock time and the era event are still recorded.
        /// </summary>
        public void unlockEra(Era era, UnlockTechFlags flags = UnlockTechFlags.None)
        {
            if (mSaveState.Era < era)
            {
                mSaveState.Era = era;
                string message = StringList.get("era_unlocked", StringList.get("era_" + Util.camelCaseToLowerCase(era.ToString())));
                if ((flags & UnlockTechFlags.NoMessage) == 0)
                {
                    MessageLog.CurrentInstance.add(message, GlobalResources.getIcon(Icon.Techs), null, era, MessageFlags.Era);
                    GameGuiManager.CurrentInstance.requestRefresh();
                }
                mSaveState.EraUnlockTimes[(int)era] = (float)EventManager.CurrentInstance.getRealTimeElapsed();
                EventManager.CurrentInstance.onEraUnlocked();
            }
        }

        /// <summary>
        /// Creates the Tech entity first, then optionally logs and deducts its cost. The balance is
        /// clamped at zero: with 5 points and a cost of 8 it ends at 0, not -3. For era techs the
        /// same flags are passed to unlockEra, so NoMessage also silences the era message.
        /// </summary>
        public void unlockTech(TechType techType, UnlockTechFlags flags = UnlockTechFlags.None)
        {
            EntityManager.CurrentInstance.createEntity<Tech>(techType);
            if ((flags & UnlockTechFlags.NoMessage) == 0)
            {
                string message = StringList.get("tech_unlocked", techType.getName());
                MessageLog.CurrentInstance.add(message, GlobalResources.getIcon(Icon.Techs), techType.getIcon(), techType, MessageFlags.Important | MessageFlags.Knowledge);
            }
            if ((flags & UnlockTechFlags.NoKnowledgePoints) == 0)
            {
                mSaveState.KnowledgeAmount -= techType.getKnowledgeRequired();
                if (mSaveState.KnowledgeAmount < 0) mSaveState.KnowledgeAmount = 0;
            }

            if (techType.hasAnyFlag(EntityFlags.EraTech))
            {
                unlockEra(techType.getEra(), flags);
            }

            GameGuiManager.CurrentInstance.requestRefresh();
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }
        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        public int getKnowledgeAmount()
        {
            return mSaveState.KnowledgeAmount;
        }

        public Era getEra()
        {
            return mSaveState.Era;
        }

        public SuperEra getSuperEra()
        {
            // CopperAge and every later era count as MetalAge.
            return mSaveState.Era >= Era.CopperAge ? SuperEra.MetalAge : SuperEra.StoneAge;
        }

        public int getHuntedAnimalCount(AnimalType animalType)
        {
            return mSaveState.KnownEntitities.getAmount(animalType);
        }

        /// <summary>
        /// Reads only the tally for the primitive human type, so kills recorded under other raider
        /// human types are not included here.
        /// </summary>
        public int getKilledRaiderCount()
        {
            return mSaveState.KnownEntitities.getAmount(TransientSingleton<EntityTypeConstants>.CurrentInstance.getPrimitiveHumanType());
        }

        public int getProducedResourceCount(ResourceType resourceType)
        {
            return mSaveState.KnownEntitities.getAmount(resourceType);
        }

        /// <summary>
        /// Scans every tech type and stops at the first one that is still locked and passes
        /// isUnlockable.
        /// </summary>
        public bool anyTechsUnlockable()
        {
            List<EntityType> techTypes = EntityTypeManager.CurrentInstance.getTypeEntities<TechType>();
            int techCount = techTypes.Count;
            EntityManager entityManager = EntityManager.CurrentInstance;
            for (int i = 0; i < techCount; i++)
            {
                TechType techType = (TechType)techTypes[i];
                if (EntityManager.CurrentInstance.isTechUnlocked(techType) == false)
                {
                    if (isUnlockable(techType))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool isUnlockable(TechType techType)
        {
            // Era techs are allowed one era early, because unlocking them is what moves the game
            // into their era. An era tech for era N therefore qualifies while the current era is
            // N-1.
            Era techEra = techType.hasAnyFlag(EntityFlags.EraTech) ? techType.getEra() - 1 : techType.getEra();
            return EntityManager.CurrentInstance.areRequirementsMet(techType)
                && getEra() >= techEra
                && (getKnowledgeAmount() >= techType.getKnowledgeRequired());
        }

        public EntityAmounts getKnownEntities()
        {
            return mSaveState.KnownEntitities;
        }

        public float getEraUnlockTime(Era era)
        {
            return mSaveState.EraUnlockTimes[(int)era];
        }

        /// <summary>
        /// With knowledge disabled nothing happens, not even the message. If every tech is
        /// unlocked, the milestone is still announced, but without the earned line and without
        /// adding points.
        /// </summary>
        public void onMilestoneUnlocked(Milestone milestone)
        {
            if (mSaveState.KnowledgeEnabled)
            {
                if (EntityManager.CurrentInstance.countLockedTechs() > 0)
                {
                    string message = StringList.get("message_milestone_unlocked") + StringList.get("colon") + StringList.get("milestone_" + milestone.getId()) + "\n" + StringList.get("knowledge_earned", MilestoneKnowledge.ToString());
                    MessageLog.CurrentInstance.add(message, GlobalResources.getIcon(Icon.Milestone), null, milestone, MessageFlags.Important);
                    mSaveState.KnowledgeAmount += MilestoneKnowledge;
                }
                else
                {
                    string message = StringList.get("message_milestone_unlocked") + StringList.get("colon") + StringList.get("milestone_" + milestone.getId());
                    MessageLog.CurrentInstance.add(message, GlobalResources.getIcon(Icon.Milestone), null, milestone, MessageFlags.Important);
                }
                GameGuiManager.CurrentInstance.requestRefresh();
            }
        }

        public void setKnowledgeEnabled(bool enabled)
        {
            mSaveState.KnowledgeEnabled = enabled;
        }
        public bool isKnowledgeEnabled()
        {
            return mSaveState.KnowledgeEnabled;
        }

        /// <summary>
        /// Callers must pass an animal, structure or resource type. Any other type leaves counts
        /// null, and the overload then dereferences it.
        /// </summary>
        public int getNextCount(EntityType entityType, int count)
        {
            int[] counts = null;
            if (entityType is AnimalType)
                counts = AnimalCounts;
            else if (entityType is StructureType)
                counts = StructureCounts;
            else if (entityType is ResourceType)
                counts = ResourceCounts;
            return getNextCount(counts, count);
        }

        /// <summary>
        /// Returns the first threshold strictly greater than count. For example, in ResourceCounts
        /// 100 gives 250, 0 gives 10, and any count of 1000 or more gives int.MaxValue, which
        /// stands for no further threshold.
        /// </summary>
        public int getNextCount(int[] counts, int count)
        {
            for (int i = 0; i < counts.Length; i++)
            {
                if (count < counts[i])
                {
                    return counts[i];
                }
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Only stores the multiplier in the save state; it is read back through
        /// getTechCostMultiplier.
        /// </summary>
        public void setKnowledgeParameters(float techCostMultiplier)
        {
            mSaveState.TechCostMultiplier = techCostMultiplier;
        }

        public float getTechCostMultiplier()
        {
            return mSaveState.TechCostMultiplier;
        }

        /// <summary>
        /// Persisted preference, only stored and returned here.
        /// </summary>
        public bool showTechConfirmMessages()
        {
            return mSaveState.ShowTechConfirmMessages;
        }

        public void setShowTechConfirmMessages(bool value)
        {
            mSaveState.ShowTechConfirmMessages = value;
        }
    }
}
