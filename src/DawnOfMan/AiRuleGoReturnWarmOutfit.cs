/*
 * On warm days, this sends a human to put away a warm outfit. It applies when the season
 * temperature is above 20, the human has no transport and no NoOutfitChange flag, and the outfit's
 * Warmth is above 1. run tries three targets in order, each only if it lies within 100 units: the
 * best storage for the outfit type, then the nearest storage structure, then the nearest regular
 * structure. onTarget moves the outfit into an operational target structure, or extracts it
 * otherwise, and then reactivates the human.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleGoReturnWarmOutfit : AiRule
    {
        private const float MaxDistance = 100f;
        /// <summary>
        /// The distance is squared so the checks can compare sqrMagnitude directly; 100 units
        /// becomes 10000.
        /// </summary>
        private const float SqrMaxDistance = MaxDistance * MaxDistance;

        public AiRuleGoReturnWarmOutfit()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            if (human.getCurrentTransport() == null && SeasonManager.CurrentInstance.getTemperature() > 20f && !human.hasAnyBehaviorFlag(BehaviorFlags.NoOutfitChange))
            {
                Resource outfit = human.getOutfit();
                if (outfit != null && outfit.getResourceType().getAttribute(ResourceAttribute.Warmth) > 1)
                {
                    Structure dropStorage = EntityManager.CurrentInstance.findBestStorage(being, outfit.getResourceType());
                    if (dropStorage != null)
                    {
                        // A storage that is found but lies out of range does not end the search;
                        // control falls through to the next candidate.
                        if ((dropStorage.getPosition() - human.getPosition()).sqrMagnitude < SqrMaxDistance)
                        {
                            human.dropHeavyItemsAndTransport();
                            human.goTo(dropStorage, this);
                            return true;
                        }
                    }

                    dropStorage = EntityManager.CurrentInstance.findNearestStorageStructure(human);
                    if (dropStorage != null)
                    {
                        if ((dropStorage.getPosition() - human.getPosition()).sqrMagnitude < SqrMaxDistance)
                        {
                            human.dropHeavyItemsAndTransport();
                            // This targets a point one max half-size along the structure's
                            // direction. For example, position (10,0,0), direction (0,0,1) and
                            // half size 3 give (10,0,3).
                            human.goTo(dropStorage.getPosition() + dropStorage.getDirection() * dropStorage.getMaxHalfSize(), 1f, this);
                            return true;
                        }
                    }

                    dropStorage = EntityManager.CurrentInstance.findNearestRegularStructure(human);
                    if (dropStorage != null)
                    {
                        if ((dropStorage.getPosition() - human.getPosition()).sqrMagnitude < SqrMaxDistance)
                        {
                            human.dropHeavyItemsAndTransport();
                            human.goTo(dropStorage.getPosition() + dropStorage.getDirection() * dropStorage.getMaxHalfSize(), 1f, this);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public override void onTarget(Being being)
        {
            Human human = (Human)being;
            Resource outfit = human.getOutfit();
            if (outfit != null)
            {
                Structure structure = being.getTargetEntity() as Structure;
                if (structure != null && structure.isOperational())
                {
                    // If the structure refuses the outfit, it is extracted instead.
                    if (!being.transferItemTo(structure, outfit))
                    {
                        being.extractItem(outfit);
                    }
                }
                else
                {
                    // A target that is not a structure, or a structure that is not operational,
                    // leads here, so the outfit is extracted rather than stored.
                    being.extractItem(outfit);
                }

                human.rectivate();
            }

            being.setIdle(AnimationType.Count);
        }
    }
}
