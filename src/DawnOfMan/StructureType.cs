/*
 * Defines a buildable structure type loaded from a data file into a private State of crafting,
 * repair, morale, storage and footprint settings. load validates the cell size and resolves fire
 * particles, either borrowed from another structure type or loaded from the data file's folder. It
 * also picks a transition shader from the first model's material. getCategory derives the
 * build-menu and help category from flags, capacities, recipes, morale and tech requirements,
 * using a fixed priority order. The type also assembles bridge models from tiles and computes
 * placement offsets for even-sized footprints.
 */
using MeldeMex;
using System;
using UnityEngine;
using System.IO;

namespace DawnOfMan
{
    public class StructureType : BuildableType
    {
        /// <summary>
        /// Length of one bridge tile along the forward axis, used to split a bridge span into
        /// tiles.
        /// </summary>
        public const float BridgeTileSize = 3f;

        private class State
        {
            public EntityAmounts RepairCosts = null;
            public EntityTypeRef<Recipe>[] Recipes = null;
            public EntityTypeRef<TransportType>[] ProducedTransports = null;
            public EntityAmount ProducedResource = null;
            public string CookingParticles = null;
            /// <summary>
            /// Defaults to unlimited crafters unless the data file sets a limit.
            /// </summary>
            public int MaxCrafters = int.MaxValue;
            public EntityTypeRef<StructureType> ReuseCookingParticles = new EntityTypeRef<StructureType>();
            public float MoraleRestore = 0f;
            public TimeValue MoraleRestoreCooldown = new TimeValue(1200f, TimeUnit.Seconds);
            public Vector3 BoundingVolumeScale = Constants.Vector3One;
            public Vector2i CellSize = new Vector2i(0, 0);
            public AnimationType CraftingAnimation = AnimationType.Crafting;
            public GlobalParticles CraftingParticles = GlobalParticles.Count;
            public EntityTypeRef<ResourceType> CraftingProp = new EntityTypeRef<ResourceType>();
            public float StorageRadius = 1f;
            public int Prestige = 0;
            public GlobalParticles DestructionParticles = GlobalParticles.Count;
            public float ConditionRepairThreshold = 0.5f;
        }

        private State mState = new State();
        /// <summary>
        /// Not deserialized; chosen in load from the first model's material.
        /// </summary>
        private Shader mShader = null;
        private GameObject mFireParticles = null;

        public override void load(string path)
        {
            // Runs first; the shader check below reads mModels[0], which this method doesn't
            // assign.
            base.load(path);
            var directory = Path.GetDirectoryName(path);
            Deserializer.deserializePath(path, mState);
            // Both footprint dimensions must be positive, or loading throws.
            if (mState.CellSize.x <= 0 || mState.CellSize.y <= 0)
            {
                throw new Exception("Structure: " + this + ", has no cell size");
            }

            var reuseParticles = mState.ReuseCookingParticles.Value;
            if (reuseParticles != null)
            {
                // Borrows the other type's particles, so that type must already be loaded with
                // fire particles, or a GameException is thrown.
                mFireParticles = reuseParticles.mFireParticles;
                if (mFireParticles == null)
                {
                    throw new GameException("Structure type " + getName() + ", is reusing fire particles from " + reuseParticles.getName() + ", but there arent any");
                }
            }
            else
            {
                mFireParticles = ResourceUtil.tryLoad<GameObject>(directory + "/Particles/PrefabParticlesFire" + Util.lowerCaseToCamelCase(getId()));
            }
            // Specular or metallic transition shader, chosen by whether the first child renderer's
            // shared material of model 0 has the Specular property.
            if (mModels[0].GetComponentInChildren<Renderer>().sharedMaterial.HasProperty(ShaderId.Specular))
            {
                mShader = Shader.Find("DawnOfMan/SimpleSpecularTransition");
            }
            else
            {
                mShader = Shader.Find("DawnOfMan/SimpleMetallicTransition");
            }
        }

        public override int getLayer()
        {
            return GameConstants.StructuresLayerIndex;
        }

        public EntityAmounts getRepairCosts()
        {
            return mState.RepairCosts;
        }

        public EntityTypeRef<Recipe>[] getRecipes()
        {
            return mState.Recipes;
        }

        public EntityTypeRef<TransportType>[] getProducedTransports()
        {
            return mState.ProducedTransports;
        }

        public GameObject getFireParticles()
        {
            return mFireParticles;
        }

        public GameObject getCraftingParticles()
        {
            if (mState.CraftingParticles != GlobalParticles.Count)
            {
                return GlobalResources.getParticles(mState.CraftingParticles);
            }
            return null;
        }

        public EntityAmount getProducedResource()
        {
            return mState.ProducedResource;
        }

        public int getVariantCount()
        {
            return mModels.Length;
        }

        public int getMaxCrafters()
        {
            return mState.MaxCrafters;
        }

        /// <summary>
        /// First matching rule wins, so order matters. For example, a wall with human capacity is
        /// Defensive, and a mine with slots and no recipes skips Residence and Storage and falls
        /// through to the later checks.
        /// </summary>
        public override BuildableCategory getCategory()
        {
            if (hasAnyFlag(EntityFlags.Wall | EntityFlags.Gate | EntityFlags.Watchtower))
            {
                return BuildableCategory.Defensive;
            }

            if (hasAnyFlag(EntityFlags.Bridge))
            {
                return BuildableCategory.Transport;
            }

            if (!hasAnyFlag(EntityFlags.Mine) && (getCapacity(SlotType.Human) > 0 || getCapacity(SlotType.Animal) > 0))
            {
                return BuildableCategory.Residence;
            }

            // Has slots but no recipes and isn't a mine means the building only stores goods.
            if (getSlots() != null && getRecipes() == null && !hasAnyFlag(EntityFlags.Mine))
            {
                return BuildableCategory.Storage;
            }

            if (mState.MoraleRestore > 0)
            {
                return BuildableCategory.Spiritual;
            }

            // The workshop id is classed as Production before the smelting check could class it as
            // Metallurgy.
            if (getId() == "workshop")
            {
                return BuildableCategory.Production;
            }

            if (hasRequirement("copper_smelting") || hasRequirement("bronze_smelting") || hasRequirement("iron_smelting"))
            {
                return BuildableCategory.Metallurgy;
            }
           
            return BuildableCategory.Production;
        }

        public override int getHelpGroupOrder()
        {
            // Help ordering follows the BuildableCategory enum values.
            return (int)getCategory();
        }

        public override string getHelpGroup()
        {
            return "buildable_category_" + Util.camelCaseToLowerCase(getCategory().ToString());
        }

        public override Texture2D getHelpGroupIcon()
        {
            return GlobalResources.getBuildableCategoryIcon(getCategory());
        }

        private bool hasRequirement(string requirement)
        {
            // Resolves the tech by id and defers to the base overload that takes a tech type.
            return hasRequirement(EntityTypeManager.CurrentInstance.findById<TechType>(requirement));
        }

        public bool isInterior()
        {
            // A structure counts as interior when it has human slots.
            return hasSlots(SlotType.Human);
        }

        public float getMoraleRestoreCooldown()
        {
            return mState.MoraleRestoreCooldown.Value;
        }

        public float getMoraleRestore()
        {
            return mState.MoraleRestore;
        }

        public int getPrestige()
        {
            return mState.Prestige;
        }

        public Shader getTransitionShader()
        {
            return mShader;
        }

        public Vector3 getBoundingVolumeScale()
        {
            return mState.BoundingVolumeScale;
        }

        public override SelectionMode getSelectionMode()
        {
            // Gates get simple selection; every other structure gets a separate outline.
            return hasAnyFlag(EntityFlags.Gate) ? SelectionMode.Simple : SelectionMode.SeparateOutline;
        }

        public Vector2i getCellSize()
        {
            return mState.CellSize;
        }

        public GameObject createBridgeModel(float constructionProgress, float length, Material material = null)
        {
            GameObject bridge = new GameObject();
            bridge.name = "Bridge";
            // Example: length 10 gives round(3.33) + 1 = 4 tiles; start = -(3 * 3 - 10) * 0.5 =
            // 0.5, placing tiles at 0.5, 3.5, 6.5 and 9.5 along forward, centred on the span.
            int partCount = Mathf.RoundToInt(length / BridgeTileSize) + 1;
            float start = -(BridgeTileSize * (partCount - 1) - length) * 0.5f;

            // Seeded by the rounded length, so bridges of the same length always get the same tile
            // variants.
            RandomGenerator random = new RandomGenerator(Mathf.RoundToInt(length));
            for (int i = 0; i < partCount; ++i)
            {
                // End tiles use the last model variant; inner tiles draw from the others, which
                // leaves the last one for the ends.
                int variation = (getVariantCount() - 1);
                if (i > 0 && i < partCount - 1)
                {
                    variation = random.range(0, getVariantCount() - 1);
                }
                GameObject model = GameObject.Instantiate(getConstructionModel(constructionProgress, variation, WallModel.Count));
                model.transform.parent = bridge.transform;
                model.name = "BridgeChunk " + i;
                model.transform.position = (start + BridgeTileSize * i) * Constants.Vector3Forward;
                if (i == 0)
                {
                    // The first end tile is turned around so both end pieces face outward.
                    model.transform.rotation = Quaternion.Euler(0, 180, 0);
                }
                if (material != null)
                {
                    model.GetComponentInChildren<Renderer>().sharedMaterial = material;
                }
            }
            return bridge;
        }

        public Vector3 getPlacementOffset()
        {
            Vector2i cellSize = mState.CellSize;
            // 1 on each axis whose cell count is even, 0 on odd ones; for example a 2x3 footprint
            // gives (1, 0, 0).
            var result = new Vector3(cellSize.x % 2 == 0 ? 1f : 0f, 0, cellSize.y % 2 == 0 ? 1f : 0f);
            return result;
        }

        public Vector3 getOrientedPlacementOffset(Quaternion rotation)
        {
            Vector3 placementOffset = getPlacementOffset();
            // Rotates the offset so x follows the rotated right axis and z the rotated forward
            // axis.
            return rotation * Constants.Vector3Forward * placementOffset.z + 
                rotation * Constants.Vector3Right * placementOffset.x;
        }

        public Vector3 getChildOffset()
        {
            if (hasAnyFlag(EntityFlags.Bridge))
            {
                return Constants.Vector3Zero;
            }
            // Negated cell size, for example (-2, 0, -3) for a 2x3 footprint; bridges use zero
            // instead.
            return -new Vector3(mState.CellSize.x, 0, mState.CellSize.y);
        }

        public AnimationType getCraftingAnimation()
        {
            return mState.CraftingAnimation;
        }

        public ResourceType getCraftingProp()
        {
            return mState.CraftingProp.Value;
        }

        public float getStorageRadius()
        {
            return mState.StorageRadius;
        }

        public GlobalParticles getDestructionParticles()
        {
            return mState.DestructionParticles;
        }

        public float getConditionRepairThreshold()
        {
            return mState.ConditionRepairThreshold;
        }
    }
}
