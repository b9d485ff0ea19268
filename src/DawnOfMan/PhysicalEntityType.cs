/*
 * Loads and serves the per-type data of entities that exist physically in the world. A private
 * State object, filled by Deserializer.deserializePath, holds slots, storage restrictions, health,
 * durability, the upgrade target, attachment limit, knowledge and column counts. Animations and
 * models are resolved inside load. It runs the base loader and deserializes State. It then either
 * shares another type's animation array or searches this type's prefabs and Animations folder for
 * clips. When a model source type is named, it clones that type's models and retextures them.
 * getModel and the typed getAnimations overload read what load produced, so they are meaningful
 * only after load has run.
 */
namespace DawnOfMan
{
    using MeldeMex;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// The entity type refers to static data that is not instance specific.
    /// </summary>
    public abstract class PhysicalEntityType : EntityType
    {
        /// <summary>
        /// Indexed by (int)AnimationType. It can stay null: loadAnimations assigns it only when
        /// some type has a normal clip, and a reused source may itself hold null.
        /// </summary>
        protected AnimationVariants[] mAnimations;
        /// <summary>
        /// Prefix for clip names. It is this type's id, or the source type's id when animations are
        /// reused, so shared clips keep the source's naming.
        /// </summary>
        protected string mAnimationId;
        protected GameObject[] mModels;


        /// <summary>
        /// The initial values in State remain in force for any field that deserialization leaves
        /// untouched.
        /// </summary>
        private State mState = new State();


        private class State
        {
            public SlotDefinition[] Slots = null;
            public EntityTypeRef<EntityType>[] StorageRestrictions = null;
            public float DurabilityFactor = 1.0f;
            /// <summary>
            /// A reference whose Value resolves to null means no reuse; load checks Value rather
            /// than the reference itself.
            /// </summary>
            public EntityTypeRef<PhysicalEntityType> ReuseAnimations = new EntityTypeRef<PhysicalEntityType>();
            public EntityTypeRef<PhysicalEntityType> ReuseModels = new EntityTypeRef<PhysicalEntityType>();
            public float MaxHealth = 100;
            public EntityTypeRef<BuildableType> Upgrade = new EntityTypeRef<BuildableType>();
            /// <summary>
            /// Ignored by getMaxAttachments for types flagged Draught.
            /// </summary>
            public int MaxAttachments = 1;
            public int Knowledge = 1;
            public int SlotColumns = 0;
            public int RecipeColumns = 0;
        }

        public PhysicalEntityType()
        {
        }

        public override void load(string path)
        {
            base.load(path);
            // Must run before the reuse checks below, because ReuseAnimations and ReuseModels only
            // get their targets from the data.
            Deserializer.deserializePath(path, mState);
            // Try to reuse animations from other entity type.
            PhysicalEntityType reuseAnimationsEntityType = mState.ReuseAnimations.Value;
            if (reuseAnimationsEntityType != null)
            {
                mAnimationId = reuseAnimationsEntityType.getId();
                // The array reference is shared, not copied, so both types read the same
                // AnimationVariants objects.
                mAnimations = reuseAnimationsEntityType.mAnimations;
            }
            else
            {
                loadAnimations(path);
            }
            // Try to reuse models from other entity type.
            PhysicalEntityType reuseModelsEntityType = mState.ReuseModels.Value;
            if (reuseModelsEntityType != null)
            {
                // Builds one clone per source slot, keeping the source's indices. A null source
                // slot stays null here too.
                int modelCount = reuseModelsEntityType.mModels.Length;
                mModels = new GameObject[modelCount];
                for (int modelIndex = 0; modelIndex < modelCount; modelIndex++)
                {
                    GameObject model = null;
                    if (reuseModelsEntityType.mModels[modelIndex] != null)
                    {
                        // Create the model instance.
                        model = Object.Instantiate(reuseModelsEntityType.mModels[modelIndex]);
                        // Deactivated right after instantiation, so the clone is not active in the
                        // scene.
                        model.SetActive(false);
                        // Attach it to a parent so that it can be found.
                        model.transform.parent = EntityTypeManager.CurrentInstance.getModelParent().transform;
                        // Update model name.
                        model.name = model.name.Replace(reuseModelsEntityType.getName(), mName);
                        model.name = model.name.Replace("(Clone)", string.Empty);
                        // Find texture names, and change this if you have more than one texture!
                        Texture2D albedo = ResourceUtil.tryLoad<Texture2D>(path + "_albedo");
                        Texture2D normal = ResourceUtil.tryLoad<Texture2D>(path + "_normal");
                        if (albedo != null || normal != null)
                        {
                            // Only the first Renderer found under the clone receives the textures.
                            Renderer meshRenderer = model.GetComponentInChildren<Renderer>();
                            if (albedo != null)
                            {
                                meshRenderer.material.mainTexture = albedo;
                            }
                            if (normal != null)
                            {
                                meshRenderer.material.SetTexture("_BumpMap", normal);
                            }
                        }
                    }
                    mModels[modelIndex] = model;
                }
            }
        }


        private void loadAnimations(string path)
        {
            // Clip files are searched in an Animations folder beside the data file.
            string animationFolderPath = Util.getFolderPath(path) + "/Animations/";
            mAnimationId = mId;
            AnimationVariants[] animations = new AnimationVariants[(int)AnimationType.Count];
            bool animationFound = false;
            // Example: with an id converted by lowerCaseToCamelCase, the prefab
            // Prefab<ConvertedId> is looked up, and a second prefab with Diagonal appended is
            // looked up after it.
            string modelPath = Path.GetDirectoryName(path) + "/Prefab" + getId().lowerCaseToCamelCase();
            Animation modelAnimation = getPathAnimation(modelPath);
            Animation modelAnimationDiagonal = getPathAnimation(modelPath + "Diagonal");
            // Each AnimationType gets an AnimationVariants entry, even when all three of its lists
            // are empty.
            for (int animationTypeIntIndex = 0; animationTypeIntIndex < (int)AnimationType.Count; animationTypeIntIndex++)
            {
                AnimationType animationType = (AnimationType)animationTypeIntIndex;
                // The clip name prefix is the animation id, an underscore and the lower-cased type
                // name. Female and young variants append _female or _young to it.
                string animationPrefix = mAnimationId + '_' + animationType.ToString().camelCaseToLowerCase();
                List<AnimationClip> normalVariants = new List<AnimationClip>();
                List<AnimationClip> femaleVariants = new List<AnimationClip>();
                List<AnimationClip> youngVariants = new List<AnimationClip>();
                // Normal clips are gathered in a fixed order: the prefab clip, then the diagonal
                // prefab clip, then folder clips.
                if (modelAnimation != null)
                {
                    // Find the normal animation clip if possible.
                    AnimationState animationState = modelAnimation[animationPrefix];
                    if (animationState != null)
                    {
                        normalVariants.Add(animationState.clip);
                    }
                }
                if (modelAnimationDiagonal != null)
                {
                    // Find the diagonal normal animation clip if possible.
                    AnimationState animationState = modelAnimationDiagonal[animationPrefix];
                    if (animationState != null)
                    {
                        normalVariants.Add(animationState.clip);
                    }
                }
                // Load animation variants from folder.
                loadVariants(animationFolderPath, animationPrefix, normalVariants);
                loadVariants(animationFolderPath, animationPrefix + "_female", femaleVariants);
                loadVariants(animationFolderPath, animationPrefix + "_young", youngVariants);
                // Only normal clips count toward finding animations. A type with only female or
                // young clips does not cause mAnimations to be set.
                if (normalVariants.Count > 0)
                {
                    animationFound = true;
                }
                animations[animationTypeIntIndex] = new AnimationVariants(normalVariants.ToArray(), femaleVariants.ToArray(), youngVariants.ToArray());
            }
            // When no type has a normal clip, the array built above is discarded and mAnimations
            // keeps its previous value.
            if (animationFound)
            {
                mAnimations = animations;
            }
        }

        private void loadVariants(string folderPath, string prefix, List<AnimationClip> variants)
        {
            // The unnumbered clip is optional. The numbered search below runs whether or not it
            // was found.
            AnimationClip animationClip = loadAnimation(folderPath, prefix);
            if (animationClip != null)
            {
                variants.Add(animationClip);
            }
            // There is no upper bound. The loop ends at the first missing number, so with _01 and
            // _03 present, _03 is never reached.
            for (int variantIndex = 1; ;variantIndex++)
            {
                // D2 pads to two digits: 1 becomes _01 and 12 becomes _12.
                AnimationClip variantAnimationClip = loadAnimation(folderPath, prefix + '_' + variantIndex.ToString("D2"));
                if (variantAnimationClip != null)
                {
                    variants.Add(variantAnimationClip);
                }
                else
                {
                    break;
                }
            }
        }

        private Animation getPathAnimation(string path)
        {
            // When no prefab loads at the path, null is returned and the caller skips that prefab.
            GameObject gameObject = ResourceUtil.tryLoad<GameObject>(path);
            if (gameObject != null)
            {
                // Takes the first Animation component found on the prefab or its children.
                return gameObject.GetComponentInChildren<Animation>();
            }
            return null;
        }

        /// <summary>
        /// Gets the animation from a folder path.
        /// </summary>
        /// <param name="folderPath">Folder path.</param>
        /// <param name="filename">Filename.</param>
        private AnimationClip loadAnimation(string folderPath, string filename)
        {
            string animationPath = folderPath + filename;
            AnimationClip animation = ResourceUtil.tryLoad<AnimationClip>(animationPath);
            if (animation != null)
            {
                // Both warnings only report problems. The clip is still returned and used.
                if (animation.name != filename)
                {
                    ErrorManager.visualWarning("Entity animation " + animation.name + ", does not match the name of the file it is in: " + filename);
                }
                if (!animation.legacy)
                {
                    ErrorManager.visualWarning("Entity animation " + animation.name + ", is not tagged as legacy: " + filename);
                }
            }
            return animation;
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        public GameObject getModel(int index = 0)
        {
            // A type without a model array returns null instead of throwing. The index is checked
            // only when the array exists.
            if (mModels != null)
            {
                if (index < 0 || index >= mModels.Length)
                {
                    throw new GameException("Invalid model index " + index + " for entity: " + this);
                }
                return mModels[index];
            }
            return null;
        }

        /// <summary>
        /// Gets the animations.
        /// </summary>
        /// <returns>The animations.</returns>
        public AnimationVariants[] getAnimations()
        {
            return mAnimations;
        }

        /// <summary>
        /// Gets the animation clips.
        /// </summary>
        /// <returns>The animation clips.</returns>
        public AnimationClip[] getAnimations(AnimationType animationType, Age age = Age.Count, Gender gender = Gender.Count)
        {
            // Indexes mAnimations by type and hands age and gender, which default to Count, on to
            // that entry's getAnimations.
            return mAnimations[(int)animationType].getAnimations(age, gender);
        }

        /// <summary>
        /// Gets the slots.
        /// </summary>
        /// <value>The slots.</value>
        public virtual SlotDefinition[] getSlots()
        {
            return mState.Slots;
        }

        /// <summary>
        /// Gets the storage restrictions.
        /// </summary>
        public EntityTypeRef<EntityType>[] getStorageRestrictions()
        {
            return mState.StorageRestrictions;
        }

        /// <summary>
        /// Gets the max health.
        /// </summary>
        /// <value>The max health.</value>
        public float getMaxHealth()
        {
            return mState.MaxHealth;
        }

        /// <summary>
        /// Gets the environment type.
        /// </summary>
        /// <returns>The environment type.</returns>
        public virtual EnvironmentType getEnvironmentType()
        {
            return EnvironmentType.Land;
        }

        /// <summary>
        /// Gets the durability factor.
        /// </summary>
        public float getDurabilityFactor()
        {
            return mState.DurabilityFactor;
        }

        public string getAnimationId()
        {
            return mAnimationId;
        }

        protected bool reusesModels()
        {
            // True as soon as the source reference resolves, even if the source has no models.
            return mState.ReuseModels.Value != null;
        }

        /// <summary>
        /// Determines whether this entity type has slots of the specified type define.
        /// </summary>
        public bool hasSlots(SlotType slotType)
        {
            if (mState.Slots != null)
            {
                for (int i = 0, l = mState.Slots.Length; i < l; i++)
                {
                    // Stops at the first slot definition of the requested type.
                    if (mState.Slots[i].SlotType == slotType)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the capacity for the slot type.
        /// </summary>
        public int getCapacity(SlotType slotType)
        {
            int capacity = 0;
            if (mState.Slots != null)
            {
                for (int i = 0, l = mState.Slots.Length; i < l; i++)
                {
                    SlotDefinition slot = mState.Slots[i];
                    if (slot.SlotType == slotType)
                    {
                        // Each definition contributes Capacity times Count. Example: definitions
                        // of 4x2 and 3x1 for the same type give 11. No slots at all gives 0.
                        capacity += slot.Capacity * slot.Count;
                    }
                }
            }
            return capacity;
        }

        /// <summary>
        /// Gets the buildable type that this entity can be upgraded to.
        /// </summary>
        /// <returns>The upgrade.</returns>
        public BuildableType getUpgrade()
        {
            return mState.Upgrade.Value;
        }

        /// <summary>
        /// Gets the max attachments.
        /// </summary>
        /// <returns>The max attachments.</returns>
        public int getMaxAttachments()
        {
            // The Draught flag overrides the data and yields 2 attachments.
            if (hasAnyFlag(EntityFlags.Draught))
            {
                return 2;
            }
            return mState.MaxAttachments;
        }


        /// <summary>
        /// Gets the type of the selection.
        /// </summary>
        /// <returns>The selection type.</returns>
        public virtual SelectionMode getSelectionMode()
        {
            return SelectionMode.Circle;
        }

        /// <summary>
        /// Gets the knowledge.
        /// </summary>
        public int getKnowledge()
        {
            return mState.Knowledge;
        }

        /// <summary>
        /// Gets the impact particles.
        /// </summary>
        /// <returns>The impact particles.</returns>
        public virtual GameObject getImpactParticles()
        {
            return GlobalResources.getParticles(GlobalParticles.StructureImpact);
        }

        /// <summary>
        /// Gets the number of columns for slot elements.
        /// </summary>
        /// <returns>The clot columns.</returns>
        public int getClotColumns()
        {
            return mState.SlotColumns;
        }

        /// <summary>
        /// Gets the number of columns for recipes.
        /// </summary>
        /// <returns>The recipe columns.</returns>
        public int getRecipeColumns()
        {
            return mState.RecipeColumns;
        }
    }
}
