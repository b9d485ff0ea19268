/*
 * Sends a free human to wander near the nearest rest place. canPerform gates the rule, then a
 * random point around that structure is snapped to the nearest dry node that shares the human's
 * regular navigation color. The node is accepted only if its slope is under 0.25. Once the move is
 * issued the wander timer is reset, so the rule waits for it to run down before firing again.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleWander : AiRule
    {
        private const float WanderDistance = 20.0f;
        public const float WanderTimePeriod = 30.0f;
        private const float WanderTimeWariance = 10.0f;

        public AiRuleWander()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            if (canPerform(human))
            {
                EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
                Structure structure = entityManager.findNearestStructure(human.getPosition(), EntityFlags.Restplace);
                if (structure != null)
                {
                    RandomGenerator randomGenerator = Singleton<RandomGenerator>.Instance;
                    Vector3 from = structure.getPosition() + randomGenerator.rangeFlatVector(WanderDistance);
                    // Only nodes with the same regular color index as the human's current nearest
                    // node are considered.
                    NavigationNode wanderNode = entityManager.getNavigationGraph().findNearestDryActiveColorNode(from, human.getNearestActiveNode().getColorIndex(NavigationColorType.Regular));
                    if (wanderNode != null && wanderNode.calculateSlope() < 0.25f)
                    {
                        human.dropHeavyItemsAndTransport();
                        // A small random flat offset, range 0.5, moves the destination off the
                        // node's exact position.
                        human.goTo(wanderNode.getPosition() + randomGenerator.rangeFlatVector(0.5f), 1.0f, this, null);
                        // The reset comes only after a successful goTo, so a failed search retries
                        // on the next pass without waiting.
                        human.resetWanderTime();

                        return true;
                    }
                }
            }

            return false;
        }

        private bool canPerform(Human human)
        {
            // A positive value means the wander cooldown is still running.
            if (human.getWanderTime() > 0.0f)
            {
                return false;
            }

            if (human.hadDirectTaskRecently())
            {
                return false;
            }

            // Humans never start wandering while the settlement is at Alert level.
            if (TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() == AlertLevel.Alert)
            {
                return false;
            }

            return true;
        }

        public override string getDescription()
        {
            return StringList.get("description_wandering");
        }
    }
}
