/*
 * Holds shared constants: a time-slicing size and its bit mask, input axis and namespace names,
 * Unity layer names with their indices and bit masks, and resource folder paths. The layer indices
 * are looked up by name when the class is first used, and the masks are built from those indices.
 */
using UnityEngine;

namespace DawnOfMan
{
    public static class GameConstants
    {
        public const int TimeSlicing = 64;
        /// <summary>
        /// TimeSlicing is a power of two, so x &amp; 63 equals x % 64 for non-negative x; for
        /// example, 130 &amp; 63 = 2.
        /// </summary>
        public const int TimeSlicingMask = TimeSlicing - 1;

        public const string AxisZoom = "Zoom";

        public const string NamespaceName = "DawnOfMan";

        public const string HumansLayerName = "Humans";
        public const string AnimalsLayerName = "Animals";
        public const string FlyingAnimalsLayerName = "FlyingAnimals";
        public const string StructuresLayerName = "Structures";
        public const string StructurePropsLayerName = "StructureProps";
        public const string MarkersLayerName = "Markers";
        public const string BillboardMarkersLayerName = "BillboardMarkers";
        public const string BridgesLayerName = "Bridges";

        /// <summary>
        /// LayerMask.NameToLayer returns -1 for a name that is not defined in the project's layer
        /// settings.
        /// </summary>
        public static readonly int HumansLayerIndex = LayerMask.NameToLayer(HumansLayerName);
        public static readonly int AnimalsLayerIndex = LayerMask.NameToLayer(AnimalsLayerName);
        public static readonly int FlyingAnimalsLayerIndex = LayerMask.NameToLayer(FlyingAnimalsLayerName);
        public static readonly int StructuresLayerIndex = LayerMask.NameToLayer(StructuresLayerName);
        public static readonly int StructurePropsLayerIndex = LayerMask.NameToLayer(StructurePropsLayerName);
        public static readonly int MarkersLayerIndex = LayerMask.NameToLayer(MarkersLayerName);
        public static readonly int BillboardMarkersLayerIndex = LayerMask.NameToLayer(BillboardMarkersLayerName);
        public static readonly int BridgesLayerIndex = LayerMask.NameToLayer(BridgesLayerName);

        /// <summary>
        /// Static fields are initialized in textual order, so the indices above are set before
        /// these shifts read them. If these lines came first, they would read 0 and every mask
        /// would be 1. An index of 8 gives a mask of 256.
        /// </summary>
        public static readonly int HumansLayerMask = 1 << HumansLayerIndex;
        public static readonly int AnimalsLayerMask = 1 << AnimalsLayerIndex;
        public static readonly int FlyingAnimalsLayerMask = 1 << FlyingAnimalsLayerIndex;
        public static readonly int StructuresLayerMask = 1 << StructuresLayerIndex;
        public static readonly int StructurePropsLayerMask = 1 << StructurePropsLayerIndex;
        public static readonly int MarkersLayerMask = 1 << MarkersLayerIndex;
        public static readonly int BillboardMarkersLayerMask = 1 << BillboardMarkersLayerIndex;
        public static readonly int BridgesLayerMask = 1 << BridgesLayerIndex;

        public const string IconsFolder = "Main/Icons/";
        public const string TaskMarkersFolder = "Main/TaskMarkers/";
    }
}
