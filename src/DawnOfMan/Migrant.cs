/*
 * A neutral human whose only AI rule walks it to the settlement. On arrival it is replaced by a
 * Resident, which is spawned, reported to the knowledge manager and announced in the message log.
 * It has no item slots and tracks only health.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class Migrant : Human
    {
        public Migrant()
        {
            mSaveState.Team = Team.Neutral;
        }

        public override void createAiRules(AiRuleList ruleList)
        {
            ruleList.add(new AiRuleGoSettlement());
        }

        public override String getAiRuleId()
        {
            return "Migrants";
        }

        public override OutfitColors getOutfitColors()
        {
            return getOutfitColorSet().Migrant;
        }

        public override void onArrivedSettlement()
        {
            // All later calls use the returned Resident, not this Migrant.
            Resident resident = TransientSingleton<EntityManager>.CurrentInstance.morphBeing<Resident>(this);
            resident.onSpawn();

            TransientSingleton<KnowledgeManager>.CurrentInstance.onNewResident(resident);
            TransientSingleton<MessageLog>.CurrentInstance.add(StringList.get("message_new_migrant"), getIcon(), resident.getPosition(),
                MessageFlags.Condensable);
        }

        public override bool canHaveSlots()
        {
            return false;
        }

        public override bool hasStat(StatType statType)
        {
            return statType == StatType.Health;
        }
    }
}
