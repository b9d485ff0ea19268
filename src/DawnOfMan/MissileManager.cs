/*
 * Owns all missiles in flight under one parent game object, advancing each one per update and
 * destroying those whose flight has ended. throwAtTarget leads a moving target by predicting where
 * it will be after the straight-line travel time, then creates a missile aimed at that point.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class MissileManager
    {
        public const float MissileSpeed = 15.0f;

        GameObject mParentObject;
        List<Missile> mMissiles;
        List<Missile> mMissilesPendingDestruction;

        public MissileManager()
        {
            mParentObject = new GameObject();
            mParentObject.name = "Missiles";
            mMissiles = new List<Missile>();
            mMissilesPendingDestruction = new List<Missile>();
        }

        /// <summary>
        /// Destroys each live missile's object before the parent. Missiles are not notified through
        /// their callbacks.
        /// </summary>
        public void destroy()
        {
            for (int i = 0; i < mMissiles.Count; ++i)
            {
                mMissiles[i].destroy();
            }
            mMissiles.Clear();
            GameObject.Destroy(mParentObject);
        }

        /// <summary>
        /// The count is captured before the loop, so missiles created during it, for example by
        /// callbacks, first update on the next call. Removal is deferred to a second list so
        /// indices stay valid while iterating.
        /// </summary>
        public void update(float timeStep)
        {
            int missileCount = mMissiles.Count;
            for (int i = 0; i < missileCount; ++i)
            {
                if (mMissiles[i].update(timeStep))
                {
                    mMissilesPendingDestruction.Add(mMissiles[i]);
                }
            }
            if (mMissilesPendingDestruction.Count > 0)
            {
                for (int i = 0; i < mMissilesPendingDestruction.Count; ++i)
                {
                    Missile missile = mMissilesPendingDestruction[i];
                    missile.destroy();
                    mMissiles.Remove(missile);
                }
                mMissilesPendingDestruction.Clear();
            }
        }

        public void throwAtTarget(Vector3 origin, PhysicalEntity attacker, PhysicalEntity target, ResourceType weapon, MissileCallback callback)
        {
            // Lead prediction: a target 30 units away gives 2 seconds of travel at speed 15. A
            // target moving at 1 unit per second is then aimed 2 units ahead of its missile target
            // point.
            float travelTime = Vector3.Distance(target.getPosition(), origin) / MissileSpeed;
            Vector3 missileDestination = target.getMissileTarget() + target.getVelocity() * travelTime;
            TransientSingleton<EntityManager>.CurrentInstance.getMissileManager().create(weapon.getModelProjectile(), origin, missileDestination, attacker, target, weapon, callback);
        }

        /// <summary>
        /// The prefab is instantiated under the shared parent, placed at the origin and turned
        /// toward the destination before the Missile records its origin from that position.
        /// </summary>
        public void create(GameObject prefab, Vector3 origin, Vector3 destination, PhysicalEntity attacker, PhysicalEntity target, ResourceType weapon, MissileCallback callback)
        {
            GameObject missileGameObject = GameObject.Instantiate(prefab);
            missileGameObject.transform.parent = mParentObject.transform;
            missileGameObject.transform.position = origin;
            missileGameObject.transform.forward = (destination - origin).normalized;

            Missile missile = new Missile(missileGameObject, destination, attacker, target, weapon, MissileSpeed, callback);
            mMissiles.Add(missile);
        }
    }
}
