/*
 * Stores per-tree gameplay state inside Unity TreeInstance fields. A scale of zero marks a removed
 * tree, and the color channels hold flags: red for resources, green for planted, blue for action
 * progress and alpha for busy. Setters take the struct by ref because TreeInstance is a value type
 * and changes must reach the caller's copy; readers take a copy.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class TreeUtil
    {
        /// <summary>
        /// Initial color: red 255, so a new tree has resources, with the not-planted, zero-progress
        /// and not-busy flags all 0.
        /// </summary>
        private static readonly Color32 DefaultColor = new Color32( 255, 0, 0, 0 );

        public static void init( ref TreeInstance instance, int prototypeIndex,
                                 Vector3 position, float scale, float rotation )
        {
            instance.prototypeIndex = prototypeIndex;
            instance.position = position;
            instance.heightScale = scale;
            instance.widthScale = scale;
            instance.rotation = rotation;
            instance.color = DefaultColor;
        }

        /// <summary>
        /// Zeroes only the scales, so the color flags survive and restore brings the tree back with
        /// the same state.
        /// </summary>
        public static void remove( ref TreeInstance instance )
        {
            instance.widthScale = 0;
            instance.heightScale = 0;
        }

        public static void restore( ref TreeInstance instance, float scale )
        {
            instance.widthScale = scale;
            instance.heightScale = scale;
        }

        public static void setScale( ref TreeInstance instance, float scale )
        {
            instance.widthScale = scale;
            instance.heightScale = scale;
        }

        public static void setScale( ref TreeInstance instance, float widthScale, float heightScale )
        {
            instance.widthScale = widthScale;
            instance.heightScale = heightScale;
        }

        public static void setResources( ref TreeInstance instance, bool resources )
        {
            // Writes red as 255 or 0 and keeps the other channels; hasResources reads any nonzero
            // red as true.
            instance.color = new Color32( resources ? ( byte ) 255 : ( byte ) 0,
                                          instance.color.g, instance.color.b, instance.color.a );
        }

        public static void setPlanted( ref TreeInstance instance, bool planted )
        {
            instance.color = new Color32( instance.color.r,
                                          planted ? ( byte ) 255 : ( byte ) 0,
                                          instance.color.b, instance.color.a );
        }

        public static void setActionProgress( ref TreeInstance instance, float actionProgress )
        {
            // 0.5 becomes round(127.5) = 128 and reads back as about 0.502; values outside 0..1
            // are clamped, so 1.2 stores 255.
            instance.color = new Color32( instance.color.r, instance.color.g,
                                          ( byte ) Mathf.Clamp( Mathf.RoundToInt( actionProgress * 255 ), 0, 255 ),
                                          instance.color.a );
        }

        public static void setBusy( ref TreeInstance instance, bool busy )
        {
            // Stores 1 rather than 255 for busy; isBusy accepts any nonzero alpha.
            instance.color = new Color32( instance.color.r, instance.color.g, instance.color.b,
                                          busy ? ( byte ) 1 : ( byte ) 0 );
        }

        public static bool isRemoved( TreeInstance instance )
        {
            // Checks widthScale alone, so setScale with a zero width also makes a tree count as
            // removed.
            return instance.widthScale == 0;
        }

        public static bool hasResources( TreeInstance instance )
        {
            // A removed tree reports no resources even when its red flag is still set.
            return instance.widthScale > 0 && instance.color.r > 0;
        }

        public static bool isPlanted( TreeInstance instance )
        {
            return instance.color.g > 0;
        }

        public static float getActionProgress( TreeInstance instance )
        {
            return Mathf.Clamp01( instance.color.b / 255.0f );
        }

        public static bool isBusy( TreeInstance instance )
        {
            return instance.color.a != 0;
        }
    }
}
