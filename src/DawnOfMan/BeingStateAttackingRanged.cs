/*
 * Drives a human's repeated throws at a target. startThrow checks weapon, range and target, then
 * starts a wind-up of ThrowDelay seconds. When the wind-up expires, update calls doThrow, which
 * launches a missile and starts a cooldown of ThrowCooldown seconds, after which another throw is
 * attempted while a hunting weapon remains. The static onMissileDone callback receives the
 * missile's result later and applies damage without using this state. The being is cast to Human
 * in several places, so this state expects a human.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class BeingStateAttackingRanged : BeingState
    {
        public BeingStateAttackingRanged()
        {
            mSaveState.DerivedState = mAttackingSaveState;
        }

        public static BeingStateAttackingRanged create(PhysicalEntity target)
        {
            BeingStateAttackingRanged beingStateResting = new BeingStateAttackingRanged();

            beingStateResting.initState(target);

            return beingStateResting;
        }

        public void initState(PhysicalEntity target)
        {
            mAttackingSaveState.Target = new EntityRef<PhysicalEntity>(target);
        }

        public override void init( Being being)
        {
            base.init(being);

            // A fresh state has TimeLeft 0 and begins a throw. A positive value means a wind-up or
            // cooldown is already counting, so only the animation is restarted and the timers are
            // kept.
            if (mAttackingSaveState.TimeLeft > 0.0f)
            {
                mBeing.playAnimation(AnimationType.AttackingRanged, WrapMode.Once, AudioList<AudioListGame>.Instance.AttackRanged);
            }
            else
            {
                startThrow();
            }
        }

        public override void update(float timeStep)
        {
            mAttackingSaveState.TimeLeft -= timeStep;

            // The cycle is a 0.5 s wind-up, the throw and a 1.0 s cooldown, giving one throw every
            // 1.5 s while the target stays valid and in range.
            if (mAttackingSaveState.TimeLeft < 0.0f)
            {
                if (mAttackingSaveState.Thrown)
                {
                    Resource weapon = mBeing.findTool(ResourceAttribute.Hunting, false);

                    if (weapon != null)
                    {
                        startThrow();
                    }
                    else
                    {
                        // With no hunting weapon left, the human goes idle and its prop is
                        // cleared.
                        Human humanBeing = (Human)mBeing;

                        humanBeing.setIdle(AnimationType.Count);
                        humanBeing.setActiveProp(null);
                    }
                }
                else
                {
                    doThrow();
                }
                
            }
        }

        private static void onMissileDone(Missile missile, bool hit)
        {
            PhysicalEntity target = missile.getTarget();
            ResourceType weapon = missile.getWeapon();
            Being attacker = (Being)missile.getAttacker();
            if (hit)
            {
                float inFrontMultiplier = 1.0f;
                Animal targetAnimal = target as Animal;
                if (targetAnimal != null)
                {
                    // Damage doubles when the animal faces the same way the missile travels (a
                    // positive dot product, so it is struck from behind), or when the animal is
                    // idle.
                    if (Vector3.Dot(targetAnimal.getDirection(), missile.getDirection()) > 0 || targetAnimal.isIdle())
                    {
                        inFrontMultiplier = 2.0f;
                    }
                }

                // The result is a fraction of max health. For example, multiplier 2, efficiency 1,
                // ranged damage 30 and max health 120 give 0.5, and an origin less than 2 units
                // from the target's edge halves this to 0.25.
                float damage = inFrontMultiplier * attacker.getEfficiencyRatio() * weapon.getRangedDamage() / target.getMaxHealth();

                float distance = MathUtil.flatDistance(missile.getOrigin(), target.getPosition()) - target.getMaxHalfSize();

                if (distance < 2.0f)
                {
                    damage *= 0.5f;
                }

                if (target.attackDamage(damage, attacker))
                {
                    Animal animal = target as Animal;
                    // A kill yields a butcher task only for an animal target, and only when the
                    // thrower is a resident that is still active and alive.
                    if (animal != null && attacker.isActive() && attacker.isAlive())
                    {
                        Resident attackerResident = attacker as Resident;
                        if (attackerResident != null)
                        {
                            attackerResident.addButcherTask(animal);
                        }
                    }
                }
                else
                {
                    Singleton<SfxPlayer>.Instance.play3D(target.getHitVoice(), target.getPosition());
                }
            }
            else
            {
                Being targetBeing = target as Being;
                if (targetBeing != null)
                {
                    // A miss still registers the thrower as an attacker on a being target, and
                    // onViolence is reported on both hit and miss.
                    targetBeing.addAttacker(attacker);
                }
            }
            TransientSingleton<EntityManager>.CurrentInstance.onViolence(attacker, target);
        }

        private void startThrow()
        {
            mWeaponType = mBeing.findToolType(ResourceAttribute.Hunting);

            PhysicalEntity target = mAttackingSaveState.Target.Value;

            if (mWeaponType != null && target != null && target.isValidAttackTarget())
            {
                Vector3 targetVector = target.getPosition() - mBeing.getPosition();
                Vector3 flatVector = targetVector;
                flatVector.y = 0;
                float distance = flatVector.magnitude;

                // A weapon that also has a fighting attribute switches to melee when the target is
                // inside melee range. Otherwise the throw needs the target within the weapon's
                // hunting range, and in every other case the being goes idle.
                if (mWeaponType.getAttribute(ResourceAttribute.Fighting) > 0 && distance < mBeing.getMeleeAttackRange(target, mWeaponType))
                {
                    mBeing.setState(BeingStateAttackingMelee.create(target));
                }
                else if (distance < mWeaponType.getRange(ResourceAttribute.Hunting))
                {
                    mAttackingSaveState.Thrown = false;
                    mAttackingSaveState.TimeLeft = ThrowDelay;

                    if (target is Resident)
                    {
                        // Only resident targets cause the thrower to be reported to the attack
                        // manager as a danger.
                        TransientSingleton<AttackManager>.CurrentInstance.onDanger(mBeing);
                    }

                    // The prop is created once and reused. A spear throw clears it in doThrow, so
                    // the next startThrow creates a fresh one.
                    if (mProp == null)
                    {
                        Human humanBeing = (Human)mBeing;
                        mProp = humanBeing.setToolProp(mWeaponType);
                    }

                    AnimationType at = mWeaponType.getAttackRangedAnimation();
                    AnimationType animationType = (at == AnimationType.Count ? AnimationType.AttackingRanged : at);

                    mBeing.playAnimation(animationType, WrapMode.Once, AudioList<AudioListGame>.Instance.AttackRanged);
                    // Turning is skipped within 1 unit so that a tiny vector is not normalized.
                    if (distance > 1.0f)
                    {
                        mBeing.setDirection(MathUtil.flatten(targetVector).normalized);
                    }
                }
                else
                {
                    mBeing.setIdle(AnimationType.Count);
                }
            }
            else
            {
                mBeing.setIdle(AnimationType.Count);
            }
        }

        private void doThrow()
        {
            Human humanBeing = (Human)mBeing;
           
            mAttackingSaveState.Thrown = true;
            mAttackingSaveState.TimeLeft = ThrowCooldown;

            PhysicalEntity target = mAttackingSaveState.Target.Value;
            if (target != null)
            {
                Resource weapon = humanBeing.findTool(ResourceAttribute.Hunting, false);

                if (weapon != null)
                {
                    if (mProp != null)
                    {
                        // The missile starts from the prop's current world position and reports
                        // back through onMissileDone. No missile is thrown when no prop exists.
                        TransientSingleton<EntityManager>.CurrentInstance.getMissileManager().throwAtTarget(mProp.transform.position, mBeing, target, weapon.getResourceType(), onMissileDone);

                        if (weapon.getResourceType().getProjectileType() == ProjectileType.Spear)
                        {
                            mProp = null;
                            humanBeing.setActiveProp(null);
                        }
                    }

                    // One usage is spent per throw, and the active prop is cleared when onUsage
                    // returns true.
                    if (weapon.onUsage(1))
                    {
                        mBeing.setActiveProp(null);
                    }
                }
            }
        }

        public override bool isConcealed()
        {
            return true;
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mAttackingSaveState.Target.Value;
        }

        public override bool shouldReactToAttack(PhysicalEntity attacker)
        {
            // The human reacts only to an attacker that still exists and is active, is within
            // melee range for the human's fighting tool type, and only when the human carries some
            // fighting attribute.
            if(attacker != null && !attacker.isDestroyed() && attacker.isActive() )
            {
                Human humanBeing = (Human)mBeing;
                float mDistance = attacker.distance(mBeing);

                if (mDistance < mBeing.getMeleeAttackRange(attacker, humanBeing.findToolType(ResourceAttribute.Fighting)) && humanBeing.getToolsAttribute(ResourceAttribute.Fighting) > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public const float ThrowDelay = 0.5f;
        public const float ThrowCooldown = 1.0f;

        private const float MinDistanceForHerbivoreBonus = 8.0f;

        private ResourceType mWeaponType;
        private GameObject mProp;

        private class AttackingSaveState
        {
            public float TimeLeft;
            public EntityRef<PhysicalEntity> Target;
            public bool Attacked;
            public bool Thrown;
        }

        private AttackingSaveState mAttackingSaveState = new AttackingSaveState();
    }
}
