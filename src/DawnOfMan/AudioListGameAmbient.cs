/*
 * Holds ambient loop definitions for primal vision, calm, wind and rain levels, river, lake and
 * blizzard, plus a positional thunder sound, loaded through AudioList's lazy Instance.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    [System.Serializable]
    public class AudioListGameAmbient : AudioList<AudioListGameAmbient>
    {
        public SfxDefinitionAmbient AmbientPrimalVision;
        public SfxDefinitionAmbient AmbientCalm;
        public SfxDefinitionAmbient AmbientWindy;
        public SfxDefinitionAmbient AmbientVeryWindy;
        public SfxDefinitionAmbient AmbientRainy;
        public SfxDefinitionAmbient AmbientRainyWindy;
        public SfxDefinitionAmbient AmbientRainyVeryWindy;
        public SfxDefinitionAmbient WaterRiver;
        public SfxDefinitionAmbient WaterLake;
        public SfxDefinitionAmbient Blizzard;
        public SfxDefinition3D Thunder;
    }
}
