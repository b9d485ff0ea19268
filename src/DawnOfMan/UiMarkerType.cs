/*
 * Interface marker kinds; Count equals 8, one per kind.
 */
namespace DawnOfMan
{
public enum                 UiMarkerType
    {
    Build,
    Craft,
    WorkArea,
    WorkAreaMaxPeople,
    ContextAction,
    Research,
    SpeedUp,
    PrimalVision,

	Count
    };
}
