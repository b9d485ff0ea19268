// Stand-in for the Unity engine (UnityEngine): LayerMask; Unity's built-in layer names, and the project's own layers numbered from 8 in the order first asked for.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly List<string> mNames = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		public static int NameToLayer(string layerName)
		{
			int index = mNames.IndexOf(layerName);
			if (index < 0 && !string.IsNullOrEmpty(layerName) && mNames.Count < 32)
			{
				index = mNames.Count;
				mNames.Add(layerName);
			}
			return index;
		}
	}
}
