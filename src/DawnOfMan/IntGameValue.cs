/*
 * Keys for integer game values; Count, 7, equals the number of keys.
 */
namespace DawnOfMan
{
public enum                     IntGameValue
    {
    Population,
    DomesticAnimalCount,
    CompletedMilestones,
	CompletedHardcoreMilestones,
	ResidentCount,
	KnowledgeAmount,
    GameSpeed,

	Count
    }
}
