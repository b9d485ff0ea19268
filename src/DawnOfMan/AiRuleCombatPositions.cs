/*
 * Moves humans into defensive places while the settlement is on any alert level other than none.
 * canPerform also requires the human to be active and to have had no recent direct task. Young
 * humans go to the nearest available shelter. Humans holding a hunting tool go to a watchtower if
 * one meets the score of the best field position, and otherwise everyone goes to that field
 * position. Arrival at any structure target is handled by onTarget, which puts the human into a
 * sheltering state if the structure is operational and can hold them.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleCombatPositions : AiRule
    {
        public AiRuleCombatPositions()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;

            if(canPerform(human)) 
            {
                // Young humans never reach the combat-position search; if no shelter is found, run
                // returns false for them.
                if(being.getAge() == Age.Young)
                {
                    return sendToShelter(human);
                }

                float minScore;
                // The score of the best field position comes back through minScore and becomes the
                // minimum score passed to the watchtower search.
                Vector3? position = SettlementManager.CurrentInstance.findBestCombatPosition(human, out minScore);

                // If sendToWatchtower finds nothing, the hunter falls through to the field
                // position like everyone else.
                if(being.hasTool(ResourceAttribute.Hunting) && sendToWatchtower(human, minScore))
                {
                    return true;
                }


                // A null position leaves the rule with false.
                if(position != null)
                {
                    return sendToPosition(human, position.Value);  
                }
            }
     
            return false;
        }

        private bool canPerform(Human human)
        {
            if(!human.isActive())
            {
                return false;
            }

            if(human.hadDirectTaskRecently())
            {
                return false;
            }

            if(SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.NoAlert)
            {
                return false;
            }

            return true;
        }

        private bool sendToShelter(Human human)
        {
            Structure shelter = EntityManager.CurrentInstance.findNearestAvailableShelter(human, human.getBeingType());

            if(shelter != null)
            {
                human.dropHeavyItemsAndTransport();
                // Props are cleared only for the shelter trip; watchtower and field moves keep
                // them.
                human.actionTo(shelter, shelter.getTargetDistance(), 200, this, MoveFlags.Sprint, null);
                human.setActiveProp(null, null, null);
                return true;
            }

            return false;
        }

        private bool sendToWatchtower(Human human, float minScore)
        {
            Structure watchtower = EntityManager.CurrentInstance.findBestAvailableWatchtower(human.getPosition(), minScore);

            if(watchtower != null)
            {
                human.dropHeavyItemsAndTransport();
                human.actionTo(watchtower, watchtower.getTargetDistance(), float.MaxValue, this, MoveFlags.Sprint, null);
                return true;
            }

            return false;
        }

        private bool sendToPosition(Human human, Vector3 position)
        {
            // A human already within 4 units of its chosen position is not moved, and the rule
            // returns false for it.
            float minScoreDistance = 4;

            if(Vector3.Distance(position, human.getPosition()) > minScoreDistance)
            {
                human.dropHeavyItemsAndTransport();
                // A random flat offset of range 2 is added to the chosen point before moving.
                position += Singleton<RandomGenerator>.Instance.rangeFlatVector(2f);
                human.actionTo(position, 3f, 200, this, MoveFlags.Sprint, null);
                return true;
            }

            return false;
        }

        private bool canFight(Being being)
        {
            return being.getAge() >= Age.Adult || 
                   being.hasTool(ResourceAttribute.Hunting, false) ||
                   being.hasTool(ResourceAttribute.Fighting, false);
        }

        public override void onTarget(Being being)
        {
            // The target is cast as a structure, so this covers watchtower arrivals as well as
            // shelters. Either kind leads to sheltering only if it is operational and can store
            // this being's type.
            Structure shelter = (Structure)being.getTargetEntity();

            if(shelter != null && shelter.isOperational() && shelter.canStoreEntity(being.getPhysicalEntityType()))
            {
                Human human = (Human)being;
                human.clearTask();                
                human.setState(BeingStateSheltering.create(shelter));
            }
            else
            {
                // A missing target, or a structure that cannot take the being, leaves it idle.
                being.setIdle(AnimationType.Count);
            }
        }

        public override bool areTasksAllowed()
        {
            return false;
        }
    }
} 
