using System;
using UnityEngine;

namespace MeldeMex
{
    /// <summary>
    /// One reusable audio channel. Its AudioSource is created on first play and kept for the
    /// lifetime of the slot.
    /// </summary>
    public class SfxPlayerSlot
    {
        private SfxPlayer mPlayer;
        private SfxDefinition mDefinition;
        private GameObject mParent;
        private AudioSource mAudioSource;
        private int mIndex;

        private float mDelay;
        private float mFadeIn;
        private float mFadeOut;
        /// <summary>
        /// Fraction of a fade completed per second, the reciprocal of the fade time.
        /// </summary>
        private float mFadeSpeed = 1.0f;
        /// <summary>
        /// Caller volume, already scaled by the master volume, kept so fades and setVolume can
        /// rebuild the source volume.
        /// </summary>
        private float mVolume;
        private AnimationCurve mCurve = new AnimationCurve();
        /// <summary>
        /// Reused on each custom rolloff rebuild to avoid allocating every play.
        /// </summary>
        private Keyframe[] mKeyframes = new Keyframe[4];

        private const string AudioSourceName = "Sfx";
        public SfxPlayerSlot(SfxPlayer player, GameObject parent, int index)
        {
            mParent = parent;
            mIndex = index;
            mPlayer = player;
        }
        public bool isFree()
        {
            if (mAudioSource == null)
            {
                return true;// No audio source has been created yet.
            }
            // The delay check keeps a delayed sound from being taken before it has started.
            if (!mAudioSource.isPlaying && mDelay == 0)
            {
                return true;// Sound has finished playing and is not waiting to play so this slot is free.
            }
            return false;
        }

        public bool isLooping()
        {
            if (mAudioSource != null)
            {
                // A looping source counts even while it is still waiting out its delay.
                if (mAudioSource.isPlaying || mDelay > 0)
                {
                    if (mAudioSource.loop)
                    {
                        return true;
                    }
                }                
            }
            return false;
        }

        public bool isPlaying()
        {
            if (mAudioSource != null && mAudioSource.isPlaying)
            {
                return true;
            }
            return false;
        }

        public bool isFadingOut()
        {
            return mFadeOut > 0;
        }
        public void play(SfxDefinition definition, Vector3 position, float spatialBlend, float volume, AudioFlags
            flags, float fadeTime, float delay)
        {
            // Create the audio source the first time this slot is used
            if (mAudioSource == null)
            {
                GameObject gameObject = new GameObject();
                gameObject.transform.parent = mParent.transform;
                mAudioSource = gameObject.AddComponent<AudioSource>();
                mAudioSource.playOnAwake = false;
                mAudioSource.name = AudioSourceName + mIndex;
            }

            // Apply pitch randomisation to the source.
            mAudioSource.pitch = 1.0f;
            FloatRange pitchRange = definition.getPitchRange();
            // Random pitch is only drawn when the range differs from 1 to 1; both ends are clamped
            // to 0 to 3.
            if (pitchRange.Min != 1.0f || pitchRange.Max != 1.0f)
            {
                mAudioSource.pitch = RandomGenerator.Instance.range(
                    Mathf.Clamp(pitchRange.Min, 0, 3),
                    Mathf.Clamp(pitchRange.Max, 0, 3));
            }

            // Apply volume randomisation to the source.
            float volumeVariation = 1.0f;
            FloatRange volumeVariationRange = definition.getVolumeRange();
            if (volumeVariationRange.Min != 1.0f || volumeVariationRange.Max != 1.0f)
            {
                volumeVariation = RandomGenerator.Instance.range(
                    Mathf.Clamp(volumeVariationRange.Min, 0, 3),
                    Mathf.Clamp(volumeVariationRange.Max, 0, 3));
            }

            // Stop old sound playing
            if (mAudioSource.isPlaying)
            {
                mAudioSource.Stop();
            }

            AudioClip clip = definition.Clip;
            // The main clip counts as one option, so with 2 alternatives each of the 3 clips has
            // an equal chance.
            if (definition.AlternativeClips.Length > 0)
            {
                if (definition.Clip == null)
                {
                    throw new Exception("Sound has alternative clips but no main clip");
                }
                // The upper bound is Length + 1, which only gives the main clip a share if range
                // excludes its maximum, as is usual for an integer range.
                int index = RandomGenerator.Instance.range(0, definition.AlternativeClips.Length + 1);
                if (index > 0)
                {
                    clip = definition.AlternativeClips[index - 1];
                }
            }

            // Associate the sound with the sound card
            mAudioSource.clip = clip;

            mAudioSource.outputAudioMixerGroup = definition.MixerGroup;

            if (spatialBlend > 0)
            {
                float min = definition.getRolloffRange().Min;
                float max = definition.getRolloffRange().Max;
                // The custom curve is only rebuilt when mode or distances change, because
                // rebuilding is costly and the result would be the same.
                if (definition.getRolloffMode() == AudioRolloffMode.Linear)
                {
                    mAudioSource.rolloffMode = AudioRolloffMode.Linear;
                    mAudioSource.minDistance = min;
                    mAudioSource.maxDistance = max;
                }
                else if (mAudioSource.rolloffMode != AudioRolloffMode.Custom ||
                         mAudioSource.minDistance != min ||
                         mAudioSource.maxDistance != max)
                {
                    mAudioSource.rolloffMode = AudioRolloffMode.Custom;
                    mAudioSource.minDistance = min;
                    mAudioSource.maxDistance = max;
                    float range = max - min;
                    mKeyframes[0] = new Keyframe(min, 1.0f);
                    // Curve keys at one third and two thirds of the range give a steep falloff;
                    // for min 0 and max 30 the volume is about 0.43 at 10 and 0.14 at 20.
                    mKeyframes[1] = new Keyframe(min + range * .333f, .428f);
                    mKeyframes[2] = new Keyframe(min + range * .666f, .142f);
                    mKeyframes[3] = new Keyframe(max, 0.0f);
                    mCurve.keys = mKeyframes;
                    mCurve.SmoothTangents(0, 0);
                    mCurve.SmoothTangents(1, 0);
                    mCurve.SmoothTangents(2, 0);
                    mCurve.SmoothTangents(3, 0);
                    mAudioSource.SetCustomCurve(AudioSourceCurveType.CustomRolloff, mCurve);
                }
            }

            // Start the sound at the required spatial position
            mAudioSource.spatialBlend = spatialBlend;

            // Test if the sound should be repeated
            mAudioSource.loop = (flags & AudioFlags.Loop) == 0 ? false : true;

            // Start the sound off at the correct position in the game world
            mAudioSource.transform.position = position;

            // Configure sound so it plays at the correct volume (unless required to fade in)
            mAudioSource.volume = definition.Volume * volumeVariation * volume;

            // Apply fadeIn if required
            mFadeIn = 0;
            mFadeOut = 0;
            if ((flags & AudioFlags.Fade) != 0)
            {
                mFadeIn = 1.0f;
                mAudioSource.volume = 0;
                // A fadeTime of zero gives an infinite speed, so the fade finishes on the next
                // update.
                mFadeSpeed = 1.0f / fadeTime;
            }

            // Test if the sound should be delayed before it starts
            mDelay = definition.getDelay() + delay * mPlayer.getGameSpeed();
            // An exact zero plays immediately; any positive delay waits for update to start the
            // source.
            if (mDelay == 0)
            {
                mAudioSource.Play();
            }

            // Remember we're playing this sound
            mDefinition = definition;

            // Remember sound so volume can be changed before sound has finished playing
            mVolume = volume;

            if (mAudioSource.loop)
            {
                mAudioSource.name = AudioSourceName + mIndex + " - Looping " + definition.Clip.name;
            }
        }
        public void stop(AudioFlags flags, float fadeTime = 1.0f)
        {
            if ((flags & AudioFlags.Fade) != 0 && mFadeIn < 1.0f)
            {
                // Works out what volume the sfx should be at when it finishes to ensure sounds
                // fade out from the point they are at when the fade was requested.
                mFadeOut = 1.0f - mFadeIn;

                mFadeIn = 0f;
                // Clearing the delay also makes a sound that never started count as free once the
                // fade ends.
                mDelay = 0f;

                // Time to fade
                mFadeSpeed = 1.0f / fadeTime;
            }
            else
            {
                // Stop the sound from playing immediately
                stopPlaying();
            }
        }
        /// <summary>
        /// Resets bookkeeping only; the audio source is left playing if it still is.
        /// </summary>
        public void clear()
        {
            mDelay = 0;
            mFadeIn = 0;
            mFadeOut = 0;
            mFadeSpeed = 1.0f;
            mVolume = 0;
            mDefinition = null;
        }
        public AudioClip getClip()
        {
            // Throws if the slot has never played, because the source is only created on first
            // play.
            if (mAudioSource.isPlaying)
            {
                return mAudioSource.clip;
            }
            return null;
        }
        public SfxDefinition getDefinition()
        {
            return mDefinition;
        }
        public void update(float timeStep)
        {
            // Update sfx only if handle is valid
            if (mDefinition != null)
            {
                // Is sound being delayed
                if (mDelay > 0)
                {
                    // Delay drains faster at higher game speed, so delays follow game time.
                    mDelay -= timeStep * mPlayer.getGameSpeed();
                    if (mDelay <= 0)
                    {
                        mDelay = 0;
                        mAudioSource.Play();
                    }
                }

                // Are we waiting to finish delaying before we can fade in?
                if (mDelay <= 0)
                {
                    // Is this a sound fading in?
                    if (mFadeIn > 0)
                    {
                        mFadeIn -= timeStep * mFadeSpeed;
                        if (mFadeIn < 0) mFadeIn = 0;
                        mAudioSource.volume = (1 - mFadeIn) * mVolume * mDefinition.Volume;
                    }
                }

                // Is this a sound that was requested to fade out?
                if (mFadeOut > 0)
                {
                    // Yes, so fade the sound out
                    mFadeOut -= timeStep * mFadeSpeed;
                    // The volume is written before the negative check, so the last step may
                    // briefly set a negative volume before the stop.
                    mAudioSource.volume = mFadeOut * mVolume * mDefinition.Volume;
                    if (mFadeOut <= 0)
                    {
                        mFadeOut = 0;
                        stopPlaying();
                    }
                }
            }
        }
        /// <summary>
        /// Also resets the source name so looping labels don't stay on a free slot.
        /// </summary>
        private void stopPlaying()
        {
            // Test for sound still playing (maybe it finished)
            if (mAudioSource.isPlaying)
            {
                mAudioSource.Stop();
            }
            // In either case the slot is free to use for another sound now.
            clear();
            mAudioSource.name = AudioSourceName + mIndex;
        }
        public void setVolume(float volume)
        {
            mVolume = volume;
            // Throws if the slot holds no definition; a sound fading out is overwritten back to
            // the fade-in formula.
            mAudioSource.volume = (1 - mFadeIn) * mVolume * mDefinition.Volume;
        }
    }

}
