/*
 * Sends a hungry human to fetch food. run prefers the best free cookable or edible resource. If
 * none exists, or it is over 50 units away, run first tries the nearest in-season berry, nut or
 * fruit tree within 50 units. With no free resource at all and critical nutrition, it goes to an
 * emergency food source. onTarget handles each target kind: it loads an unlocked resource, takes
 * emergency food from a structure, or starts collecting from a tree that is still edible.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleGoGetResourceToEat : AiRule
    {
        /// <summary>
        /// Serves both as the tree search radius and as the distance past which a found resource
        /// loses to a tree.
        /// </summary>
        private const float PlantSearchRadius = 50;
        /// <summary>
        /// Nutrition must be at or below this value for the rule to fire; values under 1 are
        /// appended to the id in getId.
        /// </summary>
        private float mMaxNutrition = 1;

        public AiRuleGoGetResourceToEat(float maxNutrition = 1)
        {
            mMaxNutrition = maxNutrition;
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            EntityManager em = EntityManager.CurrentInstance;

            if(human.hasToEat() && human.getNutrition().getValue() <= mMaxNutrition)
            {
                Resource resource = em.findBestFreeResource(being, EntityFlags.Cookable | EntityFlags.Edible);
                
                // Example: a resource 60 units away and a tree 30 units away send the human to the
                // tree. If no tree is found, the human still goes for the resource.
                if(resource == null || being.distance(resource) > PlantSearchRadius)
                {
                    TreeRef treeRef = findNearbyEadibleTree(being.getPosition());

                    if(treeRef != null)
                    {
                        human.dropHeavyItemsAndTransport();
                        human.goTo(treeRef, 2f, this);
                        return true;
                    }
                }  

                if(resource != null)
                {
                    human.dropHeavyItemsAndTransport();
                    being.goTo(resource, this);
                    return true;
                }
                else if(human.getNutrition().isCritical())
                {
                    Structure structure = em.findNearestEmergencyFoodSource(human);

                    if(structure != null)
                    {
                        human.dropHeavyItemsAndTransport();
                        being.goTo(structure, this);
                        return true;
                    }
                }
            }

            return false;
        }

        private TreeRef findNearbyEadibleTree(Vector3 position)
        {
            // Collects indices of tree prototypes whose collectable output is in season and names
            // a food.
            List<int> validIndices = new List<int>(16);
            int prototypeCount = TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototypeCount();

            for(int i = 0; i < prototypeCount; i++)
            {
                TreePrototypeParameters parameters = TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(i);
                GameplayParameters gameplayParameters = getCollectableParameters(parameters);

                if(gameplayParameters != null)
                {
                    string producedResources = gameplayParameters.ProducedResources;
                    
                    // Seasonal availability must equal the current season id exactly.
                    if(gameplayParameters.SeasonalAvailability == TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId())
                    {
                        // Matching is by substring, so any resource list containing berries, nuts
                        // or fruit qualifies.
                        if(producedResources.Contains("berries") || producedResources.Contains("nuts") || producedResources.Contains("fruit"))
                        {
                            validIndices.Add(i);
                        }
                    }
                }
            }

            // The test is on the prototype count, not on validIndices, so the terrain query runs
            // with an empty index array when nothing qualifies.
            if(prototypeCount > 0)
            {
                List<TreeRef> treeRefs = TransientSingleton<TerrainManager>.CurrentInstance.findWildPlantsAndTrees(position, PlantSearchRadius, validIndices.ToArray());
                
                if(treeRefs != null)
                {
                    TreeRef bestTreeRef = null;
                    float minDistance = float.MaxValue;

                    for(int i = 0; i < treeRefs.Count; i++)
                    {
                        if(isEadible(treeRefs[i]))
                        {
                            // Squared distances compare the same way as distances without a square
                            // root, so minDistance holds a squared value.
                            float sqDistance = (treeRefs[i].getPosition() - position).sqrMagnitude;

                            if(sqDistance < minDistance)
                            {      
                                bestTreeRef = treeRefs[i];
                                minDistance = sqDistance;
                            }
                        }
                    }

                    return bestTreeRef;
                }
            }

            return null;
        }

        private GameplayParameters getCollectableParameters(TreePrototypeParameters parameters)
        {
            // Primary parameters win when both are collection-based; null means the prototype
            // yields nothing collectable.
            if(parameters.GameplayParameters.ProductionMode == ProductionMode.Collection)
            {
                return parameters.GameplayParameters;
            }
            else if(parameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Collection)
            {
                return parameters.SecondaryGameplayParameters;
            }

            return null;
        }

        private bool isEadible(TreeRef treeRef)
        {
            // All must hold: resources left, fully grown, no task targeting it, no action
            // progress, and not busy.
            if(TransientSingleton<TerrainManager>.CurrentInstance.treeHasResources(treeRef) && TransientSingleton<TerrainManager>.CurrentInstance.treeIsFullyGrown(treeRef) && 
                !TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting(new TaskTarget(treeRef)) && // Faster than isBeingGathered for terrain refs
               treeRef.getActionProgress() == 0 && !treeRef.isBusy())
            {
                return true;
            }

            return false;
        }
        
        public override void onTarget(Being being)
        {
            Resource resource = being.getTargetEntity() as Resource;

            if(resource != null && !resource.isLocked())
            {
                // A being with no room for this resource type drops its first item to make room.
                if(being.getSpaceLeft(resource.getResourceType()) == 0)
                {
                    being.extractItem(being.getFirstItem());
                }

                being.loadResourceFromStructureOrGround(resource, SlotType.Count);
                being.setIdle(AnimationType.Loading);
            }
            else
            {
                // A locked resource also lands in this branch; since it is neither a structure nor
                // a tree, the being idles.
                Structure structure = being.getTargetEntity() as Structure;

                if(structure != null)
                {
                    Resource emergencyResource = structure.extractEmergencyFood();

                    if(emergencyResource != null)
                    {
                        being.loadResourceFromStructureOrGround(emergencyResource, SlotType.Count);
                        being.setIdle(AnimationType.Loading);
                    }
                    else
                    {
                        being.setIdle(AnimationType.Count);
                    }
                }
                else
                {
                    // With no resource or structure target, the terrain ref is read as a tree and
                    // checked again for edibility, since another being may have taken it.
                    TreeRef treeRef = being.getTargetTerrainRef() as TreeRef;

                    if(treeRef != null && isEadible(treeRef))
                    {
                        // Parameters are derived again from the tree's prototype, the same way
                        // findNearbyEadibleTree selected it.
                        GameplayParameters parameters = getCollectableParameters(TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(treeRef.getTreePrototypeIndex()));
                        being.setState(BeingStateCollecting.create(treeRef, null, parameters));
                    }
                    else
                    {
                        being.setIdle(AnimationType.Count);
                    }
                }
            }
        }
        
        public override bool areTasksAllowed()
        {
            return false;
        }

        public override string getId()
        {
            if(mMaxNutrition < 1)
            {
                return this.GetType().Name + mMaxNutrition;
            }
            else
            {
                return this.GetType().Name;
            }
        }
    }
}
