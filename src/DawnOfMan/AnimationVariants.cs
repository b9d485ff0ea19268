/*
 * Holds one animal's animation clip sets for three variants: default, female and young. The female
 * and young sets fall back to the default set when they are not supplied. getAnimations and
 * addToComponent pick a set by age first and gender second, so a young female gets the young
 * clips.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {

	public class AnimationVariants {
		
		private AnimationClip[] mDefaultAnimations;
		private AnimationClip[] mFemaleAnimations;
		private AnimationClip[] mYoungAnimations;
	
		/// <summary>
		/// After construction, the female and young fields point at the default array whenever
		/// their own array was null or empty.
		/// </summary>
		public AnimationVariants(AnimationClip[] defaultAnimations, AnimationClip[] femaleAnimations, AnimationClip[] youngAnimations) {
			mDefaultAnimations = defaultAnimations;
			mFemaleAnimations = femaleAnimations;
			mYoungAnimations = youngAnimations;
			if (femaleAnimations == null || femaleAnimations.Length == 0) {
				mFemaleAnimations = defaultAnimations;
			}
			if (youngAnimations == null || youngAnimations.Length == 0) {
				mYoungAnimations = defaultAnimations;
			}
		}
	
		/// <summary>
		/// Returns null only when the selection ends at an empty default set.
		/// </summary>
		public AnimationClip[] getAnimations(Age age, Gender gender) {
			RandomGenerator randomGenerator = Singleton<RandomGenerator>.Instance;
			if (age == Age.Young && mYoungAnimations.Length > 0) {
				return mYoungAnimations;
			}
			if (gender == Gender.Female && mFemaleAnimations.Length > 0) {
				return mFemaleAnimations;
			}
			if (mDefaultAnimations.Length > 0) {
				return mDefaultAnimations;
			}
			return null;
		}
		
		/// <summary>
		/// With the default Age.Count and Gender.Count the default set is used. Each clip is
		/// registered on the Animation under its own name.
		/// </summary>
		public void addToComponent(Animation animation, Age age = Age.Count, Gender gender = Gender.Count) {
            AnimationClip[] currentAnimations = mDefaultAnimations;
            if (age == Age.Young) {
	            currentAnimations = mYoungAnimations;
            } else if (gender == Gender.Female) {
	            currentAnimations = mFemaleAnimations;
            }
            for (int i = 0; i < currentAnimations.Length; ++i) {
	            animation.AddClip(currentAnimations[i], currentAnimations[i].name);
	        }
        }
        
        public AnimationClip[] getDefaultAnimations() {
        	return mDefaultAnimations;
        }
	}
}
