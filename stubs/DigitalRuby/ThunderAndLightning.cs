// Stand-in for the lightning asset pack (DigitalRuby.ThunderAndLightning): the prefab scripts keep
// their settings and draw no bolt.
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
	public class LightningBoltParameters
	{
		public Vector3 Start;
		public Vector3 End;
	}

	public class LightningBoltPrefabScriptBase : MonoBehaviour
	{
		protected virtual void Start()
		{
		}

		protected virtual void Update()
		{
		}

		public virtual void CreateLightningBolt(LightningBoltParameters parameters)
		{
		}
	}

	public class LightningBoltPrefabScript : LightningBoltPrefabScriptBase
	{
		public GameObject Source;
		public GameObject Destination;
	}
}
