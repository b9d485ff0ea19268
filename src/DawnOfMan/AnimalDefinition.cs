/*
 * Plain data for an animal entry: gender, age, amount and a min–max range, defaulting to Count and
 * zero.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class AnimalDefinition
    {
        public Gender Gender = Gender.Count;
        public Age Age = Age.Count;
        public int Amount = 0;
        public int Min = 0;
        public int Max = 0;
    }
}
