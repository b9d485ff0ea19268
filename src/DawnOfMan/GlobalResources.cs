/*
 * Loads the game's shared textures, prefabs and materials into fixed arrays indexed by enum value
 * and hands them out by that value. init walks each enum range, builds a resource path from the
 * value's name and stores the loaded object in the matching slot. GUI textures are kept in
 * original/resized array pairs, and their getters go through getResizedTexture, which builds and
 * caches a copy at the size GuiConstants.getAdjustedSize gives and rebuilds it when that size
 * changes. Warning signs, images, models, particles and materials are returned as loaded. init
 * must run before any getter, or they return null.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public static class GlobalResources
    {
        private const int IconSize = 48;

        /// <summary>
        /// Each original array pairs with a resized array of the same length, both indexed by the
        /// integer value of one enum. The lengths match the loop bounds in init, so a new enum
        /// value needs both the array size and the loop bound raised, or it is never loaded and its
        /// getter can throw IndexOutOfRangeException.
        /// </summary>
        private static Texture2D[] mOriginalIcons = new Texture2D[102];
        private static Texture2D[] mResizedIcons = new Texture2D[102];

        /// <summary>
        /// Task markers and task icons share one index space, the TaskMarker value, because
        /// loadTaskMarkerIcon fills both from one path.
        /// </summary>
        private static Texture2D[] mOriginalTaskMarkers = new Texture2D[22];
        private static Texture2D[] mResizedTaskMarkers = new Texture2D[22];

        private static Texture2D[] mOriginalTaskIcons = new Texture2D[22];
        private static Texture2D[] mResizedTaskIcons = new Texture2D[22];

        private static Texture2D[] mOriginalContextIcons = new Texture2D[34];
        private static Texture2D[] mResizedContextIcons = new Texture2D[34];

        private static Texture2D[] mOriginalSubCategoryIcons = new Texture2D[16];
        private static Texture2D[] mResizedSubCategoryIcons = new Texture2D[16];

        private static Texture2D[] mOriginalUiImages = new Texture2D[20];
        private static Texture2D[] mResizedUiImages = new Texture2D[20];

        private static Texture2D[] mOriginalBuildableCategoryIcons = new Texture2D[7];
        private static Texture2D[] mResizedBuildableCategoryIcons = new Texture2D[7];

        /// <summary>
        /// These arrays have no resized counterpart, and their getters return the loaded object
        /// directly.
        /// </summary>
        private static GameObject[] mParticles = new GameObject[20];
        private static GameObject[] mModels = new GameObject[10];
        private static Texture2D[] mWarningSigns = new Texture2D[11];
        private static Material[] mMaterials = new Material[20];
        private static Texture2D[] mImages = new Texture2D[6];

        /// <summary>
        /// Casts each index 0..N-1 to its enum and loads from a path built from that value's name,
        /// so enum values must run contiguously from zero to line up with the slots. Texture paths
        /// pass the name through Util.camelCaseToLowerCase, while particle, model and material
        /// paths use ToString as is.
        /// </summary>
        public static void init()
        {
            for (int i = 0; i < 102; ++i)
            {
                var icon = (Icon)i;
                loadIcon(icon, "Main/Icons/icon_" + Util.camelCaseToLowerCase(icon.ToString()));
            }
            for (int i = 0; i < 22; ++i)
            {
                var marker = (TaskMarker)i;
                loadTaskMarkerIcon(marker, "Main/TaskMarkers/marker_" + Util.camelCaseToLowerCase(marker.ToString()));
            }
            for (int i = 0; i < 16; ++i)
            {
                var category = (SubCategory)i;
                loadSubCategoryIcon(category, "Main/Icons/icon_sub_category_" + Util.camelCaseToLowerCase(category.ToString()));
            }
            for (int i = 0; i < 34; ++i)
            {
                var action = (ContextActionType)i;
                loadContextIcon(action, "Main/Icons/icon_context_action_" + Util.camelCaseToLowerCase(action.ToString()));
            }
            for(int i = 0; i < 20; ++i)
            {
                var image = (UiImage)i;
                loadUiImage(image, "Gui/Textures/" + Util.camelCaseToLowerCase(image.ToString()));
            }
            for (int i = 0; i < 11; ++i)
            {
                var sign = (WarningSign)i;
                addWarningSign(sign, "Main/WarningSigns/warning_" + Util.camelCaseToLowerCase(sign.ToString()));
            }
            for (int i = 0; i < 7; ++i)
            {
                var category = (BuildableCategory)i;
                addBuildableCategoryIcon(category, "Main/Icons/icon_buildable_category_" + Util.camelCaseToLowerCase(category.ToString()));
            }
            for (int i = 0; i < 20; ++i)
            {
                var particle = (GlobalParticles)i;
                // For a value named X this loads Main/Particles/X/PrefabParticlesX, using the name
                // once as the folder and once in the prefab name.
                addParticle(particle, "Main/Particles/" + particle.ToString() + "/PrefabParticles" + particle.ToString());
            }
            for (int i = 0; i < 10; ++i)
            {
                var model = (GlobalModel)i;
                // Same scheme for models: Main/Models/X/PrefabX.
                addModel(model, "Main/Models/" + model.ToString() + "/Prefab" + model.ToString());
            }
            for (int i = 0; i < 6; ++i)
            {
                var image = (GlobalImage)i;
                addImage(image, "Main/Images/" + Util.camelCaseToLowerCase(image.ToString()));
            }
            for (int i = 0; i < 20; ++i)
            {
                var material = (GlobalMaterial)i;
                addMaterial(material, "Main/Materials/Material" + material.ToString());
            }
            
        }

        private static void loadIcon(Icon icon, string file)
        {
            int iconIndex = (int)icon;
            mOriginalIcons[iconIndex] = ResourceUtil.load<Texture2D>(file);
        }

        private static void loadTaskMarkerIcon(TaskMarker marker, string file)
        {
            int markerIndex = (int)marker;
            mOriginalTaskMarkers[markerIndex] = ResourceUtil.load<Texture2D>(file);
            // string.Replace is ordinal and case-sensitive, so Main/TaskMarkers/marker_x becomes
            // Main/TaskMarkers/icon_x: the capitalised folder name is left alone while the marker_
            // prefix becomes icon_.
            mOriginalTaskIcons[markerIndex] = ResourceUtil.load<Texture2D>(file.Replace("marker", "icon"));
        }

        private static void loadSubCategoryIcon(SubCategory subCategory, string file)
        {
            int subCategoryIndex = (int)subCategory;
            // Sub-category, context and buildable-category slots are filled through tryLoad rather
            // than load, and getResizedTexture returns null for any slot left null, so their
            // getters can return null.
            mOriginalSubCategoryIcons[subCategoryIndex] = ResourceUtil.tryLoad<Texture2D>(file);
        }

        private static void loadContextIcon(ContextActionType action, string file)
        {
            int actionIndex = (int)action;
            mOriginalContextIcons[actionIndex] = ResourceUtil.tryLoad<Texture2D>(file);
        }

        private static void loadUiImage(UiImage image, string file)
        {
            int imageIndex = (int)image;
            mOriginalUiImages[imageIndex] = ResourceUtil.load<Texture2D>(file);
        }

        private static void addBuildableCategoryIcon(BuildableCategory structureCategory, string file)
        {
            int categoryIndex = (int)structureCategory;
            mOriginalBuildableCategoryIcons[categoryIndex] = ResourceUtil.tryLoad<Texture2D>(file);
        }

        private static void addWarningSign(WarningSign warningSign, string file)
        {
            mWarningSigns[(int)warningSign] = ResourceUtil.load<Texture2D>(file);
        }

        private static void addParticle(GlobalParticles particle, string file)
        {
            mParticles[(int)particle] = ResourceUtil.load<GameObject>(file);
        }

        private static void addModel(GlobalModel model, string file)
        {
            mModels[(int)model] = ResourceUtil.load<GameObject>(file);
        }

        private static void addImage(GlobalImage image, string file)
        {
            mImages[(int)image] = ResourceUtil.load<Texture2D>(file);
        }

        private static void addMaterial(GlobalMaterial material, string file)
        {
            mMaterials[(int)material] = ResourceUtil.load<Material>(file);
        }

        public static Texture2D getIcon(Icon icon)
        {
            return getResizedTexture(mOriginalIcons, mResizedIcons, (int)icon);
        }

        public static Texture2D getTaskMarker(TaskMarker marker)
        {
            return getResizedTexture(mOriginalTaskMarkers, mResizedTaskMarkers, (int)marker);
        }

        public static Texture2D getTaskIcon(TaskMarker marker)
        {
            return getResizedTexture(mOriginalTaskIcons, mResizedTaskIcons, (int)marker);
        }

        public static Texture2D getContextIcon(ContextActionType action)
        {
            return getResizedTexture(mOriginalContextIcons, mResizedContextIcons, (int)action);
        }

        public static Texture2D getCategoryIcon(SubCategory category)
        {
            return getResizedTexture(mOriginalSubCategoryIcons, mResizedSubCategoryIcons, (int)category);
        }

        public static Texture2D getUiImage(UiImage image)
        {
            return getResizedTexture(mOriginalUiImages, mResizedUiImages, (int)image);
        }

        public static Texture2D getBuildableCategoryIcon(BuildableCategory category)
        {
            return getResizedTexture(mOriginalBuildableCategoryIcons, mResizedBuildableCategoryIcons, (int)category);
        }

        /// <summary>
        /// Returns the texture at index scaled to GuiConstants.getAdjustedSize of the original's
        /// width and height, caching it in resizedTextures. The slot is rebuilt only when its size
        /// no longer matches. Example: a 48x48 original whose adjusted size is 72 gets a new 72x72
        /// copy; if the adjusted size later returns to 48, the copy is destroyed and the slot
        /// points at the original itself.
        /// </summary>
        private static Texture2D getResizedTexture(Texture2D[] originalTextures, Texture2D[] resizedTextures, int index)
        {
            Texture2D originalTexture = originalTextures[index];
            if(originalTexture != null)
            {
                Texture2D resizedTexture = resizedTextures[index];
                Vector2i newSize = new Vector2i(Mathf.RoundToInt(GuiConstants.getAdjustedSize(originalTexture.width)), Mathf.RoundToInt(GuiConstants.getAdjustedSize(originalTexture.height)));
                if(resizedTexture == null || newSize.x != resizedTexture.width || newSize.y != resizedTexture.height)
                {
                    // The slot may alias the original when no scaling was needed, and destroying
                    // it then would destroy the texture in the originals array too, so only a
                    // separately created copy is freed.
                    if(resizedTexture != null && resizedTexture != originalTexture)
                    {
                        GameObject.Destroy(resizedTexture);
                    }
                    // When the adjusted size equals the original size no copy is made and the
                    // original is shared, which is why the destroy above checks for aliasing.
                    if(newSize.x == originalTexture.width && newSize.y == originalTexture.height)
                    {
                        resizedTextures[index] = originalTexture;
                    } else
                    {
                        resizedTextures[index] = Util.createResizedTexture(originalTexture, newSize.x, newSize.y);
                    }
                }
                return resizedTextures[index];
            } else
            {
                // A null original, whether never loaded or init not yet run, yields null without
                // touching the cache.
                return null;
            }
        }

        /// <summary>
        /// Unlike the icon getters, this and the getters below do no scaling and return the loaded
        /// object, or null if init has not filled the slot.
        /// </summary>
        public static Texture2D getWarningSign(WarningSign warningSign)
        {
            return mWarningSigns[(int)warningSign];
        }

        public static Material getMaterial(GlobalMaterial material)
        {
            return mMaterials[(int)material];
        }

        public static GameObject getModel(GlobalModel model)
        {
            return mModels[(int)model];
        }

        public static Texture2D getImage(GlobalImage image)
        {
            return mImages[(int)image];
        }

        public static GameObject getParticles(GlobalParticles particles)
        {
            return mParticles[(int)particles];
        }
    }
}
