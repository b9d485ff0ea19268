/*
 * Holds the inspector-set sound definitions used during play, grouped by header. The groups cover
 * world events, human work, task-done, idle, victory and death voices split by sex and age, combat
 * voices, attacks, and hits on beings and structures. Positional sounds use SfxDefinition3D, while
 * action sounds use SfxDefinitionDelayed. The shared instance comes from the inherited Instance,
 * which loads "Audio/PrefabAudioListGame".
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    [System.Serializable]
    public class AudioListGame : AudioList<AudioListGame>
    {
        [Header("General")]
        public SfxDefinition3D TreeFalling;
        public SfxDefinition3D HearthFire;
        public SfxDefinition3D GateOpen;
        public SfxDefinition3D GateClose;
        public SfxDefinition3D StructureDestroyed;

        [Header("Human Actions")]
        public SfxDefinitionDelayed CuttingDown;
        /// <summary>
        /// HumanIdleChance defaults to 0.1 but, unlike BattlecryChance, has no inspector range
        /// attached.
        /// </summary>
        public float HumanIdleChance = 0.1f;
        public SfxDefinitionDelayed FishingHarpoon;
        public SfxDefinitionDelayed Mining;
        public SfxDefinitionDelayed Building;

        [Header("Human Task Done")]
        public SfxDefinition3D DoneMale;
        public SfxDefinition3D DoneFemale;

        [Header("Human Idles")]
        public SfxDefinition3D IdleMale;
        public SfxDefinition3D IdleFemale;
        public SfxDefinition3D IdleChild;

        [Header("Human Victory")]
        public SfxDefinition3D VictoryMale;
        public SfxDefinition3D VictoryFemale;

        [Header("Human Death")]
        public SfxDefinition3D DeathMale;
        public SfxDefinition3D DeathFemale;
        public SfxDefinition3D DeathChild;

        [Header("Human Combat Voices")]
        public SfxDefinition3D AttackVoiceMale;
        public SfxDefinition3D AttackVoiceFemale;
        /// <summary>
        /// The Range attribute only limits the inspector slider to 0 to 1; values set from code are
        /// not clamped.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float BattlecryChance = 0.5f;
        public SfxDefinition3D HitVoiceMale;
        public SfxDefinition3D HitVoiceFemale;
        public SfxDefinition3D BattlecryMale;
        public SfxDefinition3D BattlecryFemale;

        [Header("Human Attack")]
        public SfxDefinitionDelayed AttackMelee;
        public SfxDefinitionDelayed AttackRanged;

        [Header("Human Hit")]
        public SfxDefinition3D MissilePiercingHitBeing;
        public SfxDefinition3D MissileBluntHitBeing;
        public SfxDefinition3D MeleeWeaponHitBeing;
        public SfxDefinition3D MissilePiercingHitStructure;
        public SfxDefinition3D MissileBluntHitStructure;
        public SfxDefinition3D MeleeWeaponHitStructure;

        [Header("Animal Hit")]
        public SfxDefinition3D BeingHitBeing;
    }
}
