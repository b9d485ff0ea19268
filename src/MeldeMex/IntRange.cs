/*
 * Serializable class holding two int bounds; Min is not checked against Max.
 */
using System;

namespace MeldeMex
{
	[Serializable]
	public class IntRange
	{
		public int Min;
		public int Max;
		
		public IntRange(int min, int max)
		{
			Min = min;
			Max = max;
		}
	}
}
