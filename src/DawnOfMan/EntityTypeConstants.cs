/*
 * Holds fixed references to particular entity types: a human type, techs, structures, transports,
 * and many resources and props. Each reference is built from a string id, and each typed getter
 * returns that reference's Value. There is no other state or logic. Which entity type a getter
 * yields depends only on the id string in the matching field initializer, so editing one of those
 * strings changes the result for every caller of that getter.
 */
using MeldeMex;
using UnityEngine;
using UnityEngine.Assertions;

namespace DawnOfMan
{
  public class EntityTypeConstants : TransientSingleton<EntityTypeConstants>
  {
    /// <summary>
    /// The generic argument of each reference matches its getter's return type, so a getter hands
    /// back the typed Value without a cast. The first group covers the human type, techs,
    /// structures and transports.
    /// </summary>
    private EntityTypeRef<HumanType> mPrimitiveHumanType = new EntityTypeRef<HumanType>("primitive_human");
    private EntityTypeRef<TechType> mCompositeToolsType = new EntityTypeRef<TechType>("composite_tools");
    private EntityTypeRef<TechType> mPotteryType = new EntityTypeRef<TechType>("pottery");
    private EntityTypeRef<TechType> mThatchingType = new EntityTypeRef<TechType>("thatching");
    private EntityTypeRef<TechType> mCerealDomestication = new EntityTypeRef<TechType>("cereal_domestication");
    private EntityTypeRef<StructureType> mStablesType = new EntityTypeRef<StructureType>("stables");
    private EntityTypeRef<StructureType> mBridgeType = new EntityTypeRef<StructureType>("bridge");
    private EntityTypeRef<TransportType> mSledgeType = new EntityTypeRef<TransportType>("sledge");
    private EntityTypeRef<TransportType> mRollingMegalithType = new EntityTypeRef<TransportType>("rolling_megalith");
    private EntityTypeRef<TransportType> mCartType = new EntityTypeRef<TransportType>("cart");

    /// <summary>
    /// Resource references use the same pattern. Each getter below them returns the Value for
    /// exactly one of these ids.
    /// </summary>
    private EntityTypeRef<ResourceType> mFishingRodType = new EntityTypeRef<ResourceType>("fishing_rod");
    private EntityTypeRef<ResourceType> mSlingType = new EntityTypeRef<ResourceType>("sling");
    private EntityTypeRef<ResourceType> mFlintType = new EntityTypeRef<ResourceType>("flint");
    private EntityTypeRef<ResourceType> mMilkType = new EntityTypeRef<ResourceType>("milk");
    private EntityTypeRef<ResourceType> mWoolType = new EntityTypeRef<ResourceType>("wool");
    private EntityTypeRef<ResourceType> mLogType = new EntityTypeRef<ResourceType>("log");
    private EntityTypeRef<ResourceType> mMegalithEntityType = new EntityTypeRef<ResourceType>("megalith");
    private EntityTypeRef<ResourceType> mStoneEntityType = new EntityTypeRef<ResourceType>("stone");
    private EntityTypeRef<ResourceType> mRawFishEntityType = new EntityTypeRef<ResourceType>("raw_fish");
    private EntityTypeRef<ResourceType> mRawMeatEntityType = new EntityTypeRef<ResourceType>("raw_meat");
    private EntityTypeRef<ResourceType> mGrainEntityType = new EntityTypeRef<ResourceType>("grain");
    private EntityTypeRef<ResourceType> mPulsesEntityType = new EntityTypeRef<ResourceType>("pulses");
    private EntityTypeRef<ResourceType> mBerriesEntityType = new EntityTypeRef<ResourceType>("berries");
    private EntityTypeRef<ResourceType> mFruitEntityType = new EntityTypeRef<ResourceType>("fruit");
    private EntityTypeRef<ResourceType> mNutsEntityType = new EntityTypeRef<ResourceType>("nuts");
    private EntityTypeRef<ResourceType> mWaterEntityType = new EntityTypeRef<ResourceType>("water");
    private EntityTypeRef<ResourceType> mStrawEntityType = new EntityTypeRef<ResourceType>("straw");

    /// <summary>
    /// The planting and cooking props are typed as resources and are exposed through their own
    /// getters, so callers never see the id strings.
    /// </summary>
    private EntityTypeRef<ResourceType> mPlantingProp = new EntityTypeRef<ResourceType>("wooden_spear");
    private EntityTypeRef<ResourceType> mCookingProp = new EntityTypeRef<ResourceType>("wooden_spear");
    /// <summary>
    /// Field initializers run before this empty body, so every reference exists once construction
    /// finishes.
    /// </summary>
    public EntityTypeConstants()
    {
    }

    /// <summary>
    /// Every getter here is a direct pass-through to one field's Value, with no caching or null
    /// handling of its own.
    /// </summary>
    public HumanType getPrimitiveHumanType()
    {
      return mPrimitiveHumanType.Value;
    }

    public ResourceType getPlantingProp()
    {
      return mPlantingProp.Value;
    }

    public ResourceType getCookingProp()
    {
      return mCookingProp.Value;
    }
    
    public ResourceType getRawFishType()
    {
      return mRawFishEntityType.Value;
    }

    public ResourceType getRawMeatType()
    {
      return mRawMeatEntityType.Value;
    }

    public ResourceType getWaterType()
    {
      return mWaterEntityType.Value;
    }

    public ResourceType getStrawType()
    {
      return mStrawEntityType.Value;
    }

    public ResourceType getMegalithType()
    {
      return mMegalithEntityType.Value;
    }
    
    public ResourceType getLogType()
    {
      return mLogType.Value;
    }

    public ResourceType getMilkType()
    {
      return mMilkType.Value;
    }

    public ResourceType getFlintType()
    {
      return mFlintType.Value;
    }

    public ResourceType getWoolType()
    {
      return mWoolType.Value;
    }

    public ResourceType getStoneType()
    {
      return mStoneEntityType.Value;
    }
    
    public ResourceType getSlingType()
    {
      return mSlingType.Value;
    }

    public ResourceType getFishingRodType()
    {
      return mFishingRodType.Value;
    }
    
    public ResourceType getGrainType()
    {
      return mGrainEntityType.Value;
    }
    
    public ResourceType getPulsesType()
    {
      return mPulsesEntityType.Value;
    }

    public ResourceType getBerriesType()
    {
      return mBerriesEntityType.Value;
    }

    public ResourceType getFruitType()
    {
      return mFruitEntityType.Value;
    }

    public ResourceType getNutsType()
    {
      return mNutsEntityType.Value;
    }

    /// <summary>
    /// The tech getters return TechType values, which are the kind
    /// EntityTypeManager.findDependentEntitites takes to find entities requiring a tech.
    /// </summary>
    public TechType getCompositeToolsType()
    {
      return mCompositeToolsType.Value;
    }
    
    public TechType getPotteryType()
    {
      return mPotteryType.Value;
    }

    public TechType getThatchingType()
    {
      return mThatchingType.Value;
    }

    public TechType getCerealDomesticationType()
    {
      return mCerealDomestication.Value;
    }
    
    public StructureType getStablesType()
    {
      return mStablesType.Value;
    }

    public StructureType getBridgeType()
    {
      return mBridgeType.Value;
    }

    /// <summary>
    /// The transport getters return TransportType values read the same way as the others.
    /// </summary>
    public TransportType getSledgeType()
    {
      return mSledgeType.Value;
    }

    public TransportType getRollingMegalithType()
    {
      return mRollingMegalithType.Value;
    }

    public TransportType getCartType()
    {
      return mCartType.Value;
    }
  }
}
