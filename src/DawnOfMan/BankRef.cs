/*
 * Refers to a bank by index, resolving it through the current BankManager on each use and
 * persisting only that index. Two references are equivalent when both are bank references with the
 * same index, and a bank reference never reports itself destroyed.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class BankRef : TerrainRef
    {
        private class SaveState
        {
            public int BankIndex;
        }

        private SaveState mSaveState = new SaveState();

        public BankRef()
        {
        }

        /// <summary>
        /// minableIndex is stored as the bank index.
        /// </summary>
        public BankRef(int minableIndex)
        {
            mSaveState.BankIndex = minableIndex;
        }

        public Bank getBank()
        {
            return BankManager.CurrentInstance.getBank(mSaveState.BankIndex);
        }

        public override void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        public override bool isEquivalent(TerrainRef terrainRef)
        {
            // Any other TerrainRef subtype, or null, is never equivalent.
            var other = terrainRef as BankRef;
            if (other != null)
            {
                return other.mSaveState.BankIndex == mSaveState.BankIndex;
            }
            return false;
        }

        public override Vector3 getPosition()
        {
            // Looks the bank up on every call, so the position follows whichever bank the manager
            // holds under this index.
            return getBank().getPosition();
        }

        public override string getName()
        {
            return StringList.get("bank");
        }

        public override bool isDestroyed()
        {
            return false;
        }
    }
}
