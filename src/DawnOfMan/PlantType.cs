/*
 * Describes a plant entity type built from a terrain tree prototype instead of a data file. The
 * constructor takes an id and a prototype index, fetches that prototype's parameters from the
 * current TerrainManager, and copies its localized name and icon into the base fields. The
 * prototype's Name also derives both the entity type name and the help topic id.
 */
namespace DawnOfMan
{
    using MeldeMex;
    using UnityEngine;

    /// <summary>
    /// The entity type refers to static data that is not instance specific.
    /// </summary>
    public class PlantType : PhysicalEntityType
    {
        private int mTreePrototypeIndex;
        private TreePrototypeParameters mTreePrototypeParameters;

        public PlantType(string id, int treePrototypeIndex)
        {
            mId = id;
            mTreePrototypeIndex = treePrototypeIndex;
            TreePrototypeParameters treePrototypeParameters = TerrainManager.CurrentInstance.getTreePrototype(treePrototypeIndex);
            mName = treePrototypeParameters.getLocalizedName();
            mTreePrototypeParameters = treePrototypeParameters;
            mIcon = treePrototypeParameters.getIcon();
        }

        public static string getPlantEntityTypeName(TreePrototypeParameters treePrototypeParameters)
        {
            // The help topic id uses the same converted Name without the plant_ prefix.
            return "plant_" + treePrototypeParameters.Name.camelCaseToLowerCase();
        }
        
        public TreePrototypeParameters getTreePrototypeParameters()
        {
            return mTreePrototypeParameters;
        }

        public override string getHelpTopicId()
        {
            return mTreePrototypeParameters.Name.camelCaseToLowerCase();
        }

        public int getTreePrototypeIndex()
        {
            return mTreePrototypeIndex;
        }
    }
}
