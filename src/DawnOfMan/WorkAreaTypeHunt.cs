using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// This class specifies a type of work area in which people Hunt. Hunting is the act of dispatching
    /// villagers to kill wild animals and use their body parts.
    /// </summary>
    /// <seealso cref="DawnOfMan.WorkAreaType" />
    public class WorkAreaTypeHunt : WorkAreaType
    {
        private List<Animal> mValidAnimals = new List<Animal>();
        
        public WorkAreaTypeHunt(string id) : base(id, typeof(TaskHunt), new string[] { "raw_meat", "raw_skin", "bone" } )
        {
          
        }

        public override Task createTask(Vector3 position, float radius, out bool exhausted)
        {
            exhausted = false;

            // Find animals that can be hunted in the area.

            List<Entity> animals = EntityManager.CurrentInstance.getTeamEntities(Team.Nature).getTypeEntities<Animal>();

            mValidAnimals.Clear();
            
            // Comparing squared distances avoids a square root; a radius of 35 gives 1225.
            float radiusSquared = radius * radius;
            
            if (animals != null)
            {
                int count = animals.Count;
                for (int i = 0; i < count; i++)
                {
                    Animal animal = (Animal) animals[i];
                    
                    if ((animal.getPosition() - position).sqrMagnitude < radiusSquared && isValidPrey(animal))
                    {
                        mValidAnimals.Add(animal);
                    }
                }

                EntityComparer comparer = new EntityComparer(position);
                // Hunting sorts by distance from the area center, not from the village as the
                // other work areas do.
                mValidAnimals.Sort(comparer.distance);

                for (int i = 0; i < mValidAnimals.Count; i++)
                {
                    // Make sure the animal isn't targeted by any tasks.

                    if (!TaskManager.CurrentInstance.anyTasksTargeting(mValidAnimals[i]))
                    {
                        return TaskManager.CurrentInstance.createEntityTask<TaskHunt>(mValidAnimals[i]);
                    }
                }
            }


            return null;
        }

        private bool isValidPrey(Animal animal)
        {
            // Animals that fly are never prey.
            if (animal.getEnvironmentType() == EnvironmentType.Air)
            {
                return false;
            }

            // The first check means that only animals with safe or threatened danger levels can be hunted.

            return animal.getDangerLevel() <= DangerLevel.Low &&
                animal.isAlive() && !animal.getAnimalType().hasAnyFlag(EntityFlags.Domestic);
        }
        
        /// <summary>
        /// Hunting radius is limited to 25–60, with 35 as the default.
        /// </summary>
        public override float getMinRadius()
        {
            return 25f;
        }

        public override float getMaxRadius()
        {
            return 60f;
        }

        public override float getDefaultRadius()
        {
            return 35f;
        }
    }
}
