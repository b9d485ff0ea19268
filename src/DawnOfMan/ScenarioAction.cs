/*
 * Base class for scenario actions. Each subclass implements run and may read its settings in
 * deserialize, and serialize writes nothing by default. addAllToDeserializer registers every
 * listed action class with a deserializer so scenario data can name it.
 */
using System;

using MeldeMex;

namespace DawnOfMan
{
    public abstract class ScenarioAction : SelfSerializable
    {
        public abstract void run(Scenario scenario);

        public virtual void serialize(Serializer serializer, SerializerState serializerState) {}

        public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState) {}

        /// <summary>
        /// The registered name is the class name with every occurrence of "Action" removed, so
        /// ActionSetWeather becomes SetWeather and ActionSpawn becomes Spawn.
        /// </summary>
        private static void add<T>(Deserializer deserializer) where T : ScenarioAction
        {
            deserializer.registerType<T>(typeof(T).Name.Replace("Action", string.Empty));
        }
        
        /// <summary>
        /// Only classes listed here can be created from scenario data, so a new action class needs
        /// its own line.
        /// </summary>
        public static void addAllToDeserializer(Deserializer deserializer)
        {
            add<ActionClearTrees>(deserializer);
            add<ActionSetLocationMarker>(deserializer);
            add<ActionSetUiMarker>(deserializer);
            add<ActionQuitGame>(deserializer);
            add<ActionSpawn>(deserializer);
            add<ActionTriggerRaiderAttack>(deserializer);
            add<ActionUnlock>(deserializer);
            add<ActionSetGoal>(deserializer);
            add<ActionSetGoalsHint>(deserializer);
            add<ActionFocusCamera>(deserializer);
            add<ActionClearLocationMarkers>(deserializer);
            add<ActionClearUiMarkers>(deserializer);
            add<ActionClearGoals>(deserializer);
            add<ActionSetTraderPeriod>(deserializer);
            add<ActionSetMigrationParameters>(deserializer);
            add<ActionSetKnowledgeParameters>(deserializer);
            add<ActionSetBirthParameters>(deserializer);
            add<ActionSetDiseaseParameters>(deserializer);
            add<ActionSetAnimalPopulation>(deserializer);
            add<ActionHideUi>(deserializer);           
            add<ActionSetUiLocked>(deserializer);
            add<ActionSetTimeScale>(deserializer);
            add<ActionSetWeather>(deserializer);
            add<ActionSetRaider>(deserializer);
            add<ActionSetTimeOfYear>(deserializer);
            add<ActionSetFeatureEnabled>(deserializer);
            add<ActionSetGameplayFlags>(deserializer);
            add<ActionShowMessage>(deserializer);
            add<ActionModifyLocation>(deserializer);
        }
    }
}
