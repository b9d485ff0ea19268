/*
 * Drives a Unity legacy Animation component for one physical entity, picking clips at random from
 * the entity's clip lists for an animation type. play records the request and marks it pending,
 * and the next update starts it through playAnimation and playClip. Those two cross-fade to the
 * chosen clip, with its speed scaled by the time manager and the entity's per-type scale. For
 * looping animations with several clips or a sound, update counts down the clip length. When the
 * countdown runs out it replays the sound and, if there are several clips, picks another one.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{

    public class AnimationPlayer
    {
        private WrapMode        mWrapMode = WrapMode.Loop;

        public const float      DefaultInterpolationTime = 0.2f;

        private SfxDefinition3D mCurrentAnimationSound;
        private float           mCurrentAnimationTime;
        private float           mInterpolationTime;
        private bool            mTimedEvents;
        private bool            mPendingAnimation; // Delay the playing of an animation, so that we receive the update of the entity model first
        private AnimationType   mAnimationType;
        private AnimationClip[] mClips;
        private AnimationClip   mClip;
        private PhysicalEntity  mEntity;
        private Animation       mAnimation;
        private AnimationFlags  mFlags;

        public AnimationPlayer(PhysicalEntity entity, Animation animation)
        {
            mEntity = entity;
            mAnimation = animation;
            // Only playClip and playLastFrame start clips, and renderer-based culling stops
            // evaluation while the entity is not visible.
            mAnimation.playAutomatically = false;
            mAnimation.cullingType = AnimationCullingType.BasedOnRenderers;
        }

        public void play(AnimationType animationType, WrapMode wrapMode, float interpolationTime = DefaultInterpolationTime, AnimationFlags flags = AnimationFlags.None, SfxDefinition3D sound = null)
        {
            // AnimationType.Count serves as the "no secondary type" marker that the other overload
            // checks.
            play(animationType, AnimationType.Count, wrapMode, interpolationTime, flags, sound);
        }

        public void play(AnimationType animationType, AnimationType secondaryAnimationType, WrapMode wrapMode, float interpolationTime = DefaultInterpolationTime, AnimationFlags flags = AnimationFlags.None, SfxDefinition3D sound = null)
        {
            mAnimationType = animationType;
            mCurrentAnimationTime = 0;
            mWrapMode = wrapMode;
            mFlags = flags;
            List<AnimationClip> anims = null;
            mClips = null;
            mPendingAnimation = false;
            var clips = mEntity.getAnimations(animationType);
            // The secondary type's clips are appended only when the primary type has clips. If it
            // has none, mClips stays null, nothing becomes pending, and only a warning is logged.
            if (clips != null && clips.Length > 0)
            {
                anims = new List<AnimationClip>(mEntity.getAnimations(animationType));
                if (anims != null && secondaryAnimationType != AnimationType.Count)
                {
                    anims.AddRange(mEntity.getAnimations(secondaryAnimationType));
                }
                mClips = anims.ToArray();
            }
            mTimedEvents = false;
            mCurrentAnimationSound = sound;
            mInterpolationTime = interpolationTime;
            // Nothing plays yet; update calls playAnimation on its next call.
            if (mClips != null)
            {
                mPendingAnimation = true;
            }
            else
            {
                Debug.LogWarning("Missing animation '" + animationType + "' for entity: " + mEntity.getName());
            }
        }

        /// <summary>
        /// Puts the new type's clips ahead of the current ones, so both take part in later random
        /// picks. AddRange needs mClips to be non-null, meaning a play that found clips must come
        /// first.
        /// </summary>
        public void addClips(AnimationType animationType)
        {
            var anims = new List<AnimationClip>(mEntity.getAnimations(animationType));
            anims.AddRange(mClips);
            mClips = anims.ToArray();
        }

        public void stop()
        {
            // Count marks that no animation type is active.
            mAnimationType = AnimationType.Count;
            mCurrentAnimationTime = 0;
            mClips = null;
            mPendingAnimation = false;
            mTimedEvents = false;
            mCurrentAnimationSound = null;
            if (mAnimation != null) mAnimation.Stop();
        }

        /// <summary>
        /// Forces the animation to jump to its last frame
        /// </summary>
        public void playLastFrame(AnimationType animation)
        {
            if (mAnimation != null)
            {
                // Reads clips from the entity type rather than the entity. Clamping at normalized
                // time 1 holds the final pose instead of looping back.
                AnimationClip[] clips = mEntity.getPhysicalEntityType().getAnimations(animation);
                if (clips == null || clips.Length == 0) throw new System.Exception("Model for " + mEntity + " has no clips");
                AnimationClip clip = clips[RandomGenerator.Instance.range(0, clips.Length)];
                AnimationState state = mAnimation[clip.name];
                if (state != null)
                {
                    state.wrapMode = WrapMode.ClampForever;
                    state.normalizedTime = 1.0f;
                    mAnimation.Play(clip.name);
                }
            }
        }

        /// <summary>
        /// Returns the greatest length among the type's default clips that exist on the component.
        /// It returns 0 when there is no component or none match.
        /// </summary>
        public float getLongestVariant(AnimationType animation)
        {
            if (mAnimation == null) return 0;
            var anim_variants = mEntity.getPhysicalEntityType().getAnimations();
            var regular_clips = anim_variants[(int)animation].getDefaultAnimations();
            float time = 0;
            for (int clip = 0; clip < regular_clips.Length; ++clip)
            {
                var state = mAnimation[regular_clips[clip].name];
                if (state != null && state.length > time) time = state.length;
            }
            return time;
        }

        public float getAnimationTime(AnimationType animation)
        {
            // The state name is the entity type id, an underscore, then the converted type name. A
            // missing state yields 0.
            string anim_name = mEntity.getEntityType().getId() + "_" + Util.camelCaseToLowerCase(animation.ToString());
            if (mAnimation[anim_name] != null)
            {
                return mAnimation[anim_name].length;
            }
            else
            {
                return 0;
            }
        }

        public void onTimeScaleChanged(float timeScale)
        {
            if (mAnimation != null)
            {
                // Every state gets the same speed formula as playClip, using the current type's
                // scale.
                foreach (AnimationState state in mAnimation)
                {
                    state.speed = TimeManager.CurrentInstance.getPartialTimeScale() * mEntity.getAnimationSpeedScale(mAnimationType);
                }
            }
        }

        public void update(float timeStep)
        {
            if (mPendingAnimation)
            {
                playAnimation();
                mPendingAnimation = false;
            }
            // Steps with no time progress are skipped. The countdown itself uses Time.deltaTime
            // scaled by the partial time scale rather than timeStep.
            if (mTimedEvents && timeStep > 0)
            {
                mCurrentAnimationTime -= Time.deltaTime * TimeManager.CurrentInstance.getPartialTimeScale();
                if (mCurrentAnimationTime <= 0)
                {
                    if (mCurrentAnimationSound != null)
                    {
                        SfxPlayer.Instance.play3D(mCurrentAnimationSound, mEntity.getPosition());
                    }
                    // With a single clip, Unity's loop keeps it running, so only the sound is
                    // retriggered.
                    if (mClips.Length > 1f)
                    {
                        mClip = mClips[RandomGenerator.Instance.range(0, mClips.Length)];
                        playClip(mClip, mWrapMode, mAnimationType);
                    }
                    // Adding rather than assigning keeps any overshoot. For example, -0.05 plus a
                    // 2 s clip gives 1.95.
                    mCurrentAnimationTime += mClip.length;
                }
            }
        }

        private void playAnimation()
        {
            if (mClips == null) throw new System.Exception("Clips are null in animation:" + mAnimationType + ", in entity " + mEntity);
            mClip = mClips[RandomGenerator.Instance.range(0, mClips.Length)];
            if (mClip == null) throw new System.Exception("Clip is null in animation:" + mAnimationType + ", in entity " + mEntity);
            // When no sound was passed, one may come from the audio list keyed by the clip name.
            if (mCurrentAnimationSound == null) mCurrentAnimationSound = AudioListGameAnimations.Instance.getDefinition(mClip.name);
            // Timed events run only for looping playback that has more than one clip or a sound.
            // Otherwise update does nothing after the start.
            mTimedEvents = (mWrapMode == WrapMode.Loop && (mClips.Length > 1 || mCurrentAnimationSound != null));
            if (mCurrentAnimationSound != null)
            {
                SfxPlayer.Instance.play3D(mCurrentAnimationSound, mEntity.getPosition());
                if (mWrapMode == WrapMode.Loop)
                {
                    // The countdown starts at the first clip's length. Without a sound it stays 0,
                    // so the first update tick switches clip immediately.
                    mCurrentAnimationTime = mClip.length;
                }
            }
            playClip(mClip, mWrapMode, mAnimationType);
        }

        private void playClip(AnimationClip clip, WrapMode wrapMode, AnimationType animationType)
        {
            if (mAnimation == null) throw new GameException("Animation object is null in " + this + ", playing animation: " + animationType);
            var state = mAnimation[clip.name];
            if (state != null)
            {
                // The RandomomizeStart flag starts the clip at a random phase instead of the
                // beginning.
                state.normalizedTime =  (mFlags & AnimationFlags.RandomomizeStart) != 0 ? RandomGenerator.Instance.range01() : 0.0f;
                state.wrapMode = wrapMode;
                state.speed = TimeManager.CurrentInstance.getPartialTimeScale() * mEntity.getAnimationSpeedScale(animationType);
                // The fade is shortened for speeds above 1, so 0.2 s at speed 4 becomes 0.05 s.
                // Speeds below 1 keep the full fade time.
                mAnimation.CrossFade(mClip.name, mInterpolationTime / Mathf.Max(1, state.speed));
            }
            else
            {
                Debug.LogWarning("Could not find animation: " + mClip.name + ", in entity: " + this);
            }
        }

        /// <summary>
        /// Accepts null. A later playClip then throws, while stop and playLastFrame skip the
        /// component.
        /// </summary>
        public void setAnimation(Animation animation)
        {
            mAnimation = animation;
            if (mAnimation != null)
            {
                mAnimation.playAutomatically = false;
                mAnimation.cullingType = AnimationCullingType.BasedOnRenderers;
            }
        }
    }

}
