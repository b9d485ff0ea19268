/*
 * Checks whether an animal of a configured type stands within a configured distance of the most
 * recent location marker. With no markers placed, or with a type that is not an animal, it returns
 * false.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ConditionEntityNearMarker : LogicalCondition
    {
        private State mState = new State();

        public ConditionEntityNearMarker()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            if (MarkerManager.CurrentInstance.anyLocationMarkers())
            {
                Vector3 markerPosition = MarkerManager.CurrentInstance.getLastLocationMarkerPosition();

                PhysicalEntityType entityType = mState.EntityType.Value;

                // Only AnimalType is handled here; any other PhysicalEntityType falls through to
                // false.
                if (entityType is AnimalType)
                {
                    Animal entity = EntityManager.CurrentInstance.findNearestActive<Animal>(markerPosition, (AnimalType)entityType);

                    // Squared lengths avoid a square root. With Distance 20 the squared length
                    // must be below 400, so an animal exactly 20 away fails because the test is
                    // strict.
                    if (entity != null && (entity.getPosition() - markerPosition).sqrMagnitude < mState.Distance * mState.Distance)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        private class State
        {
            public EntityTypeRef<PhysicalEntityType> EntityType = new EntityTypeRef<PhysicalEntityType>();
            public float Distance = 20.0f;
        }
    }
}
