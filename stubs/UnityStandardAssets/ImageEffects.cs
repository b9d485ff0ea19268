// Stand-in for the engine's standard image effects (UnityStandardAssets.ImageEffects): renderers
// that keep their settings and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class GlobalFog : MonoBehaviour
	{
		public float height = 1.0f;
		public float excludeFarPixels = 1.0f;
	}

	public class BloomAndFlares : MonoBehaviour
	{
	}

	public class Antialiasing : MonoBehaviour
	{
	}
}
