/*
 * This sends a human who needs shelter to the nearest available shelter for its human type, after
 * dropping heavy items and transport and clearing the held prop. Unlike resting, a recent direct
 * task does not block it. On arrival, an operational shelter that can still store the being's type
 * starts sheltering; otherwise the being idles.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleShelter : AiRule
    {
        public AiRuleShelter()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            if (human.hasToShelter())
            {
                Structure shelter = EntityManager.CurrentInstance.findNearestAvailableShelter(human, human.getHumanType());
                if (shelter != null)
                {
                    human.dropHeavyItemsAndTransport();
                    human.setActiveProp(null);
                    human.goTo(shelter, this);
                    return true;
                }
            }

            return false;
        }

        public override void onTarget(Being being)
        {
            Human human = (Human)being;
            Structure shelter = (Structure)being.getTargetEntity();
            if (shelter != null && shelter.isOperational() && shelter.canStoreEntity(being.getPhysicalEntityType()))
            {
                human.setState(BeingStateSheltering.create(shelter));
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
