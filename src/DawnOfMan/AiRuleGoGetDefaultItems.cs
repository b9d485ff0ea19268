/*
 * Makes adult humans fetch a tool with an attribute they lack. Humans whose id is divisible by 3
 * try fishing, then hunting; all others try hunting, then butchering. A tool is sought only when
 * the human has none with that attribute and has tool space left, within its max fetch distance.
 * The first tool found ends the search, and on arrival it is loaded into a tool slot.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleGoGetDefaultItems : AiRule
    {
        public AiRuleGoGetDefaultItems()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;

            if(being.getAge() >= Age.Adult)
            {
                // Example: ids 3 and 6 take the fishing branch; ids 4 and 5 take the butchering
                // branch.
                if(being.getId() % 3 == 0)
                {
                    if(checkTool(human, ResourceAttribute.Fishing))
                    {
                        return true;
                    }

                    if(checkTool(human, ResourceAttribute.Hunting))
                    {
                        return true;
                    }
                }
                else
                {
                    if(checkTool(human, ResourceAttribute.Hunting))
                    {
                        return true;
                    }

                    if(checkTool(human, ResourceAttribute.Butchering))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool checkTool(Human human, ResourceAttribute attribute)
        {
            if(!human.hasTool(attribute, false) && human.anySpaceLeft(SlotType.Tool))
            {
                // A null result lets run try the next attribute.
                Resource resource = EntityManager.CurrentInstance.findBestFreeResourceWithAttribute(human, attribute, human.getMaxFetchDistance());

                if(resource != null)
                {
                    human.dropHeavyItemsAndTransport();
                    human.goTo(resource, this);
                    return true;
                }
            }
                
            return false;
        }
        
        public override void onTarget(Being being)
        {
            Resource resource = (Resource)being.getTargetEntity();

            if(resource != null)
            {
                // The idle plays whether or not loading succeeded.
                being.loadResourceFromStructureOrGround(resource, SlotType.Tool);
                being.setIdle(AnimationType.Loading);
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }
    }
}
