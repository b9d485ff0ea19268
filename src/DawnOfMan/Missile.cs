/*
 * A single thrown projectile that flies along a parabolic arc from its origin to a fixed
 * destination, advanced once per step by its owner. Each update first tests the segment travelled
 * in the previous step against the target, then moves the object along the arc and turns it to
 * face its motion. Contact with the target, running past the time limit, or dropping below a
 * height floor ends the flight through the callback. On contact, beings get a dodge roll, and hits
 * play an impact sound and spawn particles. After destroy, getPosition and getDirection no longer
 * work.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class Missile
    {
        /// <summary>
        /// Peak arc height as a fraction of the straight origin-to-destination distance. It is
        /// reset in the constructor and raised for steeper throws.
        /// </summary>
        private float mHeightMultiplier = 0.1f;
        private float mTime;
        private float mTotalTime;        
        private float mTimeCutoff;
        private float mHeightCutoff;
        private MissileCallback mCallback;
        private GameObject mObject;
        private ResourceType mWeapon;
        private PhysicalEntity mAttacker;
        private PhysicalEntity mTarget;
        private Vector3 mOrigin;
        private Vector3 mDestination;
        private Vector3 mDirection;
        private Vector3 mPreviousPosition;

        public Missile(GameObject missileObject, Vector3 destination, PhysicalEntity attacker, PhysicalEntity target, ResourceType weapon, float speed, MissileCallback callback)
        {
            mObject = missileObject;
            mDestination = destination;
            mCallback = callback;

            mOrigin = missileObject.transform.position;
            mWeapon = weapon;
            mAttacker = attacker;
            mTarget = target;

            float distance = (destination - mOrigin).magnitude;
            // Expected flight time; for example, 30 units at speed 15 takes 2 seconds, and time01
            // in update measures progress against it.
            mTotalTime = distance / speed;

            // The flight gives up 2 seconds after the expected arrival, or once the missile sinks
            // 5 units below the attacker's height.
            mTimeCutoff = mTotalTime + 2.0f;
            mHeightCutoff = attacker.getPosition().y - 5.0f;

            mTime = 0.0f;
            TrailRenderer trailRenderer = mObject.AddComponent<TrailRenderer>();
            trailRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trailRenderer.material = GlobalResources.getMaterial(GlobalMaterial.Trail);
            trailRenderer.startWidth = 0.1f;
            trailRenderer.endWidth = 0.05f;

            mHeightMultiplier = 0.1f;
            // A steeper arc, with peak 0.15 of the distance, is used when the attacker is inactive
            // or the target is a watchtower.
            if (attacker.isActive() == false || target.hasAnyFlag(EntityFlags.Watchtower))
            {
                mHeightMultiplier = 0.15f;
            }

            Vector3 deltaDestination = mDestination - mObject.transform.position;
            // Facing is set only when the destination is distinguishably away; otherwise the
            // object keeps whatever forward it already had.
            if (deltaDestination.sqrMagnitude > Mathf.Epsilon)
            {
                mDirection = deltaDestination.normalized;
                mObject.transform.forward = mDirection;
            }

            mPreviousPosition = mObject.transform.position;
        }

        /// <summary>
        /// Returns true when the flight is over so the owner can remove it, and every call that
        /// returns true has invoked the callback first.
        /// </summary>
        public bool update(float timeStep)
        {
            mTime += timeStep;
            float time01 = mTime / mTotalTime;

            bool hit;
            if (doCollision(out hit))
            {
                mCallback(this, hit);
                return true;
            }
            else if (mTime < mTimeCutoff)
            {
                if (getPosition().y > mHeightCutoff)
                {
                    Vector3 d = mDestination - mOrigin;
                    // For example, a destination 20 units away with multiplier 0.1 peaks 2 units
                    // above the straight line.
                    float arcHeight = d.magnitude * mHeightMultiplier;
                    // h0p runs from -1 to 1 as time01 goes from 0 to 1, so arcPos = 1 - h0p² is 0
                    // at both ends and 1 at the midpoint. At time01 0.25, h0p is -0.5 and arcPos
                    // is 0.75. Past arrival arcPos turns negative, which drives the missile under
                    // the height floor.
                    float h0p = (time01 - 0.5f) * 2.0f;
                    float hypsInSquare = h0p * h0p;
                    float arcPos = -hypsInSquare + 1.0f;

                    mPreviousPosition = mObject.transform.position;
                    mObject.transform.position = mOrigin + d * time01 + arcPos * Constants.Vector3Up * arcHeight;
                    mObject.transform.forward = (mObject.transform.position - mPreviousPosition).normalized;
                    return false;
                }
            }
            mCallback(this, false);
            return true;
        }

        /// <summary>
        /// Returns true whenever the target's contact region is crossed, even if the target dodged;
        /// hit reports whether it actually landed. With no callback, no check is made and the
        /// flight can only time out.
        /// </summary>
        bool doCollision(out bool hit)
        {
            hit = false;
            if (mCallback != null)
            {
                Vector3 missilePosition, missileRayDirection;
                {
                    missilePosition = mObject.transform.position;
                    // The test point sits one unit ahead of the object along its facing, so
                    // contact registers slightly before the model reaches the target.
                    missilePosition += mObject.transform.forward;
                    missileRayDirection = mObject.transform.forward;
                }

                if (doIntersection(mPreviousPosition, missilePosition, mTarget.getCenter()))
                {
                    Being being = mTarget as Being;
                    // Non-beings are always hit, while beings escape with the probability given by
                    // their dodge chance.
                    if (being == null || (Singleton<RandomGenerator>.Instance.randomBool(being.getBeingType().getDodgeChance()) == false))
                    {
                        Singleton<SfxPlayer>.Instance.play3D(getProjectileImpactSound(mTarget), mTarget.getPosition());
                        hit = true;
                        if (mTarget.isActive())
                        {
                            Ray targetRay = new Ray(missilePosition, missileRayDirection);
                            float distance;
                            // The impact point comes from a ray along the missile's facing. If the
                            // ray misses the target, the distance is estimated as the centre
                            // distance minus the target's smallest half size.
                            if (mTarget.intersectsRay(targetRay, out distance) == false)
                            {
                                distance = Vector3.Distance(mTarget.getPosition(), missilePosition) - mTarget.getMinHalfSize();
                            }
                            ParticleWrapper ps = TransientSingleton<ParticleManager>.CurrentInstance.create(mTarget.getPhysicalEntityType().getImpactParticles(), targetRay.origin + targetRay.direction * distance, -targetRay.direction);
                            ps.stop(2f);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Samples the segment every 0.5 units, walking back from the current point toward the
        /// previous one, and checks each sample against a sphere around the target. The radius is
        /// max half size + 1 for structures and 2 × max half size + 1 otherwise, so a being with
        /// half size 0.5 has radius 2. Inactive targets never intersect, and a zero-length segment
        /// tests no samples.
        /// </summary>
        bool doIntersection(Vector3 missilePreviousPosition, Vector3 missilePosition, Vector3 targetPosition)
        {
            if (mTarget.isActive())
            {
                float maxHalfSize;
                if (mTarget is Structure)
                    maxHalfSize = mTarget.getMaxHalfSize() + 1.0f;
                else
                    maxHalfSize = (mTarget.getMaxHalfSize() * 2.0f) + 1.0f;

                float maxHalfSizeSqr = (maxHalfSize * maxHalfSize);
                Vector3 missileDirection = (missilePreviousPosition - missilePosition).normalized;
                float rayLength = Vector3.Distance(missilePreviousPosition, missilePosition);
                for (float i = 0.0f; i < rayLength; i += 0.5f)
                {
                    Vector3 stepMissilePosition = missilePosition + (missileDirection * i);
                    if ((stepMissilePosition - targetPosition).sqrMagnitude < maxHalfSizeSqr)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The sound depends on the target kind, being or not, and on the projectile: rocks sound
        /// blunt, every other projectile type sounds piercing.
        /// </summary>
        public SfxDefinition3D getProjectileImpactSound(PhysicalEntity targetEntity)
        {
            if (targetEntity is Being)
            {
                switch (mWeapon.getProjectileType())
                {
                    case ProjectileType.Rock:
                        return AudioList<AudioListGame>.Instance.MissileBluntHitBeing;
                    default:
                        return AudioList<AudioListGame>.Instance.MissilePiercingHitBeing;
                }
            }
            else
            {
                switch (mWeapon.getProjectileType())
                {
                    case ProjectileType.Rock:
                        return AudioList<AudioListGame>.Instance.MissileBluntHitStructure;
                    default:
                        return AudioList<AudioListGame>.Instance.MissilePiercingHitStructure;
                }
            }
        }

        public void destroy()
        {
            GameObject.Destroy(mObject);
            mObject = null;
        }

        public Vector3 getDestination()
        {
            return mDestination;
        }

        public Vector3 getOrigin()
        {
            return mOrigin;
        }

        public Vector3 getPosition()
        {
            return mObject.transform.position;
        }

        public Vector3 getDirection()
        {
            return mObject.transform.forward;
        }

        public PhysicalEntity getTarget()
        {
            return mTarget;
        }

        public PhysicalEntity getAttacker()
        {
            return mAttacker;
        }

        public ResourceType getWeapon()
        {
            return mWeapon;
        }
    }
}
