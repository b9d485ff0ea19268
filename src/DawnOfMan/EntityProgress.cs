/*
 * Reports how far the player's known count of one entity type has got toward the next count that
 * KnowledgeManager gives for it, both as a 0..1 fraction and as display text. Each instance method
 * reads both counts afresh on every call, and int.MaxValue as the next count means there is no
 * further step.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class EntityProgress
    {
        private PhysicalEntityType mEntityType;

        public EntityProgress(PhysicalEntityType entityType)
        {
            mEntityType = entityType;
        }

        public float getProgress()
        {
            EntityAmounts knowable = KnowledgeManager.CurrentInstance.getKnownEntities();
            int count = knowable.getAmount(mEntityType);
            int nextCount = KnowledgeManager.CurrentInstance.getNextCount(mEntityType, count);
            // With no further step the progress counts as complete; otherwise, for example, a
            // count of 3 toward 5 gives 0.6, and Clamp01 caps a count past its step at 1.
            if (nextCount == int.MaxValue)
            {
                return 1;
            }
            return Mathf.Clamp01((float)count / nextCount);
        }

        public String getText()
        {
            EntityAmounts knowable = KnowledgeManager.CurrentInstance.getKnownEntities();
            int count = knowable.getAmount(mEntityType);
            int nextCount = KnowledgeManager.CurrentInstance.getNextCount(mEntityType, count);
            return getText(mEntityType.getName(), count, nextCount, mEntityType.getKnowledge());
        }

        public static string getText(string name, int count, int nextCount, int knowledge)
        {
            string text = name + StringList.get("colon") + count;
            if (nextCount != int.MaxValue)
            {
                text = text + "/" + nextCount;
            }
            if (knowledge > 1)
            {
                text += "\n" + StringList.get("knowledge") + " x" + knowledge;
            }
            return text;
        }
    }
}
