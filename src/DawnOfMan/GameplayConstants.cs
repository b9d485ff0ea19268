/*
 * Collects tuning constants for needs, morale, work durations, combat, aging, temperature and
 * other gameplay rules. Several are derived from others at compile time, so changing a base value
 * also changes the values built on it. The compiler copies const values into calling code, while
 * static readonly values are read at run time. The two arrays cannot be const in C#; readonly
 * protects only the array reference, so their elements can still be changed.
 */
using MeldeMex;

namespace DawnOfMan
{
    public static class GameplayConstants
    {
        public const float StaminaRecoveryTime = 180;
        public const float HealthRecoveryTime = 1200;
        public const float RestRecoveryTime = 180;
        public const float NutritionRecoveryTime = 30;
        public const float NutritionRecoveryPerMeal = 0.5f;
        public const float HydrationRecoveryTime = 30;
        public const float HydrationRecoveryPerResource = 0.75f;

        public const float RestDecayTime = 1500;
        /// <summary>
        /// Derived from the recovery times: nutrition decays over 30 * 60 = 1800, and hydration
        /// over 30 * 50 = 1500.
        /// </summary>
        public const float NutritionDecayTime = NutritionRecoveryTime * 60;
        public const float HydrationDecayTime = HydrationRecoveryTime * 50;
        /// <summary>
        /// Both herbivore decay times work out to 30 * 50 = 1500, so changing either recovery time
        /// changes them.
        /// </summary>
        public const float HerbivoreNutritionDecayTime = NutritionRecoveryTime * 50;
        public const float HerbivoreHydrationDecayTime = HydrationRecoveryTime * 50;
        public const float HealthDecayTime = 300;

        /// <summary>
        /// A third of the stamina recovery time: 180 / 3 = 60.
        /// </summary>
        public const float StaminaDecayTime = StaminaRecoveryTime / 3;
        public const float FuelDecayTime = 600;

        public const float MoraleStructureRecoveryTime = 36;
        public const float MoraleAlcoholRecoveryTime = 60;
        public const float MoraleRecoveryPerAlcoholicResource = 0.5f;
        /// <summary>
        /// 1 / 1200 is about 0.00083; the float division is done at compile time.
        /// </summary>
        public const float MoraleContinuousRecoveryRate = 1.0f / 1200;
        public const float MoraleKillRecovery = 0.25f;
        public const float MoraleKillRecoveryRadius = 30;
        public const float MoraleLowStatsDecayTime = 120;
        public const float MoraleCarryHeavyDecayTime = 600;
        public const float MoraleRawFoodDecay = 0.2f;
        public const float MoraleHarvestingDecay = 0.1f;
        public const float MoralePlantingDecay = 0.1f;
        public const float MoraleDeathDecay = 0.2f;
        public const float MoraleDeathDecayRadius = 20;

        /// <summary>
        /// TimeValue instances are built with new and cannot be const, so these are static readonly
        /// and are created once, when the class is first used.
        /// </summary>
        public static readonly TimeValue DefaultRawFoodDecayTime = new TimeValue(0.25f, TimeUnit.GameYear);
        public static readonly TimeValue DefaultFoodDecayTime = new TimeValue(1, TimeUnit.GameYear);
        public static readonly TimeValue DefaultResourceDecayTime = new TimeValue(2, TimeUnit.GameYear);

        /// <summary>
        /// The three stat levels are ordered critical 0.25, then warning sign 0.3, then low 0.5.
        /// </summary>
        public const float StatLowThreshold = 0.5f;
        public const float StatCriticalThreshold = 0.25f;
        public const float StatWarningSign = 0.3f;

        public const float ButcherTime = 30;
        public const float CollectionTime = 30;
        public const float GatheringTime = 30;
        public const float WaterExtractionTime = 10;
        public const float FishingTime = 75;
        public const float MilkingTime = 50;
        public const float ShearingTime = 50;
        public const float MudExtractionTime = 50;
        public const float MiningTime = 30;
        /// <summary>
        /// Four times MiningTime: 4 * 30 = 120.
        /// </summary>
        public const float CuttingDownTime = MiningTime * 4;
        public const float HarvestingTime = 75;
        public const float PlantingTime = 50;

        public const float HuntSprintDistance = 20;

        /// <summary>
        /// Both escape distances follow HuntSprintDistance: 20 and 2 * 20 = 40.
        /// </summary>
        public const float PredatorEscapeDistance = HuntSprintDistance;
        public const float PredatorEscapeRunDistance = HuntSprintDistance * 2;

        public const float YoungSpeedFactor = 0.666f;
        public const float OldSpeedFactor = 0.75f;

        public const float YoungHealthFactor = 0.5f;
        public const float OldHealthFactor = 0.75f;

        public const float FemaleHealthFactor = 0.9f;

        public const float YoungStaminaFactor = 0.5f;
        public const float OldStaminaFactor = 0.75f;

        public const float FishingDecrease = 0.332f;
        public const float FishingRecoveryTime = 7200;

        public const float TamingTime = 60;

        public const float MudDecrease = 0.332f;
        public const float MudRecoveryTime = 2400;

        public const float BirdHeight = 25;

        public const int MaxQueuedCraftingItems = 16;

        public const float YearTime = 4800;

        public const int BiologicalYearsPerYear = 5;

        public const float MaxStructureHeightDifference = 1.5f;

        public const float WarmTemperature = 20.0f;
        public const float ColdTemperature = 15.0f;
        public const float WarmthAttributeTemperature = 7.5f;

        public const float BodyTemperatureRecoveryFactor = 0.01f;
        public const float BodyTemperatureDecayFactor = 0.001f;

        public const float FireTemperatureBonus = 15.0f;
        public const float StructureTemperatureBonus = 15.0f;

        /// <summary>
        /// Each of these arrays has four entries, so valid indices run from 0 to 3; any other index
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static readonly float[] AttackDamages = new float[] { 20, 30, 35, 40 };

        public static readonly float[] AttributeSpeeds = new float[] { 1.0f, 1.5f, 1.75f, 2.0f };

        public const float SurpriseAttackFactor = 2.0f;

        public const float RangedAttackReducedDamageDistance = 2;
        public const float PreferMeleeDistance = 7;

        public const float AlertStatsDecayFactor = 0.5f;

        public const float HumanCombatSprintDistance = 30;
        public const float HumanCombatDistance = 50;
        public const float AnimalCombatDistance = 30;

        public const float WatchtowerRangeFactor = 1.5f;

        public const float ClothingArmor = 0.1f;

        public const float TraderWaitTime = 240;

        public const float TreeRegrowthCooldown = 1440;
        public const float TreeRegrowthTime = 1440;

        public const float YoungGuardDistance = 5;
        /// <summary>
        /// The squared form, 5 * 5 = 25, lets distances be compared as squared lengths without a
        /// square root.
        /// </summary>
        public const float SqrYoungGuardDistance = YoungGuardDistance * YoungGuardDistance;

        public const int CombatInfectionChance = 8;
        public const int LowStatsDiseaseChance = 8;

        public const float CollectionDistance = 2;
        public const float HarvestDistance = 2;

        public const int MiningToolDecay = 2;
        public const int WoodcuttingToolDecay = 3;

        public const float AnimalWanderPeriod = 60;
        public const float HumanWanderPeriod = 30;
        public const float WanderVariance = 10;

        public const float ConditionHealthTriggerThreshold = 0.75f;
        public const float ConditionTime = 300;
        public const float ConditionTimeVariance = 120;
        /// <summary>
        /// The health decrease rates are 1 / 600 and 1 / 360, about 0.00167 and 0.00278.
        /// ConditionDelay is tied to ConditionTime, so both are 300.
        /// </summary>
        public const float ConditionHealthDecrease = 1.0f / 600;
        public const float ConditionDelay = ConditionTime;
        public const float ConditionAnimalHealthDecrease = 1.0f / 360;

        public const float MaxChildCarryDistance = 200;
        /// <summary>
        /// 200 * 200 = 40000, for comparisons against squared distances.
        /// </summary>
        public const float SqrMaxChildCarryDistance = MaxChildCarryDistance * MaxChildCarryDistance;

        public const int MaxSettlementNameLength = 20;

        public const float TansportSearchRadius = 75;

        public const int MiningResourcesPerState = 3;

        public const int DomesticAnimalNoBirthLimitTolerance = 10;
        public const int DomesticAnimalNoBirthCapacityTolerance = 20;
    }
}
