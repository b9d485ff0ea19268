/*
 * This sends a human who needs rest, and had no direct task recently, to the nearest available
 * rest place for its human type. The human drops heavy items and transport on the way. On arrival
 * the human rests only if the structure is operational and can still store the being's entity
 * type; otherwise it idles.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleRest : AiRule
    {
        public AiRuleRest()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;

            if (!human.hadDirectTaskRecently() && human.hasToRest())
            {
                Structure restplace = EntityManager.CurrentInstance.findNearestAvailableRestplace(human, human.getHumanType());
                if (restplace != null)
                {
                    human.dropHeavyItemsAndTransport();
                    human.setAutoResourceProp();
                    human.goTo(restplace, this);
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
                human.setState(BeingStateResting.create(shelter));
            }
            else
            {
                human.setIdle(AnimationType.Count);
            }
        }

        public override bool areTasksAllowed()
        {
            return false;
        }
    }
}
