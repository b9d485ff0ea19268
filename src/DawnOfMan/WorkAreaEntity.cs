/*
 * Wraps a work area as a temporary, selectable entity whose lifetime controls the area's
 * perimeter: the constructor shows it and destroy hides it. create builds and initializes the
 * entity in one call. The name is the localized "work_area" string, and the subtitle and icon come
 * from the area's type. The context menu is fixed: remove, edit, and move to the previous or next
 * work area.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {

    public class WorkAreaEntity : PhysicalEntity {

        private WorkArea mWorkArea;

        public WorkAreaEntity(WorkArea workArea) : base() {
        	mWorkArea = workArea;
            mWorkArea.setPerimeterVisible(true);
        }
        
        public static WorkAreaEntity create(WorkArea workArea) {
            WorkAreaEntity workAreaEntity = new WorkAreaEntity(workArea);
            // The constructor only stores the area, while init sets the position and entity type.
            // An entity built without create therefore needs init called before use.
            workAreaEntity.init();
            return workAreaEntity;
        }

        public override void destroy() {
            base.destroy();
            // base.destroy runs first; the perimeter is then hidden and the reference dropped, so
            // getWorkArea must not be used after destroy.
            mWorkArea.setPerimeterVisible(false);
            mWorkArea = null;
        }

        public override void init() {
            mPhysicalEntitySaveState.Transform = new SerializableTransform(mWorkArea.getPosition());
            setEntityType(new WorkAreaEntityType(StringList.get("work_area")));
        }
        
        public override bool isTemporary() {
            return true;
        }
        
        public override bool isSelectable() {
            return true;
        }
        
        public override List<ContextAction> getContextActions() {
            ContextAction[] actions = {
                new ContextAction(ContextActionType.RemoveWorkArea, GameAction.Remove, ContextActionFlags.None),
                new ContextAction(ContextActionType.EditWorkArea, ContextActionFlags.None),
                new ContextAction(ContextActionType.PreviousWorkArea, GameAction.PreviousWorkArea, ContextActionFlags.None),
                new ContextAction(ContextActionType.NextWorkArea, GameAction.NextWorkArea, ContextActionFlags.None)
            };
            // A new list is built on each call, so callers may modify the result.
            return new List<ContextAction>(actions);
        }
        
        public override string getName() {
            return StringList.get("work_area");
        }
        
        public override string getSubtitle() {
            return mWorkArea.getWorkAreaType().getName();
        }
        
        public override Texture2D getIcon() {
        	return mWorkArea.getWorkAreaType().getIcon();
        }

        public WorkArea getWorkArea() {
            return mWorkArea;
        }
        
        /// <summary>
        /// Selection uses the work area's own game object.
        /// </summary>
        public override GameObject getSelectionObject() {
            return mWorkArea.getGameObject();
        }
    }
}
