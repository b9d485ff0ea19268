using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// A generated shore bank: its two edges as world splines at water height, and the centre of its
	/// lake (null on a river bank).
	/// </summary>
	public class BankDefinition
	{
		public HermiteSpline Spline1;
		public HermiteSpline Spline2;
		public Vector3? LakeCenter;

		public BankDefinition(HermiteSpline spline1, HermiteSpline spline2, Vector3? lakeCenter)
		{
			Spline1 = spline1;
			Spline2 = spline2;
			LakeCenter = lakeCenter;
		}
	}
}
