/*
 * Holds the settings shared by every living creature type: movement, ageing, reproduction, combat
 * and the resources left after death. load reads them into a private State from the definition
 * file. It rejects an adult age that is not below the old age and supplies default byproducts when
 * the file gives none. getAge maps a year count to an Age band using those thresholds. The decay
 * times are virtual so that subclasses can replace them.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
    /// <summary>
    /// Count is not a real age. AnimalType.load and AnimationVariants.addToComponent use it as a
    /// "no specific age" value, and placing it last keeps Young, Adult and Old at 0, 1 and 2 for
    /// index arithmetic.
    /// </summary>
    public enum Age {
        Young,
        Adult,
        Old,
        Count
    }

    public abstract class BeingType : PhysicalEntityType {

        private State mState = new State();
        
        public BeingType() : base() {
        }
        
        /// <summary>
        /// base.load runs first, and then the same file is read again into this type's State.
        /// </summary>
        public override void load(string path) {
            base.load(path);
            Deserializer.deserializePath(path, mState);
            // Equal values also throw; the defaults of 16 and 40 pass this check.
            if (mState.AdultYearsOld >= mState.OldYearsOld) {
                throw new Exception("Being: " + this + ", has old age less or equals adult age, adult: " + mState.AdultYearsOld + " - old: " + mState.OldYearsOld);
            }
            // The State constructor leaves Byproducts null, so null here means the file gave none.
            // Every such type then gets the same fallback of 5 raw_meat, 3 raw_skin and 1 bone.
            if (mState.Byproducts == null) {
                mState.Byproducts = new EntityAmounts(new EntityAmount[] { new EntityAmount("raw_meat", 5), new EntityAmount("raw_skin", 3), new EntityAmount("bone", 1) } );
            }
        }

        public float getMoveSpeed() {
            return mState.MoveSpeed;
        }
        
        public float getSprintSpeed() {
            return mState.SprintSpeed;
        }
        
        public float getStaminaTime() {
            return mState.StaminaTime;
        }

        public EntityAmounts getByproducts() {
            return mState.Byproducts;
        }
        
        public int getAdultYearsOld() {
            return mState.AdultYearsOld;
        }
        
        public int getOldYearsOld() {
            return mState.OldYearsOld;
        }
        
        public int getDeathYearsOld() {
            return mState.DeathYearsOld;
        }
        
        public float getPregnancyChance() {
            return mState.PregnancyChance;
        }
        
        public TimeValue getGestationTime() {
            return mState.GestationTime;
        }
    
        public float getOldDeathChance() {
            return mState.OldDeathChance;
        }
        
        public float getDodgeChance() {
            return mState.DodgeChance;
        }
        
        public override SelectionMode getSelectionMode() {
            return SelectionMode.Simple;
        }

        /// <summary>
        /// The base value is 1800 seconds; AnimalType overrides it with a diet-based value.
        /// </summary>
        public virtual float getNutritionDecayTime() {
        	return 30 * 60f; 
        }

        /// <summary>
        /// Returns 1500 seconds unless a subclass overrides it.
        /// </summary>
        public virtual float getHydrationDecayTime() {
        	return 25 * 60f;
        }
        
        public int getMinOffspring() {
            return mState.MinOffspring;
        }
        
        public int getMaxOffspring() {
            return mState.MaxOffspring;
        }
        
        public float getAttackPeriod() {
            return mState.AttackPeriod;
        }
        
        public float getAttackHitTime() {
            return mState.AttackHitTime;
        }
        
        public int getFemaleRatio() {
            return mState.FemaleRatio;
        }
        
        /// <summary>
        /// Creatures flagged LargeParticles get the large blood spray, and the same flag selects
        /// the large ripples in getWaterRippleParticles.
        /// </summary>
        public override GameObject getImpactParticles() {
        	if (hasAnyFlag(EntityFlags.LargeParticles)) {
	        	return GlobalResources.getParticles(GlobalParticles.BloodSprayLarge);
	        }
	        return GlobalResources.getParticles(GlobalParticles.BloodSpray);
        }
        
        public GameObject getWaterRippleParticles() {
        	if (hasAnyFlag(EntityFlags.LargeParticles)) {
	        	return GlobalResources.getParticles(GlobalParticles.WaterRipplesLarge);
	        }
	        return GlobalResources.getParticles(GlobalParticles.WaterRipples);
        }
        
        public float getKnockBackChance() {
            return mState.KnockBackChance;
        }

	    /// <summary>
	    /// Both thresholds fall in the adult band. With the defaults 16 and 40, ages 0 to 15 are
	    /// Young, 16 to 40 are Adult, and 41 and above are Old. DeathYearsOld is not consulted
	    /// here.
	    /// </summary>
	    public Age getAge(int yearsOld) {
            if (yearsOld < mState.AdultYearsOld) {
	            return Age.Young;
	        }
	        if (yearsOld > mState.OldYearsOld) {
	            return Age.Old;
	        }
	        return Age.Adult;
        }

        /// <summary>
        /// These defaults apply to any field the definition file leaves out.
        /// </summary>
        private class State {
            public EntityAmounts Byproducts;

            public float MoveSpeed;
            public float SprintSpeed;
            public float StaminaTime;
            public float DodgeChance;

            public int AdultYearsOld;
            public int OldYearsOld;
            public int DeathYearsOld;

            public float PregnancyChance;
            public TimeValue GestationTime;
            public float OldDeathChance;
            
            public int MinOffspring;
            public int MaxOffspring;
            
            public float AttackPeriod;
            public float AttackHitTime = 1;
            public float KnockBackChance;
            
            public int FemaleRatio = 1;

            public State() {
                MoveSpeed = 1f;
                SprintSpeed = 4f;
                Byproducts = null;
                StaminaTime = 60;
                AdultYearsOld = 16;
                OldYearsOld = 40;
                DeathYearsOld = 65;
                PregnancyChance = .75f;
                OldDeathChance = .333f;
                DodgeChance = 0;
                MinOffspring = 1;
                MaxOffspring = 1;
                AttackPeriod = 1.5f;
                AttackHitTime = 1f;
                // The default of 0.5 game years is stored by TimeValue as 2400 seconds.
                GestationTime = new TimeValue(.5f, TimeUnit.GameYear);
            }
        }
    }
}
