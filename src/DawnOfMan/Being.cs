/*
 * Provides the shared life cycle of living creatures, from initial age and gender choice through
 * per-tick simulation to death and carcass extraction. All persistent per-being data sits in a
 * nested BeingSaveState that is chained into the physical entity's save state, so age, stats,
 * conditions, attackers and the current BeingState are kept together. Behaviour runs through one
 * BeingState object at a time: setState checks, ends and destroys the old state before
 * initialising the new one, and most movement, attack and query methods just wrap it. tick drives
 * stat decay, temperature, attacker pruning, aging, pregnancy and condition timers, and turns
 * depleted stats or a recorded killer into triggerDeath. init expects initState to have already
 * set Age and BeingState, because it reads the age to derive speeds and binds the stored state.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Subclasses supply cold protection, efficiency ratio, subtitle text and combat distance,
    /// which feed the temperature model, the moving animation choice and the disengage distance.
    /// </summary>
    public abstract class Being : PhysicalEntity
    {
        /// <summary>
        /// Returned by getSubtitle; only updateSubtitle in subclasses writes it, and switchAge
        /// calls updateSubtitle after every age change.
        /// </summary>
        protected string mSubtitle;
        /// <summary>
        /// These three values are derived in init from the BeingType and the current age band, not
        /// saved, so they are recomputed whenever init runs.
        /// </summary>
        private float mMoveSpeed;
        private float mSprintSpeed;
        private float mStaminaTime;
        /// <summary>
        /// Created in the constructor through addStat; the update code still checks each one for
        /// null and isEnabled before use.
        /// </summary>
        protected Stat mHydration;
        protected Stat mNutrition;
        protected Stat mHealth;
        protected Stat mTemperature;
        protected Stat mStamina;
        /// <summary>
        /// Fetched from the EntityManager in init; runAi, getAiRule and findAiRule read it and so
        /// need init to have run first.
        /// </summary>
        private AiRuleList mAiRules;
        /// <summary>
        /// Two goAttack overloads pass this value to BeingStateMoving in the action-distance
        /// argument.
        /// </summary>
        protected const float AlertTime = 30.0f;
        /// <summary>
        /// calculateBoundingVolume looks for a child with this name under the bone before creating
        /// one, so repeated calls reuse one anchor.
        /// </summary>
        protected const string BoundingVolumeAnchorName = "BoundingVolumeAnchor";
        public abstract int getColdProtection();
        public abstract float getEfficiencyRatio();
        public abstract void updateSubtitle();
        public abstract float getCombatDistance();
        /// <summary>
        /// Holds all saved per-being data; the constructor links it into the base save state as its
        /// DerivedState.
        /// </summary>
        protected BeingSaveState mBeingSaveState = new BeingSaveState();

        public Being()
        {
            // Stats are added in this order, so the base stat list that onDeath zeroes and
            // calculateWarningSign scans starts with Health. Stamina is the only stat added
            // without a warning sign argument.
            mPhysicalEntitySaveState.DerivedState = mBeingSaveState;
            mHealth = addStat(StatType.Health, Icon.Health, WarningSign.Health);
            mNutrition = addStat(StatType.Nutrition, Icon.Food, WarningSign.Nutrition);
            mHydration = addStat(StatType.Hydration, Icon.Water, WarningSign.Hydration);
            mTemperature = addStat(StatType.Temperature, Icon.Temperature, WarningSign.Temperature);
            mStamina = addStat(StatType.Stamina, Icon.Stamina);
        }

        //---------------------------------------------------------
        public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
        {
            RandomGenerator random = Singleton<RandomGenerator>.Instance;
            // An explicit YearsOld wins and the age band is derived from it by the type. Otherwise
            // an explicit age is used, and Age.Count asks for a random band.
            mBeingSaveState.YearsOld = parameters.getYearsOld();
            if(mBeingSaveState.YearsOld > 0)
            {
                mBeingSaveState.Age = ((BeingType)entityType).getAge(mBeingSaveState.YearsOld);
            }
            else
            {
                Age age = parameters.getAge();
                if(age == Age.Count)
                { // randomize
                    // Values up to 2 give Young, 3 or 4 give Adult, and anything higher gives Old.
                    int value = random.range(0, 6);
                    if(value <= 2)
                    {
                        age = Age.Young;
                    }
                    else if(value <= 4)
                    {
                        age = Age.Adult;
                    }
                    else
                    {
                        age = Age.Old;
                    }
                }
                mBeingSaveState.Age = age;
            }

            Gender gender = parameters.getGender();
            // Gender.Count asks for a random choice: a draw from range(femaleRatio + 1) that is
            // below femaleRatio gives Female, so a larger ratio makes females more likely.
            if(gender == Gender.Count)
            {
                BeingType beingType = (BeingType)entityType;
                int femaleRatio = beingType.getFemaleRatio();
                if(random.range(femaleRatio + 1) < femaleRatio)
                {
                    gender = Gender.Female;
                }
                else
                {
                    gender = Gender.Male;
                }
            }
            mBeingSaveState.Gender = gender;

            base.initState(entityId, entityType, parameters);
            // The idle state is stored directly rather than through setState, so no checkState
            // validation, init or onFirstInit happens here; init later binds the state with
            // BeingState.init.
            mBeingSaveState.BeingState = BeingStateIdle.create();
            // The first wander countdown lies between 0 and 25 seconds; tick only decreases it
            // while the being is idle.
            mBeingSaveState.WanderTime = Singleton<RandomGenerator>.Instance.range(0.0f, 25.0f);
        }

        //---------------------------------------------------------
        public override void init()
        {
            mAiRules = TransientSingleton<EntityManager>.CurrentInstance.getAiRules(this);
            // Base initialisation runs after the rule list is fetched, and the stored state is
            // bound to this being only after that.
            base.init();
            mBeingSaveState.BeingState.init(this);

            BeingType beingType = getBeingType();
            mMoveSpeed = beingType.getMoveSpeed();
            mSprintSpeed = beingType.getSprintSpeed();
            // Sprint speed is scaled by age band, Young ×0.666 and Old ×0.75, with Adult
            // unchanged: a type sprint speed of 6 becomes about 4.0 for a young being and 4.5 for
            // an old one. Move speed is not scaled.
            if(mBeingSaveState.Age == Age.Young)
            {
                mSprintSpeed *= 0.666f;
            }
            if(mBeingSaveState.Age == Age.Old)
            {
                mSprintSpeed *= 0.75f;
            }
            mStaminaTime = beingType.getStaminaTime();
            // Stamina time is halved for Young and cut to 75% for Old: a type value of 40 becomes
            // 20 and 30.
            if(mBeingSaveState.Age == Age.Young)
            {
                mStaminaTime *= 0.5f;
            }
            if(mBeingSaveState.Age == Age.Old)
            {
                mStaminaTime *= 0.75f;
            }
        }

        //---------------------------------------------------------
        public override void update(float timeStep)
        {
            base.update(timeStep);
            // update only forwards the step to the current state; stat, age and condition rules
            // run in tick.
            mBeingSaveState.BeingState.update(timeStep);
        }

        //---------------------------------------------------------
        public override void tick(float timeStep)
        {
            base.tick(timeStep);
            mBeingSaveState.BeingState.tick(timeStep);

            // -1 marks a being never blocked; setBlocked resets it to 0, after which each tick
            // adds to it so wasBlockedRecently can test its 4-second window.
            if(mBeingSaveState.TimeSinceBlock != -1.0f)
            {
                mBeingSaveState.TimeSinceBlock += timeStep;
            }

            if(isAlive())
            {
                // Wander time runs down only while idle, so moving or working does not use it up.
                if(mBeingSaveState.BeingState is BeingStateIdle)
                {
                    mBeingSaveState.WanderTime -= timeStep;
                }
                // Stats are updated before aging and conditions, so a death caused by stats in
                // this tick makes the isAlive checks in updateAging and updateConditions return
                // early.
                updateStats(timeStep);
                updateAttackers(timeStep);
                // doesAge limits aging, births and old-age death to player-team beings.
                if (doesAge())
                {
                    updateAging(timeStep);
                }
                updateConditions(timeStep);
            }
            else
            {
                // A dead being drops its whole attacker list; addAttacker would create a new list
                // if needed.
                mBeingSaveState.Attackers = null;
            }
        }

        //---------------------------------------------------------
        private void updateAging(float timeStep)
        {
            if(!isAlive())
            {
                return;
            }

            // A TimeToBirth above 0 means pregnant; when it runs out it is clamped to 0 and
            // BirthPending is set. The birth itself waits until canGiveBirth allows it, which is
            // checked again on every later tick.
            if(mBeingSaveState.TimeToBirth > 0.0f)
            {
                mBeingSaveState.TimeToBirth -= timeStep;
                if(mBeingSaveState.TimeToBirth <= 0.0f)
                {
                    mBeingSaveState.TimeToBirth = 0.0f;
                    mBeingSaveState.BirthPending = true;
                }
            }

            if(mBeingSaveState.BirthPending)
            {
                if (canGiveBirth())
                {
                    doBirth();
                }
            }

            // The old-age countdown pauses while swimming, so a being never dies of old age in the
            // water; yearTick arms the countdown.
            if(!isSwimming())
            {
                if(mBeingSaveState.TimeToDeath > 0.0f)
                {
                    mBeingSaveState.TimeToDeath -= timeStep;
                    if(mBeingSaveState.TimeToDeath <= 0.0f)
                    {
                        mBeingSaveState.TimeToDeath = 0.0f;
                        triggerDeath(DeathType.OldAge);
                    }
                }
            }
        }

        //---------------------------------------------------------
        private void doBirth()
        {
            // BirthPending is cleared before the children are created, so this birth cannot run a
            // second time on a later tick.
            mBeingSaveState.BirthPending = false;

            BeingType beingType = getBeingType();
            // The maximum is passed plus one, so with min 1 and max 2 one or two young are
            // created, provided range excludes its upper bound.
            int numOffspring = Singleton<RandomGenerator>.Instance.range(beingType.getMinOffspring(), beingType.getMaxOffspring() + 1);

            for(int i = 0; i < numOffspring; ++i)
            {
                // Each child is spawned Young at the parent's position with Gender.Count, so its
                // initState picks the gender from the type's female ratio.
                EntityParameters entityParameters = new EntityParameters(getPosition(), new Quaternion(), Age.Young, Gender.Count);
                // GetType() makes each child the same concrete class as the parent, with the same
                // entity type.
                PhysicalEntity entity = (PhysicalEntity)TransientSingleton<EntityManager>.CurrentInstance.createEntityOnFloor(GetType(), getEntityType(), entityParameters);
                if(entity is Resident)
                {
                    // Only Resident offspring are reported to the knowledge manager and counted as
                    // human births.
                    TransientSingleton<KnowledgeManager>.CurrentInstance.onNewResident((Resident)entity);
                    TransientSingleton<GameStatsManager>.CurrentInstance.incrementStat(GameStat.HumanBirths, 1);
                }
                // Commensal parents produce no birth message; humans get a generic text, animals a
                // text followed by a colon and the parent's name.
                if(!hasAnyFlag(EntityFlags.Commensal))
                {
                    string message;
                    if(this is Human)
                    {
                        message = StringList.get("message_new_human_birth");
                    }
                    else
                    {
                        message = StringList.get("message_new_animal_birth") + StringList.get("colon") + getName();
                    }
                    TransientSingleton<MessageLog>.CurrentInstance.add(message, entity.getIcon(), null, entity, MessageFlags.Condensable);
                }
            }
        }

        //---------------------------------------------------------
        public void setCondition(Condition condition)
        {
            MessageLog logger = TransientSingleton<MessageLog>.CurrentInstance;
            // Only Disease and Infection are accepted; any other value, None included, throws
            // before the saved condition changes, so this method cannot be used to clear a
            // condition.
            switch(condition)
            {
                case Condition.Disease:
                    logger.add(StringList.get("message_disease", getName()), GlobalResources.getIcon(Icon.Disease), getIcon(), this, MessageFlags.Negative | MessageFlags.Condensable);
                    break;
                case Condition.Infection:
                    logger.add(StringList.get("message_infection", getName()), GlobalResources.getIcon(Icon.Infection), getIcon(), this, MessageFlags.Negative);
                    break;
                default:
                    throw new Exception("Invalid flag for condition: " + condition.ToString());
            }

            mBeingSaveState.Condition = condition;
            // The condition lasts a random 180 to 420 seconds of tick time, and updateConditions
            // drains health for as long as it runs.
            mBeingSaveState.ConditionTimer = Singleton<RandomGenerator>.Instance.range(180.0f, 420.0f);
        }

        //---------------------------------------------------------
        public void setDelayedCondition(Condition condition)
        {
            // Schedules a condition to start 300 seconds later; a second call before then replaces
            // the pending condition and restarts the delay.
            mBeingSaveState.DelayedCondition = condition;
            mBeingSaveState.ConditionDelay = 300.0f;
        }

        //---------------------------------------------------------
        public bool hasCondition()
        {
            return mBeingSaveState.Condition != Condition.None;
        }

        //---------------------------------------------------------
        private void updateConditions(float timeStep)
        {
            if(!isAlive())
            {
                return;
            }

            // When the delay runs out, setCondition starts the pending condition and restarts
            // ConditionTimer. The delay then stays at or below 0, so it fires only once per
            // setDelayedCondition call.
            if(mBeingSaveState.ConditionDelay > 0.0f)
            {
                mBeingSaveState.ConditionDelay -= timeStep;
                if(mBeingSaveState.ConditionDelay <= 0.0f)
                {
                    setCondition(mBeingSaveState.DelayedCondition);
                }
            }

            if(mBeingSaveState.ConditionTimer > 0.0f)
            {
                // Health drains by timeStep × getConditonHealthDecrease: at the default rate 300
                // seconds of condition remove 0.5, and a full 420-second timer removes 0.7. When
                // the timer runs out the condition clears, but lost health is not restored here.
                getHealth().decay(timeStep * getConditonHealthDecrease());
                mBeingSaveState.ConditionTimer -= timeStep;
                if(mBeingSaveState.ConditionTimer <= 0.0f)
                {
                    mBeingSaveState.Condition = Condition.None;
                }
            }
        }

        //---------------------------------------------------------
        public void checkAgeSwitch()
        {
            if(isActive())
            {
                // At most one age band changes per call, and only for active beings: a Young being
                // already past the old-age threshold becomes Adult now and Old on a later call.
                if(mBeingSaveState.YearsOld >= getBeingType().getAdultYearsOld() && mBeingSaveState.Age == Age.Young)
                {
                    switchAge(Age.Adult);
                }
                else if(mBeingSaveState.YearsOld >= getBeingType().getOldYearsOld() && mBeingSaveState.Age == Age.Adult)
                {
                    switchAge(Age.Old);
                }
            }
        }

        //---------------------------------------------------------
        public void forceAdult()
        {
            // Sets the years to the adult threshold and switches no matter what the current band
            // is or whether the being is active.
            mBeingSaveState.YearsOld = getBeingType().getAdultYearsOld();
            switchAge(Age.Adult);
        }

        //---------------------------------------------------------
        private void switchAge(Age newAge)
        {
            // Age is stored before rectivate and before the slots are rebuilt, so both see the new
            // band.
            mBeingSaveState.Age = newAge;
            rectivate();

            if(mPhysicalEntitySaveState.SlotStorage != null)
            {
                // Held items are taken out first, the slots are rebuilt from the current
                // definitions and the type's storage restrictions, and each item is then stored
                // again with SlotType.Count.
                List<PhysicalEntity> items = new List<PhysicalEntity>();
                dropAllItems(items);
                mPhysicalEntitySaveState.SlotStorage.recreateSlots(getSlotDefinitions(), getBeingType().getStorageRestrictions());

                for(int i = 0; i < items.Count; ++i)
                {
                    storeItem(items[i], SlotType.Count);
                }
            }

            updateSubtitle();
        }

        //---------------------------------------------------------
        public override void yearTick()
        {
            if(doesAge())
            {
                RandomGenerator random = Singleton<RandomGenerator>.Instance;

                // Each year tick adds 5 years to player-team beings. Past the type's death age
                // every tick rolls getOldDeathChance, and a hit arms TimeToDeath with up to 4800
                // seconds (16 × 5 × 60) for updateAging to count down; a later hit replaces a
                // countdown already running.
                mBeingSaveState.YearsOld += 5;
                BeingType beingType = getBeingType();
                if(mBeingSaveState.YearsOld > beingType.getDeathYearsOld())
                {
                    if(random.randomBool(beingType.getOldDeathChance()))
                    {
                        mBeingSaveState.TimeToDeath = random.range(0, 16 * 5 * 60f); // die before 5 years have passed
                    }
                }
            }
        }

        //---------------------------------------------------------
        public override void onSeasonStart(SeasonDefinition season, SeasonDefinition previousSeason)
        {
            base.onSeasonStart(season, previousSeason);
            if(canGetPregnant())
            {
                RandomGenerator random = Singleton<RandomGenerator>.Instance;
                int seasonIndex = TransientSingleton<TerrainManager>.CurrentInstance.getSeasonIndex(season.Id);
                int seasonCount = TransientSingleton<TerrainManager>.CurrentInstance.getSeasonCount();

                // Conception needs all of these: the id falls on this season, the being is an
                // adult female, a fertile male of the type exists, and the pregnancy roll passes.
                // The id test spreads conceptions over the year: with 4 seasons, id 10 can only
                // conceive in the season at index 2.
                if(getId() % seasonCount == seasonIndex &&
                    mBeingSaveState.Gender == Gender.Female &&
                    mBeingSaveState.Age == Age.Adult &&
                    TransientSingleton<EntityManager>.CurrentInstance.anyFertileMales(getBeingType()) &&
                    random.randomBool(getPregnancyChance()))
                {
                    // Gestation is the type's value scaled by 0.9 to 1.1, so 600 becomes 540 to
                    // 660 seconds.
                    mBeingSaveState.TimeToBirth = (float)getBeingType().getGestationTime().Value * random.range(0.9f, 1.1f);
                }
            }
        }

        //---------------------------------------------------------
        protected virtual float getPregnancyChance()
        {
            // Subclasses can override the chance; the base returns the type's value.
            return getBeingType().getPregnancyChance();
        }

        //---------------------------------------------------------
        private void updateStats(float timeStep)
        {
            // Nutrition and hydration drain only while canDecayStats allows it, and player beings
            // drain at half rate during an alert: with a decay time of 600 one second removes
            // 1/600, or 1/1200 under alert.
            if(canDecayStats())
            {
                float decayMultiplier = 1.0f;
                if(TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() == AlertLevel.Alert && getTeam() == Team.Player)
                {
                    decayMultiplier = 0.5f;
                }

                if(mNutrition != null && mNutrition.isEnabled())
                {
                    mNutrition.decay(decayMultiplier * timeStep / getBeingType().getNutritionDecayTime());
                }

                if(mHydration != null && mHydration.isEnabled())
                {
                    mHydration.decay(decayMultiplier * timeStep / getBeingType().getHydrationDecayTime());
                }

            }

            // Stamina refills by 1/180 per second whenever the being is not sprinting, so a rise
            // of 1.0 takes three minutes.
            if(mStamina != null && mStamina.isEnabled() && !isSprinting())
            {
                mStamina.increase(timeStep / 180.0f);
            }

            if(mTemperature != null && mTemperature.isEnabled())
            {
                float airTemperature = TransientSingleton<SeasonManager>.CurrentInstance.getTemperature();
                // Each point of cold protection adds 7.5 degrees. Being inside a structure adds 15
                // and a lit fire there another 15; cooking outside a structure also adds 15.
                float extTemperature = airTemperature + getColdProtection() * 7.5f;
                Structure structure = getParentStructure();
                if(structure != null)
                {
                    extTemperature += 15.0f;
                    if(structure.isFireActive())
                    {
                        extTemperature += 15.0f;
                    }
                }
                else if(mBeingSaveState.BeingState is BeingStateCooking)
                {
                    extTemperature += 15.0f;
                }

                // 15 is the neutral point, and inside a structure the difference is raised to at
                // least 1 so shelter always warms. Air 5 with protection 2 outdoors gives 20, a
                // difference of 5 and an increase of 0.05; air −10 outdoors with no protection
                // gives −25 and a decay of 0.025. Warming uses a factor ten times the cooling one.
                float diff = extTemperature - 15.0f;
                if(structure != null && diff < 1.0f)
                {
                    diff = 1.0f;
                }
                if(diff > 0.0f)
                {
                    mTemperature.increase(diff * 0.01f);
                }
                else
                {
                    mTemperature.decay(-diff * 0.001f);
                }
            }

            // No death is resolved while swimming. A killer recorded by attackDamage for a fatal
            // hit in the water kills the being with DeathType.Killed once it is out of the water.
            if(isAlive() && !isSwimming())
            {
                Being killer = mBeingSaveState.Killer.Value;
                if(killer != null)
                {
                    mHealth.setValue(0.0f);
                    triggerDeath(DeathType.Killed, killer);
                }
                else if(mHealth.isMin() && canDecayStats())
                {
                    // At minimum health the cause is chosen in order: infection, disease, then
                    // whichever of temperature, nutrition or hydration is at its minimum. If none
                    // applies, the type stays Generic and no death is triggered here.
                    DeathType deathType = DeathType.Generic;
                    if(mBeingSaveState.Condition == Condition.Infection)
                    {
                        deathType = DeathType.Infection;
                    }
                    else if(mBeingSaveState.Condition == Condition.Disease)
                    {
                        deathType = DeathType.Disease;
                    }
                    else if(mTemperature != null && mTemperature.isMin())
                    {
                        deathType = DeathType.Hypothermia;
                    }
                    else if(mNutrition != null && mNutrition.isMin())
                    {
                        deathType = DeathType.Starvation;
                    }
                    else if(mHydration != null && mHydration.isMin())
                    {
                        deathType = DeathType.Dehydration;
                    }

                    if(deathType != DeathType.Generic)
                    {
                        triggerDeath(deathType);
                    }
                }
            }
        }

        //---------------------------------------------------------
        protected virtual bool canDecayStats()
        {
            // When a subclass returns false, nutrition and hydration stop draining and minimum
            // health no longer causes death in updateStats.
            return true;
        }

        //---------------------------------------------------------
        private void updateAttackers(float timeStep)
        {
            // An attacker is kept only while it exists, is not dead or destroyed, and stays within
            // disengage distance. At most one entry is removed per call, so several stale entries
            // are cleared over several ticks.
            if(mBeingSaveState.Attackers != null)
            {
                for(int i = mBeingSaveState.Attackers.Count, j = 0; j < i; ++j)
                {
                    Being attacker = mBeingSaveState.Attackers[j];
                    if(attacker != null && !attacker.isDead() && !attacker.isDestroyed() &&
                        (attacker.getPosition() - getPosition()).magnitude <= getDisengageDistance())
                    {
                        continue;
                    }
                    
                    mBeingSaveState.Attackers.removeAt(j);
                    --i;
                    --j;
                    break;
                }
            }
        }

        //---------------------------------------------------------
        public override void destroy()
        {
            // The current state is destroyed after the base entity and the reference cleared;
            // setState refuses to run on a destroyed entity.
            base.destroy();
            mBeingSaveState.BeingState.destroy();
            mBeingSaveState.BeingState = null;
        }

        //---------------------------------------------------------
        public void triggerDeath(DeathType deathType, Being attacker = null)
        {
            // Attachments are removed before the dead check, and a second call throws, so callers
            // test isAlive first, as updateStats and attackDamage do.
            detachAll();
            if(isDead())
            {
                throw new GameException("Trying to kill already dead being: " + getName());
            }
            mBeingSaveState.Alive = false;
            // Carcass contents are fixed at death from the age- and gender-scaled byproducts;
            // extractResource later draws from this copy.
            mBeingSaveState.ExtractableResources = getByproducts();

            Singleton<SfxPlayer>.Instance.play3D(getDeathSound(), getPosition(), AudioFlags.None);
            // Active beings play the longest dying variant and then enter the dead state, which
            // carries the cause and attacker. Inactive beings skip the animation, go straight to
            // the inactive dead state, run onDeath now and are destroyed.
            if(isActive())
            {
                setState(BeingStateTransition.create(AnimationType.Dying, getLongestVariant(AnimationType.Dying), BeingStateDead.create(deathType, attacker)));
            }
            else
            {
                setState(BeingStateDeadInactive.create());
                onDeath(deathType, attacker);
                TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(this);
            }

            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
        }

        //---------------------------------------------------------
        protected virtual SfxDefinition getDeathSound()
        {
            return null;
        }

        //---------------------------------------------------------
        public virtual SfxDefinition getIdleSound(out float chance)
        {
            // The out value is set to 0 alongside the null sound, so the base class has no idle
            // sound.
            chance = 0.0f;
            return null;
        }

        //---------------------------------------------------------
        public override bool isValidAttackTarget()
        {
            return isAlive() && isActive();
        }

        //---------------------------------------------------------
        public bool isAlive()
        {
            return mBeingSaveState.Alive;
        }

        //---------------------------------------------------------
        public bool isDead()
        {
            return !mBeingSaveState.Alive;
        }

        //---------------------------------------------------------
        public bool isDecaying()
        {
            return mBeingSaveState.BeingState is BeingStateDecaying;
        }

        //---------------------------------------------------------
        public bool isTransitioning()
        {
            return mBeingSaveState.BeingState is BeingStateTransition;
        }

        //---------------------------------------------------------
        public bool areTasksAllowed()
        {
            return mBeingSaveState.BeingState.areTasksAllowed();
        }

        //---------------------------------------------------------
        public override bool isAlignedToFloor()
        {
            // Dead bodies are aligned to the floor even when their type is not.
            return getEntityType().isAlignedToFloor() || isDead();
        }

        //---------------------------------------------------------
        public virtual void onDeath(DeathType deathType, Being attacker)
        {
            // Clears attachments, status flags, inventory and, on active beings, the held prop,
            // then sets every stat to 0 and removes any condition.
            detachAll();
            mPhysicalEntitySaveState.StatusFlags = StatusFlags.None;

            dropAllItems(null);
            if(isActive())
            {
                setActiveProp(null);
            }

            List<Stat> stats = getStats();
            for(int i = 0; i < stats.Count; ++i)
            {
                stats[i].setValue(0.0f);
            }

            mBeingSaveState.Condition = Condition.None;
        }

        //---------------------------------------------------------
        public override EntityAmounts getExtractableResources()
        {
            return mBeingSaveState.ExtractableResources;
        }

        //---------------------------------------------------------
        public override ResourceAttribute getExtractionTool()
        {
            return ResourceAttribute.Butchering;
        }

        //---------------------------------------------------------
        public bool hasExtractableResources()
        {
            return mBeingSaveState.ExtractableResources != null && mBeingSaveState.ExtractableResources.getEntryCount() > 0;
        }

        //---------------------------------------------------------
        public ResourceType extractResource()
        {
            // Takes one unit from a random entry and returns its type. An emptied entry is
            // removed, and when the last entry goes the list is set to null and the GUI refreshed:
            // from {meat 2, hide 1}, drawing hide leaves {meat 2}. With nothing left, null is
            // returned.
            if(mBeingSaveState.ExtractableResources != null && mBeingSaveState.ExtractableResources.getEntryCount() > 0)
            {
                int index = Singleton<RandomGenerator>.Instance.range(0, mBeingSaveState.ExtractableResources.getEntryCount());
                EntityAmount entry = mBeingSaveState.ExtractableResources.getEntry(index);
                if(entry.getAmount() > 0)
                {
                    entry.remove(1);
                    if(entry.getAmount() == 0)
                    {
                        mBeingSaveState.ExtractableResources.remove(index);
                        if(mBeingSaveState.ExtractableResources.getEntryCount() == 0)
                        {
                            mBeingSaveState.ExtractableResources = null;
                            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
                        }
                    }

                    // The entry object is still referenced after its removal from the list, so its
                    // type can still be returned.
                    return entry.getResourceType();
                }
            }

            return null;
        }

        //---------------------------------------------------------
        public void flyTo(Vector3 position, float radius = 0.1f, AiRule aiRule = null, PhysicalEntity parameter = null)
        {
            RaycastHit hitInfo;
            // The ray starts 200 units above the target and reaches 400 units down, finding
            // terrain up to 200 below or above it; on a hit the target is placed 25 above the
            // ground, otherwise the given height is kept.
            if(Physics.Raycast(new Ray(position + Constants.Vector3Up * 200.0f, Constants.Vector3Down), out hitInfo, 400.0f, TerrainConstants.TerrainLayerMask))
            {
                position.y = hitInfo.point.y + 25.0f;
            }

            setState(BeingStateFlying.create(position, radius, aiRule, parameter));
        }

        //---------------------------------------------------------
        public void goTo(Vector3 position, float radius, AiRule aiRule = null, Task taskParameter = null)
        {
            RaycastHit hitInfo;
            // The target is snapped to terrain height with a ray from 50 above over 100 units;
            // outside that band the given y is used. The action distance is 0.
            if(Physics.Raycast(new Ray(position + Constants.Vector3Up * 50.0f, Constants.Vector3Down), out hitInfo, 100.0f, TerrainConstants.TerrainLayerMask))
            {
                position.y = hitInfo.point.y;
            }

            setState(BeingStateMoving.create(position, radius, 0.0f, aiRule, MoveFlags.None, taskParameter));
        }

        //---------------------------------------------------------
        public void goTo(TerrainRef terrainRef, float radius, AiRule aiRule, Task taskParameter = null)
        {
            // No height snapping here; the terrain reference goes straight to the moving state.
            setState(BeingStateMoving.create(terrainRef, radius, 0.0f, aiRule, MoveFlags.None, taskParameter));
        }

        //---------------------------------------------------------
        public void goTo(PhysicalEntity entity, float radius, AiRule aiRule, MoveFlags moveFlags = MoveFlags.None, Task taskParameter = null)
        {
            setState(BeingStateMoving.create(entity, null, radius, 0.0f, aiRule, moveFlags, taskParameter));
        }

        //---------------------------------------------------------
        public void goTo(PhysicalEntity entity, AiRule aiRule, Task taskParameter = null)
        {
            // The radius comes from the target's own getTargetDistance.
            setState(BeingStateMoving.create(entity, null, entity.getTargetDistance(), 0.0f, aiRule, MoveFlags.None, taskParameter));
        }

        //---------------------------------------------------------
        public void actionTo(Vector3 position, float radius, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
        {
            RaycastHit hitInfo;
            // Same height snapping as goTo, but with a caller-supplied action distance and move
            // flags.
            if(Physics.Raycast(new Ray(position + Constants.Vector3Up * 50.0f, Constants.Vector3Down), out hitInfo, 100.0f, TerrainConstants.TerrainLayerMask))
            {
                position.y = hitInfo.point.y;
            }

            setState(BeingStateMoving.create(position, radius, actionDistance, aiRule, moveFlags, taskParameter));
        }

        //---------------------------------------------------------
        public void actionTo(PhysicalEntity entity, float radius, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
        {
            setState(BeingStateMoving.create(entity, null, radius, actionDistance, aiRule, moveFlags, taskParameter));
        }

        //---------------------------------------------------------
        public void actionTo(PhysicalEntity entity, Being leader, float radius, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
        {
            // The leader is passed to the moving state, while the other entity overloads pass null
            // there.
            setState(BeingStateMoving.create(entity, leader, radius, actionDistance, aiRule, moveFlags, taskParameter));
        }

        //---------------------------------------------------------
        public void actionTo(PhysicalEntity entity, Vector3 position, float radius, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
        {
            setState(BeingStateMoving.create(entity, position, radius, actionDistance, aiRule, moveFlags, taskParameter));
        }

        //---------------------------------------------------------
        public void goAttack(PhysicalEntity entity, ResourceType weapon, AiRule aiRule, MoveFlags extraFlags = MoveFlags.None)
        {
            // Every goAttack overload sprints and forbids swimming, adding any extra flags. This
            // one uses the armed attack distance for the weapon as the radius and AlertTime as the
            // action distance.
            setState(BeingStateMoving.create(entity, null, getArmedAttackDistance(entity, weapon), AlertTime, aiRule, MoveFlags.Sprint | MoveFlags.NoSwimming | extraFlags));
        }

        //---------------------------------------------------------
        public void goAttack(PhysicalEntity entity, float actionDistance, AiRule aiRule, MoveFlags extraFlags = MoveFlags.None)
        {
            // The radius is the unarmed attack distance, and the caller's value becomes the action
            // distance.
            setState(BeingStateMoving.create(entity, null, getUnarmedAttackDistance(entity), actionDistance, aiRule, MoveFlags.Sprint | MoveFlags.NoSwimming | extraFlags));
        }

        //---------------------------------------------------------
        public void goAttack(PhysicalEntity entity, float radius, float actionDistance, AiRule aiRule, MoveFlags extraFlags = MoveFlags.None)
        {
            setState(BeingStateMoving.create(entity, null, radius, actionDistance, aiRule, MoveFlags.Sprint | MoveFlags.NoSwimming | extraFlags));
        }

        //---------------------------------------------------------
        public void goAttack(PhysicalEntity entity, Vector3 position, AiRule aiRule, MoveFlags extraFlags = MoveFlags.None)
        {
            // Attacks through a fixed position with a radius of 0.5, again passing AlertTime.
            setState(BeingStateMoving.create(entity, position, 0.5f, AlertTime, aiRule, MoveFlags.Sprint | MoveFlags.NoSwimming | extraFlags));
        }

        //---------------------------------------------------------
        public void setIdle(AnimationType animationType = AnimationType.Count, float time = 0.0f)
        {
            // Without an animation the being becomes idle at once. With one, it plays for the
            // given time, or for the animation's own length when time is 0, and then becomes idle.
            if(animationType == AnimationType.Count)
            {
                setState(BeingStateIdle.create());
            }
            else
            {
                if(time == 0.0f)
                {
                    time = getAnimationTime(animationType);
                }
                setState(BeingStateTransition.create(animationType, time, BeingStateIdle.create()));
            }
        }

        //---------------------------------------------------------
        public bool wasBlockedRecently()
        {
            // True from 0 up to, but not including, 4 seconds after setBlocked; the -1 marker
            // keeps it false for beings never blocked.
            return mBeingSaveState.TimeSinceBlock >= 0.0f && mBeingSaveState.TimeSinceBlock < 4.0f;
        }

        //---------------------------------------------------------
        public void setBlocked()
        {
            mBeingSaveState.TimeSinceBlock = 0.0f;
            setState(BeingStateBlocked.create());
        }

        //---------------------------------------------------------
        public void setState(BeingState state)
        {
            // The new state, and for a transition also the state it leads to, are checked before
            // anything changes, so an invalid follow-up fails now rather than when the transition
            // ends. The old state is ended and destroyed before the new one is stored; onFirstInit
            // runs only here, never from init().
            if(isDestroyed())
            {
                throw new Exception("Trying to set state of destroyed entity: " + getName());
            }
            checkState(state);
            BeingStateTransition transition = state as BeingStateTransition;
            if(transition != null)
            {
                checkState(transition.getTransitionState());
            }

            if(mBeingSaveState.BeingState != null)
            {
                mBeingSaveState.BeingState.end();
                mBeingSaveState.BeingState.destroy();
            }
            mBeingSaveState.BeingState = state;
            mBeingSaveState.BeingState.init(this);
            mBeingSaveState.BeingState.onFirstInit();
        }

        //---------------------------------------------------------
        private void checkState(BeingState state)
        {
            // Rejects states that target this being, states that need life on a dead being, and
            // states that need activity on an inactive one. The error texts read the current
            // state's type name, so they expect a current state to exist.
            if(state.getTargetEntity() == this)
            {
                throw new Exception("Entity '" + getName() + "' trying to perform state " + state.GetType().Name + " on itself");
            }
            if(state.requiresAlive() && !isAlive())
            {
                throw new Exception("Entity '" + getName() + "' state transition not allowed while dead: " + (mBeingSaveState.BeingState.GetType().Name) + " -> " + state.GetType().Name);
            }
            if(state.requiresActive() && !isActive())
            {
                throw new Exception("Entity '" + getName() + "' state transition not allowed while inactive: " + (mBeingSaveState.BeingState.GetType().Name) + " -> " + state.GetType().Name);
            }
        }

        //---------------------------------------------------------
        public void runAi()
        {
            // Throws instead of returning for dead or inactive beings; onViolenceNear calls it
            // only after shouldReactToAttack has ruled out both.
            if(!isAlive())
            {
                throw new GameException("Trying to run AI rules on dead being: " + getName());
            }
            if(!isActive())
            {
                throw new GameException("Trying to run AI rules on inactive being: " + getName());
            }

            mAiRules.run(this);
        }

        //---------------------------------------------------------
        public AiRule getAiRule(string id)
        {
            // A null id returns null instead of calling into the rule list.
            return id != null ? mAiRules.getRule(id) : null;
        }

        //---------------------------------------------------------
        public string getAiRuleName()
        {
            // Returns "None" when no state exists, as after destroy.
            return mBeingSaveState.BeingState != null ? mBeingSaveState.BeingState.getAiRuleName() : "None";
        }

        //---------------------------------------------------------
        public override string getDescription()
        {
            string ret = base.getDescription();
            if(mBeingSaveState.BeingState != null)
            {
                // The state's description is appended to the base text.
                ret += mBeingSaveState.BeingState.getDescription();
            }
            return ret;
        }

        //---------------------------------------------------------
        public NavigationPath getNavigationPath()
        {
            return mBeingSaveState.BeingState.getNavigationPath();
        }

        //---------------------------------------------------------
        public HermiteSpline getSpline()
        {
            return mBeingSaveState.BeingState.getSpline();
        }

        //---------------------------------------------------------
        public override string getSubtitle()
        {
            return mSubtitle;
        }

        //---------------------------------------------------------
        public Age getAge()
        {
            return mBeingSaveState.Age;
        }

        //---------------------------------------------------------
        public Gender getGender()
        {
            return mBeingSaveState.Gender;
        }

        //---------------------------------------------------------
        public BeingType getBeingType()
        {
            // The cast expects the entity type to be a BeingType, as the casts in initState do.
            return (BeingType)mSaveState.EntityType.Value;
        }

        //---------------------------------------------------------
        public Vector3 getTargetPosition()
        {
            return mBeingSaveState.BeingState.getTargetPosition();
        }

        //---------------------------------------------------------
        public PhysicalEntity getTargetEntity()
        {
            return mBeingSaveState.BeingState.getTargetEntity();
        }

        //---------------------------------------------------------
        public TerrainRef getTargetTerrainRef()
        {
            return mBeingSaveState.BeingState.getTargetTerrainRef();
        }

        //---------------------------------------------------------
        public Task getTaskParameter()
        {
            return mBeingSaveState.BeingState.getTaskParameter();
        }

        //---------------------------------------------------------
        public virtual void createAiRules(AiRuleList ruleList)
        {
        }

        //---------------------------------------------------------
        public virtual string getAiRuleId()
        {
            return null;
        }

        //---------------------------------------------------------
        public Stat getHealth()
        {
            return mHealth;
        }

        //---------------------------------------------------------
        public Stat getNutrition()
        {
            return mNutrition;
        }

        //---------------------------------------------------------
        public Stat getHydration()
        {
            return mHydration;
        }

        //---------------------------------------------------------
        public Stat getStamina()
        {
            return mStamina;
        }

        //---------------------------------------------------------
        public Stat getTemperature()
        {
            return mTemperature;
        }

        //---------------------------------------------------------
        public float getWanderTime()
        {
            return mBeingSaveState.WanderTime;
        }

        //---------------------------------------------------------
        public void setWanderTime(float wanderTime)
        {
            mBeingSaveState.WanderTime = wanderTime;
        }

        //---------------------------------------------------------
        public void resetWanderTime()
        {
            // The result is the wander period plus or minus 10 seconds; with the base period of 0
            // it lies between −10 and 10.
            mBeingSaveState.WanderTime = getWanderPeriod() + Singleton<RandomGenerator>.Instance.range(-10.0f, 10.0f);
        }

        //---------------------------------------------------------
        public virtual float getWanderPeriod()
        {
            return 0.0f;
        }

        //---------------------------------------------------------
        public void thunderKill()
        {
            // Health is decayed by 1.0 before the death is triggered; like every triggerDeath
            // call, this throws if the being is already dead.
            mHealth.decay(1.0f);
            triggerDeath(DeathType.Thunder);
        }

        //---------------------------------------------------------
        public override bool attackDamage(float damage, Being attacker)
        {
            // Records whether health was at 0.75 or above before the hit, for the infection roll
            // further down.
            bool prevRecovering = mHealth.getValue() >= 0.75f;

            bool swimming = isSwimming();

            // Clothing cuts damage by 10% and swimming halves it; the two stack, so 1.0 damage
            // becomes 0.45.
            if(containsAny(EntityFlags.Clothing))
            {
                damage *= 0.9f;
            }
            if(swimming)
            {
                damage *= 0.5f;
            }

            // When decay reports true, a swimming victim only gets a killer recorded and dies
            // later in updateStats once out of the water, while any other victim dies now and the
            // method returns true. Every other path returns false.
            if(mHealth.decay(damage))
            {
                if(isAlive()) // it could already be dead due to the killer being set
                {
                    if(swimming)
                    {
                        setKiller(attacker);
                    }
                    else
                    {
                        triggerDeath(DeathType.Killed, attacker);
                        return true;
                    }
                }
            }
            else
            {
                // A non-fatal hit interrupts a moving state through hit() and registers the
                // attacker.
                BeingStateMoving moving = mBeingSaveState.BeingState as BeingStateMoving;
                if(moving != null)
                {
                    moving.hit();
                }
                addAttacker(attacker);

                // A Resident whose health drops from 0.75 or more to below 0.75 in this hit gets a
                // 1-in-8 roll, if range(0, 8) yields 0 to 7, for an Infection that starts 300
                // seconds later.
                if(this is Resident && prevRecovering && mHealth.getValue() < 0.75f && Singleton<RandomGenerator>.Instance.range(0, 8) == 0)
                {
                    setDelayedCondition(Condition.Infection);
                }
            }

            return false;
        }

        //---------------------------------------------------------
        public void addAttacker(Being attacker)
        {
            // Throws for self-attacks and for a player attacking a player. Inactive attackers are
            // ignored; the list is created on first use and holds each attacker once.
            if(attacker == this)
            {
                throw new Exception("To add self as attacker: " + this);
            }
            if(attacker.getTeam() == Team.Player && getTeam() == Team.Player)
            {
                throw new Exception("Adding attacker to player entity " + this + ", that is also a player entity: " + attacker);
            }

            if(attacker.isActive())
            {
                if(mBeingSaveState.Attackers == null)
                {
                    mBeingSaveState.Attackers = new EntityList<Being>();
                }

                if(!mBeingSaveState.Attackers.contains(attacker))
                {
                    mBeingSaveState.Attackers.add(attacker);
                }
            }
        }

        //---------------------------------------------------------
        public Being getClosestAttacker(AttackerFlags flags = AttackerFlags.None)
        {
            // Only attackers that exist, are active and are alive count. With WeighByTargeters,
            // each targeter adds 10 to the distance, so an attacker at 5 with one targeter scores
            // 15 and loses to one at 12 with none. With OnSight, canSee is tested only for
            // candidates that would become the new closest.
            Being ret = null;

            if(mBeingSaveState.Attackers != null)
            {
                int count = mBeingSaveState.Attackers.Count;
                float closestDistance = float.MaxValue;
                Vector3 position = getPosition();
                for(int i = 0; i < count; ++i)
                {
                    Being attacker = mBeingSaveState.Attackers[i];
                    if(attacker != null && attacker.isActive() && attacker.isAlive())
                    {
                        float distance = Vector3.Distance(position, attacker.getPosition());
                        if((flags & AttackerFlags.WeighByTargeters) != 0)
                        {
                            distance += attacker.getTargeterCount() * 10.0f; // weight in targeters count
                        }
                        if(distance < closestDistance)
                        {
                            if((flags & AttackerFlags.OnSight) == 0 || canSee(attacker))
                            {
                                closestDistance = distance;
                                ret = attacker;
                            }
                        }
                    }
                }
            }

            return ret;
        }

        //---------------------------------------------------------
        public Being findBestAttacker(EntityType restrictedEntityType = null, AttackerFlags flags = AttackerFlags.None)
        {
            // Prefers this being's own closest attacker. Failing that, each living, active
            // teammate's closest attacker that the teammate can reach is considered, and the one
            // nearest to this being within disengage distance wins; distances are compared
            // squared, so a disengage distance of 15 allows squared distances below 225.
            Being ret = getClosestAttacker(flags);

            if(ret == null)
            {
                float maxDist = getDisengageDistance();
                float sqDist = maxDist * maxDist;
                float closestDistance = float.MaxValue;

                List<Entity> entities = null;
                if(restrictedEntityType != null)
                {
                    // getTypeEntities can return null, which is treated as an empty list.
                    entities = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities(getTeam(), restrictedEntityType) ?? new List<Entity>();
                }
                else
                {
                    entities = getTeamBeings(getTeam());
                }
                for(int i = entities.Count, j = 0; j < i; ++j)
                {
                    // The cast skips entities in the list that are not Beings.
                    Being entity = entities[j] as Being;
                    if(entity != null && entity.isAlive() && entity.isActive())
                    {
                        Being attacker = entity.getClosestAttacker(flags);
                        if(attacker != null && entity.reachable(attacker))
                        {
                            float distance = (attacker.getPosition() - getPosition()).sqrMagnitude;
                            if(distance < sqDist && distance < closestDistance)
                            {
                                ret = attacker;
                                closestDistance = distance;
                            }
                        }
                    }
                }
            }

            return ret;
        }

        //---------------------------------------------------------
        private List<Entity> getTeamBeings(Team team)
        {
            // Collects the Human and Animal entities of this being's team into a new list,
            // skipping either lookup that returns null.
            List<Entity> teamBeings = new List<Entity>();
            List<Entity> entities = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities<Human>(getTeam());
            if(entities != null)
            {
                teamBeings.AddRange(entities);
            }
            entities = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities<Animal>(getTeam());
            if(entities != null)
            {
                teamBeings.AddRange(entities);
            }

            return teamBeings;
        }

        //---------------------------------------------------------
        public override bool isOperational()
        {
            return isAlive();
        }

        //---------------------------------------------------------
        public float getMoveSpeed()
        {
            return mMoveSpeed;
        }

        //---------------------------------------------------------
        public float getSprintSpeed()
        {
            return mSprintSpeed;
        }

        //---------------------------------------------------------
        public float getStaminaTime()
        {
            return mStaminaTime;
        }

        //---------------------------------------------------------
        public bool isIdle()
        {
            return mBeingSaveState.BeingState is BeingStateIdle;
        }

        //---------------------------------------------------------
        public bool isDrinking()
        {
            return mBeingSaveState.BeingState is BeingStateDrinking;
        }

        //---------------------------------------------------------
        public bool isSwimming()
        {
            return mBeingSaveState.BeingState.isSwimming();
        }

        //---------------------------------------------------------
        public override bool isConcealed()
        {
            return mBeingSaveState.BeingState.isConcealed();
        }

        //---------------------------------------------------------
        public bool isRecovering()
        {
            return mBeingSaveState.BeingState.isRecovering();
        }

        //---------------------------------------------------------
        public bool isSprinting()
        {
            return mBeingSaveState.BeingState.isSprinting();
        }

        //---------------------------------------------------------
        public bool isMoving()
        {
            return mBeingSaveState.BeingState.isMoving();
        }

        //---------------------------------------------------------
        public override Vector3 getVelocity()
        {
            return mBeingSaveState.BeingState.getVelocity();
        }

        //---------------------------------------------------------
        public float getAttackPeriod()
        {
            return getBeingType().getAttackPeriod();
        }

        //---------------------------------------------------------
        public float getAttackHitTime()
        {
            return getBeingType().getAttackHitTime();
        }

        //---------------------------------------------------------
        public void setRandomYearsOld()
        {
            // Fills YearsOld only while it is still 0, so a value set earlier is kept. The band
            // sets the range: Young from 1 to the adult threshold, Adult from adult to old, Old
            // from old to 5 below the death age; Age.Count matches no case and leaves 0.
            if(mBeingSaveState.YearsOld == 0)
            {
                int adultAge = getBeingType().getAdultYearsOld();
                int oldAge = getBeingType().getOldYearsOld();
                int deathAge = getBeingType().getDeathYearsOld();
                switch(mBeingSaveState.Age)
                {
                    case Age.Young:
                        mBeingSaveState.YearsOld = Singleton<RandomGenerator>.Instance.range(1, adultAge);
                        break;
                    case Age.Adult:
                        mBeingSaveState.YearsOld = Singleton<RandomGenerator>.Instance.range(adultAge, oldAge);
                        break;
                    case Age.Old:
                        mBeingSaveState.YearsOld = Singleton<RandomGenerator>.Instance.range(oldAge, deathAge - 5);
                        break;
                }
            }
        }

        //---------------------------------------------------------
        public bool doesAge()
        {
            // Only player-team beings age, give birth and die of old age.
            return getTeam() == Team.Player;
        }

        //---------------------------------------------------------
        public void slaughter(Structure structure)
        {
            // Every unit of the type's byproducts becomes a separate Resource stored in the
            // structure, and the being is then destroyed without triggerDeath. The type's amounts
            // are used unscaled, unlike in getByproducts.
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            EntityAmounts amounts = getBeingType().getByproducts();
            for(int i = amounts.getEntryCount(), j = 0; j < i; ++j)
            {
                EntityAmount amount = amounts.getEntry(j);
                for(int k = amount.getAmount(), l = 0; l < k; ++l)
                {
                    Resource resource = entityManager.createEntityOnFloor<Resource>(amount.getResourceType(), new EntityParameters(getPosition(), new Quaternion(), Age.Count, Gender.Count));
                    structure.storeItem(resource);
                }
            }
            entityManager.destroyPhysicalEntity(this);
        }

        //---------------------------------------------------------
        public int getYearsOld()
        {
            return mBeingSaveState.YearsOld;
        }

        //---------------------------------------------------------
        public void resetDecayTime()
        {
            // Only a dead state has a decay time to reset; any other state is left alone.
            BeingStateDead deadState = mBeingSaveState.BeingState as BeingStateDead;
            if(deadState != null)
            {
                deadState.resetTime();
            }
        }

        //---------------------------------------------------------
        public void addSecondaryTarget(PhysicalEntity physicalEntity)
        {
            mBeingSaveState.BeingState.addSecondaryTarget(physicalEntity);
        }

        //---------------------------------------------------------
        public void addSecondaryTargets<T>(List<T> physicalEntities, T exclude = null) where T: PhysicalEntity
        {
            // Entries equal to exclude are skipped by reference, and a null list adds nothing.
            if(physicalEntities != null)
            {
                for(int i = 0; i < physicalEntities.Count; ++i)
                {
                    if(exclude != physicalEntities[i])
                    {
                        addSecondaryTarget(physicalEntities[i]);
                    }
                }
            }
        }

        //---------------------------------------------------------
        public void addSecondaryTargets<T>(EntityList<T> physicalEntities, T exclude = null) where T: PhysicalEntity
        {
            if(physicalEntities != null)
            {
                for(int i = 0; i < physicalEntities.Count; ++i)
                {
                    T entity = physicalEntities[i];
                    // This overload also skips null slots in the entity list.
                    if(entity != null && exclude != entity)
                    {
                        addSecondaryTarget(entity);
                    }
                }
            }
        }

        //---------------------------------------------------------
        public EntityList<PhysicalEntity> getSecondaryTargets()
        {
            return mBeingSaveState.BeingState.getSecondaryTargets();
        }

        //---------------------------------------------------------
        public int getSecondaryTargetCount()
        {
            EntityList<PhysicalEntity> secondaryTargets = getSecondaryTargets();
            // Returns 0 when the state has no secondary target list.
            return secondaryTargets != null ? secondaryTargets.Count : 0;
        }

        //---------------------------------------------------------
        public void setYearsOld(int yearsOld)
        {
            mBeingSaveState.YearsOld = yearsOld;
        }

        //---------------------------------------------------------
        public override bool isMobile()
        {
            return isActive() && isAlive();
        }

        //---------------------------------------------------------
        public virtual AnimationType getMovingAnimation()
        {
            // An attached transport decides the animation; otherwise an efficiency ratio below
            // 0.75 selects the wounded walk.
            Transport transport = getAttached<Transport>();
            if(transport != null)
            {
                return transport.getTransportType().getAnimation();
            }

            return (getEfficiencyRatio() < 0.75f) ? AnimationType.MovingWounded : AnimationType.Moving;
        }

        //---------------------------------------------------------
        public virtual GameObject setActiveProp(PhysicalEntityType rightHandProp, PhysicalEntityType leftHandProp = null, PhysicalEntityType backProp = null)
        {
            return null;
        }

        //---------------------------------------------------------
        public virtual PhysicalEntityType getActiveProp()
        {
            return null;
        }

        //---------------------------------------------------------
        public T getAttached<T>() where T: PhysicalEntity
        {
            // Returns the first attached entity of type T in attachment order, or null.
            if(mPhysicalEntitySaveState.AttachedEntities != null)
            {
                for(int i = 0; i < mPhysicalEntitySaveState.AttachedEntities.Count; ++i)
                {
                    T ret = mPhysicalEntitySaveState.AttachedEntities[i] as T;
                    if(ret != null)
                    {
                        return ret;
                    }
                }
            }

            return null;
        }

        //---------------------------------------------------------
        public Transport getCurrentTransport()
        {
            // Checks for a transport attached directly, then for one attached to an attached
            // Animal.
            Transport transport = getAttached<Transport>();
            if(transport != null)
            {
                return transport;
            }

            Animal animal = getAttached<Animal>();
            if(animal != null)
            {
                return animal.getAttached<Transport>();
            }

            return null;
        }

        //---------------------------------------------------------
        protected bool isStatOptimal(Stat stat)
        {
            // These helpers treat a null stat as not optimal, not critical, not at minimum and not
            // low.
            return stat != null && !stat.isLow();
        }

        //---------------------------------------------------------
        protected bool isStatCritical(Stat stat)
        {
            return stat != null && stat.isCritical();
        }

        //---------------------------------------------------------
        protected bool isStatMin(Stat stat)
        {
            return stat != null && stat.isMin();
        }

        //---------------------------------------------------------
        protected bool isStatLow(Stat stat)
        {
            return stat != null && stat.isLow();
        }

        //---------------------------------------------------------
        protected override void addAnimations(AnimationVariants variants, Animation component)
        {
            // Animations are filtered by the saved age and gender.
            variants.addToComponent(component, mBeingSaveState.Age, mBeingSaveState.Gender);
        }

        //---------------------------------------------------------
        public override AnimationClip[] getAnimations(AnimationType animation)
        {
            return getPhysicalEntityType().getAnimations(animation, mBeingSaveState.Age, mBeingSaveState.Gender);
        }

        //---------------------------------------------------------
        public virtual bool hasToShelter()
        {
            return false;
        }

        //---------------------------------------------------------
        public virtual bool hasToExitShelter()
        {
            return false;
        }

        //---------------------------------------------------------
        public override bool isSelectable()
        {
            // A destroyed being is never selectable; otherwise being active decides.
            if(isDestroyed())
            {
                return false;
            }
            return isActive();
        }

        //---------------------------------------------------------
        public bool isFinalizingTask()
        {
            return mBeingSaveState.BeingState.isFinalizingTask();
        }

        //---------------------------------------------------------
        public override void onSpawn()
        {
            // Gives a random YearsOld matching the age band when none was set.
            setRandomYearsOld();
        }

        //---------------------------------------------------------
        protected override WarningSign calculateWarningSign(ref Color color)
        {
            // Returns WarningSign.Count with black when nothing applies. Among enabled stats that
            // have a warning sign, the lowest value under 0.3 wins, because each match lowers the
            // threshold to its own value: nutrition at 0.2 and then hydration at 0.1 selects
            // hydration. Stats are scanned only while the being is operational, that is alive.
            int count = mPhysicalEntitySaveState.Stats.Count;
            WarningSign ret = WarningSign.Count;
            float alertThreshold = 0.3f;
            Color warningColor = Constants.ColorBlack;
            if(isActive())
            {
                if(isOperational())
                {
                    for(int i = 0; i < count; ++i)
                    {
                        Stat stat = mPhysicalEntitySaveState.Stats[i];
                        if(stat.isEnabled())
                        {
                            WarningSign warningSign = stat.getWarningSign();
                            if(warningSign != WarningSign.Count && stat.getValue() < alertThreshold)
                            {
                                ret = warningSign;
                                warningColor = stat.getColor();
                                alertThreshold = stat.getValue();
                            }
                        }
                    }
                }

                // Disease or infection overrides any stat warning and uses the red bar colour.
                if(mBeingSaveState.Condition == Condition.Disease)
                {
                    ret = WarningSign.Disease;
                    warningColor = GuiSettings.Instance.BarRed;

                }
                else if(mBeingSaveState.Condition == Condition.Infection)
                {
                    ret = WarningSign.Infection;
                    warningColor = GuiSettings.Instance.BarRed;
                }
            }

            color = warningColor;
            return ret;
        }

        //---------------------------------------------------------
        public EntityAmounts getByproducts()
        {
            // A clone of the type's amounts is scaled by getHealthMultiplier, rounded, and kept at
            // 1 or more per entry: 4 units for a young female (0.45) give 1.8, rounded to 2, and 1
            // unit for a young being gives 0.5 but stays 1.
            EntityAmounts amounts = getBeingType().getByproducts().clone();
            float healthMultiplier = getHealthMultiplier();
            for(int i = 0; i < amounts.getEntryCount(); ++i)
            {
                EntityAmount entry = amounts.getEntry(i);
                entry.setAmount(Mathf.Max(Mathf.RoundToInt(entry.getAmount() * healthMultiplier), 1));
            }

            return amounts;
        }

        //---------------------------------------------------------
        public float getHealthMultiplier()
        {
            // Young ×0.5, Old ×0.75 and female ×0.9, so an adult male gets 1.0 and an old female
            // 0.675. Max health and byproducts both use this factor.
            float ret = 1.0f;
            if(mBeingSaveState.Age == Age.Young)
            {
                ret *= 0.5f;
            }
            if(mBeingSaveState.Age == Age.Old)
            {
                ret *= 0.75f;
            }
            if(mBeingSaveState.Gender == Gender.Female)
            {
                ret *= 0.9f;
            }

            return ret;
        }

        //---------------------------------------------------------
        public bool isPregnant()
        {
            // A being counts as pregnant while gestation runs and also after it ends, until the
            // birth actually happens.
            return mBeingSaveState.TimeToBirth > 0.0f || mBeingSaveState.BirthPending;
        }

        //---------------------------------------------------------
        public float getMeleeAttackRange(PhysicalEntity target, ResourceType weapon = null)
        {
            // With a weapon, the range is its fighting range plus the target's half size, the
            // minimum half size for gates and the maximum otherwise. Unarmed, it is both beings'
            // maximum half sizes plus 0.5, for example 0.4 + 0.6 + 0.5 = 1.5.
            if(weapon != null)
            {
                float distance = weapon.getRange(ResourceAttribute.Fighting);
                distance += target.hasAnyFlag(EntityFlags.Gate) ? target.getMinHalfSize() : target.getMaxHalfSize();
                return distance;
            }

            return getMaxHalfSize() + target.getMaxHalfSize() + 0.5f;
        }

        //---------------------------------------------------------
        public float getUnarmedAttackDistance(PhysicalEntity target)
        {
            // Removes the 0.5 margin with a floor of 0.25, so the unarmed 1.5 example gives 1.0.
            return Mathf.Max(getMeleeAttackRange(target) - 0.5f, 0.25f);
        }

        //---------------------------------------------------------
        public float getArmedAttackDistance(PhysicalEntity target, ResourceType weapon)
        {
            // Takes the larger of the weapon's hunting range and its melee range, minus 0.5 and no
            // lower than 0.25: a hunting range of 10 with a melee range of 1.6 gives 9.5.
            return Mathf.Max(Mathf.Max(weapon.getRange(ResourceAttribute.Hunting), getMeleeAttackRange(target, weapon)) - 0.5f, 0.25f);
        }

        //---------------------------------------------------------
        public bool isPlanting()
        {
            return mBeingSaveState.BeingState.isPlanting();
        }

        //---------------------------------------------------------
        public bool isHarvesting()
        {
            return mBeingSaveState.BeingState.isHarvesting();
        }

        //---------------------------------------------------------
        public Condition getCondition()
        {
            return mBeingSaveState.Condition;
        }

        //---------------------------------------------------------
        public override OrientedVolume calculateBoundingVolume()
        {
            OrientedVolume volume = null;
            // With a collider, the volume follows the bone named by the collider's parent. An
            // anchor child under that bone in the skinned model is reused or created and given the
            // collider's local position, rotation and scale, so the shape moves with the animated
            // bone.
            Collider collider = getCollisionModel().GetComponentInChildren<Collider>(true);
            if(collider != null)
            {
                string boneName = collider.gameObject.transform.parent.name;
                Transform boneTransform = Util.findBone(getGameObject().GetComponentInChildren<SkinnedMeshRenderer>(), boneName);
                GameObject boneGameObject = boneTransform.gameObject;
                Transform tr = boneGameObject.transform.Find(BoundingVolumeAnchorName);
                GameObject boundingVolumeAnchorObject = tr != null ? tr.gameObject : new GameObject();
                boundingVolumeAnchorObject.name = BoundingVolumeAnchorName;
                boundingVolumeAnchorObject.transform.parent = boneGameObject.transform;
                boundingVolumeAnchorObject.transform.localPosition = collider.gameObject.transform.localPosition;
                boundingVolumeAnchorObject.transform.localRotation = collider.gameObject.transform.localRotation;
                boundingVolumeAnchorObject.transform.localScale = collider.gameObject.transform.localScale;
                volume = new OrientedVolume(boundingVolumeAnchorObject.transform, colliderToBoundingVolume(collider));
            }
            else
            {
                // Without a collider, every skinned mesh whose name contains "head" is skipped,
                // and each later mesh replaces the box built from the previous one, so the last
                // non-head mesh decides; with none left, the method throws.
                SkinnedMeshRenderer[] meshes = getModel().GetComponentsInChildren<SkinnedMeshRenderer>();
                for(int i = 0; i < meshes.Length; ++i)
                {
                    if(meshes[i].name.ToLower().Contains("head"))
                    {
                        continue;
                    }

                    Mesh mesh = meshes[i].sharedMesh;
                    volume = new OrientedVolume(getGameObject().transform, new BoundingBox(mesh.bounds));
                }
                if(volume == null)
                {
                    throw new Exception("Could not calculate boundign volume for: " + getName());
                }
            }

            return volume;
        }

        //---------------------------------------------------------
        public static BoundingVolume colliderToBoundingVolume(Collider collider)
        {
            // Sphere colliders keep centre and radius, capsules become a hemisphere shape with
            // half their height, and boxes keep centre and size; any other collider type throws.
            SphereCollider sphere = collider as SphereCollider;
            if(sphere != null)
            {
                return new BoundingVolumeSphere(sphere.center, sphere.radius);
            }
            CapsuleCollider capsule = collider as CapsuleCollider;
            if(capsule != null)
            {
                return new BoundingHemiSphere(capsule.center, capsule.radius, capsule.height * 0.5f);
            }
            BoxCollider box = collider as BoxCollider;
            if(box != null)
            {
                return new BoundingBox(box.center, box.size);
            }

            throw new Exception("Could not find equivalent collider for: " + collider.name);
        }

        //---------------------------------------------------------
        public virtual bool hasFlatOrientation()
        {
            return false;
        }

        //---------------------------------------------------------
        public float getDisengageDistance()
        {
            // Combat distance plus 5 sets the range beyond which updateAttackers drops attackers
            // and findBestAttacker ignores teammates' attackers.
            return getCombatDistance() + 5.0f;
        }

        //---------------------------------------------------------
        public void onViolenceNear(PhysicalEntity attacker, PhysicalEntity attacked)
        {
            // Reacts when the victim has this being's type, or when victim and this being are both
            // on the player team; && binds tighter than ||, so the second case needs both player
            // checks.
            if(attacked.getEntityType() == getEntityType() || attacked.getTeam() == Team.Player && getTeam() == Team.Player)
            {
                if(shouldReactToAttack(attacker))
                {
                    runAi();
                }
            }
        }

        //---------------------------------------------------------
        public bool shouldReactToAttack(PhysicalEntity attacker)
        {
            // Dead, inactive and neutral beings never react, nor does any being on the attacker's
            // team; otherwise the current state decides.
            if(isDead() || !isActive())
            {
                return false;
            }
            if(attacker.getTeam() == getTeam())
            {
                return false; // don't react to our team attacks
            }
            if(getTeam() == Team.Neutral)
            {
                return false;
            }
            
            return mBeingSaveState.BeingState.shouldReactToAttack(attacker);
        }

        //---------------------------------------------------------
        public virtual bool canGetPregnant()
        {
            // False by default, so onSeasonStart starts no pregnancy unless a subclass overrides
            // this.
            return false;
        }

        //---------------------------------------------------------
        public virtual bool canGiveBirth()
        {
            // Birth happens as soon as gestation ends unless a subclass returns false, in which
            // case BirthPending keeps it waiting.
            return true;
        }

        //---------------------------------------------------------
        public bool reachable(Vector3 point)
        {
            NavigationGraph navGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
            // Compares this being's cached nearest active node with the active node nearest to the
            // point.
            return NavigationGraph.reachable(mNearestActiveNode, navGraph.findNearestActiveNode(point));
        }

        //---------------------------------------------------------
        public bool reachable(PhysicalEntity otherEntity)
        {
            if(otherEntity.hasAnyFlag(EntityFlags.Gate))
            {
                NavigationGraph navGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
                if(NavigationGraph.reachable(mNearestActiveNode, navGraph.findNearestActiveNode(otherEntity.getPosition() + otherEntity.getDirection())))
                {
                    return true;
                }
                if(NavigationGraph.reachable(mNearestActiveNode, navGraph.findNearestActiveNode(otherEntity.getPosition() + otherEntity.getDirection())))
                {
                    return true;
                }

                return true;
            }
            // For targets that are not gates, the target's own nearest active node is used.
            return NavigationGraph.reachable(mNearestActiveNode, otherEntity.getNearestActiveNode());
        }

        //---------------------------------------------------------
        public AiRule findAiRule<T>()
        {
            return mAiRules.findRule<T>();
        }

        //---------------------------------------------------------
        public override float getMaxHealth()
        {
            // Type max health is scaled by age and gender, so 100 becomes 45 for a young female.
            return getPhysicalEntityType().getMaxHealth() * getHealthMultiplier();
        }

        //---------------------------------------------------------
        public virtual float getConditonHealthDecrease()
        {
            return 0.0016666667f; // ~10 minutes
        }

        //---------------------------------------------------------
        public void setKiller(Being being)
        {
            // updateStats kills the being with this killer once it is alive and out of the water.
            mBeingSaveState.Killer.Value = being;
        }

        //---------------------------------------------------------
        public virtual bool shouldUseFastPathfinding()
        {
            return true;
        }

        //---------------------------------------------------------
        public bool canRunAi()
        {
            // Draught beings run their own AI only while no Human is attached; all others always
            // may.
            if(hasAnyFlag(EntityFlags.Draught))
            {
                return getAttached<Human>() == null;
            }
            return true;
        }

        //---------------------------------------------------------
        public string getStateName()
        {
            // Returns "null" when there is no state, as after destroy.
            return mBeingSaveState.BeingState != null ? mBeingSaveState.BeingState.GetType().Name : "null";
        }

        //---------------------------------------------------------
        public class BeingSaveState
        {
            /// <summary>
            /// Age and Gender hold resolved values; the Count value only asks initState for a
            /// random choice when it comes in through EntityParameters.
            /// </summary>
            public Age Age;
            public Gender Gender;
            public bool Alive = true;
            /// <summary>
            /// Set at death from getByproducts and set to null once extractResource empties it.
            /// </summary>
            public EntityAmounts ExtractableResources = null;
            public float WanderTime = 0.0f;
            /// <summary>
            /// -1 means never blocked; tick advances the value only once setBlocked has set it to
            /// 0.
            /// </summary>
            public float TimeSinceBlock = -1.0f;
            public BeingState BeingState = null;
            /// <summary>
            /// Slot for subclass save data, chained the same way the constructor attaches this
            /// object to the base state.
            /// </summary>
            public object DerivedState = null;
            /// <summary>
            /// Set by setKiller when a fatal hit lands while swimming.
            /// </summary>
            public EntityRef<Being> Killer = default(EntityRef<Being>);
            /// <summary>
            /// Stays null until the first active attacker is added, and is set back to null on
            /// death.
            /// </summary>
            public EntityList<Being> Attackers;
            /// <summary>
            /// For TimeToBirth and TimeToDeath, 0 means no countdown; positive values count down in
            /// updateAging.
            /// </summary>
            public float TimeToBirth = 0.0f;
            public float TimeToDeath = 0.0f;
            public bool BirthPending = false;
            public int YearsOld = 0;
            public Condition Condition = Condition.None;
            /// <summary>
            /// ConditionTimer counts the time left on the current condition; ConditionDelay counts
            /// down to the start of DelayedCondition.
            /// </summary>
            public float ConditionTimer = 0.0f;
            public Condition DelayedCondition = Condition.None;
            public float ConditionDelay = 0.0f;
        }
    }
}
