/*
 * Wraps one instantiated effect and its child particle systems, and controls the object's lifetime
 * through a small state machine. After stop a countdown runs; when it ends, emission is turned
 * off, and once no system has live particles the object is destroyed and update returns true so
 * the manager can drop the wrapper. The emission rates read at construction are kept so
 * setEmissionRatio can scale from them.
 */
using UnityEngine;

namespace MeldeMex
{
	public class ParticleWrapper
	{
		/// <summary>
		/// Marks the absence of a countdown. It is read only in the Stopping state, and stop sets a
		/// real time whenever it enters that state.
		/// </summary>
		private const float InvalidTime = float.MaxValue;

		private ParticleState mState;
		private GameObject mObject;
		private ParticleSystem[] mParticleSystems;
		private float mTimeLeft = InvalidTime;
		private ParticleTimeScale mParticleTimeScale = ParticleTimeScale.Full;
		private float[] mOriginalRates;
		private string mOriginator;

		public ParticleWrapper(GameObject gameObject, ParticleTimeScale particleTimeScale, string originator)
		{
			mParticleTimeScale = particleTimeScale;

			mObject = gameObject;
			mParticleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
			mOriginalRates = new float[mParticleSystems.Length];
			mOriginator = originator;

			for (int i = 0; i < mParticleSystems.Length; ++i)
			{
				// Only the constant part of each rate over time is recorded.
				mOriginalRates[i] = mParticleSystems[i].emission.rateOverTime.constant;
			}
		}

		public bool update(float timeStep)
		{
			// In any other state, update only returns false.
			switch (mState)
			{
				case ParticleState.Stopping:
				{
					mTimeLeft -= timeStep;
					// With stop's default time of 0, the first update after stop turns emission
					// off.
					if (mTimeLeft <= 0.0f)
					{
						for (int i = 0; i < mParticleSystems.Length; ++i)
						{
							// The emission module is a struct handle, so setting values through
							// the local copy still changes the particle system.
							var emissionModule = mParticleSystems[i].emission;
							emissionModule.rateOverTime = 0.0f;
							emissionModule.burstCount = 0;
						}

						mState = ParticleState.WaitingToDestroy;
					}
				}break;
				case ParticleState.WaitingToDestroy:
				{
					if (!anyParticlesLeft())
					{
						Object.Destroy(mObject);
						// Returning true tells the caller to drop the wrapper; its object has
						// already been destroyed.
						return true;
					}
				}break;
			}

			return false;
		}

		private bool anyParticlesLeft()
		{
			for (int i = 0; i < mParticleSystems.Length; ++i)
			{
				if (mParticleSystems[i].particleCount > 0)
				{
					return true;
				}
			}

			return false;
		}

		public void stop(float time = 0.0f)
		{
			// Calling stop again restarts the countdown, even from WaitingToDestroy, because it
			// moves the state back to Stopping.
			mTimeLeft = time;
			mState = ParticleState.Stopping;
		}

		public void setTimeScale(float timeScale)
		{
			for (int i = 0; i < mParticleSystems.Length; ++i)
			{
				var mainModule = mParticleSystems[i].main;
				mainModule.simulationSpeed = timeScale;
			}
		}

		/// <param name="ratio">[0, 1]</param>
		public void setEmissionRatio(float ratio)
		{
			for (int i = 0; i < mParticleSystems.Length; ++i)
			{
				var emissionModule = mParticleSystems[i].emission;
				// A ratio of 0.5 on a system that emitted 20 particles per second at construction
				// gives 10; the ratio is not clamped.
				emissionModule.rateOverTime = ratio * mOriginalRates[i];
			}
		}

		public ParticleTimeScale getParticleTimeScale()
		{
			return mParticleTimeScale;
		}

		public void setPosition(Vector3 position)
		{
			mObject.transform.position = position;
		}

		public string getOriginator()
		{
			return mOriginator;
		}
	}
}
