/*
 * Adds animal behaviour on top of Being: per-tick upkeep for domestic animals, herd links between
 * a leader and its followers, the context actions the player gets, death messages, and the danger,
 * shelter and breeding checks that AI rules read. Animal-only fields live in AnimalSaveState,
 * which the constructor attaches to the Being save state. Herd links are two-sided: the leader's
 * Followers list and each follower's Reference. link sets both sides, and removeLinks clears both
 * on destroy and on death. tick advances ProductionTimer; isProductionReady and getProductionRatio
 * read it, and produce resets it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class Animal : Being
	{
		/// <summary>
		/// Followers is created by link and set back to null by removeLinks, so every reader must
		/// handle null. Reference holds the leader this animal follows. Threat is set by
		/// onEscapeThreat and cleared by tick once the animal is idle.
		/// </summary>
		public class AnimalSaveState
		{
			public EntityList<Animal> Followers = null;
			public EntityRef<Animal> Reference;
			public bool Alpha = false;
			/// <summary>
			/// Seconds of age-weighted active time, compared against the animal type's production
			/// time.
			/// </summary>
			public float ProductionTimer = 0f;
			/// <summary>
			/// Countdown in seconds that tick lowers. hasToCheckDanger reports true once it reaches
			/// zero or below, and setNextDangerCheck rearms it.
			/// </summary>
			public float NextDangerCheck = 0f;
			public EntityRef<PhysicalEntity> Threat = new EntityRef<PhysicalEntity>(null);
		}

		private GameObject mHumanAnchor = null;
		private AnimalSaveState mAnimalSaveState = new AnimalSaveState();

		public Animal() : base()
		{
			// Attaches the animal fields to the Being save state so they are held alongside the
			// base fields.
			mBeingSaveState.DerivedState = mAnimalSaveState;
		}

		public override void destroy()
		{
			// Links are cleared before base teardown so no leader or follower keeps pointing at
			// this animal.
			removeLinks();
			base.destroy();
		}

		public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
		{
			// Domestic types start on the Player team and every other type on Nature. This is set
			// before the base initialization runs.
			mSaveState.Team = entityType.hasAnyFlag(EntityFlags.Domestic) ? Team.Player : Team.Nature;
			base.initState(entityId, entityType, parameters);
		}

		public override void init()
		{
			updateSubtitle();
			base.init();

			// Neutral or airborne animals have nutrition, hydration and temperature all disabled.
			// Otherwise temperature is tracked only for domestic animals, nutrition is off for
			// commensal ones, and hydration keeps the base setting.
			if (getTeam() == Team.Neutral || getEnvironmentType() == EnvironmentType.Air)
			{
				mNutrition.setEnabled(false);
				mHydration.setEnabled(false);
				mTemperature.setEnabled(false);
			}
			else
			{
				mTemperature.setEnabled(hasAnyFlag(EntityFlags.Domestic));
                mNutrition.setEnabled(!hasAnyFlag(EntityFlags.Commensal));
			}

			mNutrition.setWarningSign(WarningSign.Count);
			mHydration.setWarningSign(WarningSign.Count);
			mTemperature.setWarningSign(WarningSign.Count);
			mStamina.setWarningSign(WarningSign.Count);

			// Producers start with repeat shearing or milking switched on, which tick uses to
			// create tasks automatically.
			initRepearContextActions();
		}

		public override void tick(float timeStep)
		{
			base.tick(timeStep);

			if (mAnimalSaveState.NextDangerCheck > 0f) mAnimalSaveState.NextDangerCheck -= timeStep;

			if (hasAnyFlag(EntityFlags.Domestic) && isAlive())
			{
				if (isActive())
				{
					// The timer only runs while the animal is active, scaled by
					// getProductionSpeedFactor. For example, a young producer on a 10 s step gains
					// 5 s. Non-producers are held at 0.
					if (producesMilk() || producesWool())
						mAnimalSaveState.ProductionTimer += timeStep * getProductionSpeedFactor();
					else
						mAnimalSaveState.ProductionTimer = 0f;
				}

				if ((isStatMin(mNutrition)) || (isStatMin(mHydration)) || (isStatMin(mTemperature)))
				{
					// Health is decayed by timeStep/300 while any of the three needs sits at its
					// minimum, four times the timeStep/1200 used for regeneration below.
					mHealth.decay(timeStep / 300);
				}
				
				TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

                // While attached, nutrition and hydration each go up by 1 every tick, regardless
                // of timeStep.
                if (getAttachedEntity() != null)
                {
                    mNutrition.increase(1);
                    mHydration.increase(1);
                }

                // Repeat shear and milk tasks are only created when the timer is ready and no task
                // targets this animal already, so a pending task is not duplicated.
                if (isRepeatContextAction(ContextActionType.Shear) && isProductionReady() && !taskManager.anyTasksTargeting(this))
                {
					taskManager.createEntityTask<TaskShear>(this);
				}
				if (isRepeatContextAction(ContextActionType.Milk) && isProductionReady() && !taskManager.anyTasksTargeting(this))
				{
					taskManager.createEntityTask<TaskMilk>(this);
				}

				// Player-owned, active, non-commensal domestic animals that reach their type's
				// death age get a slaughter task, unless something already targets them.
				if (getTeam() == Team.Player && isActive() &&
					getYearsOld() >= getAnimalType().getDeathYearsOld() && !taskManager.anyTasksTargeting(this) &&
					!hasAnyFlag(EntityFlags.Commensal))
				{
					taskManager.createEntityTask<TaskSlaughter>(this);
				}
			}

			// Health regenerates only for living domestic or player-controlled animals with no
			// condition and all three needs optimal.
			if (shouldRegenerateHealth() && !hasCondition() && isStatOptimal(mNutrition) && isStatOptimal(mHydration) && isStatOptimal(mTemperature))
			{
				mHealth.increase(timeStep / 1200);
			}

			// The remembered threat is dropped once the animal goes idle.
			if (isIdle()) mAnimalSaveState.Threat.Value = null;
		}

		public bool isPlayerControlled()
		{
			// Requires the AnimalControl gameplay flag and this animal's type to be the
			// settlement's controllable animal.
			SettlementManager settlementManager = TransientSingleton<SettlementManager>.CurrentInstance;
            return settlementManager.hasAnyGameplayFlag(GameplayFlags.AnimalControl) &&
                settlementManager.getControllableAnimal() == getAnimalType();
		}

		bool shouldRegenerateHealth()
		{
			if (isDead()) return false;
			if (hasAnyFlag(EntityFlags.Domestic)) return true;
			if (isPlayerControlled()) return true;
			return false;
		}

		float getProductionSpeedFactor()
		{
			// Old animals produce at 0.75 speed, young ones at 0.5, others at full speed.
			if (getAge() == Age.Old) return 0.75f;
			if (getAge() == Age.Young) return 0.5f;
			return 1f;
		}

		void initRepearContextActions()
		{
			if (producesWool()) setRepeatContextAction(ContextActionType.Shear, true);
			if (producesMilk()) setRepeatContextAction(ContextActionType.Milk, true);
		}

		public override bool isSelectable()
		{
			if (!base.isSelectable()) return false;
			// Airborne animals are never selectable, even if the base allows it.
			if (getAnimalType().getEnvironmentType() == EnvironmentType.Air) return false;
			return true;
		}

		public bool producesResource()
		{
			return producesWool() || producesMilk();
		}

		public override void updateSubtitle()
		{
			mSubtitle = AgeUtil.getAnimalAgeString(mBeingSaveState.Gender, mBeingSaveState.Age);
		}

		public AnimalType getAnimalType()
		{
			return (AnimalType)mSaveState.EntityType.Value;
		}

		public Animal getReference()
		{
			return mAnimalSaveState.Reference.Value;
		}

		public int getFollowerCount()
		{
			if (mAnimalSaveState.Followers != null) return mAnimalSaveState.Followers.Count;
			return 0;
		}

		public Animal getFollower(int i)
		{
			// No bounds or null check is made here. Callers keep i below getFollowerCount, which
			// is 0 while the list is null.
			return mAnimalSaveState.Followers[i];
		}

		/// <summary>
		/// Preconditions throw: the follower must be non-null and not already following anyone, and
		/// this leader must be neither destroyed nor dead. The list is created on first use, then
		/// both sides of the link are set.
		/// </summary>
		public void link(Animal follower)
		{
			if (follower == null) throw new Exception("Follower is nulll");
			if (isDestroyed()) throw new Exception("Can not follow destroyed animal");
			if (isDead()) throw new Exception("Can not follow dead animal");
			if (follower.mAnimalSaveState.Reference.Value != null) throw new Exception("Follower already follwing some other animal");

			if (mAnimalSaveState.Followers == null) mAnimalSaveState.Followers = new EntityList<Animal>();

			mAnimalSaveState.Followers.add(follower);
			follower.mAnimalSaveState.Reference = new EntityRef<Animal>(this);
		}

		/// <summary>
		/// Neutral animals get no rules, land animals get the full set, air animals only wander.
		/// Other environment types also get none.
		/// </summary>
		public override void createAiRules(AiRuleList ruleList)
		{
			EnvironmentType environmentType = getAnimalType().getEnvironmentType();

			if (getTeam() != Team.Neutral)
			{
				if (environmentType == EnvironmentType.Land)
				{
					ruleList.add(new AiRuleDomesticAnimalGoTransport());
					ruleList.add(new AiRuleDomesticAnimalDefend());
					ruleList.add(new AiRuleDomesticAnimalShelter());
					ruleList.add(new AiRuleAnimalAttackSettlement());
					ruleList.add(new AiRuleAnimalGuardYoung());
					ruleList.add(new AiRuleAttackWhenHungry());
					ruleList.add(new AiRuleAnimalCombat());
					ruleList.add(new AiRuleAnimalEscapeDanger());
					ruleList.add(new AiRuleAnimalGoDrink());
					ruleList.add(new AiRuleAnimalGoEatDeadAnimal());
					ruleList.add(new AiRuleAnimalHunt());
					ruleList.add(new AiRuleAnimalGoEatPlants());
					ruleList.add(new AiRuleAnimalFollowReference());
					ruleList.add(new AiRuleDomesticAnimalCombatPositions());
					ruleList.add(new AiRuleAnimalWander());
					ruleList.add(new AiRuleAnimalUnclip());
					ruleList.add(new AiRuleDomesticAnimalGoStore());
					ruleList.add(new AiRuleDomesticAnimalUnclip());					
					ruleList.add(new CommandAnimalAttack());
				}
				else if (environmentType == EnvironmentType.Air)
				{
					ruleList.add(new AiRuleAirAnimalWander());
				}
			}
		}

		/// <summary>
		/// Neutral animals map to "NeutralAnimals" and air animals to "AirAnimals". Every other
		/// non-neutral environment maps to "LandAnimals".
		/// </summary>
		public override string getAiRuleId()
		{
			if (getTeam() != Team.Neutral)
			{
				EnvironmentType environmentType = getAnimalType().getEnvironmentType();

				if (environmentType == EnvironmentType.Air)
				{
					return "AirAnimals";
				}

				return "LandAnimals";
			}

			return "NeutralAnimals";
		}

		/// <summary>
		/// The branches are exclusive and checked in order. A pending task offers only Cancel.
		/// Extractable resources offer Butcher. Otherwise a living animal gets owner actions if
		/// domestic and on the Player team, or capture and hunt if wild. Domestic animals on other
		/// teams get nothing.
		/// </summary>
		public override List<ContextAction> getContextActions()
		{
			List<ContextAction> ca = new List<ContextAction>();

			TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
			if (taskManager.anyTasksTargeting(this))
			{
				ContextAction a = new ContextAction(ContextActionType.CancelTask, GameAction.Remove);
				a.setTargetTask(taskManager.getTaskTargetting(new TaskTarget(this)));
				
				ca.Add(a);
			}
			else if (getExtractableResources() != null)
			{
				ContextAction butcher = new ContextAction(ContextActionType.Butcher,
					ContextActionFlags.RequiresExtractable | ContextActionFlags.DirectAllowed);
				butcher.setRequiredAttributes(ResourceAttribute.Butchering, ResourceAttribute.Count);
				ca.Add(butcher);
			}
            else if (isAlive())
			{
				if (hasAnyFlag(EntityFlags.Domestic))
				{
					if (getTeam() == Team.Player)
					{
						ContextAction slaughter = new ContextAction(ContextActionType.Slaughter, ContextActionFlags.RequiresAliveAnimal);
						slaughter.setRequiredAttributes(ResourceAttribute.Butchering, ResourceAttribute.Count);
						ca.Add(slaughter);

						if (producesWool())
						{
							ContextAction shear = new ContextAction(ContextActionType.Shear, ContextActionFlags.RequiresResource |
								ContextActionFlags.RequiresAliveAnimal | ContextActionFlags.RepeaterAllowed);
							shear.setRequiredAttributes(ResourceAttribute.Butchering, ResourceAttribute.Count);
							ca.Add(shear);
						}

						if (producesMilk())
						{
							ContextAction milk = new ContextAction(ContextActionType.Milk, ContextActionFlags.RequiresResource |
								ContextActionFlags.RequiresAliveAnimal | ContextActionFlags.RepeaterAllowed);
							ca.Add(milk);
						}
					}
				}
				else
				{
					TechType domesticationTech = getAnimalType().getDomesticationTech();
					// Capture is offered only for young animals whose type has a domestication
					// tech, and it requires that tech.
					if (getAge() == Age.Young && domesticationTech != null)
					{
						ContextAction capture = new ContextAction(ContextActionType.Capture, ContextActionFlags.RequiresYoungAnimal | ContextActionFlags.DirectAllowed);
						capture.setRequiredTech(domesticationTech);
						
						ca.Add(capture);
					}

					ContextAction hunt = new ContextAction(ContextActionType.Hunt, ContextActionFlags.DirectAllowed);
					hunt.setRequiredAttributes(ResourceAttribute.Hunting, ResourceAttribute.Count);
					ca.Add(hunt);
				}
			}

			return ca;
		}

		/// <summary>
		/// Only entry 0 of the recurrent production is checked. Milk also requires a female
		/// domestic animal, while wool below has no gender test.
		/// </summary>
		private bool producesMilk()
		{
			if (hasAnyFlag(EntityFlags.Domestic))
			{
				if (getGender() == Gender.Female)
				{
					EntityAmounts recurrentProduction = getAnimalType().getRecurrentProduction();
					if (recurrentProduction != null)
					{
						EntityAmount firstProduction = recurrentProduction.getEntry(0);
						return firstProduction.getEntityType() == TransientSingleton<EntityTypeConstants>.CurrentInstance.getMilkType();
					}
				}
			}

			return false;
		}

		private bool producesWool()
		{
			if (hasAnyFlag(EntityFlags.Domestic))
			{
                EntityAmounts recurrentProduction = getAnimalType().getRecurrentProduction();
                if (recurrentProduction != null)
                {
                    EntityAmount firstProduction = recurrentProduction.getEntry(0);
                    return firstProduction.getEntityType() == TransientSingleton<EntityTypeConstants>.CurrentInstance.getWoolType();
                }
			}

			return false;
		}

		public override void onDeath(DeathType deathType, Being attacker)
		{
			// The base death handling runs first, then the herd links are removed.
			base.onDeath(deathType, attacker);
			removeLinks();

			if (getTeam() == Team.Player)
			{
                string text = null;
				MessageFlags type = MessageFlags.Condensable;
				Texture2D icon = null;

                // Resident kills report as slaughter. Any other death is reported as negative
                // unless a commensal animal died of old age. The message key is "message_death_"
                // plus the converted death type name.
                if (attacker is Resident)
				{
					// Kills by residents are only reported up to the CopperAge. After that
					// era they produce no message.
					if (TransientSingleton<KnowledgeManager>.CurrentInstance.getEra() <= Era.CopperAge)
					{
						icon = GlobalResources.getContextIcon(ContextActionType.Slaughter);
						text = StringList.get("message_death_slaughtered", getName(), attacker != null ? attacker.getName() : string.Empty);
					}
				}
				else if (deathType != DeathType.OldAge || !hasAnyFlag(EntityFlags.Commensal))
				{
					icon = GlobalResources.getIcon(Icon.Death);
					string deathTypeString = Util.camelCaseToLowerCase(deathType.ToString());
					text = StringList.get("message_death_" + deathTypeString, getName(), attacker != null ? attacker.getName() : string.Empty);

					type |= MessageFlags.Negative;
				}

				if (text != null)
				{
					TransientSingleton<MessageLog>.CurrentInstance.add(text, icon, getIcon(), getPosition(), type);
				}

				if (hasAnyFlag(EntityFlags.Domestic))
                {
					// This runs after the death, so a count of zero means this was the player's
					// last living animal of the type.
					if (TransientSingleton<EntityManager>.CurrentInstance.getAliveBeingCount(Team.Player, getBeingType()) == 0)
					{
						TransientSingleton<MessageLog>.CurrentInstance.add(StringList.get("message_all_animals_dead", getName()),
							GlobalResources.getIcon(Icon.Death), getIcon(), getPosition(),
							MessageFlags.Warning);
					}
				}
			}

			// Only wild Nature animals killed by a Player-team attacker count as hunted.
			if (getTeam() == Team.Nature && attacker != null && attacker.getTeam() == Team.Player)
			{
                TransientSingleton<KnowledgeManager>.CurrentInstance.onAnimalHunted(this);
			}
		}

		override protected SfxDefinition getDeathSound()
		{
			return AudioList<AudioListGameEntities>.Instance.getDeathSound(getEntityType());
		}

		public override SfxDefinition getIdleSound(out float chance)
		{
			SfxDefinitionEntityIdle idleSound = AudioList<AudioListGameEntities>.Instance.getIdleSound(getBeingType());
			// When the being type has no idle sound, the chance is 0 and null is returned.
			if (idleSound != null) chance = idleSound.PlayChance;
			else chance = 0f;

			return idleSound;
		}

		/// <summary>
		/// Both sides of every link are cleared: followers lose their Reference, this animal is
		/// removed from its leader's list, and then its own list and Reference are dropped.
		/// </summary>
		private void removeLinks()
		{
			if (mAnimalSaveState.Followers != null)
			{
				int l = mAnimalSaveState.Followers.Count;
				for (int i = 0; i < l; i++)
				{
					Animal follower = mAnimalSaveState.Followers[i];
					if (follower != null)
					{
						follower.mAnimalSaveState.Reference.Value = null;
					}
				}
			}

			if (mAnimalSaveState.Reference.Value != null)
			{
                getReference().removeFollower(this);
			}

			mAnimalSaveState.Followers = null;
			mAnimalSaveState.Reference.Value = null;
		}

		public void setAlpha(bool alpha) { mAnimalSaveState.Alpha = alpha; }
		public bool isAlpha() { return mAnimalSaveState.Alpha; }
		/// <summary>
		/// Removes only the first match. Followers is used without a null check; removeLinks calls
		/// this only on a leader reached through Reference, and link always creates that leader's
		/// list.
		/// </summary>
		public void removeFollower(Entity entity)
		{
			int l = mAnimalSaveState.Followers.Count;
			for (int i = 0; i < l; i++)
			{
				if (mAnimalSaveState.Followers[i] == entity)
				{
					mAnimalSaveState.Followers.removeAt(i);
					break;
				}
			}
		}

		public override GameObject getModel()
		{
			return getAnimalType().getModel(mBeingSaveState.Age, mBeingSaveState.Gender);
		}

		public override int getColdProtection()
		{
			return getAnimalType().getColdProtection();
		}

		public override GuiLayout getTooltipLayout()
		{
			GuiGridLayout guiLayout = new GuiGridLayout(1);
			guiLayout.setOuterMargin(GuiConstants.getMargin());

			GuiLabel guiTitle = new GuiLabel(getIcon(), getName(), GuiElementSize.Medium, GuiFlags.AutoSize);
			guiTitle.setTextColor(GuiSettings.Instance.TextColor);
			guiLayout.add(guiTitle);

			GuiLabel guiSubtitle = new GuiLabel(null, getSubtitle(), GuiElementSize.Small, GuiFlags.AutoSize);
			guiSubtitle.setSkinFont(SkinFont.Normal);
			guiSubtitle.setTextColor(GuiSettings.Instance.TextColorDark);
			guiLayout.add(guiSubtitle);

			GuiLabel guiDescription = new GuiLabel(getDescription(), GuiElementSize.Small, GuiFlags.None, float.MaxValue);
			guiDescription.setTextColor(GuiSettings.Instance.TextColorDark);
			guiLayout.add(guiDescription);

			addTooltipBar(guiLayout, mHealth);
			addTooltipBar(guiLayout, mNutrition);
			addTooltipBar(guiLayout, mHydration);
			addTooltipBar(guiLayout, mTemperature);

			return guiLayout;
		}

		/// <summary>
		/// Each stat gets an icon and a bar. The bar receives getValue and getColor as delegates,
		/// so it can read live values rather than a snapshot.
		/// </summary>
		void addTooltipBar(GuiGridLayout gridLayout, Stat stat)
		{
			GuiGridLayout guiBarLayout = new GuiGridLayout(2);
			guiBarLayout.setMargin(0f);

			guiBarLayout.add(new GuiModifier(new GuiImage(GlobalResources.getIcon(stat.getIcon()), GuiElementSize.VerySmall), GuiSettings.Instance.IconColor));
			guiBarLayout.add(new GuiBar(stat.getName(), stat.getValue, stat.getColor,
                GuiElementSize.Small, GuiFlags.Smooth));

			gridLayout.add(guiBarLayout);
		}

		public override string getSelectionTooltip()
		{
			return getName() + " (" + AgeUtil.getAnimalAgeString(mBeingSaveState.Gender, mBeingSaveState.Age) + ")";
		}

		public override DangerLevel getDangerLevel()
		{
			// Predator scores +3, Retaliates +2, adult +1, max health above 400 +1, capped at
			// VeryHigh. For example, an adult retaliating non-predator with 300 health scores 3.
			int dangerValue = 0;

			AnimalType animalType = getAnimalType();

			if (animalType.isPredator()) dangerValue += 3;
			if (animalType.hasAnyFlag(EntityFlags.Retaliates)) dangerValue += 2;
			if (mBeingSaveState.Age == Age.Adult) dangerValue += 1;
			if (animalType.getMaxHealth() > 400f) dangerValue += 1;

			return (DangerLevel)Mathf.Min(dangerValue, (int)DangerLevel.VeryHigh);
		}

		public int getMaxHunters()
		{
			DangerLevel dangerLevel = getDangerLevel();
			// Low or Moderate danger allows 2 hunters, High or VeryHigh 3, any other level 1.
			if (dangerLevel == DangerLevel.Low || dangerLevel == DangerLevel.Moderate) return 2;
			if (dangerLevel == DangerLevel.High || dangerLevel == DangerLevel.VeryHigh) return 3;
			return 1;
		}

		public override float getEfficiencyRatio()
		{
            float efficiencyRatio = 1f;
			// Efficiency is halved when any one of the five stats is critical.
			if (isStatCritical(mHealth) || isStatCritical(mNutrition) || isStatCritical(mHydration) || isStatCritical(mTemperature) || isStatCritical(mStamina))
			{
				efficiencyRatio = 0.5f;
			}
			
			return efficiencyRatio;
		}

		public override float getAnimationSpeedScale(AnimationType animationType)
		{
			if (mBeingSaveState.Age == Age.Young && animationType == AnimationType.Moving) return 1.5f;
			return 1f;
		}

		public void produce(Being being)
		{
			// Generates the type's recurrent production for the given being, then restarts the
			// production cycle.
			TransientSingleton<EntityManager>.CurrentInstance.generateEntities(getAnimalType().getRecurrentProduction(), being, GenerationFlags.None);
			mAnimalSaveState.ProductionTimer = 0f;
		}

		public override bool hasToShelter()
		{
			if (hasAnyFlag(EntityFlags.Domestic))
			{
				// Domestic animals shelter when temperature falls below 0.25 or the season reduces
				// fauna. Wild animals never do.
				if (mTemperature.getValue() < 0.25f) return true;
				if (TransientSingleton<TerrainManager>.CurrentInstance.getSeasonDefinition().ReducedFauna) return true;
			}

			return false;
		}

		public override bool hasToExitShelter()
		{
			TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
			// A pending slaughter task forces the animal out. Otherwise it leaves once temperature
			// is not low and fauna is not reduced.
			if (taskManager.anyTasksTargeting<TaskSlaughter>(this)) return true;

			return !mTemperature.isLow() && !TransientSingleton<TerrainManager>.CurrentInstance.getSeasonDefinition().ReducedFauna;
		}

		public float getProductionRatio()
		{
			// For example, a timer of 30 against a production time of 120 gives 0.25. Values above
			// the production time clamp to 1.
			return Mathf.Clamp01(mAnimalSaveState.ProductionTimer / getAnimalType().getProductionTime());
		}

		public bool isProductionReady()
		{
			return isAlive() && isActive() && mAnimalSaveState.ProductionTimer >= getAnimalType().getProductionTime();
		}

		public override GameObject getCollisionModel()
		{
			// Collision always uses the male model, with old animals mapped to the adult shape.
			Age age = mBeingSaveState.Age == Age.Young ? Age.Young : Age.Adult;
			return getAnimalType().getModel(age, Gender.Male);
		}

		public override void onModelCreated(GameObject model)
		{
			base.onModelCreated(model);
			// The anchor is only available once a model has been created.
			mHumanAnchor = Util.getObjectWithTextTag(model, "HumanAnchor");
		}

		public bool canRetaliate()
		{
			// Requires an age of at least Young in Age's ordering, and a type that is a predator
			// or retaliates.
			return getAge() >= Age.Young &&
				(getAnimalType().isPredator() || getAnimalType().hasAnyFlag(EntityFlags.Retaliates));
		}

		public override float getCombatDistance()
		{
			return 30f;
		}

		public override SfxDefinition3D getHitVoice()
		{
			return AudioList<AudioListGameEntities>.Instance.getHitSound(getEntityType());
		}

		public bool canUnclip()
		{
			return mBeingSaveState.BeingState.canUnclip();
		}

		public bool anyYoungFollowers()
		{
			if (mAnimalSaveState.Followers != null)
			{
				int l = mAnimalSaveState.Followers.Count;
				for (int i = 0; i < l; i++)
				{
					Animal follower = mAnimalSaveState.Followers[i];
					if (follower != null && follower.getAge() == Age.Young) return true;
				}
			}
		
			return false;
		}

		public bool hasToCheckDanger()
		{
			return mAnimalSaveState.NextDangerCheck <= 0f;
		}

		public void setNextDangerCheck(float time)
		{
			mAnimalSaveState.NextDangerCheck = time;
		}

		/// <summary>
		/// Records the threat, then idles each follower whose shouldReactToAttack accepts it.
		/// </summary>
		public void onEscapeThreat(PhysicalEntity being)
		{
			mAnimalSaveState.Threat.Value = being;

			if (mAnimalSaveState.Followers != null)
			{
				int l = mAnimalSaveState.Followers.Count;
				for (int i = 0; i < l; i++)
				{
					Animal follower = mAnimalSaveState.Followers[i];
					if (follower != null && follower.shouldReactToAttack(being))
					{
						follower.setIdle(AnimationType.Count, 0f);
					}
				}
			}
		}

		public override bool isSimilar(PhysicalEntity physicalEntity)
		{
			Animal animal = physicalEntity as Animal;
			if (animal == null) return false;
			if (animal.isAlive() != isAlive()) return false;

			// Similar means an Animal of the same entity type that is also in the same alive or
			// dead state.
			return mSaveState.EntityType.Value == physicalEntity.getEntityType();
		}

		public PhysicalEntity getThreat()
		{
			return mAnimalSaveState.Threat.Value;
		}

		public override bool canGetPregnant()
		{
			// Only domestic animals can breed. Breeding stops when the type's limit amount drops
			// below -10, or, for shelter-requiring types, when capacity minus sheltering animals
			// drops below -20. For example, a capacity of 10 with 31 sheltering gives -21, so
			// breeding is blocked.
			if (hasAnyFlag(EntityFlags.Domestic))
			{
				int limitAmount = TransientSingleton<LimitsManager>.CurrentInstance.getAmountToLimit(getAnimalType());
				if (limitAmount < -10)
				{
					return false;
				}

				if (getAnimalType().requiresShelter())
				{
					int shelterAmount = TransientSingleton<EntityManager>.CurrentInstance.getAnimalCapacity() -
						TransientSingleton<EntityManager>.CurrentInstance.getShelteringAnimalCount();
					if (shelterAmount < -20)
					{
						return false;
					}
				}

				return true;
			}

			return false;
		}

		public GameObject getHumanAnchor()
		{
			return mHumanAnchor;
		}

		public override float getWanderPeriod()
		{
			return 60f;
		}

		public override float getConditonHealthDecrease()
		{
			return 1f / 360f;
		}

		public override bool shouldUseFastPathfinding()
		{
			// Fast pathfinding is used only while nothing is attached.
			return getAttachmentCount() == 0;
		}
	}
}
