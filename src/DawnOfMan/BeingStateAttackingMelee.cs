/*
 * Runs a melee attack as a timed loop. onInit picks the weapon's attack animation and sound and
 * faces the target, and onFirstInit sets the countdown to the being's attack hit time. Each update
 * drains that countdown while sliding the attacker a short way toward the target. When the
 * countdown runs out, onHit checks damage and range, applies the blow and adds the attack period
 * for the next swing. It stops by setting the being idle when the target dies, is out of reach or
 * the weapon's onUsage returns true.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class BeingStateAttackingMelee : BeingState
    {
        public BeingStateAttackingMelee()
        {
            mSaveState.DerivedState = mMeleeSaveState;
        }

        public static BeingStateAttackingMelee create(PhysicalEntity target)
        {
            BeingStateAttackingMelee beingStateResting = new BeingStateAttackingMelee();

            beingStateResting.initState(target);

            return beingStateResting;
        }

        public void initState(PhysicalEntity target)
        {
            mMeleeSaveState.Target = new EntityRef<PhysicalEntity>(target);
        }

        public override void onInit()
        {
            ResourceType toolResourceType = mBeing.findToolType(ResourceAttribute.Fighting);
            // A tool type with no melee animation, or no fighting tool at all, falls back to the
            // generic Attacking animation through the AnimationType.Count sentinel.
            AnimationType at = (toolResourceType != null ? toolResourceType.getAttackMeleeAnimation() : AnimationType.Count);
            AnimationType animationType = (at == AnimationType.Count ? AnimationType.Attacking : at);

            SfxDefinition3D attackDefinition = AudioList<AudioListGameEntities>.Instance.getAttackSound(mBeing.getBeingType());
            Human human = mBeing as Human;
            if (human != null)
            {
                // Humans always use the shared melee attack sound instead of the per-being-type
                // sound.
                attackDefinition = AudioList<AudioListGame>.Instance.AttackMelee;
            }

            mBeing.playAnimation(animationType, WrapMode.Loop, attackDefinition );
            mBeing.setActiveProp(toolResourceType);

            PhysicalEntity target = mMeleeSaveState.Target.Value;

            if (target != null)
            {
                // Two player-team entities fighting each other is treated as an error and throws.
                if (target.getTeam() == Team.Player && mBeing.getTeam() == Team.Player)
                {
                    throw new System.Exception("Player entity trying to attack another player entity");
                }

                Vector3 targetVector = target.getPosition() - mBeing.getPosition();
                // The direction is set only when the squared distance exceeds 0.1 (about 0.32
                // units), because normalizing a near-zero vector gives no usable heading.
                if (targetVector.sqrMagnitude > 0.1f)
                {
                    mBeing.setDirection(MathUtil.flatten(targetVector).normalized);
                }
            }
        }

        public override void onFirstInit()
        {
            // The first hit lands after getAttackHitTime seconds, and later hits are spaced by
            // getAttackPeriod in onHit.
            mMeleeSaveState.TimeLeft = mBeing.getAttackHitTime();

            Human humanBeing = mBeing as Human;
            if (humanBeing != null)
            {
                Singleton<SfxPlayer>.Instance.play3D(humanBeing.getAttackVoice(), humanBeing.getPosition());
            }
        }

        public override void update(float timeStep)
        {
            mMeleeSaveState.TimeLeft -= timeStep;

            moveTowardsTarget(timeStep);

            if (mMeleeSaveState.TimeLeft <= 0)
            {
                onHit();
            }
        }

        private void moveTowardsTarget(float timeStep)
        {
            PhysicalEntity target = mMeleeSaveState.Target.Value;
            if (target != null && target.isValidAttackTarget())
            {
                // Total approach over the whole state is limited, but the check runs before each
                // step, so the sum can pass MaxDisplacement by up to one step. Example: with
                // distance 3, range 1.5, sprint speed 6 and a 0.1 s step, the attacker moves
                // min(0.6, 1.5) = 0.6, and Displacement 0.6 then blocks further movement.
                if (mMeleeSaveState.Displacement < MaxDisplacement)
                {
                    ResourceType attackWeapon = mBeing.findToolType(ResourceAttribute.Fighting);
                    Vector3 currentPosition = mBeing.getPosition();
                    Vector3 targetVector = target.getPosition() - currentPosition;
                    targetVector.y = 0.0f;

                    float attackRange = mBeing.getMeleeAttackRange(target, attackWeapon);
                    float distance = targetVector.magnitude;
                    if (distance > 0.1f)
                    {
                        bool outOfRange = distance > attackRange;

                        Vector3 normalizedTargetVector = targetVector.normalized;

                        mBeing.setDirection(normalizedTargetVector);

                        if (outOfRange)
                        {
                            float allowedDistance = distance - attackRange;

                            // The step never goes past the edge of attack range, so the attacker
                            // stops at range rather than moving into the target.
                            float maxKnockBackDistance = Mathf.Min(mBeing.getBeingType().getSprintSpeed() * timeStep, allowedDistance);

                            mMeleeSaveState.Displacement += maxKnockBackDistance;
                            mBeing.setPosition(mBeing.getPosition() + normalizedTargetVector * maxKnockBackDistance);
                        }
                    }
                }
            }
        }

        private void onHit()
        {
            PhysicalEntity targetEntity = mMeleeSaveState.Target.Value;

            float damage;
            bool stopAttack = false;
            // canAttack fails for a missing or invalid target and for a non-animal without a
            // fighting tool, and any of these stops the attack.
            if (canAttack(targetEntity, out damage))
            {
                Resource weapon = mBeing.findTool(ResourceAttribute.Fighting, false);
                ResourceType weaponType = weapon != null ? weapon.getResourceType() : null;

                Vector3 targetVector = targetEntity.getPosition() - mBeing.getPosition();
                Vector3 flatTargetVector = new Vector3(targetVector.x, 0.0f, targetVector.z);
                float attackRange = mBeing.getMeleeAttackRange(targetEntity, weaponType);
                float distance = flatTargetVector.magnitude;

                // A hit lands out to twice the attack range. Beyond that, the swing misses and the
                // attack stops.
                if(distance <= attackRange * 2.0f)
                {
                    // Adding the period to a possibly negative remainder keeps swing timing steady
                    // even when one update overshoots zero.
                    mMeleeSaveState.TimeLeft += mBeing.getAttackPeriod();

                    Singleton<SfxPlayer>.Instance.play3D(getImpactSound(targetEntity), targetEntity.getPosition());

                    // For targets on the player's team, or of the settlement's controllable animal
                    // type, the attacker is reported to the attack manager as a danger.
                    if (targetEntity.getTeam() == Team.Player || TransientSingleton<SettlementManager>.CurrentInstance.getControllableAnimal() == targetEntity.getPhysicalEntityType())
                    {
                        TransientSingleton<AttackManager>.CurrentInstance.onDanger(mBeing);
                    }

                    spawnBloodParticles(targetEntity, targetVector, distance);

                    // Damage is converted to a fraction of the target's maximum health. For
                    // example, 20 damage against 100 max health passes 0.2 to attackDamage, which
                    // reports whether the target died.
                    float damagePercent = damage / targetEntity.getMaxHealth();
                    bool died = targetEntity.attackDamage(damagePercent, mBeing);

                    TransientSingleton<EntityManager>.CurrentInstance.onViolence(mBeing, targetEntity);

                    if (died)
                    {
                        addButcherTask(targetEntity);

                        stopAttack = true;
                    }
                    else
                    {
                        Singleton<SfxPlayer>.Instance.play3D(targetEntity.getHitVoice(), targetEntity.getPosition());

                        // A living target between the attack range and twice that range still
                        // takes the hit, but the attack then ends instead of continuing.
                        if (distance <= attackRange)
                        {
                            doKnockback(targetEntity, targetVector, distance);
                        }
                        else
                        {
                            stopAttack = true;
                        }
                    }

                    // Each landed blow spends one weapon usage, and the attack stops when onUsage
                    // returns true.
                    if (weapon != null && weapon.onUsage(1))
                    {
                        stopAttack = true;
                    }
                }
                else
                {
                    stopAttack = true;
                }
            }
            else
            {
                stopAttack = true;
            }

            // setIdle is called only while the state is still bound to a being.
            if (mBeing != null)
            {
                if (stopAttack)
                {
                    mBeing.setIdle(AnimationType.Count);
                }
            }
        }

        private void spawnBloodParticles(PhysicalEntity targetEntity, Vector3 targetVector, float distance)
        {
            Vector3 spawnParticlesPosition = targetEntity.getCenter();
            if (distance > 0.1f)
            {
                // The effect is pulled from the target's center back toward the attacker by the
                // target's largest half size. Only beings get the particles, which are stopped
                // after 2 seconds.
                spawnParticlesPosition -= (targetVector.normalized * targetEntity.getMaxHalfSize());
            }
            if (targetEntity is Being)
            {
                ParticleWrapper particleWrapper = TransientSingleton<ParticleManager>.CurrentInstance.create(targetEntity.getPhysicalEntityType().getImpactParticles(),
                    spawnParticlesPosition, mBeing.getRotation());
                particleWrapper.stop(2.0f);
            }
        }

        private void addButcherTask(PhysicalEntity targetEntity)
        {
            Animal animal = targetEntity as Animal;
            Resident residentBeing = mBeing as Resident;
            // A resident that kills an animal gets a butcher task for it. In every other case, all
            // tasks targeting the dead entity are cancelled.
            if (residentBeing != null && animal != null)
            {
                residentBeing.addButcherTask(animal);
            }
            else
            {
                TransientSingleton<TaskManager>.CurrentInstance.cancelTasks(new TaskTarget(targetEntity));
            }
        }

        private void doKnockback(PhysicalEntity targetEntity, Vector3 targetVector, float distance)
        {
            Human humanTarget = targetEntity as Human;
            if (humanTarget != null && humanTarget.isAlive())
            {
                if (distance > 0.1f)
                {
                    float knockBackChance = mBeing.getBeingType().getKnockBackChance();
                    // Only living human targets can be knocked back, using the attacker type's
                    // chance, into a falling state directed from the attacker toward the target.
                    if (knockBackChance > 0.0f && Singleton<RandomGenerator>.Instance.randomBool(knockBackChance))
                    {
                        humanTarget.setState(BeingStateFalling.create(targetVector.normalized));
                    }
                }
            }
        }

        private bool canAttack(PhysicalEntity targetEntity, out float outDamage)
        {
            outDamage = 0.0f;

            float efficiencyRatio = mBeing.getEfficiencyRatio();
         
            if (targetEntity != null && targetEntity.isValidAttackTarget())
            {
                Animal animal = mBeing as Animal;
                if (animal != null)
                {
                    // Animals deal their type's attack damage and need no tool. Other beings need
                    // a fighting tool and deal its melee damage. Both amounts are scaled by the
                    // attacker's efficiency ratio.
                    outDamage = efficiencyRatio * animal.getAnimalType().getAttackDamage();
                    return true;
                }
                else
                {
                    Resource weapon = mBeing.findTool(ResourceAttribute.Fighting, false);
                    if (weapon != null)
                    {
                        outDamage = efficiencyRatio * weapon.getResourceType().getMeleeDamage();
                        return true;
                    }
                }
            }
            return false;
        }

        private SfxDefinition getImpactSound(PhysicalEntity targetEntity)
        {
            if (mBeing is Human)
            {
                if (targetEntity is Being)
                {
                    return AudioList<AudioListGame>.Instance.MeleeWeaponHitBeing;
                }
                else
                {
                    return AudioList<AudioListGame>.Instance.MeleeWeaponHitStructure;
                }
            }
            return AudioList<AudioListGame>.Instance.BeingHitBeing;
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mMeleeSaveState.Target.Value;
        }

        public override bool shouldReactToAttack(PhysicalEntity attacker)
        {
            // A being in the middle of a melee attack does not switch to reacting against other
            // attackers.
            return false;
        }

        private class AttackingSaveState
        {
            public float TimeLeft;
            public EntityRef<PhysicalEntity> Target;
            public float Displacement;
        }

        private const float MaxDisplacement = 0.5f;

        private AttackingSaveState mMeleeSaveState = new AttackingSaveState();
    }
}
