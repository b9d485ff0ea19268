/*
 * A scene component that exposes one TerrainParameters in the inspector; Unity's OnValidate
 * callback passes on to TerrainParameters.onValidate, so hidden names refresh as assets are
 * assigned.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class TerrainParametersEditor : MonoBehaviour
    {
        public TerrainParameters TerrainParameters = new TerrainParameters();

        public void setDefaults()
        {
            TerrainParameters.setDefaults();
        }

        public TerrainParameters getParameters()
        {
            return TerrainParameters;
        }

        /// <summary>
        /// Stores the given object itself rather than a copy, so later inspector edits change that
        /// same instance.
        /// </summary>
        public void setParameters( TerrainParameters terrainParameters )
        {
            TerrainParameters = terrainParameters;
        }

        public void OnValidate()
        {
            TerrainParameters.onValidate();
        }
    }
}
