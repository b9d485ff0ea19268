/*
 * Sends a thirsty human to drink. Water already carried is drunk on the spot. Otherwise the rule
 * weighs a storage holding drinkable resources, the nearest shallow-water navigation node and the
 * nearest operational well. The water node and the well compete on straight-line distance, and the
 * storage wins only if it is more than 10 units closer than the better of them. On arrival,
 * onTarget starts water extraction at a well, takes a drink from any other structure, or starts
 * drinking directly when there is no target structure. The static helpers pick a shallow-water
 * node next to land, so the human drinks from the bank.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleDrink : AiRule
    {
        /// <summary>
        /// Example: storage at 15 and well at 24 gives 15 + 10 = 25, which is not under 24, so the
        /// well is chosen.
        /// </summary>
        private const float StorageDistancePenalty = 10; // Prefer water bodies and wells
        /// <summary>
        /// Hydration must be at or below this value for the rule to fire; values under 1 also
        /// change the id returned by getId.
        /// </summary>
        private float mMaxHydration = 1;

        public AiRuleDrink(float maxHydration = 1)
        {
            mMaxHydration = maxHydration;
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;

            if(human.hasToDrink() && human.getHydration().getValue() <= mMaxHydration)
            {
                // Carried drink is used first, with no movement.
                Resource resource = human.findResource(EntityFlags.Drink);

                if(resource != null)
                {
                    human.dropHeavyItemsAndTransport();
                    being.setState(BeingStateDrinking.create());
                    return true;
                }
                else
                {
                    Structure structure = EntityManager.CurrentInstance.findNearestStorageWithDrinkableResource(being);
                    NavigationNode waterNode = EntityManager.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(being.getPosition(), NodeFlags.ShallowWater);
                    Structure wellStructure = EntityManager.CurrentInstance.findNearestRegularOperationalStructure(being, EntityFlags.Well);

                    Vector3? bestPosition = null;

                    if(waterNode != null)
                    {
                        bestPosition = waterNode.getPosition();
                    }

                    if(wellStructure != null)
                    {
                        // The well replaces the water node only when it is strictly closer.
                        // Setting waterNode to null then makes the branch below go to the well
                        // rather than the water body.
                        if(bestPosition == null || Vector3.Distance(human.getPosition(), wellStructure.getPosition()) < Vector3.Distance(human.getPosition(), bestPosition.Value))
                        {
                            bestPosition = wellStructure.getPosition();
                            waterNode = null;
                        }
                    }
                    
                    if(structure != null)
                    {
                        // The storage is compared against whichever of the water node or well won,
                        // with the penalty added to the storage distance.
                        if(bestPosition == null || Vector3.Distance(structure.getPosition(), human.getPosition()) + StorageDistancePenalty < Vector3.Distance(bestPosition.Value, human.getPosition()))
                        {
                            human.dropHeavyItemsAndTransport();
                            human.goTo(structure, this);
                            return true;
                        }
                    }

                    // With neither a water node nor a well, and no storage that won, run returns
                    // false.
                    if(waterNode != null)
                    {
                        human.dropHeavyItemsAndTransport();
                        drinkFromWaterBody(human, waterNode);
                        return true;
                    }
                    else if(wellStructure != null)
                    {
                        human.dropHeavyItemsAndTransport();
                        human.goTo(wellStructure, this);
                        return true;
                    }
                }
            }

            return false;
        }

        private void drinkFromWaterBody(Human human, NavigationNode node)
        {
            // The human walks to a random candidate among the chosen node and its bank-side
            // shallow neighbours, offset by a random flat vector of range 0.5.
            node = getDrinkingNodeNearby(node);

            human.setActiveProp(null, null, null);
            human.goTo(node.getPosition() + Singleton<RandomGenerator>.Instance.rangeFlatVector(0.5f), 
                        0.5f, this);
        }
        
        public override void onTarget(Being being)
        {
            Structure structure = (Structure)being.getTargetEntity();

            if(structure != null)
            {
                // A being with no room for water drops its first item so a drink can be taken.
                if(being.getSpaceLeft(TransientSingleton<EntityTypeConstants>.CurrentInstance.getWaterType()) == 0)
                {
                    being.extractItem(being.getFirstItem());
                }

                // At a well the human extracts water. Any other structure hands over one drinkable
                // resource if it has one, and drinking starts even if it has none.
                if(structure.hasAnyFlag(EntityFlags.Well))
                {
                    being.setState(BeingStateExtractingWater.create(structure, false));
                }
                else
                {
                    Resource resource = structure.findResource(EntityFlags.Drink);
                    
                    if(resource != null)
                    {
                        structure.transferItemTo(being, resource, SlotType.Count);
                    }

                    being.setState(BeingStateDrinking.create());
                }
            }
            else
            {
                // Any arrival without a target structure goes straight into the drinking state.
                being.setState(BeingStateDrinking.create());
            }
        }

        public override string getDescription()
        {
            return StringList.get("description_going_to_drink");
        }

        public override string getId()
        {
            // A threshold below 1 is appended to the class name, for example AiRuleDrink followed
            // by 0.5. The default of 1 gives the bare class name.
            if(mMaxHydration < 1)
            {
                return this.GetType().Name + mMaxHydration;
            }
            else
            {
                return this.GetType().Name;
            }
        }
        
        public override bool areTasksAllowed()
        {
            return false;
        }

        // Static methods

        public static NavigationNode getDrinkingNodeNearby(NavigationNode node)
        {
            // 5 is only an initial capacity; every valid link is still added.
            List<NavigationNode> waterNodes = new List<NavigationNode>(5);

            waterNodes.Add(node); // It's important that the chosen node be part of the list since this might cause men to go back and forth

            NavigationNode[] links = node.getLinks();

            for(int i = 0; i < links.Length; i++)
            {
                if(isValidDrinkingNode(links[i]))
                {
                    // Only neighbours that are shallow water and touch land are added; the input
                    // node is kept whatever its own links are.
                    waterNodes.Add(links[i]);
                }
            }

            return waterNodes[Singleton<RandomGenerator>.Instance.range(0, waterNodes.Count)];
        }

        private static bool isValidDrinkingNode(NavigationNode node)
        {
            return node.hasAnyFlag(NodeFlags.ShallowWater) && anyLandLinks(node); // So that he can drink without going in the water!
        }   

        private static bool anyLandLinks(NavigationNode node) 
        {
            NavigationNode[] links = node.getLinks();
            
            for(int i = 0; i < links.Length; i++)
            {
                // A link counts as land when it has neither the Water nor the ShallowWater flag.
                if(!links[i].hasAnyFlag(NodeFlags.Water | NodeFlags.ShallowWater))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
