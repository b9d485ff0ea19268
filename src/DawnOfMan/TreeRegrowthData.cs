/*
 * A countdown for one tree's regrowth, holding the original tree reference, an optional young-tree
 * reference and the remaining time, all serialized together. update subtracts the step and reports
 * when the timer reaches zero or below. isPending is true while time remains, and resetGrowthData
 * restarts the countdown and clears the young tree.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class TreeRegrowthData : SelfSerializable
    {
        public TreeRegrowthData()
        {
        }

        public TreeRegrowthData( TreeRef treeRef, float timeLeft )
        {
            mState.TreeTef = treeRef;
            mState.Timer = timeLeft;
        }

        public TreeRef getTree()
        {
            return mState.TreeTef;
        }

        public TreeRef getYoungTree()
        {
            return mState.YoungTreeRef;
        }

        public float getTimer()
        {
            return mState.Timer;
        }

        /// <summary>
        /// Checks the same boundary as update: at exactly 0 the timer is no longer pending.
        /// </summary>
        public bool isPending()
        {
            return mState.Timer > 0;
        }

        /// <summary>
        /// Restarts at 1440, in the same units as update's timeStep, and drops any young-tree
        /// reference.
        /// </summary>
        public void resetGrowthData()
        {
            mState.Timer = 1440;
            mState.YoungTreeRef = null;
        }

        /// <summary>
        /// From 1440, update(1000) leaves 440 and returns false; update(500) then leaves -60 and
        /// returns true.
        /// </summary>
        public bool update( float timeStep )
        {
            mState.Timer -= timeStep;

            return mState.Timer <= 0;
        }

        public void setYoungTree( TreeRef youngTreeRef )
        {
            mState.YoungTreeRef = youngTreeRef;
        }

        public void serialize( Serializer serializer, SerializerState serializerState )
        {
            serializer.serialize( mState, serializerState );
        }

        public void deserialize( Deserializer deserializer, DeserializerState deserializerState )
        {
            deserializer.deserialize( mState, deserializerState );
        }

        private class SaveState
        {
            public TreeRef TreeTef;
            public TreeRef YoungTreeRef;
            public float Timer;
        }

        private SaveState mState = new SaveState();
    }
}
