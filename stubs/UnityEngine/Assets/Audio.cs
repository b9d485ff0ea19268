// Stand-in for the Unity engine (UnityEngine): AudioClip, AudioSource, UnityEngine.Audio's mixer types and their enums; they keep their settings and play nothing (a source plays from Play until Stop, or until its clip's length has passed when it doesn't loop).
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	public class AudioMixerSnapshot : Object
	{
		public void TransitionTo(float timeToReach) { }
	}
}

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }
	public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }
	public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }

	public sealed class AudioClip : Object
	{
		// a placeholder for a missing sound: no samples, it stands for a sound of one second
		internal AudioClip() { }

		public float length { get { return 1f; } }
		public int frequency { get { return 44100; } }
		public AudioClipLoadType loadType { get { return AudioClipLoadType.DecompressOnLoad; } }
		public bool preloadAudioData { get { return true; } }
		public bool loadInBackground { get { return false; } }
	}

	public sealed class AudioSource : Behaviour
	{
		bool mPlaying, mPaused;
		// (real time) when a clip that doesn't loop ends; while paused, the time that is left
		float mEnd;
		AnimationCurve mRolloffCurve;

		public AudioClip clip { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public bool isPlaying { get { return mPlaying && !mPaused && (loop || Time.realtimeSinceStartup < mEnd); } }

		public void Play() { mPlaying = true; mPaused = false; mEnd = Time.realtimeSinceStartup + (clip != null ? clip.length : 0f); }
		public void Stop() { mPlaying = mPaused = false; }
		public void Pause() { if (!mPaused) mEnd -= Time.realtimeSinceStartup; mPaused = true; }
		public void UnPause() { if (mPaused) mEnd += Time.realtimeSinceStartup; mPaused = false; }
		public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { if (type == AudioSourceCurveType.CustomRolloff) mRolloffCurve = curve; }
	}
}
