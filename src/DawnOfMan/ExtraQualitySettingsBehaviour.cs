/*
 * Holds extra render options for each quality level, set on a prefab. The prefab is loaded from
 * resources the first time Instance is read.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class ExtraQualitySettings
	{
		public string Name;
		public bool Bloom;
		public bool Hdr;

		/// <summary>
		/// Range attributes limit the values the Unity inspector offers.
		/// </summary>
		[Range(50, 500)]
		public float DetailDistance = 100;
		[Range(0, 1)]
		public float DetailDensity = 0.5f;

		[Range(0.5f, 2)]
		public float LayerDistanceFactor = 1;
	};
	
	public class ExtraQualitySettingsBehaviour : MonoBehaviour
	{
		public ExtraQualitySettings[] Settings;

		private static ExtraQualitySettingsBehaviour mInstance;

		public static ExtraQualitySettingsBehaviour Instance
		{
			get
			{
				if (mInstance == null) {
					mInstance = ResourceUtil.load<GameObject>("Main/Quality/ExtraQualitySettings").GetComponent<ExtraQualitySettingsBehaviour>();
				}

				return mInstance;
			}
		}

		public ExtraQualitySettings getCurrent()
		{
			// Indexed by Unity's current quality level, so Settings needs one entry for each
			// level.
			return Settings[QualitySettings.GetQualityLevel()];
		}
	}
}
