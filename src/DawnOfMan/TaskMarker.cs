/*
 * Task marker kinds; Count, 22, follows them and equals the number of markers.
 */
namespace DawnOfMan
{
public enum					TaskMarker
{
    Collect,
    Fish,
    Hunt,
    Build,
    Butcher,
    Slaughter,
    Capture,
    Refuel,
    CutDown,
    Gather,
    Plant,
    KeepAnimals,
    Recycle,
    Upgrade,
    Move,
    Harvest,
    ExtractWater,
    ExtractMud,
    Mine,
    Repair,
    Milk,
    Shear,
    
    Count
}
}
