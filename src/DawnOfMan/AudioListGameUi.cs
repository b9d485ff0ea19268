/*
 * Holds the 2D interface sounds for placement, message kinds, alerts and miscellaneous UI events,
 * loaded through AudioList's lazy Instance.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    [System.Serializable]
    public class AudioListGameUi : AudioList<AudioListGameUi>
    {
        
        [Header("Placement")]
        public SfxDefinition2D StructurePlaced;
        public SfxDefinition2D StructurePlacedFail;
        public SfxDefinition2D StructureModify;
        public SfxDefinition2D FieldPlaced;

        [Header("Messages")]
        public SfxDefinition2D MessageNormal;
        public SfxDefinition2D MessageImportant;
        public SfxDefinition2D MessageNegative;
        public SfxDefinition2D MessageWarning;
        public SfxDefinition2D MessageHint;
        public SfxDefinition2D MessageKnowledge;
        public SfxDefinition2D MessageKnowledgeImportant;

        [Header("Alerts")]
        public SfxDefinition2D AlertStart;
        public SfxDefinition2D AlertRepeating;
        /// <summary>
        /// The slider limits AlertPeriod to between 1 and 30 in the inspector, with a default of
        /// 10; values set from code are not clamped.
        /// </summary>
        [Range(1.0f, 30.0f)]
        public float AlertPeriod = 10.0f;

        [Header("Misc")]
        public SfxDefinition2D SelectionClick;
        public SfxDefinition2D PrimalVisionEnable;
        public SfxDefinition2D PrimalVisionDisable;
        public SfxDefinition2D UnlockTech;
        public SfxDefinition2D MilestoneSound;
        public SfxDefinition2D MessageDialog;
    }
}
