using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that reshapes the ground around a map position (x, z) as foundations do:
    /// optionally flattens it, paints a circle of Radius with a terrain texture and removes the
    /// details and small trees there.
    /// </summary>
    public class ActionModifyLocation : ScenarioAction
    {
        class State
        {
            public Vector2 Position;
            public float Radius = 10f;
            public TerrainTexture TerrainTexture = TerrainTexture.Dirt;
            public bool Flatten = true;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            // Height and texture changes are not saved, so scenarios run this from an event that
            // also runs when a game is loaded.
            Vector3 position = GameUtil.floorPosition(new Vector3(mState.Position.x, 0f, mState.Position.y));
            Bounds bounds = new Bounds(position, new Vector3(mState.Radius * 2f, 1f, mState.Radius * 2f));
            TransientSingleton<TerrainManager>.CurrentInstance.addFoundations(bounds, mState.TerrainTexture, mState.Flatten, mState.Radius);
        }
    }
}
