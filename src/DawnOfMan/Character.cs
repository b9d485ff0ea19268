/*
 * Wraps a GameObject that walks along the world x axis at its own speed, and plays its child
 * animations at that same speed, or freezes them when paused.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class Character
    {
        private float mSpeed;
        private GameObject mObject;

        public Character( GameObject gameObject, float speedMultiplier )
        {
            mObject = gameObject;
            // The random factor lies between 1.0 and 1.5, so a multiplier of 2 gives a speed
            // between 2 and 3.
            mSpeed = Singleton<RandomGenerator>.Instance.range( 1.0f, 1.5f ) * speedMultiplier;
        }

        public GameObject getObject()
        {
            return mObject;
        }

        public float getSpeed()
        {
            return mSpeed;
        }

        public void destroy()
        {
            UnityEngine.Object.Destroy( mObject );
        }

        public void advance( float timeStep )
        {
            mObject.transform.position += Vector3.right * timeStep * mSpeed;
        }

        public void setPaused( bool paused )
        {
            var animation = mObject.GetComponentInChildren<Animation>();
            foreach ( AnimationState state in animation )
            {
                state.speed = paused ? 0 : mSpeed;
            }
        }
    }
}
