// Stand-in for the Unity engine (UnityEngine): Animation, AnimationState, AnimationClip, AnimationCurve, Keyframe and their enums; Play and CrossFade record the current clip and the states keep their values, nothing moves.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }

	public sealed class AnimationClip : Object
	{
		public float length { get; internal set; }
		// the placeholder stands for the game's clips, which are imported as legacy ones
		public bool legacy { get; set; } = true;
	}

	public sealed class AnimationState
	{
		float mTime, mNormalizedTime;

		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public bool enabled { get; set; }
		public float speed { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }

		// time and normalizedTime follow each other when the clip has a length
		public float time { get { return mTime; } set { mTime = value; mNormalizedTime = length > 0f ? value / length : 0f; } }
		public float normalizedTime { get { return mNormalizedTime; } set { mNormalizedTime = value; mTime = value * length; } }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> mStates = new List<AnimationState>();
		AnimationState mCurrent;

		public bool playAutomatically { get; set; } = true;
		public AnimationCullingType cullingType { get; set; }
		/// <summary>
		/// In this stub no state's time ever advances, so this stays true from a successful Play
		/// until Stop, whereas Unity turns it false once a clip that doesn't loop has finished.
		/// </summary>
		public bool isPlaying { get { return mCurrent != null; } }

		public AnimationState this[string name] { get { return mStates.Find(s => s.name == name); } }

		internal override Component cloneComponent()
		{
			Animation a = (Animation)base.cloneComponent();
			a.mStates = mStates.ConvertAll(s => new AnimationState { name = s.name, clip = s.clip, speed = s.speed, wrapMode = s.wrapMode });
			a.mCurrent = null;
			return a;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			mStates.RemoveAll(s => s.name == newName);
			mStates.Add(new AnimationState { name = newName, clip = clip });
		}

		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null) return false;
			if (mCurrent != null) mCurrent.enabled = false;
			mCurrent = state;
			state.enabled = true;
			return true;
		}

		/// <summary>
		/// Unlike Unity, which blends from the current clip into the new one over a fade time (0.3
		/// seconds by default), this stub switches at once, and the fadeLength of the next overload
		/// is ignored.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		public void Stop()
		{
			if (mCurrent != null) mCurrent.enabled = false;
			mCurrent = null;
		}

		public IEnumerator GetEnumerator() { return mStates.GetEnumerator(); }
	}

	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	public class AnimationCurve
	{
		Keyframe[] mKeys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys { get { return (Keyframe[])mKeys.Clone(); } set { mKeys = (Keyframe[])value.Clone(); } }

		// Unity's smoothing: both tangents of the key take the slope between its neighbours, flattened by weight
		public void SmoothTangents(int index, float weight)
		{
			Keyframe before = mKeys[index > 0 ? index - 1 : index], after = mKeys[index < mKeys.Length - 1 ? index + 1 : index];
			float slope = after.time != before.time ? (after.value - before.value) / (after.time - before.time) : 0f;
			mKeys[index].inTangent = mKeys[index].outTangent = slope * (1f - weight);
		}
	}
}
