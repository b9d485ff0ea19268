/*
 * Wraps a terrain tree as a temporary, selectable entity and builds its context menu from the tree
 * prototype's primary and secondary gameplay parameters. Each parameter set yields at most one
 * action, chosen by its production mode: cut down, harvest while the tree still has resources, or
 * collect. While a task already targets the tree, only a cancel action is offered instead.
 */
using System.Collections.Generic;
using Std = System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
    public class TreeEntity : PhysicalEntity {

        private TreeRef mTreeRef;

        public TreeEntity(TreeRef treeRef) : base() {
            mTreeRef = treeRef;
            // A null ref is rejected at construction, before init, destroy or any getter can use
            // it.
            if (mTreeRef == null) {
                throw new Std.Exception("Invalid tree ref in tree entity");
            }
        }

        public override void init() {
            mPhysicalEntitySaveState.Transform = new SerializableTransform(mTreeRef.getPosition());
            // Each entity gets its own TreeEntityType built from its ref.
            setEntityType(new TreeEntityType(mTreeRef));
        }
        
        public override void destroy() {
            base.destroy();
            mTreeRef = null;
        }
        
        public override bool isTemporary() {
            return true;
        }

        public override bool isSelectable() {
            return true;
        }

        public override List<ContextAction> getContextActions() {
            List<ContextAction> actions = new List<ContextAction>();
            // Both parameter sets are checked and either may yield nothing, so the returned list
            // can be empty.
            if (!TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting(this)) {
                TreePrototypeParameters treePrototypeParameters = TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(mTreeRef);
                ContextAction collectionAction = getContextAction(treePrototypeParameters.GameplayParameters);
                if (collectionAction != null) {
                    actions.Add(collectionAction);
                }
                ContextAction secondaryCollectionAction = getContextAction(treePrototypeParameters.SecondaryGameplayParameters);
                if (secondaryCollectionAction != null) {
                    actions.Add(secondaryCollectionAction);
                }
            } 
            else {
                ContextAction action = new ContextAction(ContextActionType.CancelTask, GameAction.Remove, ContextActionFlags.None);
                action.setTargetTask(TransientSingleton<TaskManager>.CurrentInstance.getTaskTargetting(new TaskTarget(this)));
                actions.Add(action);
            }
            return actions;
        }
        
        /// <summary>
        /// Returns null when the parameters list no produced resources.
        /// </summary>
        public ContextAction getContextAction(GameplayParameters gameplayParameters) {
            if (gameplayParameters.ProducedResources.Length > 0) {
                TechType tech = null;
                string season = gameplayParameters.SeasonalAvailability;
                ContextAction action = null;
                // An empty CollectionTech id leaves tech null, and that null is passed on to
                // setRequiredTech.
                if (gameplayParameters.CollectionTech.Length > 0) {
                    tech = TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>(gameplayParameters.CollectionTech);
                }
                // The three checks overwrite action in turn, but ProductionMode holds a single
                // value, so at most one branch builds an action. A mode that matches none of them
                // returns null, as does Harvesting on a tree without resources.
                if (gameplayParameters.ProductionMode == ProductionMode.Cutting) {
                    action = new ContextAction(ContextActionType.CutDown, ContextActionFlags.RequiresWildTreee | ContextActionFlags.DirectAllowed | ContextActionFlags.RequiresCuttable | ContextActionFlags.RequiresNotBusy);
                    action.setRequiredAttributes(ResourceAttribute.Woodcutting, ResourceAttribute.Count);
                    action.setRequiredTech(tech);
                }
                if (isHarvestable(gameplayParameters)) {
                    action = new ContextAction(ContextActionType.Harvest, ContextActionFlags.DirectAllowed | ContextActionFlags.RequiresWildTreee);
                    action.setRequiredAttributes(ResourceAttribute.Harvesting, ResourceAttribute.Count);
                    action.setRequiredTech(tech);
                    if (season.Length >= 0) {
                        action.setRequiredSeason(season);
                    }
                }
                if (gameplayParameters.ProductionMode == ProductionMode.Collection) {
                    EntityAmounts producedResourceAmounts = new EntityAmounts(gameplayParameters.ProducedResources);
                    ResourceType targetedResourceType = null;
                    // With exactly one produced resource, the action targets that resource type;
                    // with two or more, the target stays null.
                    if (producedResourceAmounts.getEntryCount() == 1) {
                        targetedResourceType = producedResourceAmounts.getEntry(0).getResourceType();
                    }
                    action = new ContextAction(ContextActionType.Collect, ContextActionFlags.DirectAllowed | ContextActionFlags.RequiresWildTreee | ContextActionFlags.RequiresResource | ContextActionFlags.RequiresNotBusy);
                    action.setTargetEntityType(targetedResourceType);
                    action.setRequiredTech(tech);
                    if (season.Length >= 0) {
                        action.setRequiredSeason(season);
                    }
                }
                return action;
            }
            return null;
        }
        
        /// <summary>
        /// True only in Harvesting mode on a tree that TerrainManager reports as still holding
        /// resources, so an emptied tree offers no Harvest action.
        /// </summary>
        public bool isHarvestable(GameplayParameters gameplayParameters) {
            return (gameplayParameters.ProductionMode == ProductionMode.Harvesting) && TransientSingleton<TerrainManager>.CurrentInstance.treeHasResources(mTreeRef);
        }
        
        public TreeRef getTreeRef() {
            return mTreeRef;
        }

        public override Texture2D getIcon() {
            return TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(mTreeRef).getIcon();
        }
        
        public override TerrainRef getWrappedTerrainEntity() {
            return mTreeRef;
        }
        
        /// <summary>
        /// The radius comes from the tree ref rather than from the prototype.
        /// </summary>
        public override float getSelectionRadius() {
            return mTreeRef.getSelectionRadius();
        }
    }
}
