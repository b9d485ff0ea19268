using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that removes the trees within Radius of a map position (x, z).
    /// </summary>
    public class ActionClearTrees : ScenarioAction
    {
        class State
        {
            public Vector2 Position;
            public float Radius = 10f;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<TerrainManager>.CurrentInstance.removeTrees(new Vector3(mState.Position.x, 0f, mState.Position.y), mState.Radius);
        }
    }
}
