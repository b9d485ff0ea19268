/*
 * Computes a world position for a new location marker and registers the marker with the
 * MarkerManager. run first reads the settlement's start location as the search origin, then picks
 * the position by MarkerType. A bank, entity or work area is found by its manager, and a detail or
 * minable is searched by TerrainManager within Radius. The default case uses the Position field
 * dropped to floor height. The marker then gets its scale and its required and excluded goals
 * before it is set.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that places a location marker at a map position (x, z), or at the nearest
    /// bank, deposit, detail, entity or work area of a kind from the start location.
    /// </summary>
    public class ActionSetLocationMarker : ScenarioAction
    {
        class State
        {
            /// <summary>
            /// Position is the default, and any MarkerType without its own case in run also uses
            /// the Position field.
            /// </summary>
            public MarkerType MarkerType = MarkerType.Position;
            /// <summary>
            /// Holds x and z; its y becomes the world z coordinate in run.
            /// </summary>
            public Vector2 Position;
            /// <summary>
            /// The entity type for NearestEntity, the mined resource type for NearestMinable.
            /// </summary>
            public EntityTypeRef<PhysicalEntityType> EntityType = new EntityTypeRef<PhysicalEntityType>();
            /// <summary>
            /// Work area type id passed to TaskManager for NearestWorkArea.
            /// </summary>
            public string WorkAreaType = null;
            public int DetailIndex = 0;
            /// <summary>
            /// Search radius for NearestMinable and NearestDetail.
            /// </summary>
            public float Radius = 200f;
            /// <summary>
            /// Passed to the LocationMarker constructor along with the position.
            /// </summary>
            public float Scale = 1f;
            public GoalRef RequiredGoal = new GoalRef();
            public GoalRef ExcludedGoal = new GoalRef();
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            // Every search case measures from here; the Position case ignores it.
            Vector3 origin = TransientSingleton<SettlementManager>.CurrentInstance.getStartLocation();
            Vector3 position;
            switch (mState.MarkerType)
            {
                case MarkerType.NearestBank:
                    position = TransientSingleton<BankManager>.CurrentInstance.findNearest(origin).getPosition();
                    break;
                case MarkerType.NearestMinable:
                    position = findNearestMinable(origin);
                    break;
                case MarkerType.NearestDetail:
                    position = TransientSingleton<TerrainManager>.CurrentInstance.findNearestDetail(origin, mState.Radius, mState.DetailIndex);
                    break;
                case MarkerType.NearestEntity:
                    position = TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<PhysicalEntity>(origin, mState.EntityType.Value).getPosition();
                    break;
                case MarkerType.NearestWorkArea:
                    position = TransientSingleton<TaskManager>.CurrentInstance.findNearestWorkArea(origin, mState.WorkAreaType).getPosition();
                    break;
                default:
                    // Position (40, 25) becomes the world point (40, 0, 25) before
                    // GameUtil.floorPosition adjusts it.
                    position = GameUtil.floorPosition(new Vector3(mState.Position.x, 0f, mState.Position.y));
                    break;
            }

            LocationMarker marker = new LocationMarker(position, mState.Scale);
            marker.setRequiredGoal(mState.RequiredGoal.Value);
            marker.setExcludedGoal(mState.ExcludedGoal.Value);
            TransientSingleton<MarkerManager>.CurrentInstance.setLocationMarker(marker);
        }

        private Vector3 findNearestMinable(Vector3 origin)
        {
            // The type's id, not the type itself, selects which minables are returned.
            List<MinableRef> minables = TransientSingleton<TerrainManager>.CurrentInstance.findMinables(origin, mState.Radius, mState.EntityType.getId());
            // When nothing is found, the marker stays at the start location.
            Vector3 nearest = origin;
            float nearestDistance = float.MaxValue;
            for (int i = 0; i < minables.Count; ++i)
            {
                Vector3 position = minables[i].getMinable().getPosition();
                // Squared distance is enough to compare and skips the square root; the strict
                // less-than keeps the first of equally near minables.
                float distance = (position - origin).sqrMagnitude;
                if (distance < nearestDistance)
                {
                    nearest = position;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }
    }
}
