/*
 * Wraps a terrain bank reference as a temporary, selectable entity. init places the entity at the
 * bank's position and gives it a new BankEntityType named from the "bank" string. While no task
 * targets the bank, its context menu offers fishing, water extraction and mud extraction;
 * otherwise it offers only cancelling that task.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {

    public class BankEntity : PhysicalEntity {

        private BankRef mBankRef;

        public BankEntity(BankRef bankRef) : base() {
            mBankRef = bankRef;
        }

        public override void init() {
            // init reads the reference passed to the constructor, so it must run before destroy
            // clears that reference.
            mPhysicalEntitySaveState.Transform = new SerializableTransform(mBankRef.getBank().getPosition());
            setEntityType(new BankEntityType(StringList.get("bank")));
        }

        public override void destroy() {
            base.destroy();
            mBankRef = null;
        }
        
        public override Texture2D getIcon() {
            return GlobalResources.getIcon(Icon.Bank);
        }
        
        public override bool isTemporary() {
            return true;
        }
        
        public override bool isSelectable() {
        	return true;
        }
        
        /// <summary>
        /// The three gathering actions are always offered together. Their requirements are attached
        /// to each action rather than checked here.
        /// </summary>
        public override List<ContextAction> getContextActions() {
        	List<ContextAction> actions = new List<ContextAction>(8);
            if (!TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting(this)) {
	        	ContextAction fishAction = new ContextAction(ContextActionType.Fish, ContextActionFlags.DirectAllowed | ContextActionFlags.RequiresFish);
                fishAction.setRequiredAttributes(ResourceAttribute.Fishing, ResourceAttribute.Count);
	        	actions.Add(fishAction);
                ContextAction extractWaterAction = new ContextAction(ContextActionType.ExtractWater, ContextActionFlags.None);
                // Water extraction needs the pottery tech and mud extraction needs the thatching
                // tech; both are looked up from EntityTypeConstants for the current game.
                extractWaterAction.setRequiredTech(TransientSingleton<EntityTypeConstants>.CurrentInstance.getPotteryType());
	        	actions.Add(extractWaterAction);
                ContextAction extractMudAction = new ContextAction(ContextActionType.ExtractMud, ContextActionFlags.RequiresMud);
                extractMudAction.setRequiredTech(TransientSingleton<EntityTypeConstants>.CurrentInstance.getThatchingType());
	        	actions.Add(extractMudAction);
            } 
            else {
                ContextAction taskAction = new ContextAction(ContextActionType.CancelTask, GameAction.Remove, ContextActionFlags.None);
                // The cancel action is bound to the task that the TaskManager finds for a
                // TaskTarget built from this entity.
                taskAction.setTargetTask(TransientSingleton<TaskManager>.CurrentInstance.getTaskTargetting(new TaskTarget(this)));
                actions.Add(taskAction);
            }
        	return actions;
        }
        
        public BankRef getBankRef() {
            return mBankRef;
        }
        
        /// <summary>
        /// Exposes the bank reference as the terrain item this entity stands for.
        /// </summary>
        public override TerrainRef getWrappedTerrainEntity() {
            return mBankRef;
        }
    }
}
