/*
 * Maps enum ids to live game readings. Each getter switches on its enum, reads the matching
 * scenario, manager, profile or camera singleton, and throws System.Exception for a member it has
 * no case for. ConditionValueEquals, ConditionValueReached, ConditionTimeElapsed and the entity
 * count conditions read game state through these methods.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public static class GameValue
    {
        public static string getStringGameValue(StringGameValue gameValue)
        {
            switch (gameValue)
            {
                case StringGameValue.CurrentScenario:
                    // Returns null when no scenario is running, so an equality test against it
                    // gives false instead of throwing.
                    return Scenario.CurrentInstance != null ? Scenario.CurrentInstance.getId() : null;
                case StringGameValue.CurrentEra:
                    // The era is returned as its enum member name, so comparisons against it must
                    // use that spelling.
                    return KnowledgeManager.CurrentInstance.getEra().ToString();
                case StringGameValue.CurrentGameState:
                    return GameManager.Instance.getCurrentGameStateId();
            }

            throw new System.Exception("Invalid string game value: " + gameValue);
        }

        public static int getIntGameValue(IntGameValue gameValue)
        {
            switch (gameValue)
            {
                case IntGameValue.Population:
                    return EntityManager.CurrentInstance.getAliveResidentCount();
                case IntGameValue.DomesticAnimalCount:
                    return EntityManager.CurrentInstance.getResidentAnimalCount();
                // Milestone totals come from the player profile, counted separately for each game
                // mode.
                case IntGameValue.CompletedMilestones:
                    return Profile.Instance.getTotalMilestones(GameModeType.Normal);
                case IntGameValue.CompletedHardcoreMilestones:
                    return Profile.Instance.getTotalMilestones(GameModeType.Hardcore);
                case IntGameValue.ResidentCount:
                    // This is the only case in this method that guards against a missing
                    // EntityManager, returning 0; the other cases use the singletons directly.
                    return EntityManager.CurrentInstance != null ? EntityManager.CurrentInstance.getResidentCount() : 0;
                case IntGameValue.KnowledgeAmount:
                    return KnowledgeManager.CurrentInstance.getKnowledgeAmount();
                case IntGameValue.GameSpeed:
                    // The time scale is rounded to the nearest integer, so 2.4 reads as 2 and 0.6
                    // reads as 1.
                    return Mathf.RoundToInt(TimeManager.CurrentInstance.getTimeScale());
            }

            throw new System.Exception("Invalid int game value: " + gameValue);
        }

        public static float getFloatGameValue(FloatGameValue gameValue)
        {
            switch (gameValue)
            {
                case FloatGameValue.CameraDistanceMoved:
                    return GameCamera.CurrentInstance.getDisplacementFromReferencePosition();
                case FloatGameValue.CameraAngleRotated:
                    return GameCamera.CurrentInstance.getAngleFromReferenceRotation();
            }

            throw new System.Exception("Invalid float game value: " + gameValue);
        }

        /// <summary>
        /// Returns elapsed time as a double; each case reads one EventManager counter.
        /// </summary>
        public static double getTimeGameValue(TimeGameValue gameValue)
        {
            switch (gameValue)
            {
                case TimeGameValue.GameTime:
                    return EventManager.CurrentInstance.getGameTimeElapsed();
                case TimeGameValue.RealTime:
                    return EventManager.CurrentInstance.getRealTimeElapsed();
                case TimeGameValue.EraRealTime:
                    return EventManager.CurrentInstance.getEraRealTimeElapsed();
                case TimeGameValue.GoalsCompletedTime:
                    return EventManager.CurrentInstance.getGoalsCompletedTimeElapsed();
                case TimeGameValue.EventTriggeredTime:
                    return EventManager.CurrentInstance.getEventTriggeredTimeElapsed();
                case TimeGameValue.PrimalVisionTime:
                    return EventManager.CurrentInstance.getPrimalVisionTimeElapsed();
                case TimeGameValue.MessageTime:
                    return EventManager.CurrentInstance.getMessageTimeElapsed();
            }

            throw new System.Exception("Invalid time game value: " + gameValue);
        }

        /// <summary>
        /// entityType is cast to the subtype each counter needs, and a type of the wrong kind makes
        /// the cast throw InvalidCastException. KilledRaiders and LockedTechs ignore entityType.
        /// </summary>
        public static int getEntityCountGameValue(EntityCountGameValue gameValue, EntityType entityType)
        {
            switch (gameValue)
            {
                case EntityCountGameValue.All:
                    return EntityManager.CurrentInstance.getEntityCount(entityType);
                case EntityCountGameValue.HuntedAnimals:
                    return KnowledgeManager.CurrentInstance.getHuntedAnimalCount((AnimalType)entityType);
                case EntityCountGameValue.KilledRaiders:
                    return KnowledgeManager.CurrentInstance.getKilledRaiderCount();
                case EntityCountGameValue.ProducedResources:
                    return KnowledgeManager.CurrentInstance.getProducedResourceCount((ResourceType)entityType);
                case EntityCountGameValue.BuiltStructures:
                    return EntityManager.CurrentInstance.getBuiltEntityCount(Team.Player, (BuildableType)entityType);
                case EntityCountGameValue.AliveAnimals:
                    return EntityManager.CurrentInstance.getAliveEntityCount((AnimalType)entityType);
                case EntityCountGameValue.DeadAnimals:
                    return EntityManager.CurrentInstance.getDeadAnimalCount((AnimalType)entityType);
                case EntityCountGameValue.PredictedAmount:
                    // Adds the current count to the output the craft queue predicts: 5 existing
                    // plus 3 predicted gives 8.
                    int count = EntityManager.CurrentInstance.getEntityCount(entityType);
                    count += CraftQueue.calculatePredictedProduction().getAmount(entityType);

                    return count;
                case EntityCountGameValue.LockedTechs:
                    return EntityManager.CurrentInstance.countLockedTechs();
                case EntityCountGameValue.ContinuousAmount:
                    return EntityManager.CurrentInstance.getContinuousRecipeCount((Recipe)entityType);
            }

            throw new System.Exception("Invalid entity count: " + gameValue);
        }
    }
}
