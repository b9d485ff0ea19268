/*
 * Base class for event conditions. Subclasses implement evaluate and may override deserialize to
 * read their own State, and addAllToDeserializer registers each listed type with a Deserializer
 * under a short name. serialize writes nothing, so no condition state is written out through it.
 */
using MeldeMex;

namespace DawnOfMan
{
    public abstract class LogicalCondition : SelfSerializable
    {
        /// <summary>
        /// The default EventReason.Update applies only when a call goes through a
        /// LogicalCondition-typed reference. C# takes default arguments from the compile-time type,
        /// and the overrides declare none.
        /// </summary>
        public abstract bool evaluate(EventReason eventReason = EventReason.Update);

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
        }

        public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
        }

        private static void add<T>(Deserializer deserializer) where T : LogicalCondition
        {
            // The registered name drops "Condition": ConditionEntityCountReached registers as
            // "EntityCountReached" and ConditionOr as "Or".
            deserializer.registerType<T>(typeof(T).Name.Replace("Condition", string.Empty));
        }

        public static void addAllToDeserializer(Deserializer deserializer)
        {
            add<ConditionNot>(deserializer);
            add<ConditionOr>(deserializer);
            add<ConditionAnd>(deserializer);
            add<ConditionAnyTasksActive>(deserializer);
            add<ConditionAnyWorkAreasActive>(deserializer);
            add<ConditionInitGame>(deserializer);
            add<ConditionNewGame>(deserializer);
            add<ConditionValueEquals>(deserializer);
            add<ConditionValueReached>(deserializer);
            add<ConditionTimeElapsed>(deserializer);
            add<ConditionEntityCountReached>(deserializer);
            add<ConditionEntityCountComparison>(deserializer);
            add<ConditionEntityNearMarker>(deserializer);
            add<ConditionEraUnlocked>(deserializer);
            add<ConditionTechUnlocked>(deserializer);
            add<ConditionScenarioCompleted>(deserializer);
            add<ConditionIsGameInteractionPending>(deserializer);
            add<ConditionIsAlive>(deserializer);
        }
    }
}
