/*
 * Schedules periodic raids and tracks combat tension and the music that goes with it. Each tick
 * counts down to the next attack, using the RaidParameters entry for the raider era. When the
 * timer expires, launchAttack picks a random entity type from that entry. A human type spawns an
 * armed and clothed raider group at a random settlement edge. Any other type sends the closest
 * lone animal of that type against the first structure. onDanger raises the tension state, and
 * tick decays it back to regular music. All persistent state lives in mState and is serialized
 * whole, so initState (new game) or deserialize must fill it before tick runs.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class AttackManager : TransientSingleton<AttackManager>, SelfSerializable
    {
        /// <summary>
        /// Time, in the same units as tick's timeStep, that tension lasts after the last danger
        /// signal; onDanger resets the timer to this.
        /// </summary>
        private const float TensionTime = 15f;
        /// <summary>
        /// Sentinel for "no attack scheduled"; the next tick with valid raid parameters replaces it
        /// with grace period plus a random attack time.
        /// </summary>
        private const float InvalidTime = float.MaxValue;

        private class State
        {
            public float TensionTimeLeft = 0;
            public CombatState CombatState = CombatState.None;
            public float NextAttack = InvalidTime;
            /// <summary>
            /// One slot per era, indexed by (int)Era from 0 through IronAge; entries stay null
            /// until initState or setRaidParameters fills them.
            /// </summary>
            public RaidParameters[] RaidParameters = new RaidParameters[(int)(Era.IronAge + 1)];
        }
        private State mState = new State();
        /// <summary>
        /// Not part of State, so it is true again after loading; the first tick then replays
        /// tension music for a restored combat state.
        /// </summary>
        private bool mFirstTick = true;

        public void init()
        {
            // Nothing to init, it's all serialized
        }

        /// <summary>
        /// Gives every era a default RaidParameters, so getRaiderEra and tick never read a null
        /// slot; setRaidParameters later replaces individual eras.
        /// </summary>
        public void initState()
        {
            for (int i = 0; i < mState.RaidParameters.Length; i++)
            {
                mState.RaidParameters[i] = new RaidParameters();
            }
        }

        public override void destroy()
        {
            base.destroy();
        }

        public void tick(float timeStep)
        {
            // Music is not saved, so a game loaded mid-combat needs the tension playlist restarted
            // once.
            if (mFirstTick)
            {
                if (mState.CombatState != CombatState.None)
                {
                    playTensionMusic(mState.CombatState == CombatState.ExtremeTension);
                }
                mFirstTick = false;
            }
            RaidParameters raidParameter = getCurrentRaidParameters();
            // Null only when this era's slot was never filled, in which case no attack is
            // scheduled.
            if (raidParameter != null)
            {
                if (mState.NextAttack != InvalidTime)
                {
                    mState.NextAttack -= timeStep;
                    if (mState.NextAttack <= 0)
                    {
                        launchAttack();
                        mState.NextAttack = raidParameter.getRandomAttackTime();
                    }
                }
                else
                {
                    // Example: grace period 300 plus random attack time 120 makes the first attack
                    // land 420 units later; later attacks use only the random attack time.
                    mState.NextAttack = raidParameter.getGracePeriod() + raidParameter.getRandomAttackTime();
                }
            }
            if (mState.TensionTimeLeft > 0)
            {
                // Plain Tension always decays, but ExtremeTension holds at full timer while any
                // raider is alive.
                if (mState.CombatState == CombatState.Tension || EntityManager.CurrentInstance.getAliveRaiderCount() == 0)
                {
                    mState.TensionTimeLeft -= timeStep;
                    if (mState.TensionTimeLeft <= 0)
                    {
                        // Clamped so isInTension and later onDanger comparisons see a clean None
                        // state.
                        mState.TensionTimeLeft = 0;
                        mState.CombatState = CombatState.None;
                        playRegularMusic();
                    }
                }
            }
        }

        public void launchAttack()
        {
            RaidParameters raidParameter = getCurrentRaidParameters();
            // A Min of zero or less disables attacks for the era entirely, for animals as well as
            // raiders.
            if (raidParameter != null && raidParameter.getMin() > 0)
            {
                var entryType = raidParameter.getRandomEntityType();
                if (entryType is HumanType)
                {
                    // The 0..Count indexing below relies on an exclusive upper bound, so Max + 1
                    // lets Max itself be drawn.
                    int raiderCount = RandomGenerator.Instance.range(raidParameter.getMin(), raidParameter.getMax() + 1);
                    int extraRaiderPerPopulation = raidParameter.getExtraRaiderPerPopulation();
                    // Example: Min 3 and Max 5 draw 4; a raider factor of 1.5 gives 6; with 10 per
                    // population and 25 residents, integer division adds 2, giving 8 raiders.
                    raiderCount = Mathf.RoundToInt(raiderCount * GameModeManager.CurrentInstance.getCurrentGameMode().getRaiderFactor());
                    if (extraRaiderPerPopulation > 0)
                    {
                        raiderCount += EntityManager.CurrentInstance.getAliveResidentCount() / extraRaiderPerPopulation;
                    }
                    launchRaiderAttack(raiderCount);
                }
                else
                {
                    // Any entity type that isn't a HumanType is treated as an AnimalType.
                    launchAnimalAttack((AnimalType)entryType);
                }
            }
        }

        public void launchAnimalAttack(AnimalType animalType)
        {
            EntityManager entityManager = EntityManager.CurrentInstance;
            // The animal targets the first structure found; if there is none, or no lone animal of
            // the type, nothing happens.
            Structure structure = entityManager.getFirstEntity<Structure>();

            if (structure != null)
            {
                Vector3 targetPosition = structure.getPosition();
                var animal = entityManager.findClosestLoneAnimal(animalType, targetPosition);
                if (animal != null)
                {
                    animal.setStatusFlag(StatusFlags.AttackingSettlement);
                }
            }
        }

        public void launchRaiderAttack(int raiderCount)
        {
            EntityTypeManager entityTypeInfo = EntityTypeManager.CurrentInstance;
            EntityManager entityManager = EntityManager.CurrentInstance;
            var raiderHumanType = entityTypeInfo.findAnyOfType<HumanType>();
            // The whole group shares one edge position, and each raider is scattered by a random
            // flat offset of up to 2.
            Vector3 edgePosition = SettlementManager.generateRandomEdgePosition();
            var rand = RandomGenerator.Instance;
            var era = KnowledgeManager.CurrentInstance.getEra();
            // Above 15 degrees raiders get warmth-1 clothing, otherwise warmth-2, chosen from the
            // current era's items.
            var warmthLevel = SeasonManager.CurrentInstance.getTemperature() > 15f ? 1 : 2;
            List<ResourceType> clothes = entityTypeInfo.findEraWithAttribute(era, ResourceAttribute.Warmth, warmthLevel);
            var weaponsAndTools = entityTypeInfo.findEraWithPrimaryAttribute(era, ResourceAttribute.Fighting);
            // Weapons pool combines fighting and hunting primary items of the era, so raiders may
            // carry either.
            weaponsAndTools.AddRange(entityTypeInfo.findEraWithPrimaryAttribute(era, ResourceAttribute.Hunting));
            for (int i = 0; i < raiderCount; i++)
            {
                EntityParameters entityParameters = new EntityParameters(edgePosition + RandomGenerator.Instance.rangeFlatVector(2), default(Quaternion), Age.Adult, Gender.Count, "raider".get());
                Raider raider = entityManager.createEntityOnFloor<Raider>(raiderHumanType, entityParameters);
                var weaponsAndToolsEntityParameters = new EntityParameters(edgePosition, default(Quaternion), Age.Count, Gender.Count);
                var weaponOrTool = entityManager.createEntity<Resource>(weaponsAndTools[rand.range(0, weaponsAndTools.Count)], weaponsAndToolsEntityParameters);
                // The weapon or tool is made indestructible, and each raider gets one of these
                // plus one piece of clothing before reactivation.
                weaponOrTool.setIndestructible(true);
                raider.storeItem(weaponOrTool, SlotType.Count);
                var clotheParaemeters = new EntityParameters(edgePosition, default(Quaternion), Age.Count, Gender.Count);
                var resource = entityManager.createEntity<Resource>(clothes[rand.range(0, clothes.Count)], clotheParaemeters);
                raider.storeItem(resource, SlotType.Count);
                raider.rectivate();
                raider.setAutoToolProp();
            }
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public void onDanger(Being attacker = null)
        {
            // A human attacker, raider or resident, means ExtremeTension; animals and a null
            // attacker mean Tension.
            var combatState = attacker is Human ? CombatState.ExtremeTension : CombatState.Tension;
            // Relies on the enum order None < Tension < ExtremeTension: an equal or lower signal
            // only refreshes the timer, without restarting music or posting a message.
            if (combatState <= mState.CombatState)
            {
                mState.TensionTimeLeft = TensionTime;
            }
            else
            {
                startTension(combatState);
                if (attacker != null)
                {
                    var raider = attacker as Raider;
                    if (raider != null)
                    {
                        // Messages are posted only on escalation, so repeated hits during the same
                        // tension don't flood the log.
                        MessageLog.CurrentInstance.add("message_raider_attack".get(), raider.getIcon(), null, raider, MessageFlags.Warning | MessageFlags.Unique);
                    }
                    var animal = attacker as Animal;
                    if (animal != null)
                    {
                        MessageLog.CurrentInstance.add("message_animal_attack".get(animal.getName()), animal.getIcon(), null, animal, MessageFlags.Warning | MessageFlags.Unique);
                    }
                }
            }
        }

        public bool isInTension()
        {
            return mState.CombatState != CombatState.None;
        }

        private void startTension(CombatState combatState)
        {
            var extreme = combatState == CombatState.ExtremeTension;
            // Plain tension is ignored from the Bronze Age on; extreme tension always applies and
            // forces normal game speed.
            if (extreme || KnowledgeManager.CurrentInstance.getEra() < Era.BronzeAge)
            {
                mState.TensionTimeLeft = TensionTime;
                mState.CombatState = combatState;
                TimeManager.CurrentInstance.setNormalSpeed();
                playTensionMusic(extreme);
            }
        }

        private void playTensionMusic(bool extreme)
        {
            var audioPlayer = MusicPlayer.Instance;
            audioPlayer.stop();
            // Tension playlists start immediately, with no silence before them.
            audioPlayer.play(extreme ? AudioListGameMusic.ExtremeTensionPlaylist : AudioListGameMusic.TensionPlaylist, 0, 0);
        }

        private void playRegularMusic()
        {
            var audioPlayer = MusicPlayer.Instance;
            audioPlayer.stop();
            audioPlayer.play(AudioListGameMusic.GamePlaylist, AudioList<AudioListGameMusic>.Instance.SilenceTime,
                AudioList<AudioListGameMusic>.Instance.InitialSilenceTime);
        }

        public void setRaidParameters(Era era, TimeValue hardcoreMinTimer, EntityTypeRef<PhysicalEntityType>[] entityTypes, int min, int max, int extraRaiderPerPopulation, TimeValue gracePeriod, TimeValue period, TimeValue variance)
        {
            int index = (int)era;
            // Replaces the entry for one era; the era must lie within 0..IronAge or the index is
            // out of range.
            mState.RaidParameters[index] = new RaidParameters(entityTypes, hardcoreMinTimer, min, max, extraRaiderPerPopulation, gracePeriod, period, variance);
        }

        public Era getRaiderEra()
        {
            Era currentEra = KnowledgeManager.CurrentInstance.getEra();
            // Only game modes with era-independent attackers let raids outpace the player's actual
            // era.
            if (GameModeManager.CurrentInstance.getCurrentGameMode().hasEraIndependentAttackers() && currentEra < Era.IronAge)
            {
                RaidParameters nextRaidParameter = mState.RaidParameters[(int)currentEra + 1];
                // Advances while elapsed game time exceeds the next era's hardcore timer. Example:
                // in era 0 with 5000 elapsed, next timer 3000 and the one after 8000, the result
                // is era 1.
                while (EventManager.CurrentInstance.getGameTimeElapsed() > nextRaidParameter.getHardcoreTimer().Value)
                {
                    currentEra++;
                    if (currentEra == Era.IronAge)
                    {
                        break;
                    }
                    nextRaidParameter = mState.RaidParameters[(int)currentEra + 1];
                }
            }
            return currentEra;
        }

        public RaidParameters getCurrentRaidParameters()
        {
            // Indexes by the raider era, which may be ahead of the knowledge era.
            return mState.RaidParameters[(int)getRaiderEra()];
        }
    }
}
