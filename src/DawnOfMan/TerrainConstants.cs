/*
 * Shared terrain constants: sea level as a fraction of chunk height, the water surface offset,
 * playable margin, layer names and their resolved indices and masks, prop volume limits, wind
 * strengths and transition timing.
 */
using UnityEngine;

namespace DawnOfMan
{
	public static class TerrainConstants
	{
		/// <summary>
		/// Sea level as a fraction of ChunkSize.y.
		/// </summary>
		public const float BaseHeight = 0.1f;
		/// <summary>
		/// World units the water surface sits below base height.
		/// </summary>
		public const float WaterOffset = 2;

		/// <summary>
		/// World units excluded from each terrain edge.
		/// </summary>
		public const float PlayableAreaMargin = 256;

		public const string WaterPlaneLayerName = "WaterPlane";
		public const string TerrainLayerName = "Terrain";
		public const string SmallPropsLayerName = "SmallProps";
		public const string MediumPropsLayerName = "MediumProps";
		public const string LargePropsLayerName = "LargeProps";

		public const float BaseMapDistance = 4000;
		public const int DetailResolutionPerPatch = 32;

		public const float MediumPropVolume = 25;
		public const float LargePropVolume = 150;

		public static readonly float[] WindStrenghts = new float[] { 0.1f, 0.2f, 0.3f };

		/// <summary>
		/// Resolved by LayerMask.NameToLayer when the class is first initialized.
		/// </summary>
		public static readonly int TerrainLayerIndex = LayerMask.NameToLayer(TerrainLayerName);
		public static readonly int WaterPlaneLayerIndex = LayerMask.NameToLayer(WaterPlaneLayerName);
		public static readonly int SmallPropsLayerIndex = LayerMask.NameToLayer(SmallPropsLayerName);
		public static readonly int MediumPropsLayerIndex = LayerMask.NameToLayer(MediumPropsLayerName);
		public static readonly int LargePropsLayerIndex = LayerMask.NameToLayer(LargePropsLayerName);

		public static readonly int TerrainLayerMask = 1 << TerrainLayerIndex;
		public static readonly int WaterPlaneLayerMask = 1 << WaterPlaneLayerIndex;

		public const float SwitchToSnowDelay = 15;

		public const float TransitionTime = 12; //seconds
		/// <summary>
		/// 1/12 of the transition per second.
		/// </summary>
		public const float TransitionSpeed = 1f / TransitionTime;
	}
}
