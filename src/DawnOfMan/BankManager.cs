/*
 * Keeps the water banks built from the terrain's bank data, grows their fish and mud amounts over
 * time and answers spatial queries about them. init builds a Bank for each terrain bank that
 * passes validation, then copies back the saved amounts that deserialize read into mSaveState, so
 * deserialize has to run before init for a loaded game to keep its amounts. Queries return BankRef
 * objects built from a list index rather than the Bank itself. serialize writes only the banks
 * that report isModified.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class BankManager : TransientSingleton<BankManager>, SelfSerializable
    {
        private class SaveState
        {
            public List<Bank> ModifiedBanks;
        }

        private const int MinConsecutiveNodes = 10;
        private const int MaxConsecutiveNodes = 15;

        private SaveState mSaveState = new SaveState();
        private List<Bank> mBanks = new List<Bank>();

        public BankManager()
        {
            mBanks = new List<Bank>();
        }

        public void init()
        {
            var banks = TerrainManager.CurrentInstance.getBanks();

            // Create banks
            for (var i = 0; i < banks.Count; ++i)
            {
                // The index given is mBanks.Count, the slot the bank will take if it is added;
                // rejected banks are skipped before Add, so indices stay equal to list positions.
                // If terrain bank 1 fails validation, terrain bank 2 gets index 1.
                var bank = new Bank(mBanks.Count, banks[i].Spline1, banks[i].Spline2, banks[i].LakeCenter);
                if (!bank.validate())
                {
                    continue;
                }
                mBanks.Add(bank);
            }

            // A loaded game's saved amounts go back to the banks they were read from
            if (mSaveState.ModifiedBanks != null)
            {
                foreach (var savedBank in mSaveState.ModifiedBanks)
                {
                    // The saved index is used directly as a list position, so this relies on the
                    // same terrain yielding the same validated banks in the same order.
                    mBanks[savedBank.getIndex()].initState(savedBank);
                }
            }
        }

        public override void destroy()
        {
            base.destroy();
        }

        public void tick(float timeStep)
        {
            var count = mBanks.Count;
            for (var i = 0; i < count; ++i)
            {
                var bank = mBanks[i];
                // Each step adds timeStep/7200 fish and timeStep/2400 mud, so mud refills three
                // times faster; a timeStep of 1 adds about 0.00014 fish and 0.00042 mud.
                bank.increaseFishAmount(timeStep / 7200.0f);
                bank.increaseMudAmount(timeStep / 2400.0f);
            }
        }

        public BankRef bankCast(Ray ray)
        {
            RaycastHit hit;
            // Terrain is in the mask so that ground in front of the water stops the ray; only a
            // hit on the water plane resolves to a bank, and anything else returns null.
            if (Physics.Raycast(ray, out hit, 200.0f, TerrainConstants.WaterPlaneLayerMask | TerrainConstants.TerrainLayerMask))
            {
                if (hit.collider.gameObject.layer == TerrainConstants.WaterPlaneLayerIndex)
                {
                    return findNearest(hit.point);
                }
            }

            return null;
        }

        public List<BankRef> findSameNearbyBanks(BankRef bankRef, float radius)
        {
            var count = mBanks.Count;

            var squareRadius = radius * radius;
            var nearBanks = new List<BankRef>();
            var comparePosition = bankRef.getBank().getPosition();
            
            for (var i = 0; i < count; ++i)
            {
                // Banks are compared by reference to leave out the starting bank itself.
                if (bankRef.getBank() != mBanks[i])
                {
                    // Squared distances avoid a square root: a radius of 5 compares against 25.
                    if ((mBanks[i].getPosition() - comparePosition).sqrMagnitude < squareRadius)
                    {
                        nearBanks.Add(new BankRef(i));
                    }
                }
            }

            return nearBanks;
        }

        public BankRef findNearest(Vector3 position)
        {
            var minDistance = float.MaxValue;
            BankRef nearestBank = null;

            var count = mBanks.Count;
            
            for (var i = 0; i < count; ++i)
            {
                var distance = (mBanks[i].getPosition() - position).sqrMagnitude;
                // Only a strictly closer bank replaces the current one, so on a tie the lower
                // index wins; with no banks the result stays null.
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestBank = new BankRef(i);
                }
            }

            return nearestBank;
        }
        
        public List<BankRef> findFishableBanks(Vector3 position, float radius)
        {
            return findBanks(position, radius, bankHasFish);
        }
        
        public List<BankRef> findMudBanks(Vector3 position, float radius)
        {
            return findBanks(position, radius, bankHasMud);
        }

        public List<BankRef> findWaterBanks(Vector3 position, float radius)
        {
            return findBanks(position, radius, bankHasWater);
        }
        
        /// <summary>
        /// A null predicate accepts every bank. Matches are kept sorted nearest first by insertion:
        /// each new bank goes before the first stored bank that is farther away, so equal distances
        /// keep list order.
        /// </summary>
        public List<BankRef> findBanks(Vector3 position, float radius, BankResourcePredicate predicate = null)
        {
            var refs = new List<BankRef>();

            var count = mBanks.Count;

            for (var i = 0; i < count; ++i)
            {
                if (predicate != null && !predicate(mBanks[i]))
                {
                    continue;
                }

                var distance = mBanks[i].calculateDistance(position);

                if (distance < radius)
                {
                    var bankRef = new BankRef(mBanks[i].getIndex());

                    var inserted = false;
                    for (var index = 0; index < refs.Count; index++)
                    {
                        // The distance of each stored bank is computed again on every comparison
                        // instead of being cached.
                        var refDistance = refs[index].getBank().calculateDistance(position);

                        if (distance < refDistance)
                        {
                            refs.Insert(index, bankRef);
                            inserted = true;
                            break;
                        }
                    }

                    if (!inserted)
                    {
                        refs.Add(bankRef);
                    }
                }
            }

            return refs;
        }
        
        private bool bankHasFish(Bank bank)
        {
            // An amount of exactly 0.332 does not count; it must be strictly above.
            return bank.getFishAmount() > 0.332f;
        }
        
        private bool bankHasMud(Bank bank)
        {
            return bank.getMudAmount() > 0.332f;
        }
        
        private bool bankHasWater(Bank bank)
        {
            // Water is always available, so findWaterBanks sorts every bank within the radius by
            // distance.
            return true;
        }
        
        public Bank getBank(int index)
        {
            return mBanks[index];
        }

        public int getBankCount()
        {
            return mBanks.Count;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            // The modified list is rebuilt on each save so that it reflects the current amounts.
            mSaveState.ModifiedBanks = getModifiedBanks();
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        public void boostFish(float amount)
        {
            var count = mBanks.Count;

            for (var i = 0; i < count; ++i)
            {
                // The same amount goes to every bank, whether or not it has been modified.
                mBanks[i].increaseFishAmount(amount);
            }
        }

        public List<Bank> getModifiedBanks()
        {
            var banks = new List<Bank>();

            var count = mBanks.Count;
            for (var i = 0; i < count; ++i)
            {
                var bank = mBanks[i];
                if (bank.isModified())
                {
                    banks.Add(bank);
                }
            }

            return banks;
        }
    }
}
