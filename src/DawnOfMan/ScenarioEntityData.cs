/*
 * Describes an amount of one entity type to place, with placement, radius, age and gender. Both
 * constructors default Age and Gender to each enum's Count member; the parameterless one sets
 * Random placement, the other builds the type reference from a string id.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ScenarioEntityData
    {
        public EntityTypeRef<EntityType> EntityType;
        public int Amount;
        public Placement Placement;
        public float Radius = 2;
        public Age Age;
        public Gender Gender;

        public ScenarioEntityData()
        {
            Placement = Placement.Random;
            Age = Age.Count;
            Gender = Gender.Count;
        }

        public ScenarioEntityData(string id, int amount, Placement placement, Age age = Age.Count, Gender gender = Gender.Count)
        {
            this.EntityType = new EntityTypeRef<EntityType>(id);
            this.Amount = amount;
            this.Placement = placement;
            this.Age = age;
            this.Gender = gender;
        }
    }

}
