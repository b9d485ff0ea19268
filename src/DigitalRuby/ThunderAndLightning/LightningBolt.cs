using System.Security.Policy;
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
// Quality setting for the lightning bolt
public enum LightningBoltQualitySetting
{
	// Use the quality settings specified in this script component
	UseScript,
	
	// Limit the lightning bolt systems to the maximum that was set in the quality settings
	LimitToQualitySetting
}
// Rendering mode for the lightning bolt
public enum LightningBoltRenderMode
{
	/// <summary>
	/// Square billboards with glow.
	/// </summary>
	MeshRendererSquareBillboardGlow,

	/// <summary>
	/// Line segments with glow.
	/// </summary>
	MeshRendererLineGlow
}
/// <summary>
/// Serializable integer range so it can be edited in the Unity inspector.
/// </summary>
[System.Serializable]
public struct RangeOfIntegers
	{
		public int Minimum;
		public int Maximum;
	};

	/// <summary>
	/// Serializable float range edited in the inspector; Minimum and Maximum are separate fields
	/// with no check on their order.
	/// </summary>
	[System.Serializable]
	public struct RangeOfFloats
	{
		public float Minimum;
		public float Maximum;
	};
}
