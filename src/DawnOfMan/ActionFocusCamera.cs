using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that moves the camera to look at the last location marker, the average of
    /// all location markers, or the entity with the given name.
    /// </summary>
    public class ActionFocusCamera : ScenarioAction
    {
        class State
        {
            public FocusCameraLocation Location = FocusCameraLocation.LastMarker;
            public string Name = null;
            public float Distance = 30f;
            /// <summary>
            /// Camera yaw in degrees.
            /// </summary>
            public float Rotation = 0f;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            MarkerManager markerManager = TransientSingleton<MarkerManager>.CurrentInstance;
            Vector3 position;
            switch (mState.Location)
            {
                case FocusCameraLocation.MarkerAverage:
                    position = markerManager.getMarkerAveragePosition();
                    break;
                case FocusCameraLocation.Entity:
                    // Searched from the world origin like named placements in ActionSpawn.
                    position = TransientSingleton<EntityManager>.CurrentInstance.findNearestNamed(Vector3.zero, mState.Name).getPosition();
                    break;
                default:
                    position = markerManager.getLastLocationMarkerPosition();
                    break;
            }
            TransientSingleton<GameCamera>.CurrentInstance.focus(position, mState.Distance, mState.Rotation);
        }
    }
}
