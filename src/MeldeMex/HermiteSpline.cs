using UnityEngine;

namespace MeldeMex
{
	// A hermitespline contains two control points along with
	// their tangents. A point with an immaginary tangent might
	// be a point with the tangent there should have been if the
	// points been connected with a parabola.
	public class HermiteSpline
	{
		// The two points of the spline
		private Vector3 mPoint1;
		private Vector3 mPoint2;

		// The tangents of those points
		private Vector3 mTangent1;
		private Vector3 mTangent2;
		// --------------------------------------------------

		// Constructs a newhermite spline between the two points with the given tangents.
		public HermiteSpline(Vector3 point1, Vector3 point2, Vector3 tangent1, Vector3 tangent2)
		{
			mPoint1 = point1;
			mPoint2 = point2;
			mTangent1 = tangent1;
			mTangent2 = tangent2;
		}

		// Calculates the position at the given point, where t is a value between 0 and 1.
		public Vector3 calculatePosition(float t)
		{
			float t2 = t * t;
			float t3 = t2 * t;
			
			// Basis weights: at t=0 only point1 has weight 1, and at t=1 only point2 does. The
			// tangents scale the speed at the ends.
			Vector3 res = (2.0f * t3 - 3.0f * t2 + 1.0f) * mPoint1 + 
				(-2.0f * t3 + 3.0f * t2) * mPoint2 + 
					(t3 - 2.0f * t2 + t) * mTangent1 +
					(t3 - t2) * mTangent2;

			return res;
		}

		// Calculates the tangent (velocity) at the given point
		public Vector3 calculateTangent(float t)
		{
			float t2 = t * t;

			// This is the derivative of calculatePosition with respect to t. At t=0 it equals
			// tangent1, and at t=1 it equals tangent2.
			Vector3 res = (6.0f * t2 - 6.0f * t) * mPoint1 + 
					(-6.0f * t2 + 6.0f * t) * mPoint2 + 
					(3.0f * t2 - 4.0f * t + 1.0f) * mTangent1 +
					(3.0f * t2 - 2.0f * t) * mTangent2;

			return res;
		}

		public Vector3 getPoint1()
		{
			return mPoint1;
		}

		public Vector3 getPoint2()
		{
			return mPoint2;
		}

		public Vector3 getTangent1()
		{
			return mTangent1;
		}

		public Vector3 getTangent2()
		{
			return mTangent2;
		}

		public override string ToString()
		{
			return "P1: " + mPoint1 + ", P2: " + mPoint2 + ", T1: " + mTangent1 + ", T2: " + mTangent2;
		}

		public float getLinearLength()
		{
			// The straight distance between the end points is a lower bound for the curve's arc
			// length.
			return (mPoint2 - mPoint1).magnitude;
		}
	}
}
