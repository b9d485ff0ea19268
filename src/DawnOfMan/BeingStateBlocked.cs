/*
 * Holds an active being in place with a looping idle animation, and sets it idle after ticks add
 * up to more than MaxTime seconds.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class BeingStateBlocked : BeingState
    {
        public BeingStateBlocked()
        {
            mSaveState.DerivedState = mBlockedSaveState;
        }

        public static BeingStateBlocked create()
        {
            BeingStateBlocked beingStateResting = new BeingStateBlocked();

            return beingStateResting;
        }

        public override void onInit()
        {
            // Only active beings may enter this state; otherwise it throws.
            if (!mBeing.isActive())
            {
                throw new System.Exception("Can not se an entity as blocked when not active");
            }

            mBeing.playAnimation(AnimationType.Idle, WrapMode.Loop);
        }

        public override void tick(float timeStep)
        {
            // Time is saved, so a loaded blocked state continues its 3-second count instead of
            // restarting.
            mBlockedSaveState.Time += timeStep;

            if (mBlockedSaveState.Time > MaxTime)
            {
                mBeing.setIdle(AnimationType.Count);
            }
        }

        public const float MaxTime = 3.0f;

        private class BlockedSaveState
        {
            public float Time;
        }

        private BlockedSaveState mBlockedSaveState = new BlockedSaveState();
    }
}
