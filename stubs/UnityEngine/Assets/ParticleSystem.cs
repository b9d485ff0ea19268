// Stand-in for the Unity engine (UnityEngine): ParticleSystem and its modules (structs that read and write the system, as Unity's do); it keeps its settings and emits nothing.
namespace UnityEngine
{
	/// <summary>
	/// Settings are stored in the system's own fields and drive nothing; particleCount stays zero,
	/// unlike Unity, where it counts the live particles.
	/// </summary>
	public sealed class ParticleSystem : Component
	{
		MinMaxCurve mRateOverTime = 10f;
		int mBurstCount;
		float mSimulationSpeed = 1f;
		Transform[] mPlanes = new Transform[6];

		public int particleCount { get { return 0; } }
		public EmissionModule emission { get { return new EmissionModule { mSystem = this }; } }
		public MainModule main { get { return new MainModule { mSystem = this }; } }
		public CollisionModule collision { get { return new CollisionModule { mSystem = this }; } }

		public struct MinMaxCurve
		{
			public float constant;

			public MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct EmissionModule
		{
			internal ParticleSystem mSystem;

			public MinMaxCurve rateOverTime { get { return mSystem.mRateOverTime; } set { mSystem.mRateOverTime = value; } }
			public int burstCount { get { return mSystem.mBurstCount; } set { mSystem.mBurstCount = value; } }
		}

		public struct MainModule
		{
			internal ParticleSystem mSystem;

			public float simulationSpeed { get { return mSystem.mSimulationSpeed; } set { mSystem.mSimulationSpeed = value; } }
		}

		public struct CollisionModule
		{
			internal ParticleSystem mSystem;

			public void SetPlane(int index, Transform transform) { mSystem.mPlanes[index] = transform; }
		}
	}
}
