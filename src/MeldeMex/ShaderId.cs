/*
 * Resolves shader property names to integer IDs once, at type initialization, so material calls
 * can pass IDs instead of strings. Each ID stands for the named property in any shader, and the
 * same name gives the same ID throughout a run.
 */
using UnityEngine;

namespace MeldeMex
{
	public static class ShaderId
	{
		/// <summary>
		/// Albedo maps to _MainTex, the standard main texture name that Material.mainTexture also
		/// uses.
		/// </summary>
		public static readonly int Albedo = Shader.PropertyToID("_MainTex");
		public static readonly int BackgroundTex = Shader.PropertyToID("_BackgroundTex");
		/// <summary>
		/// _BumpMap is the standard normal map property name.
		/// </summary>
		public static readonly int Normal = Shader.PropertyToID("_BumpMap");
		public static readonly int Data = Shader.PropertyToID("_Data");
		public static readonly int Specular = Shader.PropertyToID("_SpecGlossMap");
		public static readonly int Tint = Shader.PropertyToID("_TintMap");
		/// <summary>
		/// Color maps to _Color, the property that Material.color reads and writes.
		/// </summary>
		public static readonly int Color = Shader.PropertyToID("_Color");
		public static readonly int SecondaryColor = Shader.PropertyToID("_SecondaryColor");
		public static readonly int PixelSelectionColor = Shader.PropertyToID("_PixelSelectionColor");
		public static readonly int SelectionOutlineColor = Shader.PropertyToID("_SelectionOutlineColor");
		public static readonly int SelectionOutlineWidth = Shader.PropertyToID("_SelectionOutlineWidth");
		public static readonly int TintColor1 = Shader.PropertyToID("_TintColor1");
		public static readonly int TintColor2 = Shader.PropertyToID("_TintColor2");
		public static readonly int TintColor3 = Shader.PropertyToID("_TintColor3");
		public static readonly int TintColor4 = Shader.PropertyToID("_TintColor4");
		public static readonly int AlbedoTransition = Shader.PropertyToID("_MainTexTransition");
		public static readonly int NormalTransition = Shader.PropertyToID("_BumpMapTransition");
		public static readonly int DataTransition = Shader.PropertyToID("_DataTransition");
		public static readonly int SpecularTransition = Shader.PropertyToID("_SpecGlossMapTransition");
		public static readonly int Transition = Shader.PropertyToID("_Transition");
		public static readonly int SunReflectionFactor = Shader.PropertyToID("_SunReflectionFactor");
		public static readonly int PrimalVisionMode = Shader.PropertyToID("_PrimalVisionMode");
		public static readonly int CullDistance = Shader.PropertyToID("_CullDistance");
		/// <summary>
		/// PropertyToID does not check that any shader declares the property; an unknown name still
		/// gets an ID.
		/// </summary>
		public static readonly int Scale = Shader.PropertyToID("_Scale");
	}
}
