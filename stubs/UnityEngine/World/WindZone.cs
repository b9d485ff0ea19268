// Stand-in for the Unity engine (UnityEngine): WindZone; keeps its wind settings (moves nothing).
namespace UnityEngine
{
	public class WindZone : Component
	{
		public float radius = 20f;
		public float windMain = 1f;
		public float windTurbulence = 1f;
	}
}
