/*
 * Serializable pair of float bounds; nothing checks that Min stays below Max.
 */
using System;

namespace MeldeMex
{
	[Serializable]
	public struct FloatRange
	{
		public float Min;
		public float Max;
		
		public FloatRange (float min, float max)
		{
			Min = min;
			Max = max;
		}
	}
}
