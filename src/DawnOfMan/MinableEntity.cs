/*
 * Wraps a minable terrain object as a temporary, selectable entity that players can order to be
 * worked. init reads the position, resource type and tech from the minable. For minables flagged
 * Selection3d, it also adopts the minable's own game object and a metallic selection material.
 * While the minable has an amount left and no task targets it, the context menu offers the
 * minable's own action; when a task targets it, only cancelling is offered.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {

    public class MinableEntity : PhysicalEntity {

        private TechType mTech;
        private ResourceType mResourceType;

        private MinableRef mMinableRef;

        public MinableEntity(MinableRef minableRef) : base() {
            mMinableRef = minableRef;
        }

        public override void init() {
            Minable minable = mMinableRef.getMinable();
            mPhysicalEntitySaveState.Transform = new SerializableTransform(minable.getGameObject().transform.position);
            mResourceType = minable.getResourceType();
            mTech = minable.getTechType();
            // Without Selection3d, no object is adopted and the entity type gets a null material.
            if (minable.hasAnyFlag(MinableFlags.Selection3d)) {
                mObject = minable.getGameObject();
                setEntityType(new MinableEntityType(mResourceType.getName(), mResourceType.getId(), GlobalResources.getMaterial(GlobalMaterial.SelectionMetallic)));
            }
            else {
                setEntityType(new MinableEntityType(mResourceType.getName(), mResourceType.getId(), null));
            }
        }
        
        public override Texture2D getIcon() {
            return mResourceType.getIcon();
        }
        
        public override bool hasColorIcon() {
            return true;
        }
        
        public override bool isTemporary() {
            return true;
        }
        
        public override bool isSelectable() {
        	return true;
        }
        
        /// <summary>
        /// Returns an empty list when the amount has reached zero and no task targets the minable.
        /// </summary>
        public override List<ContextAction> getContextActions() {
        	List<ContextAction> actions = new List<ContextAction>();
            if (!TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting(this)) {
                if (mMinableRef.getMinable().getAmount() > 0) {
                    // The minable names its action as a string that must match a ContextActionType
                    // member exactly; Enum.Parse throws an ArgumentException for any other name.
                    ContextActionType action = (ContextActionType)System.Enum.Parse(typeof(ContextActionType), mMinableRef.getMinable().getContextAction());
                    ContextAction contextAction = new ContextAction(action, ContextActionFlags.DirectAllowed);
                    // Only Mine adds the Mining attribute, but every parsed action carries the
                    // minable's tech requirement.
                    if (action == ContextActionType.Mine) {
                        contextAction.setRequiredAttributes(ResourceAttribute.Mining, ResourceAttribute.Count);
                    }
                    contextAction.setRequiredTech(mTech);
                    actions.Add(contextAction);
                }
            } 
            else {
                ContextAction action = new ContextAction(ContextActionType.CancelTask, GameAction.Remove, ContextActionFlags.None);
                action.setTargetTask(TransientSingleton<TaskManager>.CurrentInstance.getTaskTargetting(new TaskTarget(this)));
                actions.Add(action);
            }
        	return actions;
        }
        
        public MinableRef getMinableRef() {
            return mMinableRef;
        }
        
        public override TerrainRef getWrappedTerrainEntity() {
            return mMinableRef;
        }
        
        /// <summary>
        /// mObject is cleared before base.destroy, so the entity no longer references the game
        /// object adopted in init when the base teardown runs.
        /// </summary>
        public override void destroy() {
            mObject = null;
            base.destroy();
        }
    }
}
