/*
 * Holds per-entity-type sound tables for animal hits, deaths, idles, attacks and crafting. Each
 * public getter picks one array and delegates to a linear search. The search returns the first
 * entry whose EntityId equals the type's string id, or null. Idle entries have their own element
 * type, so they get a separately typed search, while validation shares one method.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    [System.Serializable]
    public class AudioListGameEntities : AudioList<AudioListGameEntities>
    {
        public SfxDefinitionEntity[] AnimalHit;
        public SfxDefinitionEntity[] AnimalDeath;
        public SfxDefinitionEntityIdle[] AnimalIdle;
        public SfxDefinitionEntity[] AnimalAttack;
        public SfxDefinitionEntity[] Crafting;

        /// <summary>
        /// The first matching id wins, so later duplicates are never returned, and an empty array
        /// yields null.
        /// </summary>
        private SfxDefinitionEntity getEntitySound(SfxDefinitionEntity[] entitySoundArray, EntityType entityType)
        {
            int count = entitySoundArray.Length;
            string entityId = entityType.getId();

            for (int i = 0; i < count; i++)
            {
                if (entitySoundArray[i].EntityId == entityId)
                {
                    return entitySoundArray[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as getEntitySound, kept separate so the result is typed as
        /// SfxDefinitionEntityIdle without a cast.
        /// </summary>
        private SfxDefinitionEntityIdle getEntitySoundIdle(SfxDefinitionEntityIdle[] entitySoundArray, EntityType entityType)
        {
            int count = entitySoundArray.Length;
            string entityId = entityType.getId();

            for (int i = 0; i < count; i++)
            {
                if (entitySoundArray[i].EntityId == entityId)
                {
                    return entitySoundArray[i];
                }
            }

            return null;
        }

        public SfxDefinitionEntity getDeathSound(EntityType entityType)
        {
            return getEntitySound(AnimalDeath, entityType);
        }

        public SfxDefinitionEntity getHitSound(EntityType entityType)
        {
            return getEntitySound(AnimalHit, entityType);
        }

        public SfxDefinitionEntityIdle getIdleSound(EntityType entityType)
        {
            return getEntitySoundIdle(AnimalIdle, entityType);
        }

        public SfxDefinitionEntity getAttackSound(EntityType entityType)
        {
            return getEntitySound(AnimalAttack, entityType);
        }

        public SfxDefinitionEntity getCraftingSound(EntityType entityType)
        {
            return getEntitySound(Crafting, entityType);
        }

        public void OnValidate()
        {
            validateArray(AnimalHit);
            validateArray(AnimalDeath);
            // This compiles through array covariance, since SfxDefinitionEntityIdle converts to
            // SfxDefinitionEntity.
            validateArray(AnimalIdle);
            validateArray(AnimalAttack);
            validateArray(Crafting);
        }

        void validateArray(SfxDefinitionEntity[] entitySoundArray)
        {
            // A null array is skipped, but each element of a non-null array must be set.
            if (entitySoundArray != null)
            {
                foreach (SfxDefinitionEntity sound in entitySoundArray)
                {
                    sound.onValidate();
                }
            }
        }
    }
}
