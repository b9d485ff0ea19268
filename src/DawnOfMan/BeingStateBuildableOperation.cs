/*
 * Base for states in which a human works on a Buildable. It alternates between walking to a point
 * around the buildable and a building spell of BuildActionTime seconds, during which the
 * subclass's increaseBuildingOperation runs on each update. After each spell a new point is
 * chosen, and the task ends if the human needs to drink, eat, rest or shelter, or at once if the
 * buildable is gone. onFirstInit registers the being as a builder and destroy unregisters it. The
 * being is cast to both Human and Resident.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public abstract class BeingStateBuildableOperation : BeingState
    {
        protected abstract AnimationType getAnimationType();
        protected abstract void increaseBuildingOperation(float timeStep);

        public BeingStateBuildableOperation()
        {
            mSaveState.DerivedState = mBuildableOperationSaveState;
        }

        public void initState(Buildable buildable)
        {
            mBuildableOperationSaveState.Buildable = new EntityRef<Buildable>(buildable);
        }

        public override void onFirstInit()
        {
            setActionMoving();
            mBuildableOperationSaveState.Buildable.Value.addBuilder();
        }

        public override void destroy()
        {
            Buildable buildable = mBuildableOperationSaveState.Buildable.Value;
            if (buildable != null)
            {
                buildable.removeBuilder();
            }
        }

        public override void onInit()
        {
            // The animation follows the saved Action, so a restored builder resumes walking or
            // working.
            mBeing.playAnimation( mBuildableOperationSaveState.Action == Action.Moving ? AnimationType.Moving : AnimationType.Building, WrapMode.Loop);
            mBeing.setActiveProp(null);
        }

        public override void update(float timeStep)
        {
            Human humanBeing = (Human)mBeing;
            Buildable buildable = mBuildableOperationSaveState.Buildable.Value;
            Vector3 currentPosition = mBeing.getPosition();

            bool taskDone = false;

            if (buildable != null)
            {
                switch (mBuildableOperationSaveState.Action)
                {
                    case Action.Moving:
                        Vector3 toMoveTarget = (mBuildableOperationSaveState.MoveTarget - currentPosition);
                        float distanceToTarget = toMoveTarget.magnitude;
                        // Arrival is accepted within 0.25 units, and each step moves at most move
                        // speed times timeStep without overshooting the target.
                        if (distanceToTarget > 0.25f)
                        {
                            Vector3 normVectorToTarget = toMoveTarget.normalized;
                            float distance = Mathf.Min(distanceToTarget, timeStep * mBeing.getMoveSpeed());
                            mBeing.setTransform(currentPosition + normVectorToTarget * distance, normVectorToTarget);
                        }
                        else
                        {
                            setActionBuilding();
                            // The builder then faces the buildable's construction position and
                            // plays the animation chosen by the subclass.
                            mBeing.setDirection((buildable.getConstructionPosition(currentPosition) -  currentPosition).normalized);
                            mBeing.playAnimation(getAnimationType(), WrapMode.Loop);
                        }
                        break;

                    case Action.Building:
                        mBuildableOperationSaveState.BuildingActionTime += timeStep;
                        // After 25 seconds of building, the builder walks to a fresh spot. Needs
                        // are checked only at these breaks, not during a spell.
                        if (mBuildableOperationSaveState.BuildingActionTime > BuildActionTime)
                        {
                            setActionMoving();
                            mBeing.playAnimation( AnimationType.Moving, WrapMode.Loop);

                            if (humanBeing.hasToDrink() || humanBeing.hasToEat() || humanBeing.hasToRest() || humanBeing.hasToShelter())
                            {
                                taskDone = true;
                            }
                        }
                        else
                        {
                            increaseBuildingOperation(timeStep);
                        }
                        break;

                    default:
                        break;
                }
            }
            else
            {
                taskDone = true;
            }

            if (taskDone)
            {
                humanBeing.clearTask();
                humanBeing.setIdle(AnimationType.Count);
            }
        }

        protected Buildable getBuildable()
        {
            return mBuildableOperationSaveState.Buildable.Value;
        }

        private void setActionMoving()
        {
            const float extraRange = 1.0f;

            Buildable buildable = mBuildableOperationSaveState.Buildable.Value;

            Vector3 target = GameUtil.floorPosition(buildable.getConstructionPosition(mBeing.getPosition()));
            // squareSize is the ring radius. For example, a min half size of 2 plus 1 plus an
            // extra construction distance of 0.5 gives 3.5, and the random offset range is then 7
            // near other performers and 1.75 otherwise.
            float squareSize = buildable.getMinHalfSize() + extraRange + buildable.getBuildableType().getExtraConstructionDistance() ;
            Resident residentBeing = (Resident)mBeing;
            float displacementRange = residentBeing.isNearOtherPerformer() ? squareSize * 2.0f : squareSize * 0.5f;
            Vector3 randomPlaceInNeighborhood = mBeing.getPosition() + Singleton<RandomGenerator>.Instance.rangeFlatVector(displacementRange);

            

            randomPlaceInNeighborhood = GameUtil.floorPosition(randomPlaceInNeighborhood);

            // A random point within 1 unit of the target is replaced by one along the buildable's
            // direction, so the normalization below never gets a near-zero vector.
            if ((randomPlaceInNeighborhood - target).sqrMagnitude < 1.0f)
            {
                randomPlaceInNeighborhood = target + buildable.getDirection();
            }

            Vector3 vectorToRandomPlace = (randomPlaceInNeighborhood - target).normalized;

            // The move target lies squareSize away from the floored construction position, in the
            // direction of the random point.
            mBuildableOperationSaveState.MoveTarget = target + vectorToRandomPlace * squareSize;

            mBuildableOperationSaveState.Action = Action.Moving;
        }

        private void setActionBuilding()
        {
            mBuildableOperationSaveState.Action = Action.Building;
            // Resetting the timer here gives every spell the full 25 seconds.
            mBuildableOperationSaveState.BuildingActionTime = 0.0f;
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mBuildableOperationSaveState.Buildable.Value;
        }

        protected enum Action
        {
            Building,
            Moving
        }

        protected class BuildableOperationSaveState
        {
            public EntityRef<Buildable> Buildable;
            /// <summary>
            /// New states start in Moving, and onFirstInit also sets Moving with a computed move
            /// target.
            /// </summary>
            public Action Action = BeingStateBuildableOperation.Action.Moving;
            public Vector3 MoveTarget;
            public float BuildingActionTime;
            public object DerivedState;
        }

        protected BuildableOperationSaveState mBuildableOperationSaveState = new BuildableOperationSaveState();

        private const float BuildActionTime = 25.0f;

    }
}
