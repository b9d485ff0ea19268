// This files contains various math utility functions

using UnityEngine;

namespace MeldeMex
{
	public static class MathUtil
	{
		public const float HalfPi = Mathf.PI * 0.5f;
		public const float TwoPi = Mathf.PI * 2.0f;
		public const float Sqrt2 = 1.41421354f;
		public const float Sqrt3 = 1.7320508f;

		// Checks if the given number is a power of two
		// using bit fiddling.
		public static bool isPowerOfTwo(int x)
		{
			// x & -x keeps the lowest set bit, so this is true only when exactly one bit is set.
			// int.MinValue counts as a power of two, and negative numbers otherwise fail.
			return (x != 0) && ((x & (~x + 1)) == x);
		}

		/// <summary>
		/// Square-and-multiply: 3^5 takes the bits 101, giving 3 * 81 = 243. Overflow wraps
		/// silently, and a negative pow never ends.
		/// </summary>
		public static int intPow(int x, int pow)
		{
			int ret = 1;

			while(pow != 0)
			{
				if((pow & 1) == 1)
					ret *= x;

				x *= x;
				pow >>= 1;
			}

			return ret;
		}

		// Quantizes a vector to nearest given level
		public static Vector3 Quantize(Vector3 v, float quantization)
		{
			// Rounds half up: with a step of 0.5, 0.74 becomes 0.5 and 0.75 becomes 1.0. A zero
			// step gives NaN.
			v.x = Mathf.Floor((v.x + quantization * 0.5f) / quantization) * quantization;
			v.y = Mathf.Floor((v.y + quantization * 0.5f) / quantization) * quantization;
			v.z = Mathf.Floor((v.z + quantization * 0.5f) / quantization) * quantization;
			return v;
		}

		public static float Quantize(float f, float quantization)
		{
			return Mathf.Floor((f + quantization * 0.5f) / quantization) * quantization;
		}

		// Checks if a vector has NaN channels
		public static bool isNaN(Vector3 v)
		{
			return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
		}

		// Checks if the sphere intersects the ray.
		public static bool raySphereIntersection(Ray ray, Vector3 spherePosition, float sphereRadius)
		{
			// Assumes ray.direction is unit length. A sphere behind the origin also counts as a
			// hit, because t can be negative.
			float t = Vector3.Dot(spherePosition - ray.origin, ray.direction);
			Vector3 p = ray.origin + ray.direction * t;

			float y = (p - spherePosition).sqrMagnitude;
			float x2 = sphereRadius * sphereRadius;
			
			// Strict comparison, so a ray that just touches the sphere does not count as hitting
			// it.
			return y < x2;
		}

		// Rotates a vector the given amount of radians
		public static Vector2 rotate(Vector2 v, float angle)
		{
			// Counter-clockwise for a positive angle: (1,0) rotated by HalfPi gives (0,1).
			return new Vector2(
				Mathf.Cos(angle) * v.x - Mathf.Sin(angle) * v.y,
				Mathf.Sin(angle) * v.x + Mathf.Cos(angle) * v.y);
		}

		// Removes all height info in the vector
		public static Vector3 flatten(this Vector3 v)
		{
			v.y = 0;
			return v;
		}

		public static float celsiusToFarenheight(this float c)
		{
			return c * 1.8f + 32;
		}

		// Calculates the 2d distance between two 3d vectors
		public static float flatSqrDistance(Vector3 v1, Vector3 v2)
		{
			float dx = v2.x - v1.x;
			float dy = v2.z - v1.z;
			return dx * dx + dy * dy;
		}

		public static float flatDistance(Vector3 v1, Vector3 v2)
		{
			Vector3 dif = v2 - v1;
			dif.y = 0.0f;

			return dif.magnitude;
		}
	}
}
