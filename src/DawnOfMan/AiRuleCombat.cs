/*
 * Decides, each time it runs, whether a human fights or flees a nearby threat. findThreat first
 * takes the best attacker the human can see, weighted by how many are already targeting it. If
 * there is none, it takes a raider closer than 20 units. An adult holding a suitable weapon goes
 * to attack, and anyone else sprints away from the threat. run returns true only when it has
 * issued an order. When a target is reached, onTarget hands off to the static onCombatTarget,
 * which takes the owning rule as a parameter.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleCombat : AiRule
    {
        /// <summary>
        /// Radius passed to the raider query and used again as a strict distance check on its
        /// result in findThreat.
        /// </summary>
        public const float AttackOnSightDistance = 20f;

        public AiRuleCombat()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            Being threat = findThreat(human);

            if(threat != null)
            {
                if(!threat.isAlive())
                {
                    // A dead threat throws here instead of being skipped, so the human never falls
                    // through to either branch with a corpse.
                    throw new System.Exception("Trying to attack dead threat: " + threat);
                }

                Resource weapon = human.findBestWeapon(threat);
                
                // Both conditions are required: a child with a weapon, or an adult without one,
                // takes the flee branch.
                if(weapon != null && being.getAge() >= Age.Adult)
                {
                    human.dropHeavyItemsAndTransport();
                    human.setToolProp(weapon.getResourceType());
                    human.goAttack(threat, weapon.getResourceType(), this);
                    human.playBattlecrySound(threat);
                    return true;
                }
                else
                {
                    Vector3 awayDirection = human.getPosition() - threat.getPosition();

                    // The flee direction runs from the threat to the human; when they are within
                    // 0.1 units of each other, a fixed right vector replaces a near-zero
                    // direction.
                    if(awayDirection.magnitude > 0.1f)
                    {
                        awayDirection.Normalize();
                    }
                    else
                    {
                        awayDirection = Constants.Vector3Right;
                    }
                    
                    human.dropHeavyItemsAndTransport();
                    human.setActiveProp(null, null, null);
                    // The destination lies past the human's combat distance from the threat, for
                    // example combat distance 4 gives a point 5 units away along the flee
                    // direction. Swimming is excluded from the sprint.
                    human.actionTo(threat.getPosition() + awayDirection * human.getCombatDistance() * 1.25f, 
                                    3, float.MaxValue, this,  MoveFlags.Sprint | MoveFlags.NoSwimming);
                            
                    return true;
                }
            }

            return false;
        }

        private Being findThreat(Human human)
        {
            Being threat = human.findBestAttacker(null, AttackerFlags.OnSight | AttackerFlags.WeighByTargeters);

            if(threat == null)
            {
                Raider raider = EntityManager.CurrentInstance.findBestRaiderToAttack(human, AttackOnSightDistance);              

                // Only raiders strictly closer than 20 units count; one at exactly 20 is ignored.
                if(raider != null && (raider.getPosition() - human.getPosition()).magnitude < AttackOnSightDistance)
                {
                    threat = raider;
                }
            }

            return threat;
        }

        public override void onTarget(Being being)
        {
            onCombatTarget(being, this);
        }

        public static void onCombatTarget(Being being, AiRule rule)
        {
            Being target = being.getTargetEntity() as Being;
            Human human = being as Human;
            Resource weapon = human.findWeapon();

            // Attacking needs a live target and a weapon. A visible target is attacked at once. A
            // human with a hunting tool approaches instead, and otherwise, or if any check fails,
            // the human idles.
            if(target != null && target.isAlive() && weapon != null)
            {
                if(being.canSee(target))
                {
                    human.attack(target);
                }
                else if(human.hasToolsAttribute(ResourceAttribute.Hunting))
                {
                    // The approach distance is 2.5 short of the current distance, but never under
                    // 1: at distance 10 it is 7.5, and at distance 3 it is 1.
                    human.goAttack(target, Mathf.Max(human.distance(target) - 2.5f, 1f), 30f, rule);
                }
                else
                {
                    being.setIdle(AnimationType.Count);
                }
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }
    }
} 
