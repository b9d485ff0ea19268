using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// A river crossing: a point on the river, the direction across it and the river's radius, in
	/// heightmap cells.
	/// </summary>
	public class FordInfo
	{
		private Vector2 mPosition;
		private Vector2 mDirection;
		private float mRadius;

		public FordInfo(Vector2 position, Vector2 direction, float radius)
		{
			mPosition = position;
			mDirection = direction;
			mRadius = radius;
		}

		public Vector2 getPosition()
		{
			return mPosition;
		}

		public Vector2 getDirection()
		{
			return mDirection;
		}

		public float getRadius()
		{
			return mRadius;
		}
	}
}
