/*
 * Implements the abstract base for human beings on top of Being. Human-only saved data lives in a
 * nested save state that is hooked into the base save state: name, task, held props, cooldowns and
 * behavior flags. The class adds rest and morale stats and runs per-tick stat decay, health
 * regeneration and cooldown countdowns. When a model is created it swaps in a head mesh picked by
 * era, age, gender and id, then clones and tints the materials, and destroy frees those clones.
 * Other helpers decide task eligibility, need recovery, weapon and prop choice, animation, sounds
 * and carrying limits from stats, slots and age.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan                                                                                                            
{
    /// <summary>
    /// Subclasses supply outfit colors. Values that must persist are kept in mHumanSaveState rather
    /// than in plain fields, because that object is attached to the base save state in the
    /// constructor.
    /// </summary>
    public abstract class Human : Being
    {
        /// <summary>
        /// Both stats are created in the constructor through addStat. initState later randomizes
        /// them along with every other non-health stat.
        /// </summary>
        protected Stat      mRest;
        protected Stat      mMorale;

        /// <summary>
        /// Attached to the base save state as its derived state in the constructor, so everything
        /// in it is saved and restored with the being.
        /// </summary>
        protected HumanSaveState mHumanSaveState = new HumanSaveState();

        /// <summary>
        /// Material clones made in assignMaterialColors. They are kept here so that destroy can
        /// free each one explicitly when the human goes away.
        /// </summary>
        private List<Material> mCreatedMaterials = new List<Material>();

        /// <summary>
        /// Serializable per-human data. Anything that must survive a save/load has to live here,
        /// because prop objects and materials are rebuilt from it.
        /// </summary>
        public class HumanSaveState
        {
            public String Name;
            /// <summary>
            /// Holds at most one task. setTask throws if one is already set, and clearTask resets
            /// it to null.
            /// </summary>
            public TaskRef Task;
            public EntityTypeRef<PhysicalEntityType> ActivePropRightHand;
            public EntityTypeRef<PhysicalEntityType> ActivePropLeftHand;
            public EntityTypeRef<PhysicalEntityType> ActivePropBack;
            public object DerivedState;
            public float IdleTime;
            /// <summary>
            /// onDirectCommand sets it to DirectTaskCooldownTime, and tick subtracts timeStep from
            /// it while no direct task is held. Any positive value means a direct task was recent.
            /// </summary>
            public float DirectTaskCooldown;
            /// <summary>
            /// Holds one entry per addMoraleCooldown call. While an entry for a structure type
            /// exists, canRecoverMoraleOnStructure returns false for that type.
            /// </summary>
            public List<StructureMoraleCooldown> StructureMoraleCooldowns = new List<StructureMoraleCooldown>();
            public BehaviorFlags BehaviorFlags;
        };

        public Human()
        {
            // Links the human save state into the base one before the stats are added, so the two
            // are stored as a single unit.
            mBeingSaveState.DerivedState = mHumanSaveState;
            // Rest and morale are added here on top of the inherited health, nutrition, hydration
            // and temperature stats that the methods below read.
            mRest           = addStat(StatType.Rest,        Icon.Rest,      WarningSign.Rest);
            mMorale         = addStat(StatType.Morale,      Icon.Morale,    WarningSign.Morale);
        }

        /// <summary>
        /// getMaxFetchDistance returns Low, Medium or Max depending on how good the stats are.
        /// </summary>
        public const float LowFetchDistance = 100;
        public const float MediumFetchDistance = 200;
        public const float MaxFetchDistance = 5000.0f;
        /// <summary>
        /// In onDeath, a human farther than this from the nearest regular structure, or with no
        /// structure at all, has every carried item destroyed.
        /// </summary>
        public const float MaxDropDistance = 500;
        /// <summary>
        /// playBattlecrySound plays only when the target is farther away than this.
        /// </summary>
        public const float BattlecryDistance = 15.0f;
        /// <summary>
        /// Copied into DirectTaskCooldown by onDirectCommand. It is in the same units as timeStep,
        /// since tick subtracts timeStep from it.
        /// </summary>
        public const float DirectTaskCooldownTime = 10;

        /// <summary>
        /// Must not return null, because assignMaterialColors throws when it does.
        /// </summary>
        public abstract OutfitColors getOutfitColors();

        /// <summary>
        /// Keeps a name passed in the parameters, or generates one from the gender when none is
        /// given. Every stat except health then gets a random start value in range(0.8, 1), so new
        /// humans do not all start identical.
        /// </summary>
        public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
        {
            base.initState(entityId, entityType, parameters);
            String name = parameters.getName();
            if (name == null)
            {
                name = NameGenerator.Instance.generate(getGender());
            }
            mHumanSaveState.Name = name;
            for (int i = 0; i < mPhysicalEntitySaveState.Stats.Count; i++) 
            {
                if (mPhysicalEntitySaveState.Stats[i].getStatType() != StatType.Health)
                {
                    mPhysicalEntitySaveState.Stats[i].setValue(RandomGenerator.Instance.range(0.8f, 1));
                }
            }
        }

        /// <summary>
        /// Runs the base cleanup first, then destroys each material clone recorded by
        /// assignMaterialColors.
        /// </summary>
        public override void destroy()
        {
            base.destroy();
            for (int i = 0; i < mCreatedMaterials.Count; i++)
            {
                UnityEngine.Object.Destroy(mCreatedMaterials[i]);
            }
        }

        /// <summary>
        /// The order matters. assignHead copies the head's shared material onto the placeholder
        /// renderer, and assignMaterialColors then clones every renderer's shared material, so the
        /// swapped-in head material gets tinted too.
        /// </summary>
        public override void onModelCreated(GameObject model)
        {
            assignHead(model);
            assignMaterialColors(model);
        }

        /// <summary>
        /// Picks skin and hair colors from the human type's palettes by entity id, and an outfit
        /// color setup from an RNG seeded by id. It then clones each renderer's material and writes
        /// the four tint colors into it.
        /// </summary>
        private void assignMaterialColors(GameObject model)
        {
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>();
            int rendererCount = renderers.Length;

            HumanType humanType = getHumanType();

            Color32[]                SkinColors  = humanType.getSkinColors();
            // Old humans use a separate hair palette; every other age uses the normal one.
            Color32[]                HairColors  = mBeingSaveState.Age == Age.Old ? humanType.getHairOldColors() : humanType.getHairColors();
            // Taking the id modulo the palette length keeps the choice stable for a given id. For
            // example, id 7 with 3 skin colors gives index 1 and id 8 gives index 2.
            Color                    SkinColor   = SkinColors[getId() % SkinColors.Length];
            Color                    HairColor   = HairColors[getId() % HairColors.Length];

            OutfitColors outfitColors = getOutfitColors();

            if (outfitColors == null)
            {
                throw new Exception("Could not get outfit colors for: " + GetType().Name);
            }

            //this prevents flickering if there is no clothes
            RandomGenerator outfitRNG = new RandomGenerator(getId());
            // Because the generator is seeded by id, range(0, ColorSetups.Length) yields the same
            // setup index every time this model is rebuilt for the same human.
            int setupNumber = outfitRNG.range(0, outfitColors.ColorSetups.Length);

            for (int i = 0; i < rendererCount; i++)
            {
                Renderer renderer = renderers[i];

                // Every renderer must have a shared material. One missing material aborts the
                // whole tinting with an exception.
                if (renderer.sharedMaterial == null)
                {
                    throw new Exception("Model " + model.name + ", is missing material in renderer");
                }

                // Each renderer gets its own clone so tints are per human and never change the
                // shared asset. Every clone is recorded for destroy, but only clones with the tint
                // property are assigned back to the renderer.
                Material material = UnityEngine.Object.Instantiate(renderer.sharedMaterial);
                mCreatedMaterials.Add(material);

                if (material.HasProperty(ShaderId.Tint))
                {
                    // Channel 1 is skin, 2 is hair, and 3 and 4 are the outfit setup's primary and
                    // secondary colors.
                    material.SetColor(ShaderId.TintColor1, SkinColor);
                    material.SetColor(ShaderId.TintColor2, HairColor);
                    material.SetColor(ShaderId.TintColor3, outfitColors.ColorSetups[setupNumber].Primary);
                    material.SetColor(ShaderId.TintColor4, outfitColors.ColorSetups[setupNumber].Secondary);
                    
                    renderer.material = material;
                }
            }
        }

        /// <summary>
        /// We need to setup model human to get animated by head bones
        /// </summary>
        private void assignHead(GameObject model)
        {
            // The head is chosen from the human type by the current era, age and gender, so the
            // same id can map to different heads in different eras.
            HumanType       humanType   = getHumanType();
            SuperEra        superEra    = KnowledgeManager.CurrentInstance.getSuperEra();
            Age             age         = getAge();
            Gender          gender      = getGender();
            // Variant index is id modulo headCount. For example, id 10 with 4 heads uses head 2.
            // headCount must be positive, or the modulo throws.
            int             headCount   = humanType.getHeadCount(superEra, age, gender);
            GameObject headModel        = humanType.getHead(superEra, age, gender, mSaveState.Id % headCount);

            //get mesh and bones from human head
            SkinnedMeshRenderer headMesh = headModel.GetComponentInChildren<SkinnedMeshRenderer>();
            // The head prefab is only a source of mesh and material. Its first skinned mesh
            // renderer is what gets copied.
            if (headMesh == null)
            {
                throw new GameException("Could not find head mesh in head model" + headModel.name);
            }

            //find skinned mesh renderer in model placeholder for head
            SkinnedMeshRenderer[]   renderers       = model.GetComponentsInChildren<SkinnedMeshRenderer>();
            SkinnedMeshRenderer     headBoneRoot    = null;
            // Every skinned renderer is checked. If more than one name contains "head"
            // (case-insensitive), the last match is used.
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].gameObject.name.ToLower().Contains("head"))
                {
                    headBoneRoot = renderers[i];
                }
            }

            // The body model must contain a placeholder renderer named with "head", otherwise the
            // swap cannot proceed.
            if (headBoneRoot == null)
            {
                throw new GameException("Could not find mesh head in model " + model.name);
            }

            // Bone count and root bone mismatches only produce on-screen warnings and do not stop
            // the swap.
            if (headBoneRoot.bones.Length != headMesh.bones.Length)
            {
                ErrorManager.visualWarning("Head: " + headMesh.name + ", has " + headMesh.bones.Length + ", bones and it should have: " + headBoneRoot.bones.Length, 120.0f);
            }
            
            if(headBoneRoot.rootBone.name != headMesh.rootBone.name)
            {
                ErrorManager.visualWarning("Head: " + headMesh.name + ", has root bone " + headMesh.rootBone.name + ", and it should be: " + headBoneRoot.rootBone.name, 120.0f);
            }

            // Renames the placeholder so that the swapped object and its source mesh can be
            // identified in the scene hierarchy.
            headBoneRoot.gameObject.name = "Replaced Head Mesh: " + headMesh.sharedMesh.name;

            // Only the mesh and material are replaced. The placeholder keeps its own bones array
            // and root bone, which is why the bone count and root bone checks above are
            // meaningful.
            headBoneRoot.sharedMesh     = headMesh.sharedMesh;//copy mesh
            headBoneRoot.sharedMaterial = headMesh.sharedMaterial;
        }

        /// <summary>
        /// Prop objects are not saved, so init rebuilds them from the saved prop types. The
        /// isActive guard is needed because setActiveProp throws for inactive humans.
        /// </summary>
        public override void init()
        {
            base.init();
            updateSubtitle();

            if (isActive())
            {
                setActiveProp(mHumanSaveState.ActivePropRightHand.Value,
                              mHumanSaveState.ActivePropLeftHand.Value,
                              mHumanSaveState.ActivePropBack.Value);
            }
        }

        /// <summary>
        /// The per-step update, after the base tick. It decays rest, moves dead humans with nothing
        /// left to extract to decaying, damages health and morale when a survival stat is at
        /// minimum or regenerates health when all are optimal, and applies disaster morale loss.
        /// Finally it counts down structure morale cooldowns and the direct task cooldown.
        /// </summary>
        public override void tick(float timeStep)
        {
            base.tick(timeStep);

            //update rest
            if (mRest != null && mRest.isEnabled() && !isRecovering())
            {
                // Rest is left alone while the human is recovering, and when the stat is null or
                // disabled.
                float decayFactor   = 1.0f;

                //decrease rest even faster during alerts
                if(SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.Alert && getTeam() == Team.Player)
                {
                    decayFactor = 0.5f;
                }

                mRest.decay(decayFactor * timeStep / 1500.0f);
            }

            //if being died and has no resources left in it, begin to decay
            if (mBeingSaveState.ExtractableResources == null && mBeingSaveState.BeingState is BeingStateDead)
            {
                setState(BeingStateDecaying.create());
            }

            // Health and morale decay when any of nutrition, hydration or temperature sits at its
            // minimum, and only if canDecayStats allows it.
            if ( isStatMin(mNutrition) || isStatMin(mHydration) || isStatMin(mTemperature))
            {
                if (canDecayStats())
                {
                    // Factor is 1, or 0.25 while recovering, then times 0.75 for adults and 1.25
                    // for any other age. A recovering adult gets 0.1875, so with timeStep 1 health
                    // decays by 0.1875/300 and morale by 0.1875/120.
                    float factor           = isRecovering() ? 0.25f : 1.0f;
                    factor                *= getAge() == Age.Adult ? 0.75f : 1.25f;
                    bool wasHealthy        = mHealth.getValue() >= 0.75f;
                    mHealth.decay(factor * timeStep / 300.0f);
                    mMorale.decay(factor * timeStep / 120.0f);  
                    // A disease roll happens only on the tick when health first drops from at
                    // least 0.75 to below it. A human who is already below 0.75 is not rolled
                    // again until health recovers above that line.
                    if (wasHealthy && mHealth.getValue() < 0.75f && RandomGenerator.Instance.range(0, 8) == 0)
                    {
                        setDelayedCondition(Condition.Disease);
                    }
                }
            }
            else if(!hasCondition() && 
                    isStatOptimal(mNutrition) && 
                    isStatOptimal(mHydration) && 
                    isStatOptimal(mTemperature))
            {
                mHealth.increase(timeStep / 1200.0f);
            }

            if (mMorale != null && mMorale.isEnabled())
            {
                //decrease morale if disaster is ocurring
                Disaster disaster = DisasterManager.CurrentInstance.getCurrentDisaster();
                if (disaster != null)
                {
                    // Disaster morale loss scales linearly with timeStep and is applied on top of
                    // any starvation loss above.
                    mMorale.decay(disaster.getMoraleDecrease() * timeStep);
                }
            }

            //update morale cooldowns
            int cooldownCount = mHumanSaveState.StructureMoraleCooldowns.Count;
            // Counts down each cooldown. The break stops the loop right after one removal, so at
            // most one finished cooldown is dropped per tick and the loop never reads past the
            // shortened list.
            for (int i = 0; i < cooldownCount; i++)
            {
                if (mHumanSaveState.StructureMoraleCooldowns[i].update(timeStep))
                {
                    //remove cooldowns that are over
                    mHumanSaveState.StructureMoraleCooldowns.RemoveAt(i);
                    break;
                }
            }

            // While a direct task is held, onDirectCommand keeps resetting the cooldown to its
            // full value. Once the direct task ends, the countdown starts, so
            // hadDirectTaskRecently stays true for DirectTaskCooldownTime afterwards.
            Task task = getTask();
            if (task != null && task.isDirect())
            {
                onDirectCommand();
            }
            else
            {
                mHumanSaveState.DirectTaskCooldown -= timeStep;
            }
        }

        /// <summary>
        /// The subtitle depends only on gender and age, so callers need to call this again after
        /// either one changes.
        /// </summary>
        public override void updateSubtitle()
        {
            mSubtitle = AgeUtil.getHumanAgeString(mBeingSaveState.Gender, mBeingSaveState.Age);
        }

        /// <summary>
        /// Registers this human as a performer on the task before storing it. The task must be
        /// non-null, and a task already held makes this throw, so callers must clearTask first.
        /// </summary>
        public void setTask(Task task)
        {
            if (mHumanSaveState.Task.Value != null)
            {
                throw new Exception("Human already has task assigned to them");
            }
            task.addPerformer(this);
            mHumanSaveState.Task.Value = task;
        }

        public Task getTask()
        {
            return mHumanSaveState.Task.Value;
        }

        /// <summary>
        /// Skips removePerformer for a task that is already destroyed, but always clears the stored
        /// reference. It can therefore be called after the task has gone away, or when none is set.
        /// </summary>
        public void clearTask()
        {
            Task task = mHumanSaveState.Task.Value;
            if (task != null && !task.isDestroyed())
            {
                task.removePerformer(this);
            }
            mHumanSaveState.Task.Value = null;
        }

        public override String getName()
        {
            return mHumanSaveState.Name;
        }

        /// <summary>
        /// The entity type of a human is expected to be a HumanType; the cast throws otherwise.
        /// </summary>
        public HumanType getHumanType()
        {
            return (HumanType)mSaveState.EntityType.Value;
        }

        public override Texture2D getIcon()
        {
            return getHumanType().getIcon(mBeingSaveState.Gender, mBeingSaveState.Age);
        }

        public Stat getRest()
        {
            return mRest;
        }

        public Stat getMorale()
        {
            return mMorale;
        }

        /// <summary>
        /// Builds a one-column layout with icon and name, then the description, then bars for
        /// health, rest, nutrition, hydration and temperature. Morale is not shown.
        /// </summary>
        public override GuiLayout getTooltipLayout()
        {
            GuiGridLayout guiLayout = new GuiGridLayout(1, GuiFlags.None);

            guiLayout.setOuterMargin(GuiConstants.getMargin());

            GuiLabel topLabel = new GuiLabel(getIcon(), getName(), GuiElementSize.Medium, GuiFlags.AutoSize);
            topLabel.setTextColor(GuiSettings.Instance.TextColor);
            guiLayout.add(topLabel);

            GuiLabel descriptionLabel = new GuiLabel(getDescription(), GuiElementSize.Small, GuiFlags.AutoSize, float.MaxValue);
            descriptionLabel.setTextColor(GuiSettings.Instance.TextColorDark);
            guiLayout.add(descriptionLabel);

            addTooltipBar(guiLayout, mHealth);
            addTooltipBar(guiLayout, mRest);
            addTooltipBar(guiLayout, mNutrition);
            addTooltipBar(guiLayout, mHydration);
            addTooltipBar(guiLayout, mTemperature);
            return guiLayout;
        }

        /// <summary>
        /// The bar reads value and color through callbacks, so an open tooltip follows stat changes
        /// made after it was built.
        /// </summary>
        private void addTooltipBar(GuiGridLayout gridLayout, Stat stat)
        {
            GuiGridLayout layout = new GuiGridLayout(2, GuiFlags.None);
            layout.setMargin(0);
            layout.add(new GuiImage(GlobalResources.getIcon(stat.getIcon()), GuiElementSize.VerySmall));
            layout.add(new GuiBar(stat.getName(), new FloatCallback(stat.getValue), new ColorCallback(stat.getColor), GuiElementSize.Small, GuiFlags.Smooth));
            gridLayout.add(layout);
        }

        /// <summary>
        /// Slot layout depends on age: young humans get child slots, old humans old slots, everyone
        /// else the regular slots. The result is null when canHaveSlots is false.
        /// </summary>
        public override SlotDefinition[] getSlotDefinitions()
        {
            if (canHaveSlots())
            {
                HumanType humanType = getHumanType();
                if (mBeingSaveState.Age == Age.Young)
                {
                    return humanType.getChildSlots();
                }
                else if (mBeingSaveState.Age == Age.Old)
                {
                    return humanType.getOldSlots();
                }
                else
                {
                    return humanType.getSlots();
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Like hasToDrink and hasToRest, this defers to hasToRecoverStat, so a merely low need
        /// only counts while the human is idle and there is no alert.
        /// </summary>
        public bool hasToEat()
        {
            return hasToRecoverStat(mNutrition);
        }

        public bool hasToDrink()
        {
            return hasToRecoverStat(mHydration);
        }

        public bool hasToRest()
        {
            return hasToRecoverStat(mRest);
        }

        /// <summary>
        /// A need for warmth leads to shelter only when neither food nor water is critical. Those
        /// critical needs are also what hasToExitShelter uses to leave, so the two methods do not
        /// work against each other.
        /// </summary>
        public override bool hasToShelter()
        {
            return hasToRecoverStat(mTemperature) && !mNutrition.isCritical() && !mHydration.isCritical();
        }

        /// <summary>
        /// Also exits once temperature reaches its maximum, so a human is never kept inside after
        /// warming up fully.
        /// </summary>
        public override bool hasToExitShelter()
        {
            return mNutrition.isCritical() || mHydration.isCritical() || mTemperature.isMax();
        }

        /// <summary>
        /// Critical food or water always means exit. In an operational watchtower a human stays
        /// only when holding a hunting tool. In another operational structure a human stays when
        /// holding no hunting tool or when health is critical. In all other cases, including a null
        /// or non-operational structure, the human exits.
        /// </summary>
        public bool shouldExitShelterOnAlert(Structure structure)
        {
            if(getNutrition().isCritical() || getHydration().isCritical())
            {
                return true;
            }

            if (structure != null && structure.isOperational())
            {
                if(structure.hasAnyFlag(EntityFlags.Watchtower))
                {
                    if (hasTool(ResourceAttribute.Hunting))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!hasTool(ResourceAttribute.Hunting) || getHealth().isCritical())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool hasToRecoverMorale()
        {
            return hasToRecoverStat(mMorale);
        }

        /// <summary>
        /// A critical stat always counts. A stat that is only low counts just when there is no
        /// alert, no task, nothing attached and no heavy item carried, so low needs do not
        /// interrupt work or hauling.
        /// </summary>
        public bool hasToRecoverStat(Stat stat)
        {
            if (stat.isCritical())
            {
                return true;
            }
            else if (SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.NoAlert &&
                    stat.isLow() &&
                    mHumanSaveState.Task.Value == null &&
                    getAttachedEntity() == null &&
                    !containsAny(EntityFlags.Heavy))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// With an outfit, the model variant name comes from the outfit type's id after
        /// lowerCaseToCamelCase, with "Outfit" removed. Without an outfit, the default variant for
        /// the current era is used.
        /// </summary>
        public override GameObject getModel()
        {
            Resource outfit = getOutfit();
            HumanType humanType = getHumanType();
            if (outfit != null)
            {
                return humanType.getModel(mBeingSaveState.Age, mBeingSaveState.Gender, outfit.getEntityType().getId().lowerCaseToCamelCase().Replace("Outfit", String.Empty));
            }
            else
            {
                if (KnowledgeManager.CurrentInstance.getSuperEra() == SuperEra.MetalAge)
                {
                    return getHumanType().getModel(mBeingSaveState.Age, mBeingSaveState.Gender, "DefaultMetalAge");
                }
                else
                {
                    return getHumanType().getModel(mBeingSaveState.Age, mBeingSaveState.Gender, "Default");
                }
            }
        }

        /// <summary>
        /// Cold protection is the highest Warmth value among tool and clothing slots, not their
        /// sum.
        /// </summary>
        public override int getColdProtection()
        {
            return getToolsAttribute(ResourceAttribute.Warmth);
        }

        public GameObject setToolProp(ResourceType weapon)
        {
            // Arrow weapons go in the left hand. setActiveProp then returns the left prop object,
            // which callers use for projectiles.
            if(weapon != null && weapon.getProjectileType() == ProjectileType.Arrow)
            {
                return setActiveProp(null, weapon);//set tool on left hand, cause in right it shows a free arrow
            }
            else
            {
                return setActiveProp(weapon, null);
            }
        }

        /// <summary>
        /// Saves the three prop types first, so init can rebuild them after loading. It then
        /// removes the existing prop objects by tag and instantiates new ones under the anchors. A
        /// null type clears that slot. The return value is the left prop if one was made, else the
        /// right prop, which may be null.
        /// </summary>
        public override GameObject setActiveProp(PhysicalEntityType rightHandProp, PhysicalEntityType leftHandProp = null, PhysicalEntityType backProp = null)
        {
            if (!isActive())
            {
                throw new GameException("Can not set prop for inactive object: " + getName());
            }
            mHumanSaveState.ActivePropRightHand.Value   = rightHandProp;
            mHumanSaveState.ActivePropLeftHand.Value    = leftHandProp;
            mHumanSaveState.ActivePropBack.Value        = backProp;

            // Props are found by a text tag in their object name. addProp appends the same tag
            // strings, so the tags used here must match the ones passed there.
            destroyProp("(HandPropRight)");
            destroyProp("(HandPropLeft)");
            destroyProp("(PropBack)");

            GameObject rightProp                = addProp(rightHandProp,    "HandAnchorRight",  "(HandPropRight)");
            GameObject leftProp                 = addProp(leftHandProp,     "HandAnchorLeft",   "(HandPropLeft)");
            // The back prop object is created but never returned; it is only tracked through its
            // saved type and tag.
            addProp(backProp,       "BackAnchor",       "(PropBack)");

            if (leftProp != null)
            {
                return leftProp;//used for projectiles
            }
            else
            {
                return rightProp;//used for animation to work around being active state
            }
        }

        public override PhysicalEntityType getActiveProp()
        {
            return mHumanSaveState.ActivePropRightHand.Value;
        }

        /// <summary>
        /// Only the two hand slots are checked; a tool on the back does not count.
        /// </summary>
        public bool anyToolProps()
        {
            {
                PhysicalEntityType prop = mHumanSaveState.ActivePropRightHand.Value;
                if (prop != null && prop.hasAnyFlag(EntityFlags.Tool))
                {
                    return true;
                }
            }

            {
                PhysicalEntityType prop = mHumanSaveState.ActivePropLeftHand.Value;
                if (prop != null && prop.hasAnyFlag(EntityFlags.Tool))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Destroys every object under the model that carries the tag, so any duplicate props are
        /// all removed too.
        /// </summary>
        private void destroyProp(string propName)
        {
            GameObject[] existingProps = Util.getObjectsWithTextTag(mObject, propName);

            if (existingProps != null)
            {
                for (int i = 0; i < existingProps.Length; i++)
                {
                    UnityEngine.Object.Destroy(existingProps[i]);
                }
            }
        }

        /// <summary>
        /// Returns null for a null prop type, or when the model has no anchor with the tag. In that
        /// case the prop is not shown, although setActiveProp has already recorded its type.
        /// </summary>
        private GameObject addProp(PhysicalEntityType prop, string anchorTag, string propTag)
        {
            if (prop != null)
            {
                //get Anchor
                GameObject anchor = Util.getObjectWithTextTag(mObject, anchorTag);

                if (anchor != null)
                {
                    GameObject propObject   = UnityEngine.Object.Instantiate(prop.getModel());
                    propObject.name         = prop.getName() + propTag;//set name for easier debugging
                    propObject.transform.SetParent(anchor.transform, false);
                    return propObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Precedence is: a transport's own animation, then what the right hand holds (falling back
        /// to the left hand), then plain or wounded movement. A wounded pose applies only with a
        /// tool or with empty hands.
        /// </summary>
        public override AnimationType getMovingAnimation()
        {
            Transport transport = getAttached<Transport>();
            if (transport != null)
            {
                return transport.getTransportType().getAnimation();
            }
            else
            {

                PhysicalEntityType entityType = mHumanSaveState.ActivePropRightHand.Value;
                if (entityType == null)
                {
                    entityType = mHumanSaveState.ActivePropLeftHand.Value;
                }
                if (entityType != null)
                {
                    if (entityType.hasAnyFlag(EntityFlags.Heavy))
                    {
                        // Heavy held types are taken to be resource types; the cast throws for any
                        // other type.
                        ResourceType resourceType = (ResourceType)entityType;
                        if (resourceType.getSubCategory() == SubCategory.Raw)
                        {
                            return AnimationType.CarryingOre;
                        }
                        else
                        {
                            return AnimationType.CarryingHeavy;
                        }
                    }
                    else if (entityType.hasAnyFlag(EntityFlags.Tool))
                    {
                        // getEfficiencyRatio returns only 1 or 0.5, so this threshold selects the
                        // wounded animation exactly when some stat is critical.
                        if (getEfficiencyRatio() < 0.75f)
                        {
                            return AnimationType.MovingWounded;
                        }
                        else
                        {
                            return AnimationType.CarryingLight;
                        }
                    }
                    else if (entityType.hasAnyFlag(EntityFlags.OveheadAnimation))
                    {
                        return AnimationType.CarryingWater;

                    }
                    else
                    {
                        return AnimationType.Carrying;
                    }
                }
                else
                {
                    if (getEfficiencyRatio() < 0.75f)
                    {
                        return AnimationType.MovingWounded;
                    }
                    else
                    {
                        return AnimationType.Moving;
                    }
                }
            }
        }

        /// <summary>
        /// For each non-empty resource slot, checks the type of its first entity. The result is
        /// true when that type is in neither the required nor the optional list of the current
        /// task. Without a task the result is false. Optional materials may be null, but required
        /// materials are used without a null check.
        /// </summary>
        public bool hasAnyTaskIrrelevantResources()
        {
            Task task = mHumanSaveState.Task.Value;
            if (task != null)
            {
                EntityAmounts requiredAmounts   = task.getRequiredMaterials();
                EntityAmounts optionalAmounts   = task.getOptionalMaterials();
                SlotStorage slotStorage         = mPhysicalEntitySaveState.SlotStorage;
                int slotCount = slotStorage.getSlotCount();
                for (int i = 0; i < slotCount; i++)
                {
                    Slot slot = slotStorage.getSlot(i);
                    if (slot.getSlotType() == SlotType.Resource && slot.getAmount() > 0)
                    {
                        EntityType entityType = slot.getEntity(0).getEntityType();
                        if (requiredAmounts.getAmount(entityType) == 0)
                        {
                            if (optionalAmounts == null || optionalAmounts.getAmount(entityType) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public virtual void onArrivedSettlement()
        {

        }

        /// <summary>
        /// Linear scan over the cooldown list. Any entry for the structure type blocks recovery
        /// there until tick removes it.
        /// </summary>
        public bool canRecoverMoraleOnStructure(StructureType structureType)
        {
            int count = mHumanSaveState.StructureMoraleCooldowns.Count;
            for (int i = 0; i < count; i++)
            {
                if (mHumanSaveState.StructureMoraleCooldowns[i].getStructureType() == structureType)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Appends without checking for an existing entry, so callers are expected to test
        /// canRecoverMoraleOnStructure first.
        /// </summary>
        public void addMoraleCooldown(StructureType structureType)
        {
            mHumanSaveState.StructureMoraleCooldowns.Add(new StructureMoraleCooldown(structureType));
        }

        /// <summary>
        /// Prefers a hunting tool and falls back to a fighting tool. Returns null when neither is
        /// held.
        /// </summary>
        public Resource findWeapon()
        {
            Resource bestWeapon = findTool(ResourceAttribute.Hunting);
            if (bestWeapon == null)
            {
                bestWeapon = findTool(ResourceAttribute.Fighting);
            }
            return bestWeapon;
        }

        /// <summary>
        /// Distance is measured to the target's edge. For example, a flat distance of 10 to a
        /// target with half size 4 gives 6, which is within 7, so a fighting tool is preferred. At
        /// 12 and half size 4 the result is 8, so a hunting tool is preferred. Each branch falls
        /// back to the other kind.
        /// </summary>
        public Resource findBestWeapon(PhysicalEntity target)
        {
            float distance = MathUtil.flatDistance(getPosition(), target.getPosition());
            distance -= target.getMaxHalfSize();
            if (distance > 7.0f)
            {
                Resource bestWeapon = findTool(ResourceAttribute.Hunting);
                if (bestWeapon == null)
                {
                    bestWeapon = findTool(ResourceAttribute.Fighting);
                }
                return bestWeapon;
            }
            else
            {
                Resource bestWeapon = findTool(ResourceAttribute.Fighting);
                if (bestWeapon == null)
                {
                    bestWeapon = findTool(ResourceAttribute.Hunting);
                }
                return bestWeapon;
            }
        }

        /// <summary>
        /// Unlike the health regeneration check in tick, this also requires health, morale and rest
        /// to be optimal.
        /// </summary>
        public bool areStatsOptimal()
        {
            return isStatOptimal(mHealth) &&
                   isStatOptimal(mMorale) &&
                   isStatOptimal(mRest) &&
                   isStatOptimal(mNutrition) &&
                   isStatOptimal(mHydration) &&
                   isStatOptimal(mTemperature);
        }

        /// <summary>
        /// Binary result: 1 when no stat is critical, otherwise 0.5. Callers compare it against
        /// 0.75 to detect wounded movement.
        /// </summary>
        public override float getEfficiencyRatio()
        {
            if (!isStatCritical(mHealth) && !isStatCritical(mMorale) && !isStatCritical(mRest) &&
                !isStatCritical(mNutrition) && !isStatCritical(mHydration) && !isStatCritical(mTemperature))
            {
                return 1.0f;
            }
            else
            {
                return 0.5f;
            }
        }

        public Resource getOutfit()
        {
            return findItem(SlotType.Clothing);
        }

        /// <summary>
        /// Adds what the current transport holds to the human's own slots, so carried and
        /// transported amounts are counted together.
        /// </summary>
        public int getContainedAmountInSlotsOrTransport(PhysicalEntityType entityType)
        {
            int amount = getContainedAmount(entityType);
            Transport transport = getCurrentTransport();
            if (transport != null)
            {
                amount += transport.getContainedAmount(entityType);
            }
            return amount;
        }

        public override String ToString()
        {
            return getName();
        }

        /// <summary>
        /// Young age takes precedence over gender when choosing the death sound.
        /// </summary>
        protected override SfxDefinition getDeathSound()
        {
            if (mBeingSaveState.Age == Age.Young)
            {
                return AudioList<AudioListGame>.Instance.DeathChild;
            }
            else
            {
                if (mBeingSaveState.Gender == Gender.Female)
                {
                    return AudioList<AudioListGame>.Instance.DeathFemale;
                }
                else
                {
                    return AudioList<AudioListGame>.Instance.DeathMale;
                }
            }
        }

        /// <summary>
        /// The idle chance is written before the branch, so it is the same for every age and
        /// gender.
        /// </summary>
        public override SfxDefinition getIdleSound(out float chance)
        {
            chance = AudioList<AudioListGame>.Instance.HumanIdleChance;

            if (mBeingSaveState.Age == Age.Young)
            {
                return AudioList<AudioListGame>.Instance.IdleChild;
            }
            else
            {
                if (mBeingSaveState.Gender == Gender.Female)
                {
                    return AudioList<AudioListGame>.Instance.IdleFemale;
                }
                else
                {
                    return AudioList<AudioListGame>.Instance.IdleMale;
                }
            }
        }

        public SfxDefinition getVictorySound()
        {
            if (mBeingSaveState.Gender == Gender.Female)
            {
                return AudioList<AudioListGame>.Instance.VictoryMale;
            }
            else
            {
                return AudioList<AudioListGame>.Instance.VictoryMale;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failing one returns false. Only thirst blocks
        /// assignment here; hunger and rest do not.
        /// </summary>
        public bool canBeAssignedTask()
        {
            //check for preconditions

            if (!areTasksAllowed())
            {
                return false;
            }

            if (hasToDrink())
            {
                return false;
            }

            if (hadDirectTaskRecently())
            {
                return false;
            }

            if (isDead())
            {
                return false;
            }

            if (!isActive())
            {
                return false;
            }

            if (getTask() != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Detaches everything only when the attached entity is flagged VeryHeavy; any other
        /// attachment is kept.
        /// </summary>
        public void detachVeryHeavyTransport()
        {
            PhysicalEntity attachedEntity = getAttachedEntity();
            if (attachedEntity != null && attachedEntity.hasAnyFlag(EntityFlags.VeryHeavy))
            {
                detachAll();
            }
        }

        /// <summary>
        /// After dropping, setAutoResourceProp picks a prop for what is still carried. With the
        /// transport detached, it can choose a resource or tool prop again.
        /// </summary>
        public void dropHeavyItemsAndTransport()
        {
            detachAll();
            dropItems(SlotType.Resource, EntityFlags.Heavy, null);
            setAutoResourceProp();
        }

        public void dropHeavyItemsOnly()
        {
            dropItems(SlotType.Resource, EntityFlags.Heavy, null);
            setAutoResourceProp();
        }

        /// <summary>
        /// Without an attachment, the prop shows a heavy carried resource first, then any resource,
        /// then falls back to a tool. While something is attached, every prop is cleared.
        /// </summary>
        public void setAutoResourceProp()
        {
            if (getAttachedEntity() == null)
            {
                // findItem returns something that is cast to Resource here; a non-Resource result
                // would make the cast throw.
                Resource resource = (Resource)findItem(EntityFlags.Heavy);
                if (resource != null)
                {
                    setActiveProp(resource.getResourceType(), null, null);
                }
                else
                {
                    resource = findItem(SlotType.Resource);
                    if (resource != null)
                    {
                        setActiveProp(resource.getResourceType(), null, null);
                    }
                    else
                    {
                        setAutoToolProp();
                    }
                }
            }
            else
            {
                setActiveProp(null, null, null);
            }
        }
        
        /// <summary>
        /// Only affects the moving state; in any other state nothing happens.
        /// </summary>
        public void resetWalkAnimation()
        {
            BeingStateMoving being = mBeingSaveState.BeingState as BeingStateMoving;
            if(being != null)
            {
                being.resetWalkAnimation();
            }
        }

        /// <summary>
        /// does not do anything if the human is currenty attached to an entity
        /// </summary>
        public void setAutoToolProp()
        {
            // Fighting tools are preferred over hunting tools here, which is the reverse of
            // findWeapon.
            if (getAttachedEntity() == null)
            {
                Resource resource = findTool(ResourceAttribute.Fighting);
                if (resource == null)
                {
                    resource = findTool(ResourceAttribute.Hunting);
                }
                if (resource != null)
                {
                    setToolProp(resource.getResourceType());
                }
                else
                {
                    setActiveProp(null, null, null);
                }
            }
            else
            {
                setActiveProp(null, null, null);
            }
        }

        /// <summary>
        /// VeryHeavy resources can never be carried. Young humans also cannot carry Heavy resources
        /// or any resource farther than 200 units away, since a sqrMagnitude of 40000 equals a
        /// distance of 200 squared.
        /// </summary>
        public bool canCarryResource(Resource resource)
        {
            if(resource.hasAnyFlag(EntityFlags.VeryHeavy))
            {
                return false;
            }

            if (mBeingSaveState.Age == Age.Young)
            {
                if (resource.hasAnyFlag(EntityFlags.Heavy))
                {
                    return false;
                }

                if ((resource.getPosition() - getPosition()).sqrMagnitude > 40000.0f)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Loads the primary resource into the transport if there is one, otherwise into the
        /// human's own resource slots. Secondary targets are tried only after the primary load
        /// succeeds, and only those that are unlocked and inside the radius. Their own success is
        /// ignored, and the transport props are refreshed once at the end.
        /// </summary>
        public bool loadResources(Resource resource, EntityList<PhysicalEntity> secondaryTargets, float secondaryTargetRadius)
        {
            Transport transport = getCurrentTransport();

            bool success = false;

            if (transport != null)
            {
                success = transport.loadResourceFromStructureOrGround(resource, SlotType.Count);
            }
            else
            {
                success = loadResourceFromStructureOrGround(resource, SlotType.Resource);
            }
            if (success)
            {
                if (secondaryTargets != null)
                {
                    for (int i = 0; i < secondaryTargets.Count; i++)
                    {
                        // Every secondary target is expected to be a Resource; the cast throws
                        // otherwise.
                        Resource secondaryTarget = (Resource)secondaryTargets[i];
                        if (secondaryTarget != null && !secondaryTarget.isLocked())
                        {
                            // Squared distance is compared with the squared radius. For example,
                            // radius 5 accepts a sqrMagnitude below 25.
                            if ((secondaryTarget.getPosition() - getPosition()).sqrMagnitude < secondaryTargetRadius * secondaryTargetRadius)
                            {
                                if (transport != null)
                                {
                                    transport.loadResourceFromStructureOrGround(secondaryTarget, SlotType.Count);
                                }
                                else
                                {
                                    loadResourceFromStructureOrGround(secondaryTarget, SlotType.Resource);
                                }
                            }
                        }
                    }
                }



                if (transport != null)
                {
                    transport.updateProps();
                }
            }

            return success;
        }

        /// <summary>
        /// With a transport, only the transport's slots matter. Without one, carrying anything
        /// heavy counts as full even if resource slots are empty.
        /// </summary>
        public bool hasSpaceLeftForResources()
        {
            Transport transport = getCurrentTransport();

            if (transport != null)
            {
                return transport.anyEmptySlots(SlotType.Resource);
            }
            else
            {
                if (containsAny(EntityFlags.Heavy))
                {
                    return false;
                }

                //anyway this will make the human want to drop what he carries
                return anyEmptySlots(SlotType.Resource);
            }
        }

        public bool isCooking()
        {
            return mBeingSaveState.BeingState is BeingStateCooking;
        }

        /// <summary>
        /// Only adults and older count, and only Tool slots are checked, whereas getToolsAttribute
        /// also reads clothing. Any positive attribute value is enough.
        /// </summary>
        public bool hasToolsAttribute(ResourceAttribute attribute)
        {
            if (getAge() >= Age.Adult)
            {
                //check tools first
                int attachmentCount = getSlotCount();
                for (int i = 0; i < attachmentCount; i++)
                {
                    Slot attachedSlot = getSlot(i);
                    if (attachedSlot.getSlotType() == SlotType.Tool)
                    {
                        Resource attachedResource = attachedSlot.getResource();
                        if (attachedResource != null && attachedResource.getResourceType().getAttribute(attribute) > 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the highest value of the attribute across tool and clothing slots, or 0 when
        /// none has it. Age is not checked here.
        /// </summary>
        public int getToolsAttribute(ResourceAttribute attribute)
        {
            int bestAttribute = 0;

            int attachmentCount = getSlotCount();
            for (int i = 0; i < attachmentCount; i++)
            {
                Slot attachedSlot = getSlot(i);
                SlotType slotType = attachedSlot.getSlotType();
                if (slotType == SlotType.Tool || slotType == SlotType.Clothing)
                {
                    Resource attachedResource   = attachedSlot.getResource();
                    if (attachedResource != null)
                    {
                        int currentAttribute = attachedResource.getResourceType().getAttribute(attribute);
                        if (currentAttribute > bestAttribute)
                        {
                            bestAttribute = currentAttribute;
                        }
                    }
                }
            }

            return bestAttribute;
        }

        /// <summary>
        /// Attribute value n reads AttributeSpeeds[n - 1]. For example, a value of 2 reads index 1.
        /// A value of 0 throws, so callers must make sure some slot has the attribute.
        /// </summary>
        public float getToolSpeedFactor(ResourceAttribute attribute)
        {
            int attributeValue = getToolsAttribute(attribute);
            if (attributeValue == 0)
            {
                throw new Exception("Can not get speed factor for attribute: " + attribute + ", for being: " + this);
            }
            return GameplayConstants.AttributeSpeeds[attributeValue - 1];
        }

        /// <summary>
        /// Always uses the Default variant, whatever the outfit or era, so collision does not
        /// depend on clothing.
        /// </summary>
        public override GameObject getCollisionModel()
        {
            return getHumanType().getModel(mBeingSaveState.Age, mBeingSaveState.Gender, "Default");
        }

        public override bool hasFlatOrientation()
        {
            return true;
        }

        public override float getCombatDistance()
        {
            return 50.0f;
        }

        /// <summary>
        /// Similar means another human on the same team with the same alive state, where both are
        /// young or both are adult or older. This relies on Age being ordered, with Old above
        /// Adult.
        /// </summary>
        public override bool isSimilar(PhysicalEntity physicalEntity)
        {
            Human human = physicalEntity as Human;
            if (human == null)
            {
                return false;
            }

            if(human.getTeam() != getTeam())
            {
                return false;
            }

            if (human.isAlive() != isAlive())
            {
                return false;
            }

            if (getAge() == Age.Young && human.getAge() == Age.Young)
            {
                return true;
            }
            else if (getAge() >= Age.Adult && human.getAge() >= Age.Adult)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override SfxDefinition3D getHitVoice()
        {
            if (getGender() == Gender.Male)
            {
                return AudioList<AudioListGame>.Instance.HitVoiceMale;
            }
            else
            {
                return AudioList<AudioListGame>.Instance.HitVoiceFemale;
            }
        }

        public SfxDefinition3D getDoneVoice()
        {
            if (getGender() == Gender.Male)
            {
                return AudioList<AudioListGame>.Instance.DoneMale;
            }
            else
            {
                return AudioList<AudioListGame>.Instance.DoneFemale;
            }
        }

        public SfxDefinition3D getAttackVoice()
        {
            if (getGender() == Gender.Male)
            {
                return AudioList<AudioListGame>.Instance.AttackVoiceMale;
            }
            else
            {
                return AudioList<AudioListGame>.Instance.AttackVoiceFemale;
            }
        }

        public SfxDefinition3D getBattlecry()
        {
            if (getGender() == Gender.Male)
            {
                return AudioList<AudioListGame>.Instance.BattlecryMale;
            }
            else
            {
                return AudioList<AudioListGame>.Instance.BattlecryFemale;
            }
        }

        public void playBattlecrySound(PhysicalEntity target)
        {
            // Plays only for a target farther than BattlecryDistance, and then only when the
            // random roll against BattlecryChance succeeds.
            if ((getPosition() - target.getPosition()).magnitude > BattlecryDistance && RandomGenerator.Instance.randomBool(AudioList<AudioListGame>.Instance.BattlecryChance))
            {
                SfxPlayer.Instance.play3D(getBattlecry(), getPosition(), AudioFlags.None);
            }
        }
        
        /// <summary>
        /// Requires an outfit with Style of at least 1. Warmth must be exactly 1 above 20 degrees,
        /// exactly 2 below 10 degrees, and at least 1 in between. Warmth is the highest value
        /// across tools and clothing.
        /// </summary>
        public bool isWearingRightOutfit()
        {
            Resource outfit = getOutfit();
            if(outfit != null)
            {
                float temperature = SeasonManager.CurrentInstance.getTemperature();
                if(temperature > 20.0f)
                {
                    return getToolsAttribute(ResourceAttribute.Style) >= 1 && getToolsAttribute(ResourceAttribute.Warmth) == 1;
                }
                else if (temperature < 10.0f)
                {
                    return getToolsAttribute(ResourceAttribute.Style) >= 1 && getToolsAttribute(ResourceAttribute.Warmth) == 2;
                }
                else
                {
                    return getToolsAttribute(ResourceAttribute.Style) >= 1 && getToolsAttribute(ResourceAttribute.Warmth) >= 1;
                }
            }
            // no outfit, return false
            else
                return false;
        }

        public bool canGoGetResourcesToStore()
        {
            return mBeingSaveState.BeingState.canGoGetResourcesToStore();
        }

        public bool isUnproductive()
        {
            return mBeingSaveState.BeingState.isUnproductive();
        }

        /// <summary>
        /// An outfit's own color set wins. Otherwise the set for the outfit's era is used, and
        /// without an outfit the set for the current era.
        /// </summary>
        protected virtual OutfitColorSet getOutfitColorSet()
        {
            Resource outfit = getOutfit();
            if (outfit != null)
            {
                OutfitColorSet outfitColorSet = outfit.getResourceType().getOutfitColorSet();
                if (outfitColorSet != null)
                {
                    return outfitColorSet;
                }
                else
                {
                    SuperEra superEra = outfit.getResourceType().getOutfitEra();
                    return getHumanType().getOutfitColorSet(superEra);
                }
            }
            else
            {
                SuperEra superEra = KnowledgeManager.CurrentInstance.getSuperEra();
                return getHumanType().getOutfitColorSet(superEra);
            }
        }

        /// <summary>
        /// Active humans are aimed a quarter of their height above their center; inactive ones at
        /// the center itself.
        /// </summary>
        public override Vector3 getMissileTarget()
        {
            Vector3 missileTargetPoint = getCenter();

            if (isActive())
            {
                missileTargetPoint.y += getHeight() * 0.25f;
            }

            return missileTargetPoint;
        }

        public bool hadDirectTaskRecently()
        {
            return mHumanSaveState.DirectTaskCooldown > 0;
        }

        /// <summary>
        /// Also sets wander time to 30, and tick keeps calling this while a direct task is held.
        /// </summary>
        public void onDirectCommand()
        {
            mHumanSaveState.DirectTaskCooldown = DirectTaskCooldownTime;
            mBeingSaveState.WanderTime = 30;
        }

        public bool isNearOtherPerformer()
        {
            Human tmp = null;
            return isNearOtherPerformer(ref tmp);
        }

        /// <summary>
        /// Returns the first other performer of the same task within 2 units. The ref argument is
        /// left unchanged when none is found.
        /// </summary>
        public bool isNearOtherPerformer(ref Human nearPerformer)
        {
            Task task = getTask();
            if (task != null && task.getPerformerCount() > 1)
            {
                //check for performers nearby
                int performerCount = task.getPerformerCount();
                for (int i = 0; i < performerCount; i++)
                {
                    Human performer = task.getPerformer(i);
                    if (performer != null && performer != this && performer.distance(this) < 2.0f)
                    {
                        nearPerformer = performer;
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Young humans get a smaller box with no offset, older ones a larger box offset by 0.15.
        /// The box is attached to the spine_2 bone of the first skinned mesh so that it follows the
        /// animation.
        /// </summary>
        public override OrientedVolume calculateBoundingVolume()
        {
            BoundingBox boudingBox = null;
            if (mBeingSaveState.Age == Age.Young)
            {
                boudingBox = new BoundingBox(new Vector3(0,0,0), new Vector3(1.7f, 0.5f, 0.5f));
            }
            else
            {
                boudingBox = new BoundingBox(new Vector3(0.15f, 0, 0), new Vector3(1.8f, 0.6f, 0.6f));
            }

            // Uses the first skinned mesh renderer under the object, which must have a bone named
            // spine_2.
            GameObject spine    = getGameObject().GetComponentInChildren<SkinnedMeshRenderer>().findBone("spine_2").gameObject;
            if (spine == null)
            {
                throw new GameException("Could not find spine in human: " + this);
            }
            return new OrientedVolume(spine.transform, boudingBox);
        }

        public void setBehaviourFlags(BehaviorFlags flags)
        {
            mHumanSaveState.BehaviorFlags = flags;
        }

        public bool hasAnyBehaviorFlag(BehaviorFlags flags)
        {
            // True when any of the given bits is set. Passing several flags tests whether at least
            // one of them is on.
            return (mHumanSaveState.BehaviorFlags & flags) != 0;
        }

        public override float getWanderPeriod()
        {
            return 30.0f;
        }

        /// <summary>
        /// Attacking another player entity as a player throws. A fighting tool is used when the
        /// target is inside its melee range, otherwise a hunting tool at range. With neither, the
        /// human goes idle.
        /// </summary>
        public void attack(PhysicalEntity target)
        {
            if(getTeam() == Team.Player && target.getTeam() == Team.Player)
            {
                throw new Exception(this + " trying to attack another player entity: " + target);
            }

            ResourceType meleeTool = findToolType(ResourceAttribute.Fighting);
            ResourceType rangedTool = findToolType(ResourceAttribute.Hunting);

            // Melee wins only inside range, so a human holding both kinds of tool switches to
            // ranged attack once the target is farther out.
            bool hasMelee = meleeTool != null && distance(target) < getMeleeAttackRange(target, meleeTool);

            //if we have a slower tool but target is short range, we can use melee
            if (hasMelee)
            {
                setState(BeingStateAttackingMelee.create(target));
            }
            else if(rangedTool != null)
            {
                setState(BeingStateAttackingRanged.create(target));
            }
            else
            {
                // AnimationType.Count is passed with 0 as the arguments for this fallback idle.
                setIdle(AnimationType.Count, 0);//can't attack! do nothing
            }
        }

        protected override float getPregnancyChance()
        {
            // The type's base chance is scaled by the settlement birth factor. For example, 0.1
            // with a factor of 0.5 gives 0.05.
            return getBeingType().getPregnancyChance() * SettlementManager.CurrentInstance.getBirthFactor();
        }

        /// <summary>
        /// All six stats optimal allows 5000. Otherwise, if none of nutrition, hydration or
        /// temperature is low, the result is 200, else 100.
        /// </summary>
        public float getMaxFetchDistance()
        {
            if (areStatsOptimal())
            {
                return MaxFetchDistance;
            }
            else if (!mNutrition.isLow() && !mHydration.isLow() && !mTemperature.isLow())
            {
                return MediumFetchDistance;
            }
            else
            {
                return LowFetchDistance;
            }
        }

        /// <summary>
        /// Items are destroyed before the base death handling runs, and only when there is no
        /// regular structure within MaxDropDistance.
        /// </summary>
        public override void onDeath(DeathType deathType, Being attacker)
        {
            Structure structure = EntityManager.CurrentInstance.findNearestRegularStructure(this);
            if(structure == null || distance(structure) > MaxDropDistance)
            {
                destroyAllItems();
            }
            base.onDeath(deathType, attacker);
        }

        /// <summary>
        /// Destroys each entity in every slot through the entity manager. The slot amount is read
        /// once per slot before its entities are destroyed.
        /// </summary>
        public void destroyAllItems()
        {
            if (mPhysicalEntitySaveState.SlotStorage != null)
            {
                int slotCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
                for (int i = 0; i < slotCount; i++)
                {
                    Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
                    int slotAmount = slot.getAmount();
                    for (int j = 0; j < slotAmount; j++)
                    {
                        EntityManager.CurrentInstance.destroyPhysicalEntity(slot.getEntity(j));
                    }
                }
            }
        }

        /// <summary>
        /// After a carried resource decays, the prop and walk animation are refreshed to match what
        /// is left, but only for active humans, since setActiveProp throws otherwise.
        /// </summary>
        public override void onContainedResourceDecayed()
        {
            if (isActive())
            {
                setAutoResourceProp();
                resetWalkAnimation();
            }
        }

        public override bool shouldUseFastPathfinding()
        {
            return false;
        }
    }
}
