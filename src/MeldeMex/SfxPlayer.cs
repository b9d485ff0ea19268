using UnityEngine;
using UnityEngine.Audio;

namespace MeldeMex
{
    /// <summary>
    /// @class SfxPlayer
    /// 
    /// Versatile class responsible for playing sfx as well as fading sounds.
    /// 
    /// </summary>
    public class SfxPlayer : Singleton<SfxPlayer>
    {
        /// <summary>
        /// Only read by play3D for the distance cull, so setCamera must be called before any 3D
        /// sound is requested.
        /// </summary>
        private Camera mCamera;
        private GameObject mParentObject;
        /// <summary>
        /// Slots are created once in the constructor and reused; a slot index doubles as the handle
        /// returned to callers.
        /// </summary>
        private SfxPlayerSlot[] mSlots = new SfxPlayerSlot[Slots];
        private float mGameSpeed = 1.0f;
        /// <summary>
        /// Master volume multiplied into every sound started, and into per-slot volume changes.
        /// </summary>
        private float mVolume;

        public const int Slots = 32;
        public const int InvalidId = -1;

        /// <summary>
        /// Constructs an instance of the Sfx Manager.
        /// </summary>
        public SfxPlayer()
        {
            // The shared parent is made before any slot so every slot's audio source ends up under
            // one object.
            GameObject parent = getAudioSourcesParent();
            int slots = mSlots.Length;
            for (int slotIndex = 0; slotIndex < slots; slotIndex++)
            {
                mSlots[slotIndex] = new SfxPlayerSlot(this, parent, slotIndex);
            }
        }
        /// <summary>
        /// Returns the slot index used, or InvalidId when the instance limit is hit or no slot can
        /// be taken.
        /// </summary>
        private int play(SfxDefinition sfxDefinition, Vector3 position, float spatialBlend, float volume, AudioFlags
        flags, float fadeTime, float delay)
        {
            // Are there too many instances of this sound already?
            if (countInstances(sfxDefinition) >= sfxDefinition.MaxInstances)
            {
                // Yes ... so we will not play it
                return InvalidId;
            }

            //
            // We want to play this sound now, but we may have to stop other sounds to release
            // the resources required to allow it to play.
            //
            // Is there a free slot for this sound?
            int sfxSlots = mSlots.Length;
            // The first free slot wins, so low indices are reused first.
            for (int sfxIndex = 0; sfxIndex < sfxSlots; sfxIndex++)
            {
                // A slot that is waiting out a delay is not free, even though its source is not
                // yet playing.
                if (mSlots[sfxIndex].isFree())
                {
                    // Found a free slot, stop this sound playing and start a new one
                    mSlots[sfxIndex].play(sfxDefinition, position, spatialBlend, mVolume, flags, fadeTime, delay);
                    return sfxIndex;
                }
            }

            //
            // There are no free slots ... so we find a non-looping sound with the lowest priority,
            // stop that sound and start this new sound.
            //

            // Start to search for a sound we can stop ... all looping sounds are excluded from the search.
            int sfxIndexToStop = InvalidId;
            // Starting at int.MaxValue lets any real priority replace it; on equal priority the
            // lower index is kept because the test is strictly less than.
            int priorityOfSfxToStop = int.MaxValue;
            for (int sfxIndex = 0; sfxIndex < sfxSlots; sfxIndex++)
            {
                // We can't stop looping sounds (bgm)
                if (!mSlots[sfxIndex].isLooping())
                {
                    // Test priority
                    SfxDefinition definition = mSlots[sfxIndex].getDefinition();
                    // Slots never used or already cleared have no definition and are skipped as
                    // eviction candidates.
                    if (definition != null)
                    {
                        int priority = mSlots[sfxIndex].getDefinition().getPriority();
                        if (priority < priorityOfSfxToStop)
                        {
                            sfxIndexToStop = sfxIndex;
                            priorityOfSfxToStop = priority;
                        }
                    }
                }
            }

            // Was a winner found?
            if (sfxIndexToStop != InvalidId)
            {
                // We have a winner, stop it playing and play the new sound
                mSlots[sfxIndexToStop].play(sfxDefinition, position, spatialBlend, mVolume, flags, fadeTime, delay);
                // The evicted slot's old sound is stopped inside the slot's play call.
                return sfxIndexToStop;
            }

            // No slot was able to be freed, we won't play this sound
            return InvalidId;
        }
        /// <summary>
        /// Plays with spatial blend 0, so the position is ignored and no rolloff curve is built.
        /// </summary>
        public int play2D(SfxDefinition sfxDefinition, AudioFlags flags = AudioFlags.None, float fadeTime = 1.0f, float delay = 0.0f)
        {
            // If this sfx definition isn't valid simply ignore the call to play it
            if (sfxDefinition == null || sfxDefinition.Clip == null)
            {
                return InvalidId;
            }

            // Play sound
            return play(sfxDefinition, Constants.Vector3Zero, 0, mVolume, flags, fadeTime, delay);
        }

        /// <summary>
        /// Plays a Sfx.
        /// </summary>
        /// <param name="sfxDefinition">Sfx Definition to play.</param>
        /// <param name="position">Position in the game world to play the sound.</param>
        /// <returns>Slot ID for the playing sfx.</returns>
        public int play3D(SfxDefinition sfxDefinition, Vector3 position, AudioFlags flags = AudioFlags.None,
            float fadeTime = 1.0f, float delay = 0.0f)
        {
            // If this sfx definition isn't valid simply ignore the call to play it
            if (sfxDefinition == null || sfxDefinition.Clip == null)
            {
                return InvalidId;
            }

            // Ignore the sfx request if it is too far away - looping sound effects are always played
            float rolloffRadius = sfxDefinition.getRolloffRange().Max;
            // Comparing squared distances avoids a square root; for example a rolloff max of 20
            // accepts sounds closer than 400 squared units.
            if ((flags & AudioFlags.Loop) != 0 ||
                (position - mCamera.transform.position).sqrMagnitude < rolloffRadius * rolloffRadius)
            {
                // Play sound
                return play(sfxDefinition, position, 1, mVolume, flags, fadeTime, delay);
            }

            return InvalidId;
        }

        /// <summary>
        /// Stops a Sfx.
        /// </summary>
        /// <param name="slotIndex">Handle to the slot to stop.</param>
        public void stop(int slotIndex, AudioFlags flags = AudioFlags.None, float fadeTime = 1.0f)
        {
            // Lets callers pass a failed play result straight back without checking it.
            if (slotIndex != InvalidId)
            {
                mSlots[slotIndex].stop(flags, fadeTime);
            }
        }

        /// <summary>
        /// Throws if the slot holds no sound; the given volume is scaled by the master volume.
        /// </summary>
        public void setVolume(int slotIndex, float volume)
        {
            if (mSlots[slotIndex].getDefinition() == null)
            {
                throw new GameException("Slot has no sound: " + slotIndex);
            }
            mSlots[slotIndex].setVolume(mVolume * volume);
        }

        public bool isSlotPlaying(int slotIndex, SfxDefinition definition)
        {
            // Checking the definition too guards against a handle whose slot has since been taken
            // by another sound.
            return mSlots[slotIndex].isPlaying() && mSlots[slotIndex].getDefinition() == definition;
        }

        /// <summary>
        /// Counts the number of instances playing a particular sfx.
        /// </summary>
        /// <param name="sfxDefinition">Sfx to look for.</param>
        /// <returns>Number of instances of that Sfx playing.</returns>
        private int countInstances(SfxDefinition sfxDefinition)
        {
            // Count the number of sources playing the sfx
            int sfxSlots = mSlots.Length;
            // Sounds fading out are not counted, so a new instance may start while an old one
            // fades.
            int instanceCount = 0;
            for (int sfxSlot = 0; sfxSlot < sfxSlots; sfxSlot++)
            {
                // Is this a source that is in use and playing the sound we're interested in?
                SfxPlayerSlot slot = mSlots[sfxSlot];
                if (slot.isPlaying() &&
                    slot.getDefinition() == sfxDefinition &&
                    !slot.isFadingOut())
                {
                    instanceCount++;
                }
            }
            return instanceCount;
        }
        public void setVolume(float volume)
        {
            mVolume = volume;
        }
        /// <summary>
        /// Looping sounds fade over one second; other sounds only have their state cleared, without
        /// calling Stop.
        /// </summary>
        public void stopAllLoopingSounds()
        {
            int slots = mSlots.Length;
            for (int slot = 0; slot < slots; slot++)
            {
                if (mSlots[slot].isLooping())
                {
                    mSlots[slot].stop(AudioFlags.Fade, 1.0f);
                }
                else if (!mSlots[slot].isFree())
                {
                    mSlots[slot].clear();
                }
            }
        }
        public void onTimeScaleChanged(float gameSpeed)
        {
            // Scales delay countdowns in the slots; it is not applied to pitch.
            mGameSpeed = gameSpeed;
        }
        public float getGameSpeed()
        {
            return mGameSpeed;
        }
        /// <summary>
        /// Updates the Sfx Player.
        /// </summary>
        /// <param name="timeStep">Delta time since the last update.</param>
        public void update(float timeStep)
        {
            for (int slot = 0; slot < mSlots.Length; slot++)
            {
                mSlots[slot].update(timeStep);
            }
        }
        /// <summary>
        /// Created lazily and once; later calls return the same object.
        /// </summary>
        public GameObject getAudioSourcesParent()
        {
            if (mParentObject == null)
            {
                mParentObject = new GameObject();
                mParentObject.name = "AudioSources";
            }
            return mParentObject;
        }
        public void setCamera(Camera camera)
        {
            mCamera = camera;
        }
    }
}
