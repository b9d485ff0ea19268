/*
 * Lists the icon identifiers, grouped by the marker comments into stats, sidebar, resource
 * presets, providers, tools, slots, attributes, locations, weather, disease and alerts, followed
 * by ungrouped additions. Values run from 0 upward in declaration order with no gaps. Inserting a
 * member anywhere shifts every later value, including Count.
 */
namespace DawnOfMan
{
public enum Icon
    {
    //--- Stats:
	Welfare,
	Prestige,
	Fuel,
	Cancel,
    Camera,
    Ok,
    Back,

    //--- Sidebar:
    Tasks,
    Activity,
    Help,
    Techs,
    KnowledgeProgress,

    //--- Resource presets:
    Humans,
    Housing,
    NewResident,
    Animals,
    ShelteringAnimals,
    DomesticAnimals,
    Structures,
    Stats,
    Charts,
    
    //--- Resource providers:
	Resources,
    GroupedResources,
    ResourceLimits,

    //--- Tools:
    Build,
    Repair,
    Plant,
    WorkArea,
    Tools,
    Manage,

    Menu,
    Save,

    Slot,
    SlotMultiple,
    SlotHuman,
    SlotAnimal,
    SlotClothing,
    SlotFood,
    SlotWood,
    SlotTool,
    Move,
    Speed,
    /// <summary>
    /// The digit in each name is not its value: Timescale0 through Timescale8 take the consecutive
    /// values 42 to 46.
    /// </summary>
    Timescale0,
    Timescale1,
    Timescale2,
    Timescale4,
    Timescale8,

    //--- Attributes:
	Health,
	Food,
	Storage,
	Water,
	Rest,
    Morale,
    Stamina,
	Condition,
	Durability,
	Fireplace,
	Arrow,

	//--- Locations:
	Location,
	LocationHover,
	LocationActive,
	LocationSelected,

	Usability,
	UsabilityBlank,
	Bank,
    Decay,
    Death,
	QuickPanelHide,
	QuickPanelShow,
	QuickPanelLeft,
	QuickPanelRight,

	//--- Weather:
	EnvironmentTemperature,
	Temperature,
    PrimalVision,
    Trade,

    //--- Disease
    Disease,
    Infection,
    PlantDisease,

    //--- Alerts:
    LowStats,

    DeleteSave,

    ClothingLight,
    ClothingWarm,
    Heavy,
    Blizzard,
    Storm,
    ResetControls,
    SteamWorkshop,

	HelpCategoryFoodAndDrink,
	HelpCategoryTools,
	HelpCategoryMaterials,
	HelpCategoryClothing,
	Milestone,
	MilestoneLocked,
	MilestoneUnlocked,
	MilestoneUnlockedHardcore,
	Defense,
	AlertLevelNoAlert,
	AlertLevelAlert,
	OpenGates,
	CloseGates,
	Credits,
	Achievements,
	/// <summary>
	/// Sits last, so it always equals the number of icons before it, 102 here.
	/// </summary>
	Count
	};
}
