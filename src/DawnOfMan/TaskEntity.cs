using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// A task that targets a specific <see cref="PhysicalEntity"/> with active positional awareness.
    /// Subclasses can derive their task functionality through <see cref="EntitySaveState.DerivedState"/>.
    /// </summary>
    public abstract class TaskEntity : Task
    {
        /// <summary>
        /// The save state for <see cref="TaskEntity"/>.
        /// This state can be derived from to meet the needs of other classes.
        /// </summary>
        protected class EntitySaveState
        {
            public EntityRef<PhysicalEntity> Entity;
            public Vector3 InitialEntityPosition;
            public object DerivedState;
        }

        protected EntitySaveState mEntitySaveState = new EntitySaveState();

        public TaskEntity()
        {
            // Chains this state into the base task save state, so subclasses hang theirs on
            // DerivedState here.
            mTaskSaveState.DerivedState = mEntitySaveState;
        }

        public override bool update(float realTime, float gameTime)
        {
            // The task stops once the target entity no longer resolves, for example after it is
            // destroyed.
            if (mEntitySaveState.Entity.Value == null)
            {
                return false;
            }
            
            return base.update(realTime, gameTime);
        }
        
        public override void init()
        {
            base.init();

            var structure = mEntitySaveState.Entity.Value as Structure;
            // Only a finished structure has a sign position. Other targets keep the marker where
            // the base put it.
            if (structure != null && structure.isBuilt())
            {
                mObject.transform.position = structure.getSignPosition();
            }
        }

        /// <summary>
        /// Initialize the state of this <see cref="Task"/>.
        /// </summary>
        /// <param name="id">The id of the task</param>
        /// <param name="entity">The target entity</param>
        public virtual void initState(int id, PhysicalEntity entity)
        {
            mEntitySaveState.Entity = new EntityRef<PhysicalEntity>(entity);

            // The first position is kept so subclasses can measure how far the target has moved
            // since the task began.
            mEntitySaveState.InitialEntityPosition = entity.getPosition();

            initState(id, entity.getPosition());
        }

        public override bool isTargetting(TaskTarget taskTarget)
        {
            return taskTarget.getEntity() == mEntitySaveState.Entity.Value;
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mEntitySaveState.Entity.Value;
        }
    }
}
