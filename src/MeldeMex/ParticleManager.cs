/*
 * Creates particle effects from prefabs under a shared parent object and keeps a wrapper for each,
 * so they can be time-scaled and cleaned up. Each wrapper records its time-scale mode: Full
 * follows the game time scale, Partial follows a softened version, and other modes get no speed
 * set here. update advances every wrapper and drops those that report they are finished, and
 * destroy removes the parent together with the effects still under it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	public class ParticleManager : TransientSingleton<ParticleManager>
	{
		private GameObject mParent;
		private float mTimeScale = 1.0f;
		private List<ParticleWrapper> mWrappers = new List<ParticleWrapper>();
		private List<ParticleWrapper> mPendingRemoval = new List<ParticleWrapper>();

		public ParticleWrapper create(GameObject prefab, Vector3 position, Vector3 direction, ParticleTimeScale particleTimeScale = ParticleTimeScale.Full, string originator = null)
		{
			return create(prefab, position, Quaternion.LookRotation(direction), particleTimeScale, originator);
		}

		public ParticleWrapper create(GameObject prefab, Vector3 position, Quaternion rotation, ParticleTimeScale particleTimeScale = ParticleTimeScale.Full, string originator = null)
		{ 
			// The parent is created on first use and reused for every later effect.
			if (mParent == null)
			{
				mParent = new GameObject();
				mParent.name = "Particles";
			}
			GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation, mParent.transform);

			ParticleWrapper wrapper = new ParticleWrapper(go, particleTimeScale, originator);
			if (particleTimeScale == ParticleTimeScale.Full)
			{
				wrapper.setTimeScale(mTimeScale);
			}
			else if (particleTimeScale == ParticleTimeScale.Partial)
			{
				wrapper.setTimeScale(getPartialTimeScale(mTimeScale));
			}

			mWrappers.Add(wrapper);

			return wrapper;
		}

		public ParticleWrapper create(GameObject prefab, Vector3 position, ParticleTimeScale particleTimeScale = ParticleTimeScale.Full, string originator = null)
		{
			return create(prefab, position, Quaternion.identity, particleTimeScale, originator);
		}

		public void update(float timeStep)
		{ 
			int count = mWrappers.Count;
			for (int i = 0; i < count; ++i)
			{
				// Finished wrappers are collected first and removed after the loop, so the list is
				// not changed while it is being indexed.
				if (mWrappers[i].update(timeStep))
				{
					mPendingRemoval.Add(mWrappers[i]);
				}
			}

			count = mPendingRemoval.Count;
			for (int i = 0; i < count; ++i)
			{
				// List.Remove searches the list linearly, so removing k finished wrappers costs k
				// passes over it.
				mWrappers.Remove(mPendingRemoval[i]);
			}
			mPendingRemoval.Clear();
		}

		/// <summary>
		/// The new scale is also stored, so effects created later start at it.
		/// </summary>
		public void onTimeScaleChanged(float timeScale)
		{
			mTimeScale = timeScale;
			int count = mWrappers.Count;
			for (int i = 0; i < count; ++i)
			{
				ParticleTimeScale particleTimeScale = mWrappers[i].getParticleTimeScale();

				if (particleTimeScale == ParticleTimeScale.Full)
				{
					mWrappers[i].setTimeScale(mTimeScale);
				}
				else if (particleTimeScale == ParticleTimeScale.Partial)
				{
					mWrappers[i].setTimeScale(getPartialTimeScale(mTimeScale));
				}
			}
		}

		public override void destroy()
		{
			base.destroy();
			// Destroying the parent also destroys every effect still under it; mWrappers itself is
			// not cleared.
			UnityEngine.Object.Destroy(mParent);
		}

		private float getPartialTimeScale(float timeScale)
		{
			// Slow-downs pass through unchanged and speed-ups are softened by a square root: 0.5
			// stays 0.5, 4 becomes 2 and 9 becomes 3.
			if (timeScale <= 1.0f)
			{
				return timeScale;
			}
			else
			{
				return Mathf.Sqrt(timeScale);
			}
		}
	}
}
