/*
 * Describes a group of identical slots: Count slots of one SlotType, each holding up to Capacity
 * entities. countTotalSlots sums Count over an array of definitions.
 */
namespace DawnOfMan {
    using UnityEngine;
    using MeldeMex;

    public class SlotDefinition  {
        public int Count;
        public SlotType SlotType;
        public EntityTypeRef<ResourceType> ResourceType;
        public int Capacity = 1;

        public static int countTotalSlots( SlotDefinition[] slotDefinition ) {
            int count = 0;
            for( int i = 0; i < slotDefinition.Length; ++i ) {
                count += slotDefinition[i].Count;
            }
            return count;
        }
    }
}
