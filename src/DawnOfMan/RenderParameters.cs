/*
 * Holds a fog colour and density; getFogIntensity returns the density.
 */
using UnityEngine;

namespace DawnOfMan
{
	public class RenderParameters
	{
		public RenderParameters(Color fogColor, float fogDensity)
		{
			mFogColor = fogColor;
			mFogDensity = fogDensity;
		}

		public Color getFogColor()
		{
			return mFogColor;
		}

		public float getFogIntensity()
		{
			return mFogDensity;
		}

		private Color mFogColor;
		private float mFogDensity;
	}
}
