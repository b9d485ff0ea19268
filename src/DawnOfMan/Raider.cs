/*
 * A hostile human driven by three raid AI rules, tracking health and stamina. Each attacked wall
 * or gate adds 25 to its own penalty, and tick drains both penalties by the time step down to
 * zero. The penalties are kept in a derived save state attached to the human save state. On death
 * it removes its clothing, notifies the knowledge manager, raises nearby resident morale, and
 * marks residents victorious once no hostile human remains alive.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class Raider : Human
    {
        private const float PenaltyPerWall = 25.0f;
        private const float PenaltyPerGate = 25.0f;

        public class RaiderSaveState
        {
            public float WallDistancePenalty;
            public float GateDistancePenalty;
        }

        RaiderSaveState mRaiderSaveState = new RaiderSaveState();

        public Raider()
        {
            // Attaching the derived state here makes the human save state carry both penalties.
            mHumanSaveState.DerivedState = mRaiderSaveState;
            mSaveState.Team = Team.Hostile;
        }

        public override void tick(float timeStep)
        {
            base.tick(timeStep);

            // Example: a penalty of 25 ticked with steps of 0.5 reaches zero after 50 ticks, then
            // stays clamped at zero.
            mRaiderSaveState.WallDistancePenalty =
                Mathf.Max(0.0f, mRaiderSaveState.WallDistancePenalty - timeStep); 
            mRaiderSaveState.GateDistancePenalty =
                Mathf.Max(0.0f, mRaiderSaveState.GateDistancePenalty - timeStep); 
        }

        public override OutfitColors getOutfitColors()
        {
            return getOutfitColorSet().Raider;
        }

        public override string getAiRuleId()
        {
            return "Raiders";
        }

        public override void createAiRules(AiRuleList ruleList)
        {
            ruleList.add(new AiRuleRaiderCombat());
            ruleList.add(new AiRuleRaiderApproachSettlement());
            ruleList.add(new AiRuleRaiderAttackSettlement());
        }

        public override bool hasStat(StatType statType)
        {
            return statType == StatType.Health || statType == StatType.Stamina;
        }

        public override void onDeath(DeathType deathType, Being attacker)
        {
            PhysicalEntity clothing = findItem(EntityFlags.Clothing);
            if (clothing != null)
            {
                TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(clothing);
            }

            base.onDeath(deathType, attacker);

            TransientSingleton<KnowledgeManager>.CurrentInstance.onRaiderKilled(this);

            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;

            // This count is taken after base.onDeath has run for this raider.
            if (entityManager.getAliveHumanCount(Team.Hostile) == 0)
            {
                entityManager.setResidentVictorious(getPosition(), 30.0f);
            }

            // The morale change applies on every raider death, not only the last one. Resident
            // deaths call the same method with a negative amount.
            entityManager.offsetResidentMorale(getPosition(), 30.0f, 0.25f);
        }

        public float getWallDistancePenalty()
        {
            return mRaiderSaveState.WallDistancePenalty;
        }

        public float getGateDistancePenalty()
        {
            return mRaiderSaveState.GateDistancePenalty;
        }

        public void onWallAttacked()
        {
            mRaiderSaveState.WallDistancePenalty += PenaltyPerWall;
        }

        public void onGateAttacked()
        {
            mRaiderSaveState.GateDistancePenalty += PenaltyPerGate;
        }
    }
}
