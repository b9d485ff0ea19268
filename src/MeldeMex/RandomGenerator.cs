using System;
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Instance uses the unseeded constructor. Seeded generators must be created directly.
	/// </summary>
	public class RandomGenerator : Singleton<RandomGenerator>
	{
		private System.Random mRandom;
		// --------------------------------------------
		
		public RandomGenerator()
		{
			mRandom = new System.Random();
		}
		
		public RandomGenerator(int seed)
		{
			mRandom = new System.Random(seed);
		}
		
		// Returns a value between 0 (inclusive) and max (exclusive)
		public int range(int max)
		{
			// Throws if max is negative.
			return mRandom.Next(max);
		}
		
		// Returns a value between min (inclusive) and max (exclusive)
		public int range(int min, int max)
		{
			return mRandom.Next(min, max);
		}
		
		// Returns a value between min (inclusive) and max (inclusive)
		public float range(float min, float max)
		{
			// NextDouble never returns 1, so max itself is not produced.
			return (float)mRandom.NextDouble() * (max - min) + min;
		}

		// Returns a value between 0 and 1
		public float range01()
		{
			return (float)mRandom.NextDouble();
		}

		// Returns true with the given chance
		public bool randomBool(float chance)
		{
			// A chance of 0 never returns true, and a chance of 1 or more always does.
			return mRandom.NextDouble() < chance;
		}
		
		// Returns true or false with 50% chance
		public bool randomBool()
		{
			return randomBool(0.5f);
		}

		public Vector3 rangeFlatVector(float max)
		{
			return new Vector3(range(-max, max), 0, range(-max, max));
		}

		public Vector3 randomFlatDirection()
		{
			// The direction is not uniform: diagonals are more likely, and a zero vector can come
			// out as zero.
			return new Vector3(range(-1.0f, 1.0f), 0.0f, range(-1.0f, 1.0f)).normalized;
		}
	}
}
