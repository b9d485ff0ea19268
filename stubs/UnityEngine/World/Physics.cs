// Stand-in for the Unity engine (UnityEngine): Physics, RaycastHit and the colliders; raycasts hit the heightfields of terrain colliders and box colliders (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}

		// the nearest hit among the active colliders in the scene whose layer is in the mask
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in Collider.live(layerMask))
			{
				float distance;
				Vector3 normal;
				if (c.raycast(ray, maxDistance, out distance, out normal))
				{
					maxDistance = distance;
					hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = c };
					found = true;
				}
			}
			return found;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
	}

	public partial class Collider : Component
	{
		// every collider made; destroyed ones are dropped when a ray is cast
		private static readonly List<Collider> sColliders = new List<Collider>();

		public Collider() { sColliders.Add(this); }

		internal override Component cloneComponent()
		{
			Collider c = (Collider)base.cloneComponent();
			sColliders.Add(c);
			return c;
		}

		internal static List<Collider> live(int layerMask)
		{
			sColliders.RemoveAll(c => c.mDestroyed);
			return sColliders.FindAll(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.gameObject.activeInHierarchy && c.gameObject.inScene);
		}

		// the distance along the ray to the first surface point within maxDistance
		internal virtual bool raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override bool raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			return raycastBox(center, size, ray, maxDistance, out distance, out normal);
		}
	}

	// a primitive's mesh: a quad's flat unit square (local x and y) is hit as a box of no depth
	public class MeshCollider : Collider
	{
		internal override bool raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			return raycastBox(Vector3.zero, new Vector3(1f, 1f, 0f), ray, maxDistance, out distance, out normal);
		}
	}

	public partial class Collider
	{
		// the box in the transform's space: the local ray keeps the world parameter t
		internal bool raycastBox(Vector3 center, Vector3 size, Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformVector(ray.direction);
			float exit;
			int axis;
			normal = Vector3.zero;
			if (!Bounds.slab(center - size * 0.5f, center + size * 0.5f, o, d, out distance, out exit, out axis) || distance < 0f || distance > maxDistance) return false;
			Vector3 n = Vector3.zero;
			n[axis] = d[axis] > 0f ? -1f : 1f;
			normal = transform.TransformDirection(n);
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
	}

	public class TerrainCollider : Collider
	{
		public TerrainData terrainData;

		// marches along the ray over half heightmap cells and refines the first crossing from above
		internal override bool raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			if (terrainData == null) return false;
			Vector3 size = terrainData.size;
			Vector3 o = ray.origin - transform.position, d = ray.direction;
			float enter, exit;
			int axis;
			if (!Bounds.slab(Vector3.zero, size, o, d, out enter, out exit, out axis)) return false;
			enter = Math.Max(enter, 0f);
			exit = Math.Min(exit, maxDistance);
			float cell = Math.Min(size.x, size.z) / Math.Max(terrainData.heightmapResolution - 1, 1);
			float horizontal = (float)Math.Sqrt(d.x * d.x + d.z * d.z);
			float step = horizontal > 1E-06f ? 0.5f * cell / horizontal : exit - enter;
			float t0 = enter;
			float f0 = above(o + d * t0, size);
			while (t0 < exit)
			{
				float t1 = Math.Min(t0 + Math.Max(step, 1E-04f), exit);
				float f1 = above(o + d * t1, size);
				if (f0 >= 0f && f1 <= 0f)
				{
					for (int i = 0; i < 24; i++)
					{
						float tm = (t0 + t1) * 0.5f;
						if (above(o + d * tm, size) > 0f) t0 = tm; else t1 = tm;
					}
					distance = t1;
					Vector3 p = o + d * t1;
					float hx = terrainData.interpolatedHeight((p.x + cell * 0.5f) / size.x, p.z / size.z) - terrainData.interpolatedHeight((p.x - cell * 0.5f) / size.x, p.z / size.z);
					float hz = terrainData.interpolatedHeight(p.x / size.x, (p.z + cell * 0.5f) / size.z) - terrainData.interpolatedHeight(p.x / size.x, (p.z - cell * 0.5f) / size.z);
					normal = new Vector3(-hx, cell, -hz).normalized;
					return true;
				}
				t0 = t1;
				f0 = f1;
			}
			return false;
		}

		private float above(Vector3 local, Vector3 size)
		{
			return local.y - terrainData.interpolatedHeight(local.x / size.x, local.z / size.z);
		}
	}
}
