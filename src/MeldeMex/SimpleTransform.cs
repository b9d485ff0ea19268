/*
 * Position and direction pair fixed at construction and readable only through two getters; the
 * direction is stored as given, not normalized.
 */
using UnityEngine;

namespace MeldeMex
{
	public class SimpleTransform
	{
		private Vector3 mPosition;
		private Vector3 mDirection;
		// -------------------------------

		public SimpleTransform(Vector3 position, Vector3 direction)
		{
			mPosition = position;
			mDirection = direction;
		}

		public Vector3 getPosition()
		{
			return mPosition;
		}

		public Vector3 getDirection()
		{
			return mDirection;
		}
	}
}
