/*
 * When the settlement has no alert and a human needs to recover morale, this sends them to a
 * structure chosen for that purpose. The human first drops heavy items and transport. On arrival,
 * an operational structure puts the being into the recovering-morale state; otherwise the being
 * idles.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleRecoverMorale : AiRule
    {
        public AiRuleRecoverMorale()
        {
        }

        public override bool run(Being being)
        {
            if (SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.NoAlert)
            {
                Human human = (Human)being;
                if (human.hasToRecoverMorale())
                {
                    Structure structure = EntityManager.CurrentInstance.findStructureToRecoverMorale(human);
                    if (structure != null)
                    {
                        human.dropHeavyItemsAndTransport();
                        // The stop distance is the max half-size plus 1.5; for example, a half
                        // size of 4 gives 5.5 units.
                        human.goTo(structure, structure.getMaxHalfSize() + 1.5f, this);
                        return true;
                    }
                }
            }

            return false;
        }

        public override void onTarget(Being being)
        {
            Structure structure = (Structure)being.getTargetEntity();
            if (structure != null && structure.isOperational())
            {
                being.setState(BeingStateRecoveringMorale.create(structure));
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }

        public override bool areTasksAllowed()
        {
            return false;
        }
    }
}
