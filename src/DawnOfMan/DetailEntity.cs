/*
 * Wraps a terrain detail cell as a temporary, selectable entity whose resources come from the
 * detail prototype of its layer. init must run before the getters are used, because it builds the
 * resource amounts, the entity type name and the icon. The name and icon both come from the first
 * produced resource. The context menu offers gathering unless a task already targets the detail.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {

    public class DetailEntity : PhysicalEntity {

        private EntityAmounts mProducedResourceAmounts;
        private Texture2D mIcon;
        private DetailRef mDetailRef;

        public DetailEntity(DetailRef detailRef) : base() {
            mDetailRef = detailRef;
        }

        public override void init() {
            mPhysicalEntitySaveState.Transform = new SerializableTransform(mDetailRef.getPosition());
            mProducedResourceAmounts = new EntityAmounts();
            // Adds the layer prototype's ProducedResources into a new EntityAmounts owned by this
            // entity.
            mProducedResourceAmounts.add(TransientSingleton<TerrainManager>.CurrentInstance.getDetailPrototype(mDetailRef.getLayerIndex()).ProducedResources);
            // Entry 0 must exist; a prototype with no produced resources leaves nothing to name
            // the type or pick the icon from.
            setEntityType(new DetailEntityType(mProducedResourceAmounts.getEntry(0).getResourceType().getName()));
            mIcon = mProducedResourceAmounts.getEntry(0).getResourceType().getIcon();
        }
        
        public override bool isTemporary() {
            return true;
        }
        
        public override bool isSelectable() {
        	return true;
        }
        
        public override List<ContextAction> getContextActions() {
        	// The capacity is 1 because each branch returns exactly one action.
        	List<ContextAction> actions = new List<ContextAction>(1);
            // Like the check, the cancel lookup below targets the wrapped detail ref rather than the
            // entity itself.
            if (TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting(new TaskTarget(getWrappedTerrainEntity()))) {
                // The busy check builds its TaskTarget from the wrapped detail ref. The task bound
                // to this cancel action, however, is looked up with a TaskTarget built from this
                // entity.
                ContextAction action = new ContextAction(ContextActionType.CancelTask, GameAction.Remove, ContextActionFlags.None);
                action.setTargetTask(TransientSingleton<TaskManager>.CurrentInstance.getTaskTargetting(new TaskTarget(this)));
                actions.Add(action);
            } 
            else {
        	    actions.Add(new ContextAction(ContextActionType.GatherDetail, ContextActionFlags.DirectAllowed));
            }
        	return actions;
        }
        
        public override Texture2D getIcon() {
            return mIcon;
        }
        
        public EntityAmounts getProducedResourceAmounts() {
            return mProducedResourceAmounts;
        }
        
        /// <summary>
        /// Scales the terrain detail cell size by .705; for example, a cell size of 2 gives a
        /// radius of 1.41.
        /// </summary>
        public override float getSelectionRadius() {
            return TransientSingleton<TerrainManager>.CurrentInstance.getDetailCellSize() * .705f;
        }
        
        public DetailRef getDetailRef() {
            return mDetailRef;
        }
        
        /// <summary>
        /// Returns the detail ref, which is also the target used by the task check in
        /// getContextActions.
        /// </summary>
        public override TerrainRef getWrappedTerrainEntity() {
            return mDetailRef;
        }
    }
}
