/*
 * Defines the base for a being's behaviour states. init binds a state to a being by storing it and
 * then calling the onInit hook, and destroy unbinds it by clearing the being. The virtual queries
 * return neutral defaults (not moving, no target, tasks allowed, reacts to attacks), so each
 * subclass overrides only what its behaviour changes. Persistent data lives in mSaveState, and
 * each subclass points its DerivedState slot at its own save object in the constructor, so
 * serialize and deserialize handle one object per state.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public abstract class BeingState : SelfSerializable 
    {
        public BeingState()
        {
            // The key is built from the runtime type name with "BeingState" removed, so
            // BeingStateBlocked yields "Blocked" before camelCaseToLowerCase converts it. A new
            // subclass needs a matching string entry.
            mDescriptionId = "description_" + Util.camelCaseToLowerCase(GetType().Name.Replace("BeingState", string.Empty));
        }

        public virtual void init(Being being)
        {
            mBeing = being;

            // mBeing must be set before onInit runs, because overrides read it straight away.
            onInit();
        }

        public virtual void onInit()
        {

        }

        /// <summary>
        /// Subclasses put one-time setup here, such as starting timers or registering as a builder,
        /// and keep repeatable setup such as animations in onInit.
        /// </summary>
        public virtual void onFirstInit()
        {

        }

        public virtual void end()
        {

        }

        public virtual void destroy()
        {
            // After this, any method that reads mBeing, including the default getTargetPosition,
            // must not be called.
            mBeing = null;
        }

        public virtual void update(float timeStep)
        {

        }

        public virtual void tick(float timeStep)
        {

        }

        public virtual Vector3 getVelocity()
        {
            return Constants.Vector3Zero;
        }

        public virtual bool isRecovering()
        {
            return false;
        }

        public virtual bool isSprinting()
        {
            return false;
        }

        public virtual bool isMoving()
        {
            return false;
        }

        public virtual string getDescription()
        {
            // When a target name exists, it is passed to StringList.get as an extra argument for
            // the description text.
            string target = getTargetDescription();
            if (target != null)
            {
                return StringList.get(mDescriptionId, target);
            }
            else
            {
                return StringList.get(mDescriptionId);
            }
        }

        public virtual string getAiRuleName()
        {
            return "None";
        }

        public virtual NavigationPath getNavigationPath()
        {
            return null;
        }

        public virtual MeldeMex.HermiteSpline getSpline()
        {
            return null;
        }

        /// <summary>
        /// Without a target, the being's own position stands in, so this needs a bound being.
        /// </summary>
        public virtual Vector3 getTargetPosition()
        {
            return mBeing.getPosition();
        }

        public virtual PhysicalEntity getTargetEntity()
        {
            return null;
        }

        public virtual TerrainRef getTargetTerrainRef()
        {
            return null;
        }

        public virtual Task getTaskParameter()
        {
            return null;
        }

        public virtual string getTargetDescription()
        {
            // Only the target entity's name is used, so states whose target is terrain or a task
            // return null here unless they override it.
            PhysicalEntity targetEntity = getTargetEntity();
            if (targetEntity != null)
            {
                return getTargetEntity().getName();
            }
            else
            {
                return null;
            }
        }

        public virtual bool isSwimming()
        {
            return false;
        }

        public virtual bool isConcealed()
        {
            return false;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        public virtual void addSecondaryTarget(PhysicalEntity physicalEntity)
        {
            
        }

        public virtual EntityList<PhysicalEntity> getSecondaryTargets()
        {
            return null;
        }

        public virtual bool requiresAlive()
        {
            return true;
        }

        public virtual bool requiresActive()
        {
            return true;
        }

        public virtual bool isFinalizingTask()
        {
            return false;
        }

        public virtual bool canUnclip()
        {
            return false;
        }

        public virtual bool canGoGetResourcesToStore()
        {
            return false;
        }

        public virtual bool isPlanting()
        {
            return false;
        }

        public virtual bool isHarvesting()
        {
            return false;
        }

        public virtual bool shouldReactToAttack(PhysicalEntity attacker)
        {
            return true;
        }

        public virtual bool isUnproductive()
        {
            return false;
        }

        public virtual bool areTasksAllowed()
        {
            return true;
        }

        protected class SaveState
        {
            public object DerivedState;
        }

        protected string mDescriptionId;
        protected Being mBeing;

        protected SaveState mSaveState = new SaveState();
    }
}
