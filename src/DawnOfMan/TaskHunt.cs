/*
 * Tracks a target animal while humans attack it at range. createState starts the ranged attack and
 * marks the hunt as attacked. update keeps the task position and marker on the animal and gives up
 * when the animal strays too far from where it was targeted. isDone ends the hunt when the animal
 * is dead or gone, when no performer is fit, or, after an attack, when no armed performer is in
 * reach.
 */
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// A task that kills an animal for food.
    /// </summary>
    public class TaskHunt : TaskEntity
    {
        /// <summary>
        /// Per-hunt state. MaxPerformers starts at 3 and is changed through setMaxPerformers.
        /// </summary>
        private class TaskHuntSaveState
        {
            public bool Attacked;
            public int MaxPerformers = 3;
        }

        private const float MaxHuntingDistance = 300.0f;
        private const float MaxHuntingDistanceInjured = 450.0f;
        /// <summary>
        /// These limits are squared so update can compare against sqrMagnitude without a square
        /// root: 300² = 90000 and 450² = 202500.
        /// </summary>
        private const float SqrMaxHuntingDistance = MaxHuntingDistance * MaxHuntingDistance;
        private const float SqrMaxHuntingDistanceInjured = MaxHuntingDistanceInjured * MaxHuntingDistanceInjured;

        private TaskHuntSaveState mHuntSaveState = new TaskHuntSaveState();

        public TaskHunt()
        {
            // Chained as the entity save state's DerivedState, which the TaskEntity constructor
            // places in the task save state.
            mEntitySaveState.DerivedState = mHuntSaveState;
        }

        public override void init()
        {
            base.init();

            updateMarker();
        }

        public override BeingState createState()
        {
            var state = BeingStateAttackingRanged.create(getAnimal());

            // Set when the attack state is made. From then on, isDone also requires an armed
            // performer within reach.
            mHuntSaveState.Attacked = true;

            return state;
        }

        public override bool update(float realTime, float gameTime)
        {
            // The base result is ignored; the animal's presence and distance decide the return
            // value.
            base.update(realTime, gameTime);

            Animal animal = getAnimal();

            if (animal != null)
            {
                Vector3 animalPosition = animal.getPosition();

                float sqrDistance = (animalPosition - mEntitySaveState.InitialEntityPosition).sqrMagnitude;

                // An animal below half health may be chased further. At 350 units away, 122500
                // exceeds 90000 and ends the hunt for a healthy animal, but stays under 202500 for
                // an injured one.
                float maxHuntingDistance = (animal.getHealth().getValue() < 0.5f ? SqrMaxHuntingDistanceInjured : SqrMaxHuntingDistance);

                if (sqrDistance > maxHuntingDistance)
                {
                    onHuntFailed();

                    return false;
                }

                updateMarker();

                // The task's stored position moves with the animal.
                mTaskSaveState.Position = animalPosition;

                return true;
            }

            return false;
        }

        private void updateMarker()
        {
            Animal animal = getAnimal();

            if (animal != null)
            {
                mObject.transform.position = animal.getSignPosition();
            }
        }

        public override int getMaxDirectPerformers()
        {
            return int.MaxValue;
        }

        public override ResourceAttribute getAttribute()
        {
            return ResourceAttribute.Hunting;
        }

        public override ResourceAttribute getSecondaryAttribute()
        {
            // Butchering is a secondary attribute only for direct tasks; otherwise
            // ResourceAttribute.Count is returned.
            return (isDirect() ? ResourceAttribute.Butchering : ResourceAttribute.Count);
        }

        public override UnityEngine.Texture2D getMarker()
        {
            return GlobalResources.getTaskMarker(TaskMarker.Hunt);
        }

        public override UnityEngine.Texture2D getIcon()
        {
            return GlobalResources.getTaskIcon(TaskMarker.Hunt);
        }

        public override float getActionDistance()
        {
            return 20.0f;
        }

        public override bool isDone()
        {
            Animal animal = getAnimal();

            if (animal == null || animal.isDead())
            {
                return true;
            }

            if (animal != null)
            {
                // With no performers, anyAlive stays false and the hunt counts as done.
                int count = mTaskSaveState.Performers.Count;

                bool anyAlive = false;

                for (int i = 0; i < count; ++i)
                {
                    var human = mTaskSaveState.Performers[i];

                    // A performer counts as fit only with stamina above 0.05 and both hydration
                    // and health above 0.25.
                    if (human != null && human.getStamina().getValue() > 0.05f &&
                                         human.getHydration().getValue() > 0.25f &&
                                         human.getHealth().getValue() > 0.25f)
                    {
                        anyAlive = true;
                    }
                }

                if(!anyAlive)
                {
                    return true;
                }
                
                if(mHuntSaveState.Attacked) {
                    bool attackValid = false;
                    for (int i = 0; i < count; ++i)
                    {
                        Human human = mTaskSaveState.Performers[i];
                        if (human == null)
                        {
                            continue;
                        }
                        float distToAnimal = Vector3.Distance(animal.getPosition(), human.getPosition());
                        ResourceType relevantTool = human.findToolType(ResourceAttribute.Hunting);
                        // The attack stays valid only if some performer carries a hunting tool and
                        // stands within three times its hunting range. With range 10, a performer
                        // 25 units away qualifies and one 35 units away does not.
                        if(relevantTool != null && distToAnimal < relevantTool.getRange(ResourceAttribute.Hunting) * 3.0f) {
                            attackValid = true;
                        }
                    }

                    if(!attackValid) {
                        return true;
                    }
                }
            }

            return false;
        }

        public override void onDone()
        {
            base.onDone();

            Animal animal = getAnimal();

            // Ending while the animal's health is not at its minimum is reported as a failed hunt.
            if (animal != null && !animal.getHealth().isMin())
            {
                onHuntFailed();
            }
        }

        private void onHuntFailed()
        {
            // The failure message is shown only up to the Mesolithic.
            if (MeldeMex.TransientSingleton<KnowledgeManager>.CurrentInstance.getEra() <= Era.Mesolithic)
            {
                Animal animal = getAnimal();

                if (animal != null)
                {
                    MeldeMex.TransientSingleton<MessageLog>.CurrentInstance.add(MeldeMex.StringList.get("message_hunt_fail", animal.getName()),
                                                               GlobalResources.getContextIcon(ContextActionType.Hunt),
                                                               animal.getIcon(),
                                                               animal,
                                                               MessageFlags.Negative | MessageFlags.Condensable);
                }
            }
        }

        private Animal getAnimal()
        {
            return (Animal)mEntitySaveState.Entity.Value;
        }

        public override RequiredEmptySlots getRequiredEmptySlots()
        {
            return RequiredEmptySlots.All;
        }

        public override TaskPriorityGroup getPriorityGroup()
        {
            return TaskPriorityGroup.Hunt;
        }

        public override bool requiresMeetup()
        {
            // A meetup is needed only when more than one human performs the hunt.
            return mTaskSaveState.Performers.Count > 1;
        }

        public override MoveFlags getMoveFlags()
        {
            return MoveFlags.Sprint | MoveFlags.Sneak | MoveFlags.AbortWhenDehydrated;
        }

        public override bool isJoinable()
        {
            return true;
        }

        public override int getMaxPerformers()
        {
            return mHuntSaveState.MaxPerformers;
        }

        public void setMaxPerformers(int maxPerformers)
        {
            mHuntSaveState.MaxPerformers = maxPerformers;
        }
    }
}
