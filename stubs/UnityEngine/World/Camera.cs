// Stand-in for the Unity engine (UnityEngine): Camera; a plain perspective projection from the camera's transform, field of view and the screen size (renders nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// every camera made, in order; destroyed ones are dropped when main is asked for
		private static readonly List<Camera> sCameras = new List<Camera>();

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public bool allowHDR;
		public bool useOcclusionCulling = true;
		public Color backgroundColor = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);
		public float[] layerCullDistances = new float[32];

		public Camera() { sCameras.Add(this); }

		internal static void reset() { sCameras.Clear(); }

		internal override Component cloneComponent()
		{
			Camera c = (Camera)base.cloneComponent();
			sCameras.Add(c);
			return c;
		}

		// the first enabled camera tagged "MainCamera", else the first enabled camera made
		public static Camera main
		{
			get
			{
				sCameras.RemoveAll(c => c.mDestroyed);
				Camera first = null;
				foreach (Camera c in sCameras)
				{
					if (!c.isActiveAndEnabled || !c.gameObject.inScene) continue;
					if (c.gameObject.tag == "MainCamera") return c;
					if (first == null) first = c;
				}
				return first;
			}
		}

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		private float tanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		// position in pixels, origin bottom-left; the ray starts on the near plane
		public Ray ScreenPointToRay(Vector3 position)
		{
			float t = tanHalfFov;
			Vector3 local = new Vector3((2f * position.x / Screen.width - 1f) * t * aspect, (2f * position.y / Screen.height - 1f) * t, 1f);
			Quaternion rotation = transform.rotation;
			return new Ray(transform.position + rotation * (local * nearClipPlane), rotation * local);
		}

		// pixels, origin bottom-left; z is the distance in front of the camera
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float t = tanHalfFov;
			return new Vector3(
				(local.x / (local.z * t * aspect) + 1f) * 0.5f * Screen.width,
				(local.y / (local.z * t) + 1f) * 0.5f * Screen.height,
				local.z);
		}

		public bool RenderToCubemap(Cubemap cubemap) { return true; }
	}
}
