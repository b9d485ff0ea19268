/*
 * A neutral visiting trader that walks to the settlement, waits idle for the player to trade, and
 * then leaves. Its offer is computed on the first request and cached in the save state. The offer
 * draws on tradeable resources, one domesticated animal kind when stables exist, and sometimes one
 * tech. A trader with a parent defers its done flag, products and trade panel to that parent, and
 * posts no arrival message or trade warning. Trading, or idling past 240, marks it done. Leaving
 * and dying both destroy its attached animal and transport.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class Trader : Human
    {
        public class TraderSaveState
        {
            public bool Done;
            public EntityAmounts Products;
            public float IdleTime;
            public Vector3 LeavePosition;
            public Commission Commission;
            public EntityTypeRef<ResourceType> EquivalentOutfit;
            /// <summary>
            /// ParentTrader is created up front, so the checks below test its Value, not the
            /// reference.
            /// </summary>
            public EntityRef<Trader> ParentTrader = new EntityRef<Trader>();
        }

        TraderSaveState mTraderSaveState = new TraderSaveState();

        /// <summary>
        /// Indexed by the Commission value chosen in initState.
        /// </summary>
        static readonly float[] CommissionValues = new float[]{0.3f, 0.4f, 0.5f};

        public Trader()
        {
            mSaveState.Team = Team.Neutral;
            mHumanSaveState.DerivedState = mTraderSaveState;
        }

        public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
        {
            base.initState(entityId, entityType, parameters);
            // The spawn position is stored and later returned by getLeavePosition.
            mTraderSaveState.LeavePosition = parameters.getPosition();
            // range(0, 3) yields the Commission index that getCommissionValue reads. For example,
            // index 1 gives a commission value of 0.4.
            mTraderSaveState.Commission = (Commission)Singleton<RandomGenerator>.Instance.range(0, 3);
        }

        public override void createAiRules(AiRuleList ruleList)
        {
            ruleList.add(new AiRuleLeave());
            ruleList.add(new AiRuleGoSettlement());

            ruleList.add(new AiRuleTraderUnclip());
        }

        public override String getSubtitle()
        {
            return StringList.get("trader");
        }
        
        public override String getAiRuleId()
        {
            return "Traders";
        }

        public override OutfitColors getOutfitColors()
        {
            return getOutfitColorSet().Trader;
        }

        protected override OutfitColorSet getOutfitColorSet()
        {
            // EquivalentOutfit is assigned in getModel. The outfit type's own color set is
            // preferred; if it is null, the human type's set for the outfit's era is used.
            OutfitColorSet returnValue = mTraderSaveState.EquivalentOutfit.Value.getOutfitColorSet();
            if (returnValue != null)
            {
                return returnValue;
            }

            return getHumanType().getOutfitColorSet(mTraderSaveState.EquivalentOutfit.Value.getOutfitEra());
        }

        public bool isDone()
        {
            // A child reports its parent's done flag, so marking the parent done also finishes its
            // children.
            if (mTraderSaveState.ParentTrader.Value != null)
            {
                return mTraderSaveState.ParentTrader.Value.mTraderSaveState.Done;
            }

            return mTraderSaveState.Done;
        }

        public Vector3 getLeavePosition()
        {
            return mTraderSaveState.LeavePosition;
        }

        public override bool canHaveSlots()
        {
            return false;
        }

        public override void tick(float timeStep)
        {
            base.tick(timeStep);

            // Idle time only accumulates while idle and is not reset here, so separate idle spells
            // add up. Past 240, done is called again on each idle tick.
            if (isIdle())
            {
                mTraderSaveState.IdleTime += timeStep;
                if (mTraderSaveState.IdleTime > 240)
                {
                    done();
                }
            }
        }

        public override GameObject getModel()
        {
            String outfitId;
            // The outfit depends on super era and temperature. Below 15 it is wool in the Metal
            // Age and skins otherwise; at 15 or above it is linen or leather.
            if (TransientSingleton<KnowledgeManager>.CurrentInstance.getSuperEra() == SuperEra.MetalAge)
            {
                if (TransientSingleton<SeasonManager>.CurrentInstance.getTemperature() < 15.0f)
                {
                    outfitId = "wool_outfit";
                }
                else
                {
                    outfitId = "linen_outfit";
                }
            }
            else
            {
                if (TransientSingleton<SeasonManager>.CurrentInstance.getTemperature() < 15.0f)
                {
                    outfitId = "skins_outfit";
                }
                else
                {
                    outfitId = "leather_outfit";
                }
            }

            // Reassigned on every model request, so the outfit colors follow the current era and
            // temperature.
            mTraderSaveState.EquivalentOutfit = new EntityTypeRef<ResourceType>(
                TransientSingleton<EntityTypeManager>.CurrentInstance.findById(outfitId));

            // The outfit id is converted to camel case and "Outfit" is removed, which leaves the
            // material part as the model variant name.
            return getHumanType().getModel(mBeingSaveState.Age, mBeingSaveState.Gender,
                Util.lowerCaseToCamelCase(mTraderSaveState.EquivalentOutfit.getId()).Replace("Outfit", String.Empty));
        }

        public override void onArrivedSettlement()
        {
            // Only a trader without a parent announces its arrival.
            if (mTraderSaveState.ParentTrader.Value == null)
            {
                TransientSingleton<MessageLog>.CurrentInstance.add(StringList.get("trader_arrived"),
                    GlobalResources.getIcon(Icon.Trade), getIcon(), this, MessageFlags.Important);
            }
        }

        public override bool hasStat(StatType statType)
        {
            return statType == StatType.Health;
        }

        public override void onSelected()
        {
            // The panel opens only for an idle trader while primal vision is off. When a parent
            // exists, the panel shows the parent.
            if (!TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled() && isIdle())
            {
                Trader trader = mTraderSaveState.ParentTrader.Value;
                if (trader == null)
                {
                    trader = this;
                }

                TransientSingleton<GameGuiManager>.CurrentInstance.requestShowTradePanel(trader);
            }
        }

        public EntityAmounts getTradeProducts()
        {
            // Children delegate to their parent, so they share one product list. The list is
            // computed on the first call and kept in the save state, so later calls return the
            // same offer.
            Trader trader = mTraderSaveState.ParentTrader.Value;
            if (trader != null)
            {
                return trader.getTradeProducts();
            }

            if (mTraderSaveState.Products == null)
            {
                mTraderSaveState.Products = calculateTradeAmounts();
            }

            return mTraderSaveState.Products;
        }

        EntityAmounts calculateTradeAmounts()
        {
            EntityAmounts amounts = new EntityAmounts();

            addResourceProducts(amounts);

            addAnimalProducts(amounts);

            if (TransientSingleton<KnowledgeManager>.CurrentInstance.isKnowledgeEnabled())
            {
                addTechProducts(amounts);
            }

            return amounts;
        }

        void addResourceProducts(EntityAmounts amounts)
        {
            RandomGenerator rand = Singleton<RandomGenerator>.Instance;

            Era curEra = TransientSingleton<KnowledgeManager>.CurrentInstance.getEra();

            List<EntityType> entityTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<ResourceType>();

            List<ResourceType> tradeableTypes = new List<ResourceType>();

            for (int i = 0; i < entityTypes.Count; ++i)
            {
                ResourceType resourceType = (ResourceType)entityTypes[i];

                if (canTrade(resourceType))
                {
                    tradeableTypes.Add(resourceType);
                }
            }

            // rand.range(5, 10) picks are drawn from the tradeable list with replacement. The same
            // type can be picked more than once, and amounts.add is called for each pick.
            int numTypesToChoose = rand.range(5, 10);
            for (int i = 0; i < numTypesToChoose; ++i)
            {
                ResourceType resourceType = tradeableTypes[rand.range(0, tradeableTypes.Count)];

                amounts.add(resourceType, getRandomResourceAmount());
            }

            // Every resource type whose forced trader era equals the current era is also added,
            // whether or not canTrade accepts it.
            for (int i = 0; i < entityTypes.Count; ++i)
            {
                ResourceType resourceType = (ResourceType)entityTypes[i];

                if (resourceType.getForceTraderEra() == curEra)
                {
                    amounts.add(resourceType, getRandomResourceAmount());
                }
            }
        }

        int getRandomResourceAmount()
        {
            RandomGenerator rand = Singleton<RandomGenerator>.Instance;

            // The upper bound grows with the era's enum value: era 0 uses range(1, 6), and era 2
            // uses range(1, 8).
            return rand.range(1, 6 + (int)TransientSingleton<KnowledgeManager>.CurrentInstance.getEra());
        }

        bool canTrade(ResourceType resourceType)
        {
            if (!resourceType.isTradeable())
            {
                return false;
            }

            Era curEra = TransientSingleton<KnowledgeManager>.CurrentInstance.getEra();
            if (!resourceType.isValidTradeEra(curEra))
            {
                return false;
            }

            // Resources with a positive max attribute, and metals, are offered only once the
            // knowledge manager's produced count for them reaches 10. A count of 9 still excludes
            // them.
            if (resourceType.getMaxAttribute() > 0 || resourceType.getSubCategory() == SubCategory.Metal)
            {
                if (TransientSingleton<KnowledgeManager>.CurrentInstance.getProducedResourceCount(resourceType) < 10)
                {
                    return false;
                }
            }

            return true;
        }

        void addAnimalProducts(EntityAmounts amounts)
        {
            RandomGenerator rand = Singleton<RandomGenerator>.Instance;

            EntityType stablesType = TransientSingleton<EntityTypeConstants>.CurrentInstance.getStablesType();
            // Animals are offered only when at least one stables entity exists.
            if (TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(stablesType) > 0)
            {
                List<EntityType> animalTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<AnimalType>();

                List<AnimalType> tradeableAnimals = new List<AnimalType>();
                for (int i = 0; i < animalTypes.Count; ++i)
                {
                    AnimalType animalType = (AnimalType)animalTypes[i];

                    TechType domesticationTech = animalType.getDomesticationTech();
                    // A type qualifies when its domestication tech is unlocked. The offered item
                    // is its domesticated variant, unless that variant is flagged Untradeable.
                    if (animalType.getDomesticationTech() != null &&
                        TransientSingleton<EntityManager>.CurrentInstance.isTechUnlocked(domesticationTech))
                    {
                        AnimalType domesticatedVariant = animalType.getDomesticatedVariant();
                        if (!domesticatedVariant.hasAnyFlag(EntityFlags.Untradeable))
                        {
                            tradeableAnimals.Add(domesticatedVariant);
                        }
                    }
                }

                // One animal kind is chosen and offered in a quantity of rand.range(1, 6).
                if (tradeableAnimals.Count > 0)
                {
                    int typeIndex = rand.range(0, tradeableAnimals.Count);
                    amounts.add(tradeableAnimals[typeIndex], rand.range(1, 6));
                }
            }
        }

        void addTechProducts(EntityAmounts amounts)
        {
            RandomGenerator rand = Singleton<RandomGenerator>.Instance;

            Era curEra = TransientSingleton<KnowledgeManager>.CurrentInstance.getEra();

            List<EntityType> entityTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<TechType>();

            List<TechType> tradeableTechs = new List<TechType>();
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;

            for (int i = 0; i < entityTypes.Count; ++i)
            {
                TechType resourceType = (TechType)entityTypes[i];
                // A tech qualifies only if its requirements are met, its era is not later than the
                // current one, it is still locked, it is not an era tech, and its knowledge
                // requirement is below 20.
                if (TransientSingleton<EntityManager>.CurrentInstance.areRequirementsMet(resourceType) &&
                    resourceType.getEra() <= curEra &&
                    !entityManager.isTechUnlocked(resourceType) &&
                    !resourceType.hasAnyFlag(EntityFlags.EraTech) &&
                    resourceType.getKnowledgeRequired() < 20)
                {
                    tradeableTechs.Add(resourceType);
                }
            }

            // Even when candidates exist, randomBool decides whether a single tech is offered at
            // all.
            if (rand.randomBool() && tradeableTechs.Count > 0)
            {
                int index = rand.range(0, tradeableTechs.Count);
                amounts.add(tradeableTechs[index], 1);
            }
        }

        public void onTradeCompleted()
        {
            done();
        }

        void done()
        {
            // Message log entries targeting this trader are cleared before the trader is flagged
            // done.
            TransientSingleton<MessageLog>.CurrentInstance.clearTarget(this);

            mTraderSaveState.Done = true;
        }

        public void setParentTrader(Trader trader)
        {
            mTraderSaveState.ParentTrader.Value = trader;
        }

        public override void onDeath(DeathType deathType, Being attacker)
        {
            destroyAttachments();
            
            base.onDeath(deathType, attacker);
        }

        public void leave()
        {
            destroyAttachments();

            TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(this);
        }

        /// <summary>
        /// Destroys the trader's attached animal and a transport. The transport is taken from the
        /// animal when an animal is present, otherwise from the trader. All attachments are
        /// detached before either entity is destroyed.
        /// </summary>
        void destroyAttachments()
        {
            Transport transport = getAttached<Transport>();

            Animal animal = getAttached<Animal>();
            if (animal != null)
            {
                transport = animal.getAttached<Transport>();
                animal.detachAll();
            }

            detachAll();

            if (transport != null)
            {
                TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(transport);
            }

            if (animal != null)
            {
                TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(animal);
            }
        }

        protected override WarningSign calculateWarningSign(ref Color color)
        {
            // Only an idle trader without a parent shows the yellow trade sign. Otherwise Count is
            // returned, and the base sign is not consulted.
            if (isIdle() && mTraderSaveState.ParentTrader.Value == null)
            {
                color = GuiSettings.Instance.BarYellow;

                return WarningSign.Trade;
            }

            return WarningSign.Count;
        }

        public float getCommissionValue()
        {
            return CommissionValues[(int)mTraderSaveState.Commission];
        }

        public Commission getCommission()
        {
            return mTraderSaveState.Commission;
        }

        public Trader getParentTrader()
        {
            return mTraderSaveState.ParentTrader.Value;
        }
    }
}
